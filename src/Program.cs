/*
 * Loads and validates the configuration, prepares folders and the database, then runs the enabled
 * stages in a fixed order: Subversion checkout, build and log collection, then NDepend project
 * creation, analysis and data collection. Config.Load runs before Config.Validate, and both run
 * before any stage. An exception in either phase prints its message, waits for a key and ends
 * without opening the reports. On success the reports database file is opened through cmd.exe.
 */
using System;
using System.Collections.Generic;

namespace NEvolutionMetrics
{
    class Program
    {
        static void Main(string[] args)
        {
            // Startup failures show only the message, not a stack trace, and return before the
            // introduction appears or any stage runs.
            try
            {
                Config.Load();
                Config.Validate();
                FileManager.SetupFolders();
                DatabaseManager.SetUpDatabase();
            }
            catch (Exception exception)
            {
				Console.WriteLine("Exception: " + exception.Message);
				Console.WriteLine();
                Console.WriteLine("System startup has failed - press any key to close this window.");
                Console.ReadKey(true);
                return;
            }

            try
            {
                WriteIntroduction();

                // Each stage runs only when its flag is set, always in this order; an exception in
                // one skips every later stage.
                if (Config.Stages.CheckOutReleases) { SvnManager.CheckOutReleases(); }
                if (Config.Stages.BuildReleases) { MSBuildManager.BuildReleases(); }
                if (Config.Stages.CollectSvnLogData) { SvnManager.CollectLogData(); }

                if (Config.Stages.CreateNDependProjectFiles) { NDependManager.CreateProjectFiles(); }
                if (Config.Stages.RunNDependAnalysis) { NDependManager.RunAnalysis(); }
                if (Config.Stages.CollectNDependData) { NDependManager.CollectData();  }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception: " + exception.Message);
				Console.WriteLine();
				Console.WriteLine("Stack Trace:");
				Console.WriteLine();
				Console.Write(exception.StackTrace);
				Console.WriteLine();Console.WriteLine();
                Console.WriteLine("Sorry, the program will have to close - press any key to close this window.");
                Console.ReadKey(true);
                return;
            }

            Console.WriteLine();Console.WriteLine(DateTime.Now.ToString() + " - program completed. Press any key to open the reports");
            Console.ReadKey(true);

            // No arguments are passed and the process is not waited on, so Main returns right
            // after handing the file to cmd.exe.
            ProcessManager.StartProcess(DatabaseManager.ReportsDatabase.FullName, "", false);
        }

        static private void WriteIntroduction()
        {
			string Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();
            Console.WriteLine("--------------------------------------------------");
            Console.WriteLine("NEvolutionMetrics v"+ Version);Console.WriteLine();
			Console.WriteLine("Copyright 2008 velrano");
            Console.WriteLine("--------------------------------------------------");
            Console.WriteLine();Console.WriteLine();

            Console.WriteLine("NEvolutionMetrics will run with the following configuration:");Console.WriteLine();
            Console.WriteLine("Check out releases:\t\t" + Config.Stages.CheckOutReleases.ToString());
            Console.WriteLine("Build releases:\t\t\t" + Config.Stages.BuildReleases.ToString());
            Console.WriteLine("Collect Svn log:\t\t" + Config.Stages.CollectSvnLogData.ToString());
            Console.WriteLine("Create NDepend project files:\t" + Config.Stages.CreateNDependProjectFiles.ToString());
            Console.WriteLine("Run NDepend analysis:\t\t" + Config.Stages.RunNDependAnalysis.ToString());
            Console.WriteLine("Collect NDepend results:\t" + Config.Stages.CollectNDependData.ToString());
            Console.WriteLine();
            Console.WriteLine("Press any key to continue...");
            Console.WriteLine();
            
            // Blocks until a key is pressed so the listed configuration can be checked before any
            // stage starts.
            Console.ReadKey(true);
        }
    }
}
