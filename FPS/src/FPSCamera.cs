/*
 * A first-person player controller driven by a gamepad, which also serves as the rendering camera.
 * Each Update applies gravity and jumping, smooths the look input, applies weapon kickback, stops
 * movement at enemies, resizes the collision box for crouching, and moves the box through the
 * CollisionScene. It then checks for ground below. It keeps two matrices: transform holds the body
 * position, the yaw and the bob roll, while WorldMatrix adds pitch and head height and is inverted
 * into ViewMatrix and ViewFrustum. Each projection property setter rebuilds the projection and the
 * frustum.
 */
#region Using Statetements
using System;

using LGSE.Globals;
using LGSE.Helpers;

using BoxCollider;

using FPS.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

#endregion

namespace FPS
{
    public sealed class FPSCamera : CollisionTreeElemDynamic
    {
        #region Fields and Properties

        public Matrix WorldMatrix;
        public Matrix ViewMatrix;
        public Matrix ProjectionMatrix;

        public BoundingFrustum ViewFrustum;

        /// <summary>
        /// Copies of WorldMatrix's right and up rows, normalized at the end of each Update.
        /// </summary>
        protected Vector3 mRight;
        protected Vector3 mUp;

        // values for the projection matrix
        private float nearPlane = 0.1f, farPlane = 1500f, angle = MathHelper.ToRadians(60f), aspect = 1.0f;

        /// <summary>
        /// Body frame: the rows give right, up and backward, and the translation is the collision
        /// position without head offset or pitch.
        /// </summary>
        public Matrix transform;
        /// <summary>
        /// Only the Y component is used, as vertical speed for gravity and jumping.
        /// </summary>
        private Vector3 velocity;

		private float headHeight;
		private float stepHeight;
        private float gravity;

        public bool onGround = false;
        private float jumpHeight;
        /// <summary>
        /// Pitch in radians, clamped to [-1, 1] by Update and zeroed by Reset.
        /// </summary>
        private float upDownRot;
        /// <summary>
        /// Vertical correction from the last ground probe; Update moves toward it at a capped rate,
        /// then clears it.
        /// </summary>
        public float autoMoveY = 0.0f;

        public bool isSprinting = false;

        public bool isCamera = true;

        public bool isInverted;

        private float playerWidth;
        private float playerHeight;

        /// <summary>
        /// Head-bob clock whose speed scales with stick deflection.
        /// </summary>
        public FadeTimer bob = new FadeTimer();
        private FadeTimer kickbackTimer = new FadeTimer();
        private FadeTimer crouchTimer = new FadeTimer();
        private FadeTimer smoothMoving = new FadeTimer();
        private FadeTimer smoothMovingY = new FadeTimer();

        private TimeSpan animSpeed = new TimeSpan();

        bool lastCrouchState;

        private float lastBobRoll = 0;

        /// <summary>
        /// Pitch kick set by KickBack and faded out through kickbackTimer.
        /// </summary>
        private float rotateOffset;

        internal bool isSpeedBoostOn = false;

        public bool isCrouching = false;

        /// <summary>
        /// Signed left-stick Y from the last Update, 0 while dead or paused.
        /// </summary>
        public float Speed;

        /// <summary>
        /// After Update, the bob speed factor: |stickX| + |stickY| scaled by trigger and sprint.
        /// </summary>
        public float thumbstickX;

        public Vector3 Right
        {
            get { return mRight; }
            set { mRight = value; }
        }

        public Vector3 Up
        {
            get { return mUp; }
            set { mUp = value; }
        }

        public float NearPlane
        {
            get { return nearPlane; }
            set
            {
                nearPlane = value;
                ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(Angle, Aspect, NearPlane, FarPlane);
                ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
            }
        }

        public float FarPlane
        {
            get { return farPlane; }
            set
            {
                farPlane = value;
                ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(Angle, Aspect, NearPlane, FarPlane);
                ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
            }
        }

        public float Angle
        {
            get { return angle; }
            set
            {
                angle = value;
                ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(Angle, Aspect, NearPlane, FarPlane);
                ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
            }
        }

