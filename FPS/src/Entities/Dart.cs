/*
 * Simulates one reusable projectile. A shot sets its position and velocity. Update then moves it
 * each frame by its velocity plus a growing gravity drop, tests the step against level geometry
 * and against enemy boxes and head spheres, and after the first impact deflects it, spins it and
 * fades it out over 1.5 seconds. Darts fired locally (owner -1) report enemy hits through
 * Main.Live.Shot. Darts from ShootRemote carry another owner id and stop testing the level once
 * they have hit. An impact found in one frame is resolved in the next: the dart waits at the
 * contact point and the following Update reflects its motion.
 */
using System;
using BoxCollider;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using LGSE.Helpers;

namespace FPS.Entities
{
    public class Dart
    {
        private const float GRAVITY = 9.8f;

        internal ModelEntity bullet = new ModelEntity("Bullets/BulletMeshRed");

        private Vector3 startPosition = new Vector3();
        private float speed = 2.0f;
        private Vector3 velocity = new Vector3();
        private Vector3 finalVelocity = new Vector3();

        public bool isEnabled = false;
        private bool isBounce = false;
        private float totalTimePassed = 0.0f;

        private Vector3 normal = new Vector3();
        private bool isBouncingUp = false;
        private bool hasHit = false;
        private Vector3 spin = new Vector3();
        private int OwnerId = -1; // let's us know who shot the dart

        private Weapons bulletType;
        private FadeTimer fadeTimer = new FadeTimer();
        private bool hasPlayedSwoosh = false;
        private float lastDistance = 0.0f;

        public virtual void LoadContent(ContentManager content, int color)
        {
            // Values above 3 fall back to red. A negative value matches no case, so the field's
            // default red mesh is loaded instead.
            if (color > 3)
                color = 0;

            switch (color)
            {
                case 0:
                    bullet = new ModelEntity("Bullets/BulletMeshRed");
                    break;

                case 1:
                    bullet = new ModelEntity("Bullets/BulletMeshBlue");
                    break;

                case 2:
                    bullet = new ModelEntity("Bullets/BulletMeshYellow");
                    break;

                case 3:
                    bullet = new ModelEntity("Bullets/BulletMeshPurple");
                    break;
            }

            bullet.LoadContent(content);
            bullet.Alpha = 0.0f;
        }

        public void Shoot(Weapons bulletType, float speed, float variance, Vector3 startPosition, Vector3 forwardVector)
        {
            OwnerId = -1; // signifies it's our own shot
            this.speed = speed;
            isEnabled = true;
            isBounce = false;
            isBouncingUp = false;
            hasHit = false;
            fadeTimer.TransitionPosition = 0.0f;
            bullet.Alpha = 1.0f;
            this.bulletType = bulletType;

            // The spawn point is moved one forward vector ahead of startPosition, so that vector's
            // length sets the offset.
            startPosition += forwardVector;
            bullet.Position = startPosition;

            // Direction is the camera's forward plus independent jitter in [-variance, variance]
            // on each axis and a fixed +0.01 on Y, normalized and scaled by speed. Example:
            // variance 0 and forward (0,0,-1) give about (0,0.01,-1), just above level. The
            // forwardVector argument only offsets the spawn.
            velocity = speed * Vector3.Normalize(Main.FPSCamera.WorldMatrix.Forward + new Vector3(GameHelper.RandomNumberBetween(-variance, variance), GameHelper.RandomNumberBetween(-variance, variance) + 0.01f, GameHelper.RandomNumberBetween(-variance, variance)));

            Vector3 orientation = GameOptions.GetMatrixRotation(ref Main.FPSCamera.WorldMatrix);

            bullet.Rotation = new Vector3(orientation.Y + MathHelper.ToRadians(180), orientation.X, orientation.Z);

            totalTimePassed = 0.0f;
        }

