using UnityEngine;

namespace Game.Shading.Runtime
{
    public partial class FakePointLight
    {
        //Adds a directional light to one probe of LightProbesManager.coefficients. index counts the probes'
        //coefficients as one flat array of 27 floats a probe (3 colour channels x 9 coefficients), so
        //index / 27 is the probe. AddSHPointLight has already folded the attenuation, and UpdateLightProbes
        //the intensity scale, into intensity.
        void AddSHDirectionalLight(Color color, Vector3 direction, float intensity, int index)
        {
            int probe = index / 27;
            float[] factors = LightProbesManager.dirFactors;
            float x = direction.x;
            float y = direction.y;
            float z = direction.z;

            //order-2 real SH basis in SphericalHarmonicsL2's order: L0; L1 (y, z, x); L2 (xy, yz, 3z^2-1, xz, x^2-y^2)
            factors[0] = 0.2820948f;
            factors[1] = 0.4886025f * y;
            factors[2] = 0.4886025f * z;
            factors[3] = 0.4886025f * x;
            factors[4] = 1.0925484f * x * y;
            factors[5] = 1.0925484f * y * z;
            factors[6] = 0.3153916f * (3.0f * z * z - 1.0f);
            factors[7] = 1.0925484f * x * z;
            factors[8] = 0.5462742f * (x * x - y * y);

            for (int i = 0; i < 9; ++i)
            {
                LightProbesManager.coefficients[probe][0, i] += color.r * intensity * factors[i];
                LightProbesManager.coefficients[probe][1, i] += color.g * intensity * factors[i];
                LightProbesManager.coefficients[probe][2, i] += color.b * intensity * factors[i];
            }
        }
    }
}
