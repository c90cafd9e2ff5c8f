using System.Diagnostics;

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
            startInfo.RedirectStandardOutput = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = false;

            Process process = Process.Start(startInfo);

            if (WaitForExit) { process.WaitForExit(); }
        }
    }
}
