/*
 * A material for lightmapped surfaces that copies its lightmap and ambient colour, a fixed light
 * multiplier of 2, the global fog settings and lighting flag, and the Main.isHit flag into an
 * effect. Each value is set only when the effect declares a parameter of that name, so shaders
 * lacking some of them still work. The base material's parameters are applied last.
 */
using Microsoft.Xna.Framework.Graphics;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using LGSE.Globals;

namespace FPS.Materials
{
    class DualTextureMaterialNoSpecular : Material
    {
        public Texture2D LightMapTexture { get; set; }
        public Vector3 AmbientLightMapColor { get; set; }

        public DualTextureMaterialNoSpecular(Texture2D lightMapTexture)
        {
            // The default ambient colour has a slightly stronger green channel than red and blue.
            AmbientLightMapColor = new Vector3(0.1f, 0.13f, 0.1f);
            LightMapTexture = lightMapTexture;
        }

        public override void SetEffectParameters(Effect effect)
        {
            if (effect.Parameters["LightMap"] != null)
                effect.Parameters["LightMap"].SetValue(LightMapTexture);

            if (effect.Parameters["AmbientLightMapColor"] != null)
                effect.Parameters["AmbientLightMapColor"].SetValue(AmbientLightMapColor);

            if (effect.Parameters["LightMultiplier"] != null)
                effect.Parameters["LightMultiplier"].SetValue(2);

            if (effect.Parameters["FogStart"] != null)
                effect.Parameters["FogStart"].SetValue(GlobalSettings.FogStart);

            if (effect.Parameters["FogEnd"] != null)
                effect.Parameters["FogEnd"].SetValue(GlobalSettings.FogEnd);

            if (effect.Parameters["FogColor"] != null)
                effect.Parameters["FogColor"].SetValue(GlobalSettings.FogColor);

            // Main.isHit is read fresh on each call, so the value follows the game state at draw
            // time.
            if (effect.Parameters["isHit"] != null)
                effect.Parameters["isHit"].SetValue(Main.isHit);

            if (effect.Parameters["Lighting"] != null)
                effect.Parameters["Lighting"].SetValue(GlobalSettings.Lighting);

            base.SetEffectParameters(effect);
        }
    }
}
