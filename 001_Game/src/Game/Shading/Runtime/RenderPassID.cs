namespace Game.Shading.Runtime
{
    //The pipeline runs its passes in this order: the scene is rendered to a texture first, post-processing last.
    public enum RenderPassID
    {
        RPID_RTT,
        RPID_NORMALDEPTH,
        RPID_DISTORTION,
        RPID_POSTPROCESS
    }
}
