/*
 * Starts the suite's built programs under mono with extra environment variables and returns their
 * exit code and text, and makes unique temp folders for tests to work in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs a built program of the suite under Mono, as its user would.</summary>
    internal static class Programs
    {
        public static (int ExitCode, string Output) Run(string exe, string arguments, IDictionary<string, string> environment = null)
        {
            // The program path is quoted and resolved from the test base directory, while the
            // arguments are appended as given.
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
            using (var process = Process.Start(info))
            {
                // Stderr is read asynchronously while stdout is read to the end, so neither pipe
                // fills up and stalls the child. The result is stdout followed by stderr, not
                // interleaved.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        public static string TempFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each call yields a new folder.
            var folder = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
