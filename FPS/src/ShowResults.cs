/*
 * Shows a scoreboard overlay and runs the between-rounds countdown. While a round has ended,
 * Update lowers RemainingSeconds once per second through a one-second FadeTimer; when the count
 * drops below 0, a host or offline player resets it to 10, hides the board and raises NextRound,
 * and a host also starts the round over the network. Outside that period, the left shoulder button
 * toggles the board. Draw builds a list of Scores entries from the local player and enabled
 * enemies, sorts it in network games and draws the rows plus the countdown text, sharing isVisible
 * and RemainingSeconds with Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LGSE;
using LGSE.Helpers;
using LGSE.Globals;
using FPS.Entities;
using FPS;

namespace FPS
{
    class ShowResults
    {
        /// <summary>
        /// Update raises NextRound without a null check, so a subscriber must be attached before a
        /// round ends.
        /// </summary>
        public delegate void FiredNextRoundStarts(object sender);
        public event FiredNextRoundStarts NextRound;

        Texture2D white;
        SpriteFont font;

        FadeTimer nextRoundTimer = new FadeTimer();
        public bool isVisible;
        /// <summary>
        /// The count starts at 10 and hits -1 after eleven one-second ticks, so the next round
        /// begins about 11 seconds after the round ends.
        /// </summary>
        public int RemainingSeconds = 10;

        /// <summary>
        /// These builders are cleared and refilled every frame with AppendWithoutGarbage so no new
        /// strings are made per draw.
        /// </summary>
        StringBuilder result = new StringBuilder();
        StringBuilder nextRound = new StringBuilder();

        public void LoadContent(ContentManager content)
        {
            // A 1x1 white texture is stretched and tinted to draw the header bar and the panel.
            white = new Texture2D(Main.Graphics.GraphicsDevice, 1, 1);
            white.SetData(new[] { Color.White });

            font = content.Load<SpriteFont>("Fonts/HUDFont");
        }

        public void Update(GameTime gameTime, ref bool isRoundEnded)
        {
            if (isRoundEnded)
            {
                nextRoundTimer.UpdateTransition(gameTime, TimeSpan.FromSeconds(1.0f), 1);
                if (nextRoundTimer.TransitionPosition == 1)
                {
                    nextRoundTimer.TransitionPosition = 0;
                    RemainingSeconds -= 1;
                    if (RemainingSeconds < 0)
                    {
                        // A client in a session that is not the host takes neither branch. Its
                        // count keeps falling below 0 each second while it waits.
                        if (Main.Live.NetworkSession != null && Main.Live.NetworkSession.IsHost)
                        {
                            RemainingSeconds = 10;
                            isRoundEnded = false;
                            isVisible = false;
                            Main.Live.StartNewRound();
                            NextRound(this);
                        }
                        else if (Main.Live.NetworkSession == null)
                        {
                            RemainingSeconds = 10;
                            isRoundEnded = false;
                            isVisible = false;
                            NextRound(this);
                        }
                    }
                }
            }
            else
                if (InputState.IsNewButtonPress(Buttons.LeftShoulder, GameHelper.ControllingPlayer))
                    isVisible = !isVisible;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, ref bool isRoundEnded, int score, Enemy[] enemies)
        {
            if (!isVisible)
                return;

            // The title is drawn in black, then in white 1 pixel down and right, to give a shadow.
            spriteBatch.DrawString(font, "Scoreboard", new Vector2(396, 73), Color.Black, 0, new Vector2(0, 0), 0.6f, SpriteEffects.None, 0);
            spriteBatch.Draw(white, new Rectangle(390, 100, 500, 25), new Color(0, 148, 255));
            spriteBatch.Draw(white, new Rectangle(390, 125, 500, 425), new Color(0, 0, 0) * 0.5f);
            spriteBatch.DrawString(font, "Scoreboard", new Vector2(396, 73) + new Vector2(1), Color.White, 0, new Vector2(0, 0), 0.6f, SpriteEffects.None, 0);

            // The local player is always the first entry, and offline play shows only this single
            // row.
            List<Scores> scores = new List<Scores>();
            scores.Add(new Scores(GameHelper.GetSignedInGamerTag(), score));

            if (Main.Live.NetworkSession != null)
            {
                for (int i = 0; i < enemies.Length; i++)
                {
                    // Only enabled enemies are listed, using their network gamertag and score.
                    if (enemies[i].isEnabled)
                        scores.Add(new Scores(enemies[i].NetworkGamer.Gamertag, enemies[i].Score));
                }

                scores = scores.OrderByDescending(x => x.Score).ToList();
            }

            for (int i = 0; i < scores.Count; i++)
            {
                result.Remove(0, result.Length);
                result.AppendWithoutGarbage(scores[i].Score);
                // Rows step by half the font's line spacing, and text is drawn at 0.4 scale.
                spriteBatch.DrawString(font, scores[i].GamerTag, new Vector2(415, 150 + i * font.LineSpacing * 0.5f), Color.White, 0f, new Vector2(0, 0), 0.4f, SpriteEffects.None, 0);
                // Scores are right-aligned at x = 850 by subtracting their width at the same 0.4
                // scale.
                spriteBatch.DrawString(font, result, new Vector2(850 - font.MeasureString(result).X * 0.4f, 150 + i * font.LineSpacing * 0.5f), Color.White, 0f, new Vector2(0, 0), 0.4f, SpriteEffects.None, 0);
            }

            if (isRoundEnded)
            {
                nextRound.Remove(0, nextRound.Length);
                // When the count reaches 0 or below, "loading..." is shown instead of a number.
                if (RemainingSeconds > 0)
                {
                    if (RemainingSeconds < 0)
                        nextRound.Append("waiting for host");
                    else
                    {
                        nextRound.Append("next round starts in ");
                        nextRound.AppendWithoutGarbage(RemainingSeconds);
                        nextRound.Append(" seconds");
                    }
                    
                    // The text is right-aligned at x = 875 using its width at 0.3 scale.
                    spriteBatch.DrawString(font, nextRound, new Vector2(875 - font.MeasureString(nextRound).X * 0.3f, 520), Color.White, 0f, new Vector2(0, 0), 0.3f, SpriteEffects.None, 0);
                }
                else
                {
                    nextRound.Append("loading...");
                    spriteBatch.DrawString(font, nextRound, new Vector2(875 - font.MeasureString(nextRound).X * 0.3f, 520), Color.White, 0f, new Vector2(0, 0), 0.3f, SpriteEffects.None, 0);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a gamertag with a score so the scoreboard can sort rows by score.
    /// </summary>
    class Scores
    {
        public string GamerTag;
        public int Score;

        public Scores(string gamerTag, int score)
        {
            GamerTag = gamerTag;
            Score = score;
        }
    }
}
