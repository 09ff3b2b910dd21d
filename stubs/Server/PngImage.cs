// Stand-in for the company's server: makes the tiny receipt pictures of the seed charges (a valid
// 2x2 RGB PNG), so that no image has to be stored in the data file.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SaisieFrais.Server
{
    internal static class PngImage
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly uint[] CrcTable = BuildCrcTable();

        /// <summary>A 2x2 checkerboard of the two colours (RGB, 8 bits per channel).</summary>
        public static byte[] Checker(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
        {
            byte[] c1 = { r1, g1, b1 };
            byte[] c2 = { r2, g2, b2 };
            byte[][][] rows =
            {
                new[] { c1, c2 },
                new[] { c2, c1 },
            };
            return Encode(2, 2, rows);
        }

        private static byte[] Encode(int width, int height, byte[][][] pixels)
        {
            // Raw image data: each scanline is a filter byte (0, none) then RGB triplets.
            byte[] raw = new byte[height * (1 + width * 3)];
            int p = 0;
            for (int y = 0; y < height; y++)
            {
                raw[p++] = 0;
                for (int x = 0; x < width; x++)
                {
                    raw[p++] = pixels[y][x][0];
                    raw[p++] = pixels[y][x][1];
                    raw[p++] = pixels[y][x][2];
                }
            }

            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, leaveOpen: true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }

            byte[] ihdr = new byte[13];
            WriteUInt32(ihdr, 0, (uint)width);
            WriteUInt32(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 2;  // colour type: truecolour
            ihdr[10] = 0; // compression
            ihdr[11] = 0; // filter
            ihdr[12] = 0; // no interlace

            using (var png = new MemoryStream())
            {
                png.Write(Signature, 0, Signature.Length);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", Array.Empty<byte>());
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteUInt32(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);

            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
            s.Write(typeAndData, 0, typeAndData.Length);

            byte[] crc = new byte[4];
            WriteUInt32(crc, 0, Crc32(typeAndData));
            s.Write(crc, 0, 4);
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in data)
                c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
