// Stand-in for SignaturePad.Forms (not served): a signature pad view with its stroke and caption settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), null);

        public static readonly BindableProperty ClearTextColorProperty =
            BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), null);

        public static readonly BindableProperty PromptTextProperty =
            BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), null);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public Color ClearTextColor
        {
            get => (Color)GetValue(ClearTextColorProperty);
            set => SetValue(ClearTextColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string PromptText
        {
            get => (string)GetValue(PromptTextProperty);
            set => SetValue(PromptTextProperty, value);
        }

        /// <summary>
        /// The strokes drawn so far, each a line through its points; the host draws them.
        /// </summary>
        public List<Point[]> Strokes { get; } = new List<Point[]>();

        public bool IsBlank => Strokes.Count == 0;

        /// <summary>
        /// The strokes as a black on white picture, a PNG file.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            // This ignores format and draws each stroke one pixel wide in black on white, whatever
            // StrokeColor and StrokeWidth are set to. The picture runs from the origin to the
            // furthest point plus a margin. The library instead draws with the view's stroke
            // colour and width, and by default crops the picture to the signature.
            var points = Strokes.SelectMany(x => x).ToArray();
            var width = (int)points.Max(p => p.X) + 3;
            var height = (int)points.Max(p => p.Y) + 3;
            var pixels = new byte[height, width];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    pixels[y, x] = 255;
            foreach (var stroke in Strokes)
            {
                for (var i = 0; i < stroke.Length; i++)
                {
                    var from = stroke[Math.Max(i - 1, 0)];
                    var to = stroke[i];
                    var steps = (int)Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y)) + 1;
                    for (var k = 0; k <= steps; k++)
                    {
                        pixels[(int)(from.Y + (to.Y - from.Y) * k / steps) + 1, (int)(from.X + (to.X - from.X) * k / steps) + 1] = 0;
                    }
                }
            }
            return Task.FromResult<Stream>(new MemoryStream(Png(pixels, width, height)));
        }

        static byte[] Png(byte[,] pixels, int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (var y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    for (var x = 0; x < width; x++)
                        z.WriteByte(pixels[y, x]);
                }
            }
            var file = new MemoryStream();
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(file, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk(file, "IDAT", raw.ToArray());
            Chunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        static void Chunk(Stream file, string type, byte[] data)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            file.Write(BigEndian(data.Length));
            file.Write(typed);
            file.Write(BigEndian((int)Crc32(typed)));
        }

        static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }

    public enum SignatureImageFormat
    {
        Png
    }
}
