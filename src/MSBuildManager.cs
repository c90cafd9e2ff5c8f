/*
 * Rebuilds each checked-out release, starting one process per configured revision on the build
 * file at the configured relative path inside Builds\<revision>. CheckOutReleases must have filled
 * those folders first. Verbose mode raises the log level from quiet to normal.
 */
using System;

namespace NEvolutionMetrics
{
    class MSBuildManager
    {
        internal static void BuildReleases()
        {
            Console.WriteLine(DateTime.Now.ToString() + " - building release code");
            Console.WriteLine();
            string verbose = " /v:quiet";
            if (Config.VerboseMode) verbose = "/v:normal";

            foreach (int svnRevisionNo in Config.SvnRevisionNos)
            {
                string args = "\"" + FileManager.Directories.Builds.FullName + "\\" + svnRevisionNo.ToString() + "\\" + Config.BuildFileRelativePath + "\" /nologo /t:Rebuild " + verbose;
                ProcessManager.StartProcess(Config.MSBuildExecutablePath, args,true);
                Console.WriteLine(DateTime.Now.ToString() + " - Revision no. " + svnRevisionNo.ToString() + " built");
            }

            Console.WriteLine();
            Console.WriteLine(DateTime.Now.ToString() + " - All Releases built");
            Console.WriteLine();
        }
    }
}
