/*
 * Decides whether SQL Server LocalDB must be installed and, if so, downloads its installer and
 * runs it silently. Main calls the check first. The check returns false when the LocalDB 2022
 * registry key exists, and otherwise returns true only if a process whose name starts with one of
 * two prefixes is running. The install step downloads into a new temporary folder, waits for
 * msiexec to finish, then removes the folder.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace EvaluateLocalDB
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (CheckForLocalDbInstallRequired())
            {
                Console.WriteLine("LocalDB install required");
                InstallLocalDb();
            }
            else
            {
                Console.WriteLine("Normal install");
            }

            // Both branches reach this with code 0 when no exception escapes.
            Environment.Exit(0);
        }

        private static bool CheckForLocalDbInstallRequired()
        {
            //does SQL Server LocalDB 2022 exist?  If so, no need to install!
            const string localDb2022RegistryPath = @"SOFTWARE\Microsoft\Microsoft SQL Server 2022 Redist\SqlLocalDB\CurrentVersion\Version";
            // Only whether the key exists matters; its value is never read.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(localDb2022RegistryPath);
            if (key != null)
            {
                return false;
            }

            //is Gallevan Lite/Layout running? If not no need to install LocalDB
            foreach (Process process in Process.GetProcesses())
            {
                // The prefix match ignores case, so process names with any suffix also count.
                if (process.ProcessName.StartsWith("GallevanLayout", StringComparison.CurrentCultureIgnoreCase) ||
                    process.ProcessName.StartsWith("GallevanLite", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static void InstallLocalDb()
        {
            Console.WriteLine("installing localdb");

            //download it (LOCALDB_INSTALLER_URL points it elsewhere)
            var url = Environment.GetEnvironmentVariable("LOCALDB_INSTALLER_URL") ?? "https://download.microsoft.com/download/3/8/d/38de7036-2433-4207-8eae-06e247e17b25/SqlLocalDB.msi";
            // The random subfolder keeps each run's download apart from files left by other runs.
            var downloadFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(downloadFolder);
            var filename = Path.Combine(downloadFolder, "SqlLocalDB.msi");

            Console.WriteLine("downloading");

            using (var client = new WebClient())
            {
                // This blocks until the download completes; if it throws, the temporary folder is
                // left behind.
                client.DownloadFile(url, filename);
            }

            Console.WriteLine("executing");

            //install it
            var process = new Process
            {
                StartInfo =
                {
                    FileName = "msiexec",
                    Arguments = $"/i \"{filename}\" /qn IAcceptSqlLocalDBLicenseTerms=YES",
                    UseShellExecute = false
                }
            };

            // With /qn, msiexec shows no UI, and the property accepts the license terms so the
            // install needs no prompt.
            process.Start();

            // Waiting keeps the MSI from being deleted while msiexec still needs it.
            process.WaitForExit();

            File.Delete(filename);
            // The recursive delete also removes the folder created before the download.
            Directory.Delete(downloadFolder, true);
        }
    }
}
