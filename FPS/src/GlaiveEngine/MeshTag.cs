using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.GlaiveEngine
{
    /// <summary>
    /// Kept in a mesh part's Tag: the part's original colour and texture, so they survive replacing
    /// the part's effect, and a slot to park that effect while another one is swapped in. The
    /// specular power is given but nothing reads it back, so it is not kept.
    /// </summary>
    public class MeshTag
    {
        public Vector3 Color { get; private set; }
        public Texture2D Texture { get; private set; }
        public Effect CachedEffect { get; set; }

        public MeshTag(Vector3 color, Texture2D texture, float specularPower)
        {
            Color = color;
            Texture = texture;
        }
    }
}
