/*
 * Implements a first-person weapon that tracks its clip and reserve ammo, animates its on-screen
 * model and spawns darts when fired. Update runs every frame and advances a set of FadeTimers
 * (kick, reload, reload hold, weapon lowering, sprint, breathing, rate of fire), then builds the
 * model's world matrix from their positions and the left-trigger zoom. The local Shoot path fires
 * only when the rate-of-fire timer is full, reseeds GameHelper.Random with a fresh seed, sends
 * that seed through Main.Live.PlayerShoots and enables free darts. The remote Shoot overload
 * reseeds with a received seed and fires darts for another player. The two paths share
 * bulletsFired, TotalAmmo, isReloading and hasFired with Update, and LoadContent must run before
 * either path, because both use the sound instances it creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LGSE.Helpers;
using FPS.Entities;
using FPS.Materials;
using LGSE.Globals;
using Microsoft.Xna.Framework.Audio;

namespace FPS
{
    class Gun : Entity
    {
        /// <summary>
        /// Update raises GunLowered without a null check once changeGunTimer reaches 1, so a
        /// subscriber must be attached before changeGunOut is set.
        /// </summary>
        public delegate void FiredEvent(object sender);
        public event FiredEvent GunLowered;
        /// <summary>
        /// The local Shoot raises NoAmmo without a null check when the clip is spent and the
        /// reserve is 0.
        /// </summary>
        public delegate void FiredEventGunEmpty(object sender);
        public event FiredEventGunEmpty NoAmmo;

        /// <summary>
        /// Pulses over 5 seconds to drive a roll sway of -5 to +5 degrees. Holding the left trigger
        /// past 0.5 pins it at 0.5, where SmoothStep(-5, 5, 0.5) gives 0 and the sway stops.
        /// </summary>
        protected FadeTimer breatheTimer = new FadeTimer();

        /// <summary>
        /// The local Shoot fires only when this is at 1 and resets it to 0. Update refills it over
        /// RateOfFire seconds, so the Shotgun's value of 1.5 allows one shot every 1.5 seconds.
        /// </summary>
        protected FadeTimer rateOfFireTimer = new FadeTimer();
        /// <summary>
        /// Goes from 0 to 1 over 0.5 s to tilt the model into the reload pose, then back to 0.
        /// Reaching 0 again is what triggers the ammo refill.
        /// </summary>
        protected FadeTimer reloadTimer = new FadeTimer();
        /// <summary>
        /// Holds the reload pose for reloadTime seconds once reloadTimer reaches 1.
        /// </summary>
        protected FadeTimer reloadWait = new FadeTimer();
        /// <summary>
        /// Moves toward 1 over 0.065 s while hasFired is set. It adds up to kickAngle degrees of
        /// pitch and 0.1 units of backward push.
        /// </summary>
        protected FadeTimer kickBackTimer = new FadeTimer();
        /// <summary>
        /// The constructor starts this at 1. At 1 the weapon is fully lowered, and the local Shoot
        /// refuses to fire until it is back at 0.
        /// </summary>
        protected FadeTimer changeGunTimer = new FadeTimer();
        protected FadeTimer sprintTimer = new FadeTimer();

        /// <summary>
        /// These are the hip-fire and zoomed model offsets in camera space. Update blends between
        /// them by the left-trigger value from 0 to 1.
        /// </summary>
        protected Vector3 gunOffset = new Vector3(0.17f, -0.3f, -0.6f);
        protected Vector3 gunZoomOffset = new Vector3(0, -0.22f, -0.2f);

        /// <summary>
        /// X and Y are the degrees of pitch and roll added at the full reload pose. Z is unused by
        /// Update.
        /// </summary>
        public Vector3 reloadOffset = new Vector3(45, 45, 0);
        protected float reloadTime = 0.5f;

        /// <summary>
        /// bulletsFired counts the rounds spent from the current clip, so the rounds left are
        /// ClipSize minus bulletsFired.
        /// </summary>
        public int ClipSize = 6;
        protected float RateOfFire = 0.4f;
        protected float MinBulletSpeed = 3.00f;
        protected float MaxBulletSpeed = 3.3f;
        /// <summary>
        /// This is the spread passed to each dart. Single-shot weapons scale it down as the trigger
        /// aims, while multi-shot weapons use it as is.
        /// </summary>
        protected float Accuracy;
        protected float kickAngle = 15;
        protected float viewKickback = 0.01f;
        /// <summary>
        /// When true, one trigger pull fills free darts until the clip runs out. When false, each
        /// pull fires exactly one dart.
        /// </summary>
        protected bool isMultiShot;
        public bool changeGunOut;
        /// <summary>
        /// True while reloadTimer heads toward the reload pose. It is set false after the hold,
        /// which sends the timer back to 0, and it is reset to true once the refill is done.
        /// </summary>
        bool reloadTransitionIn = true;

        public Vector2 RumbleAmount = new Vector2(0.3f,0.3f);

        internal bool hasFired = false;
        public bool isReloading = false;

        public int bulletsFired = 0;
        public int TotalAmmo = 0;

        internal BasicModel gun;

        internal SoundEffectInstance sfxShoot;
        internal SoundEffectInstance sfxReload;

        /// <summary>
        /// Set by the local Shoot and cleared when the reload hold ends.
        /// </summary>
        internal bool hasShot = false;

        /// <summary>
        /// Keeps last frame's isReloading so the reload sound plays only on the frame the reload
        /// starts.
        /// </summary>
        bool wasReloading = false;

        public Gun(string filename)
        {
            gun = new BasicModel(filename);  
            // Starting full lets the first shot fire immediately.
            rateOfFireTimer.TransitionPosition = 1;
            changeGunTimer.TransitionPosition = 1;
        }

        public virtual void LoadContent(ContentManager content)
        {
            gun.LoadContent(content);
            gun.SetModelEffect(content.Load<Effect>("Effects/EnvironmentMapping"), true);
            gun.Material = new EnvironmentMapping(content.Load<TextureCube>("Level/SunSetSky"));
            SoundEffect shoot = content.Load<SoundEffect>("SFX/Shoot");
            sfxShoot = shoot.CreateInstance();
            SoundEffect reloadSFX = content.Load<SoundEffect>("SFX/Reload1");
            sfxReload = reloadSFX.CreateInstance();
        }  

        public virtual void Update(GameTime gameTime, Matrix camera,  bool isDead)
        {
            if (!isVisible)
                return;

            // Kick plays while hasFired is true, and hasFired is cleared once the kick completes
            // so the timer can return.
            kickBackTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.065f), hasFired);

            if (hasFired && kickBackTimer.TransitionPosition == 1)
                hasFired = false;

            // Once fully lowered, the weapon notifies listeners and hides itself. Later Updates
            // then return early at the isVisible check.
            changeGunTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), changeGunOut);
            if (changeGunTimer.TransitionPosition == 1)
            {
                GunLowered(this);
                isVisible = false;
                return;
            }

            // Plays the reload sound only on the frame isReloading turns on, using wasReloading from
            // the previous frame.
            if (wasReloading != isReloading)
                if (isReloading)
                {
                    sfxReload.Volume = 0.25f;
                    sfxReload.Play();
                }

            if (isReloading)
            {
                // Reload runs in three phases. reloadTimer rises to 1, reloadWait counts
                // reloadTime seconds and then flips reloadTransitionIn to false, and reloadTimer
                // falls back to 0.
                reloadTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5f), reloadTransitionIn);

                if (reloadTimer.TransitionPosition == 1)
                {
                    reloadWait.UpdateTransition(gameTime, TimeSpan.FromSeconds(reloadTime), true);
                    if (reloadWait.TransitionPosition == 1)
                    {
                        hasShot = false;
                        reloadWait.TransitionPosition = 0;
                        reloadTransitionIn = false;
                    }
                }

                if (reloadTimer.TransitionPosition == 0)
                {

                    // For example, with ClipSize 6 and bulletsFired 6, a TotalAmmo of 10 leaves 4
                    // with a full clip. With TotalAmmo 4, bulletsFired becomes 6 - 4 = 2 and
                    // TotalAmmo becomes 0, so the clip holds 4.
                    if (TotalAmmo >= bulletsFired)
                    {
                        TotalAmmo -= bulletsFired;
                        bulletsFired = 0;
                    }
                    else
                    {
                        bulletsFired = ClipSize - TotalAmmo;
                        TotalAmmo = 0;
                    }

                    isReloading = false;
                    reloadTransitionIn = true;
                }
            }

            wasReloading = isReloading;

            // While sprinting, the sprint timer pulses and adds its pitch, roll, yaw and drop.
            // Otherwise it eases back to 0 over 0.25 s.
            if (Main.FPSCamera.isSprinting)
                sprintTimer.PulseTransition(gameTime, TimeSpan.FromSeconds(0.4f));
            else
                sprintTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.25f), false);
           
            breatheTimer.PulseTransition(gameTime, TimeSpan.FromSeconds(5.0));

            rateOfFireTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(RateOfFire), 1);
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left > 0.5f)
                breatheTimer.TransitionPosition = 0.5f;

            // Rotations are applied in order: a 180-degree turn about Y, then summed pitch (bob,
            // kick, reload, lowering, sprint), then roll, then sprint yaw, then a translation,
            // then the camera, so the model follows the view. For example, a full kick adds 15
            // degrees of pitch and 0.1 along Z. When the player is dead, the trigger blend is
            // fixed at 0, so the hip offset is used.
            if (!isDead)
                gun.worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(180)) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(
                                   MathHelper.SmoothStep(-1, 1, Main.FPSCamera.bob.TransitionPosition) +
                                   MathHelper.SmoothStep(0, kickAngle, kickBackTimer.TransitionPosition) +
                                   MathHelper.SmoothStep(0, reloadOffset.X, reloadTimer.TransitionPosition) +
                                   MathHelper.SmoothStep(0, -45, changeGunTimer.TransitionPosition) + 
                                   MathHelper.SmoothStep(0, -20, sprintTimer.TransitionPosition))) *
                    Matrix.CreateRotationZ(MathHelper.ToRadians(
                    MathHelper.SmoothStep(-5, 5, breatheTimer.TransitionPosition) +
                    MathHelper.SmoothStep(0, reloadOffset.Y, reloadTimer.TransitionPosition) +
                    MathHelper.SmoothStep(0, -25, sprintTimer.TransitionPosition))) *
                    Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(0, 15, sprintTimer.TransitionPosition))) *
                    Matrix.CreateTranslation(MathHelper.SmoothStep(gunOffset.X, gunZoomOffset.X,
                    InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left),
                    MathHelper.SmoothStep(gunOffset.Y, gunZoomOffset.Y,
                    InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left) + 
                    MathHelper.SmoothStep(0, -0.3f, changeGunTimer.TransitionPosition) + 
                    MathHelper.SmoothStep(0, -0.1f, sprintTimer.TransitionPosition),
                    MathHelper.SmoothStep(gunOffset.Z, gunZoomOffset.Z, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left) + 
                    MathHelper.SmoothStep(0, 0.1f, kickBackTimer.TransitionPosition)) * camera;
            else
                gun.worldMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(180)) *
                                 Matrix.CreateRotationX(MathHelper.ToRadians(
                                                MathHelper.SmoothStep(-1, 1, Main.FPSCamera.bob.TransitionPosition) +
                                                MathHelper.SmoothStep(0, kickAngle, kickBackTimer.TransitionPosition) +
                                                MathHelper.SmoothStep(0, reloadOffset.X, reloadTimer.TransitionPosition) +
                                                MathHelper.SmoothStep(0, -45, changeGunTimer.TransitionPosition) + 
                                                MathHelper.SmoothStep(0, -20, sprintTimer.TransitionPosition))) *
                                 Matrix.CreateRotationZ(MathHelper.ToRadians(
                                                MathHelper.SmoothStep(-5, 5, breatheTimer.TransitionPosition) +
                                                MathHelper.SmoothStep(0, reloadOffset.Y, reloadTimer.TransitionPosition) +
                                                MathHelper.SmoothStep(0, -25, sprintTimer.TransitionPosition))) *
                                 Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(0, 15, sprintTimer.TransitionPosition))) *
                                 Matrix.CreateTranslation(MathHelper.SmoothStep(gunOffset.X, gunZoomOffset.X, 0),
                                                          MathHelper.SmoothStep(gunOffset.Y, gunZoomOffset.Y, 0) + 
                                                          MathHelper.SmoothStep(0, -0.3f, changeGunTimer.TransitionPosition) + 
                                                          MathHelper.SmoothStep(0, -0.1f, sprintTimer.TransitionPosition),
                                                          MathHelper.SmoothStep(gunOffset.Z, gunZoomOffset.Z, 0) + MathHelper.SmoothStep(0, 0.1f, kickBackTimer.TransitionPosition)) * camera;
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        { 
            if (!isVisible)
                return;
            // The model is drawn with the shared FPS camera's view.
            gun.Draw(Main.FPSCamera);
        }

        /// <summary>
        /// Replays another player's shot. The received seed replaces GameHelper.Random before dart
        /// speeds are drawn. Shotguns use the full Accuracy. Other weapons scale the spread by aim,
        /// so with Accuracy 0.1 and aim 1 the spread is 0.04.
        /// </summary>
        public void Shoot(Weapons weaponType, int shooterId, int seed, float aim, ref Dart[] darts, Vector3 position, Vector3 direction)
        {
            GameHelper.Random = new Random(seed);
            for (int i = 0; i < darts.Length; i++)
            {
                if (darts[i].isEnabled)
                    continue;

                float bulletFireSpread = 0;
                if (weaponType == Weapons.Shotgun)
                    bulletFireSpread = Accuracy;
                else
                    bulletFireSpread = Accuracy * MathHelper.SmoothStep(1f, 0.4f, aim);

                darts[i].ShootRemote(weaponType, shooterId, GameHelper.RandomNumberBetween(MinBulletSpeed, MaxBulletSpeed), bulletFireSpread, position, direction);
                bulletsFired++;
                hasFired = true;
                // This counter only wraps back to 0 when it reaches ClipSize. It does not start a
                // reload or raise NoAmmo.
                if (bulletsFired == ClipSize)
                {
                    bulletsFired = 0;
                    return;
                }

                // Only shotguns continue the loop to fill more free darts.
                if (weaponType != Weapons.Shotgun)
                    return;
            }
        }

        public virtual void Shoot(ref Dart[] darts, Weapons weaponType)
        {
                // No shot is fired while reloading, while the weapon is lowered or moving, or
                // while sprinting.
                if (isReloading || changeGunTimer.TransitionPosition != 0 || Main.FPSCamera.isSprinting)
                    return;

                // This is the state left by the empty-reserve branch below, so every later pull
                // raises NoAmmo again.
                if (bulletsFired == ClipSize && TotalAmmo == 0)
                {
                    NoAmmo(this);
                    return;
                }
            if (rateOfFireTimer.TransitionPosition == 1)
            {
                // The seed is kept in 0 to 254 so it fits the byte sent to PlayerShoots. Reseeding
                // locally with the same seed gives a sequence the receiving side can reproduce
                // with the remote overload.
                int seed = GameHelper.Random.Next(0, 255);

                GameHelper.Random = new Random(seed);

                float bulletFireSpread = 0;
                hasShot = true;
                if (isMultiShot)
                {
                    bulletFireSpread = Accuracy;
                    Main.FPSCamera.KickBack(viewKickback);
                }
                else
                {
                    bulletFireSpread = Accuracy * MathHelper.SmoothStep(1f, 0.4f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left);
                    Main.FPSCamera.KickBack(viewKickback);
                }

                // The muzzle point moves from 0.22 to 0.01 on X as the trigger zooms, and stays at
                // -0.2 on Y. It is transformed by the camera matrix below into world space.
                Vector3 gunTip = new Vector3(MathHelper.SmoothStep(0.22f, 0.01f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left),
                                            MathHelper.SmoothStep(-0.2f, -0.2f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left), 0);

                Vector3 rotation = GameOptions.GetMatrixRotation(ref Main.FPSCamera.WorldMatrix);
                Main.Live.PlayerShoots(weaponType, (byte)seed, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left,
                        InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left,
                        rotation.Y,
                        (Matrix.CreateTranslation(gunTip) * Main.FPSCamera.WorldMatrix).Translation,
                        Main.FPSCamera.WorldMatrix.Forward);
                Main.hasSentPositionData = true;

                // The pitch is drawn from the reseeded generator before any dart speed is drawn.
                sfxShoot.Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.1f);
                sfxShoot.Play();

                // Z is set to 1 alongside the X and Y strengths from RumbleAmount.
                Main.Rumble.X = RumbleAmount.X;
                Main.Rumble.Y = RumbleAmount.Y;
                Main.Rumble.Z = 1;

                // Darts that are already enabled are skipped. Single-shot weapons stop after the
                // first free dart.
                for (int i = 0; i < darts.Length; i++)
                {
                    if (darts[i].isEnabled)
                        continue;

                    darts[i].Shoot(weaponType, GameHelper.RandomNumberBetween(MinBulletSpeed, MaxBulletSpeed), bulletFireSpread, 
                                    (Matrix.CreateTranslation(gunTip) * Main.FPSCamera.WorldMatrix).Translation,
                                    Main.FPSCamera.WorldMatrix.Forward);
                    bulletsFired++;
                    hasFired = true;

                    // If the reserve has rounds, a spent clip starts a reload in Update. Otherwise
                    // bulletsFired stays at ClipSize so the guard above blocks later shots.
                    if (bulletsFired == ClipSize)
                    {
                        if (TotalAmmo > 0)
                        {
                            isReloading = true;
                            break;
                        }
                        else
                        {
                            bulletsFired = ClipSize;
                            NoAmmo(this);
                            break;
                        }
                    }

                    if(isMultiShot == false)
                        break;
                }

                // Resetting the timer makes the next shot wait RateOfFire seconds.
                rateOfFireTimer.TransitionPosition = 0;
            }
        }

        /// <summary>
        /// Starts the reload animation; Update's ammo step then refills the clip from the reserve.
        /// </summary>
        public void Reload()
        {
            // Update sees the change from wasReloading on its next call and plays the reload sound
            // once.
            isReloading = true;
        }
    }
}