        /// <summary>
        /// Like Shoot, but it aims along the given forward vector instead of the local camera and
        /// measures the swoosh distance from the local camera.
        /// </summary>
        public void ShootRemote(Weapons bulletType, int ownerId, float speed, float variance, Vector3 startPosition, Vector3 forwardVector)
        {
            OwnerId = ownerId;
            this.speed = speed;
            isEnabled = true;
            isBounce = false;
            isBouncingUp = false;
            hasHit = false;
            fadeTimer.TransitionPosition = 0.0f;
            bullet.Alpha = 1.0f;
            this.bulletType = bulletType;

            startPosition += forwardVector;
            bullet.Position = startPosition;

            velocity = speed * Vector3.Normalize(forwardVector + new Vector3(GameHelper.RandomNumberBetween(-variance, variance), GameHelper.RandomNumberBetween(-variance, variance) + 0.01f, GameHelper.RandomNumberBetween(-variance, variance)));

            Matrix eyeMatrix = RotateLookAt(startPosition, startPosition + forwardVector);

            Vector3 rotation = GameOptions.GetMatrixRotation(ref eyeMatrix);
            bullet.Rotation = new Vector3(rotation.Y + MathHelper.ToRadians(180), rotation.X, rotation.Z);

            totalTimePassed = 0.0f;
            lastDistance = Vector3.Distance(Main.FPSCamera.WorldMatrix.Translation, startPosition);
            hasPlayedSwoosh = false;
        }

        public Matrix RotateLookAt(Vector3 position, Vector3 lookat)
        {
            // Fills only the three axis rows; translation and M44 stay zero from the default
            // matrix. LookAt below builds the same matrix.
            Matrix m = new Matrix();
            m.Forward = Vector3.Normalize(lookat - position);
            m.Right = Vector3.Normalize(Vector3.Cross(m.Forward, Vector3.Up));
            m.Up = Vector3.Normalize(Vector3.Cross(m.Right, m.Forward));
            return m;
        }

