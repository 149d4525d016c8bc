// Stand-in for Unity's Random (UnityEngine.dll): Range for ints (max exclusive) and floats (both ends inclusive),
// seeded by InitState; backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        // [min, max); min when they are equal; swapped when min > max.
        public static int Range(int min, int max)
        {
            if (min > max)
            {
                int t = min;
                min = max;
                max = t;
            }
            if (min == max)
            {
                return min;
            }
            return (int)(min + (long)(s_Random.NextDouble() * ((long)max - min)));
        }

        // [min, max], both inclusive; swapped when min > max.
        public static float Range(float min, float max)
        {
            if (min > max)
            {
                float t = min;
                min = max;
                max = t;
            }
            const int steps = 1 << 24;
            float u = s_Random.Next(steps + 1) / (float)steps;
            return min + (max - min) * u;
        }

        internal static void ResetState()
        {
            s_Random = new System.Random();
        }
    }
}
