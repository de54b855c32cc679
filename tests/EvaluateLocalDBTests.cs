/*
 * Runs EvaluateLocalDB.exe in an isolated setting and checks its verdict and install steps. The
 * constructor starts a local HTTP listener that answers every request with 4321 zero bytes and
 * counts the requests. Run points the program at that listener through LOCALDB_INSTALLER_URL,
 * gives it its own Mono registry and temp folders, and puts the stubs folder first on PATH. A
 * GallevanLite process is made by copying sleep under that name, so the tests can combine a
 * running process with a present or absent registry entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class EvaluateLocalDBTests : IDisposable
    {
        private readonly string registry = Programs.TempFolder();
        private readonly string temp = Programs.TempFolder();
        private readonly HttpListener server = new HttpListener();
        private readonly string url;
        private int downloads;
        private Process gallevan;

        public EvaluateLocalDBTests()
        {
            // Next's upper bound is exclusive, so the port falls between 20000 and 39999.
            var port = new Random().Next(20000, 40000);
            url = $"http://127.0.0.1:{port}/";
            server.Prefixes.Add(url);
            server.Start();
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    var context = server.GetContext();
                    // Each request counts as one download; the registered case checks that none
                    // was made.
                    downloads++;
                    var body = new byte[4321];
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // A GallevanLite process still running is killed, and the test waits for it to exit
            // before the listener is closed.
            if (gallevan != null && !gallevan.HasExited) { gallevan.Kill(); gallevan.WaitForExit(); }
            server.Close();
        }

        /// <summary>
        /// The PATH entries are joined with ':', the Unix separator.
        /// </summary>
        private (int ExitCode, string Output) Run() => Programs.Run("EvaluateLocalDB.exe", "", new Dictionary<string, string>
        {
            ["MONO_REGISTRY_PATH"] = registry,
            ["LOCALDB_INSTALLER_URL"] = url + "SqlLocalDB.msi",
            ["TMPDIR"] = temp,
            ["PATH"] = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH"),
        });

        private void StartGallevanLite()
        {
            var copy = Path.Combine(Programs.TempFolder(), "GallevanLite");
            // Copying /bin/sleep under the name GallevanLite gives a process with that name that
            // lasts 60 seconds.
            File.Copy("/bin/sleep", copy);
            gallevan = Process.Start(copy, "60");
        }

        [Fact]
        public void NoGallevanProcessIsANormalInstall()
        {
            var (exitCode, output) = Run();
            Assert.Equal(0, exitCode);
            Assert.Equal("Normal install", output.Trim());
        }

        [Fact]
        public void RegisteredLocalDbIsANormalInstallEvenWhileGallevanRuns()
        {
            // The test relies on a key path created as folders under the registry directory being
            // read as a registered LocalDB version.
            Directory.CreateDirectory(Path.Combine(registry, "LocalMachine/software/microsoft/microsoft sql server 2022 redist/sqllocaldb/currentversion/version"));
            StartGallevanLite();
            var (exitCode, output) = Run();
            Assert.Equal(0, exitCode);
            Assert.Equal("Normal install", output.Trim());
            Assert.Equal(0, downloads);
        }

        [Fact]
        public void GallevanRunningWithoutLocalDbDownloadsAndInstallsIt()
        {
            StartGallevanLite();
            var (exitCode, output) = Run();
            Assert.Equal(0, exitCode);
            Assert.StartsWith("LocalDB install required\ninstalling localdb\ndownloading\nexecuting\n", output);
            // The msiexec from the stubs folder reports the downloaded file at 4321 bytes, the
            // listener's body size, and afterwards temp is empty.
            Assert.Matches(@"msiexec: install .*SqlLocalDB\.msi \(4321 bytes\) with /qn IAcceptSqlLocalDBLicenseTerms=YES", output);
            Assert.Empty(Directory.GetFileSystemEntries(temp));
        }
    }
}
