/*
 * Runs svn for the pipeline. CheckOutReleases checks out each configured revision into its own
 * Builds folder. CollectLogData empties the revision and change tables, then dumps the
 * repository's verbose XML log into Results\SvnLog.xml. It streams that file, inserting one
 * revision row per log entry and one change row per changed C# or VB source file. User name and
 * password are added to each svn call only when they are set in the configuration.
 */
using System;
using System.IO;
using System.Xml;

namespace NEvolutionMetrics
{
    class SvnManager
    {
        /// <summary>
        /// Name of the log dump inside Results, shared by the method that writes it and the one
        /// that reads it.
        /// </summary>
        static string logFileName = "SvnLog.xml";

        internal static void CheckOutReleases()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - checking out releases");
            Console.WriteLine();
            string verbose = " -q";
            if (Config.VerboseMode) verbose = "";

            foreach (int svnRevisionNo in Config.SvnRevisionNos)
            {
                // Each revision gets its own working copy pinned with -r; for revision 120 the
                // files land in Builds\120, which BuildReleases and CreateProjectFiles later use.
                string args = "checkout " + Config.SvnRepositoryURL + " ";
                args += "\"" + FileManager.Directories.Builds.FullName + "\\" + svnRevisionNo.ToString() + "\"";
                args += verbose;
                args += " -r " + svnRevisionNo.ToString();
                args += GetUsernameArg() + GetPasswordArg();
                ProcessManager.StartProcess(Config.SvnExecutablePath, args,true);
                Console.WriteLine(DateTime.Now.ToString() + " - Revision no. " + svnRevisionNo.ToString() +" checked out");
            }

            Console.WriteLine();
            Console.WriteLine(DateTime.Now.ToString()  + " - All Releases checked out");
            Console.WriteLine();
        }

        static void CreateSvnLogFile()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - creating Svn log file");
            Console.WriteLine();
            // -v lists the changed paths of each entry, which the change rows need, and --xml
            // produces the format that CollectLogData parses.
            string args = " log " + Config.SvnRepositoryURL + " -v --xml ";
            args += GetUsernameArg() + GetPasswordArg();
            // The argument string ends with a redirect into Results\SvnLog.xml, the file
            // CollectLogData opens next.
            args += " > \"" + FileManager.Directories.Results.FullName + "\\" + logFileName + "\"";
            ProcessManager.StartProcess(Config.SvnExecutablePath, args,true);
            Console.WriteLine(DateTime.Now.ToString() + " - Svn log file created");
            Console.WriteLine();
        }

        static string GetUsernameArg()
        {
            // An empty user name adds no switch at all; otherwise the value is appended unquoted.
            if (Config.SvnUserName.Length > 0) return " --username " + Config.SvnUserName;
            return "";         
        }

        static string GetPasswordArg()
        {
            if (Config.SvnPassword.Length > 0) return " --password " + Config.SvnPassword;
            return "";         
        }

        internal static void CollectLogData()
        {
            // Old rows are deleted before the log is regenerated, so a failure later in this
            // method leaves the svn tables empty or only partly filled.
            DatabaseManager.ClearSvnData();
            CreateSvnLogFile();
            Console.WriteLine(DateTime.Now.ToString() + " - collecting SvnLog file data");
            Console.WriteLine();
            FileStream SvnLogFile = new FileStream(FileManager.Directories.Results.FullName + "\\" + logFileName, FileMode.OpenOrCreate,FileAccess.Read,FileShare.Read);
            int revisionNo;
            string author;
            // Declared outside the loop, so an entry with an empty date reuses the previous
            // entry's date, or DateTime's default value for the first entry.
            DateTime checkinDate = new DateTime() ;
            XmlReader reader = XmlReader.Create(SvnLogFile);

            try
            {
                reader.MoveToContent();

                while (reader.Read())
                {
                    reader.MoveToContent();

                    // Within each logentry the reads move only forward: the revision attribute,
                    // then author, then date, then the paths.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "logentry")
                    {
                        revisionNo = int.Parse(reader.GetAttribute("revision"));
                        reader.ReadToDescendant("author");
                        author = reader.ReadElementContentAsString();
                        reader.ReadToNextSibling("date");
                        String CheckinDateString = reader.ReadElementContentAsString();
                        if (CheckinDateString.Length > 0) checkinDate = DateTime.Parse(CheckinDateString);
                        InsertRevision(revisionNo, author, checkinDate);
                        reader.ReadToNextSibling("paths");
                        // An entry with no path element still gets its revision row, but no change
                        // rows.
                        if (reader.ReadToDescendant("path"))
                        {
                            string action;
                            string file;
                            action = reader.GetAttribute("action");
                            reader.MoveToContent();
                            file = reader.ReadElementContentAsString();
                            InsertChange(revisionNo, action, file);

                            // Every further path sibling becomes its own change row for the same
                            // revision.
                            while (reader.ReadToNextSibling("path"))
                            {
                                reader.MoveToContent();
                                action = reader.GetAttribute("action");
                                reader.MoveToContent();
                                file = reader.ReadElementContentAsString();
                                InsertChange(revisionNo, action, file);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (reader != null) reader.Close();
                SvnLogFile.Close();
            }

            Console.WriteLine(DateTime.Now.ToString() + " - Svn log data collected in database");
            Console.WriteLine();
        }

        static void InsertRevision(int RevisionNo, string Author, DateTime Date)
        {
            string cmd = "Insert into revision (RevisionNo, Author, [Date]) VALUES (?, ?, ?)";
            // The date is stored as text from DateTime.ToString, so its format follows the
            // machine's current culture.
            DatabaseManager.ExecuteDatabaseCommand(cmd, RevisionNo, Author, Date.ToString());
        }

        /// <summary>
        /// Keeps only .cs and .vb files, in any case, and skips designer files and any name
        /// containing assemblyinfo; for example /trunk/Proj/Form1.Designer.cs and
        /// /trunk/Proj/README.txt add nothing.
        /// </summary>
        static void InsertChange(int RevisionNo, string Action, string Path)
        {
            string filename = System.IO.Path.GetFileName(Path);
            string fileExtension = System.IO.Path.GetExtension(Path);
            // GetExtension includes the dot, as in ".cs", so the dot is removed before the
            // extension is compared.
            if (fileExtension.StartsWith("."))
                fileExtension = fileExtension.Substring(1);

            if (fileExtension.Length == 0) return;
            if (fileExtension.ToLower() != "cs" && fileExtension.ToLower() != "vb") return;
            if (filename.ToLower().EndsWith("designer.cs")) return;
            if (filename.ToLower().EndsWith("designer.vb")) return;
            if (filename.ToLower().Contains("assemblyinfo")) return;

            string[] tokens = filename.Split('.');
            // Name is the text before the first dot, so Parser.Helper.cs is stored with Type
            // Parser.
            string Name = tokens[0];

            string[] tokensPath = Path.Split('/');
            // For "/trunk/Proj/File.cs" the split gives "", "trunk", "Proj" and the project is "Proj";
            // a file at the repository root, such as "/File.cs", has no project.
            string Project = tokensPath.Length > 2 ? tokensPath[2] : "";

            string cmd = "Insert into change (RevisionNo, [Action], [Path], [FileExtension], [Filename], [Project], [Type]) VALUES (?, ?, ?, ?, ?, ?, ?)";
            DatabaseManager.ExecuteDatabaseCommand(cmd, RevisionNo, Action, Path, fileExtension, filename, Project, Name);
        }
    }
}
