/*
 * Drives the player's own avatar in the first-person view. It builds an avatar renderer from a
 * random, raw-byte or gamer description and plays a single standing animation. Each frame it bends
 * the neck bones for health, jumping and gamepad input, then caches world-space bone matrices.
 * LoadContent must run before Update, because it fills finalBoneTransforms, bonesWorldSpace and
 * neckBone, which Update indexes. UpdateMouth runs from Update only while the renderer is Ready
 * and rebuilds customExpression every 0.15 s; Draw hands that expression and finalBoneTransforms
 * to the renderer. Gamer avatars arrive asynchronously through GetGamersAvatar and its callback,
 * which replaces the renderer and publishes the description bytes on Main.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

using LGSE.Helpers;
using FPS;
using FPS.Entities;

namespace FPS.Avatars
{
    class BasicAvatar : Entity
    {
        /// <summary>
        /// Read through avatarDescription, so it throws if used before LoadContent, LoadAvatar or
        /// the gamer callback has set a description.
        /// </summary>
        public float Height { get { return avatarDescription.Height; } }



        // avatar description - loaded from file using network session 
        AvatarDescription avatarDescription;
        // used to draw avatar
        AvatarRenderer avatarRenderer;
        // avatar
        AvatarAnimation avatarAnimation;
        // default avatar expression - the lip sync's default expression
        AvatarExpression customExpression = new AvatarExpression();
        // initializes the expression to defaults of 0.

        // is client talking..
        public bool isTalking;
        // Random value for lipsync
        float mouthTimer;

        /// <summary>
        /// When false, Update and Draw return at once and leave the last pose and expression
        /// untouched.
        /// </summary>
        public bool isEnabled = true;

        /// <summary>
        /// Holds one animation, and index 0 is the only pose source Update reads.
        /// </summary>
        private IAvatarAnimation[] animations;

        /// <summary>
        /// Multiplies the elapsed ticks before they reach the animation; for example, 0.5 turns a
        /// 16.7 ms frame into about 8.3 ms of animation time.
        /// </summary>
        private float AnimSpeed = 1.0f;
        private bool LoopAnimation = true;

        /// <summary>
        /// Carries the chosen eye state across mouth ticks and selects the eyebrows and mouth in
        /// UpdateMouth's switch. UpdateMouth can set it to LookDown or Sad, and nothing in this
        /// class sets it back, so it keeps that value until other code assigns it.
        /// </summary>
        public AvatarEye eyes;

        /// <summary>
        /// The pose passed to the renderer: the animation's local bone transforms with the neck
        /// adjustments layered on top.
        /// </summary>
        List<Matrix> finalBoneTransforms;
        /// <summary>
        /// Indices of the neck bone and the bones found under it, computed once in LoadContent from
        /// the renderer's parent list.
        /// </summary>
        List<int> neckBone;
        /// <summary>
        /// One world-space matrix per bone, written by BonesToWorldSpace only on frames when the
        /// renderer is Ready, so it holds identity matrices until then.
        /// </summary>
        public List<Matrix> bonesWorldSpace;

        public void LoadContent(ContentManager content)
        {

            // Creates the renderer first, because FindInfluencedBones below reads its ParentBones.
            LoadRandomAvatar();

            //Player animations
            animations = new IAvatarAnimation[1];
            // Update copies its pose each frame from this Stand0 entry at index 0.
            animations[0] = new AvatarAnimation(AvatarAnimationPreset.Stand0);

            neckBone = FindInfluencedBones(AvatarBone.Neck, avatarRenderer.ParentBones);


            // One matrix per bone of the avatar skeleton; the copy loop in Update indexes by this
            // count.
            finalBoneTransforms = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                finalBoneTransforms.Add(Matrix.Identity);
            }

            // Starts at identity for each bone, so readers get valid matrices before the first
            // Ready frame.
            bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                bonesWorldSpace.Add(Matrix.Identity);
            }
        }

        /// <summary>
        /// Places the renderer, then advances the animation and face while the renderer is Ready.
        /// It then layers neck tilts onto the copied pose and, when Ready, rebuilds the world-space
        /// bones. Health is read on a 0 to 100 scale for the tilt.
        /// </summary>
        public void Update(GameTime gameTime, Matrix projection, Matrix view, int Health, bool isDead)
        {
            if (!isEnabled)
                return;

            if (avatarRenderer == null)
                return;

            // With row vectors the order is: scale, then yaw from Rotation.Y only (pitch and roll
            // fixed at zero), then the move to Position.
            avatarRenderer.World = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, 0, 0) * Matrix.CreateTranslation(Position);
            avatarRenderer.Projection = projection;
            avatarRenderer.View = view;

            // check to see if avatar was loaded
            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                // animate the bones
                TimeSpan newTime = new TimeSpan((long)((gameTime.ElapsedGameTime.Ticks) * AnimSpeed));
                // While dead the animation clock stops, so the copy below keeps reproducing the
                // last pose it reached.
                if(!isDead)
                    animations[0].Update(newTime, LoopAnimation);

                // The face updates only on Ready frames, so mouthTimer does not build up while the
                // avatar is still loading.
                UpdateMouth(gameTime,Health,isDead);
            }


            // Runs even before the renderer is Ready. The neck edits below start from this fresh
            // copy every frame, so tilts never accumulate across frames.
            for (int i = 0; i < finalBoneTransforms.Count; i++)
                finalBoneTransforms[i] = animations[0].BoneTransforms[i];

            // look up
            if (GameHelper.ControllingPlayer != null)
            {
                // Health 100 gives 0°, 50 gives 7° and 0 gives 14°; Lerp does not clamp, so a
                // Health of 120 gives −2.8°.
                float neckTiltDegrees = MathHelper.Lerp(14, 0, Health / 100f);

                // Every bone in the neck's influenced list gets the same rotations.
                for (int i = 0; i < neckBone.Count; i++)
                {
                    // Each of these three branches restarts from the animation transform, so when
                    // several hold, the later one wins: trigger over left stick, left stick over
                    // jump.
                    if (!Main.FPSCamera.onGround)
                    {
                        // The jump, left stick and trigger tilts are each kept under the health
                        // tilt below, and only the death tilt replaces them.
                        finalBoneTransforms[neckBone[i]] = animations[0].BoneTransforms[neckBone[i]] * Matrix.CreateRotationX(MathHelper.ToRadians(-5));
                    }
                    // ControllingPlayer's PlayerIndex value picks the entry in the gamepad state
                    // array.
                    if(LGSE.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].IsButtonDown(Buttons.LeftStick))
                    {
                        finalBoneTransforms[neckBone[i]] = animations[0].BoneTransforms[neckBone[i]] * Matrix.CreateRotationX(MathHelper.ToRadians(3));
                    }
                    // A trigger pulled past a quarter of its travel counts as pressed, the same
                    // threshold UpdateMouth uses.
                    if (LGSE.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left > .25f)
                    {
                        finalBoneTransforms[neckBone[i]] = animations[0].BoneTransforms[neckBone[i]] * Matrix.CreateRotationZ(MathHelper.ToRadians(5));
                    }
                    // Adds to any tilt above, so the head tilt set every frame includes the
                    // health angle unless dead.
                    finalBoneTransforms[neckBone[i]] = finalBoneTransforms[neckBone[i]] * Matrix.CreateRotationX(MathHelper.ToRadians(neckTiltDegrees));

                    // Applied last and rebuilt from the animation transform, so it discards both
                    // the input tilts and the health tilt.
                    if (isDead)
                    {
                        finalBoneTransforms[neckBone[i]] = animations[0].BoneTransforms[neckBone[i]] * Matrix.CreateRotationX(MathHelper.ToRadians(20.0f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(10.0f));
                    }
                }
            }


            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                // Only on Ready frames, since BonesToWorldSpace reads the renderer's BindPose and
                // ParentBones.
                BonesToWorldSpace(avatarRenderer, finalBoneTransforms, bonesWorldSpace);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isEnabled)
                return;

            if (avatarRenderer == null)
                return;
            // Any exception thrown by the renderer's Draw is caught and dropped, so the frame goes
            // on without the avatar.
            try
            {
                avatarRenderer.Draw(finalBoneTransforms, customExpression);
            }
            catch { }
        }

        /// <summary>
        /// The old renderer is disposed and the field nulled first. If building the new description
        /// or renderer throws, the field stays null and Update and Draw return early.
        /// </summary>
        public void LoadAvatar(byte[] description)
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }

            avatarDescription = new AvatarDescription(description);
            // initialize avatar renderer for this avatar
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
        }


        // Jumps the mouth structure between different expressions
        public void UpdateMouth(GameTime gameTime, int Health, bool isDead)
        {
            // increment the mouth timer by the time elapsed
            mouthTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // check..
            if (mouthTimer > 0.15f)
            {
                // random
                mouthTimer = 0;

                // eyes (blink)
                int blink = GameHelper.Random.Next(40);
                // Next(7) gives 0 to 6, one value for each mouth in the talking block below. The
                // Next(40) above blinks only on 7, a 1 in 40 chance per 0.15 s tick.
                int mouth = GameHelper.Random.Next(7);


                // Each tick starts from a neutral mouth. Later steps override it in this order:
                // eye-state switch, gamepad, airborne, talking, dead.
                customExpression.Mouth = AvatarMouth.Neutral;

                // A blink replaces the eyes for this tick only; the eyes field keeps its value.
                if (blink == 7)
                {
                    customExpression.LeftEye = AvatarEye.Blink;
                    customExpression.RightEye = AvatarEye.Blink;

                }
                else
                {
                    // Being airborne switches the persistent eye state to LookDown before it is
                    // copied onto both eyes.
                    if (!Main.FPSCamera.onGround)
                    {
                        eyes = AvatarEye.LookDown;
                    }
                        customExpression.LeftEye = eyes;
                        customExpression.RightEye = eyes;
                }

                

                //Defaults
                customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                // This runs after the eyes were copied, so a Sad eye reaches LeftEye and RightEye
                // on the next tick. In this tick it only picks the Sad eyebrows and mouth through
                // the switch below.
                if (Health < 35)
                {
                    eyes = AvatarEye.Sad;
                }

                // Maps the eye state to eyebrows and, for some states, a mouth; states that set no
                // mouth here keep the neutral mouth from above.
                switch (eyes)
                {
                    case AvatarEye.Angry:
                        customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                        customExpression.RightEyebrow = AvatarEyebrow.Angry;
                        customExpression.Mouth = AvatarMouth.Angry;
                        break;

                    case AvatarEye.Blink:
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.Confused:
                        customExpression.LeftEyebrow = AvatarEyebrow.Confused;
                        customExpression.RightEyebrow = AvatarEyebrow.Confused;
                        customExpression.Mouth = AvatarMouth.Confused;
                        break;

                    case AvatarEye.Happy:
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                        customExpression.Mouth = AvatarMouth.Happy;
                        break;

                    case AvatarEye.Laughing:
                        customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                        customExpression.RightEyebrow = AvatarEyebrow.Raised;
                        customExpression.Mouth = AvatarMouth.Laughing;
                        break;

                    //While looking from above
                    case AvatarEye.LookDown:
                        customExpression.LeftEyebrow = AvatarEyebrow.Sad;
                        customExpression.RightEyebrow = AvatarEyebrow.Sad;
                        break;

                    case AvatarEye.LookLeft:
                        customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                        customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.LookRight:
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.RightEyebrow = AvatarEyebrow.Raised;
                        break;

                    case AvatarEye.LookUp:
                        customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                        customExpression.RightEyebrow = AvatarEyebrow.Raised;
                        break;

                    case AvatarEye.Neutral:
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.Sad:
                        customExpression.LeftEyebrow = AvatarEyebrow.Sad;
                        customExpression.RightEyebrow = AvatarEyebrow.Sad;
                        customExpression.Mouth = AvatarMouth.Sad;
                        break;

                    case AvatarEye.Shocked:
                        customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                        customExpression.RightEyebrow = AvatarEyebrow.Raised;
                        customExpression.Mouth = AvatarMouth.Shocked;
                        break;

                    case AvatarEye.Sleepy:
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.Surprised:
                        customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                        customExpression.RightEyebrow = AvatarEyebrow.Raised;
                        break;
                };


                //Change the face while the left stick or the left trigger is pressed
                if (GameHelper.ControllingPlayer != null)
                {
                    // The left stick swaps the mouth, and the trigger winks by blinking only the
                    // left eye. Update applies neck tilts for these same inputs.
                    if (LGSE.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].IsButtonDown(Buttons.LeftStick))
                    {
                        customExpression.Mouth = AvatarMouth.PhoneticEe;
                    }
    
                    if (LGSE.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left > .25f)
                    {
                        customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                        customExpression.LeftEye = AvatarEye.Blink;
                        customExpression.Mouth = AvatarMouth.Confused;
                    }
                
                }


                // The airborne face overrides the gamepad faces set just above.
                if (!Main.FPSCamera.onGround)
                {
                    customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                    customExpression.RightEyebrow = AvatarEyebrow.Raised;
                    customExpression.Mouth = AvatarMouth.Shocked;
                }


                // check is talking flag
                if (isTalking)
                {
                    // The mouth is picked at random only while talking; otherwise it keeps
                    // whatever the earlier steps chose.
                    if (mouth == 0)
                        customExpression.Mouth = AvatarMouth.PhoneticAi;

                    if (mouth == 1)
                        customExpression.Mouth = AvatarMouth.Neutral;

                    if (mouth == 2)
                        customExpression.Mouth = AvatarMouth.PhoneticDth;

                    if (mouth == 3)
                        customExpression.Mouth = AvatarMouth.PhoneticEe;

                    if (mouth == 4)
                        customExpression.Mouth = AvatarMouth.PhoneticL;

                    if (mouth == 5)
                        customExpression.Mouth = AvatarMouth.Surprised;

                    if (mouth == 6)
                        customExpression.Mouth = AvatarMouth.PhoneticFv;


                }

                // This is the last step, so a dead avatar always shows closed eyes, sad eyebrows
                // and a sad mouth, whatever the input or talking state.
                if (isDead)
                {
                    customExpression.LeftEyebrow = AvatarEyebrow.Sad;
                    customExpression.RightEyebrow = AvatarEyebrow.Sad;
                    customExpression.LeftEye = AvatarEye.Blink;
                    customExpression.RightEye = AvatarEye.Blink;
                    customExpression.Mouth = AvatarMouth.Sad;
                }

            }
        }



        /// <summary>
        /// A null gamer leaves the current avatar as it is. Otherwise the description is fetched
        /// asynchronously and passed to LoadAvatarDescription.
        /// </summary>
        public void GetGamersAvatar(SignedInGamer gamer)
        {
            if (gamer != null)
            {
                AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
            }
        }

        private void LoadAvatarDescription(IAsyncResult result)
        {
            AvatarDescription newAvatarDescription = AvatarDescription.EndGetFromGamer(result);

            // The renderer is rebuilt only when the fetched description differs from the current
            // one under the != operator.
            if (avatarDescription != newAvatarDescription)
            {

                // save the new avatar and create a new renderer
                avatarDescription = newAvatarDescription;

                // An invalid description is stored first, then replaced by a random one inside
                // LoadRandomAvatar.
                if (avatarDescription.IsValid)
                {
                    // initialize avatar renderer 
                    if (avatarRenderer != null)
                        avatarRenderer.Dispose();
                    avatarRenderer = new AvatarRenderer(avatarDescription, true);
                }
                else
                {
                    // if the new avatar is invalid (e.g. they don't have an avatar) load a random one
                    LoadRandomAvatar();
                }

            }

            // Runs whether or not the avatar changed. It publishes the fetched description's bytes
            // even when a random avatar was loaded in its place.
            Main.AvatarDescription = newAvatarDescription.Description;
        }

        /// <summary>
        /// Reached from LoadContent and from the invalid-gamer path. The old renderer is disposed
        /// before its replacement is assigned.
        /// </summary>
        public void LoadRandomAvatar()
        {

            // generate random avatar description
            avatarDescription = AvatarDescription.CreateRandom();
            // initialize avatar renderer for this avatar, in place of the one before
            if (avatarRenderer != null)
                avatarRenderer.Dispose();
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
            // load the standing animation for avatar
            avatarAnimation = new AvatarAnimation(AvatarAnimationPreset.Stand3);
            
        }

        /// <summary>
        /// Makes one forward pass from the given bone: every later bone whose parent is already in
        /// the list joins it. The result is the bone plus its descendants, as long as every
        /// parent's index is lower than its children's. For example, if bone 12 hangs off the neck
        /// and bone 15 hangs off bone 12, both are added.
        /// </summary>
        List<int> FindInfluencedBones(AvatarBone avatarBone, ReadOnlyCollection<int> parentBones)
        {
            List<int> influencedBones = new List<int>();

            // add the initial bone
            influencedBones.Add((int)avatarBone);

            int firstCandidateBone = influencedBones[0] + 1;
            for (int boneIndex = firstCandidateBone; boneIndex < parentBones.Count; ++boneIndex)
            {
                if (influencedBones.Contains(parentBones[boneIndex]))
                {
                    influencedBones.Add(boneIndex);
                }
            }

            return influencedBones;
        }

        /// <summary>
        /// Sets each bone's world matrix to its local transform × bind pose × the parent's world
        /// matrix, in index order. A parent's entry must already be filled when its child is
        /// reached, which holds when parents come before children.
        /// </summary>
        static void BonesToWorldSpace(AvatarRenderer renderer, IList<Matrix> bones, List<Matrix> boneToUpdate)
        {
            IList<Matrix> bindPose = renderer.BindPose;
            IList<int> parentBones = renderer.ParentBones;

            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                Matrix parentTransform;
                // check to if the parent bone is bone
                // -1 value denotes non valid bone
                if (parentBones[i] != -1)
                {
                    // Reads the parent's value computed earlier in this same loop for this frame.
                    parentTransform = boneToUpdate[parentBones[i]];
                }
                // if parent bone is invalid use the world space transform for this avatar
                else
                {
                    // Root bones (parent −1) attach to the avatar's world matrix set in Update.
                    parentTransform = renderer.World;
                }



                boneToUpdate[i] = Matrix.Multiply(Matrix.Multiply(bones[i], bindPose[i]), parentTransform);
            }
        }
    }
}
