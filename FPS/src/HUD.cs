/*
 * Runs the per-round timer and draws the in-game overlay: ammo, time left or a trial-mode purchase
 * banner, live score messages and the round results. Update counts remainingTime down by elapsed
 * game time and beeps once per second with rising pitch in the last twelve seconds. At one second
 * left it plays the end sound once, shows the results and reports the end through the isRoundEnded
 * reference. When the results screen raises NextRound, ResetRound restores the ten-minute timer
 * and the flags so the next round counts down and sounds again.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using LGSE.Helpers;
using LGSE;
using FPS.Entities;
using Microsoft.Xna.Framework.GamerServices;

namespace FPS
{
    class HUD
    {
        public TimeSpan remainingTime = new TimeSpan(0, 10, 0);
        public ShowResults results = new ShowResults();
        /// <summary>
        /// Paces the final-seconds beep: its transition climbs to 1 over one second, then Update
        /// sets it back to 0.
        /// </summary>
        FadeTimer countdown = new FadeTimer();
        SpriteFont font, fontBigger;
        Texture2D background;
        
        /// <summary>
        /// Cleared and refilled in every Draw rather than replaced with new strings.
        /// </summary>
        StringBuilder strBullets = new StringBuilder();
        StringBuilder strAmmoLeft = new StringBuilder();
        StringBuilder strRemainingTime = new StringBuilder();
        SoundEffectInstance sfxCountdown, sfxEnded;
        /// <summary>
        /// Keeps the end sound to one play per round, although the end check passes on every frame
        /// after it.
        /// </summary>
        bool playOnce;

        /// <summary>
        /// Beeps played this round; each one raises the pitch of the next.
        /// </summary>
        int beepCount;

        public void LoadContent(ContentManager content)
        {
            fontBigger = content.Load<SpriteFont>("Fonts/MenuFont");
            font = content.Load<SpriteFont>("Fonts/HUDFont");
            background = content.Load<Texture2D>("Menu/TextBackground");
            results.LoadContent(content);
            // This link is what restarts the timer after the results screen.
            results.NextRound += new ShowResults.FiredNextRoundStarts (results_NextRound);
            
            SoundEffect sfxCountdownLoad = content.Load<SoundEffect>("SFX/beep");
            SoundEffect sfxEnd = content.Load<SoundEffect>("SFX/Gold");
            sfxEnded = sfxEnd.CreateInstance();
            sfxCountdown = sfxCountdownLoad.CreateInstance();

        }

        void results_NextRound(object sender)
        {
            ResetRound();      
        }

        public void ResetRound()
        {
            beepCount = 0;
            remainingTime = new TimeSpan(0, 10, 0);
            playOnce = false;
        }

        public void Update(GameTime gameTime, ref bool isRoundEnded)
        {
            remainingTime = remainingTime.Subtract(new TimeSpan(gameTime.ElapsedGameTime.Ticks));

            results.Update(gameTime, ref isRoundEnded);

            // The round ends at one second rather than zero; the flags are set again every frame
            // after that until ResetRound raises the timer.
            if (remainingTime <= TimeSpan.FromSeconds(1))
            {
                if (!playOnce)
                {
                    playOnce = true;
                    sfxEnded.Play();
                }

                results.isVisible = true;
                isRoundEnded = true;
            }

            // Runs after the end test, so the beeps stop on the frame the results become visible.
            if (remainingTime <= TimeSpan.FromSeconds(12))
            {
                if (!results.isVisible)
                {
                    countdown.UpdateTransition(gameTime, TimeSpan.FromSeconds(1), true);
                    if (countdown.TransitionPosition == 1f)
                    {        
                        beepCount += 1;
                        sfxCountdown.Volume = 0.15f;
                        // Pitch climbs a tenth per beep from -0.2, e.g. beep 1 plays at -0.1 and
                        // beep 5 at 0.3.
                        sfxCountdown.Pitch = -0.2f + beepCount / 10f;
                        sfxCountdown.Play();
                        countdown.TransitionPosition = 0;
                    }
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Player player, ref bool isRoundEnded, Enemy[] enemies)
        {            
            // Bullets left in the clip, or a dash while reloading.
            strBullets.Remove(0, strBullets.Length);
            if (!player.isReloading)
                strBullets.AppendWithoutGarbage(player.RemainingBulletsInClip);
            else
                strBullets.Append("-");

            strAmmoLeft.Remove(0, strAmmoLeft.Length);
            if (player.Weapon == Weapons.HandGun)
                strAmmoLeft.Append("max");
            else
                strAmmoLeft.AppendWithoutGarbage(player.Totalbullets);

            player.Head.Draw(gameTime, spriteBatch, player.Health);

            if (!results.isVisible)
            {
                if (!Guide.IsTrialMode)
                    spriteBatch.Draw(background, new Vector2(556, 52), Color.White * 0.8f);
            }

            // bullet count
            spriteBatch.Draw(background, new Rectangle(880, 578, (int)(background.Width * 2f), (int)(background.Height * 1.3f)), Color.White * 0.7f);
            // Right-aligned at x = 1038: the measured width is multiplied by 0.8 because the text
            // is drawn at scale 0.8, so the number ends where the slash starts.
            spriteBatch.DrawString(font, strBullets, new Vector2(1038 - (font.MeasureString(strBullets).X * 0.8f), 580), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "/", new Vector2(1038, 595) + new Vector2(1), Color.White, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, strAmmoLeft, new Vector2(1063, 595) + new Vector2(1), Color.White, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);

            // round countdown
            if (!results.isVisible)
            {
                strRemainingTime.Remove(0, strRemainingTime.Length);
                // Minutes, a colon and zero-padded seconds, e.g. 9 min 5 s gives "9:05" and the
                // starting ten minutes gives "10:00".
                strRemainingTime.AppendWithoutGarbage(remainingTime.Minutes);
                strRemainingTime.Append(":");
                if (remainingTime.Seconds < 10)
                    strRemainingTime.AppendWithoutGarbage(0);
                strRemainingTime.AppendWithoutGarbage(remainingTime.Seconds);

                // Full mode centres the time on x = 640 at scale 0.6; trial mode replaces it with
                // a purchase banner, plus a second prompt when Main.purchaseGun is set.
                if (!Guide.IsTrialMode)
                    spriteBatch.DrawString(font, strRemainingTime, new Vector2(640 - font.MeasureString(strRemainingTime).X * 0.6f / 2, 60), Color.White, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                else
                {
                    spriteBatch.Draw(background, new Rectangle(-15, 30, LGSE.Globals.ScreenSize.Width+20, background.Height+20), Color.White);
                    spriteBatch.DrawString(fontBigger, "purchase to play against online players", new Vector2(640 - fontBigger.MeasureString("purchase to play against online players").X * 0.6f / 2, 60), Color.White, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);

                    if (Main.purchaseGun)
                    {
                        spriteBatch.Draw(background, new Rectangle(-215, 280, LGSE.Globals.ScreenSize.Width + 320, background.Height + 280), Color.DarkBlue);
                        spriteBatch.DrawString(fontBigger, "press Y to purchase game & unlock gun", new Vector2(640 - fontBigger.MeasureString("press Y to purchase game & unlock gun").X/2, 410), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                    }
                }
            }

            // live messaging
            Main.ScoreMessageDisplay.CustomDraw(gameTime, spriteBatch);
            
            // round results
            results.Draw(gameTime, spriteBatch, ref isRoundEnded, player.Score, enemies);
        }
    }
}
