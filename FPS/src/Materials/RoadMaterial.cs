/*
 * Material for road surfaces that gives a shader its light map, specular texture, environment cube
 * map, scene fog settings and hit state, then lets the base Material add its own values.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FPS.Materials
{
    class RoadMaterial : Material
    {
        public Texture2D LightMapTexture { get; set; }
        public TextureCube CubeMap { get; set; }
        public Texture2D SpecularTexture { get; set; }
        public Vector3 AmbientLightMapColor { get; set; }
        public RoadMaterial(Texture2D lightMapTexture, Texture2D specularTexture, TextureCube cubemap)
        {
            // Ambient light-map colour starts at a dim 0.1 grey and can be changed after
            // construction.
            AmbientLightMapColor = new Vector3(0.1f, 0.1f, 0.1f);
            LightMapTexture = lightMapTexture;
            CubeMap = cubemap;
            SpecularTexture = specularTexture;
        }
        public override void SetEffectParameters(Effect effect)
        {
            // Each parameter is set only if the effect declares it, so shaders lacking some of
            // these names still work with this material.
            if (effect.Parameters["LightMap"] != null)
            {
                effect.Parameters["LightMap"].SetValue(LightMapTexture);
            }
            if (effect.Parameters["AmbientLightMapColor"] != null)
            {
                effect.Parameters["AmbientLightMapColor"].SetValue(AmbientLightMapColor);
            }
            if (effect.Parameters["FogStart"] != null)
            {
                // Fog values are read from GlobalSettings on every call, so changes there reach
                // the road on its next draw; Main.isHit below is read the same way.
                effect.Parameters["FogStart"].SetValue(GlobalSettings.FogStart);
            }
            if (effect.Parameters["FogEnd"] != null)
            {
                effect.Parameters["FogEnd"].SetValue(GlobalSettings.FogEnd);
            }
            if (effect.Parameters["FogColor"] != null)
            {
                effect.Parameters["FogColor"].SetValue(GlobalSettings.FogColor);
            }
            if (effect.Parameters["SpecularTexture"] != null)
            {
                effect.Parameters["SpecularTexture"].SetValue(SpecularTexture);
            }
            if (effect.Parameters["EnvironmentMap"] != null)
            {
                effect.Parameters["EnvironmentMap"].SetValue(CubeMap);
            }
            if (effect.Parameters["LightMultiplier"] != null)
            {
                effect.Parameters["LightMultiplier"].SetValue(1);
            }
            if (effect.Parameters["isHit"] != null)
            {
                effect.Parameters["isHit"].SetValue(Main.isHit);
            }
            if (effect.Parameters["Lighting"] != null)
            {
                effect.Parameters["Lighting"].SetValue(0.7f);
            }
            // Base parameters are written last, so any parameter the base Material also sets ends
            // with the base value.
            base.SetEffectParameters(effect);
        }
    }
}
