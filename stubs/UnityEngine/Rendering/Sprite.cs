// Stand-in for Unity's Sprite and UnityEngine.Sprites.DataUtility (UnityEngine.dll): a sprite is a
// rectangle of a texture; its outer UVs are that rectangle in the texture's 0..1 space.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null)
            {
                return Vector4.zero;
            }
            float w = sprite.texture.width;
            float h = sprite.texture.height;
            Rect r = sprite.rect;
            return new Vector4(r.x / w, r.y / h, (r.x + r.width) / w, (r.y + r.height) / h);
        }
    }
}
