using UnityEngine;

namespace Game.Shading.Runtime
{
    public static class RenderPassPipelineManager
    {
        /// <summary>
        /// Returns the pipeline component on the camera's GameObject, adding one first when there
        /// is none, so every caller for the same camera shares a single pipeline.
        /// </summary>
        public static RenderPassPipeline GetPipeline(Camera camera)
        {
            RenderPassPipeline pipeLine = camera.gameObject.GetComponent<RenderPassPipeline>();
            if (pipeLine != null)
                return pipeLine;

            camera.gameObject.AddComponent<RenderPassPipeline>();
            pipeLine = camera.gameObject.GetComponent<RenderPassPipeline>();
            return pipeLine;
        }
    }
}
