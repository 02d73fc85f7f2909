/*
 * A floating pickup that spins and bobs in the level, grants its effect when the player's box
 * touches it, then hides until a respawn timer runs out. LoadContent picks the model by
 * PowerupType and must run before Update and Draw use it. On pickup, Update reports the item's Id
 * to the network and shows a message. It applies health, god mode or speed directly to the Player
 * and raises PickedUp, so the subscriber can handle weapons and ammo. Only visible pickups are
 * drawn or tested for touch.
 */
using System;
using System.Linq;

using Powerups;
using LGSE.Helpers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FPS.Entities;
using FPS.Materials;

namespace FPS
{
    sealed class Powerup : Entity
    {

        public delegate void FiredPowerup(object sender, powerupType type);
        private FiredPowerup handler;
        /// <summary>
        /// handler is called without a null check, so PickedUp needs a subscriber before any pickup
        /// is touched.
        /// </summary>
        public event FiredPowerup PickedUp
        {
            add { handler += value; }
            remove { handler -= value; }
        }

        public powerupType PowerupType;       
        public BoundingBox BoundingBox = new BoundingBox();
        Matrix world;

        /// <summary>
        /// Seconds hidden before the pickup shows again; respawnTimer counts up to this while the
        /// pickup is hidden.
        /// </summary>
        public int RespawnTime = 30;
        public FadeTimer respawnTimer = new FadeTimer();
        /// <summary>
        /// Drives the bob height, pulsing back and forth over 1.5 seconds.
        /// </summary>
        FadeTimer hover = new FadeTimer();

        BasicModel model;
        /// <summary>
        /// Passed to SendItemPickup to identify this item.
        /// </summary>
        public short Id;

        float rotation;
        public Powerup(powerupType type, Vector3 position, Vector3 rotation)
        {
            isVisible = true;

            PowerupType = type;
            Position = position;
            Rotation = rotation;
        }

        public void LoadContent(ContentManager content)
        {
            // Any type without a case here leaves model null.
            switch (PowerupType)
            {
                case powerupType.GodMode:
                    model = new BasicModel("Weapons/GodModeMesh");
                    break;
                case powerupType.Health:
                    model = new BasicModel("Weapons/HealthPickupMesh");
                    break;
                case powerupType.Shotgun:
                    model = new BasicModel("Weapons/ShotGunMesh");
                    break;
                case powerupType.Chaingun:
                    model = new BasicModel("Weapons/Uzzimesh");
                    break;
                case powerupType.SpeedBoost:
                    model = new BasicModel("Weapons/SpeedWings");
                    break;
                case powerupType.Ammo:
                    model = new BasicModel("Weapons/BulletPickUpMesh");
                    break;
                case powerupType.Crossbow:
                    model = new BasicModel("Weapons/CrossBowPickup");
                    break;
                default:
                    break;
            }

            // No model is created for a spawn point, so every use of model is guarded by this
            // same test.
            if (model != null)
            {
                model.LoadContent(content);

                model.SetModelEffect(content.Load<Effect>("Effects/EnvironmentMapping"), true);
                model.Material = new EnvironmentMapping(content.Load<TextureCube>("Level/SunSetSky"));

            }
        }

        public void Update(GameTime gameTime, Player player)
        {
            if (isVisible == false)
            {
                // Counts up over RespawnTime seconds; with the default of 30, the pickup returns
                // 30 seconds after it was taken.
                respawnTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(RespawnTime), 1);
                if (respawnTimer.TransitionPosition == 1)
                {
                    respawnTimer.TransitionPosition = 0;
                    isVisible = true;
                }
                // Returning early skips the spin, the box update and the touch test while hidden.
                return;
            }

            // The spin rate is one radian per second of game time.
            rotation += (float)gameTime.ElapsedGameTime.TotalSeconds;
            hover.PulseTransition(gameTime, TimeSpan.FromSeconds(1.5));

            // Applies scale, then spin, then a lift of 0.05 to 0.1 above Position as hover moves
            // between 0 and 1.
            world = Matrix.CreateScale(Scale) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(new Vector3(Position.X, Position.Y + MathHelper.SmoothStep(0.05f, 0.1f, hover.TransitionPosition), Position.Z));

            // The box ignores scale and hover: it spans 0.6 to each side on X and Z, and from 0.2
            // to 0.8 above Position.
            BoundingBox = new BoundingBox(Position - new Vector3(0.6f, -0.2f, 0.6f), Position + new Vector3(0.6f, 0.8f, 0.6f));

            if (model != null)
            {
                model.Update(gameTime);
                model.worldMatrix = world;
            }

            // The player box runs from 1.25 below the camera to 0.5 above it, 0.25 out on X and Z.
            // Touching the pickup box is enough to take it.
            if (BoundingBox.Contains(new BoundingBox(Main.FPSCamera.WorldMatrix.Translation - new Vector3(0, 1, 0) - Vector3.One * 0.25f, Main.FPSCamera.WorldMatrix.Translation + new Vector3(0, 0.25f, 0) + Vector3.One * 0.25f)) != ContainmentType.Disjoint)
            {

                // The pickup is reported and hidden before its type is handled.
                Main.Live.SendItemPickup(Id);
                isVisible = false;


                // Types without a case here are still hidden and reported, but raise no event.
                switch (PowerupType)
                {
                    case powerupType.GodMode:
                        Main.ScoreMessageDisplay.ShowMessage("GOD MODE", Color.Gold);
                        player.hasGodMode = true;
                        handler(this, powerupType.GodMode);
                        break;
                    case powerupType.Health:
                        // Worked: 90 health becomes 115, then is capped to 100.
                        player.Health += 25;
                        if (player.Health > 100)
                        {
                            player.Health = 100;
                        }
                        handler(this, powerupType.Health);
                        Main.ScoreMessageDisplay.ShowMessage("+25 HEALTH!", Color.White);
                        break;
                    // Weapon and ammo pickups change nothing on the Player here; the PickedUp
                    // subscriber does the rest.
                    case powerupType.Shotgun:

                        Main.ScoreMessageDisplay.ShowMessage("SHOTGUN!", Color.Red);
                        handler(this, powerupType.Shotgun);
                        break;

                    case powerupType.Chaingun:

                        Main.ScoreMessageDisplay.ShowMessage("picked up the UZI", Color.Red);
                        handler(this, powerupType.Chaingun);
                        break;

                    case powerupType.SpeedBoost:
                        Main.ScoreMessageDisplay.ShowMessage("SPEED!!!!!!", Color.Orange);
                        player.hasSpeedBoost = true;
                        handler(this, powerupType.SpeedBoost);
                        break;
                    case powerupType.Ammo:
                        Main.ScoreMessageDisplay.ShowMessage("picked up AMMO", Color.White);
                        handler(this, powerupType.Ammo);
                        break;
                    case powerupType.Crossbow:

                        // In trial mode the crossbow is shown again at once and Main.purchaseGun
                        // is set instead of granting it; the pickup has already been reported
                        // above.
                        if (!Guide.IsTrialMode)
                        {
                            Main.ScoreMessageDisplay.ShowMessage("Crossbow!", Color.White);
                            handler(this, powerupType.Crossbow);
                        }
                        else
                        {
                            isVisible = true;
                            Main.purchaseGun = true;
                        }
                        break;
                }

            }

        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (isVisible == false)
            {
                return;
            }
           
            if (model != null)
            {
                model.Draw(Main.FPSCamera);
              
                
            }
        }
    }
}
