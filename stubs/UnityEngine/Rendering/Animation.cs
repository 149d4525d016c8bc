// Stand-in for Unity's Animator, Animation, AudioSource, Terrain and ParticleSystem components
// (UnityEngine.dll): the settings and play state scripts set and read; nothing is animated,
// played or simulated. A ParticleSystem comes with its ParticleSystemRenderer, as in Unity.
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion { get; set; }

        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;

        // A stable id for a parameter or state name (32-bit FNV-1a of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public sealed class AudioSource : Behaviour
    {
    }

    public sealed class Terrain : Behaviour
    {
        public int lightmapIndex { get; set; } = -1;

        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
    }
}
