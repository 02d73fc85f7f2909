/*
 * Keeps one player's state in a networked first-person shooter: health and death, four weapons and
 * their ammo, timed god-mode and speed-boost effects, the darts the guns fire, and the sounds and
 * bloom settings that go with them. A weapon change takes two steps. A pickup, a button press or a
 * NoAmmo event records NextWeapon and flips changeGunOut on the held gun. When that gun raises
 * GunLowered, its handler makes NextWeapon current and reports it through Main.Live.ChangeWeapon.
 * Update runs each frame: it counts down the respawn and power-up timers, reads the gamepad for
 * the local player, updates the guns, refreshes the HUD ammo counts and bloom settings, and moves
 * the darts, playing a positional pop on each hit. GotHit and Die set isDead, which blocks input,
 * further hits and weapon switches until the three-second respawn timer clears it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LGSE.Helpers;
using Microsoft.Xna.Framework.Content;
using FPS;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using BoxCollider;
using Microsoft.Xna.Framework.Input;
using LGSE.Globals;
using Microsoft.Xna.Framework.Net;
using FPS.Entities;

namespace FPS
{
    /// <summary>
    /// Extends Entities.Entity. LoadContent, Shoot, Update and Draw are virtual and the dart pool
    /// and crossbow dart are protected, so a derived player shares the same firing and update path.
    /// </summary>
    public class Player : Entities.Entity
    {
        public int Score = 0;
        /// <summary>
        /// Pool of 30 darts shared by the handgun, shotgun and chaingun. Each gun's Shoot receives
        /// the whole array by ref, and Update moves every entry each frame, so darts already fired
        /// keep flying after a weapon change.
        /// </summary>
        protected FPS.Entities.Dart[] darts = new FPS.Entities.Dart[30];
        /// <summary>
        /// The crossbow fires this single dart instead of the pool, so it is updated and drawn on
        /// its own, ahead of the pool.
        /// </summary>
        protected FPS.Entities.CrossbowDart crossbowDart = new FPS.Entities.CrossbowDart();
        /// <summary>
        /// Starts at 100 and Reset restores it; GotHit subtracts a per-weapon amount and sets it to
        /// 0 on death.
        /// </summary>
        public int Health = 100;
        /// <summary>
        /// The weapon in hand. Within this class it changes only in a GunLowered handler or in
        /// Reset, never directly on a button press.
        /// </summary>
        public Weapons Weapon = Weapons.HandGun;
        /// <summary>
        /// Target of a pending switch. It must be set before changeGunOut is flipped, because the
        /// GunLowered handlers read it to decide which gun comes up.
        /// </summary>
        Weapons NextWeapon = Weapons.HandGun;
        internal Handgun handgun = new Handgun();
        internal Shotgun shotgun = new Shotgun();
        internal Chaingun chaingun = new Chaingun();
        internal Crossbow crossbow = new Crossbow();
        /// <summary>
        /// Counts the 14-second god-mode span; Update advances it only for the local player.
        /// </summary>
        FadeTimer godModeTimer = new FadeTimer();
        /// <summary>
        /// Counts the 14-second speed-boost span for every player.
        /// </summary>
        FadeTimer speedBoostTimer = new FadeTimer();
        /// <summary>
        /// Drives the hit flash. GotHit rewinds it to 0 for a headshot or 0.5 for a body hit, Reset
        /// rewinds it to 0, and Update runs it back to 1 over one second.
        /// </summary>
        FadeTimer bloomIntensity = new FadeTimer();
        /// <summary>
        /// Ownership flags that decide which weapons the Y and right-shoulder cycling can reach;
        /// Reset clears all three.
        /// </summary>
        internal bool hasShotgun = false;
        internal bool hasChaingun = false;
        internal bool hasCrossbow = false;
        bool isLocalPlayer = false;
        /// <summary>
        /// HUD count of rounds left in the held gun's clip, computed as ClipSize minus bulletsFired
        /// each time it is refreshed.
        /// </summary>
        public int RemainingBulletsInClip = 6;
        /// <summary>
        /// Mirror of the held gun's isReloading, copied on each local Update.
        /// </summary>
        public bool isReloading = false;
        public AvatarHead Head = new AvatarHead();
        /// <summary>
        /// While true, GotHit returns at once and the player takes no damage.
        /// </summary>
        internal bool hasGodMode = false;
        internal bool hasSpeedBoost = false;
        /// <summary>
        /// HUD reserve count, copied from the held pickup weapon's TotalAmmo.
        /// </summary>
        public int Totalbullets = 0;
        /// <summary>
        /// Set by GotHit or Die, cleared by the respawn timer in Update or by Reset.
        /// </summary>
        public bool isDead = false;
        /// <summary>
        /// Five footstep variants; Update picks one at random for each step.
        /// </summary>
        SoundEffectInstance[] sfxFootsteps = new SoundEffectInstance[5];
        /// <summary>
        /// Three hit sounds, chosen by Random.Next(3) in GotHit.
        /// </summary>
        SoundEffectInstance[] sfxHit = new SoundEffectInstance[3];
        SoundEffectInstance sfxChangeGun;
        SoundEffectInstance sfxLand;
        SoundEffectInstance sfxSpawn;


        /// <summary>
        /// Counts three seconds after death before the player is alive again.
        /// </summary>
        FadeTimer timeToRespawn = new FadeTimer();
        /// <summary>
        /// fadeSpeedBoost, fadeGodMode and fadeDead each ease from 0 to 1 while their flag is true
        /// and back when it is false, so the camera angle and bloom change smoothly.
        /// </summary>
        FadeTimer fadeSpeedBoost = new FadeTimer();
        FadeTimer fadeGodMode = new FadeTimer();
        FadeTimer fadeDead = new FadeTimer();

        public delegate void FiredDied(object sender);
        /// <summary>
        /// Raised by Update when the local player's respawn timer completes, not at the moment of
        /// death. Update calls it without a null check, so the subscription made in LoadContent
        /// must exist first.
        /// </summary>
        public event FiredDied Died;

        /// <summary>
        /// Must run before Update or Draw. It creates every sound instance, builds the dart pool
        /// and wires each gun's GunLowered and NoAmmo events to the handlers that finish weapon
        /// switches.
        /// </summary>
        public virtual void LoadContent(ContentManager content, bool isLocalPlayer)
        {
            // Stored first because it gates input, the head, god mode, footsteps, HUD counts,
            // bloom and dart drawing.
            this.isLocalPlayer = isLocalPlayer;
            SoundEffect Footstep1 = content.Load<SoundEffect>("SFX/Footsteps/Footstep1");
            SoundEffect Footstep2 = content.Load<SoundEffect>("SFX/Footsteps/Footstep2");
            SoundEffect Footstep3 = content.Load<SoundEffect>("SFX/Footsteps/Footstep3");
            SoundEffect Footstep4 = content.Load<SoundEffect>("SFX/Footsteps/Footstep4");
            SoundEffect Footstep5 = content.Load<SoundEffect>("SFX/Footsteps/Footstep5");

            // CreateInstance gives playable instances whose Volume, Pan and Pitch can be set
            // before each play.
            sfxFootsteps[0] = Footstep1.CreateInstance();
            sfxFootsteps[1] = Footstep2.CreateInstance();
            sfxFootsteps[2] = Footstep3.CreateInstance();
            sfxFootsteps[3] = Footstep4.CreateInstance();
            sfxFootsteps[4] = Footstep5.CreateInstance();

            SoundEffect Hit1 = content.Load<SoundEffect>("SFX/Hit/Hit1");
            SoundEffect Hit2 = content.Load<SoundEffect>("SFX/Hit/Hit2");
            SoundEffect Hit3 = content.Load<SoundEffect>("SFX/Hit/Hit3");

            sfxHit[0] = Hit1.CreateInstance();
            sfxHit[1] = Hit2.CreateInstance();
            sfxHit[2] = Hit3.CreateInstance();

            SoundEffect ChangeGunSFX = content.Load<SoundEffect>("SFX/ChangeGuns");
            sfxChangeGun = ChangeGunSFX.CreateInstance();

            SoundEffect sfxLand = content.Load<SoundEffect>("SFX/land");
            this.sfxLand = sfxLand.CreateInstance();

            SoundEffect sfxSpawn = content.Load<SoundEffect>("SFX/Spawn");
            this.sfxSpawn = sfxSpawn.CreateInstance();

            // The handgun alone starts visible, matching the starting Weapon.
            handgun.LoadContent(content);
            handgun.GunLowered += new Gun.FiredEvent(handgun_GunLowered);
            handgun.NoAmmo += new Gun.FiredEventGunEmpty(handgun_NoAmmo);
            handgun.isVisible = true;
            shotgun.LoadContent(content);
            shotgun.GunLowered += new Gun.FiredEvent(shotgun_GunLowered);
            shotgun.NoAmmo += new Gun.FiredEventGunEmpty(shotgun_NoAmmo);
            chaingun.LoadContent(content);
            chaingun.GunLowered += new Gun.FiredEvent(chaingun_GunLowered);
            chaingun.NoAmmo += new Gun.FiredEventGunEmpty(chaingun_NoAmmo);
            crossbow.LoadContent(content);
            crossbow.GunLowered += new Gun.FiredEvent(crossbow_GunLowered);
            crossbow.NoAmmo += new Crossbow.FiredEventGunEmpty(crossbow_NoAmmo);
            // index cycles 0, 1, 2, 3, 0 and so on, so dart i is loaded with i mod 4. After 30
            // darts it ends at 30 mod 4 = 2, the value the crossbow dart receives.
            int index = 0;
            for (int i = 0; i < darts.Length; i++)
            {
                darts[i] = new Entities.Dart();
                darts[i].LoadContent(content, index);
                index++;
                if (index > 3)
                    index = 0;
            }
            crossbowDart.LoadContent(content, index);
            // Subscribing here keeps Died non-null for the unchecked Died(this) call in Update.
            Died += new FiredDied(Player_Died);
        }

        /// <summary>
        /// Has no body; subscribing it is what lets Update raise Died without a null check.
        /// </summary>
        void Player_Died(object sender)
        {
           
        }

        /// <summary>
        /// Head assets are loaded only for the local player, matching the isLocalPlayer checks in
        /// Update and SetupHeadRender.
        /// </summary>
        public void LoadHead(ContentManager content)
        {
            if (isLocalPlayer)
                Head.LoadContent(content);
        }

        /// <summary>
        /// Returns the player to a fresh spawn: full health, no pickups or power-ups, empty
        /// reserves for the three pickup weapons, and the handgun in hand.
        /// </summary>
        public void Reset()
        {
            isDead = false;
            Health = 100;
            hasChaingun = false;
            hasGodMode = false;
            hasShotgun = false;
            hasSpeedBoost = false;
            hasCrossbow = false;
            // With bloomIntensity rewound to 0, a respawn plays the same full-strength bloom flash
            // as a headshot, easing back to normal over one second.
            godModeTimer.TransitionPosition = 0;
            speedBoostTimer.TransitionPosition = 0;
            bloomIntensity.TransitionPosition = 0;
            timeToRespawn.TransitionPosition = 0;
            // Shows a full handgun clip, which matches the handgun's bulletsFired being zeroed
            // just below.
            RemainingBulletsInClip = handgun.ClipSize;
            Totalbullets = 0;
            handgun.bulletsFired = 0;
            shotgun.bulletsFired = 0;
            chaingun.bulletsFired = 0;
            shotgun.TotalAmmo = 0;
            chaingun.TotalAmmo = 0;
            crossbow.TotalAmmo = 0;
            // Weapon is set directly rather than through a GunLowered event, so the handgun's
            // changeGunOut and visibility are reset by hand here.
            Weapon = Weapons.HandGun;
            handgun.changeGunOut = false;
            handgun.isVisible = true;

            sfxSpawn.Volume = 0.2f;
            sfxSpawn.Play();

            // Tells Main.Live the handgun is current again.
            Main.Live.ChangeWeapon(Weapon);
        }

        /// <summary>
        /// Adds one chaingun clip to the reserve, capped at 40, and reloads an empty clip. When
        /// another weapon is held it also refills the chaingun clip and starts a switch to it. If
        /// ClipSize were 25 with 30 in reserve, the reserve would reach 55 and be cut to 40.
        /// </summary>
        public void PickupUzi()
        {
            chaingun.TotalAmmo += chaingun.ClipSize;
            if (chaingun.TotalAmmo > 40)
            {
                chaingun.TotalAmmo = 40;

            }
            // A clip whose bulletsFired equals ClipSize is empty, so Reload can now draw on the
            // new reserve.
            if (chaingun.bulletsFired == chaingun.ClipSize)
            {
                chaingun.Reload();
            }
            // Holding the chaingun already means no switch, so the Chaingun case below is never
            // reached.
            if (Weapon != Weapons.Chaingun)
            {
                // Zeroing bulletsFired shows a full chaingun clip without touching the reserve.
                chaingun.bulletsFired = 0;
                sfxChangeGun.Volume = 0.1f;
                // NextWeapon is set before the held gun's changeGunOut is flipped, because the
                // GunLowered handler reads it.
                NextWeapon = Weapons.Chaingun;
                switch (Weapon)
                {
                    case Weapons.Chaingun:
                        break;
                    case Weapons.HandGun:
                        handgun.changeGunOut = !handgun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Shotgun:
                        shotgun.changeGunOut = !shotgun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Crossbow:
                        crossbow.changeGunOut = !crossbow.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                }
            }
        }

        /// <summary>
        /// Adds 30 shotgun rounds capped at 90, so 75 + 30 = 105 becomes 90. It reloads a partly
        /// used clip, writes the HUD counts from the shotgun, and starts a switch to it when
        /// another weapon is held.
        /// </summary>
        public void PickupShotgun()
        {
            shotgun.TotalAmmo += 30;
            if (shotgun.TotalAmmo > 90)
            {
                shotgun.TotalAmmo = 90;

            }
            // Unlike PickupUzi, any fired round triggers Reload, not just an empty clip.
            if (shotgun.bulletsFired != 0)
            {
                shotgun.Reload();
            }
            // These HUD values come from the shotgun even before the switch finishes; the next
            // local Update rewrites RemainingBulletsInClip from whichever weapon is then held.
            RemainingBulletsInClip = shotgun.ClipSize - shotgun.bulletsFired;
            Totalbullets = shotgun.TotalAmmo;
            if (Weapon != Weapons.Shotgun)
            {
                sfxChangeGun.Volume = 0.1f;
                NextWeapon = Weapons.Shotgun;
                switch (Weapon)
                {
                    case Weapons.Shotgun:
                        break;
                    case Weapons.HandGun:
                        handgun.changeGunOut = !handgun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Chaingun:
                        chaingun.changeGunOut = !chaingun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Crossbow:
                        crossbow.changeGunOut = !crossbow.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                }
            }
        }

        /// <summary>
        /// The reserve is capped at the same 5 it adds, so from any count of 0 or more it ends at
        /// 5: 0 + 5 = 5, and 3 + 5 = 8 is cut to 5.
        /// </summary>
        public void PickupCrossbow()
        {
            crossbow.TotalAmmo += 5;
            if (crossbow.TotalAmmo > 5)
            {
                crossbow.TotalAmmo = 5;

            }
            // Any fired round triggers Reload, as in PickupShotgun.
            if (crossbow.bulletsFired != 0)
            {
                crossbow.Reload();
            }
            // HUD counts are written from the crossbow ahead of the switch.
            RemainingBulletsInClip = crossbow.ClipSize - crossbow.bulletsFired;
            Totalbullets = crossbow.TotalAmmo;
            if (Weapon != Weapons.Crossbow)
            {
                sfxChangeGun.Volume = 0.1f;
                NextWeapon = Weapons.Crossbow;
                switch (Weapon)
                {
                    case Weapons.Shotgun:
                        shotgun.changeGunOut = !shotgun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.HandGun:
                        handgun.changeGunOut = !handgun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Chaingun:
                        chaingun.changeGunOut = !chaingun.changeGunOut;
                        sfxChangeGun.Play();
                        break;
                    case Weapons.Crossbow:
                        break;
                }
            }
        }

        /// <summary>
        /// Tops up all three pickup weapons at once, with caps of 75 shotgun rounds, 40 chaingun
        /// rounds and 5 crossbow rounds. A shotgun reserve of 90 left by PickupShotgun drops to 75
        /// here.
        /// </summary>
        public void AmmoPickup()
        {
            shotgun.TotalAmmo += 75;
            if (shotgun.TotalAmmo > 75)
            {
                shotgun.TotalAmmo = 75;

            }
            chaingun.TotalAmmo += 40;
            if (chaingun.TotalAmmo > 40)
            {
                chaingun.TotalAmmo = 40;

            }
            crossbow.TotalAmmo += 5;
            if (crossbow.TotalAmmo > 5)
            {
                crossbow.TotalAmmo = 5;

            }
            // Only the held weapon is reloaded, and only if its clip is empty. The handgun has no
            // case, so its clip is left as it is.
            switch (Weapon)
            {
                case Weapons.Shotgun:
                    if (shotgun.bulletsFired == shotgun.ClipSize)
                    {
                        shotgun.Reload();
                    }
                    break;
                case Weapons.Chaingun:
                    if (chaingun.bulletsFired == chaingun.ClipSize)
                    {
                        chaingun.Reload();
                    }
                    break;
                case Weapons.Crossbow:
                    if (crossbow.bulletsFired == crossbow.ClipSize)
                    {
                        crossbow.Reload();
                    }
                    break;
            }
        }

        /// <summary>
        /// Completes a switch away from the handgun. The weapon named in NextWeapon becomes
        /// current, its changeGunOut is cleared, it is shown, and an empty clip is reloaded if
        /// reserve remains. Once past the isDead check, Main.Live.ChangeWeapon is called even when
        /// NextWeapon is the handgun and nothing changed.
        /// </summary>
        void handgun_GunLowered(object sender)
        {
            // No switch completes while dead, so the changeGunOut flip made in Die does not lead
            // to another gun being raised.
            if (isDead)
                return;
            switch (NextWeapon)
            {
                case Weapons.Shotgun:
                    Weapon = Weapons.Shotgun;
                    shotgun.changeGunOut = false;
                    shotgun.isVisible = true;
                    // Reloads only with reserve left and a fully spent clip; a partly used clip is
                    // kept as it is.
                    if (shotgun.TotalAmmo > 0)
                    {
                        if (shotgun.bulletsFired == shotgun.ClipSize)
                            shotgun.Reload();
                    }
                    break;
                case Weapons.Chaingun:
                    Weapon = Weapons.Chaingun;
                    chaingun.changeGunOut = false;
                    chaingun.isVisible = true;
                    if (chaingun.TotalAmmo > 0)
                    {
                        if (chaingun.bulletsFired == chaingun.ClipSize)
                            chaingun.Reload();
                    }
                    break;
                case Weapons.Crossbow:
                    Weapon = Weapons.Crossbow;
                    crossbow.changeGunOut = false;
                    crossbow.isVisible = true;
                      if (crossbow.TotalAmmo > 0)
                      {
                          if (crossbow.bulletsFired == crossbow.ClipSize)
                              crossbow.Reload();
                      }
                    break;
                case Weapons.HandGun:
                    break;
            }
            Main.Live.ChangeWeapon(Weapon);
        }

        /// <summary>
        /// Same steps as handgun_GunLowered for a switch away from the shotgun. Bringing up the
        /// handgun needs no ammo check.
        /// </summary>
        void shotgun_GunLowered(object sender)
        {
            if (isDead)
                return;
            // If NextWeapon is still the shotgun, Weapon stays the same but Main.Live is notified
            // anyway.
            switch (NextWeapon)
            {
                
                case Weapons.HandGun:
                    Weapon = Weapons.HandGun;
                    handgun.changeGunOut = false;
                    handgun.isVisible = true;
                    break;
                case Weapons.Chaingun:
                    Weapon = Weapons.Chaingun;
                    chaingun.changeGunOut = false;
                    chaingun.isVisible = true;
                    if (chaingun.TotalAmmo > 0)
                    {
                        if (chaingun.bulletsFired == chaingun.ClipSize)
                            chaingun.Reload();
                    }
                    break;
                case Weapons.Crossbow:
                    Weapon = Weapons.Crossbow;
                    crossbow.changeGunOut = false;
                    crossbow.isVisible = true;
                      if (crossbow.TotalAmmo > 0)
                      {
                          if (crossbow.bulletsFired == crossbow.ClipSize)
                              crossbow.Reload();
                      }
                    break;
                case Weapons.Shotgun:
                    break;
            }
            Main.Live.ChangeWeapon(Weapon);
        }

        /// <summary>
        /// Same steps for a switch away from the chaingun.
        /// </summary>
        void chaingun_GunLowered(object sender)
        {
            if (isDead)
                return;
            switch (NextWeapon)
            {
                case Weapons.Shotgun:
                    Weapon = Weapons.Shotgun;
                    shotgun.changeGunOut = false;
                    shotgun.isVisible = true;
                    if (shotgun.TotalAmmo > 0)
                    {
                        if (shotgun.bulletsFired == shotgun.ClipSize)
                            shotgun.Reload();
                    }
                    break;
                case Weapons.HandGun:
                    Weapon = Weapons.HandGun;
                    handgun.changeGunOut = false;
                    handgun.isVisible = true;
                    break;
                case Weapons.Crossbow:
                    Weapon = Weapons.Crossbow;
                    crossbow.changeGunOut = false;
                    crossbow.isVisible = true;
                      if (crossbow.TotalAmmo > 0)
                      {
                          if (crossbow.bulletsFired == crossbow.ClipSize)
                              crossbow.Reload();
                      }
                    break;
                case Weapons.Chaingun:
                    break;
            }
            Main.Live.ChangeWeapon(Weapon);
        }

        /// <summary>
        /// Same steps for a switch away from the crossbow.
        /// </summary>
        void crossbow_GunLowered(object sender)
        {
            if (isDead)
                return;
            switch (NextWeapon)
            {
                case Weapons.Shotgun:
                    Weapon = Weapons.Shotgun;
                    shotgun.changeGunOut = false;
                    shotgun.isVisible = true;
                    if (shotgun.TotalAmmo > 0)
                    {
                        if (shotgun.bulletsFired == shotgun.ClipSize)
                            shotgun.Reload();
                    }
                    break;
                case Weapons.HandGun:
                    Weapon = Weapons.HandGun;
                    handgun.changeGunOut = false;
                    handgun.isVisible = true;
                    break;
                case Weapons.Chaingun:
                    Weapon = Weapons.Chaingun;
                    chaingun.changeGunOut = false;
                    chaingun.isVisible = true;
                    if (chaingun.TotalAmmo > 0)
                    {
                        if (chaingun.bulletsFired == chaingun.ClipSize)
                            chaingun.Reload();
                    }
                    break;
                case Weapons.Crossbow:
                    break;
            }
            Main.Live.ChangeWeapon(Weapon);
        }

        /// <summary>
        /// An empty chaingun drops to the previous owned weapon instead of waiting for a reload.
        /// </summary>
        void chaingun_NoAmmo(object sender)
        {
            ChangeToPreviousWeapon();
        }

        /// <summary>
        /// An empty shotgun drops to the previous owned weapon.
        /// </summary>
        void shotgun_NoAmmo(object sender)
        {
            ChangeToPreviousWeapon();
        }

        /// <summary>
        /// The handgun is the fallback in every cycle, so when it runs empty it reloads in place
        /// rather than switching.
        /// </summary>
        void handgun_NoAmmo(object sender)
        {
            handgun.Reload();
        }

        /// <summary>
        /// An empty crossbow drops to the previous owned weapon.
        /// </summary>
        void crossbow_NoAmmo(object sender)
        {
            ChangeToPreviousWeapon();
        }

       

       
         
        /// <summary>
        /// Applies a hit from the gamer whose id is shotBy. It is ignored while dead or in god
        /// mode. At health 0 or below, the shooter's enemy entry is credited, the death is
        /// broadcast and a kill message is shown.
        /// </summary>
        public void GotHit(byte shotBy, Weapons bulletType, bool isHeadshot, Entities.Enemy[] enemies)
        {
            // Both checks come first, so a dead or god-mode player gets no flash, rumble or sound
            // either.
            if (isDead)
                return;

            if (hasGodMode)
                return;

            // Headshot damage from full health (100): handgun and crossbow deal 100 and kill at
            // once, chaingun deals 80 and leaves 20, and shotgun deals 50 and needs two hits. The
            // flash timer restarts at 0, its strongest point.
            if (isHeadshot)
            {
                bloomIntensity.TransitionPosition = 0;
                // Rumble.X accumulates across hits, +1 here and +0.5 for a body hit, while Z is
                // overwritten with 4 or 2.
                Main.Rumble.X += 1;
                Main.Rumble.Z = 4;
                // Next(3) yields 0 to 2, one value per sfxHit entry.
                int index = GameHelper.Random.Next(3);
                sfxHit[index].Volume = 0.5f;
                sfxHit[index].Play();
                switch (bulletType)
                {
                    case Weapons.HandGun:
                        Health -= 100;
                        break;
                    case Weapons.Shotgun:
                        Health -= 50;
                        break;
                    case Weapons.Chaingun:
                        Health -= 80;
                        break;
                    case Weapons.Crossbow:
                        Health -= 100;
                        break;
                }
            }
            else
            {
                // Body hits start the flash halfway. Damage is 50 for the handgun, 25 for the
                // shotgun, 40 for the chaingun and 100 for the crossbow, so from 100 health only
                // the crossbow kills in one body hit, and the handgun needs two.
                bloomIntensity.TransitionPosition = .5f;
                Main.Rumble.X += .5f;
                Main.Rumble.Z = 2;
                switch (bulletType)
                {
                    case Weapons.HandGun:
                        Health -= 50;
                        break;
                    case Weapons.Shotgun:
                        Health -= 25;
                        break;
                    case Weapons.Chaingun:
                        Health -= 40;
                        break;
                    case Weapons.Crossbow:
                        Health -= 100;
                        break;
                }
                int index = GameHelper.Random.Next(3);
                sfxHit[index].Volume = 0.5f;
                sfxHit[index].Play();
            }

            // Health can go below zero, for example 20 - 40 = -20. It is set to 0 only after the
            // death has been reported.
            if(Health <= 0)
            {
                // shotGamer is looked up by id for its Gamertag in the kill message; it is null
                // when that gamer has already left the session.
                NetworkGamer shotGamer = Main.Live.NetworkSession.FindGamerById(shotBy);
                // Each enemies entry is read, so none may be null. Every entry whose NetworkGamer
                // matches the shooter gains a point; none do when the shooter has left.
                for (int i = 0; i < enemies.Length; i++)
                {
                    if (shotGamer != null && enemies[i].NetworkGamer == shotGamer)
                        enemies[i].Score++;
                }
            
                // Main.Live.Death receives the shooter id even when shotGamer is null, so the
                // death is reported either way.
                Main.Live.Death(shotBy, bulletType, isHeadshot);

                // Set after the report; from here on hits, input and weapon switches are ignored
                // until respawn.
                isDead = true;
                Health = 0;

                // A gamer who has left has no gamertag to name in the kill message.
                if (shotGamer == null)
                    return;

                // A headshot message names no weapon. Otherwise the text names the bullet type,
                // with Chaingun shown as uzi.
                if (isHeadshot)
                {
                    Main.ScoreMessageDisplay.ShowMessage((shotGamer.Gamertag + " knocked you out with a headshot"), Color.Yellow, null);
                }
                else
                {
                    switch (bulletType)
                    {
                        case Weapons.HandGun:
                            Main.ScoreMessageDisplay.ShowMessage((shotGamer.Gamertag + " knocked you out with a handgun"), Color.Yellow, null);
                            break;
                        case Weapons.Shotgun:
                            Main.ScoreMessageDisplay.ShowMessage((shotGamer.Gamertag + " knocked you out with a shotgun"), Color.Yellow, null);
                            break;
                        case Weapons.Chaingun:
                            Main.ScoreMessageDisplay.ShowMessage((shotGamer.Gamertag + " knocked you out with an uzi"), Color.Yellow, null);
                            break;
                        case Weapons.Crossbow:
                            Main.ScoreMessageDisplay.ShowMessage((shotGamer.Gamertag + " knocked you out with a crossbow"), Color.Yellow, null);
                            break;
                    }
                }
            }
       
        }

        /// <summary>
        /// Marks the player dead and flips changeGunOut on the held gun. It acts only while isDead
        /// is false, so after GotHit has set isDead the gun is left as it was.
        /// </summary>
        public void Die(byte killedBy)
        {
            if (!isDead)
            {
                
                isDead = true;
                switch (Weapon)
                {
                    case Weapons.HandGun:
                        handgun.changeGunOut = !handgun.changeGunOut;
                        break;
                    case Weapons.Shotgun:
                        shotgun.changeGunOut = !shotgun.changeGunOut;
                        break;
                    case Weapons.Chaingun:
                        chaingun.changeGunOut = !chaingun.changeGunOut;
                        break;
                    case Weapons.Crossbow:
                        crossbow.changeGunOut = !crossbow.changeGunOut;
                        break;
                }
            }
        }

    

        /// <summary>
        /// Update calls this only for the local player and only when the menu is not paused. It
        /// handles trigger zoom, weapon cycling, manual reload, crouch and firing.
        /// </summary>
        void Input(GameTime gameTime)
        {
            // Eyes return to happy every frame, before the isDead check; firing below makes them
            // angry for that frame only.
            if (isLocalPlayer)
            {
                Head.Eyes = AvatarEye.Happy;
            }
            if (isDead)
                return;
            // The left trigger zooms by narrowing Angle. With the crossbow, SmoothStep(45, 10, t)
            // runs from 45° to 10°, and a half pull gives 27.5°. Other weapons use 45 -
            // SmoothStep(0, 15, t), from 45° to 30°, and a half pull gives 37.5°.
            if (Weapon == Weapons.Crossbow)
                Main.FPSCamera.Angle = MathHelper.ToRadians(MathHelper.SmoothStep(45, 10, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left));
            else
                Main.FPSCamera.Angle = MathHelper.ToRadians(45 - MathHelper.SmoothStep(0, 15, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left));

            // None of the buttons below are read while the Guide overlay is visible.
            if (!Guide.IsVisible)
            {
                // Y cycles forward through owned weapons: handgun, shotgun, chaingun, crossbow,
                // then back to the handgun.
                if (InputState.IsNewButtonPress(Buttons.Y, GameHelper.ControllingPlayer))
                {
                    sfxChangeGun.Volume = 0.1f;
                    switch (Weapon)
                    {
                        case Weapons.HandGun:
                            if (hasShotgun)
                            {
                                NextWeapon = Weapons.Shotgun;
                            }
                            else if (hasChaingun)
                            {
                                NextWeapon = Weapons.Chaingun;
                            }
                            else if (hasCrossbow)
                            {
                                NextWeapon = Weapons.Crossbow;
                            }
                            // With no pickup weapon owned the handgun stays out, since NextWeapon
                            // is untouched and no switch starts.
                            if (hasChaingun || hasShotgun || hasCrossbow)
                            {
                                handgun.changeGunOut = !handgun.changeGunOut;
                                sfxChangeGun.Play();
                            }
                            break;
                        case Weapons.Shotgun:
                            if (hasChaingun)
                            {
                                NextWeapon = Weapons.Chaingun;
                            }
                            else if (hasCrossbow)
                            {
                                NextWeapon = Weapons.Crossbow;
                            }
                            else
                            {
                                NextWeapon = Weapons.HandGun;

                            }
                            // From the shotgun, chaingun or crossbow a switch always starts,
                            // falling back to the handgun.
                            shotgun.changeGunOut = !shotgun.changeGunOut;
                            sfxChangeGun.Play();
                            break;
                        case Weapons.Chaingun:
                            if (hasCrossbow)
                            {
                                NextWeapon = Weapons.Crossbow;
                            }
                            else
                            {
                                NextWeapon = Weapons.HandGun;

                            }
                            chaingun.changeGunOut = !chaingun.changeGunOut;
                            sfxChangeGun.Play();
                            break;
                        case Weapons.Crossbow:
                            NextWeapon = Weapons.HandGun;
                            crossbow.changeGunOut = !crossbow.changeGunOut;
                            sfxChangeGun.Play();
                            break;
                    }
                }
                // The right shoulder cycles the other way through ChangeToPreviousWeapon.
                if (InputState.IsNewButtonPress(Buttons.RightShoulder, GameHelper.ControllingPlayer))
                {
                    ChangeToPreviousWeapon();
                }
                // X starts a manual reload. The handgun needs at least one round fired, and the
                // chaingun also needs reserve. The crossbow case is empty and the shotgun has no
                // case, so X does nothing for either.
                if (InputState.IsNewButtonPress(Buttons.X, GameHelper.ControllingPlayer))
                {
                    switch (Weapon)
                    {
                        case Weapons.Crossbow:
                            break;
                        case Weapons.HandGun:
                            if (handgun.bulletsFired > 0)
                                handgun.isReloading = true;
                            break;
                        case Weapons.Chaingun:
                            if (chaingun.bulletsFired > 0)
                            {
                                if (chaingun.TotalAmmo >0)
                                    chaingun.isReloading = true;
                            }
                            break;
                    }
                }
                // B toggles crouching on the shared camera, but not while isMenuShown is true.
                if (!isMenuShown)
                { 
                if (InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
                {
                    Main.FPSCamera.isCrouching = !Main.FPSCamera.isCrouching;

                }
                }
                // Past a quarter trigger pull, Shoot runs every frame; firing rate and ammo checks
                // are left to each gun's Shoot.
                if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Right > .25f)
                {
                    if (isLocalPlayer)
                    {
                        Head.Eyes = AvatarEye.Angry;
                    }
                    Shoot();
                }
            }
        }

        /// <summary>
        /// Picks the previous owned weapon in the reverse order handgun, crossbow, chaingun,
        /// shotgun, then starts the switch by flipping the held gun's changeGunOut. Input calls it
        /// for the right shoulder, and the chaingun, shotgun and crossbow NoAmmo handlers call it
        /// to leave an empty weapon.
        /// </summary>
        void ChangeToPreviousWeapon()
        {
            sfxChangeGun.Volume = 0.1f;
            switch (Weapon)
            {
                case Weapons.HandGun:
                    if (hasCrossbow)
                    {
                        NextWeapon = Weapons.Crossbow;
                    }
                    else if (hasChaingun)
                    {
                        NextWeapon = Weapons.Chaingun;
                    }
                    else
                    {
                        // Shotgun is the final choice even when it is not owned, but the check
                        // below starts no switch unless some pickup weapon is owned.
                        NextWeapon = Weapons.Shotgun;
                    }
                    if (hasChaingun || hasShotgun || hasCrossbow)
                    {
                        handgun.changeGunOut = !handgun.changeGunOut;
                        sfxChangeGun.Play();
                    }
                    break;
                case Weapons.Shotgun:
                    // From the shotgun the previous weapon is the handgun, which is always
                    // present.
                    NextWeapon = Weapons.HandGun;
                    shotgun.changeGunOut = !shotgun.changeGunOut;
                    sfxChangeGun.Play();
                    break;
                case Weapons.Chaingun:
                    if (hasShotgun)
                    {
                        NextWeapon = Weapons.Shotgun;
                    }
                    else
                    {
                        NextWeapon = Weapons.HandGun;
                    }
                    chaingun.changeGunOut = !chaingun.changeGunOut;
                    sfxChangeGun.Play();
                    break;
                case Weapons.Crossbow:
                    if (hasChaingun)
                        NextWeapon = Weapons.Chaingun;
                    else if (hasShotgun)
                        NextWeapon = Weapons.Shotgun;
                    else
                        NextWeapon = Weapons.HandGun;
                    crossbow.changeGunOut = !crossbow.changeGunOut;
                    sfxChangeGun.Play();
                    break;
            }
        }

        /// <summary>
        /// Fires the held gun, then refreshes the HUD counts from that gun. The handgun, shotgun
        /// and chaingun take the dart pool by ref, while the crossbow takes its own dart.
        /// </summary>
        public virtual void Shoot()
        {
            switch (Weapon)
            {
                case Weapons.HandGun:
                    handgun.Shoot(ref darts, Weapon);
                    RemainingBulletsInClip = handgun.ClipSize - handgun.bulletsFired;
                    break;
                case Weapons.Shotgun:
                    shotgun.Shoot(ref darts, Weapon);
                    RemainingBulletsInClip = shotgun.ClipSize - shotgun.bulletsFired;
                    Totalbullets = shotgun.TotalAmmo;
                    break;
                case Weapons.Chaingun:
                    chaingun.Shoot(ref darts, Weapon);
                    RemainingBulletsInClip = chaingun.ClipSize - chaingun.bulletsFired;
                    Totalbullets = chaingun.TotalAmmo;
                    break;
                case Weapons.Crossbow:
                    crossbow.Shoot(ref crossbowDart, Weapon);
                    RemainingBulletsInClip = crossbow.ClipSize - crossbow.bulletsFired;
                    Totalbullets = crossbow.TotalAmmo;
                    break;
            }
            
        }
 
        /// <summary>
        /// Runs each frame. The respawn countdown, landing sound, speed-boost countdown and dart
        /// updates run for every player. God mode, footsteps, input, gun updates, HUD counts, bloom
        /// and the speed-boost camera angle run only for the local player.
        /// </summary>
        public virtual void Update(GameTime gameTime, CollisionScene collisionScene, Entities.Enemy[] enemies, SoundEffectInstance[] sfxPop, AudioEmitter bulletPosition)
        {
            if (isDead)
            {
                // The transition reaches 1 after three seconds. The player is then alive again
                // with no speed boost, and Died is raised if the player is local.
                timeToRespawn.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(3), true);
                if (timeToRespawn.TransitionPosition == 1)
                {
                    speedBoostTimer.TransitionPosition = 0;
                    hasSpeedBoost = false;
                    timeToRespawn.TransitionPosition = 0;
                    isDead = false;
                    if (isLocalPlayer)
                    {
                        Died(this);
                    }
                }
            }
            // landed holds last frame's onGround, so the sound plays once, on the frame the camera
            // goes from airborne to grounded.
            if (landed != Main.FPSCamera.onGround)
            {
                if (Main.FPSCamera.onGround)
                {
                    sfxLand.Volume = 0.5f;
                    // Pitch varies from -0.2 to 0.1 so repeated landings sound different.
                    sfxLand.Pitch = GameHelper.RandomNumberBetween(-.2f, .1f);
                    sfxLand.Play();
                }
            }
            landed = Main.FPSCamera.onGround;
            if (isLocalPlayer)
            {
                if (hasGodMode)
                {
                    // God mode lasts 14 seconds, after which it is cleared and
                    // Main.Live.GodModeOver is called.
                    godModeTimer.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(14), 1);
                    if (godModeTimer.TransitionPosition == 1)
                    {
                        godModeTimer.TransitionPosition = 0;
                        hasGodMode = false;
                        Main.Live.GodModeOver();
                    }
                }
            }
            if (hasSpeedBoost)
            {
                // A speed boost also lasts 14 seconds and then clears itself.
                speedBoostTimer.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(14), 1);
                if (speedBoostTimer.TransitionPosition == 1)
                {
                    speedBoostTimer.TransitionPosition = 0;
                    hasSpeedBoost = false;
                }
            }
            if (isLocalPlayer)
            {
                if (!hasSpeedBoost)
                {
                    // Footstep time grows with thumbstick deflection. At a full stick of 1.0, a
                    // step plays every 0.5 s, alternating left and right pan. While a speed boost is
                    // active, no steps play.
                    footstepElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Main.FPSCamera.thumbstickX;
                    if (footstepElapsedTime > 0.5f)
                    {
                        // Resetting to 0 rather than subtracting 0.5 drops any overshoot past the
                        // threshold.
                        footstepElapsedTime = 0;
                        int index = GameHelper.Random.Next(sfxFootsteps.Length);
                        sfxFootsteps[index].Volume = 0.2f;
                        if (isFootLeft)
                            sfxFootsteps[index].Pan = -0.5f;
                        else
                            sfxFootsteps[index].Pan = 0.5f;
                        isFootLeft = !isFootLeft;
                        sfxFootsteps[index].Play();
                    }
                }
                // Input is skipped while paused, but the head and guns below still update.
                if (!Gameplay.menu.isPaused)
                {
                    Input(gameTime);
                }
                Head.Update(gameTime, Health, isDead);
                handgun.Update(gameTime, Main.FPSCamera.WorldMatrix, isDead);
                shotgun.Update(gameTime, Main.FPSCamera.WorldMatrix, isDead);
                chaingun.Update(gameTime, Main.FPSCamera.WorldMatrix, isDead);
                crossbow.Update(gameTime, Main.FPSCamera.WorldMatrix, isDead);
                // HUD counts follow the held weapon every frame. handgun.TotalAmmo is set to 20 on
                // each frame the handgun is held.
                switch (Weapon)
                {
                    case Weapons.HandGun:
                        handgun.TotalAmmo = 20;
                        RemainingBulletsInClip = handgun.ClipSize - handgun.bulletsFired;
                        break;
                    case Weapons.Shotgun:
                        
                        RemainingBulletsInClip = shotgun.ClipSize - shotgun.bulletsFired;
                        Totalbullets = shotgun.TotalAmmo;
                        break;
                    case Weapons.Chaingun:
                        RemainingBulletsInClip = chaingun.ClipSize - chaingun.bulletsFired;
                        Totalbullets = chaingun.TotalAmmo;
                        break;
                    case Weapons.Crossbow:
                        RemainingBulletsInClip = crossbow.ClipSize - crossbow.bulletsFired;
                        Totalbullets = crossbow.TotalAmmo;
                        break;
                }
                // While the one-second god-mode fade is above 0, bloom eases from the normal look
                // at 0 to the god-mode look at 1. Its start values, such as BloomIntensity
                // 0.8216216 and BlurAmount 3.351351, match the values the other branch settles on,
                // so the handover has no jump.
                fadeGodMode.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(1), hasGodMode);
                if (fadeGodMode.TransitionPosition > 0)
                {
                    Main.BloomComponent.Settings.BlurAmount = MathHelper.SmoothStep(3.351351f, 4, fadeGodMode.TransitionPosition);
                    Main.BloomComponent.Settings.BloomIntensity = MathHelper.SmoothStep(.8216216f, 2.962162f, fadeGodMode.TransitionPosition);
                    Main.BloomComponent.Settings.BloomSaturation = MathHelper.SmoothStep(1, 0, fadeGodMode.TransitionPosition);
                    Main.BloomComponent.Settings.BloomThreshold = MathHelper.SmoothStep(.2162162f, .6756757f, fadeGodMode.TransitionPosition);
                    Main.BloomComponent.Settings.BaseIntensity = MathHelper.SmoothStep(1, 1.664865f, fadeGodMode.TransitionPosition);
                    Main.BloomComponent.Settings.BaseSaturation = MathHelper.SmoothStep(1f, .7567568f, fadeGodMode.TransitionPosition);
                }
                else
                {
                    // Hit flash. After GotHit rewinds the timer, BloomIntensity eases from 2 to
                    // 0.8216216 and both saturations from 0 to 1 within a second. A body hit
                    // starts at 0.5, where SmoothStep gives the midpoint, about 1.41 for
                    // BloomIntensity.
                    bloomIntensity.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(1), 1);
                    Main.BloomComponent.Settings.BloomIntensity = MathHelper.SmoothStep(2, .8216216f, bloomIntensity.TransitionPosition);
                    Main.BloomComponent.Settings.BaseSaturation = MathHelper.SmoothStep(0, 1, bloomIntensity.TransitionPosition);
                    Main.BloomComponent.Settings.BloomSaturation = MathHelper.SmoothStep(0f, 1, bloomIntensity.TransitionPosition);
                    Main.BloomComponent.Settings.BlurAmount = 3.351351f;
                    Main.BloomComponent.Settings.BloomThreshold = .2162162f;
                    Main.BloomComponent.Settings.BaseIntensity = 1;
                    // fadeDead is updated on every frame of this branch, so it rises over half a
                    // second while dead and falls again once the player is alive.
                    fadeDead.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(.5), isDead);
                    // While dead, these Lerps override the blur, bloom saturation, threshold, base
                    // intensity and base saturation set above, fading base saturation to 0.
                    // BloomIntensity stays at 0.8216216 at both ends.
                    if (isDead)
                    {
                        Main.BloomComponent.Settings.BlurAmount = MathHelper.Lerp(3.351351f, 4, fadeDead.TransitionPosition);
                        Main.BloomComponent.Settings.BloomIntensity = MathHelper.Lerp(.8216216f, .8216216f, fadeDead.TransitionPosition);
                        Main.BloomComponent.Settings.BloomSaturation = MathHelper.Lerp(1f, .06486487f, fadeDead.TransitionPosition);
                        Main.BloomComponent.Settings.BloomThreshold = MathHelper.Lerp(.2162162f, .7027027f, fadeDead.TransitionPosition);
                        Main.BloomComponent.Settings.BaseIntensity = MathHelper.Lerp(1, 1.102703f, fadeDead.TransitionPosition);
                        Main.BloomComponent.Settings.BaseSaturation = MathHelper.Lerp(1f, 0f, fadeDead.TransitionPosition);
                    }
                }
                // Cleared, then copied from the held gun, so the public flag always reflects the
                // current weapon.
                isReloading = false;
                switch (Weapon)
                {
                    case Weapons.HandGun:
                        isReloading = handgun.isReloading;
                        break;
                    case Weapons.Shotgun:
                        isReloading = shotgun.isReloading;
                        break;
                    case Weapons.Chaingun:
                        isReloading = chaingun.isReloading;
                        break;
                    case Weapons.Crossbow:
                        isReloading = crossbow.isReloading;
                        break;
                }

                // The speed boost widens Angle to as much as 45 + 30 = 75°. Running after Input
                // means it overrides the trigger zoom while the fade is above 0.
                fadeSpeedBoost.UpdateTransition(gameTime, System.TimeSpan.FromSeconds(1), hasSpeedBoost);
                if (fadeSpeedBoost.TransitionPosition > 0)
                {
                    Main.FPSCamera.Angle = MathHelper.ToRadians(45 + MathHelper.SmoothStep(0, 30, fadeSpeedBoost.TransitionPosition));

                }

            }
            // Darts move and test for hits on every Player, local or not.
            bool dartHit = false;
            Vector3 collisionPosition;
            crossbowDart.Update(gameTime, collisionScene, enemies, out dartHit, out collisionPosition);
            if (dartHit)
            {
                bulletPosition.Position = collisionPosition;
                // The three pop instances act as a small voice pool. The first idle one is
                // positioned at the hit through Gameplay.listener and played with a random pitch.
                // If all three are busy, the hit makes no sound.
                if (sfxPop[0].State != SoundState.Playing)
                {
                    sfxPop[0].Apply3D(Gameplay.listener, bulletPosition);
                    sfxPop[0].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                    sfxPop[0].Volume = 0.5f;
                    sfxPop[0].Play();
                }
                else 
                {
                    if (sfxPop[1].State != SoundState.Playing)
                    {
                        sfxPop[1].Apply3D(Gameplay.listener, bulletPosition);
                        sfxPop[1].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                        sfxPop[1].Volume = 0.5f;
                        sfxPop[1].Play();
                    }
                    else
                    {                
                        if (sfxPop[2].State != SoundState.Playing)
                        {
                            sfxPop[2].Apply3D(Gameplay.listener, bulletPosition);
                            sfxPop[2].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                            sfxPop[2].Volume = 0.5f;
                            sfxPop[2].Play();
                        }
                    }

                }
            }
            // Each pooled dart uses the same pop logic. dartHit and collisionPosition are reused
            // for each dart, and bulletPosition is moved to each new hit in turn.
            for (int i = 0; i < darts.Length; i++)
            {
                darts[i].Update(gameTime, collisionScene, enemies, out dartHit, out collisionPosition);
                if (dartHit)
                {
                    bulletPosition.Position = collisionPosition;
                    if (sfxPop[0].State != SoundState.Playing)
                    {
                        sfxPop[0].Apply3D(Gameplay.listener, bulletPosition);
                        sfxPop[0].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                        sfxPop[0].Volume = 0.5f;
                        sfxPop[0].Play();
                    }
                    else 
                    {
                        if (sfxPop[1].State != SoundState.Playing)
                        {
                            sfxPop[1].Apply3D(Gameplay.listener, bulletPosition);
                            sfxPop[1].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                            sfxPop[1].Volume = 0.5f;
                            sfxPop[1].Play();
                        }
                        else
                        {                
                            if (sfxPop[2].State != SoundState.Playing)
                            {
                                sfxPop[2].Apply3D(Gameplay.listener, bulletPosition);
                                sfxPop[2].Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.2f);
                                sfxPop[2].Volume = 0.5f;
                                sfxPop[2].Play();
                            }
                        }

                    }
                }
            }
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Darts are drawn only for the local player, although they move for every player.
            if (!isLocalPlayer)
                return;
            for (int i = 0; i < darts.Length; i++)
            {
                darts[i].Draw(gameTime, spriteBatch);
            }
            crossbowDart.Draw(gameTime, spriteBatch);
        }

        public void DrawRenderTarget(GameTime gameTime, SpriteBatch spriteBatch)
        {
            
        }

        /// <summary>
        /// Guns are drawn with their own view angle, 30 degrees when dead or the trigger zoom
        /// otherwise, and the camera angle is restored afterwards, also on the early return for
        /// non-gameplay states.
        /// </summary>
        public void DrawOverlay(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // 3D drawing state is set on the device before the gun is drawn.
            GameHelper.Enable3DDrawing(Main.Graphics.GraphicsDevice);
            float angle = Main.FPSCamera.Angle;
            if (isDead)
                Main.FPSCamera.Angle = MathHelper.ToRadians(30);
            else
                Main.FPSCamera.Angle = MathHelper.ToRadians(45 - MathHelper.SmoothStep(0, 15, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left));
            if (Main.gameState != Main.GameState.gameplay)
            {
                Main.FPSCamera.Angle = angle;
                return;
    
            }
            // Only the held gun is drawn.
            switch (Weapon)
            {
                case Weapons.HandGun:
                    handgun.Draw(gameTime, spriteBatch);
                    break;
                case Weapons.Shotgun:
                    shotgun.Draw(gameTime, spriteBatch);
                    break;
                case Weapons.Chaingun:
                    chaingun.Draw(gameTime, spriteBatch);
                    break;
                case Weapons.Crossbow:
                    
                    crossbow.Draw(gameTime, spriteBatch);
                    break;
            }
            Main.FPSCamera.Angle = angle;
        }

        /// <summary>
        /// Only the crossbow has a 2D layer; nothing is drawn here for the other weapons.
        /// </summary>
        public void Draw2D(GameTime gameTime, SpriteBatch spriteBatch)
        {
           
            if (Weapon == Weapons.Crossbow)
                crossbow.Draw2D(gameTime, spriteBatch);
        }

        public void SetupHeadRender(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Head.PreDraw runs only for the local player, matching LoadHead.
            if (isLocalPlayer)
                Head.PreDraw(gameTime, spriteBatch);
        }
        /// <summary>
        /// While true, Input ignores the crouch button.
        /// </summary>
        public bool isMenuShown = false;

        /// <summary>
        /// Stick-weighted seconds gathered toward the next footstep.
        /// </summary>
        internal float footstepElapsedTime;
        /// <summary>
        /// Pan side for the next footstep; it flips after each step.
        /// </summary>
        private bool isFootLeft;
        /// <summary>
        /// Last frame's onGround, compared each Update to detect a landing.
        /// </summary>
        private bool landed;
    }
}
