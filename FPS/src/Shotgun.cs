/*
 * A multi-shot Gun variant that loads its own mesh and overrides the base tuning fields with wider
 * spread, faster darts, a 15-round clip, a 1.5-second rate of fire, stronger kick and rumble,
 * different offsets and a different reload pose.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using FPS.Materials;
using Microsoft.Xna.Framework.Content;

namespace FPS
{
    class Shotgun : Gun
    {
        public Shotgun()
            : base("Weapons/ShotGunMesh")
        {
            Accuracy = 0.1f;
            MinBulletSpeed = 7.7f;
            MaxBulletSpeed = 9f;
            isMultiShot = true;
            ClipSize = 15;
            RateOfFire = 1.5f;
            viewKickback = 0.25f;
            RumbleAmount = new Vector2(0.42f,0.46f);

            gunOffset = new Vector3(0.17f, -0.25f, 0);
            // This zoomed offset puts the model nearer the view centre than the base Gun's zoomed
            // offset.
            gunZoomOffset = new Vector3(-0.00900637400f, -0.17958860000f, -0.100986f);

            reloadOffset = new Vector3(38.65f, 60.03f, 0f);
        }

        public override void LoadContent(ContentManager content)
        {
            // Base loading runs first so the model and material are set up. The shotgun's sound
            // instances then replace the default shoot and reload sounds the base created.
            base.LoadContent(content);

            SoundEffect shoot = content.Load<SoundEffect>("SFX/ShotgunShoot");
            sfxShoot = shoot.CreateInstance();
            SoundEffect reloadSFX = content.Load<SoundEffect>("SFX/ShotgunReload");
            sfxReload = reloadSFX.CreateInstance();
        }
    }
}
