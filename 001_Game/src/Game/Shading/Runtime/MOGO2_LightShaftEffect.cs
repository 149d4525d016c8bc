using UnityEngine;

namespace Game.Shading.Runtime
{
    //Light shafts streaming from this object's place on screen; PostProcessMobileBloomDofColorGrading
    //draws them into its blur texture
    public class MOGO2_LightShaftEffect : MonoBehaviour
    {
        private Material _lightShaftMaterial;

        public void Draw(RenderTexture src, RenderTexture dest)
        {
            if (_lightShaftMaterial == null)
            {
                _lightShaftMaterial = new Material(ShaderUtils.ShaderRuntime.loader.Find("MOGO2/PostProcess/LightShaft"));
                _lightShaftMaterial.hideFlags = HideFlags.DontSave;
            }

            //the post-process pass draws while its host camera renders, so that camera is Camera.current
            Camera hostCamera = Camera.current != null ? Camera.current : Camera.main;
            Vector3 screenPos = hostCamera.WorldToScreenPoint(transform.position);
            _lightShaftMaterial.SetVector("_LightShaftCenter", new Vector4(screenPos.x / hostCamera.pixelWidth, screenPos.y / hostCamera.pixelHeight, 0.0f, 0.0f));

            Graphics.Blit(src, dest, _lightShaftMaterial);
        }

        private void OnDestroy()
        {
            if (_lightShaftMaterial != null)
                DestroyImmediate(_lightShaftMaterial);
        }
    }
}
