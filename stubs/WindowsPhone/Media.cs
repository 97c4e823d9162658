// Stand-in for the Windows Phone 7.1 platform: colours, brushes and images (System.Windows.Media).
using System.IO;
using System.Reflection;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }

        /// <summary>"#AARRGGBB", "#RRGGBB" or a name of Colors.</summary>
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                uint v = Convert.ToUInt32(s.Substring(1), 16);
                if (s.Length == 7) v |= 0xFF000000;
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("unknown colour " + s);
            return (Color)p.GetValue(null);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xFF, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Gray { get { return Color.FromArgb(0xFF, 0x80, 0x80, 0x80); } }
        public static Color Red { get { return Color.FromArgb(0xFF, 0xFF, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(0xFF, 0, 0x80, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 0xFF, 0xFF, 0xFF); } }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        /// <summary>The bytes the image was read from.</summary>
        internal byte[] Data { get; set; }

        /// <summary>
        /// The stub only copies the stream's bytes and reads the size from the file header,
        /// decoding no pixels, unlike Silverlight, which decodes the image.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream ms = new MemoryStream();
            streamSource.CopyTo(ms);
            Data = ms.ToArray();
            ReadSize(Data);
        }

        /// <summary>Reads the width and height from a PNG, GIF or JPEG header.</summary>
        internal void ReadSize(byte[] d)
        {
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P')
            {
                PixelWidth = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                PixelHeight = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            }
            else if (d.Length >= 10 && d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F')
            {
                PixelWidth = d[6] | (d[7] << 8);
                PixelHeight = d[8] | (d[9] << 8);
            }
            else if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        PixelHeight = (d[i + 5] << 8) | d[i + 6];
                        PixelWidth = (d[i + 7] << 8) | d[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// The URI is only stored: nothing is loaded and both sizes stay 0, unlike Silverlight,
        /// which loads the image from it.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }
        /// <summary>
        /// Pixels stays all zero and only the source's bytes are kept, unlike Silverlight, which
        /// copies the source's pixels.
        /// </summary>
        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight) { Data = source.Data; }
        public int[] Pixels { get; private set; }
    }

    /// <summary>Microsoft.Phone's JPEG helpers. The stand-in keeps the picture's own bytes when its size is kept; scaled, it
    /// writes a blank picture of the new size (the stand-in camera's photos are blank).</summary>
    public static class Extensions
    {
        /// <summary>
        /// Orientation and quality are ignored and Pixels is never encoded, unlike Microsoft.Phone,
        /// which writes the bitmap's pixels as a JPEG.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            byte[] data = bitmap.Data != null && bitmap.PixelWidth == targetWidth && bitmap.PixelHeight == targetHeight
                ? bitmap.Data : WindowsPhone.BlankPicture.Png(targetWidth, targetHeight);
            targetStream.Write(data, 0, data.Length);
        }

        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            bitmap.SetSource(sourceStream);
        }
    }
}
