/*
 * Runs a pause menu driven by the controlling player's gamepad. Update moves a wrapping selection
 * over seven rows, raises Clicked with the row index on A, and closes the menu on B, saving
 * options if the aim speed changed. Draw renders a centred translucent panel with a highlight bar
 * on the selected row, and a full-screen help image while showHelp is set. Both methods return at
 * once unless isPaused is true. LoadContent must run before either, since it sets Position and
 * loads the textures, fonts and sounds they use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LGSE;
using LGSE.Helpers;
using LGSE.Globals;

namespace FPS
{
    class InGameMenu
    {
        //-----------------------------------------------------------------------------
        // Local Variables 
        //-----------------------------------------------------------------------------
        #region Local Variables

        SpriteFont fontHeader, font;
        Texture2D texture;

        Vector2 Position;
        /// <summary>
        /// Panel width and height in pixels; Position is derived from this, and the highlight bar
        /// spans the full width.
        /// </summary>
        Vector2 size = new Vector2(270, 400);

        SoundEffect sfxWoosh;
        SoundEffect sfxBack;
        Texture2D help;

        /// <summary>
        /// Always kept within 0..6 by Update, one value per row that Draw lists, from Continue at 0
        /// to Exit at 6.
        /// </summary>
        int selectedIndex = 0;

        /// <summary>
        /// Reused every frame instead of building a new string for the aim speed label.
        /// </summary>
        StringBuilder strAim = new StringBuilder();

        public bool showHelp = false;
        public bool isPaused = false;

        /// <summary>
        /// Raised with selectedIndex when A is pressed; subscribers decide what each row does.
        /// </summary>
        public event FiredEvent Clicked;
        public delegate void FiredEvent(object sender, int index);
        #endregion

        //-----------------------------------------------------------------------------
        // Local Functions
        //-----------------------------------------------------------------------------
        #region Local Functions

        public void Reset()
        {
            selectedIndex = 0;
            isPaused = false;
            showHelp = false;
        }

        /// <summary>
        /// Called when graphics resources need to be loaded
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // Centres the panel; on a 1280x720 screen this gives (640 - 135, 360 - 200) = (505,
            // 160).
            Position = new Vector2(ScreenSize.Width / 2 - size.X / 2, ScreenSize.Height / 2 - size.Y / 2);

            texture = content.Load<Texture2D>("Menu/White");
            font = content.Load<SpriteFont>("Fonts/MenuFontMedium");
            fontHeader = content.Load<SpriteFont>("Fonts/MenuFont");

            sfxWoosh = content.Load<SoundEffect>("SFX/swoosh");
            sfxBack = content.Load<SoundEffect>("SFX/Back");
            help = content.Load<Texture2D>(@"Menu/Help");
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Update(GameTime gameTime, int aimSpeed)
        {
            if (isPaused == false)
                return;

            // Menu input is ignored while a message box is up, so a press meant for the box does
            // not also move or activate the menu.
            if (Main.MessageBoxManager.isMessageDisplayed)
                return;

            // Reading Value requires a controlling player to be set, otherwise the nullable
            // throws.
            PlayerIndex index = GameHelper.ControllingPlayer.Value;

            // While help is shown, A or B only dismisses it, and the return keeps that same press
            // from also activating a row or closing the menu.
            if (showHelp)
            {
                if (InputState.IsNewButtonPress(Buttons.A, index))
                    showHelp = false;

                if (InputState.IsNewButtonPress(Buttons.B, index))
                    showHelp = false;

                return;
            }

            // Edge detection: the selection moves only on the frame a stick first passes 0.35
            // while both were below it last frame, so holding the stick moves one row. Up lowers
            // the index and plays the swoosh at a higher pitch.
            if (InputState.CurrentGamePadStates[(int)index].ThumbSticks.Right.Y > 0.35f ||
                InputState.CurrentGamePadStates[(int)index].ThumbSticks.Left.Y > 0.35f)
                if (InputState.LastGamePadStates[(int)index].ThumbSticks.Right.Y < 0.35f &&
                    InputState.LastGamePadStates[(int)index].ThumbSticks.Left.Y < 0.35f)
                {
                    --selectedIndex;
                    sfxWoosh.Play(1f, 0.5f, 0f);
                }

            if (InputState.CurrentGamePadStates[(int)index].ThumbSticks.Right.Y < -0.35f ||
               InputState.CurrentGamePadStates[(int)index].ThumbSticks.Left.Y < -0.35f)
                if (InputState.LastGamePadStates[(int)index].ThumbSticks.Right.Y > -0.35f &&
                    InputState.LastGamePadStates[(int)index].ThumbSticks.Left.Y > -0.35f)
                {
                    ++selectedIndex;
                    sfxWoosh.Play();
                }

            if (InputState.IsNewButtonPress(Buttons.DPadDown, index))
            {
                ++selectedIndex;
                sfxWoosh.Play();
            }

            if (InputState.IsNewButtonPress(Buttons.DPadUp, index))
            {
                --selectedIndex;
                sfxWoosh.Play(1f, 0.5f, 0f);
            }

            // Wraps the ends, so -1 becomes 6 and 7 becomes 0. This runs before A is checked, so
            // Clicked always receives an index from 0 to 6.
            if (selectedIndex < 0)
                selectedIndex = 6;

            if (selectedIndex > 6)
                selectedIndex = 0;

            if (InputState.IsNewButtonPress(Buttons.A, index))
            {
                Clicked(this, selectedIndex);
            }

            if (InputState.IsNewButtonPress(Buttons.B, index))
            {
                // The caller passes the aim speed it had before; options are saved only when the
                // current setting differs.
                if (aimSpeed != Main.gameSettings.AimSpeed)
                {
                    Main.SaveOptions();
                    aimSpeed = Main.gameSettings.AimSpeed;
                }

                isPaused = false;
            }
        }

        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (isPaused == false)
                return;

            //background
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y, (int)size.X, (int)size.Y), Color.Black * 0.8f);

            //header
            spriteBatch.DrawString(fontHeader, "Menu", Position + new Vector2(size.X / 2 - fontHeader.MeasureString("Menu").X / 2, 20), Color.White);

            // The bar's top is Position.Y + 103 + index * 40 and it is 38 high, lining up with the
            // text rows at 100 + 40 * i. For index 2 it starts at 183, just under "Invite Friend"
            // at 180. The black layer sits under the blue tint.
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y + 103 + selectedIndex * 40, (int)size.X, 38), Color.Black * 0.7f);
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y + 103 + selectedIndex * 40, (int)size.X, 38), new Color(0, 148, 255) * 0.7f);

            spriteBatch.DrawString(font, "Continue", Position + new Vector2(25, 100), Color.White);

            // Rebuilt each frame from the current setting, so changes made while the menu is open
            // show at once.
            strAim.Remove(0, strAim.Length);
            strAim.Append("Aim Speed: ");
            strAim.AppendWithoutGarbage(Main.gameSettings.AimSpeed);

            spriteBatch.DrawString(font, strAim, Position + new Vector2(25, 140), Color.White);
            spriteBatch.DrawString(font, "Invite Friend", Position + new Vector2(25, 180), Color.White);
            spriteBatch.DrawString(font, "Invite Party", Position + new Vector2(25, 220), Color.White);
            spriteBatch.DrawString(font, "Respawn", Position + new Vector2(25, 260), Color.White);
            spriteBatch.DrawString(font, "Help", Position + new Vector2(25, 300), Color.White);
            spriteBatch.DrawString(font, "Exit", Position + new Vector2(25, 340), Color.White);

            if (showHelp)
            {
                // Drawn last at the screen origin so it covers the panel.
                spriteBatch.Draw(help, Vector2.Zero, Color.White);
            }
        }

        #endregion
    }
}
