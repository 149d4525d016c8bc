/*
 * Holds a lifeTime value, zero by default, with no behaviour of its own.
 */
using UnityEngine;

namespace Game.UI
{
    public class ParticleSystemWrapper : MonoBehaviour
    {
        public float lifeTime = 0.0f;
    }
}
