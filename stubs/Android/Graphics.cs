// Stand-in for Mono.Android's Android.Graphics, Android.Views and Android.Content.Res: blank drawing, real PNG output.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using Android.Content;
using Android.Graphics;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class Rect
    {
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcAtop = 9
        }
    }

    /// <summary>A bitmap no one paints on (the headless views draw nothing): every pixel stays transparent.</summary>
    public sealed class Bitmap
    {
        private readonly int _width;
        private readonly int _height;

        private Bitmap(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Png
        }

        /// <summary>
        /// Zero or negative sizes are accepted here and the config is ignored; Android's
        /// CreateBitmap throws for a width or height that is not positive.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>Writes the bitmap as a PNG (8-bit RGBA); PNG is lossless, so quality is unused.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, _width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), _height);
            header[8] = 8;
            header[9] = 6;
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                // Each row: filter type 0, then the row's transparent pixels.
                var row = new byte[1 + _width * 4];
                for (var y = 0; y < _height; y++)
                {
                    zlib.Write(row);
                }
            }
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", data.ToArray());
            WriteChunk(stream, "IEND", Array.Empty<byte>());
            return true;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[8 + data.Length + 4];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32(chunk.AsSpan(4, 4 + data.Length)));
            stream.Write(chunk);
        }

        private static uint Crc32(ReadOnlySpan<byte> bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }

    public class Canvas
    {
        public Canvas(Bitmap bitmap)
        {
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1
    }

    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2
    }

    /// <summary>The native view behind a renderer; headless, it has nothing to lay out or draw.</summary>
    public class View
    {
        public View(Context context)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
        }

        public void Draw(Canvas canvas)
        {
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        private ColorStateList(Color color)
        {
            DefaultColor = color;
        }

        public Color DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }
}
