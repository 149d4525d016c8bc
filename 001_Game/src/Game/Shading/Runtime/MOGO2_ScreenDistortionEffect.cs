/*
 * Keeps a grid mesh that matches the screen and draws a source texture through it, passing amount,
 * speed and density to the material. Update rebuilds the mesh whenever VerticesCountX changes.
 * Draw does nothing until a mesh exists.
 */
using UnityEngine;

namespace Game.Shading.Runtime
{
    // Settings
    public static class ScreenDistortionEffectSettings
    {
        public static bool enableScreenDistortionEffect = false;
    }


    public class MOGO2_ScreenDistortionEffect : MonoBehaviour
    {
        private Mesh mesh;
        private int _vertCountX;
        private int _vertCountY;

        public float amount = 1;
        public float speed = 1;
        public float density = 20;
        public int VerticesCountX = 9;

        public MOGO2_ScreenDistortionEffect()
        {
            
        }

        //Draw
        public void Draw(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mesh == null)
                return;

            // Making dest the active render target first sends the mesh draw into dest.
            RenderTexture.active = dest;
            mat.SetTexture("_MainTex", source);
            mat.SetVector("_DistortParam", new Vector4(amount, speed, density, 0));
            PostProcessEffect.DrawScreenMesh(mesh, mat, pass);
        }

        // Update is called once per frame	
        void Update()
        {
                createMesh();
        }

        void createMesh()
        {
            // Only a change of VerticesCountX rebuilds the mesh. A change of screen size alone
            // keeps the old grid.
            if(_vertCountX == VerticesCountX)
                return;

            // fish eye
            if (mesh != null)
                DestroyImmediate ( mesh );

            Debug.Log("createMesh");
            _vertCountX = VerticesCountX;
            // Rows are chosen so that cells come out close to square. For example, at 1920x1080
            // with 9 columns the unit is 240 pixels, so the row count is (int)(1080/240)+1, which
            // is 5.
            float unitSize = Screen.width / (float)(_vertCountX - 1);
            _vertCountY = (int)(Screen.height / unitSize) + 1;
            mesh = PostProcessEffect.CreateScreenMesh(_vertCountX, _vertCountY);
            mesh.name = "ScreenDistortMesh";
        }


    }

}
