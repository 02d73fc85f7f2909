/*
 * Shows an avatar on menu screens, with a shadow plane beside it, a looping Stand3 animation,
 * occasional blinks and a random talking mouth. The avatar comes from a random description, raw
 * bytes or an asynchronously fetched gamer; LoadAvatar(string) only reads a file back into bytes.
 * Every path that builds a renderer disposes the previous one first. Update positions the renderer
 * and shadow and, once Ready, advances the animation and face; Draw renders the shadow, then the
 * avatar with the animation's own bone transforms. Load must run first, since Update and Draw
 * dereference avatarRenderer without a null check.
 */
using System;
using System.IO;
using FPS.Entities;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FPS.Avatars
{
    class MenuAvatar : Entity
    {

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

        public bool isEnabled = true;
        /// <summary>
        /// When false, UpdateMouth leaves both eyes at their last value.
        /// </summary>
        public bool CustomEyes = true;

        /// <summary>
        /// Shadow model drawn beside the avatar; it is loaded in Load and follows the avatar in
        /// Update.
        /// </summary>
        ModelEntity shadow = new ModelEntity("Level/ShadowPlane");

        /// <summary>
        /// With no description loaded, it first generates a random avatar, which also builds a new
        /// renderer, and then returns that avatar's bytes.
        /// </summary>
        public byte[] Description 
        {
            get 
            {
                if (avatarDescription != null)
                    return avatarDescription.Description;
                else
                {
                    LoadRandomAvatar();
                    return avatarDescription.Description;
                }

            }
        }



        public void LoadContent(ContentManager content)
        {

            Load(content);
            
        }

        public void LoadContent(Game game)
        {
            Load(game.Content);
        }

        /// <summary>
        /// Both LoadContent overloads end here. The random avatar gives Update and Draw a renderer
        /// from the start.
        /// </summary>
        private void Load(ContentManager content)
        {
            LoadRandomAvatar();
            shadow.LoadContent(content);
        }

        /// <summary>
        /// After this, Update and Draw would dereference a null renderer, so disable the avatar or
        /// load another before they run.
        /// </summary>
        public void ClearAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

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

        public void Update(GameTime gameTime, Matrix Projection, Matrix View)
        {
            if (!isEnabled)
                return;

            avatarRenderer.World = Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, 0, 0) * Matrix.CreateTranslation(Position);
            avatarRenderer.Projection = Projection;
            avatarRenderer.View = View;

            // The shadow sits 4.8 units along −X from the avatar and follows it every frame.
            shadow.Position = Position + new Vector3(-4.8f, 0, 0);
            shadow.Update(gameTime, true);

            // check to see if avatar was loaded
            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                // animate the bones
                avatarAnimation.Update(gameTime.ElapsedGameTime, true);

                UpdateMouth(gameTime);
            }
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isEnabled)
                return;

            // Uses Main.Camera's matrices, not the ones given to Update, and is drawn before the
            // avatar.
            this.shadow.Draw(gameTime, spriteBatch, Main.Camera.ViewMatrix, Main.Camera.ProjectionMatrix);


            avatarRenderer.Draw(avatarAnimation.BoneTransforms, customExpression);
        }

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

        /// <summary>
        /// Expects one decimal byte value per line, each stored as one byte in a 1021-byte buffer;
        /// entries the file doesn't reach stay zero. Returns null when the file is missing. A line
        /// that is not a number or is over 255 throws from Convert.ToByte, and more than 1021 lines
        /// throws on the array index. It only returns the bytes; LoadAvatar(byte[]) builds the
        /// avatar from them.
        /// </summary>
        public byte[] LoadAvatar(string filename)
        {
            string line;
            byte[] avatarBytes = new byte[1021];
            if (File.Exists(filename))
            {
                StreamReader inFile= null;
                try
                {
                    int index = 0;
                    inFile = new StreamReader(filename);

                    while ((line = inFile.ReadLine()) != null)
                    {
                        avatarBytes[index] = System.Convert.ToByte(line);
                        index++;
                    }
                    return avatarBytes;
                }
                finally
                {
                    // Closes the reader whether the loop finished or threw.
                    if (inFile != null)
                        inFile.Close();

                }
            }
            else
                return null;

        }


        /// <summary>
        /// Both overloads start the same asynchronous fetch, handled by LoadAvatarDescription; the
        /// gamer is passed through without a null check.
        /// </summary>
        public void GetGamersAvatar(Gamer gamer)
        {
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }


        public void GetGamersAvatar(SignedInGamer gamer)
        {
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);

        }
        /// <summary>
        /// Like LoadAvatar, this disposes the old renderer before building the new one.
        /// </summary>
        private void LoadAvatarDescription(IAsyncResult result)
        {
            // Unlike BasicAvatar's version, this publishes nothing to Main.
            AvatarDescription newAvatarDescription = AvatarDescription.EndGetFromGamer(result);

            if (avatarDescription != newAvatarDescription)
            {

                // save the new avatar and create a new renderer
                avatarDescription = newAvatarDescription;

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
        }


        // Jumps the mouth structure between different expressions
        public void UpdateMouth(GameTime gameTime)
        {
            // increment the mouth timer by the time elapsed
            mouthTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // check..
            if (mouthTimer > 0.15f)
            {
                // random
                mouthTimer = 0;

                // Blink chance is 1 in 40 per 0.15 s tick; otherwise both eyes are set to Happy.
                if (CustomEyes)
                {
                    int blink = GameHelper.Random.Next(40);
                    if (blink == 7)
                    {
                        customExpression.LeftEye = AvatarEye.Blink;
                        customExpression.RightEye = AvatarEye.Blink;
                    }
                    else
                    {
                        customExpression.LeftEye = AvatarEye.Happy;
                        customExpression.RightEye = AvatarEye.Happy;
                    }

                }

                // Drawn every tick, talking or not; each value from 0 to 6 selects one mouth.
                int mouth = GameHelper.Random.Next(7);

                // check is talking flag
                if (isTalking)
                {
                    // While talking, the mouth changes every 0.15 s; when not talking, it returns
                    // to Neutral each tick.
                    if (mouth == 0)
                        customExpression.Mouth = AvatarMouth.PhoneticAi;

                    if (mouth == 1)
                        customExpression.Mouth = AvatarMouth.Happy;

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

                // not talking so reset to default
                else
                    customExpression.Mouth = AvatarMouth.Neutral;
            }
        }
    }
}
