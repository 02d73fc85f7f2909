/*
 * Sets up a Gun from the handgun mesh with its own accuracy, rumble strength and zoom offset
 * values.
 */
using FPS.GlaiveEngine;
using Microsoft.Xna.Framework;

namespace FPS
{
    class Handgun : Gun
    {
        #region CONSTRUCTORS
        public Handgun() : base("Weapons/HandGunMesh") 
        {
            Accuracy = 0.01f;
            RumbleAmount = new Vector2(0.3f, 0.3f);
            gunZoomOffset = new Vector3(0f, -0.22f, -0.2f);
        }
        #endregion
    }
}
