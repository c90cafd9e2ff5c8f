/*
 * Creates the Results folder and its NDependProjectFiles, NDependOutput and Builds subfolders
 * under the current directory. These, together with the existing Templates folder, are exposed
 * through Directories. Every path in the other managers builds on them, so SetupFolders must run
 * first; until then each property is null.
 */
using System.IO;

namespace NEvolutionMetrics
{
    class FileManager
    {
        static DirectoryInfo m_Results;
        static DirectoryInfo m_NDependProjectFiles;
        static DirectoryInfo m_NDependOutput;
        static DirectoryInfo m_Builds;
        static DirectoryInfo m_Templates;

        internal static void SetupFolders()
        {
            m_Results = Directory.CreateDirectory("Results");
            m_NDependProjectFiles = Directory.CreateDirectory(Directories.Results.FullName + "\\NDependProjectFiles");
            m_NDependOutput = Directory.CreateDirectory(Directories.Results.FullName + "\\NDependOutput");
            m_Builds = Directory.CreateDirectory(Directories.Results.FullName + "\\Builds");
            // Templates is only referenced, not created, so the template files must already exist
            // there.
            m_Templates = new DirectoryInfo("Templates");
        }

        internal class Directories
        {
            internal static DirectoryInfo Templates { get { return m_Templates; } }
            internal static DirectoryInfo Results { get { return m_Results; } }
            internal static DirectoryInfo NDependProjectFiles { get { return m_NDependProjectFiles; } }
            internal static DirectoryInfo NDependOutput { get { return m_NDependOutput; } }
            internal static DirectoryInfo Builds { get { return m_Builds; } }
        }
    }
}
