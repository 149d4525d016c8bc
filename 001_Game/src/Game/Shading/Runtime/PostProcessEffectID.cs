namespace Game.Shading.Runtime
{
    //Keys of PostProcessRenderPass's effects; the effects are drawn in this order.
    public enum PostProcessEffectID
    {
        PPEID_BLOOMDOFCG
    }
}
