/*
 * Exercises a camera service end to end through AlteTiaService, a helper that takes a data folder
 * and hands out connections whose Service member makes calls and whose Got waits for a pushed
 * event text. Each test holds the service in a using block so it is disposed before the next step.
 * Several tests open a second service on the same folder to check that cameras and settings
 * survive a restart. The recording tests pass options in command-line form and then read the zip
 * the service writes or play it back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Tests
{
    public class AlteTiaTests
    {
        /// <summary>
        /// The one camera name these tests rely on GetCameras offering; the capture tests select it
        /// first because calls that need a camera fail while none is active.
        /// </summary>
        private const string Canon = "Canon EOS 5D Mark IV";
        /// <summary>
        /// xUnit builds a new class instance for each fact, so each test gets its own empty folder,
        /// and the restart checks reuse it within one test.
        /// </summary>
        private readonly string data = Programs.TempFolder();

        [Fact]
        public void ConnectedClientsGetEventsFromOneService()
        {
            using (var service = new AlteTiaService(data))
            {
                var first = service.Connect();
                var second = service.Connect();
                // Both clients register with ClientConnect before the camera change, and only the
                // second one later unregisters, which is what silences its events.
                Assert.True(first.Service.ClientConnect());
                Assert.True(second.Service.ClientConnect());
                Assert.True(first.Service.SetCamera(Canon));
                // The event text is the event name, a space and the camera name, and a change made
                // by one client reaches every registered client.
                Assert.True(first.Got("ActiveCameraChanged " + Canon));
                Assert.True(second.Got("ActiveCameraChanged " + Canon));
                // Equal service IDs show that both connections reach one service instance, not two
                // separate ones.
                Assert.Equal(first.Service.GetServiceID(), second.Service.GetServiceID());
                Assert.EndsWith("Active camera: " + Canon, second.Service.GetStatus());
                Assert.True(second.Service.ClientDisconnect());
                Assert.True(first.Service.SetCamera(Canon));
                Assert.True(first.Got("ActiveCameraChanged " + Canon));
                // After ClientDisconnect the second client sees no event within a wait of 2000,
                // while the first still receives the same change.
                Assert.False(second.Got("ActiveCameraChanged " + Canon, 2000));
            }
        }

        [Fact]
        public void CamerasAreListedAndOnlyKnownOnesChosen()
        {
            using (var service = new AlteTiaService(data))
            {
                var client = service.Connect().Service;
                Assert.Contains(Canon, client.GetCameras());
                // A name that GetCameras does not list is refused and leaves no active camera, so
                // GetActiveCamera stays null.
                Assert.False(client.SetCamera("Nikon D850"));
                Assert.Null(client.GetActiveCamera());
                Assert.True(client.SetCamera(Canon));
                Assert.Equal(Canon, client.GetActiveCamera());
            }
        }

        [Fact]
        public void SettingsTakeAllowedValuesOnlyAndComeBackAfterARestart()
        {
            using (var service = new AlteTiaService(data))
            {
                var client = service.Connect().Service;
                // Until a camera is active, settings can't be changed and none are offered.
                Assert.False(client.SetISO("400"));
                Assert.Null(client.GetAvailableSettings());
                Assert.True(client.SetCamera(Canon));
                var available = client.GetAvailableSettings();
                Assert.Contains("400", available.ISO);
                Assert.Contains("5.6", available.Apertures);
                Assert.Contains("1/125", available.ShutterSpeeds);
                Assert.Contains("L JPEG Fine", available.ImageQualities);
                Assert.Contains("Flourescent", available.WhiteBalances);
                // Only values from the offered lists are accepted: ISO 420 is refused, and a shift
                // with a first value of 2 passes while 12 does not.
                Assert.True(client.SetISO("400"));
                Assert.True(client.SetWhiteBalance("Shade"));
                Assert.True(client.SetWBShift(2, -3));
                Assert.False(client.SetISO("420"));
                Assert.False(client.SetWBShift(12, 0));
                // The refused SetISO call leaves the earlier accepted 400 in place.
                Assert.Equal("400", client.GetSettings().ISO);
            }
            // A new service on the same folder restores ISO, white balance and shift once the
            // camera is chosen again, and the shift's second value comes back as WBShiftGM.
            using (var service = new AlteTiaService(data))
            {
                var client = service.Connect().Service;
                Assert.True(client.SetCamera(Canon));
                var settings = client.GetSettings();
                Assert.Equal("400", settings.ISO);
                Assert.Equal("Shade", settings.WhiteBalance);
                Assert.Equal(-3, settings.WBShiftGM);
            }
        }

        [Fact]
        public void PhotosAreTakenWithTheActiveCamera()
        {
            using (var service = new AlteTiaService(data))
            {
                var client = service.Connect().Service;
                // Without an active camera TakePhoto fails and there are no captured bytes.
                Assert.False(client.TakePhoto(false));
                Assert.Null(client.GetCapturedImageData());
                Assert.True(client.SetCamera(Canon));
                Assert.True(client.TakePhoto(false));
                // A normal shot returns encoded bytes that Image can decode, 640 pixels wide.
                using (var image = Image.FromStream(new MemoryStream(client.GetCapturedImageData())))
                {
                    Assert.Equal(640, image.Width);
                }
                // TakePhoto(true) returns raw pixels instead: 640 * 480 * 3 = 921600 bytes, three
                // per pixel, and the ImageQuality setting stays L JPEG Fine.
                Assert.True(client.TakePhoto(true));
                Assert.Equal(640 * 480 * 3, client.GetCapturedImageData().Length);
                Assert.Equal("L JPEG Fine", client.GetSettings().ImageQuality);
            }
        }

        [Fact]
        public void ANetworkCameraWorksAsTheActiveCameraAndIsRemembered()
        {
            // A second service in its own folder serves as the network camera, listed by its
            // loopback address and port.
            using (var other = new AlteTiaService(Programs.TempFolder()))
            {
                var name = "127.0.0.1 on port " + other.Port;
                using (var service = new AlteTiaService(data))
                {
                    var client = service.Connect().Service;
                    // The service refuses its own address as a network camera but accepts the
                    // other service's.
                    Assert.False(client.AddNetworkCamera(service.Address));
                    Assert.True(client.AddNetworkCamera(other.Address));
                    Assert.Contains(name, client.GetCameras());
                    Assert.True(client.SetCamera(name));
                    Assert.True(client.TakePhoto(false));
                    // The photo comes through the active network camera, so its bytes equal what
                    // the other service reports as its own captured data.
                    Assert.Equal(other.Connect().Service.GetCapturedImageData(), client.GetCapturedImageData());
                }
                using (var service = new AlteTiaService(data))
                {
                    var client = service.Connect().Service;
                    Assert.Contains(name, client.GetCameras());
                    // Removing a name that was never added fails, while removing the remembered
                    // one takes it off the list.
                    Assert.False(client.RemoveNetworkCamera("10.0.0.9 on port 1"));
                    Assert.True(client.RemoveNetworkCamera(name));
                    Assert.DoesNotContain(name, client.GetCameras());
                }
            }
        }

        [Fact]
        public void RecordedShotsArePlayedBackInOrder()
        {
            var zip = Path.Combine(data, "session.zip");
            var recorded = new List<byte[]>();
            // With --record each shot is stored in the zip as one entry, numbered from SLR/000001
            // in capture order.
            using (var service = new AlteTiaService(data, "--record " + zip))
            {
                var client = service.Connect().Service;
                Assert.True(client.SetCamera(Canon));
                foreach (var iso in new[] { "100", "800" })
                {
                    Assert.True(client.SetISO(iso));
                    Assert.True(client.TakePhoto(false));
                    recorded.Add(client.GetCapturedImageData());
                }
            }
            using (var archive = new ZipArchive(File.OpenRead(zip)))
            {
                // Two shots give exactly two entries, in the order they were taken.
                Assert.Equal(new[] { "SLR/000001", "SLR/000002" }, archive.Entries.Select(entry => entry.FullName));
            }
            // Playback runs in a fresh folder, so the images can come only from the zip.
            using (var service = new AlteTiaService(Programs.TempFolder(), "--playback " + zip))
            {
                var client = service.Connect().Service;
                Assert.True(client.SetCamera(Canon));
                foreach (var image in recorded)
                {
                    Assert.True(client.TakePhoto(false));
                    Assert.Equal(image, client.GetCapturedImageData());
                }
                // Once every recorded shot has been played back, a further TakePhoto fails.
                Assert.False(client.TakePhoto(false));
            }
        }

        [Fact]
        public void TheWebcamTakesPhotos()
        {
            using (var service = new AlteTiaService(data))
            {
                var client = service.Connect().Service;
                // Assert.Single checks that exactly one camera name contains Webcam and returns
                // that name for SetCamera.
                Assert.True(client.SetCamera(Assert.Single(client.GetCameras(), name => name.Contains("Webcam"))));
                Assert.True(client.TakePhoto(false));
                using (var image = Image.FromStream(new MemoryStream(client.GetCapturedImageData())))
                {
                    Assert.Equal(320, image.Width);
                }
            }
        }

        [Fact]
        public void DepthCapturesComeOnlyFromAPlayedBackKinectStream()
        {
            using (var service = new AlteTiaService(data))
            {
                // Without a played-back stream, TakeDepthCapture fails.
                Assert.False(service.Connect().Service.TakeDepthCapture());
            }
            var zip = Path.Combine(data, "depth.zip");
            // The DVR is given a stream named Kinect with one three-byte frame and saved as the
            // playback zip; the depth capture returns that frame's bytes unchanged.
            var dvr = new NWDIO.DataStreamDVR(new List<string> { "Kinect" });
            dvr.AddFrame("Kinect", new byte[] { 1, 2, 3 });
            dvr.Save(zip);
            using (var service = new AlteTiaService(data, "--playback " + zip))
            {
                var client = service.Connect().Service;
                Assert.True(client.TakeDepthCapture());
                Assert.Equal(new byte[] { 1, 2, 3 }, client.GetCapturedImageData());
            }
        }
    }
}
