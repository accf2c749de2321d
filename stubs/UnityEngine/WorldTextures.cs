// Stand-in for UnityEngine (the Unity engine): materials, shaders, textures and draw calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Shader : Object
    {
        public Shader() { }

        /// <summary>
        /// Does nothing in this stub, while Unity's WarmupAllShaders compiles the loaded shader
        /// variants ahead of first use.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name) { float value; return m_Floats.TryGetValue(name, out value) ? value : 0f; }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public Texture GetTexture(string name) { Texture value; return m_Textures.TryGetValue(name, out value) ? value : null; }
    }

    public enum FilterMode { Point, Bilinear }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode = FilterMode.Bilinear;

        public Texture() { }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_Pixels = new Color32[0];

        public TextureFormat format = TextureFormat.RGBA32;

        public Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored here and only the base level is stored, while Unity
        /// also allocates a chain of smaller mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = new Color32[width * height];
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        /// <summary>
        /// Returns only the base level as four bytes per pixel in r, g, b, a order, while in Unity
        /// the raw data of a texture with mipmaps also holds every mip level.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            byte[] data = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                data[i * 4] = m_Pixels[i].r;
                data[i * 4 + 1] = m_Pixels[i].g;
                data[i * 4 + 2] = m_Pixels[i].b;
                data[i * 4 + 3] = m_Pixels[i].a;
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++)
            {
                m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
        }

        /// Reads the active render texture's pixels (the colour its camera last cleared it to) into the given rect.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this stub fills opaque black, while Unity then reads
            // from the screen's back buffer.
            Color32 fill = RenderTexture.active != null ? (Color32)RenderTexture.active.clearColor : new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x;
                    int py = destY + y;
                    if (px >= 0 && py >= 0 && px < width && py < height)
                    {
                        m_Pixels[py * width + px] = fill;
                    }
                }
            }
        }

        /// <summary>
        /// Empty here because pixels live only in the managed array, while Unity's Apply uploads
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * (width * 4 + 1);
                int srcRow = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Pixels[srcRow + x];
                    raw[row + 1 + x * 4] = c.r;
                    raw[row + 2 + x * 4] = c.g;
                    raw[row + 3 + x * 4] = c.b;
                    raw[row + 4 + x * 4] = c.a;
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            writeBigEndian(header, 0, (uint)width);
            writeBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            writeChunk(png, "IHDR", header);
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            writeChunk(png, "IDAT", compressed.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Only PNG data with 8-bit samples and colour types 0, 2, 4 or 6 is accepted, and anything
        /// else returns false, while Unity's LoadImage also decodes JPG and palette PNG files.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
            {
                return false;
            }
            int pngWidth = 0;
            int pngHeight = 0;
            int colorType = 6;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)readBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IHDR")
                {
                    pngWidth = (int)readBigEndian(data, pos + 8);
                    pngHeight = (int)readBigEndian(data, pos + 12);
                    if (data[pos + 16] != 8)
                    {
                        return false;
                    }
                    colorType = data[pos + 17];
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, pos + 8, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos += 12 + length;
            }
            int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 0 ? 1 : 0;
            if (channels == 0 || pngWidth <= 0 || pngHeight <= 0)
            {
                return false;
            }
            idat.Position = 0;
            MemoryStream rawStream = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
            {
                zlib.CopyTo(rawStream);
            }
            byte[] raw = rawStream.ToArray();
            int stride = pngWidth * channels;
            byte[] previous = new byte[stride];
            byte[] current = new byte[stride];
            Color32[] pixels = new Color32[pngWidth * pngHeight];
            for (int y = 0; y < pngHeight; y++)
            {
                int rowStart = y * (stride + 1);
                int filter = raw[rowStart];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? current[i - channels] : 0;
                    int b = previous[i];
                    int c = i >= channels ? previous[i - channels] : 0;
                    int value = raw[rowStart + 1 + i];
                    switch (filter)
                    {
                        case 1: value += a; break;
                        case 2: value += b; break;
                        case 3: value += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c;
                            int pa = Math.Abs(p - a);
                            int pb = Math.Abs(p - b);
                            int pc = Math.Abs(p - c);
                            value += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                    }
                    current[i] = (byte)value;
                }
                int destRow = (pngHeight - 1 - y) * pngWidth;
                for (int x = 0; x < pngWidth; x++)
                {
                    int i = x * channels;
                    byte r = current[i];
                    byte g = channels >= 3 ? current[i + 1] : r;
                    byte bl = channels >= 3 ? current[i + 2] : r;
                    byte al = channels == 4 ? current[i + 3] : channels == 2 ? current[i + 1] : (byte)255;
                    pixels[destRow + x] = new Color32(r, g, bl, al);
                }
                byte[] swap = previous;
                previous = current;
                current = swap;
            }
            width = pngWidth;
            height = pngHeight;
            m_Pixels = pixels;
            return true;
        }

        private static void writeBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint readBigEndian(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }

        private static void writeChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            writeBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            crc = updateCrc(crc, typeBytes);
            crc = updateCrc(crc, data);
            byte[] crcBytes = new byte[4];
            writeBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFF);
            stream.Write(crcBytes, 0, 4);
        }

        private static uint updateCrc(uint crc, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public int depth;

        /// The colour the last camera render cleared this texture to (scenes are not drawn).
        internal Color clearColor = new Color(0f, 0f, 0f, 0f);

        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing in this stub, while Unity queues the mesh to be rendered that frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawSphere(Vector3 center, float radius) { }

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public static class RenderSettings
    {
        public static float fogDensity = 0.01f;
    }
}
