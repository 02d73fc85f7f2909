using LGSE.Globals;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LGSE.MessageBoxes
{
    /// <summary>
    /// A labelled action pressed with one pad button; it raises ClickEnd with the pad that pressed it.
    /// </summary>
    public class Button
    {
        public delegate void FiredEvent(object sender, PlayerIndex playerIndex);

        public event FiredEvent ClickEnd;

        readonly Buttons padButton;

        /// <summary>
        /// The pad button's name and the text, as drawn.
        /// </summary>
        readonly string label;

        internal Button(string text, Buttons padButton)
        {
            this.padButton = padButton;
            label = padButton + "  " + text;
        }

        /// <summary>
        /// Presses the button on a new press of its pad button by the controlling player (any pad while
        /// there is none).
        /// </summary>
        internal void Update()
        {
            PlayerIndex playerIndex;
            if (InputState.IsNewButtonPress(padButton, GameHelper.ControllingPlayer, out playerIndex) && ClickEnd != null)
            {
                ClickEnd(this, playerIndex);
            }
        }

        /// <summary>
        /// Draws the label with a shadow; returns the width drawn.
        /// </summary>
        internal float Draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 position, float scale)
        {
            spriteBatch.DrawString(font, label, position + new Vector2(2), Color.Black, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, label, position, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            return font.MeasureString(label).X * scale;
        }
    }
}
