using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LGSE.Helpers
{
    /// <summary>
    /// A texture drawn centred on its position with a scale that swings smoothly between a smallest
    /// and a largest value, once each way per period.
    /// </summary>
    public class Pulse
    {
        Texture2D texture;
        TimeSpan period;
        float minScale, maxScale;
        FadeTimer timer = new FadeTimer();

        public Pulse(Game game, string textureName, TimeSpan period, float minScale, float maxScale)
        {
            texture = game.Content.Load<Texture2D>(textureName);
            this.period = period;
            this.minScale = minScale;
            this.maxScale = maxScale;
        }

        public void Update(GameTime gameTime)
        {
            timer.PulseTransition(gameTime, period);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, Color color)
        {
            float scale = MathHelper.SmoothStep(minScale, maxScale, timer.TransitionPosition);
            Vector2 origin = new Vector2(texture.Width, texture.Height) / 2;
            spriteBatch.Draw(texture, position, null, color, 0f, origin, scale, SpriteEffects.None, 0f);
        }
    }
}
