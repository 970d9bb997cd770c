/*
 * Static helpers that run a command through cmd.exe or launch an executable directly, quoting each
 * argument first. The shorter RunCMD overloads default to a 10000 ms timeout and to waiting. The
 * full overload starts cmd.exe in the system folder with all three streams redirected, types the
 * command line and then "exit" into its input, and throws with the captured error text when the
 * shell ends in time with a non-zero code. RunExe waits with no timeout and reports any failure, a
 * non-zero exit included, as a FileNotFoundException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace EvveLio.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class CMD
    {
        /// <summary>
        /// Strips every double quote from the input, then wraps the result in quotes; null yields
        /// an empty pair of quotes. Example: a"b c becomes "ab c".
        /// </summary>
        public static string Quote(string input)
        {
            return "\"" + (input ?? "").Replace("\"", "") + "\"";
        }

        public static void RunCMD(string command, params string[] args)
        {
            RunCMD(10000, true, command, args);
        }

        public static void RunCMD(bool waitForExit, string command, params string[] args)
        {
            RunCMD(10000, waitForExit, command, args);
        }

        public static void RunCMD(int timeout, bool waitForExit, string command, params string[] args)
        {
            Process proc = new Process();
            proc.StartInfo.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            proc.StartInfo.FileName = "cmd.exe";
            proc.StartInfo.Arguments = string.Format("{0} {1}", command, createArgString(args));
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.Start();
            // Both outputs are drained while the command runs, so a full pipe cannot block it.
            proc.BeginOutputReadLine();
            Task<string> error = proc.StandardError.ReadToEndAsync();
            // The same line stored in Arguments is typed into the shell, followed by exit so the
            // shell ends once the command finishes.
            proc.StandardInput.WriteLine(proc.StartInfo.Arguments);
            proc.StandardInput.Flush();
            proc.StandardInput.WriteLine("exit");
            proc.StandardInput.Flush();

            if (waitForExit)
            {
                // A command still running after the timeout is left to run, as without waiting.
                if (proc.WaitForExit(timeout))
                {
                    using (proc)
                    {
                        if (proc.ExitCode != 0)
                        {
                            // error.Result blocks until stderr closes, so the message holds all
                            // text the command wrote to stderr.
                            throw new Exception(error.Result);
                        }
                    }
                }
            }
        }

        private static string createArgString(string[] argList)
        {
            // With no arguments this returns an empty string, so Arguments becomes the command
            // followed by a single trailing space.
            if (argList.Length > 0)
            {
                for (var i = 0; i < argList.Length; i++)
                {
                    // Quotes each element in place, so the caller's array ends up holding the
                    // quoted strings.
                    argList[i] = CMD.Quote(argList[i]);
                }
                return String.Join(" ", argList);
            }
            return "";
        }

        public static void RunExe(string executablePath, params string[] args)
        {
            var cmdArgs = createArgString(args);
            var startInfo = new ProcessStartInfo();
            startInfo.RedirectStandardOutput = false;
            startInfo.RedirectStandardError = false;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            // Environment variables such as %SystemRoot% in the path are expanded before launch.
            startInfo.FileName = Environment.ExpandEnvironmentVariables(executablePath);
            startInfo.Arguments = cmdArgs;

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Waits with no timeout, unlike RunCMD.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new ApplicationException(
                                string.Concat("Process exited with error: ", process.ExitCode)
                        );
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from starting, waiting or the exit-code check is rewrapped as a
                // FileNotFoundException whose message is the full text of the original exception.
                throw new FileNotFoundException(e.ToString());
            }
        }
    }
}
