// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    // Real PNG: 8-bit RGB/RGBA out; in: colour types 0/2/3/4/6, bit depths 1-16, all five filters, Adam7 interlacing.
    // Unity textures are stored bottom row first; PNG rows run top to bottom.
    public static partial class ImageConversion
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] crcTable = MakeCrcTable();

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        static uint Crc(byte[] data, int start, int count, uint crc = 0xFFFFFFFFu)
        {
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int w = tex.width, h = tex.height;
            bool alpha = Texture2D.HasAlpha(tex.format);
            int ch = alpha ? 4 : 3, stride = w * ch;
            var px = tex.Pixels;
            var raw = new byte[(stride + 1) * h];
            var prev = new byte[stride]; var row = new byte[stride];
            for (int r = 0; r < h; r++)
            {
                int src = (h - 1 - r) * w;
                for (int x = 0; x < w; x++)
                {
                    var c = px[src + x]; int o = x * ch;
                    row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b; if (alpha) row[o + 3] = c.a;
                }
                int at = r * (stride + 1);
                raw[at] = (byte)(r == 0 ? 1 : 2); // Sub on the first row, Up below it
                for (int i = 0; i < stride; i++)
                    raw[at + 1 + i] = (byte)(r == 0 ? row[i] - (i >= ch ? row[i - ch] : 0) : row[i] - prev[i]);
                (prev, row) = (row, prev);
            }
            using var png = new MemoryStream();
            png.Write(signature);
            var header = new byte[13];
            WriteBE(header, 0, (uint)w); WriteBE(header, 4, (uint)h);
            header[8] = 8; header[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", header);
            using (var packed = new MemoryStream())
            {
                using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
                Chunk(png, "IDAT", packed.ToArray());
            }
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static uint ReadBE(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        static void Chunk(Stream s, string type, byte[] data)
        {
            var block = new byte[data.Length + 12];
            WriteBE(block, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) block[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, block, 8, data.Length);
            WriteBE(block, 8 + data.Length, Crc(block, 4, data.Length + 4) ^ 0xFFFFFFFFu);
            s.Write(block);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored, and the decoded pixels stay readable through the texture. In
        /// Unity, passing true frees the CPU-side copy after upload, which makes the texture
        /// non-readable.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int w, h; Color32[] pixels;
            // Only PNG data is decoded, so JPEG bytes make this return false and leave the texture
            // unchanged. Unity's LoadImage accepts both PNG and JPEG.
            try { if (!DecodePng(data, out w, out h, out pixels)) return false; }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is OverflowException) { return false; }
            tex.Replace(w, h, pixels, TextureFormat.ARGB32);
            return true;
        }

        static bool DecodePng(byte[] data, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0; pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            int depth = 0, type = -1, interlace = 0; byte[] palette = null, trns = null;
            using var idat = new MemoryStream();
            int p = 8; bool ended = false;
            while (p + 12 <= data.Length)
            {
                int len = (int)ReadBE(data, p);
                if (len < 0 || p + 12 + len > data.Length) return false;
                string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                if ((Crc(data, p + 4, len + 4) ^ 0xFFFFFFFFu) != ReadBE(data, p + 8 + len)) return false;
                int at = p + 8;
                switch (kind)
                {
                    case "IHDR":
                        w = (int)ReadBE(data, at); h = (int)ReadBE(data, at + 4); depth = data[at + 8]; type = data[at + 9];
                        if (data[at + 10] != 0 || data[at + 11] != 0) return false;
                        interlace = data[at + 12]; break;
                    case "PLTE": palette = new byte[len]; Buffer.BlockCopy(data, at, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Buffer.BlockCopy(data, at, trns, 0, len); break;
                    case "IDAT": idat.Write(data, at, len); break;
                    case "IEND": ended = true; break;
                }
                p += 12 + len;
                if (ended) break;
            }
            if (!ended || w <= 0 || h <= 0 || interlace > 1) return false;
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16)) return false;
            if ((type == 2 || type == 4 || type == 6) && depth < 8 || type == 3 && (depth > 8 || palette == null)) return false;

            byte[] raw;
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                using var outp = new MemoryStream(); z.CopyTo(outp); raw = outp.ToArray();
            }
            catch (InvalidDataException) { return false; }

            int bitsPerPixel = channels * depth, bpp = Math.Max(1, bitsPerPixel / 8), max = (1 << depth) - 1;
            var result = new Color32[w * h];
            int pos = 0;
            int[][] passes = interlace == 1
                ? new[] { new[] { 0, 0, 8, 8 }, new[] { 4, 0, 8, 8 }, new[] { 0, 4, 4, 8 }, new[] { 2, 0, 4, 4 }, new[] { 0, 2, 2, 4 }, new[] { 1, 0, 2, 2 }, new[] { 0, 1, 1, 2 } }
                : new[] { new[] { 0, 0, 1, 1 } };
            foreach (var pass in passes)
            {
                int pw = (w - pass[0] + pass[2] - 1) / pass[2], ph = (h - pass[1] + pass[3] - 1) / pass[3];
                if (pw <= 0 || ph <= 0) continue;
                int stride = (pw * bitsPerPixel + 7) / 8;
                var prev = new byte[stride]; var row = new byte[stride];
                for (int y = 0; y < ph; y++)
                {
                    if (pos + 1 + stride > raw.Length) return false;
                    int filter = raw[pos++];
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? row[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0, x = raw[pos + i];
                        row[i] = (byte)(filter switch
                        {
                            0 => x, 1 => x + a, 2 => x + b, 3 => x + ((a + b) >> 1),
                            4 => x + Paeth(a, b, c),
                            _ => throw new InvalidDataException()
                        });
                    }
                    pos += stride;
                    for (int x = 0; x < pw; x++)
                    {
                        int Sample(int ch)
                        {
                            if (depth == 16) { int o = (x * channels + ch) * 2; return row[o] << 8 | row[o + 1]; }
                            if (depth == 8) return row[x * channels + ch];
                            int bit = (x * channels + ch) * depth;
                            return (row[bit >> 3] >> (8 - depth - (bit & 7))) & max;
                        }
                        byte To8(int v) => (byte)(depth == 16 ? v >> 8 : depth == 8 ? v : v * 255 / max);
                        Color32 c;
                        switch (type)
                        {
                            case 0:
                                {
                                    int g = Sample(0); byte v = To8(g);
                                    c = new Color32(v, v, v, (byte)(trns != null && trns.Length >= 2 && g == (trns[0] << 8 | trns[1]) ? 0 : 255)); break;
                                }
                            case 2:
                                {
                                    int r = Sample(0), g = Sample(1), bl = Sample(2);
                                    bool key = trns != null && trns.Length >= 6 && r == (trns[0] << 8 | trns[1]) && g == (trns[2] << 8 | trns[3]) && bl == (trns[4] << 8 | trns[5]);
                                    c = new Color32(To8(r), To8(g), To8(bl), (byte)(key ? 0 : 255)); break;
                                }
                            case 3:
                                {
                                    int i = Sample(0);
                                    if (i * 3 + 2 >= palette.Length) return false;
                                    c = new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], trns != null && i < trns.Length ? trns[i] : (byte)255); break;
                                }
                            case 4: { byte v = To8(Sample(0)); c = new Color32(v, v, v, To8(Sample(1))); break; }
                            default: c = new Color32(To8(Sample(0)), To8(Sample(1)), To8(Sample(2)), To8(Sample(3))); break;
                        }
                        int px = pass[0] + x * pass[2], py = pass[1] + y * pass[3];
                        result[(h - 1 - py) * w + px] = c;
                    }
                    (prev, row) = (row, prev);
                }
            }
            pixels = result;
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
