using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shading.Runtime
{
    //Finds the scene's light probes near a point without testing every probe
    [Serializable]
    public abstract class LightProbesSpacePartition
    {
        //Appends the indices of the probes within radius of center; true when any was found
        public abstract bool GetLightProbes(Vector3 center, float radius, ref List<int> result);
    }
}
