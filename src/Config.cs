/*
 * Reads the pipeline's settings from config.xml and serves them through static properties that
 * query the loaded XML document on every access. Load must run first, since every property and
 * list reader goes through m_configDoc. Validate then reads each setting, so a missing node or
 * Active attribute throws at start-up rather than midway through a run. It also fills the two
 * lists of revision numbers and assembly names that the managers loop over. Nested Stages exposes
 * one on/off switch per pipeline step.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace NEvolutionMetrics
{
    class Config
    {
        /// <summary>
        /// Parsed config.xml shared by every accessor; it is null until Load runs, so reading any
        /// property before that throws a NullReferenceException.
        /// </summary>
        static XmlDocument m_configDoc;

        internal static void Load()
        {
            m_configDoc = new XmlDocument();

            try
            {
                // The relative file name resolves against the process's current directory.
                m_configDoc.Load("config.xml");
            }
            catch (Exception ex)
            {
                // Any load failure, whether a missing file or malformed XML, surfaces as a plain
                // Exception whose message starts with Invalid config file.
                throw new Exception("Invalid config file: " + ex.Message);
            }
        }

        internal static void Validate()
        {
            // The values are discarded; each read exists so that GetNode or GetAttribute throws
            // now, naming the missing XPath or attribute.
            string test = SvnUserName;
            test = SvnPassword;
            test = SvnRepositoryURL;
            test = SvnExecutablePath;
            test = MSBuildExecutablePath;
            test = BuildFileRelativePath;
            test = BinDirectoryRelativePath;
            test = NDependConsoleExecutablePath;
            bool btest = VerboseMode;
            btest = Stages.CollectSvnLogData;
            btest = Config.Stages.CheckOutReleases;
            btest = Config.Stages.BuildReleases;
            btest = Config.Stages.CreateNDependProjectFiles;
            btest = Config.Stages.RunNDependAnalysis;
            btest = Config.Stages.CollectNDependData;
            // These two fill the static lists by appending, so calling Validate a second time
            // repeats every revision and assembly name.
            GetSvnRevisions();
            GetNDependAssemblies();
        }

        /// <summary>
        /// Filled only by Validate, in document order; duplicates in config.xml are kept, so a
        /// revision listed twice is processed twice by every stage.
        /// </summary>
        internal static List<int> SvnRevisionNos = new List<int>();
        internal static List<string> NDependAssemblies = new List<string>();

        /// <summary>
        /// The XPath is relative to the root element. A missing node throws with the query in its
        /// message instead of returning null.
        /// </summary>
        private static XmlNode GetNode(string XPathQuery)
        {
            XmlNode node = m_configDoc.DocumentElement.SelectSingleNode(XPathQuery);
            if (node == null) throw new Exception("Invalid config file - " + XPathQuery + " node not present");
            return node;        
        }

        /// <summary>
        /// Throws with both the attribute and node names when the attribute is absent; an attribute
        /// that is present but empty is returned as is.
        /// </summary>
        private static XmlAttribute GetAttribute(XmlNode Node, string AttributeName)
        {
            XmlAttribute attribute = Node.Attributes[AttributeName];
            if (attribute == null) throw new Exception("Invalid config file - " + AttributeName + " attribute not present in " + Node.Name + " node");
            return attribute;
        }

        private static void GetNDependAssemblies()
        {
            // Unlike the properties, an absent NDepend/Assemblies section gives an empty list
            // without error. InnerXml keeps entities escaped, so a name containing & is stored as
            // &amp;.
            XmlNodeList Assemblies = m_configDoc.DocumentElement.SelectNodes("NDepend/Assemblies/Name");
            foreach (XmlNode xmlNode in Assemblies)
            {
                NDependAssemblies.Add(xmlNode.InnerXml);
            }
        }

        private static void GetSvnRevisions()
        {
            XmlNodeList revisionNodes = m_configDoc.DocumentElement.SelectNodes("Svn/Releases/RevisionNo");
            foreach (XmlNode xmlNode in revisionNodes)
            {
                try
                {
                    // Entries that are not integers, such as "12a" or an empty element, are
                    // dropped silently by the empty catch, and that release then takes part in no
                    // stage.
                    SvnRevisionNos.Add(int.Parse(xmlNode.InnerXml));
                }
                catch { }

            }
        }

        internal static string SvnUserName
        { 
            // An empty UserName is allowed and returned as ""; SvnManager then omits the
            // --username switch.
            get { return GetNode("Svn/UserName").InnerText; }
        }

        internal static string SvnPassword
        {
            get { return GetNode("Svn/Password").InnerText; }
        }

        internal static string SvnRepositoryURL
        {
            get { return GetNode("Svn/RepositoryURL").InnerText; }
        }

        internal static string SvnExecutablePath
        {
            get { return GetNode("Svn/ExecutablePath").InnerText; }
        }

        internal static string MSBuildExecutablePath
        {
            get { return GetNode("MSBuild/ExecutablePath").InnerText; }
        }

        internal static string BuildFileRelativePath
        {
            get { return GetNode("MSBuild/BuildFileRelativePath").InnerText; }
        }

        internal static string BinDirectoryRelativePath
        {
            get { return GetNode("NDepend/BinDirectoryRelativePath").InnerText; }
        }

        internal static string NDependConsoleExecutablePath
        {
            get { return GetNode("NDepend/ConsoleExecutablePath").InnerText; }
        }

        internal static bool VerboseMode
        {
            // Case-insensitive: "true" or "TRUE" gives true, while any other text, including "yes"
            // or "1", gives false.
            get { return GetNode("General/VerboseMode").InnerText.ToUpper() == "TRUE"; }
        }

        /// <summary>
        /// Each switch re-reads its node on every access and needs both the node and its Active
        /// attribute; Active follows the same case-insensitive TRUE rule as VerboseMode.
        /// </summary>
        internal class Stages
        {
            internal static bool CollectSvnLogData
            {
                get {
                    XmlNode CollectSvnLogDataNode = GetNode("Stages/CollectSvnLogData");
                    XmlAttribute CollectSvnLogDataNodeActiveProperty = GetAttribute(CollectSvnLogDataNode, "Active");
                    string active = CollectSvnLogDataNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }

            internal static bool CheckOutReleases
            {
                get
                {
                    XmlNode CheckOutReleasesNode = GetNode("Stages/CheckOutReleases");
                    XmlAttribute CheckOutReleasesNodeActiveProperty = GetAttribute(CheckOutReleasesNode, "Active");
                    string active = CheckOutReleasesNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }

            internal static bool BuildReleases
            {
                get
                {
                    XmlNode BuildReleasesNode = GetNode("Stages/BuildReleases");
                    XmlAttribute BuildReleasesNodeActiveProperty = GetAttribute(BuildReleasesNode, "Active");
                    string active = BuildReleasesNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }

            internal static bool CreateNDependProjectFiles
            {
                get
                {
                    XmlNode CreateNDependProjectFilesNode = GetNode("Stages/CreateNDependProjectFiles");
                    XmlAttribute CreateNDependProjectFilesNodeActiveProperty = GetAttribute(CreateNDependProjectFilesNode, "Active");
                    string active = CreateNDependProjectFilesNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }

            internal static bool RunNDependAnalysis
            {
                get
                {
                    XmlNode RunNDependAnalysisNode = GetNode("Stages/RunNDependAnalysis");
                    XmlAttribute RunNDependAnalysisNodeActiveProperty = GetAttribute(RunNDependAnalysisNode, "Active");
                    string active = RunNDependAnalysisNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }

            internal static bool CollectNDependData
            {
                get
                {
                    XmlNode CollectNDependDataNode = GetNode("Stages/CollectNDependData");
                    XmlAttribute CollectNDependDataNodeActiveProperty = GetAttribute(CollectNDependDataNode, "Active");
                    string active = CollectNDependDataNodeActiveProperty.Value;
                    return (active.ToUpper() == "TRUE");
                }
            }
        }
    }
}