        /// <summary>
        /// Meant to run every frame. The post-hit fade advances before the enabled check, so a
        /// disabled dart that has hit still fades, while other disabled darts return at once with
        /// isHit false and a zero position.
        /// </summary>
        public void Update(GameTime gameTime, CollisionScene collision, Enemy[] enemies, out bool isHit, out Vector3 position)
        {
            if (hasHit)
            {
                // One 1.5-second transition, with SmoothStep easing alpha from 1 to 0; reaching 1
                // disables the dart.
                fadeTimer.UpdateTransition(gameTime, new TimeSpan(0, 0, 0, 1, 500), 1);
                bullet.Alpha = MathHelper.SmoothStep(1.0f, 0.0f, fadeTimer.TransitionPosition);

                if (fadeTimer.TransitionPosition == 1.0f)
                {
                    isEnabled = false;
                }
            }

            // assume no hit
            isHit = false;
            position = new Vector3();

            if (!isEnabled)
                return;

            // disable bullet
            if (bullet.Position.Y < -25.0f)
            {
                // The rest of this frame still runs; the early return takes effect on the next
                // call.
                isEnabled = false;
            }

            // cache start postition
            this.startPosition = bullet.Position;

            // get time elapsed since the dart has been fired
            totalTimePassed += gameTime.ElapsedGameTime.Milliseconds / 4096.0f;

            // get collision deflection
            if (isBounce)
            {
                // Runs on the frame after an impact from isLevelCollisions or the enemy test. Only
                // the first impact reports a hit, and only when the normal's Y is below 0.25, so
                // floor-like surfaces never count.
                if (!hasHit)
                {
                    hasHit = true;

                    // check if we hit something other than the floor and apply damage
                    if (normal.Y < 0.25f)
                    {
                        isHit = true;
                        position = bullet.Position;
                    }
                }

                // set velocity after first collision with floor
                velocity = CalculateDeflection(finalVelocity, 0.2f, normal);

                // calculate spin direction
                spin = new Vector3(MathHelper.ToRadians((float)GameHelper.Random.Next(0, 360)), MathHelper.ToRadians((float)GameHelper.Random.Next(0, 360)), MathHelper.ToRadians((float)GameHelper.Random.Next(0, 360)));

                // check if the dart is moving up
                if (normal.Y > 0.25f)
                {
                    // Set when the bounce leaves the floor going up; the dart then stops once its
                    // vertical motion turns downward.
                    if (velocity.Y > 0)
                        isBouncingUp = true;
                    else
                        isBouncingUp = false;
                }
            }

            // calculate final velocity
            finalVelocity = velocity * (gameTime.ElapsedGameTime.Milliseconds / 90f);
            // The drop grows with the square of totalTimePassed, which gains elapsed ms / 4096 per
            // frame. Example at 16 ms frames: velocity is scaled by 16/90 ≈ 0.18, and after 256
            // frames t = 1, so that step falls an extra 0.686 units.
            finalVelocity.Y = finalVelocity.Y + -0.686f * totalTimePassed * totalTimePassed;

            // While isBouncingUp remains set from an upward floor bounce, a step that turns
            // downward stops the dart; hasHit is already set, so later calls still fade it.
            if (isBounce && isBouncingUp)
            {
                if (finalVelocity.Y < 0.0f)
                {
                    finalVelocity.Y = 0.0f;

                    isEnabled = false;

                    // blank out our bullet
                    bullet.Update(gameTime, true);

                    return;
                }
            }

            // do collision detection only if dart isn't shot by us
            if (OwnerId == -1)
            {
                // check for any level collisions
                isLevelCollisions(collision);
            }
            else
            {
                // if player has been hit, then stop it from looping anymore
                if (hasHit)
                {
                    // A remote dart that has hit no longer tests the level; with isBounce cleared,
                    // it keeps following its gravity step while it fades.
                    isBounce = false;
                    normal = bullet.worldMatrix.Backward;
                }
                else
                {
                    // check for any level collisions
                    isLevelCollisions(collision);
                }
            }

            // only intersects if the weapon hasn't hit level geometry
            if (!hasHit)
            {
                // check for intersection from the enemies
                Vector3 dir = finalVelocity;
                // The ray follows this frame's step, and a target counts only if it lies within
                // the step length.
                dir.Normalize();

                Ray ray = new Ray(startPosition, dir);

                for (int i = 0; i < enemies.Length; i++)
                {
                    if (!enemies[i].isDead && enemies[i].isEnabled)
                    {
                        // A miss returns null, which becomes 1000 as a far value so the two
                        // distances compare. The nearer head sphere wins and marks a head shot.
                        // Example: body 0.4 and head 0.3 give 0.3 and isHead true.
                        float? boundingDist = ray.Intersects(enemies[i].BodyBoundingBox) ?? 1000.0f;
                        float? headDist = ray.Intersects(enemies[i].HeadCollisionSphere) ?? 1000.0f;
                        bool isHead = false;

                        if (headDist < boundingDist)
                        {
                            boundingDist = headDist;
                            isHead = true;
                        }

                        if (boundingDist != null)
                        {
                            if (boundingDist < 1000)
                            {
                                float dist = Vector3.Distance(startPosition, startPosition + finalVelocity);
                                // Example: a step of length 0.5 and a box at 0.3 counts, and the
                                // dart is moved 0.3 along dir to the hit point.
                                if (boundingDist <= dist && !hasHit)
                                {
                                    // blow enemies up
                                    if (OwnerId == -1)
                                    {
                                        // Only the local player's darts report the hit; remote
                                        // darts still stop at the enemy.
                                        Main.Live.Shot(bulletType, enemies[i].NetworkGamer, isHead);
                                    }

                                    // The dart's backward axis serves as the surface normal for
                                    // the next frame's deflection.
                                    normal = bullet.worldMatrix.Backward;
                                    isBounce = true;
                                    bullet.Position = startPosition + (dir * (boundingDist ?? 0.0f));
                                }
                            }
                        }
                    }
                }
            }

            // if we haven't bounced off anything yet, update our position normally
            if (!isBounce)
            {
                // After a collision this step the dart already sits at the contact point, so it is
                // not advanced.
                bullet.Position = startPosition + finalVelocity;
            }

            // do something cool here
            if (!hasHit && !hasPlayedSwoosh)
            {
                float distance = Vector3.Distance(Main.FPSCamera.WorldMatrix.Translation, bullet.Position);
                // Plays once, when the distance to the local camera starts growing while still
                // under 0.75, meaning the dart has just passed closest. Example: distances 1.2,
                // 0.6, 0.5, 0.7 trigger on the 0.7 frame.
                if (distance > lastDistance && !hasPlayedSwoosh && distance < 0.75f)
                {
                    Gameplay.PlaySwoosh();
                    hasPlayedSwoosh = true;
                }
                lastDistance = distance;
            }

            #region Two types of motion depending on if the dart has hit something or not

            if (!hasHit)
            {
                // un-normalize our new rotation
                Vector3 vec = bullet.Position - (startPosition);
                // The X rotation becomes the Y component of this normalized step plus 180 degrees;
                // the other two angles are kept.
                vec.Normalize();

                // calculate new rotation
                bullet.Rotation = new Vector3(vec.Y + MathHelper.ToRadians(180), bullet.Rotation.Y, bullet.Rotation.Z);
            }
            else
            {
                // After a hit, the dart tumbles by the random spin in radians per second for as
                // long as it still moves.
                if (finalVelocity != new Vector3(0.0f))
                {
                    // calculate new rotation
                    bullet.Rotation += spin * (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }

            #endregion

            // update model
            bullet.Update(gameTime, true);
        }

        /// <summary>
        /// Tests the segment from the cached start to start plus this frame's step. On a hit it
        /// moves the dart to the contact point and sets isBounce for the next Update.
        /// </summary>
        private bool isLevelCollisions(CollisionScene collision)
        {
            Vector3 endPosition = startPosition + finalVelocity;
            isBounce = false;

            float time = 0.0f;
            Vector3 pos = new Vector3();
            Vector3 newNormal = new Vector3();

            if (collision.PointIntersect(startPosition, endPosition, out time, out pos, out newNormal))
            {
                // Only a normal with Y exactly 1 restarts the gravity drop from zero.
                normal = newNormal;
                bullet.Position = pos;
                isBounce = true;

                // detect if we're using a floor polygon and clear out the spin timer
                if (normal.Y == 1.0f)
                    totalTimePassed = 0.0f;
                return true;
            }
            else
            {
                // With no hit, the normal falls back to the dart's backward axis.
                normal = bullet.worldMatrix.Backward;
            }

            return false;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // if our bullet is transparent, don't even bother rendering it
            if (bullet.Alpha > 0.0f)
                bullet.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Reflects across the surface plane and scales by Elasticity. Example: (1,-2,0) on a floor
        /// normal (0,1,0) reflects to (1,2,0), and 0.2 gives (0.2,0.4,0). Update passes the
        /// previous frame's step, not the stored velocity.
        /// </summary>
        public Vector3 CalculateDeflection(Vector3 CurrentVelocity, float Elasticity, Vector3 CollisionNormal)
        {
            return Vector3.Reflect(CurrentVelocity, CollisionNormal) * Elasticity;
        }

        public Matrix LookAt(Vector3 position, Vector3 lookat)
        {
            Matrix m = new Matrix();
            m.Forward = Vector3.Normalize(lookat - position);
            m.Right = Vector3.Normalize(Vector3.Cross(m.Forward, Vector3.Up));
            m.Up = Vector3.Normalize(Vector3.Cross(m.Right, m.Forward));
            return m;
        }
    }
}
