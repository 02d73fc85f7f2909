/*
 * Holds mutable static settings that are read and written across the game: fog range and color,
 * camera clip distances, collision mesh parameters, lighting multipliers and a running kill count.
 */
using Microsoft.Xna.Framework;
using BoxCollider;

namespace FPS
{
    class GlobalSettings
    {
        internal static Vector3 FogColor = new Vector3(0.3f, 0.32f, 0.37f);
        internal static float FogStart = 0.0f;
        internal static float FogEnd = 220.0f;
        internal static float CameraNearDraw = 0.05f;
        internal static int CameraFarDraw = 1500;
        internal static uint CollisionMeshSubdivisions = 4;
        internal static int CollisionBoxRadius = 60;
        internal static Vector3 Lighting = new Vector3(1.3f,1.3f,1.3f);
        internal static Vector3 SkyLighting = new Vector3(1f, 1f, 1f); 
        internal static int CurrentNumberKills = 0;
    }
}
