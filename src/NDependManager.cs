/*
 * Runs the NDepend steps for each configured revision. CreateProjectFiles writes one project file
 * from the template, pointing at that revision's built binaries. RunAnalysis runs the console tool
 * on each file. CollectData reads the NDependMain.xml each run leaves in NDependOutput\<revision>
 * and inserts assembly, type and method metrics into the reports database. The static m_ResultsDoc
 * holds the results of the revision being imported, and IsInTypeList queries it while method rows
 * are matched to their types.
 */
using System;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;

namespace NEvolutionMetrics
{
    class NDependManager
    {
        /// <summary>
        /// Replaced for each revision in CollectData; IsInTypeList reads it, so type lookups see
        /// only the revision currently being imported.
        /// </summary>
        static XmlDocument m_ResultsDoc;

        internal static void CollectData()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - Importing NDepend results to database " );
            Console.WriteLine();
            // All three metric tables are emptied first, so after this stage they hold only the
            // revisions in the current configuration.
            DatabaseManager.ClearNDependData();

            foreach (int svnRevisionNo in Config.SvnRevisionNos)
            {
                m_ResultsDoc = new XmlDocument();
                // Throws if a revision has no NDependMain.xml, leaving the tables filled only with
                // the revisions processed before it.
                m_ResultsDoc.Load(FileManager.Directories.NDependOutput.FullName + "\\" + svnRevisionNo.ToString() + "\\NDependMain.xml");
                XmlNodeList AssemblyNodeList = m_ResultsDoc.DocumentElement.SelectNodes("AssembliesMetrics/Assembly");
                ImportMetrics(svnRevisionNo, AssemblyNodeList, "AssemblyMetric", "Assembly");
                XmlNodeList TypeNodeList = m_ResultsDoc.DocumentElement.SelectNodes("TypesMetrics/TypeMetric");
                ImportMetrics(svnRevisionNo, TypeNodeList, "TypeMetric", "Type");            
                XmlNodeList MethodNodeList = m_ResultsDoc.DocumentElement.SelectNodes("CQLResult/Group/Query/Rows/Row");
                ImportMetricsForMethods(svnRevisionNo, MethodNodeList, TypeNodeList);
                Console.WriteLine();
            }

            Console.WriteLine(DateTime.Now.ToString() + " - NDepend results imported into database ");
            Console.WriteLine();
        }

        static void ImportMetricsForMethods(int RevNo, XmlNodeList methodNodeList, XmlNodeList typeNodeList)
        {
            foreach (XmlNode methodNode in methodNodeList)
            {
                string name = methodNode.Attributes["Name"].Value;
                string fullName = methodNode.Attributes["FullName"].Value;

                // Rows whose FullName equals STAT, in any case, are skipped and never inserted.
                if (fullName.ToUpper() == "STAT")
                    continue;
                
                // Children are read by position, so the query's columns must come in the order CC,
                // Ca, Ce, level, LOC, comment LOC, parameters, variables, comment percentage,
                // rank; a row with fewer than ten children throws.
                string cc = methodNode.ChildNodes[0].InnerText;
                string ca = methodNode.ChildNodes[1].InnerText;
                string ce = methodNode.ChildNodes[2].InnerText;
                string methodLevel = methodNode.ChildNodes[3].InnerText;
                string loc = methodNode.ChildNodes[4].InnerText;
                string locComment = methodNode.ChildNodes[5].InnerText;
                string parameters = methodNode.ChildNodes[6].InnerText;
                string variables = methodNode.ChildNodes[7].InnerText;
                string commentPercentage = methodNode.ChildNodes[8].InnerText;
                string methodRank = methodNode.ChildNodes[9].InnerText;

                string methodMetricInsert = "INSERT INTO MethodMetric (RevNo, Name, FullName, CC, MethodCa, MethodCe, MethodLevel, LOC, LOComment, [Parameters], Variables, PercentageComment, MethodRank, Type, Assembly) ";
                // The revision number is inlined as a literal, while the fourteen remaining values
                // go in as positional parameters matching the fourteen ? marks in order.
                methodMetricInsert += "SELECT " + RevNo.ToString() + ", ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?";

                DatabaseManager.ExecuteDatabaseCommand(methodMetricInsert, name, fullName, cc, ca, ce, methodLevel, loc, locComment, parameters, variables, commentPercentage, methodRank, GetTypeName(fullName,typeNodeList), GetAssemblyName(fullName));
            }

            Console.WriteLine(DateTime.Now.ToString() + " - Method metrics collected for Revision " + RevNo.ToString());
        }

