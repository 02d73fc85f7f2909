/*
 * Runs a vertical list of buttons for the controlling player's controller. Update reads input only
 * while the menu is visible and enabled and no message box is shown. Input moves a wrapping
 * selection index, and A raises Click. Each frame the buttons get their fade state and the current
 * selection, and they draw at the menu's vertical position. LoadContent must run before the first
 * update, because it loads the swoosh sound used by input handling and stores the MenuManager that
 * Draw passes to the buttons.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LGSE.Helpers;
using LGSE.Globals;
#endregion

namespace FPS
{
    internal class Menu
    {
        /// <summary>
        /// Buttons are kept in selection order, and SelectedIndex is a position in this list.
        /// </summary>
        public List<Button> Buttons = new List<Button>();
        public int MaxWidth = 450;
        public float Scale = 1;
        public int PositionY = 100;

        /// <summary>
        /// Set in LoadContent and handed to every button when it draws.
        /// </summary>
        private MenuManager menuManager;

        public delegate void FiredEvent(object sender, int SelectedIndex, PlayerIndex playerIndex);

        public event FiredEvent Click;

        /// <summary>
        /// isVisible gates both Update and Draw, while isEnabled only gates input and the buttons'
        /// FadeIn flag.
        /// </summary>
        public bool isVisible;
        public bool isEnabled;

        public int SelectedIndex;

        SoundEffect sfxSwoosh;

        public virtual void LoadContent(Game game, MenuManager menuManager)
        {
            sfxSwoosh = game.Content.Load<SoundEffect>("SFX/swoosh");
            this.menuManager = menuManager;
            foreach (Button button in Buttons)
            {
                button.LoadContent(game, menuManager);
            }
        }

        public virtual void UpdateInput(GameTime gameTime)
        {
            if (!isEnabled)
                return;

            // A stick moves the selection only on the frame it first passes 0.35 upward, and only
            // if neither stick was past the threshold last frame, so holding a stick moves the
            // selection just once.
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y > 0.35f | InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y > 0.35f)
                if (InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y < 0.35f)
                    if (InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y < 0.35f)
                    {
                        SelectedIndex--;
                        sfxSwoosh.Play(0.5f, 0, 0f);
                    }

            // This mirrors the upward check at -0.35 and plays the swoosh at a slightly higher
            // pitch.
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y < -0.35f | InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y < -0.35f)
                if (InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y > -0.35f)
                    if (InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y > -0.35f)
                    {
                        SelectedIndex++;
                        sfxSwoosh.Play(0.5f, 0.1f, 0f);
                    }

            if (InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadDown, GameHelper.ControllingPlayer.Value))
            {
                SelectedIndex++;
                sfxSwoosh.Play(0.5f, 0.1f, 0f);
            }
            if (InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadUp, GameHelper.ControllingPlayer.Value))
            {
                SelectedIndex--;
                sfxSwoosh.Play(0.5f, 0, 0f);
            }

            // The selection wraps around: with three buttons, going up from 0 gives -1, which
            // becomes 2, and going down from 2 gives 3, which becomes 0.
            if (SelectedIndex < 0)
                SelectedIndex = Buttons.Count - 1;
            if (SelectedIndex > Buttons.Count - 1)
                SelectedIndex = 0;

            if (InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A, GameHelper.ControllingPlayer.Value))
            {
                // Click is raised directly, so a handler must be attached before the menu can be
                // enabled and A pressed.
                Click(this, SelectedIndex, GameHelper.ControllingPlayer.Value);
                InputState.Update();
                sfxSwoosh.Play(0.5f, 0, 0f);
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!isVisible)
                return;

            // While a message box is shown, input is ignored, but the buttons keep updating.
            if (!Main.MessageBoxManager.isMessageDisplayed)
                UpdateInput(gameTime);

            foreach (Button button in Buttons)
            {
                // A menu that is visible but disabled still updates its buttons, with FadeIn
                // cleared.
                if (!isEnabled)
                    button.FadeIn = false;
                else
                    button.FadeIn = true;
                button.Update(gameTime, SelectedIndex);
            }
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isVisible)
                return;

            // Every button uses the menu's PositionY as its vertical reference.
            foreach (Button button in Buttons)
                button.Draw(gameTime, spriteBatch, menuManager, PositionY);
        }
    }
}
