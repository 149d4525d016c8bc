// Stand-in for Unity's Texture, Texture2D and RenderTexture (UnityEngine.dll): size, format and
// sampling settings (no pixels), the temporary texture pool and the active render target.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4,
        Default = 7
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public class RenderTexture : Texture
    {
        // Handed out by GetTemporary and not yet given back by ReleaseTemporary.
        internal static readonly List<RenderTexture> temporaries = new List<RenderTexture>();

        // Given back by ReleaseTemporary, reused by a later GetTemporary of the same description.
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = Resolve(format);
            antiAliasing = 1;
        }

        public static RenderTexture active { get; set; }

        public RenderTextureFormat format { get; set; }

        public int depth { get; set; }

        public int antiAliasing { get; set; }

        public bool useMipMap { get; set; }

        public void DiscardContents()
        {
            // The stand-in keeps no pixels, so there are no contents to discard.
        }

        public void MarkRestoreExpected()
        {
            // Only a hint to the GPU driver in Unity; the stand-in has no GPU.
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            format = Resolve(format);
            RenderTexture texture = null;
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture pooled = s_Pool[i];
                if (pooled != null && pooled.m_Width == width && pooled.m_Height == height
                    && pooled.depth == depthBuffer && pooled.format == format)
                {
                    texture = pooled;
                    s_Pool.RemoveAt(i);
                    break;
                }
            }
            if (texture == null)
            {
                texture = new RenderTexture(width, height, depthBuffer, format);
            }
            temporaries.Add(texture);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && temporaries.Remove(temp))
            {
                s_Pool.Add(temp);
            }
        }

        // Default is the frame buffer's format, which is ARGB32 here.
        private static RenderTextureFormat Resolve(RenderTextureFormat format)
        {
            return format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        internal static void ResetState()
        {
            temporaries.Clear();
            s_Pool.Clear();
            active = null;
        }
    }
}