        /// <summary>
        /// Builds one INSERT per node from the node's attributes, so every attribute name that is
        /// kept must also be a column in TableName.
        /// </summary>
        static void ImportMetrics(int RevNo, XmlNodeList NodeList, string TableName, string MetricName)
        {
            foreach (XmlNode xmlNode in NodeList)
            {
                string cols = "([RevNo],";
                string vals = RevNo.ToString() + ",";

                foreach (XmlAttribute attribute in xmlNode.Attributes)
                {
                    // Attributes whose names start with IsBad, in any case, are left out of the
                    // insert entirely.
                    if (attribute.Name.ToUpper().StartsWith("ISBAD"))
                        continue;

                    // Single quotes and percent signs are stripped, and a lone dash becomes 0; for
                    // example "45%" becomes 45 and "It's" becomes "Its".
                    string val = attribute.Value.Replace("'", "").Replace("%", "");
                    if (val == "-") val = "0";
                    string quote = "";

                    // Only values that float.Parse accepts are written unquoted; anything else is
                    // wrapped in single quotes as a text literal, so 3.5 stays bare while Lib.Core
                    // becomes 'Lib.Core'.
                    try
                    {
                        float.Parse(val);
                    }
                    catch
                    {
                        quote = "'";
                    }

                    if (xmlNode.Name.ToUpper() == "ASSEMBLY" && attribute.Name.ToUpper() == "ASSEMBLY")
                    {
                        val = FilterOutVersionInfo(val);
                    }

                    // A type row gets an extra Assembly column taken from its namespace, placed
                    // just before the namespace column: a TypeNamespace of Lib.Core.Util adds
                    // [Assembly] 'Lib'.
                    if (xmlNode.Name.ToUpper() == "TYPEMETRIC" && attribute.Name.ToUpper() == "TYPENAMESPACE")
                    {
                        cols += "[Assembly],";
                        vals += "'" + GetAssemblyName(val) + "',";
                    }

                    cols += "[" + attribute.Name + "],";
                    vals += quote + val + quote + ",";
                }

                cols = cols.TrimEnd(',') + ")";
                vals = vals.TrimEnd(',');

                string cmd = "INSERT INTO " + TableName + " " + cols + " SELECT " + vals;
                DatabaseManager.ExecuteDatabaseCommand(cmd);
            }
            Console.WriteLine(DateTime.Now.ToString() + " - " + MetricName + " metrics collected for Revision " + RevNo.ToString());
        }

        /// <summary>
        /// Takes the text before the first dot, so Lib.Core.Util gives Lib; a name without dots is
        /// returned unchanged.
        /// </summary>
        static string GetAssemblyName(string FullName)
        {
            if (!FullName.Contains(".")) return FullName;
            
            string[] tokens = FullName.Split('.');
            return tokens[0];
        }

        /// <summary>
        /// Walks the dot-separated parts of a method's full name backwards from the second-to-last
        /// part and returns the first one that is a TypeName in the current results; the first part
        /// is never tried. For Lib.Core.Parser.Parse(), Parser is checked, then Core, and "" is
        /// returned if neither matches.
        /// </summary>
        static string GetTypeName(string MethodFullName, XmlNodeList typeNodeList)
        {
            if (!MethodFullName.Contains(".")) return MethodFullName;

            string[] tokens = MethodFullName.Split('.');

            int i = tokens.Length - 2;
            while (!IsInTypeList(tokens[i]))
            {
                i--;
                if (i <= 0) return "";
            }

            return tokens[i];
        }

