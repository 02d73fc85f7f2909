/*
 * Material is a base with a no-op hook for pushing values into an effect; LightingMaterial
 * overrides it to send ambient colour, light direction, light colour and specular colour. Each
 * value is set only when the effect declares a parameter of that name, since the indexer returns
 * null otherwise. One material can therefore feed effects that use only some of these values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FPS.Materials
{
    public class Material
    {
        public virtual void SetEffectParameters(Effect effect)
        {
        }
    }

    public class LightingMaterial : Material
    {
        public Vector3 AmbientColor
        {
            get;
            set;
        }

        public Vector3 LightDirection
        {
            get;
            set;
        }

        public Vector3 LightColor
        {
            get;
            set;
        }

        public Vector3 SpecularColor
        {
            get;
            set;
        }

        public LightingMaterial()
        {
            // Defaults give a dim grey ambient, near-white light and white specular; the direction
            // (1, 1, 1) is passed without normalising.
            AmbientColor = new Vector3(0.1f, 0.1f, 0.1f);
            LightDirection = new Vector3(1, 1, 1);
            LightColor = new Vector3(0.9f, 0.9f, 0.9f);
            SpecularColor = new Vector3(1, 1, 1);
        }

        public override void SetEffectParameters(Effect effect)
        {
            if (effect.Parameters["AmbientColor"] != null)
            {
                effect.Parameters["AmbientColor"].SetValue(AmbientColor);
            }

            if (effect.Parameters["LightDirection"] != null)
            {
                effect.Parameters["LightDirection"].SetValue(LightDirection);
            }

            if (effect.Parameters["LightColor"] != null)
            {
                effect.Parameters["LightColor"].SetValue(LightColor);
            }

            if (effect.Parameters["SpecularColor"] != null)
            {
                effect.Parameters["SpecularColor"].SetValue(SpecularColor);
            }
        }
    }
}
