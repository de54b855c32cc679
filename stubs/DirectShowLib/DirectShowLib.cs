// Stand-in for DirectShowLib (not served) and a webcam, a device this machine lacks: one video input device
// whose frame is a drawn JPEG image.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        private int frames;

        public string Name { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return filterCategory == FilterCategory.VideoInputDevice ? new[] { Webcam } : new DsDevice[0];
        }

        private static readonly DsDevice Webcam = new DsDevice { Name = "Simulated USB Webcam" };

        /// <summary>Captures the current frame as JPEG bytes.</summary>
        public byte[] CaptureFrame()
        {
            using (var image = new Bitmap(320, 240))
            using (var graphics = Graphics.FromImage(image))
            using (var jpeg = new MemoryStream())
            {
                graphics.Clear(Color.DarkSlateGray);
                graphics.DrawString($"{Name}\nframe {++frames}\n{DateTime.Now:O}", SystemFonts.DefaultFont, Brushes.White, 10, 10);
                image.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }
    }
}
