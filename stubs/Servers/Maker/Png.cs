// Stand-in for the AI service's image model: draws a small PNG (a diagonal two-colour gradient
// with a disc in the middle, colours taken from a seed text) so every generated image is a real,
// distinct picture. Encoded by hand: zlib-compressed scanlines and CRC-32 chunk checksums.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Servers.Maker
{
    public static class Png
    {
        /// <summary>Width and height for the app's ratios (2:3, 3:2, 1:1).</summary>
        public static (int, int) Size(string ratio) => ratio switch
        {
            "2:3" => (200, 300),
            "3:2" => (300, 200),
            _ => (256, 256)
        };

        public static byte[] Draw(string seed, int width, int height)
        {
            var c = SHA256.HashData(Encoding.UTF8.GetBytes(seed ?? ""));
            var raw = new byte[(width * 3 + 1) * height];
            for (int y = 0, i = 0; y < height; y++)
            {
                raw[i++] = 0; // filter: none
                for (var x = 0; x < width; x++)
                {
                    var t = (double)(x + y) / (width + height);
                    var dx = x - width / 2;
                    var dy = y - height / 2;
                    var inDisc = dx * dx + dy * dy < Math.Min(width, height) * Math.Min(width, height) / 9;
                    for (var k = 0; k < 3; k++)
                    {
                        raw[i++] = inDisc ? c[6 + k] : (byte)(c[k] * (1 - t) + c[3 + k] * t);
                    }
                }
            }

            using var png = new MemoryStream();
            png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth
            header[9] = 2; // colour type: RGB
            Chunk(png, "IHDR", header);
            using (var zipped = new MemoryStream())
            {
                using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
                {
                    z.Write(raw);
                }
                Chunk(png, "IDAT", zipped.ToArray());
            }
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            WriteInt(bytes, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(bytes, 4);
            data.CopyTo(bytes, 8);
            WriteInt(bytes, 8 + data.Length, (int)Crc32(bytes.AsSpan(4, 4 + data.Length)));
            s.Write(bytes);
        }

        private static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc32(ReadOnlySpan<byte> data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
