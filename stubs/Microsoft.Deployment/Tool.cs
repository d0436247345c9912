// Part of the stand-in for the Deployment libraries: runs the Debian tool that does the work.
namespace Microsoft.Deployment
{
    using System.Diagnostics;
    using System.IO;

    internal static class Tool
    {
        /// <summary>
        /// Runs a program and returns its standard output; a non-zero exit, or any text on standard
        /// error when failOnError is set, throws with the first line of that text.
        /// </summary>
        internal static string Run(bool failOnError, string program, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using (Process process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                string message = error.Result.Trim();
                if (process.ExitCode != 0 || (failOnError && message.Length > 0))
                {
                    throw new IOException(message.Length > 0 ? message.Split('\n')[0] : program + " failed");
                }

                return output;
            }
        }
    }
}
