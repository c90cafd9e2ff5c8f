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
            // callers must quote them. cmd.exe strips the first and the last quote of a command
            // line that holds more than two, so the whole command is quoted once more.
            string command = "\"" + ExecutablePath + "\" " + Arguments;
            startInfo.Arguments = " /C \"" + command + "\"";
            // Mono splits the arguments by shell rules itself, which drop a backslash and would join
            // the outer quotes to the words beside them, so there its paths take the system's own
            // separator and the outer quotes are left out.
            if (Path.DirectorySeparatorChar != '\\') startInfo.Arguments = (" /C " + command).Replace('\\', Path.DirectorySeparatorChar);
            startInfo.RedirectStandardOutput = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.UseShellExecute = false;

            Process process = Process.Start(startInfo);

            if (WaitForExit) { process.WaitForExit(); }
            process.Close();
        }
    }
}
