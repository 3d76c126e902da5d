// Stand-in for Unity's Texture, Texture2D (pixels in memory, PNG encode/decode), Sprite and MovieTexture: nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width
        {
            get { return m_Width; }
        }

        public virtual int height
        {
            get { return m_Height; }
        }
    }

    /// <summary>A texture with its pixels in memory (row by row from the bottom, as Unity orders them).</summary>
    public class Texture2D : Texture
    {
        internal Color[] m_Pixels;
        static Texture2D s_White;

        public Texture2D(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color[m_Width * m_Height];
        }

        internal Texture2D()
            : this(0, 0)
        {
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4);
                    for (int i = 0; i < s_White.m_Pixels.Length; i++)
                    {
                        s_White.m_Pixels[i] = new Color(1f, 1f, 1f, 1f);
                    }
                    s_White.name = "UnityWhite";
                }
                return s_White;
            }
        }

        internal Color PixelAt(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>The pixels as a PNG file (8-bit RGBA, zlib-compressed).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[m_Height * (1 + m_Width * 4)];
            int o = 0;
            for (int row = 0; row < m_Height; row++)
            {
                raw[o++] = 0;
                int y = m_Height - 1 - row;
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = m_Pixels[y * m_Width + x];
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    raw[o++] = ToByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                zs.Write(raw, 0, raw.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)m_Width);
            WriteBE(ihdr, 4, (uint)m_Height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Replaces size and pixels with a decoded PNG (8-bit grey, grey+alpha, RGB, RGBA or palette, not
        /// interlaced). Other data is not decoded and leaves the texture unchanged (returns false).
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                // Only PNG is read here: JPG data, which Unity's LoadImage also decodes, fails the
                // signature check in DecodePng and gives false, leaving the texture as it was.
                return DecodePng(data);
            }
            catch (Exception)
            {
                return false;
            }
        }

        bool DecodePng(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != sig[i])
                {
                    return false;
                }
            }
            int w = 0, h = 0, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null;
            byte[] trns = null;
            MemoryStream idat = new MemoryStream();
            int p = 8;
            while (p + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int d = p + 8;
                if (type == "IHDR")
                {
                    w = (int)ReadBE(data, d);
                    h = (int)ReadBE(data, d + 4);
                    depth = data[d + 8];
                    colorType = data[d + 9];
                    interlace = data[d + 12];
                }
                else if (type == "PLTE")
                {
                    palette = new byte[len];
                    Array.Copy(data, d, palette, 0, len);
                }
                else if (type == "tRNS")
                {
                    trns = new byte[len];
                    Array.Copy(data, d, trns, 0, len);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, d, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                p = d + len + 4;
            }
            int bpp;
            switch (colorType)
            {
                case 0: bpp = 1; break;
                case 2: bpp = 3; break;
                case 3: bpp = 1; break;
                case 4: bpp = 2; break;
                case 6: bpp = 4; break;
                default: return false;
            }
            if (depth != 8 || interlace != 0 || w <= 0 || h <= 0 || (colorType == 3 && palette == null))
            {
                return false;
            }
            idat.Position = 0;
            MemoryStream rawStream = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                zs.CopyTo(rawStream);
            }
            byte[] raw = rawStream.ToArray();
            int stride = w * bpp;
            if (raw.Length < h * (stride + 1))
            {
                return false;
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            Color[] pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0;
                    int b = prev[i];
                    int c = i >= bpp ? prev[i - bpp] : 0;
                    int add;
                    switch (filter)
                    {
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) / 2; break;
                        case 4:
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            add = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
                            break;
                        default: add = 0; break;
                    }
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int i = x * bpp;
                    byte r, g, bl, al = 255;
                    switch (colorType)
                    {
                        case 0:
                            r = g = bl = cur[i];
                            break;
                        case 4:
                            r = g = bl = cur[i];
                            al = cur[i + 1];
                            break;
                        case 3:
                            int idx = cur[i];
                            r = palette[idx * 3];
                            g = palette[idx * 3 + 1];
                            bl = palette[idx * 3 + 2];
                            al = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                            break;
                        case 2:
                            r = cur[i];
                            g = cur[i + 1];
                            bl = cur[i + 2];
                            break;
                        default:
                            r = cur[i];
                            g = cur[i + 1];
                            bl = cur[i + 2];
                            al = cur[i + 3];
                            break;
                    }
                    pixels[y * w + x] = new Color(r / 255f, g / 255f, bl / 255f, al / 255f);
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }

        static byte ToByte(float v)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        }

        static uint ReadBE(byte[] b, int o)
        {
            return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteBE(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] body = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            byte[] c = new byte[4];
            WriteBE(c, 0, crc ^ 0xFFFFFFFFu);
            s.Write(c, 0, 4);
        }

        /// <summary>
        /// Packs the textures into this one in shelves (rows), with padding between them, and returns each
        /// one's rect in 0..1 atlas coordinates in input order. The atlas grows in powers of two up to
        /// maximumAtlasSize; if they still do not fit, every texture is scaled down by halves.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
        {
            int n = textures != null ? textures.Length : 0;
            Rect[] result = new Rect[n];
            if (n == 0)
            {
                return result;
            }
            for (float scale = 1f; ; scale *= 0.5f)
            {
                int[] w = new int[n];
                int[] h = new int[n];
                for (int i = 0; i < n; i++)
                {
                    Texture2D t = textures[i];
                    w[i] = t != null ? Math.Max(t.width > 0 ? 1 : 0, (int)(t.width * scale)) : 0;
                    h[i] = t != null ? Math.Max(t.height > 0 ? 1 : 0, (int)(t.height * scale)) : 0;
                }
                for (int size = 1; size <= maximumAtlasSize; size *= 2)
                {
                    int[] px = new int[n];
                    int[] py = new int[n];
                    if (Shelve(w, h, padding, size, px, py))
                    {
                        m_Width = size;
                        m_Height = size;
                        m_Pixels = new Color[size * size];
                        for (int i = 0; i < n; i++)
                        {
                            Texture2D t = textures[i];
                            for (int y = 0; y < h[i]; y++)
                            {
                                for (int x = 0; x < w[i]; x++)
                                {
                                    m_Pixels[(py[i] + y) * size + px[i] + x] = t.PixelAt((int)(x / scale), (int)(y / scale));
                                }
                            }
                            result[i] = new Rect((float)px[i] / size, (float)py[i] / size, (float)w[i] / size, (float)h[i] / size);
                        }
                        return result;
                    }
                }
            }
        }

        static bool Shelve(int[] w, int[] h, int padding, int size, int[] px, int[] py)
        {
            int x = 0;
            int y = 0;
            int rowHeight = 0;
            for (int i = 0; i < w.Length; i++)
            {
                if (w[i] > size || h[i] > size)
                {
                    return false;
                }
                if (x + w[i] > size)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                if (y + h[i] > size)
                {
                    return false;
                }
                px[i] = x;
                py[i] = y;
                x += w[i] + padding;
                rowHeight = Math.Max(rowHeight, h[i]);
            }
            return true;
        }
    }

    /// <summary>A region of a texture with a pivot.</summary>
    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;

        /// <summary>
        /// pixelsPerUnit is ignored here, while Unity's Sprite keeps it; texture, rect and pivot
        /// are stored in private fields but, unlike Unity's Sprite, cannot be read back through
        /// texture, rect or pivot properties.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = pivot;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }

    /// <summary>
    /// A movie: Play/Stop/Pause and isPlaying follow real time. Nothing is decoded, so a movie lasts as
    /// long as its audio track (a blank placeholder has none and ends as soon as it starts).
    /// </summary>
    public class MovieTexture : Texture
    {
        /// <summary>
        /// Nothing sets m_Width or m_Height for a movie, so width and height stay 0 here, whereas
        /// Unity's MovieTexture reports the movie's frame size.
        /// </summary>
        public bool loop;
        public AudioClip audioClip;
        float m_StartTime;
        bool m_Playing;

        /// <summary>
        /// Internal and taken from the audio clip in this stub; Unity's MovieTexture has a public
        /// duration that is the movie's own length.
        /// </summary>
        internal float duration
        {
            get { return audioClip != null ? audioClip.length : 0f; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing)
                {
                    return false;
                }
                if (loop && duration > 0f)
                {
                    return true;
                }
                if (Time.realtimeSinceStartup - m_StartTime >= duration)
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        public void Play()
        {
            if (!m_Playing)
            {
                m_StartTime = Time.realtimeSinceStartup;
            }
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
