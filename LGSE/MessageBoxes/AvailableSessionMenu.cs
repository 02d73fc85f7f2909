using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LGSE.MessageBoxes
{
    /// <summary>
    /// The line under the list of sessions found: a message and two buttons, X to create a session
    /// and Y to create a private one. It draws and takes the pad only while enabled, and not while a
    /// message box is shown.
    /// </summary>
    public class AvailableSessionMenu
    {
        const float Scale = 0.6f;
        static readonly Vector2 Position = new Vector2(150, 580);

        SpriteFont font;

        public Button createSession { get; } = new Button("Create Session", Buttons.X);

        public Button createPrivateSession { get; } = new Button("Create Private Session", Buttons.Y);

        public string Message { get; set; }

        public bool isEnabled { get; set; }

        public void LoadContent(Game game)
        {
            font = game.Content.Load<SpriteFont>("Fonts/MenuFont");
        }

        /// <summary>
        /// Each button answers its pad button; the second is checked again in case the first opened a box.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (TakesInput)
            {
                createSession.Update();
            }
            if (TakesInput)
            {
                createPrivateSession.Update();
            }
        }

        bool TakesInput
        {
            get { return isEnabled && !(MessageBoxManager.Loaded != null && MessageBoxManager.Loaded.isMessageDisplayed); }
        }

        /// <summary>
        /// Draws inside the caller's sprite batch.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isEnabled)
            {
                return;
            }

            if (Message != null)
            {
                spriteBatch.DrawString(font, Message, Position + new Vector2(2), Color.Black, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, Message, Position, Color.White, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
            }

            Vector2 buttons = Position + new Vector2(0, font.LineSpacing * Scale);
            float width = createSession.Draw(spriteBatch, font, buttons, Scale);
            createPrivateSession.Draw(spriteBatch, font, buttons + new Vector2(width + 40, 0), Scale);
        }
    }
}
