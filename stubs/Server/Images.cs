// Stand-in for the game's image hosts (avatar pictures and attribute icons): answers each image URL
// with a small generated PNG of the requested size, coloured from the image name.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    internal static class Images
    {
        // GET images/avatar/{id}.png?width=..&height=..  and  images/attributes/{name}.png
        public static async Task Handle(HttpContext ctx)
        {
            var path = ((ctx.Request.RouteValues["path"] as string) ?? "").Trim('/');
            int defSize = path.StartsWith("attributes/", StringComparison.Ordinal) ? 256 : 200;
            int w = ReadSize(ctx, "width", defSize);
            int h = ReadSize(ctx, "height", defSize);
            if (!path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || path.Length <= 4)
            {
                await J.Write(ctx, Reply.Err(404, "Image not found"));
                return;
            }
            var png = Png(w, h, path);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "image/png";
            ctx.Response.ContentLength = png.Length;
            await ctx.Response.Body.WriteAsync(png, 0, png.Length);
        }

        static int ReadSize(HttpContext ctx, string key, int def)
        {
            int v;
            return int.TryParse(ctx.Request.Query[key].ToString(), out v) ? Math.Clamp(v, 1, 1024) : def;
        }

        /// <summary>An RGB PNG: a background colour from the name's hash with a lighter disc in the middle.</summary>
        public static byte[] Png(int w, int h, string name)
        {
            uint hash = 2166136261;
            foreach (var c in Encoding.UTF8.GetBytes(name ?? "")) hash = (hash ^ c) * 16777619;
            var bg = Hue((hash % 360) / 360f, 0.55f, 0.75f);
            var fg = Hue((hash % 360) / 360f, 0.25f, 0.95f);

            var raw = new byte[(w * 3 + 1) * h];
            float cx = w / 2f, cy = h / 2f, r = Math.Min(w, h) * 0.3f;
            int i = 0;
            for (int y = 0; y < h; y++)
            {
                raw[i++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    float dx = x + 0.5f - cx, dy = y + 0.5f - cy;
                    var col = dx * dx + dy * dy <= r * r ? fg : bg;
                    raw[i++] = col[0]; raw[i++] = col[1]; raw[i++] = col[2];
                }
            }

            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var ihdr = new byte[13];
                BigEndian(ihdr, 0, (uint)w);
                BigEndian(ihdr, 4, (uint)h);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 2;  // colour type RGB
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", idat);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static byte[] Hue(float h, float s, float v)
        {
            float r = 0, g = 0, b = 0;
            int sector = (int)(h * 6) % 6;
            float f = h * 6 - (int)(h * 6), p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
            switch (sector)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return new[] { (byte)(r * 255), (byte)(g * 255), (byte)(b * 255) };
        }

        static void BigEndian(byte[] buf, int at, uint v)
        {
            buf[at] = (byte)(v >> 24); buf[at + 1] = (byte)(v >> 16); buf[at + 2] = (byte)(v >> 8); buf[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            BigEndian(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            BigEndian(c, 0, crc);
            s.Write(c, 0, 4);
        }

        static uint[] _table;

        static uint Crc(uint crc, byte[] data)
        {
            if (_table == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                _table = t;
            }
            foreach (var b in data) crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
