/*
 * A material for reflective models. It passes a cube map, an ambient colour and the global
 * lighting flag to an effect, skipping any parameter the effect lacks, and then applies the base
 * material's parameters.
 */
using Microsoft.Xna.Framework.Graphics;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using LGSE.Globals;

namespace FPS.Materials
{
    class EnvironmentMapping : Material
    {
        public TextureCube CubeMap { get; set; }
        public Vector3 AmbientLightMapColor { get; set; }

        public EnvironmentMapping(TextureCube cubemap)
        {
            // The default ambient colour is a uniform grey of 0.1.
            AmbientLightMapColor = new Vector3(0.1f, 0.1f, 0.1f);
            CubeMap = cubemap;
        }

        public override void SetEffectParameters(Effect effect)
        {
            if (effect.Parameters["AmbientLightMapColor"] != null)
                effect.Parameters["AmbientLightMapColor"].SetValue(AmbientLightMapColor);

            if (effect.Parameters["EnvironmentMap"] != null)
                effect.Parameters["EnvironmentMap"].SetValue(CubeMap);

            if (effect.Parameters["Lighting"] != null)
                effect.Parameters["Lighting"].SetValue(GlobalSettings.Lighting);

            base.SetEffectParameters(effect);
        }
    }
}
