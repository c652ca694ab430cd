// Stand-in for the Unity engine's textures and sprites (no GPU): UnityEngine.Texture, Texture2D,
// TextureFormat and Sprite. Texture2D.LoadImage keeps the encoded bytes and reads width/height from the PNG IHDR
// chunk or the JPEG SOF marker; EncodeToPNG gives those bytes back, or encodes the pixels set with SetPixels (blank
// when none) as a real PNG (zlib via System.IO.Compression).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width => m_Width;
        public int height => m_Height;
    }

    public class Texture2D : Texture
    {
        byte[] m_Encoded;     // bytes given to LoadImage (PNG/JPEG), kept as they are
        Color[] m_Pixels;     // pixels set with SetPixels (row by row from the bottom, as the engine)

        // Blank texture for the scene filler (serialized Texture2D fields nobody set).
        internal Texture2D() : this(8, 8, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// textureFormat and mipChain are ignored in this stub; the engine creates the texture in
        /// that format and with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length != m_Width * m_Height)
                throw new ArgumentException("Array size must be at least width*height");
            m_Pixels = (Color[])colors.Clone();
            m_Encoded = null;
        }

        /// <summary>
        /// Empty in this stub; in the engine, Apply uploads the changed pixels to the GPU, while
        /// here SetPixels already holds them.
        /// </summary>
        public void Apply() { }

        /// <summary>Keeps the image bytes; width and height come from the PNG/JPEG header. On bytes that are
        /// not an image, returns false and the texture becomes the engine's 8x8 error image.</summary>
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        /// <summary>
        /// markNonReadable is ignored here; the engine drops the CPU copy when it is true, so later
        /// pixel reads fail there but not in this stub.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            if (data == null || !ImageHeader.TryReadSize(data, out w, out h))
            {
                m_Width = 8;
                m_Height = 8;
                m_Encoded = null;
                m_Pixels = null;
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Encoded = (byte[])data.Clone();
            m_Pixels = null;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            if (m_Encoded != null && ImageHeader.IsPng(m_Encoded)) return (byte[])m_Encoded.Clone();
            // Unlike the engine, LoadImage never decodes pixels, so a texture loaded from JPEG
            // bytes comes out here as a blank, fully transparent PNG of the JPEG's size, not as
            // the picture.
            return ImageHeader.EncodePng(m_Width, m_Height, m_Pixels);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// Only the texture is kept; rect, pivot and pixelsPerUnit are ignored, while the engine's
        /// Sprite stores them and exposes rect, pivot and pixelsPerUnit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (ReferenceEquals(texture, null) || texture == null)
                throw new ArgumentException("Could not create sprite: texture is null.");
            return new Sprite { texture = texture };
        }
    }

    /// <summary>Reads PNG/JPEG sizes and writes plain RGBA PNGs.</summary>
    internal static class ImageHeader
    {
        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool IsPng(byte[] d)
        {
            if (d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != PngSignature[i]) return false;
            return true;
        }

        static int BigEndian32(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
        static int BigEndian16(byte[] d, int i) { return (d[i] << 8) | d[i + 1]; }

        public static bool TryReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (IsPng(d))
            {
                // signature, then the IHDR chunk: length(4) "IHDR"(4) width(4) height(4)
                if (d.Length < 24 || d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R') return false;
                width = BigEndian32(d, 16);
                height = BigEndian32(d, 20);
                return width > 0 && height > 0;
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int length = BigEndian16(d, i + 2);
                    bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (sof)
                    {
                        height = BigEndian16(d, i + 5);
                        width = BigEndian16(d, i + 7);
                        return width > 0 && height > 0;
                    }
                    if (marker == 0xD9 || marker == 0xDA) return false;
                    i += 2 + length;
                }
            }
            return false;
        }

        static byte ToByte(float v)
        {
            if (v <= 0f) return 0;
            if (v >= 1f) return 255;
            return (byte)Math.Round(v * 255f);
        }

        /// <summary>8-bit RGBA PNG; pixels are the engine's bottom-up rows (null = transparent black).</summary>
        public static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            if (width <= 0) width = 1;
            if (height <= 0) height = 1;
            var raw = new byte[(width * 4 + 1) * height];
            int o = 0;
            for (int row = 0; row < height; row++)
            {
                raw[o++] = 0; // filter: none
                int srcRow = height - 1 - row; // PNG is top-down
                for (int x = 0; x < width; x++)
                {
                    if (pixels != null)
                    {
                        var c = pixels[srcRow * width + x];
                        raw[o] = ToByte(c.r); raw[o + 1] = ToByte(c.g); raw[o + 2] = ToByte(c.b); raw[o + 3] = ToByte(c.a);
                    }
                    o += 4;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(PngSignature, 0, 8);
                var ihdr = new byte[13];
                WriteBigEndian(ihdr, 0, width);
                WriteBigEndian(ihdr, 4, height);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 6;  // colour type RGBA
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteBigEndian(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBigEndian(len, 0, data.Length);
            s.Write(len, 0, 4);
            var typeBytes = new byte[] { (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(typeBytes, 0xFFFFFFFFu);
            crc = Crc32(data, crc) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            WriteBigEndian(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint[] crcTable;

        static uint Crc32(byte[] data, uint crc)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
