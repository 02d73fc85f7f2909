/*
 * Keeps a short list of on-screen text notifications that fade in, hold, fade out and slide up as
 * older ones expire. The constructor registers the component as the game's ILiveMessageDisplay
 * service. ShowMessage appends entries, Update ages and repositions them, and CustomDraw renders
 * them with a SpriteBatch passed in by the caller, since the Draw override does nothing. All three
 * take the same lock, so additions from other threads cannot interleave with iteration of the
 * list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FPS.Components
{
    public class ScoreMessageDisplayComponent : DrawableGameComponent, ILiveMessageDisplay
    {
        SpriteBatch spriteBatch;
        SpriteFont font;

        List<NotificationMessage> messages = new List<NotificationMessage>();
        object syncObject = new object();

        /// <summary>
        /// A message fades in for its first 0.25 s, stays until 4 s from creation, fades out until
        /// 4.5 s, and is then removed by Update.
        /// </summary>
        static readonly TimeSpan fadeInTime = TimeSpan.FromSeconds(0.25);
        static readonly TimeSpan showTime = TimeSpan.FromSeconds(4);
        static readonly TimeSpan fadeOutTime = TimeSpan.FromSeconds(0.5);

        public ScoreMessageDisplayComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(ILiveMessageDisplay), this);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>(@"Fonts\ArialBlackMedium");
        }

        public override void Update(GameTime gameTime)
        {
            lock (syncObject)
            {
                int i = 0;
                float offset = 0;

                while (i < messages.Count)
                {
                    NotificationMessage message = messages[i];

                    // Position closes a fraction of the gap to its slot each frame: at 60 fps the
                    // factor is about 0.033, and Math.Min stops a long frame from overshooting the
                    // target.
                    float diff = offset - message.Position;
                    float scale = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
                    message.Position += diff * Math.Min(scale, 1);

                    message.Age += gameTime.ElapsedGameTime;

                    // offset advances only for messages still within showTime, so a fading message
                    // gives up its row and the ones after it slide up while it fades.
                    if (message.Age < showTime + fadeOutTime)
                    {
                        // i advances only for kept messages; after RemoveAt the next message has
                        // already moved into index i.
                        i++;
                        if (message.Age < showTime)
                            offset++;
                    }
                    else
                        messages.RemoveAt(i);
                }
            }
        }

        public void CustomDraw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            lock (syncObject)
            {
                if (messages.Count == 0)
                    return;

                Vector2 position = new Vector2(67, 125);

                foreach (NotificationMessage message in messages)
                {
                    float alpha = 1;

                    // Fade-in rises linearly, e.g. age 0.1 s gives alpha 0.4; fade-out falls from
                    // 1 at 4 s to 0 at 4.5 s, e.g. age 4.2 s leaves 0.3 s and gives 0.6.
                    if (message.Age < fadeInTime)
                        alpha = (float)message.Age.TotalSeconds / (float)fadeInTime.TotalSeconds;
                    else if (message.Age > showTime)
                    {
                        TimeSpan timeLeft = showTime + fadeOutTime - message.Age;
                        alpha = (float)timeLeft.TotalSeconds / (float)fadeOutTime.TotalSeconds;
                    }

                    position.X = 135;
                    // Rows are one font line apart from y = 105; Position is fractional while
                    // sliding, so text moves smoothly between rows.
                    position.Y = 105 + message.Position * font.LineSpacing;
                   
                    // shade
                    spriteBatch.DrawString(font, message.Text, position, new Color(0, 0, 0) * alpha, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0);
                    // The coloured copy sits one pixel right and down of the black one, leaving
                    // the black as a shadow; rebuilding from R, G, B drops the colour's own alpha
                    // so only the fade alpha applies.
                    spriteBatch.DrawString(font, message.Text, position + new Vector2(1), new Color(message.Color.R, message.Color.G, message.Color.B) * alpha, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0);
                }
            }
        }
        
        class NotificationMessage
        {
            public string Text;
            /// <summary>
            /// Row measured in font lines, not pixels.
            /// </summary>
            public float Position;
            public TimeSpan Age;
            public Color Color;

            public NotificationMessage(string text, float position, Color color)
            {
                Text = text;
                Position = position;
                Age = TimeSpan.Zero;
                Color = color;
            }
        }

        public override void Draw(GameTime gameTime)
        {
        }

        public void ShowMessage(string message, params object[] parameters)
        {
            lock (syncObject)
            {
                // A new message starts one row below the last entry, and Update then eases it
                // toward its slot.
                int offset = messages.Count;
                messages.Add(new NotificationMessage(message, offset, Color.White));
            }
        }

        public void ShowMessage(string message, Color color, params object[] parameters)
        {
            lock (syncObject)
            {
                int offset = messages.Count;
                messages.Add(new NotificationMessage(message, offset, color));
            }
        }
    }
}
