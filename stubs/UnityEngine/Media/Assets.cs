// Stand-in for UnityEngine.TextAsset, AudioClip, Texture, Texture2D, TextureFormat and Sprite (headless: sizes and text, no pixels or samples).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];
        public string text { get { return WWW.Decode(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class AudioClip : Object
    {
        internal float clipLength;
        public float length { get { return clipLength; } }

        // Reads the RIFF/WAVE header: length = size of the "data" chunk / byte rate of the "fmt " chunk.
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            var clip = new AudioClip { name = name };
            int byteRate = 0;
            for (int p = 12; p + 8 <= wav.Length; )
            {
                string id = Encoding.ASCII.GetString(wav, p, 4);
                int size = BitConverter.ToInt32(wav, p + 4);
                if (id == "fmt " && p + 20 <= wav.Length) byteRate = BitConverter.ToInt32(wav, p + 16);
                // The length comes from the header alone, with no samples decoded: a "fmt " chunk
                // that comes after "data", or a byte rate of 0, leaves the length at 0 seconds.
                if (id == "data") { if (byteRate > 0) clip.clipLength = (float)size / byteRate; break; }
                p += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        /// <summary>
        /// The format and mipmap arguments are ignored and no pixel storage is made; Unity creates
        /// the texture in that format, with mip levels when mipmap is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; }

        // Size from the PNG header (IHDR width and height, big-endian, at bytes 16 and 20).
        internal static Texture2D FromPng(string name, byte[] png)
        {
            var t = new Texture2D { name = name };
            if (png.Length >= 24) { t.w = BigEndian(png, 16); t.h = BigEndian(png, 20); }
            return t;
        }

        /// <summary>Headless: there is no rendered frame, so the image stays blank (black).</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Empty here; Unity's Apply uploads the texture's pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A valid PNG of the texture's size, every pixel black (8-bit RGB).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + 3 * w];
                for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            PutBigEndian(ihdr, 0, w); PutBigEndian(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            PutBigEndian(buf, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            data.CopyTo(buf, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            PutBigEndian(buf, 8 + data.Length, (int)~crc);
            s.Write(buf, 0, buf.Length);
        }

        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
        static void PutBigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
    }

    public class Sprite : Object
    {
        internal Texture2D tex;
        internal Rect area;
        public Texture2D texture { get { return tex; } }
        public Rect rect { get { return area; } }
    }
}
