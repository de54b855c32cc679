/*
 * Starts AlteTia.exe under mono as a child process on a random port, with its data and temp
 * folders pointed at a test folder, and hands out duplex clients of it. The constructor returns
 * only once the service has printed its "listens on" line (or its output has ended), and from then
 * on the rest of the output is read in the background. Each Client turns every callback into a
 * string in a blocking queue, and Got takes from that queue until the expected string turns up.
 * Dispose sends the Enter that Program's Console.ReadLine waits for, so the service shuts down its
 * camera and host in the usual way.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AlteTia;

namespace Tests
{
    /// <summary>AlteTia started from its start command, with its own data and download folders.</summary>
    internal sealed class AlteTiaService : IDisposable
    {
        private readonly Process process;

        public AlteTiaService(string dataFolder, string arguments = "")
        {
            // Random.Next excludes its upper bound, so the port is between 20000 and 39999.
            Port = new Random().Next(20000, 40000);
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlteTia.exe")}\" {Port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Under mono the local application data folder follows XDG_DATA_HOME and
            // Path.GetTempPath follows TMPDIR, so saved settings and the CanonControl stub's
            // temp/CanonDownloads folder both end up inside dataFolder.
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataFolder;
            info.EnvironmentVariables["TMPDIR"] = dataFolder;
            process = Process.Start(info);
            string line;
            // If the output ends before the "listens on" line appears, ReadLine returns null and
            // the constructor returns anyway, whether or not the service is running.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listens on"))
            {
            }
            // Reading the rest of stdout keeps the redirected pipe from filling up, which would
            // otherwise block the service's console logging.
            System.Threading.Tasks.Task.Run(() => process.StandardOutput.ReadToEnd());
        }

        public int Port { get; }

        /// <summary>
        /// The service binds localhost, and this connects by the IPv4 loopback address.
        /// </summary>
        public string Address => $"net.tcp://127.0.0.1:{Port}/AlteTia";

        public Client Connect() => new Client(Address);

        /// <summary>Stops the service as its user does, with Enter.</summary>
        public void Dispose()
        {
            process.StandardInput.WriteLine();
            // If the service has not exited within 20 seconds of the Enter, it is killed.
            if (!process.WaitForExit(20000))
            {
                process.Kill();
            }
        }
    }

    /// <summary>A duplex client of the camera service that keeps the events it gets.</summary>
    internal sealed class Client : INWDCameraServiceCallback
    {
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        public Client(string address)
        {
            // Same settings as Program.Binding: no security, and messages of up to 64 * 1024 *
            // 1024 = 67,108,864 bytes, so whole images fit.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 64 * 1024 * 1024 };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            // The InstanceContext wraps this object, so the service's callbacks land in the event
            // handlers below.
            Service = new DuplexChannelFactory<ICameraService>(new InstanceContext(this), binding, address).CreateChannel();
        }

        public ICameraService Service { get; }

        /// <summary>
        /// The timeout applies to each event, not to the whole call: events that do not match are
        /// thrown away, and each new one restarts the wait. With the default of 10000, an unrelated
        /// event every 5 s keeps it waiting. It returns false only when no event at all arrives
        /// within the wait.
        /// </summary>
        public bool Got(string expected, int milliseconds = 10000)
        {
            while (Events.TryTake(out var received, milliseconds))
            {
                if (received == expected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each event is queued as its callback's name, followed by a space and the argument when
        /// there is one. For example, ShotTaken(true) gives "ShotTaken True", which is the string
        /// Got has to be given.
        /// </summary>
        public void CameraDisconnected() => Events.Add("CameraDisconnected");
        public void CameraConnected() => Events.Add("CameraConnected");
        public void NetworkCamerasFound(string cameras) => Events.Add("NetworkCamerasFound " + cameras);
        public void ActiveCameraChanged(string camera) => Events.Add("ActiveCameraChanged " + camera);
        public void CameraSettingsChanged() => Events.Add("CameraSettingsChanged");
        public void ShotTaken(bool manualShot) => Events.Add("ShotTaken " + manualShot);
        public void CancelImageCapture() => Events.Add("CancelImageCapture");
        public void LogServerEvent(string serverLogItem) => Events.Add("Log " + serverLogItem);
        public bool PingClient() => true;
    }
}
