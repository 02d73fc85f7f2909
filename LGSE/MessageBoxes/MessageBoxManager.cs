using System.Collections.Generic;
using System.Text;
using LGSE.Globals;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LGSE.MessageBoxes
{
    /// <summary>
    /// Queues message boxes and shows the first over everything else. The shown box takes the
    /// controlling player's pad (any pad while there is none): A answers a box with buttons, B one
    /// with Cancel; it then raises ButtonPressed and goes. A box without buttons stays until its
    /// owner sets Delete.
    /// </summary>
    public class MessageBoxManager
    {
        const int PanelWidth = 640, Padding = 20;

        /// <summary>
        /// The manager that loaded last (the game has one): other LGSE screens ask it whether a box
        /// holds the pads.
        /// </summary>
        internal static MessageBoxManager Loaded;

        List<MessageBox> boxes = new List<MessageBox>();
        SpriteFont font;
        Texture2D white;

        /// <summary>
        /// The shown box's message broken into lines that fit the panel, kept while it is shown.
        /// </summary>
        MessageBox wrappedBox;
        string wrappedMessage;

        /// <summary>
        /// True while a box is shown (one not marked Delete).
        /// </summary>
        public bool isMessageDisplayed
        {
            get { return Shown != null; }
        }

        MessageBox Shown
        {
            get
            {
                foreach (MessageBox box in boxes)
                {
                    if (!box.Delete)
                    {
                        return box;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Loads the font; the panel texture is made on the content manager's graphics device.
        /// </summary>
        public void LoadContent(ContentManager content, string fontAssetName)
        {
            font = content.Load<SpriteFont>(fontAssetName);
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            white = new Texture2D(graphics.GraphicsDevice, 1, 1);
            white.SetData(new[] { Color.White });
            Loaded = this;
        }

        /// <summary>
        /// Queues the box behind those already waiting; a box already queued stays in its place. Either
        /// way it is shown again even if Delete was set.
        /// </summary>
        public void AddMessageBox(MessageBox messageBox)
        {
            messageBox.Delete = false;
            if (!boxes.Contains(messageBox))
            {
                messageBox.isReady = false;
                boxes.Add(messageBox);
            }
        }

        public void ClearAllMessageBoxes()
        {
            boxes.Clear();
        }

        /// <summary>
        /// Drops deleted boxes and lets the shown box take its answer. A box answers only from the
        /// update after the one that first found it shown.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            boxes.RemoveAll(box => box.Delete);
            if (boxes.Count == 0)
            {
                return;
            }

            MessageBox shown = boxes[0];
            if (!shown.isReady)
            {
                shown.isReady = true;
                return;
            }

            PlayerIndex? pad = GameHelper.ControllingPlayer;
            if (shown.Buttons != MessageBoxButtons.None && InputState.IsNewButtonPress(Buttons.A, pad))
            {
                Answer(shown, Buttons.A);
            }
            else if (shown.Buttons == MessageBoxButtons.OKCancel && InputState.IsNewButtonPress(Buttons.B, pad))
            {
                Answer(shown, Buttons.B);
            }
        }

        /// <summary>
        /// Takes the box away, then tells its owner, who may queue it or another box again.
        /// </summary>
        void Answer(MessageBox box, Buttons button)
        {
            boxes.Remove(box);
            box.Answer(button);
        }

        /// <summary>
        /// Draws the shown box, if any, in its own sprite batch: the screen dimmed, a panel with the
        /// title in the box's colour, the message and the answers it takes.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            MessageBox box = Shown;
            if (box == null)
            {
                return;
            }

            if (box != wrappedBox)
            {
                wrappedBox = box;
                wrappedMessage = Wrap(box.Message, PanelWidth - 2 * Padding);
            }

            string answers = box.Buttons == MessageBoxButtons.OK ? "A  OK"
                : box.Buttons == MessageBoxButtons.OKCancel ? "A  OK     B  Cancel" : null;
            Vector2 messageSize = font.MeasureString(wrappedMessage);
            int titleHeight = font.LineSpacing + Padding;
            int height = titleHeight + Padding + (int)messageSize.Y + Padding + (answers != null ? font.LineSpacing + Padding : 0);

            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            Rectangle panel = new Rectangle((viewport.Width - PanelWidth) / 2, (viewport.Height - height) / 2, PanelWidth, height);

            spriteBatch.Begin();
            spriteBatch.Draw(white, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * 0.5f);
            spriteBatch.Draw(white, panel, Color.Black * 0.85f);
            spriteBatch.Draw(white, new Rectangle(panel.X, panel.Y, panel.Width, titleHeight), box.Color);
            spriteBatch.DrawString(font, box.Title, new Vector2(panel.X + Padding, panel.Y + Padding / 2), Color.White);
            spriteBatch.DrawString(font, wrappedMessage, new Vector2(panel.X + Padding, panel.Y + titleHeight + Padding), Color.White);
            if (answers != null)
            {
                Vector2 size = font.MeasureString(answers);
                spriteBatch.DrawString(font, answers, new Vector2(panel.Right - Padding - size.X, panel.Bottom - Padding - font.LineSpacing), Color.White);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Breaks the text into lines no wider than width, at spaces.
        /// </summary>
        string Wrap(string text, float width)
        {
            StringBuilder result = new StringBuilder();
            StringBuilder line = new StringBuilder();
            foreach (string word in (text ?? "").Split(' '))
            {
                string tried = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && font.MeasureString(tried).X > width)
                {
                    result.Append(line).Append('\n');
                    line.Clear().Append(word);
                }
                else
                {
                    line.Clear().Append(tried);
                }
            }
            return result.Append(line).ToString();
        }
    }
}
