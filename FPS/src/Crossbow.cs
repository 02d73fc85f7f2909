/*
 * Drives the single-shot crossbow. Local firing checks state and timers, announces the shot over
 * the network, plays sound and rumble, and launches a CrossbowDart; the other Shoot overload
 * replays a shot received from another player. Both overloads reseed GameHelper.Random from a shot
 * seed, so the random draws after a shot follow from that seed. Once hasShot is set, the
 * loaded-shot model replaces the gun model, and both models and the scope overlay fade with the
 * left trigger. NoAmmo is raised when the last bolt leaves with no reserve, or when an empty gun
 * is fired.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Net;
using LGSE.Helpers;
using FPS.Entities;
using FPS.Live;
using FPS.Materials;
using LGSE.Globals;


namespace FPS
{
    sealed class Crossbow : Gun
    {

        public delegate void FiredEventGunEmpty(object sender);
        /// <summary>
        /// NoAmmo is raised by calling handler directly, so it needs at least one subscriber before
        /// the gun can run dry.
        /// </summary>
        FiredEventGunEmpty handler;
        public event FiredEventGunEmpty NoAmmo
        {
            add { handler += value; }
            remove { handler -= value; }
        }

        Texture2D scope;
        
        internal BasicModel shotModel;

        public Crossbow()
            : base("Weapons/CrossBow")
        {
            Accuracy = 0.001f;
            RumbleAmount = new Vector2(0.3f, 0.3f);

            // Equal minimum and maximum give the speed range no width.
            MinBulletSpeed = 15;
            MaxBulletSpeed = 15;

            // A clip of one means every shot empties the clip and starts a reload when reserve
            // ammo remains.
            ClipSize = 1;
            RateOfFire = 1;


            viewKickback = 0;

            gunOffset = new Vector3(0.1514909f, -0.3372171f, -0.04514657f);

            gunZoomOffset = new Vector3(0.007881381f, -0.2433904f, -0.0544716f);

            reloadOffset = new Vector3(49.00253f, 47.61846f, -19.75357f);
            reloadTime = 1.5f;

            kickAngle = 4;
            shotModel = new BasicModel("Weapons/CrossBowShot");
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            gun.SetModelEffect(content.Load<Effect>("Effects/EnvironmentMapping"), true);
            gun.Material = new EnvironmentMapping(content.Load<TextureCube>("Level/SunSetSky"));
            
            shotModel.LoadContent(content);
            shotModel.SetModelEffect(content.Load<Effect>("Effects/EnvironmentMapping"), true);
            shotModel.Material = new EnvironmentMapping(content.Load<TextureCube>("Level/SunSetSky"));

            scope = content.Load<Texture2D>("Weapons/ScopeLense");
            SoundEffect shoot = content.Load<SoundEffect>("SFX/CrossbowShoot");
            sfxShoot = shoot.CreateInstance();
        }

        public void Shoot(Weapons weaponType, int shooterId, int seed, float aim, ref CrossbowDart dart, Vector3 position, Vector3 direction)
        {
            // Reseeding with the sender's seed ties this side's random draws to that seed.
            GameHelper.Random = new Random(seed);
            float accuracy = 0;

            if (weaponType == Weapons.Shotgun)
            {
                accuracy = Accuracy;
            }
            else
            {
                // Aim scales accuracy from 1x at 0 down to 0.4x at 1; with Accuracy 0.001, half
                // aim gives 0.0007 and full aim gives 0.0004.
                accuracy = Accuracy * MathHelper.SmoothStep(1, 0.4f, aim);
            }
           
            dart.ShootRemote(weaponType, shooterId, GameHelper.RandomNumberBetween(MinBulletSpeed, MaxBulletSpeed), accuracy, position, direction);

            bulletsFired++;
            hasFired = true;
            // The remote copy only wraps its count back to zero; it does not enter a reload.
            if (bulletsFired == ClipSize)
            {
                bulletsFired = 0;
            }
        }

        public void Shoot(ref CrossbowDart dart, Weapons weaponType)
        {
            // No shot is fired while reloading, while a weapon change is still in progress, or
            // while sprinting.
            if (isReloading || changeGunTimer.TransitionPosition != 0 || Main.FPSCamera.isSprinting == true)
            {
                return;
            }

            // After the last bolt with no reserve, bulletsFired stays at ClipSize, so later
            // presses land here and raise NoAmmo again.
            if (bulletsFired == ClipSize && TotalAmmo == 0)
            {
                handler(this);
                return;
            }
           
            // The rate-of-fire timer must have reached 1; it is reset to 0 at the end of this
            // block, even when no dart is launched.
            if (rateOfFireTimer.TransitionPosition == 1)
            {
                
                // Next(255) gives 0 to 254, so the seed fits in the byte sent to other players.
                int seed = GameHelper.Random.Next(255);
                GameHelper.Random = new Random(seed);
                
                float accuracy = 0;
                
                hasShot = true;
                

                if (isMultiShot)
                {
                    accuracy = Accuracy;
                    Main.FPSCamera.KickBack(viewKickback);
                }

                else
                {
                    // Uses the same aim scaling as the remote overload, taken from the local left
                    // trigger.
                    accuracy = Accuracy * MathHelper.SmoothStep(1, 0.4f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left);
                    Main.FPSCamera.KickBack(viewKickback);
                }

               

                // In camera space the tip moves on X from 0.22 to 0.01 as aim goes from none to
                // full; Y stays at -0.2.
                Vector3 gunTip = new Vector3(MathHelper.SmoothStep(0.22f, 0.01f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left), MathHelper.SmoothStep(-0.2f, -0.2f, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left), 0);
                Vector3 rotation = GameOptions.GetMatrixRotation(ref Main.FPSCamera.WorldMatrix);

                // The shot is sent to other players before the local dart is checked, so it is
                // announced even when no local dart leaves.
                Main.Live.PlayerShoots(weaponType, (byte)seed, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left, InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left, rotation.Y, (Matrix.CreateTranslation(gunTip) * Main.FPSCamera.WorldMatrix).Translation, Main.FPSCamera.WorldMatrix.Forward);
                Main.hasSentPositionData = true;

                sfxShoot.Pitch = GameHelper.RandomNumberBetween(-0.2f, 0.1f);
                sfxShoot.Play();

                

                Main.Rumble = new Vector3(RumbleAmount.X, RumbleAmount.Y, 1);
                


                // A dart still in flight blocks a new one: the network message, sound and rumble
                // still happen, but no ammo is counted.
                if (dart.isEnabled == false)
                {

                    dart.Shoot(weaponType, GameHelper.RandomNumberBetween(MinBulletSpeed, MaxBulletSpeed), accuracy, (Matrix.CreateTranslation(gunTip) * Main.FPSCamera.WorldMatrix).Translation, Main.FPSCamera.WorldMatrix.Forward);

                    
                    bulletsFired++;
                    hasFired = true;
                    
                    if (bulletsFired == ClipSize)
                    {
                        if (TotalAmmo > 0)
                        {
                            isReloading = true;
                        }
                        else
                        {
                            // With no reserve, no reload starts and NoAmmo is raised at once.
                            bulletsFired = ClipSize;
                            handler(this);
                        }
                    }
                }

                rateOfFireTimer.TransitionPosition = 0;
            }
        }

        public override void Update(GameTime gameTime, Matrix camera, bool isDead)
        {
            base.Update(gameTime, camera, isDead);
            if (hasShot)
            {
                // Once hasShot is set, the shot model follows the gun's world matrix each frame.
                shotModel.worldMatrix = gun.worldMatrix;
            }

        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (isVisible == false) { return; }

            // A fully pulled left trigger makes both models fully transparent, which clears the
            // view while scoped.
            shotModel.Alpha = 1 - InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left;
            gun.Alpha = 1 - InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left;

            // After the first shot, the loaded model is drawn in place of the plain gun model.
            if (hasShot)
            {
                shotModel.Draw(Main.FPSCamera);
            }
            else
            {
                gun.Draw(Main.FPSCamera);
            }
        }

        public void Draw2D(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The scope overlay appears past 0.1 trigger, with opacity equal to the trigger value.
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left > 0.1f)
            {
                spriteBatch.Draw(scope, new Vector2(0, 0), Color.White * InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left);
            }
        }
    }
}
