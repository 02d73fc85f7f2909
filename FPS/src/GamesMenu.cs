/*
 * Shows a carousel of five game images, one at a time, with the matching QR code beside it and
 * pulsing next and previous hints below. games and qrCodes share an index, so selectedIndex picks
 * from both, and the two arrays must keep the same length and order. Update moves the selection on
 * button presses, wrapping at both ends, and plays a swoosh. Draw opens and closes its own
 * SpriteBatch, so it must be called outside any other Begin/End pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using LGSE.Globals;
using LGSE.Helpers;

namespace FPS
{
    class GamesMenu
    {
        Texture2D[] games = new Texture2D[5];
        Texture2D[] qrCodes = new Texture2D[5];
        Texture2D white;

        int selectedIndex;

        Pulse next, previous;

        SoundEffect sfxSwoosh;

        public void LoadContent(Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            next = new Pulse(game, "Menu/Games/Next", TimeSpan.FromSeconds(2), 0.95f, 1);
            previous = new Pulse(game, "Menu/Games/Previous", TimeSpan.FromSeconds(2), 0.95f, 1);
            sfxSwoosh = game.Content.Load<SoundEffect>("SFX/swoosh");

            games[0] = game.Content.Load<Texture2D>("Menu/Games/SharkAttackDeathmatch");
            games[1] = game.Content.Load<Texture2D>("Menu/Games/ComedyNight");
            games[2] = game.Content.Load<Texture2D>("Menu/Games/AvatarDeathmatch");
            games[3] = game.Content.Load<Texture2D>("Menu/Games/myChristmas");
            games[4] = game.Content.Load<Texture2D>("Menu/Games/LighthouseGames");


            qrCodes[0] = game.Content.Load<Texture2D>("QRCodes/QSharkAttackDeathmatch");
            qrCodes[1] = game.Content.Load<Texture2D>("QRCodes/QComedyNight");
            qrCodes[2] = game.Content.Load<Texture2D>("QRCodes/QAvatarDeathmatch");
            qrCodes[3] = game.Content.Load<Texture2D>("QRCodes/myChristmas");
            qrCodes[4] = game.Content.Load<Texture2D>("QRCodes/LighthouseGamesStudio");


        }

        public void Update(GameTime gameTime)
        {
            // B only plays the swoosh; it does not change the selection.
            if (InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
            {
                sfxSwoosh.Play();
            }if (InputState.IsNewButtonPress(Buttons.A, GameHelper.ControllingPlayer))
            {
                // A steps forward and wraps from the last entry, index 4, back to 0.
                selectedIndex++;
                if (selectedIndex > games.Length - 1)
                {
                    selectedIndex = 0;
                }
                sfxSwoosh.Play();
            }
            if (InputState.IsNewButtonPress(Buttons.X, GameHelper.ControllingPlayer))
            {
                // X steps back and wraps from 0 to 4; its swoosh plays at pitch 0.2.
                selectedIndex--;
                if (selectedIndex < 0)
                {
                    selectedIndex = games.Length - 1;
                }
                sfxSwoosh.Play(1, 0.2f, 0);
            }

            next.Update(gameTime);
            previous.Update(gameTime);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, float alpha)
        {
            Matrix scaleMatrix;

            // Layout uses 1280x720 coordinates; wider screens get a 1.5 scale, so 1280 becomes
            // 1920.
            if (ScreenSize.Width > 1280)
            {
                scaleMatrix = Matrix.Identity * Matrix.CreateScale(1.5f);
            }
            else
            {
                scaleMatrix = Matrix.Identity;
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, scaleMatrix);

            // The backing panel shares the image's top-left corner and width but is 30 pixels
            // taller, tinted blue at 0.8 opacity times alpha.
            spriteBatch.Draw(white, new Rectangle(700 - games[selectedIndex].Width / 2, 360 - games[selectedIndex].Height / 2, games[selectedIndex].Width, games[selectedIndex].Height + 30), new Color(81, 150, 255) * 0.8f * alpha);


            // The image is centred on (700, 360), so a 400x300 image would start at (500, 210).
            spriteBatch.Draw(games[selectedIndex], new Vector2(700 - games[selectedIndex].Width / 2, 360 - games[selectedIndex].Height / 2), Color.White * alpha);

            // The QR code is drawn at 80 percent size from (100, 123); alpha multiplies every
            // colour here, so 0 hides the whole menu.
            spriteBatch.Draw(qrCodes[selectedIndex], new Vector2(100, 123), new Rectangle(0, 0, qrCodes[selectedIndex].Width,qrCodes[selectedIndex].Height), Color.White * alpha, 0f, new Vector2(0, 0), 0.8f, SpriteEffects.None, 0f);

            
            next.Draw(gameTime, spriteBatch, new Vector2(980, 600), Color.White * alpha);
            previous.Draw(gameTime, spriteBatch, new Vector2(430, 600), Color.White * alpha);
            
            spriteBatch.End();
            
        }
    }
}