        static bool IsInTypeList(string MethodFullNameSection)
        {
            if (MethodFullNameSection.Length == 0) return false;
            // The part is placed inside a single-quoted XPath literal, so only an exact,
            // case-sensitive TypeName match counts.
            XmlNode TypeNode = m_ResultsDoc.DocumentElement.SelectSingleNode("TypesMetrics/TypeMetric[@TypeName='"+MethodFullNameSection+"']");
            return TypeNode != null;
        }

        static string FilterOutVersionInfo(string AssemblyName)
        {
            Regex regEx = new Regex("\\sv[0-9]");
            Match match = regEx.Match(AssemblyName);
            if (!match.Success)
                return AssemblyName;

            return AssemblyName.Substring(0, match.Index);
        }

        internal static void RunAnalysis()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - NDepend analysis started");
            Console.WriteLine();
            // Each run reads <revision>.xml from NDependProjectFiles, so CreateProjectFiles must
            // have written that file first.
            foreach (int svnRevisionNo in Config.SvnRevisionNos)
            {
                //launch NDepend        
                string verbose = " /silent";
                if (Config.VerboseMode) verbose = "";
                string args = "\"" + FileManager.Directories.NDependProjectFiles.FullName + "\\" +  svnRevisionNo.ToString() + ".xml\"" + verbose;
                ProcessManager.StartProcess(Config.NDependConsoleExecutablePath, args,true);
                Console.WriteLine();
                Console.WriteLine(DateTime.Now.ToString() + " - NDepend analysis completed for Revision " + svnRevisionNo.ToString());
            }
            Console.WriteLine(DateTime.Now.ToString() + " - NDepend analysis completed");
            Console.WriteLine();
        }

        internal static void CreateProjectFiles()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - creating NDepend project files");
            Console.WriteLine();

            foreach (int svnRevisionNo in Config.SvnRevisionNos)
            {
                // The template is reloaded for each revision, so the Dir and Name elements
                // appended below never carry over from one revision to the next.
                XmlDocument ndxml = new XmlDocument();
                ndxml.Load(FileManager.Directories.Templates.FullName + "\\NDependProjectFile.xml");
                // The template must contain an NDepend root with an AppName attribute and
                // OutputDir, Dirs and Assemblies children; if any of these is missing, the lookups
                // throw a NullReferenceException.
                ndxml.SelectSingleNode("NDepend").Attributes["AppName"].Value = svnRevisionNo.ToString();
                // CollectData later reads NDependMain.xml from this same folder, so the two paths
                // must stay in step.
                ndxml.SelectSingleNode("NDepend/OutputDir").InnerText = FileManager.Directories.NDependOutput.FullName + "\\" + svnRevisionNo.ToString();
                XmlElement newDirElement = ndxml.CreateElement("Dir");
                // Points the analysis at the revision's build output, Builds\<revision> plus the
                // configured bin path, which BuildReleases fills.
                newDirElement.InnerText = FileManager.Directories.Builds.FullName + "\\" + svnRevisionNo.ToString() + "\\" + Config.BinDirectoryRelativePath;
                ndxml.SelectSingleNode("NDepend/Dirs").AppendChild(newDirElement);

                XmlNode AssembliesNode = ndxml.SelectSingleNode("NDepend/Assemblies");
                foreach (string assemblyName in Config.NDependAssemblies)
                {
                                   
                    XmlElement assemblyElement = ndxml.CreateElement("Name");
                    assemblyElement.InnerText = assemblyName;
                    AssembliesNode.AppendChild(assemblyElement);

                }

                string fileName = FileManager.Directories.NDependProjectFiles.FullName + "\\" + svnRevisionNo.ToString() + ".xml";
                // Creating the writer overwrites any existing project file for the revision, and
                // the using block closes the file even if writing throws.
                using (XmlTextWriter xw = new XmlTextWriter(fileName, Encoding.Default))
                {
                    xw.Formatting = System.Xml.Formatting.Indented;

                    // Write the XML into a formatting XmlTextWriter
                    ndxml.WriteTo(xw);
                    xw.Flush();
                }
            }

            Console.WriteLine(DateTime.Now.ToString() + " - NDepend project files created");
            Console.WriteLine();
        }
    }
}