        public float Aspect
        {
            get { return aspect; }
            set 
            {
                aspect = value;
                ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(Angle, Aspect, NearPlane, FarPlane);
                ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
            }
        }

        #endregion

        #region Constructor & Methods
        public FPSCamera(Vector3 position, Vector3 lookPosition, float angle, float aspect,
                         float width, float height, float stepHeight, float headHeight, float upDownRot,
                         float gravity, float jumpHeight)
        {
            // The setters rebuild the projection here, but ViewMatrix is still default, so
            // projection and frustum are rebuilt below once the view exists.
            Angle = angle;
            Aspect = aspect;

            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(angle, aspect, NearPlane, FarPlane);

            ViewMatrix = Matrix.CreateLookAt(position, lookPosition, Vector3.Up);
            WorldMatrix = Matrix.Invert(ViewMatrix);

            // our view frustum
            ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);

            // The box is built from half-extents: width 1 and height 2 give 0.5 and 1.
            width *= 0.5f;
            height *= 0.5f;

            playerWidth = width;
            playerHeight = height;

            this.stepHeight = stepHeight;
			this.headHeight = headHeight - height;

            this.upDownRot = upDownRot;

            this.gravity = gravity;
            this.jumpHeight = jumpHeight;

            this.transform = this.WorldMatrix;
            onGround = false;
            this.velocity = Vector3.Zero;

            // The box bottom is raised by stepHeight so low ledges do not block horizontal moves;
            // the downward ground probe and autoMoveY then settle the body onto them. With
            // half-height 1 and stepHeight 0.3 the box spans y -0.7 to 1.
            this.box = new CollisionBox(new Vector3(-width, -height + stepHeight, -width),
                                        new Vector3(width, height, width));
        }

        /// <summary>
        /// Puts the body at m, removes any tilt so up is world up again, and clears pitch.
        /// </summary>
        public void Reset(Matrix m)
        {
            transform = m;

            // Tilt is removed only when the up row leans; near-upright matrices are skipped, where
            // the cross product below would be close to zero.
            if (transform.M22 < 0.9999f)
            {
                Vector3 columnUp = new Vector3(transform.M21, transform.M22, transform.M23);
                float angle = (float)Math.Acos(columnUp.Y);
                // Rotating by acos(up.Y) about up × Y turns the up row onto world Y; the
                // translation is removed first so the rotation happens about the origin.
                Vector3 rotAxis = Vector3.Normalize(Vector3.Cross(columnUp, Vector3.UnitY));
                Vector3 p = transform.Translation;
                transform.Translation = Vector3.Zero;
                transform *= Matrix.CreateFromAxisAngle(rotAxis, angle);
                transform.Translation = p;
            }

            upDownRot = 0;
            WorldMatrix = transform;
            ViewMatrix = Matrix.Invert(WorldMatrix);
            ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
        }

        /// <summary>
        /// Update runs kickbackTimer with false every frame, so the full offset is subtracted from
        /// rotate.X right after this call and then follows the timer's position.
        /// </summary>
        public void KickBack(float amount)
        {
            rotateOffset = amount;
            kickbackTimer.TransitionPosition = 1.0f;
        }

