/*
 * Drives one other player's avatar in the match. LoadContent builds a random avatar, its
 * animations, gun meshes, sounds and a private FPSCamera. Each Update feeds the externally set
 * thumbsticks into that camera as a synthetic gamepad, copies the camera position into Position,
 * and picks and blends leg and upper-body animations into one bone pose. It then derives
 * world-space bones and the hit volumes from that pose. Draw renders the avatar and the held gun
 * from the world bones that Update left behind. LoadContent must run before Update or Draw,
 * because the bone lists, camera and blended players are only created there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

using CustomAvatarAnimation;
using BoxCollider;
using LGSE.Helpers;

using FPS.Avatars;
using System.Collections.ObjectModel;

namespace FPS.Entities
{
    /// <summary>
    /// Avatar-rendered opponent built on Player; reads inherited state such as Position, Rotation,
    /// Health, Weapon, isDead and isVisible, and sets Position from its own camera.
    /// </summary>
    public sealed class Enemy : Player
    {
        AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        /// <summary>
        /// One expression object, rewritten in place by UpdateMouth and handed to the renderer on
        /// every Draw.
        /// </summary>
        AvatarExpression expression = new AvatarExpression();

        /// <summary>
        /// True only for a Male body type; any other body type returns false.
        /// </summary>
        public bool isMale
        {
            get
            {
                if (avatarDescription.BodyType == AvatarBodyType.Male)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// While false, Update and Draw return at once, so nothing moves, animates or renders.
        /// </summary>
        public bool isEnabled;

        /// <summary>
        /// Four gun meshes are loaded and updated every frame, but Draw renders only the one
        /// matching the inherited Weapon.
        /// </summary>
        ModelEntity handGunMesh = new ModelEntity("Avatars/HandGunMesh");
        ModelEntity uziGunMesh = new ModelEntity("Avatars/UzziGunMesh");
        ModelEntity shotgunMesh = new ModelEntity("Avatars/ShotGunMesh");
        ModelEntity crossbowMesh = new ModelEntity("Avatars/CrossBowMesh");

        /// <summary>
        /// Values are cast to int to index animations, so their order must match the ten slots
        /// LoadContent fills.
        /// </summary>
        public enum AnimationType
        {
            Idle,
            Faint,
            Run,
            Walk,
            Shoot,
            Crawl,
            Handgun,
            Uzi,
            Shotgun,
            Crossbow,
        }
        IAvatarAnimation[] animations;

        /// <summary>
        /// Two blended players: the legs pose drives every bone, then the upper pose overwrites the
        /// BackLower subtree.
        /// </summary>
        AvatarBlendedAnimation blendedUpperAnimation;
        AvatarBlendedAnimation blendedLegsAnimation;

        /// <summary>
        /// Both start as Walk even though the blended players start on Idle and Handgun, so a
        /// request for Walk is ignored until another type has been played.
        /// </summary>
        public AnimationType currentType = AnimationType.Walk;
        public AnimationType currentUpperBodyType = AnimationType.Walk;

        /// <summary>
        /// Index of BackLower plus every bone beneath it, filled once in LoadContent.
        /// </summary>
        List<int> backBone;
        /// <summary>
        /// The constructor argument is only capacity; LoadContent adds BoneCount identity entries
        /// so Update can assign by index.
        /// </summary>
        List<Matrix> finalBoneTransforms = new List<Matrix>(AvatarRenderer.BoneCount);

        /// <summary>
        /// Passed to the blended players' Update each frame and set by the last Play call for that
        /// half of the body.
        /// </summary>
        public bool loopLegsAnimation = true;
        public bool loopUpperAnimation = true;

        /// <summary>
        /// Rebuilt each Ready frame: the box is a 0.4 by 0.4 footprint around Position, and the
        /// sphere follows bone 19 with radius 0.2.
        /// </summary>
        public BoundingBox BodyBoundingBox = new BoundingBox();
        public BoundingSphere HeadCollisionSphere = new BoundingSphere();

        public bool animFinished;

        /// <summary>
        /// The matrices, in world space, for all the avatar's bones.
        /// </summary>
        public List<Matrix> bonesWorldSpace;

        /// <summary>
        /// Speed of the local player.
        /// </summary>
        public float Speed = 1f;

        /// <summary>
        /// Set from outside. The left stick drives camera movement, animation speed, leg twist and
        /// footstep rate; the right stick goes only to the camera.
        /// </summary>
        public Vector2 LeftThumbstick = new Vector2();
        public Vector2 RightThumbstick = new Vector2();

        public bool isCrouching = true;

        //-----Camera stuff

        public NetworkGamer NetworkGamer;
        /// <summary>
        /// This enemy's own movement camera; its world translation is the source of Position each
        /// Update. Rendering uses Main.FPSCamera instead.
        /// </summary>
        public FPSCamera camera;

        public Vector3 CameraPosition
        {
            set
            {
                // Replaces the whole transform with a pure translation, so any rotation it held is
                // dropped.
                camera.transform = Matrix.CreateTranslation(value);

                camera.autoMoveY = 0;
            }
            get
            {
                return camera.WorldMatrix.Translation;
            }
        }

        /// <summary>
        /// Pitch in radians. The spine bone 1 gets all of it, negated; the head bone 19 gets a
        /// further share divided by 3.5, so 0.7 adds -0.2 rad at the head.
        /// </summary>
        public float LookAngleX = 0f;

        //sfx
        SoundEffectInstance sfxShoot;
        /// <summary>
        /// Each sound is a single instance, so a sound can't overlap itself from this enemy.
        /// </summary>
        SoundEffectInstance sfxReload;

        SoundEffectInstance sfxShotgunShoot;
        SoundEffectInstance sfxShotgunReload;

        SoundEffectInstance sfxUziShoot;
        SoundEffectInstance sfxUziReload;

        SoundEffectInstance sfxCrossbowShoot;

        SoundEffectInstance sfxChangeGun;

        SoundEffectInstance sfxSpawn;

        /// <summary>
        /// Five footstep and three hit variants; Update picks a footstep index at random.
        /// </summary>
        SoundEffectInstance[] sfxFootsteps = new SoundEffectInstance[5];
        SoundEffectInstance[] sfxHit = new SoundEffectInstance[3];

        /// <summary>
        /// Shared by Spawn and RemoteShoot. Spawn sets only Position, so Forward keeps the
        /// direction of the last remote shot.
        /// </summary>
        AudioEmitter shootPosition = new AudioEmitter();

        /// <summary>
        /// Only advanced while standing still; its position slows the crawl toward a stop.
        /// </summary>
        FadeTimer animBlend = new FadeTimer();
        StringBuilder strPoints = new StringBuilder();

        /// <summary>
        /// Gates the shot and footstep sounds only; weapons still fire when false.
        /// </summary>
        public bool isInRange;

        private float mouthTimer;
        /// <summary>
        /// Mood set from outside; UpdateMouth turns it into eyes, eyebrows and a default mouth.
        /// </summary>
        public AvatarEye eyes;

        /// <summary>
        /// All setup is in LoadContent, since it needs a ContentManager.
        /// </summary>
        public Enemy()
        {
            
        }

        /// <summary>
        /// Order matters. The renderer must exist before FindInfluencedBones reads its ParentBones,
        /// and the bone lists must be filled before any Update indexes them.
        /// </summary>
        public override void LoadContent(ContentManager content, bool isLocalPlayer)
        {
            LoadSounds(content);


            // A random avatar stands in until LoadAvatar brings a valid description.
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);

            // Ten slots, one per AnimationType value. Idle uses a built-in preset; the rest come
            // from custom keyframe content.
            animations = new IAvatarAnimation[10];
            animations[(int)AnimationType.Idle] = new AvatarAnimation(AvatarAnimationPreset.Stand0);

            var anim = content.Load<CustomAvatarAnimationData>("Avatars/Faint");
            animations[(int)AnimationType.Faint] = new CustomAvatarAnimationPlayer (anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/Run");
            animations[(int)AnimationType.Run] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/walk");
            animations[(int)AnimationType.Walk] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/Shooting");
            animations[(int)AnimationType.Shoot] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);
            
            anim = content.Load<CustomAvatarAnimationData>("Avatars/CrouchForward");
            animations[(int)AnimationType.Crawl] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/HandGunPos");
            animations[(int)AnimationType.Handgun] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/UzziPos");
            animations[(int)AnimationType.Uzi] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/ShotGunPos");
            animations[(int)AnimationType.Shotgun] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            anim = content.Load<CustomAvatarAnimationData>("Avatars/CrossBowAnimation");
            animations[(int)AnimationType.Crossbow] = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, anim.Keyframes, anim.ExpressionKeyframes);

            // Upper body starts on the handgun pose and legs on idle; any later Play crossfades
            // over 200 ms.
            blendedUpperAnimation = new AvatarBlendedAnimation(animations[(int)AnimationType.Handgun]);
            blendedUpperAnimation.blendTotalTime = new TimeSpan(0,0,0,0,200);

            blendedLegsAnimation = new AvatarBlendedAnimation(animations[(int)AnimationType.Idle]);
            blendedLegsAnimation.blendTotalTime = new TimeSpan(0, 0, 0, 0, 200);
            
            //Gun mesh
            handGunMesh.LoadContent(content);
            uziGunMesh.LoadContent(content);
            shotgunMesh.LoadContent(content);
            crossbowMesh.LoadContent(content);

            //Bones to provide transformation to 
            backBone = FindInfluencedBones(AvatarBone.BackLower, avatarRenderer.ParentBones);

            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                finalBoneTransforms.Add(Matrix.Identity);
            }

            bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                bonesWorldSpace.Add(Matrix.Identity);
            }

            //Camera setup
            camera = new FPSCamera(
                                new Vector3(-7.306332f, 0.9358434f, -2.95253f),
                                new Vector3(-0.9997962f, -0.007602482f, -0.01870028f),
                                MathHelper.ToRadians(45),
                                (float)LGSE.Globals.ScreenSize.Width / (float)LGSE.Globals.ScreenSize.Height,
                                0.7f,
                                1.5f,
                                0.4f,
                                1.4f,
                                0f,
                                9.8f,
                                1.4f
            );
            camera.isCamera = false;
            

            base.LoadContent(content, isLocalPlayer);
        }

        /// <summary>
        /// Each SoundEffect is loaded and turned into instances here; the reload effect feeds two
        /// separate instances, for handgun and uzi.
        /// </summary>
        void LoadSounds(ContentManager content)
        {
            sfxShoot = content.Load<SoundEffect>("SFX/Shoot").CreateInstance();

            var reloadSound = content.Load<SoundEffect>("SFX/Reload1");
            sfxReload = reloadSound.CreateInstance();

            sfxShotgunShoot = content.Load<SoundEffect>("SFX/ShotgunShoot").CreateInstance();

            sfxShotgunReload = content.Load<SoundEffect>("SFX/ShotgunReload").CreateInstance();

            sfxUziShoot = content.Load<SoundEffect>("SFX/UziShoot").CreateInstance();

            sfxUziReload = reloadSound.CreateInstance();

            SoundEffect[] footstepSounds = { 
                                   content.Load<SoundEffect>("SFX/Footsteps/Footstep1"),
                                   content.Load<SoundEffect>("SFX/Footsteps/Footstep2"),
                                   content.Load<SoundEffect>("SFX/Footsteps/Footstep3"),
                                   content.Load<SoundEffect>("SFX/Footsteps/Footstep4"),
                                   content.Load<SoundEffect>("SFX/Footsteps/Footstep5")
                               };

            sfxFootsteps[0] = footstepSounds[0].CreateInstance();
            sfxFootsteps[1] = footstepSounds[1].CreateInstance();
            sfxFootsteps[2] = footstepSounds[2].CreateInstance();
            sfxFootsteps[3] = footstepSounds[3].CreateInstance();
            sfxFootsteps[4] = footstepSounds[4].CreateInstance();

            SoundEffect[] hitSounds = { 
                                   content.Load<SoundEffect>("SFX/Hit/Hit1"),
                                   content.Load<SoundEffect>("SFX/Hit/Hit2"),
                                   content.Load<SoundEffect>("SFX/Hit/Hit3")
                               };

            sfxHit[0] = hitSounds[0].CreateInstance();
            sfxHit[1] = hitSounds[1].CreateInstance();
            sfxHit[2] = hitSounds[2].CreateInstance();

            sfxChangeGun = content.Load<SoundEffect>("SFX/ChangeGuns").CreateInstance();


            sfxCrossbowShoot = content.Load<SoundEffect>("SFX/CrossbowShoot").CreateInstance();

            sfxSpawn = content.Load<SoundEffect>("SFX/Spawn").CreateInstance();
        }

        /// <summary>
        /// Plays at the current Position, with no isInRange check, unlike shots and footsteps.
        /// </summary>
        public void Spawn()
        {
            shootPosition.Position = Position;
            sfxSpawn.Apply3D(Gameplay.listener, shootPosition);
            sfxSpawn.Play();
        }

        /// <summary>
        /// A headshot costs 100 and returns; any other hit costs 35. From 100 health, three body
        /// hits give 65, 30, then -5, since nothing here clamps or checks for death.
        /// </summary>
        public void BeenHit(bool isHeadshot)
        {
            if (isHeadshot)
            {
                Health -= 100;
                return;
            }

            Health -= 35;
        }

        /// <summary>
        /// Creates an avatar and sets a bunch of world data. Note: the animations are not loaded by this function.
        /// </summary>
        public void LoadAvatar(byte[] avatarDesc)
        {
            avatarDescription = new AvatarDescription(avatarDesc);

            // If the received description is invalid, the previous renderer, a random avatar from
            // LoadContent, is kept; else it is disposed and replaced.
            if (avatarDescription.IsValid)
            {
                if (avatarRenderer != null)
                    avatarRenderer.Dispose();
                avatarRenderer = new AvatarRenderer(avatarDescription, true);
            }
        }


        /// <summary>
        /// Replays a shot reported for this player: the weapon fires from the given position and
        /// direction with the sender's seed and aim. Only the 3D sound depends on isInRange.
        /// Handgun, shotgun and chaingun share the darts array; the crossbow uses crossbowDart.
        /// Other weapon values do nothing.
        /// </summary>
        public void RemoteShoot(Weapons weapon, int shooterId, int seed, float aim, Vector3 position, Vector3 lookAt)
        {
            shootPosition.Position = position;
            shootPosition.Forward = lookAt;

            switch (weapon)
            {
                case Weapons.HandGun:
                    handgun.Shoot(weapon, shooterId, seed, aim, ref darts, position, lookAt);
                    
                    if(isInRange)
                    {
                        sfxShoot.Apply3D(Gameplay.listener, shootPosition);
                        sfxShoot.Play();
                    }

                    break;
                case Weapons.Shotgun:
                    shotgun.Shoot(weapon, shooterId, seed, aim, ref darts, position, lookAt);

                    if (isInRange)
                    {
                        sfxShotgunShoot.Apply3D(Gameplay.listener, shootPosition);
                        sfxShotgunShoot.Play();
                    }

                    break;
                // The chaingun plays the uzi shot sound.
                case Weapons.Chaingun:
                    chaingun.Shoot(weapon, shooterId, seed, aim, ref darts, position, lookAt);

                    if (isInRange)
                    {
                        sfxUziShoot.Apply3D(Gameplay.listener, shootPosition);
                        sfxUziShoot.Play();
                    }
                    break;

                case Weapons.Crossbow:
                    crossbow.Shoot(weapon, shooterId, seed, aim, ref crossbowDart, position, lookAt);

                    if (isInRange)
                    {
                        sfxCrossbowShoot.Apply3D(Gameplay.listener, shootPosition);
                        sfxCrossbowShoot.Play();
                    }

                    break;
            }
        }

        private float currentLegsAngle = 0;
        /// <summary>
        /// Runs the pipeline each frame: camera move, then Position, renderer matrices, choice of
        /// leg animation, blending, bone compose and hit volumes, gun meshes, footsteps, and
        /// finally the base Update with the new Position.
        /// </summary>
        public override void Update(GameTime gameTime, CollisionScene collisionScene, Enemy[] enemies, SoundEffectInstance[] sfxPop, AudioEmitter bulletPosition)
        {
            if (!isEnabled)
                return;

            // Builds a fake gamepad with no triggers or buttons, and the left stick scaled by
            // 0.75; a stick of (0,1) reaches the camera as (0,0.75).
            GamePadState gamePadState = new GamePadState(LeftThumbstick * 0.75f, RightThumbstick, 0f, 0f, new Buttons());
            camera.Update(gameTime, collisionScene, gamePadState, enemies, false, false, Weapons.HandGun);
            
            UpdateMouth(gameTime);

            // Feet are placed 1.4 below the camera translation, the same offset in both crouch
            // branches.
            Position.X = camera.WorldMatrix.Translation.X;
            if (isCrouching)
            {
                Position.Y = camera.WorldMatrix.Translation.Y - 1.4f;
            }
            else
            {
                Position.Y = camera.WorldMatrix.Translation.Y - 1.4f;
            }
            Position.Z = camera.WorldMatrix.Translation.Z;

            

            //-----------Update the avatar-------------
            if (avatarRenderer != null)
            {
                // Scaled by 1.4 and lowered a further 0.5. Forward is Rotation's X and Z with Y
                // zeroed, so the avatar stays upright. View and projection come from the viewer's
                // camera, not this enemy's.
                avatarRenderer.World = Matrix.CreateScale(1.4f) * Matrix.CreateWorld(new Vector3(Position.X,Position.Y-0.5f,Position.Z), new Vector3(Rotation.X, 0, Rotation.Z), Vector3.Up);
                avatarRenderer.View = Main.FPSCamera.ViewMatrix;
                avatarRenderer.Projection = Main.FPSCamera.ProjectionMatrix;
            }

            // Switches legs to Run while sprinting. Once Run is current, moving keeps it even
            // after sprinting stops, because the moving branch only changes non-Run types;
            // stopping switches to Idle or Crawl.
            if(camera.isSprinting && !isDead && !isCrouching)
                PlayLegAnimation(AnimationType.Run, true);

            // Pose work waits until the renderer reports Ready, i.e. its avatar assets are
            // available.
            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                //Play animations according to state of game
                float speedRatio = LeftThumbstick.Length();

                if (LeftThumbstick.Y < 0)
                    speedRatio *= -1;

                if (currentType == AnimationType.Walk)
                    speedRatio *= 1.5f;

                // Dead forces a normal rate of 1 whatever the stick says.
                if (isDead)
                {
                    speedRatio = 1;
                }
                else if (speedRatio == 0)             //not moving
                {
                    // Standing still: the fade timer moves toward the crouch state over half a
                    // second. The crawl rate is 1 minus its position, so at 0.25 the crawl plays
                    // at 0.75 speed, freezing as it reaches 1.
                    animBlend.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.5), isCrouching);
                    if (isCrouching)
                    {
                        PlayLegAnimation(AnimationType.Crawl, true);
                        speedRatio = MathHelper.Lerp(1, 0, animBlend.TransitionPosition);
                    }
                    else
                    {
                        PlayLegAnimation(AnimationType.Idle, true);
                        speedRatio = 1;
                    }
                }
                else
                {
                    if (currentType != AnimationType.Run)
                    {
                        if (isCrouching)
                        {
                            PlayLegAnimation(AnimationType.Crawl, true);
                        }
                        else
                        {
                            PlayLegAnimation(AnimationType.Walk, true);
                        }
                    }
                }

                // When upper and leg types match, time advances at half rate. At 60 fps about
                // 166,667 ticks pass; with ratio 0.9 that is 150,000, or 75,000 when halved.
                TimeSpan updateLength;
                if (currentUpperBodyType == currentType)
                    updateLength = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * 0.5f * speedRatio));
                else
                    updateLength = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * speedRatio));

                // isVisible is only set true after this block, so the first Ready frame skips pose
                // work and Draw shows nothing until the next one.
                if (isVisible)
                {
                    //Update animations
                    blendedLegsAnimation.Update(updateLength, loopLegsAnimation);
                    blendedUpperAnimation.Update(updateLength, loopUpperAnimation);

                    legsTransforms = blendedLegsAnimation.BoneTransforms;
                    upperTransforms = blendedUpperAnimation.BoneTransforms;

                    int i;

                    //Update transforms
                    for (i = 0; i < finalBoneTransforms.Count; i++)
                    {
                        finalBoneTransforms[i] = legsTransforms[i];
                    }

                    //Thumbstick Angle
                    int ySign = 1;
                    if (LeftThumbstick.Y >= 0)
                        ySign = 1;
                    else
                        ySign = -1;

                    // SmoothStep eases stick X into up to 75 degrees, negative for right. X=0.5
                    // going forward gives -37.5 degrees, about -0.654 rad.
                    float angle = 0;
                    if (LeftThumbstick.X > 0)
                        angle = MathHelper.ToRadians(ySign * MathHelper.SmoothStep(0, -75, LeftThumbstick.X));
                    else
                        angle = MathHelper.ToRadians(ySign * MathHelper.SmoothStep(0, 75, -LeftThumbstick.X));

                    //Smooth interpolation
                    if (!isDead && speedRatio != 0 && currentLegsAngle != angle)
                    {
                        if (currentLegsAngle < angle)
                            currentLegsAngle += 2f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        else
                            currentLegsAngle -= 2f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    // The root yaws by the leg angle; bone 1 then takes the upper pose,
                    // counter-rotated by the same angle and pitched by LookAngleX.
                    finalBoneTransforms[0] = legsTransforms[0] * Matrix.CreateRotationY(currentLegsAngle);
                    for (int j = 0; j < backBone.Count; j++)
                    {
                        finalBoneTransforms[backBone[j]] = upperTransforms[backBone[j]];
                    }

                    finalBoneTransforms[1] = upperTransforms[1] * Matrix.CreateRotationY(-currentLegsAngle) * Matrix.CreateRotationX(-LookAngleX);

                    // Uses bonesWorldSpace as left by the previous update and the head transform
                    // before its pitch, then lifts the centre by 0.1.
                    HeadCollisionSphere.Center = (finalBoneTransforms[19] * bonesWorldSpace[19]).Translation;
                    HeadCollisionSphere.Center.Y += 0.1f;
                    HeadCollisionSphere.Radius = 0.2f;

                    finalBoneTransforms[19] = finalBoneTransforms[19] * Matrix.CreateRotationX(-LookAngleX/3.5f);

                    // Writes bonesWorldSpace, which Draw reads for the gun's bone 49.
                    BonesToWorldSpace(avatarRenderer, finalBoneTransforms, bonesWorldSpace);
                }

                // The top is the avatar's height less 0.45; for a height of 1.8 the box spans 1.35
                // above the feet.
                BodyBoundingBox.Min = new Vector3(-0.2f, 0f, -0.2f) + Position;
                BodyBoundingBox.Max = (new Vector3(0.2f, avatarDescription.Height - 0.45f, 0.2f) + Position);

                isVisible = true;
            }

            handGunMesh.Update(gameTime, true);
            shotgunMesh.Update(gameTime, true);
            uziGunMesh.Update(gameTime, true);
            crossbowMesh.Update(gameTime, true);

            // The timer fills at twice the stick length per second, so a full stick steps every
            // 0.25 s and a half stick every 0.5 s. It resets to zero rather than keeping the
            // excess.
            if (isInRange)
            {
                footstepElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds * (LeftThumbstick.Length() * 2);
                if (footstepElapsedTime > 0.5f)
                {
                    footstepElapsedTime = 0;
                    int index = LGSE.Helpers.GameHelper.Random.Next(sfxFootsteps.Length);
                    // A fresh emitter per step puts the sound at the enemy's current Position.
                    AudioEmitter footstepEmitter = new AudioEmitter();
                    footstepEmitter.Position = Position;
                    sfxFootsteps[index].Apply3D(Gameplay.listener, footstepEmitter);
                    sfxFootsteps[index].Play();
                }
            }

            base.Update(gameTime, collisionScene, enemies, sfxPop, bulletPosition);
        }

        /// <summary>
        /// Projectiles are drawn before the visibility check, so shots still render while the
        /// avatar is hidden or not yet ready.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isEnabled)
                return;

            crossbowDart.Draw(gameTime, spriteBatch);

            for (int i = 0; i < darts.Length; i++)
            {
                darts[i].Draw(gameTime, spriteBatch);
            }

            if (!isVisible)
                return;

            if (avatarRenderer != null)
            {
                // God mode tints the avatar with red light from above and a dimmer ambient;
                // otherwise it uses white light with a zero direction vector.
                if (hasGodMode)
                {
                    avatarRenderer.AmbientLightColor = new Vector3(0.3f);
                    avatarRenderer.LightDirection = new Vector3(0, 1, 0);
                    avatarRenderer.LightColor = Color.Red.ToVector3();
                }
                else
                {
                    avatarRenderer.AmbientLightColor = new Vector3(0.5f);
                    avatarRenderer.LightDirection = new Vector3(0, 0, 0);
                    avatarRenderer.LightColor = Color.White.ToVector3();
                }

                switch (Weapon)
                {
                    case Weapons.HandGun:
                        // Each gun is placed on the world matrix of bone 49 computed in the last
                        // Update.
                        handGunMesh.DrawModelAttachedToBone(bonesWorldSpace[49]);
                        break;

                    case Weapons.Shotgun:
                        shotgunMesh.DrawModelAttachedToBone(bonesWorldSpace[49]);
                        break;

                    case Weapons.Chaingun:
                        uziGunMesh.DrawModelAttachedToBone(bonesWorldSpace[49]);
                        break;

                    case Weapons.Crossbow:
                        crossbowMesh.DrawModelAttachedToBone(bonesWorldSpace[49]);
                        break;
                }

                avatarRenderer.Draw(finalBoneTransforms, expression);
            }
        }

        public void PlayArmsAnimation(AnimationType animation, bool isLooped)
        {
            // Asking for the upper animation already playing does nothing, so a repeat does not
            // restart the blend.
            if (animation == currentUpperBodyType)
                return;

            // The blended player crossfades from the current pose; the loop flag is stored for
            // Update to pass on.
            blendedUpperAnimation.Play(animations[(int)animation]);

            loopUpperAnimation = isLooped;
            currentUpperBodyType = animation;
        }

        public void PlayLegAnimation(AnimationType animation, bool isLooped)
        {
            // Asking for the leg animation already current is ignored, so the running blend isn't
            // restarted.
            if (animation == currentType)
                return;

            blendedLegsAnimation.Play(animations[(int)animation]);

            loopLegsAnimation = isLooped;
            currentType = animation;
        }

        /// <summary>
        /// Collects a bone and all its descendants in one forward pass: a bone joins when its
        /// parent is already listed. This only works because each bone's parent index is lower than
        /// its own; a child listed before its parent would be missed.
        /// </summary>
        private List<int> FindInfluencedBones(AvatarBone avatarBone, ReadOnlyCollection<int> parentBones)
        {
            List<int> influencedBones = new List<int>();
            influencedBones.Add((int)avatarBone);

            for (int i = influencedBones[0] + 1; i < parentBones.Count; i++)
            {
                if (influencedBones.Contains(parentBones[i]))
                    influencedBones.Add(i);
            }

            return influencedBones;
        }

        /// <summary>
        /// Composes world matrices as local pose, then bind pose, then the parent's world, with the
        /// renderer's World as the root's parent. It relies on parents being written earlier in the
        /// same pass, i.e. lower indices.
        /// </summary>
        private static void BonesToWorldSpace(AvatarRenderer renderer, IList<Matrix> bones, List<Matrix> boneToUpdate)
        {
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                Matrix parent;
                parent = renderer.ParentBones[i] != -1 ? boneToUpdate[renderer.ParentBones[i]] : renderer.World;

                boneToUpdate[i] = (Matrix.Multiply(Matrix.Multiply(bones[i], renderer.BindPose[i]), parent));
            }
        }

        private ReadOnlyCollection<Matrix> legsTransforms;
        private ReadOnlyCollection<Matrix> upperTransforms;

        /// <summary>
        /// Every 0.15 s it rebuilds the expression: blinks happen on 1 roll in 40, eyes follow the
        /// mood, and the mouth comes from the mood or, while talking, from a random shape. The
        /// timer resets to zero rather than carrying the excess.
        /// </summary>
        public void UpdateMouth(GameTime gameTime)
        {
            mouthTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (mouthTimer > 0.15f)
            {
                mouthTimer = 0;
                int blink = LGSE.Helpers.GameHelper.Random.Next(40);
                int mouth = LGSE.Helpers.GameHelper.Random.Next(7);
                // Moods with no mouth case below keep this neutral mouth.
                expression.Mouth = AvatarMouth.Neutral;

                if (blink == 7)
                {
                    expression.LeftEye = AvatarEye.Blink;
                    expression.RightEye = AvatarEye.Blink;
                }
                else
                {
                    // if jumping, eyes look up, and the mood in eyes stays
                    AvatarEye eye = eyes;
                    // Reads the viewer's Main.FPSCamera, not this enemy's own camera.
                    if (!Main.FPSCamera.onGround)
                        eye = AvatarEye.LookUp;

                    expression.LeftEye = eye;
                    expression.RightEye = eye;
                }

                expression.LeftEyebrow = AvatarEyebrow.Neutral;
                expression.RightEyebrow = AvatarEyebrow.Neutral;

                // Eyebrows and mouth follow the mood even on a blink frame.
                switch (eyes)
                {
                    case AvatarEye.Angry:
                        expression.LeftEyebrow = AvatarEyebrow.Angry;
                        expression.RightEyebrow = AvatarEyebrow.Angry;
                        expression.Mouth = AvatarMouth.Angry;


                        break;

                    case AvatarEye.Blink: //Eyes are closed. just skip it
                        expression.LeftEyebrow = AvatarEyebrow.Neutral;
                        expression.RightEyebrow = AvatarEyebrow.Neutral;

                        break;

                    case AvatarEye.Confused:
                        expression.LeftEyebrow = AvatarEyebrow.Confused;
                        expression.RightEyebrow = AvatarEyebrow.Confused;
                        expression.Mouth = AvatarMouth.Confused;

                        break;

                    case AvatarEye.Happy:
                        expression.LeftEyebrow = AvatarEyebrow.Neutral;
                        expression.RightEyebrow = AvatarEyebrow.Neutral;
                        expression.Mouth = AvatarMouth.Happy;

                        break;

                    case AvatarEye.Laughing:
                        expression.LeftEyebrow = AvatarEyebrow.Raised;
                        expression.RightEyebrow = AvatarEyebrow.Raised;
                        expression.Mouth = AvatarMouth.Laughing;

                        break;

                    case AvatarEye.LookUp:
                        expression.LeftEyebrow = AvatarEyebrow.Sorry;
                        expression.RightEyebrow = AvatarEyebrow.Sorry;

                        break;

                    case AvatarEye.LookLeft:
                        expression.LeftEyebrow = AvatarEyebrow.Raised;
                        expression.RightEyebrow = AvatarEyebrow.Neutral;

                        break;

                    case AvatarEye.LookRight:
                        expression.LeftEyebrow = AvatarEyebrow.Neutral;
                        expression.RightEyebrow = AvatarEyebrow.Raised;

                        break;

                    case AvatarEye.LookDown:
                        expression.LeftEyebrow = AvatarEyebrow.Raised;
                        expression.RightEyebrow = AvatarEyebrow.Raised;

                        break;

                    case AvatarEye.Neutral:
                        expression.LeftEyebrow = AvatarEyebrow.Neutral;
                        expression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.Sad:
                        expression.LeftEyebrow = AvatarEyebrow.Sorry;
                        expression.RightEyebrow = AvatarEyebrow.Sorry;
                        expression.Mouth = AvatarMouth.Sad;

                        break;
                    
                    case AvatarEye.Shocked:
                        expression.LeftEyebrow = AvatarEyebrow.Raised;
                        expression.RightEyebrow = AvatarEyebrow.Raised;
                        expression.Mouth = AvatarMouth.Shocked;

                        break;

                    case AvatarEye.Sheepish:
                        expression.LeftEyebrow = AvatarEyebrow.Neutral;
                        expression.RightEyebrow = AvatarEyebrow.Neutral;
                        break;

                    case AvatarEye.Yawning:
                        expression.LeftEyebrow = AvatarEyebrow.Raised;
                        expression.RightEyebrow = AvatarEyebrow.Raised;

                        break;
                }

                // While voice is active, one of seven mouth shapes is picked at random, neutral
                // included, replacing the mood's mouth.
                if (NetworkGamer.IsTalking)
                {
                    if (mouth == 0)
                        expression.Mouth = AvatarMouth.PhoneticDth;
                    if (mouth == 1)
                        expression.Mouth = AvatarMouth.Neutral;
                    if (mouth == 2)
                        expression.Mouth = AvatarMouth.PhoneticEe;
                    if (mouth == 3)
                        expression.Mouth = AvatarMouth.PhoneticFv;
                    if (mouth == 4)
                        expression.Mouth = AvatarMouth.PhoneticO;
                    if (mouth == 5)
                        expression.Mouth = AvatarMouth.PhoneticAi;
                    if (mouth == 6)
                        expression.Mouth = AvatarMouth.PhoneticL;
                }


            }
        }
    }

}
