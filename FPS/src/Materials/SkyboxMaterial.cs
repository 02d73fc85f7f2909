/*
 * Sets shader parameters for the skybox, each one only when the effect declares it, and then
 * passes the effect to the base material. The sky gets a farther fog range and a darker fog color
 * than the global fog, the hit flag from Main, and sky lighting instead of scene lighting.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FPS.Materials
{
    class SkyboxMaterial : Material
    {
        public SkyboxMaterial()
            : base()
        {
        }
        public override void SetEffectParameters(Effect effect)
        {
            // The null checks let this material be used with effects that lack some of these
            // parameters.
            if (effect.Parameters["FogStart"] != null)
                effect.Parameters["FogStart"].SetValue(0);
            if (effect.Parameters["FogEnd"] != null)
                effect.Parameters["FogEnd"].SetValue(1100);
            if (effect.Parameters["FogColor"] != null)
                effect.Parameters["FogColor"].SetValue(new Vector3(0.1f, 0.1f, 0.2f));
            if (effect.Parameters["isHit"] != null)
                effect.Parameters["isHit"].SetValue(Main.isHit);
            if (effect.Parameters["Lighting"] != null)
                effect.Parameters["Lighting"].SetValue(GlobalSettings.SkyLighting);
            base.SetEffectParameters(effect);

        }
    }
}
