using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace FPS
{
    /// <summary>
    /// The uzi: fully automatic, a short cooldown between darts and a clip of 20. Pickups add one
    /// clip to the reserve, which holds at most two (Player.PickupUzi).
    /// </summary>
    class Chaingun : Gun
    {
        public Chaingun()
            : base("Weapons/Uzzimesh")
        {
            Accuracy = 0.04f;
            MinBulletSpeed = 3.6f;
            MaxBulletSpeed = 4f;
            ClipSize = 20;
            // Player asks to fire every frame the trigger is held, so this cooldown alone sets
            // the rate: ten darts a second.
            RateOfFire = 0.1f;
            kickAngle = 6;
            viewKickback = 0.004f;
            RumbleAmount = new Vector2(0.2f, 0.25f);
            reloadTime = 0.7f;
        }

        /// <summary>
        /// The base loads the default sounds first; the uzi's shot then replaces its shot sound.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);

            SoundEffect shoot = content.Load<SoundEffect>("SFX/UziShoot");
            sfxShoot = shoot.CreateInstance();
        }
    }
}
