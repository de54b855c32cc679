// Stand-in for the Canon cameras and the Canon SDK behind ICanonControl, a device this machine lacks.
// It simulates Canon cameras on USB (ALTETIA_CANON_CAMERAS of them, one by default): each property's value and
// allowed values are kept by the SDK's property id and value codes, and each shot is drawn from the current
// settings and written into a download folder, a JPEG or, when the image quality is RAW, the raw pixels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlteTia
{
    public sealed class CanonControl : ICanonControl, IDisposable
    {
        // Canon SDK status codes.
        private const uint Ok = 0, PropertiesUnavailable = 0x50, InvalidParameter = 0x60, DeviceNotFound = 0x80;
        private const uint ProductName = 0x002, DateTime = 0x006, BodyIDEx = 0x015, ImageQuality = 0x100, WhiteBalanceShift = 0x108;

        private sealed class Camera
        {
            public string Description;
            public readonly Dictionary<uint, object> Values = new Dictionary<uint, object>();
            public readonly Dictionary<uint, int[]> Allowed = new Dictionary<uint, int[]>();
        }

        private readonly Dictionary<IntPtr, Camera> cameras = new Dictionary<IntPtr, Camera>();
        private readonly string downloadFolder = Path.Combine(Path.GetTempPath(), "CanonDownloads");
        private int shots;

        public CanonControl(int sdkVersion)
        {
            SdkVersion = sdkVersion;
            var count = int.TryParse(Environment.GetEnvironmentVariable("ALTETIA_CANON_CAMERAS"), out var n) ? n : 1;
            for (var i = 1; i <= count; i++)
            {
                var camera = new Camera();
                var serial = (1840102000 + i).ToString();
                camera.Description = i == 1 ? "Canon EOS 5D Mark IV" : $"Canon EOS 5D Mark IV ({serial})";
                var values = new Dictionary<uint, object>
                {
                    [ProductName] = "Canon EOS 5D Mark IV", [DateTime] = System.DateTime.Now, [BodyIDEx] = serial,
                    [0x40d] = "EF24-105mm f/4L IS USM", [ImageQuality] = 0x0013ff0fu, [0x106] = 0u,
                    [WhiteBalanceShift] = new int[2], [0x109] = 0u, [0x10a] = 0u, [0x10b] = 0u, [0x10c] = 3u, [0x10d] = 1u,
                    [0x114] = 0x81u, [0x400] = 3u, [0x402] = 0x48u, [0x404] = 0u, [0x405] = 0x30u, [0x406] = 0x70u,
                };
                foreach (var value in values)
                {
                    camera.Values[value.Key] = value.Value;
                }
                camera.Allowed[0x402] = new[] { 0x00, 0x48, 0x50, 0x58, 0x60, 0x68, 0x70, 0x78 };
                camera.Allowed[0x405] = new[] { 0x20, 0x28, 0x30, 0x35, 0x38, 0x40, 0x48, 0x50 };
                camera.Allowed[0x406] = new[] { 0x50, 0x58, 0x60, 0x68, 0x70, 0x78, 0x80, 0x88 };
                camera.Allowed[ImageQuality] = new[] { 0x0013ff0f, 0x0012ff0f, 0x0113ff0f, 0x0213ff0f, 0x0064ff0f, 0x00640013 };
                camera.Allowed[0x106] = new[] { 0, 1, 2, 3, 4, 5, 6, 8, 9 };
                camera.Allowed[WhiteBalanceShift] = Enumerable.Range(-9, 19).ToArray();
                camera.Allowed[0x404] = new[] { 0, 1, 2 };
                camera.Allowed[0x10d] = new[] { 1, 2 };
                camera.Allowed[0x114] = new[] { 0x81, 0x82, 0x83, 0x84, 0x85, 0x86 };
                cameras[new IntPtr(i)] = camera;
            }
            ConnectedCameraRefs = cameras.Keys.ToList();
            Initialized = true;
        }

        public int SdkVersion { get; }
        public bool AutoConnect { get; set; }
        public event CanonEvents.PhotoTakenHandler PhotoTakenEvent;
        public event CanonEvents.ErrorHandler ErrorEvent;
        public event CanonEvents.CameraPropertiesChangedHandler CameraPropertiesChangedEvent;
        public event CanonEvents.CameraListChangedEventHandler OnCameraListChanged;
        public string ErrorText { get; private set; }
        public bool Initialized { get; private set; }
        public bool Disposed { get; private set; }
        public IntPtr ConnectedCamera { get; set; }
        public List<IntPtr> ConnectedCameraRefs { get; set; }
        public string LastDownloadedImage { get; set; }
        public bool PhotoDone { get; private set; }

        public void Dispatch(Action method)
        {
            method();
        }

        public void PingCamera()
        {
            if (ConnectedCamera != IntPtr.Zero && !cameras.ContainsKey(ConnectedCamera))
            {
                Fail(DeviceNotFound, "The camera does not answer");
            }
        }

        public string GetSerialNumber(IntPtr cameraRef)
        {
            return cameras.TryGetValue(cameraRef, out var camera) ? (string)camera.Values[BodyIDEx] : null;
        }

        public string GetCameraDescription(IntPtr cameraRef)
        {
            return cameras.TryGetValue(cameraRef, out var camera) ? camera.Description : null;
        }

        public uint GetCameraPropertyDesc(IntPtr cameraRef, uint canonPropID, out int[] propDesc)
        {
            propDesc = cameras.TryGetValue(cameraRef, out var camera) && camera.Allowed.TryGetValue(canonPropID, out var allowed)
                ? (int[])allowed.Clone() : new int[0];
            return camera == null ? DeviceNotFound : propDesc.Length == 0 ? PropertiesUnavailable : Ok;
        }

        public uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, ref T property)
        {
            var status = Find(cameraRef, canonPropID, out var value);
            if (status == Ok)
            {
                property = (T)Convert.ChangeType(value, typeof(T));
            }
            return status;
        }

        public uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, uint property)
        {
            return Find(cameraRef, canonPropID, out _);
        }

        public uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, uint property)
        {
            return Find(cameraRef, canonPropID, out _);
        }

        public uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, ref T property)
        {
            var status = Find(cameraRef, canonPropID, out var value);
            if (status == Ok)
            {
                property = (T)Convert.ChangeType(((int[])value)[canonPropIDAdditional], typeof(T));
            }
            return status;
        }

        public uint SetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, T value)
        {
            var status = Find(cameraRef, canonPropID, out var current);
            if (status != Ok || !IsAllowed(cameraRef, canonPropID, value))
            {
                return status == Ok ? InvalidParameter : status;
            }
            cameras[cameraRef].Values[canonPropID] = Convert.ChangeType(value, current.GetType());
            CameraPropertiesChangedEvent?.Invoke(cameraRef, canonPropID);
            return Ok;
        }

        public uint SetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, T value)
        {
            var status = Find(cameraRef, canonPropID, out var current);
            if (status != Ok || !IsAllowed(cameraRef, canonPropID, value))
            {
                return status == Ok ? InvalidParameter : status;
            }
            ((int[])current)[canonPropIDAdditional] = Convert.ToInt32(value);
            CameraPropertiesChangedEvent?.Invoke(cameraRef, canonPropID);
            return Ok;
        }

        public void RebuildCameraListAfterError()
        {
            ConnectedCameraRefs = cameras.Keys.ToList();
            OnCameraListChanged?.Invoke();
        }

        public bool TakePhoto()
        {
            return TakePhotoAndDownloadImage() != null;
        }

        public string TakePhotoAndDownloadImage()
        {
            if (!cameras.TryGetValue(ConnectedCamera, out var camera))
            {
                Fail(DeviceNotFound, "No camera is connected");
                return null;
            }

            PhotoDone = false;
            var quality = (uint)camera.Values[ImageQuality];
            var raw = (quality >> 20 & 0xF) != 1;
            Directory.CreateDirectory(downloadFolder);
            var path = Path.Combine(downloadFolder, $"IMG_{++shots:D4}.{(raw ? "RAW" : "JPG")}");
            using (var image = new Bitmap(640, 480, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(image))
                using (var font = new Font(FontFamily.GenericSansSerif, 14))
                {
                    graphics.Clear(Color.FromArgb(40, 60 + (int)(uint)camera.Values[0x106] * 15, 90));
                    var text = $"{camera.Description}\nShot {shots} at {System.DateTime.Now:O}\n" + string.Join("\n",
                        camera.Values.Where(v => v.Value is uint).Select(v => $"property 0x{v.Key:x3} = 0x{v.Value:x}"));
                    graphics.DrawString(text, font, Brushes.White, 10, 10);
                }
                if (raw)
                {
                    var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
                    var pixels = new byte[data.Stride * data.Height];
                    Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                    image.UnlockBits(data);
                    File.WriteAllBytes(path, pixels);
                }
                else
                {
                    image.Save(path, ImageFormat.Jpeg);
                }
            }

            LastDownloadedImage = path;
            PhotoDone = true;
            PhotoTakenEvent?.Invoke(ConnectedCamera, path);
            return path;
        }

        public void Dispose()
        {
            cameras.Clear();
            ConnectedCameraRefs.Clear();
            ConnectedCamera = IntPtr.Zero;
            Initialized = false;
            Disposed = true;
        }

        private uint Find(IntPtr cameraRef, uint canonPropID, out object value)
        {
            value = null;
            return !cameras.TryGetValue(cameraRef, out var camera) ? DeviceNotFound
                : camera.Values.TryGetValue(canonPropID, out value) ? Ok : PropertiesUnavailable;
        }

        private bool IsAllowed<T>(IntPtr cameraRef, uint canonPropID, T value)
        {
            return !cameras[cameraRef].Allowed.TryGetValue(canonPropID, out var allowed) || allowed.Contains(unchecked((int)Convert.ToInt64(value)));
        }

        private void Fail(uint errorCode, string errorText)
        {
            ErrorText = errorText;
            ErrorEvent?.Invoke(errorCode, errorText);
        }
    }
}
