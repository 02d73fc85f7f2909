using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.GlaiveEngine
{
    /// <summary>
    /// Kept in a mesh part's Tag: the part's original material (colour, texture, specular power),
    /// so it survives replacing the part's effect, and a slot to park that effect while another
    /// one is swapped in.
    /// </summary>
    public class MeshTag
    {
        public Vector3 Color { get; private set; }
        public Texture2D Texture { get; private set; }
        public float SpecularPower { get; private set; }
        public Effect CachedEffect { get; set; }

        public MeshTag(Vector3 color, Texture2D texture, float specularPower)
        {
            Color = color;
            Texture = texture;
            SpecularPower = specularPower;
        }
    }
}
