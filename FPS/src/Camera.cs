/*
 * Keeps a first-person camera as a position plus right, up and look axes, and turns them into
 * view, view-projection and frustum values each frame. Callers set the lens with SetLens and can
 * place the camera with LookAt or Place. Update lets the animation move the camera, applies the
 * controlling player's keyboard and gamepad input through Walk, Strafe, Pitch and Yaw, and ends in
 * BuildView. Look points from the target back toward the eye, so moving toward what is seen takes
 * negative Walk units. The axes may drift or lose unit length between frames, and BuildView
 * re-orthonormalizes them before it builds the matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using LGSE.Globals;
using LGSE.Helpers;

namespace FPS
{
    /// <summary>
    /// The constructor leaves ViewMatrix, ViewProj and Frustum at identity; they hold real values
    /// only after BuildView runs, which Update does at its end.
    /// </summary>
    public sealed class Camera
    {
        // Our view matrix
        public Matrix ViewMatrix;
        // Our perspective matrix
        public Matrix ProjectionMatrix;
        // The combined matrices: viewmatrix x projectionmatrix
        public Matrix ViewProj;

        // Our frustum
        public BoundingFrustum Frustum = new BoundingFrustum(Matrix.Identity);

        /// <summary>
        /// When it holds at least one entry, Update lets it overwrite Position and Look and then
        /// rebuilds the axes from them with Place.
        /// </summary>
        public AnimationStudio Animation = new AnimationStudio();

        //========================================================
        //  Used to create perspective
        //========================================================
        private float mFieldOfView;
        /// <summary>
        /// These are only recorded by SetLens; until it is called they stay zero and the projection
        /// stays identity.
        /// </summary>
        private float mAspect;
        private float mNearZ;
        private float mFarZ;

        //========================================================
        //  Our vectors
        //========================================================
        private Vector3 mRight;
        private Vector3 mUp;

        //========================================================
        //  Our cameras position and the look vector
        //========================================================
        public Vector3 Position;
        public Vector3 Look;

        /// <summary>
        /// Keyboard speed in world units per millisecond: at about 16.7 ms per frame, a held W key
        /// moves 7 × 16.7 ≈ 117 units.
        /// </summary>
        private float mCameraVelocity = 7.0f;

        //========================================================
        //  Variables for mouse movement
        //========================================================
        private float mDeltaX;
        /// <summary>
        /// Deltas are stored as last minus current, so moving the cursor right or down gives
        /// negative values.
        /// </summary>
        private float mDeltaY;
        /// <summary>
        /// Starts at zero, so the first UpdateMouse call measures from the screen origin to the
        /// current cursor.
        /// </summary>
        private float mLastMouseX;
        private float mLastMouseY;

        //========================================================
        //  FOV-Property
        //========================================================
        public float FOV
        {
            get
            {
                return mFieldOfView;
            }
        }

        //========================================================
        //  Aspect Ratio-Property
        //========================================================
        public float Aspect
        {
            get
            {
                return mAspect;
            }
        }

        //========================================================
        //  NearZ-Property
        //========================================================
        public float NearZ
        {
            get
            {
                return mNearZ;
            }
        }

        //========================================================
        //  FarZ-Property
        //========================================================
        public float FarZ
        {
            get
            {
                return mFarZ;
            }
        }

        /// <summary>
        /// Blocks keyboard and gamepad movement in Update; animation and BuildView still run.
        /// </summary>
        public bool isStatic = false;

        //========================================================
        //  Right-Property
        //========================================================
        public Vector3 Right
        {
            get
            {
                return mRight;
            }
            set
            {
                mRight = value;
            }
        }

        //========================================================
        //  UP-Property
        //========================================================
        public Vector3 Up
        {
            get
            {
                return mUp;
            }
            set
            {
                mUp = value;
            }
        }

        public Vector3 Forward;

        //========================================================
        //  Constructors
        //========================================================
        public Camera()
        {
            // Default axes are right +X, up +Y and look +Z, which already satisfy up = look ×
            // right as BuildView expects.
            ViewMatrix = Matrix.Identity;
            ProjectionMatrix = Matrix.Identity;
            ViewProj = Matrix.Identity;

            mFieldOfView = 0.0f;
            mAspect = 0.0f;
            mNearZ = 0.0f;
            mFarZ = 0.0f;

            Position = new Vector3(0.0f, 0.0f, 0.0f);
            mRight = new Vector3(1.0f, 0.0f, 0.0f);
            mUp = new Vector3(0.0f, 1.0f, 0.0f);
            Look = new Vector3(0.0f, 0.0f, 1.0f);

            mDeltaX = 0.0f;
            mDeltaY = 0.0f;
            mLastMouseX = 0.0f;
            mLastMouseY = 0.0f;
        }

        /// <summary>
        /// Copies matrices, lens values, position and axes. The animation, mouse tracking, isStatic
        /// and frustum keep fresh defaults, so the frustum stays identity until BuildView.
        /// </summary>
        public Camera(Camera camera)
        {
            ViewMatrix = camera.ViewMatrix;
            ProjectionMatrix = camera.ProjectionMatrix;
            ViewProj = camera.ViewProj;

            mFieldOfView = camera.FOV;
            mAspect = camera.Aspect;
            mNearZ = camera.NearZ;
            mFarZ = camera.FarZ;

            Position = camera.Position;
            mRight = camera.Right;
            mUp = camera.Up;
            Look = camera.Look;
        }

        //========================================================
        //  Look at method
        //========================================================
        public void LookAt(Vector3 pos, Vector3 target, Vector3 up)
        {
            // Look is eye minus target, pointing away from what is viewed, which matches the
            // negative-z viewing direction of the right-handed perspective from SetLens.
            Vector3 mLook = pos - target;
            mLook = Vector3.Normalize(mLook);

            // Neither cross product is normalized here when up is not perpendicular to look;
            // BuildView normalizes them later.
            Vector3 mRight = Vector3.Cross(up, mLook);
            Vector3 mUp = Vector3.Cross(mLook, mRight);

            Position = pos;
            this.mRight = mRight;
            this.mUp = mUp;
            Look = mLook;
        }

        /// <summary>
        /// Reorients toward target and reuses the current up or right axis as reference, so no up
        /// vector has to be passed.
        /// </summary>
        public void LookAt(Vector3 pos, Vector3 target)
        {
            Vector3 L = pos - target;
            L = Vector3.Normalize(L);

            Vector3 R, U;

            // Cross products with a near-parallel vector shrink toward zero, so the current up is
            // used only when it lies more than 60 degrees from the new look (|cos| < 0.5).
            // Example: looking straight down gives L = (0,1,0), its dot with up (0,1,0) is 1, and
            // the right-axis branch runs.
            if (Math.Abs(Vector3.Dot(mUp, L)) < 0.5f)
            {
                R = Vector3.Cross(mUp, L);
                U = Vector3.Cross(L, R);
            }
            else
            {
                // U = L × right and R = U × L keep the same handedness as the other branch and as
                // BuildView.
                U = Vector3.Cross(L, mRight);
                R = Vector3.Cross(U, L);
            }

            Position = pos;
            mRight = R;
            mUp = U;
            Look = L;
        }

        //========================================================
        //  Sets up our perspective matrix
        //========================================================
        public void SetLens(float fov, float aspect, float nearZ, float farZ)
        {
            // The projection is built once here and reused by every later BuildView.
            mFieldOfView = fov;
            mAspect = aspect;
            mNearZ = nearZ;
            mFarZ = farZ;

            ProjectionMatrix =
                Matrix.CreatePerspectiveFieldOfView(fov, aspect, nearZ, farZ);
        }

        //========================================================
        //  Move our camera in a random place in the world
        //========================================================
        public void Place(Vector3 pos, Vector3 look, Vector3 up)
        {
            // Unlike LookAt, look is a direction, not a target. Up is only normalized, not made
            // perpendicular to look; BuildView does that later.
            Vector3 L = look;
            L.Normalize();

            Vector3 U = up;
            U.Normalize();

            Vector3 R = Vector3.Cross(U, L);
            R.Normalize();

            // Negating up × look gives look × up. Example from Update: look (0,0,1) and up
            // (0,-1,0) give up × look = (-1,0,0), so right becomes (1,0,0), and BuildView then
            // derives up = look × right = (0,1,0).
            R = Vector3.Multiply(R, -1);

            Position = pos;
            mRight = R;
            mUp = U;
            Look = L;
        }

        //========================================================
        //  Moves the camera forward or backwards
        //========================================================
        public void Walk(float units)
        {
            // Update passes negative units for W because Look points away from the viewed scene.
            Position += this.Look * units;
        }

        //========================================================
        //  Moves the camera up or down relative to itself
        //========================================================
        public void Fly(float units)
        {
            Position += this.mUp * units;
        }

        //========================================================
        //  Strafes the camera left or right relative to itself
        //========================================================
        public void Strafe(float units)
        {
            // The Y part of right is dropped so strafing never changes height; the step length
            // equals units only while right lies in the horizontal plane.
            Position += new Vector3(mRight.X, 0, mRight.Z) * units;
        }

        //========================================================
        //  Pitches the camera regarldless of its current pitch
        //========================================================
        public void Pitch(float angle)
        {
            // Rotates up and look about the current right axis, so the tilt follows where the
            // camera faces, and right itself is unchanged.
            Matrix R = Matrix.CreateFromAxisAngle(this.mRight, angle);

            mUp = Vector3.Transform(mUp, R);
            this.Look = Vector3.Transform(Look, R);
        }

        //========================================================
        //  yaws the camera regarldless of its current yaw
        //========================================================
        public void Yaw(float angle)
        {
            // Turns about world Y rather than the camera's up, so right stays horizontal if it
            // starts horizontal; up is recomputed by BuildView.
            Matrix R = Matrix.CreateRotationY(angle);

            this.mRight = Vector3.Transform(mRight, (R));
            Look = Vector3.Transform(Look, R);
        }

        /// <summary>
        /// Turns cursor movement since the previous call into yaw and pitch, with units as radians
        /// per pixel. Example: the cursor moving from x 400 to 410 gives delta -10, and with units
        /// 0.002 the camera yaws by -0.02 radians.
        /// </summary>
        public void UpdateMouse(MouseState state, float units)
        {
            mDeltaX = mLastMouseX - state.X;
            mDeltaY = mLastMouseY - state.Y;

            mLastMouseX = state.X;
            mLastMouseY = state.Y;

            Yaw(mDeltaX * units);
            Pitch(mDeltaY * units);
        }

        public void Update(GameTime gameTime)
        {
            // Milliseconds, not seconds, so every rate below is per millisecond.
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            //========================================================
            //  Create our new view matrix
            //========================================================

            if (Animation.Count > 0)
            {
                // Animation writes the new position and look through ref, and Place rebuilds right
                // and up around that look.
                Animation.Update(gameTime, ref Position, ref Look);
                Place(Position, Look, new Vector3(0, -1, 0));
            }

            // ControllingPlayer is nullable. Without it, or while static, only animation and
            // BuildView run. Its index, cast to int, selects that player's entry in the input
            // state arrays.
            if (GameHelper.ControllingPlayer != null && !isStatic)
            {
                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer.Value].IsKeyDown(Keys.W))
                {
                    Walk(-mCameraVelocity * timeDelta);
                }

                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer.Value].IsKeyDown(Keys.S))
                {
                    Walk(mCameraVelocity * timeDelta);
                }

                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer.Value].IsKeyDown(Keys.A))
                {
                    Strafe(-mCameraVelocity * timeDelta);
                }

                if (InputState.CurrentKeyboardStates[(int)GameHelper.ControllingPlayer.Value].IsKeyDown(Keys.D))
                {
                    Strafe(mCameraVelocity * timeDelta);
                }

                // Stick values run from -1 to 1, so at 16 ms a full right-stick tilt turns 0.016
                // radians and a full left-stick tilt moves 0.16 units. Walk is negated so pushing
                // the stick forward matches W.
                Pitch(InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y * timeDelta * 0.001f);
                Yaw(-InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.X * timeDelta * 0.001f);
                Walk(-InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y * timeDelta * 0.01f);
                Strafe(InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.X * timeDelta * 0.01f);
            }

            BuildView();
        }

        /// <summary>
        /// Rebuilds an orthonormal basis with look fixed, up from look × right and right from up ×
        /// look. This removes drift and the unnormalized results of LookAt and Place. SetLens must
        /// have run for ViewProj and Frustum to include a projection.
        /// </summary>
        public void BuildView()
        {
            Look.Normalize();

            mUp = Vector3.Cross(this.Look, this.mRight);
            mUp.Normalize();

            mRight = Vector3.Cross(mUp, Look);
            mRight.Normalize();

            // Translation is minus the eye's coordinate along each axis, so transforming Position
            // gives the origin.
            float x = -Vector3.Dot(mRight, this.Position);
            float y = -Vector3.Dot(mUp, this.Position);
            float z = -Vector3.Dot(Look, this.Position);

            // XNA multiplies row vectors, so the axes fill the first three columns and the
            // translation fills the fourth row.
            ViewMatrix.M11 = mRight.X;
            ViewMatrix.M21 = mRight.Y;
            ViewMatrix.M31 = mRight.Z;
            ViewMatrix.M41 = x;

            ViewMatrix.M12 = mUp.X;
            ViewMatrix.M22 = mUp.Y;
            ViewMatrix.M32 = mUp.Z;
            ViewMatrix.M42 = y;

            ViewMatrix.M13 = Look.X;
            ViewMatrix.M23 = Look.Y;
            ViewMatrix.M33 = Look.Z;
            ViewMatrix.M43 = z;

            ViewMatrix.M14 = 0.0f;
            ViewMatrix.M24 = 0.0f;
            ViewMatrix.M34 = 0.0f;
            ViewMatrix.M44 = 1.0f;

            // Row-vector order applies the view first and then the projection. A new frustum is
            // built from the combined matrix on every call.
            ViewProj = ViewMatrix * ProjectionMatrix;
            this.Frustum = new BoundingFrustum(ViewProj);
        }
    }
}
