/*
 * Shows an unlockable reward screen. LoadContent loads a white texture, a swoosh sound, a reward
 * picture and a QR code; Update plays the swoosh when the controlling player newly presses B; Draw
 * lays the picture on a tinted panel beside the QR code, faded by the given alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using LGSE.Globals;
using FPS.Materials;
using BoxCollider;
using FPS.Entities;
using FPS.Effects;
using LGSE.Helpers;

namespace FPS
{
    class Unlockables
    {
        Texture2D rewardPicture;
        Texture2D qrCode;
        Texture2D white;

        int selectedIndex = 0;

        SoundEffect sfxSwoosh;

        public void LoadContent(Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            sfxSwoosh = game.Content.Load<SoundEffect>("SFX/swoosh");

            #region Games
            rewardPicture = game.Content.Load<Texture2D>("Menu/Games/Avatar Cannon Reward");
            qrCode = game.Content.Load<Texture2D>("QRCodes/QAvatarCannon");
            #endregion
        }
        public void Update(GameTime gameTime)
        {
            if (InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer) == true)
            {
                sfxSwoosh.Play();
            }

        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, float alpha)
        {
            Matrix MatrixScaled;
            // Layout is in 1280-wide coordinates; wider screens scale the whole batch by 1.5, so
            // on a 1920-wide screen the layout spans the width.
            if (ScreenSize.Width > 1280)
                MatrixScaled = Matrix.Identity * Matrix.CreateScale(1.5f);
            else
                MatrixScaled = Matrix.Identity;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, MatrixScaled);
            
            // The white texture, tinted blue and sized to the picture plus 30 pixels below, forms
            // its backdrop; both are centred on (700, 360).
            spriteBatch.Draw(white, new Rectangle(700 - rewardPicture.Width / 2, 360 - rewardPicture.Height / 2, rewardPicture.Width, rewardPicture.Height + 30), new Color(81, 150, 255) * 0.8f * alpha);
            spriteBatch.Draw(rewardPicture, new Vector2(700 - rewardPicture.Width / 2, 360 - rewardPicture.Height / 2), Color.White * alpha);
            // The whole QR image is drawn at 0.8 scale with its top-left corner at (100, 123).
            spriteBatch.Draw(qrCode, new Vector2(100, 123), new Rectangle(0, 0, qrCode.Width, qrCode.Height), Color.White * alpha, 0, new Vector2(), 0.8f, SpriteEffects.None, 0);
            
            spriteBatch.End();
        }
    }
}
