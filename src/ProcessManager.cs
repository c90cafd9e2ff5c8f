using System.Diagnostics;
using System.IO;

namespace NEvolutionMetrics
{
    /// <summary>
    /// Launches executables or documents through the command interpreter.
    /// </summary>
    class ProcessManager
    {
        internal static void StartProcess(string ExecutablePath, string Arguments, bool WaitForExit)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cmd.exe";
            // Quoting the path keeps spaces in it intact; arguments are appended unquoted, so
            // callers must quote them.
            startInfo.Arguments = " /C \"" + ExecutablePath + "\" " + Arguments;
            // Mono splits the arguments by shell rules, which drop a backslash, so its paths take
            // the system's own separator there.
            if (Path.DirectorySeparatorChar != '\\') startInfo.Arguments = startInfo.Arguments.Replace('\\', Path.DirectorySeparatorChar);
            startInfo.RedirectStandardOutput = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = false;

            Process process = Process.Start(startInfo);

            if (WaitForExit) { process.WaitForExit(); }
        }
    }
}
