/*
 * Draws a full-screen black overlay whose opacity follows a FadeTimer, and switches the game to a
 * queued state when a fade to black completes. FadeTo stores the target state and starts the timer
 * at 1. Update drives the timer with direction -1 until it reads 0, then sets Main.gameState,
 * raises HasFaded and reverses the direction so the overlay fades back out. LoadContent must run
 * before Draw.
 */
#region Using Statements
using System;

using LGSE.Globals;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace FPS.Effects
{
    public class Fade
    {
        #region Public members
        public delegate void FiredEvent(Main.GameState gameState);

        /// <summary>
        /// Raised from Update right after Main.gameState takes the queued state.
        /// </summary>
        public event FiredEvent HasFaded;
        #endregion

        #region Private members

        Texture2D black;

        /// <summary>
        /// Updated only while FadeToBlack is false; it is true when the timer reads exactly 1.
        /// </summary>
        public bool hasFadedIn = false;

        public LGSE.Helpers.FadeTimer fadeIn = new LGSE.Helpers.FadeTimer();

        public float FadeTime = 1.5f;

        public bool FadeToBlack = false;

        public bool FadeToNewScene = false;

        public Main.GameState nextScene;

        #endregion

        public void LoadContent(Game game)
        {
            this.black = game.Content.Load<Texture2D>("Menu/White");
        }

        #region Public methods

        public void FadeTo(Main.GameState gameState, float fadeTime)
        {
            this.nextScene = gameState;
            this.FadeToNewScene = true;
            this.fadeIn.TransitionPosition = 1;
            this.FadeTime = fadeTime;
            this.FadeToBlack = true;
        }

        public void Update(GameTime gameTime)
        {
            // The switch needs an exact 0 and runs before this frame's timer step, so the fade
            // back out begins in the same call.
            if (FadeToNewScene && fadeIn.TransitionPosition == 0)
            {
                FadeToBlack = false;
                Main.gameState = nextScene;
                FadeToNewScene = false;

                HasFaded(nextScene);
            }

            if (FadeToBlack)
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), -1);
            else
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), 1);

            if (!FadeToBlack)
            {
                if (fadeIn.TransitionPosition == 1)
                    hasFadedIn = true;
                else hasFadedIn = false;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Opacity is 1 minus the timer position: 0.25 gives 0.75, so position 0 is fully black
            // and 1 draws nothing.
            float opacity = MathHelper.Lerp(1, 0, fadeIn.TransitionPosition);

            if (opacity > 0)
                spriteBatch.Draw(black,
                    new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height),
                    Color.Black * opacity);

        }

        #endregion
    }
}
