// Stand-in for Unity's SystemInfo and UnityEngine.Profiling.Profiler (UnityEngine.dll): the device
// and graphics capabilities the scripts ask about, and memory figures from the runtime and process.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return true; }
        }

        public static bool supportsRenderTextures
        {
            get { return true; }
        }

        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        // Memory the process holds in RAM.
        public static uint usedHeapSize
        {
            get
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    return ToUInt(process.WorkingSet64);
                }
            }
        }

        // Managed memory in use by live objects.
        public static uint GetMonoUsedSize()
        {
            return ToUInt(GC.GetTotalMemory(false));
        }

        // Memory the process has committed, the managed heap included.
        public static uint GetMonoHeapSize()
        {
            return Math.Max(GetMonoUsedSize(), GetTotalAllocatedMemory());
        }

        public static uint GetTotalAllocatedMemory()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return ToUInt(process.PrivateMemorySize64);
            }
        }

        public static uint GetTotalReservedMemory()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                return ToUInt(process.VirtualMemorySize64);
            }
        }

        public static uint GetTotalUnusedReservedMemory()
        {
            uint reserved = GetTotalReservedMemory();
            uint allocated = GetTotalAllocatedMemory();
            return reserved > allocated ? reserved - allocated : 0u;
        }

        private static uint ToUInt(long bytes)
        {
            return bytes <= 0 ? 0u : bytes >= uint.MaxValue ? uint.MaxValue : (uint)bytes;
        }
    }
}
