// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine.dll): a curve through keys, evaluated linearly between
// them and held at the first/last key's value outside them.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_Time;
        float m_Value;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            for (int i = 1; i < m_Keys.Length; i++)
            {
                Keyframe k1 = m_Keys[i];
                if (time < k1.time)
                {
                    Keyframe k0 = m_Keys[i - 1];
                    // This stub joins neighbouring keys with a straight line, unlike Unity, which
                    // uses a cubic Hermite segment shaped by the keys' tangents.
                    return k0.value + (k1.value - k0.value) * (time - k0.time) / (k1.time - k0.time);
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }
}
