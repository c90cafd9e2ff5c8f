/*
 * Runs NEvolutionMetrics.exe under mono as a separate process, each time in a fresh working folder
 * that NewWorkingFolder makes from an edited copy of the built config.xml. Each test then checks
 * the console output, the Results folder and the Reports.mdb tables. Run starts every child
 * process, and Query uses it to call sqlite3. The last test first makes a two-revision Subversion
 * repository, so the stages have releases to work on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace NEvolutionMetrics.Tests
{
    /// <summary>
    /// Runs the program as its users do, in a working folder of its own; the test command puts
    /// stubs/ on PATH and sets MONO_IOMAP=all, and each child process inherits both.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Directory of the test assembly; Templates/, config.xml and NEvolutionMetrics.exe are
        /// taken from it, and Run uses it as the working directory when none is given.
        /// </summary>
        internal static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Returns only standard output; standard error is not captured and the exit code is not
        /// looked at.
        /// </summary>
        internal static string Run(string fileName, string arguments, string workingFolder = null, string input = "")
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                WorkingDirectory = workingFolder ?? Bin,
            };
            using (Process process = Process.Start(startInfo))
            {
                // Input is written and closed before output is read, so a child reading the
                // console gets these characters and then end of input. Reading output to the end
                // before WaitForExit keeps a child with a full output pipe from blocking.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        internal static string Query(string folder, string sql)
        {
            // Path and SQL are each quoted, so the space in the working folder path stays within
            // one argument. Newlines in the trimmed output are replaced, so rows 1|alice and 2|bob
            // come back as 1|alice;2|bob.
            return Run("sqlite3", "\"" + Path.Combine(folder, "Results", "Reports.mdb") + "\" \"" + sql + "\"").Trim().Replace("\n", ";");
        }

        /// <summary>A working folder, with a space in its path, holding the built Templates/ and config.xml, edited.</summary>
        internal static string NewWorkingFolder(Func<string, string> editConfig)
        {
            // A new Guid keeps each test's folder apart, and the space in the name puts paths with
            // spaces through the program.
            string folder = Path.Combine(Path.GetTempPath(), "Working folder " + Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "Templates"));
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "Templates")))
                File.Copy(file, Path.Combine(folder, "Templates", Path.GetFileName(file)));
            // The edits are plain text replacements, so one whose text is not in config.xml
            // changes nothing.
            File.WriteAllText(Path.Combine(folder, "config.xml"), editConfig(File.ReadAllText(Path.Combine(Bin, "config.xml"))));
            return folder;
        }

        static string RunProgram(string folder)
        {
            return Run("mono", Path.Combine(Bin, "NEvolutionMetrics.exe"), folder, "xxxx");
        }

        [Fact]
        public void StartupMakesTheResultsAndTheReportsAreOpenedAtTheEnd()
        {
            // Every Active="true" in the config becomes false, so the stages are off, yet the
            // Results folders and Reports.mdb must still appear.
            string folder = NewWorkingFolder(config => config.Replace("Active=\"true\"", "Active=\"false\""));

            string output = RunProgram(folder);

            Assert.Contains("Collect NDepend results:\tFalse", output);
            foreach (string subfolder in new[] { "NDependProjectFiles", "NDependOutput", "Builds" })
                Assert.True(Directory.Exists(Path.Combine(folder, "Results", subfolder)), subfolder);
            Assert.True(File.Exists(Path.Combine(folder, "Results", "Reports.mdb")));
            Assert.Contains("program completed", output);
            Assert.Contains("== Revision", output);
            Assert.Contains("== MethodMetric", output);
        }

        [Fact]
        public void StartupFailsOnAnInvalidConfig()
        {
            // Three broken configs: a renamed Svn/RepositoryURL node, a BuildReleases node without
            // Active, and the file cut to its first 20 characters so it is not well-formed XML.
            string noNode = RunProgram(NewWorkingFolder(config => config.Replace("<RepositoryURL>", "<Repository>").Replace("</RepositoryURL>", "</Repository>")));
            string noAttribute = RunProgram(NewWorkingFolder(config => config.Replace("<BuildReleases Active=\"true\" />", "<BuildReleases />")));
            string brokenConfig = RunProgram(NewWorkingFolder(config => config.Substring(0, 20)));

            Assert.Contains("Exception: Invalid config file - Svn/RepositoryURL node not present", noNode);
            Assert.Contains("Invalid config file - Active attribute not present in BuildReleases node", noAttribute);
            Assert.Contains("Exception: Invalid config file: ", brokenConfig);
            foreach (string output in new[] { noNode, noAttribute, brokenConfig })
            {
                Assert.Contains("System startup has failed", output);
                Assert.DoesNotContain("NEvolutionMetrics will run", output);
            }
        }

        [Fact]
        public void AStageThatThrowsClosesTheProgram()
        {
            // Stages are switched off, then NDepend collection alone is turned back on. With no
            // analysis run, the fresh folder has no NDependMain.xml, and the error that follows
            // must end the program.
            string folder = NewWorkingFolder(config => config.Replace("Active=\"true\"", "Active=\"false\"")
                .Replace("<CollectNDependData Active=\"false\" />", "<CollectNDependData Active=\"true\" />"));

            string output = RunProgram(folder);

            Assert.Contains("NDependMain.xml", output);
            Assert.Contains("Stack Trace:", output);
            Assert.Contains("Sorry, the program will have to close", output);
            Assert.DoesNotContain("program completed", output);
        }

        [Fact]
        public void AllStagesGatherTwoReleasesIntoTheReports()
        {
            // Builds a repository in which revision 1, by alice, imports the Calculator project
            // under trunk. Revision 2, by bob, adds Total() to Adder and puts Root.cs at the
            // repository root, outside trunk.
            string repository = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string url = "file://" + repository + "/trunk";
            Run("svnadmin", "create " + repository);
            Run("svn", "import -q " + Path.Combine(Bin, "..", "..", "..", "Calculator") + " " + url + "/Calculator -m First --username alice");
            Run("svn", "checkout -q file://" + repository + " " + repository + "/wc");
            string source = Path.Combine(repository, "wc", "trunk", "Calculator", "Calculator.cs");
            File.WriteAllText(source, File.ReadAllText(source).Replace("int m_Total;", "int m_Total;\n        public int Total() { return m_Total; }"));
            File.WriteAllText(Path.Combine(repository, "wc", "Root.cs"), "class Root { }");
            Run("svn", "add -q " + repository + "/wc/Root.cs");
            Run("svn", "commit -q " + repository + "/wc -m Second --username bob");
            // The config's sample repository URL is pointed at trunk of the new repository.
            string folder = NewWorkingFolder(config => config.Replace("file:///tmp/repository/trunk", url));
            string builds = Path.Combine(folder, "Results", "Builds");

            string output = RunProgram(folder);

            Assert.Contains("program completed", output);
            // Check out releases
            Assert.DoesNotContain("Total()", File.ReadAllText(Path.Combine(builds, "1", "Calculator", "Calculator.cs")));
            Assert.Contains("Total()", File.ReadAllText(Path.Combine(builds, "2", "Calculator", "Calculator.cs")));
            // Build releases
            Assert.True(File.Exists(Path.Combine(builds, "1", "Calculator", "bin", "Debug", "Calculator.dll")));
            Assert.True(File.Exists(Path.Combine(builds, "2", "Calculator", "bin", "Debug", "Calculator.dll")));
            // Collect Svn log: designer, AssemblyInfo and non-source files are left out, and a file at the root has no project
            Assert.Equal("1|alice;2|bob", Query(folder, "SELECT RevisionNo, Author FROM Revision ORDER BY RevisionNo"));
            Assert.Equal("1|A|Calculator.cs|Calculator|Calculator;2|A|Root.cs||Root;2|M|Calculator.cs|Calculator|Calculator",
                Query(folder, "SELECT RevisionNo, Action, Filename, Project, Type FROM Change ORDER BY RevisionNo, Filename DESC"));
            // Create NDepend project files
            XmlDocument project = new XmlDocument();
            project.Load(Path.Combine(folder, "Results", "NDependProjectFiles", "2.xml"));
            Assert.Equal("2", project.DocumentElement.GetAttribute("AppName"));
            // Expected paths are joined with a backslash, not Path.Combine, so they match only a
            // Windows-style separator in what the program wrote.
            Assert.Equal(Path.Combine(folder, "Results", "NDependOutput") + "\\2", project.SelectSingleNode("NDepend/OutputDir").InnerText);
            Assert.Equal(builds + "\\2\\Calculator\\bin\\Debug", project.SelectSingleNode("NDepend/Dirs/Dir").InnerText);
            Assert.Equal("Calculator", project.SelectSingleNode("NDepend/Assemblies/Name").InnerText);
            // Run NDepend analysis
            Assert.True(File.Exists(Path.Combine(folder, "Results", "NDependOutput", "1", "NDependMain.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "Results", "NDependOutput", "2", "NDependMain.xml")));
            // Collect NDepend results
            Assert.Equal("1|Calculator|2|1;2|Calculator|2|2", Query(folder, "SELECT RevNo, Assembly, NbTypes, NbMethods FROM AssemblyMetric ORDER BY RevNo"));
            // Adder's NbMethods goes from 1 to 2 as Total() is added, while NbFields stays 1 for
            // m_Total; the stub counts declared methods, constructors excluded.
            Assert.Equal("1|Calculator|Adder|1|1;2|Calculator|Adder|2|1", Query(folder, "SELECT RevNo, Assembly, TypeName, NbMethods, NbFields FROM TypeMetric WHERE TypeName = 'Adder' ORDER BY RevNo"));
            // Method names come from the stub as the name plus parameter type names, so Add(int)
            // is Add(Int32) with 1 parameter, and Total() has 0.
            Assert.Equal("1|Add(Int32)|1|Adder|Calculator;2|Add(Int32)|1|Adder|Calculator;2|Total()|0|Adder|Calculator",
                Query(folder, "SELECT RevNo, Name, Parameters, Type, Assembly FROM MethodMetric ORDER BY RevNo, Name"));
        }
    }
}