        public void Update(GameTime gameTime, CollisionScene collisionScene, GamePadState gamepadState, 
            Enemy[] enemies, bool isActive, bool isDead, Weapons currentWeapon)
        {
            if (collisionScene == null)
                throw new ArgumentNullException("collisionMesh");

            // Crouch height eases over 200 ms; headHeight goes from 0.65 standing to 0.40 at full
            // crouch.
            crouchTimer.UpdateTransition(gameTime, TimeSpan.FromMilliseconds(200), isCrouching);

			headHeight = MathHelper.Lerp(0.65f, 0.40f, crouchTimer.TransitionPosition);

            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            float sprintBonus = 0f;
            // While inactive or dead, isSprinting keeps its last value.
            if (isActive && !isDead)
            {
                // Sprint needs forward stick plus a stick click; sprintBonus is 1 while sprinting
                // without a speed boost, so the boost and sprint bonus do not stack.
                if ((gamepadState.ThumbSticks.Left.Y > 0f) && (gamepadState.IsButtonDown(Buttons.LeftStick)))
                {
                    isSprinting = true;
                    if (!isSpeedBoostOn)
                    {
                        sprintBonus = 1f;
                    }
                }
                else
                {
                    isSprinting = false;
                }
            }

            // amount of camera sensitivity
            float amountCameraSensitivity = (3.4f - gamepadState.Triggers.Left * 2.4f) * elapsedSeconds;
			// the speed of our camera
			float amountCameraSpeed = (8.0f - gamepadState.Triggers.Left + 3.0f * sprintBonus) * elapsedSeconds;

            // The boost doubles the speed: 8 becomes 16, and with crouching halving it, 8.
            if (isSpeedBoostOn) { amountCameraSpeed += amountCameraSpeed; }

            // If we're crouching... slow-mo

            if (isCrouching)
                amountCameraSpeed *= 0.5f;

			// gravity
            if (!onGround)
            {
                velocity.Y -= gravity * elapsedSeconds;
            }
            else
            {
                // we're standing on ground, add a jumping velocity if jump is pressed
				if (!Main.MessageBoxManager.isMessageDisplayed)
				if (!Guide.IsVisible && InputState.IsNewButtonPress(Buttons.A, GameHelper.ControllingPlayer))
				{
                    if (!Gameplay.menu.isPaused && !isDead)
                    {
                        // v = sqrt(2·g·h) makes the jump peak at jumpHeight under constant
                        // gravity: g 20 and h 1 give about 6.32.
                        velocity.Y = (float)Math.Sqrt(gravity * 2.0f * jumpHeight);
                        onGround = false;
                    }
                }
                else
                    velocity.Y = 0.0f; // ensure that velocity is zero when we're on ground
            }

			Vector3 p = transform.Translation;
			Vector3 columnRight, columnUp, columnBackward, translate, rotate;

            columnRight = new Vector3(transform.M11, transform.M12, transform.M13);
            // Yaw is taken about world up rather than the body's up row.
            columnUp = new Vector3(0, 1, 0);
            columnBackward = new Vector3(transform.M31, transform.M32, transform.M33);

            translate = Vector3.Zero;
            rotate = Vector3.Zero;

            if (!isDead)
            {
                // Input information!
                GetInputVectors(gamepadState, out translate, out rotate);
            }

            if (rotate.X != 0)
            {
                // The ramp-up takes 0.4 s while the stick is held and the ramp-down 0.2 s. Because
                // the result is the input times a factor, letting go stops turning at once, and
                // only a new push ramps in.
                smoothMoving.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.4), true);
            }
            else
            {
                smoothMoving.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.2), false);
            }

            if (currentWeapon != Weapons.Crossbow)
            {
                // Gain is 0.6 + AimSpeed·0.1: AimSpeed 4 gives 1.0.
                rotate.X = MathHelper.SmoothStep(0f, rotate.X * (0.6f + (Main.gameSettings.AimSpeed * 0.1f)), smoothMoving.TransitionPosition);
            }
            else
            {
				// The crossbow reads the controlling player's trigger directly. Left trigger past
				// 0.5 lowers the base from 0.6 to 0.3, and the AimSpeed term shrinks as the
				// trigger rises: full trigger leaves only 0.3.
				float crossbowSensitivity = (1 - InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left) * 0.1f;

				if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left > 0.5f)
				{
					rotate.X = MathHelper.Lerp(0f, rotate.X * ((0.3f) + ((Main.gameSettings.AimSpeed) * crossbowSensitivity)), smoothMoving.TransitionPosition);
				}
				else
				{
					rotate.X = MathHelper.Lerp(0f, rotate.X * (0.6f + ((Main.gameSettings.AimSpeed) * crossbowSensitivity)), smoothMoving.TransitionPosition);
				}
            }


            if (rotate.Y != 0)
            {
                smoothMovingY.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.4), true);
            }
            else
            {
                smoothMovingY.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.2), false);
            }

			if (currentWeapon != Weapons.Crossbow)
			{
                rotate.Y = MathHelper.SmoothStep(0f, rotate.Y * (0.6f + (Main.gameSettings.AimSpeed * 0.1f)), smoothMovingY.TransitionPosition);
			}
			else
			{
				float crossbowSensitivity = (1 - InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left) * 0.1f;

				if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Triggers.Left > 0.5f)
				{
					rotate.Y = MathHelper.Lerp(0f, rotate.Y * ((0.3f) + ((Main.gameSettings.AimSpeed) * crossbowSensitivity)), smoothMovingY.TransitionPosition);
				}
				else
				{
					rotate.Y = MathHelper.Lerp(0f, rotate.Y * (0.6f + ((Main.gameSettings.AimSpeed) * crossbowSensitivity)), smoothMovingY.TransitionPosition);
				}
			}

            // Kickback is applied after this, so it still moves the pitch while paused.
            if (Gameplay.menu.isPaused)
            {
                translate = Vector3.Zero;
                rotate = Vector3.Zero;
            }

            kickbackTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.2), false);

            rotate.X -= MathHelper.SmoothStep(0f, rotateOffset, kickbackTimer.TransitionPosition);

            Vector3 newPos = p;
            newPos += columnRight * amountCameraSpeed * translate.X;
            // Backward is subtracted, so pushing the stick up moves the player forward.
            newPos -= columnBackward * amountCameraSpeed * translate.Z;
            if (isActive)
            {
                newPos.Y += (velocity.Y * elapsedSeconds);

                // The step correction is capped at 10·stepHeight per second. With stepHeight 0.3
                // at 60 fps the cap is 0.05, so an autoMoveY of 0.02 is applied whole and -0.2 is
                // applied as -0.05.
                float move = 10f * stepHeight * elapsedSeconds;

				if (autoMoveY >= 0)
				{
					if (move > autoMoveY)
						move = autoMoveY;
				}
				else
				{
					move = -move;
					if (move < autoMoveY)
						move = autoMoveY;
				}

                newPos.Y += move;
                // Cleared so that only a fresh ground hit in this Update can request the next
                // correction.
                autoMoveY = 0;
            }

            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i].isEnabled)
                if (!enemies[i].isDead)
                if (enemies[i].Position != p)
                {
                    // Enemy box: 1 unit wide and 1.6 tall, standing on the enemy position.
                    BoundingBox enemyBox = new BoundingBox(enemies[i].Position - new Vector3(0.5f, 0, 0.5f),
                                                    enemies[i].Position + new Vector3(0.5f, 1.6f, 0.5f));

                    Vector3 moveDirection = new Vector3();
                    moveDirection = newPos - p; moveDirection.Normalize();
                    // The ray starts 0.5 ahead of p, so setting the dominant horizontal axis to p
                    // + direction·distance places the player 0.5 short of the hit point on that
                    // axis.
                    Ray movementRay = new Ray(p + moveDirection * 0.5f, moveDirection);
                    float? distance = movementRay.Intersects(enemyBox);

                    if (distance != null && distance > 0.0f)
                    {
                        float x = moveDirection.X, z = moveDirection.Z;
                        if (x < 0f) { x *= -1; } if (z < 0f) { z *= -1; }
                        if (x > z) { newPos.X = p.X + moveDirection.X * distance.Value; }
                        else
                        { newPos.Z = p.Z + moveDirection.Z * distance.Value; }
                    }
                }
            }

            if (isCrouching == true)
            {
                this.box = new CollisionBox(new Vector3(-playerWidth, -playerHeight + stepHeight, -playerWidth), new Vector3(playerWidth, 0.5f, playerWidth));               
            }

            if (isCrouching == false)
            {
                this.box = new CollisionBox(new Vector3(-playerWidth, -playerHeight + stepHeight, -playerWidth), new Vector3(playerWidth, playerHeight, playerWidth));               
            }

            // Detect collision
            float collDist = 0f; Vector3 collPoint = Vector3.Zero; Vector3 collNorm = Vector3.Zero;
            // When the crouch state changed, the new box is swept upward by playerHeight to test
            // headroom. Any hit flips isCrouching back, and the box is rebuilt to match.
            if (isCrouching != lastCrouchState)
            {
                if (collisionScene.BoxIntersect(this.box, p, p + new Vector3(0.0f, playerHeight, 0), ref collDist, ref collPoint, ref collNorm))
                {
                    isCrouching = !isCrouching;
                }

                if (isCrouching == true)
                {
                    this.box = new CollisionBox(new Vector3(-playerWidth, -playerHeight + stepHeight, -playerWidth), new Vector3(playerWidth, 0.5f, playerWidth));
                }

                if (isCrouching == false)
                {
                    this.box = new CollisionBox(new Vector3(-playerWidth, -playerHeight + stepHeight, -playerWidth), new Vector3(playerWidth, playerHeight, playerWidth));
                }
            }


            // Stored after any revert, so a refused crouch change is not retested next frame.
            lastCrouchState = isCrouching;


			if (isActive)
            {
                // BoxMove writes the collision-resolved position back into newPos.
                collisionScene.BoxMove(this.box, p, newPos, 1.0f, 0.0f, 3u, ref newPos);
            }

            // No vertical change while rising means the head hit something, so the upward speed is
            // dropped.
            if (Math.Abs(newPos.Y - p.Y) < 0.0001f && velocity.Y > 0)
                velocity.Y = 0;

            // if the velocity is negative or zero, we check if we're standing on ground
            // rather than just falling.
            if (isActive && velocity.Y <= 0.0f)
                if (collisionScene.BoxIntersect(this.box, newPos, newPos + new Vector3(0f, -2 * stepHeight, 0f), 
                                                    ref collDist, ref collPoint, ref collNorm))
                {
                    // A normal with Y above 1/√2 is a slope under 45°, which counts as ground.
                    // With stepHeight 0.3, a hit at collDist 0.1 sets autoMoveY to 0.2, which the
                    // next frames apply at the capped rate.
                    if (collNorm.Y > 1.0f / (float)Math.Sqrt(2))
                    {
                        onGround = true;
                        autoMoveY = stepHeight - collDist;
                    }
                    else onGround = false;
                }
                else onGround = false;

            // orientation calculations

            upDownRot -= amountCameraSensitivity * rotate.X;
            if (upDownRot > 1.0f) upDownRot = 1.0f;
            else if (upDownRot < -1.0f) upDownRot = -1.0f;

            // Full forward stick while sprinting with no trigger gives 1·(1 + 1) = 2, so the bob
            // clock runs at twice real time.
            float thumbstickY = gamepadState.ThumbSticks.Left.Y;
            thumbstickX = gamepadState.ThumbSticks.Left.X;
            if (isDead) { thumbstickX = 0f; thumbstickY = 0f; }
            if (Gameplay.menu.isPaused) { thumbstickX = 0f; thumbstickY = 0f; }
            Speed = thumbstickY;
            if (thumbstickX < 0f) { thumbstickX *= -1; }
            if (thumbstickY < 0f) { thumbstickY *= -1; }
            thumbstickX += thumbstickY;
            thumbstickX *= (1 - gamepadState.Triggers.Left + sprintBonus);

            animSpeed = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * thumbstickX));
            bob.PulseTransition(animSpeed, TimeSpan.FromSeconds(0.7));
            // The roll swings between +0.4° and -0.4° over each 0.7 s pulse.
            float bobRollDegrees = MathHelper.SmoothStep(0.4f, -0.4f, bob.TransitionPosition);

            float bobRoll = MathHelper.ToRadians(bobRollDegrees);

            Matrix upDown, leftRight, weaponSwayY;
            if (isInverted)
            {
                upDown = Matrix.CreateFromAxisAngle(columnRight, upDownRot * -1);
            }
            else
            {
                upDown = Matrix.CreateFromAxisAngle(columnRight, upDownRot);
            }
            leftRight = Matrix.CreateFromAxisAngle(columnUp, -amountCameraSensitivity * rotate.Y);
            // Applying the change since last frame rather than the whole angle keeps the roll that
            // builds up in transform equal to the current bob angle instead of growing each frame.
            weaponSwayY = Matrix.CreateFromAxisAngle(transform.Forward, lastBobRoll - bobRoll);

            lastBobRoll = bobRoll;

            // The translation is cleared so the rotations pivot about the body's origin.
            // Orthonormalize then removes drift that builds up from repeated multiplication.
            transform.Translation = Vector3.Zero;
            transform = transform * leftRight * weaponSwayY;
            Orthonormalize(ref transform);

            WorldMatrix.Translation = Vector3.Zero;
            // Pitch is applied only to WorldMatrix, so transform, which drives movement, stays
            // level.
            WorldMatrix = transform * upDown;
            transform.Translation = newPos;

            if (isDead == false)
            {
                if (isCrouching == false)
                {
                    // Standing adds the eased headHeight; crouching ignores it and lowers the eye
                    // 0.25 below the body position.
                    newPos.Y += headHeight;
                }
                else
                {
                    newPos.Y -= 0.25f;
                }
            }
            else
                WorldMatrix = Matrix.CreateFromYawPitchRoll(0, 0, 0.50f) * WorldMatrix;

            WorldMatrix.Translation = newPos;

            // With isCamera false, ViewMatrix and the frustum keep their last values.
            if (isCamera)
            {
                ViewMatrix = Matrix.Invert(WorldMatrix);
                ViewFrustum = new BoundingFrustum(ViewMatrix * ProjectionMatrix);
            }

            this.mUp = WorldMatrix.Up;
            this.mUp.Normalize();
            this.mRight = WorldMatrix.Right;
            this.mRight.Normalize();
        }

        /// <summary>
        /// Moves only WorldMatrix: the view, the frustum and transform are left as they were, and
        /// the next Update overwrites this position.
        /// </summary>
        public void UpdatePos(Vector3 pos)
        {
            WorldMatrix.Translation = pos;
        }

        public void GetInputVectors(GamePadState gamepadState, out Vector3 translate, out Vector3 rotate)
        {
            translate = Vector3.Zero;
            rotate = Vector3.Zero;

            // Controller
            translate.X = gamepadState.ThumbSticks.Left.X;
            translate.Y = 0;
            translate.Z = gamepadState.ThumbSticks.Left.Y;

            // Right-stick up gives a negative X, which Update subtracts from upDownRot, raising
            // the pitch unless isInverted.
            rotate.X = -gamepadState.ThumbSticks.Right.Y;
            rotate.Y = gamepadState.ThumbSticks.Right.X;
            rotate.Z = 0;

            // Values within ±0.00001 are snapped to 0 so the smoothing timers treat them as no
            // input.
            if (rotate.X < 0.00001f && rotate.X > -0.00001f)
            {
                rotate.X = 0;
            }

            if (rotate.Y < 0.00001f && rotate.Y > -0.00001f)
            {
                rotate.Y = 0;
            }
            if (rotate.Z < 0.00001f && rotate.Z > -0.00001f)
            {
                rotate.Z = 0;
            }
        }

        /// <summary>
        /// Order matters: backward is rebuilt from right × up, up from backward × right, and right
        /// from up × backward. Right keeps its direction, and up becomes its part perpendicular to
        /// right.
        /// </summary>
        public void Orthonormalize(ref Matrix m)
        {
            Vector3 X = new Vector3(m.M11, m.M12, m.M13);
            Vector3 Y = new Vector3(m.M21, m.M22, m.M23);
            Vector3 Z = new Vector3(m.M31, m.M32, m.M33);

            Z = Vector3.Normalize(Vector3.Cross(X, Y));
            Y = Vector3.Normalize(Vector3.Cross(Z, X));
            X = Vector3.Normalize(Vector3.Cross(Y, Z));

            m.M11 = X.X; m.M12 = X.Y; m.M13 = X.Z;
            m.M21 = Y.X; m.M22 = Y.Y; m.M23 = Y.Z;
            m.M31 = Z.X; m.M32 = Z.Y; m.M33 = Z.Z;
        }
        #endregion
    }

}
