using Microsoft.Xna.Framework;

namespace FPS.Effects
{
    /// <summary>
    /// Post-process glow, tuned by its Settings. Main keeps it invisible, and the content holds no
    /// bloom shader, so BeginDraw and Draw leave the frame exactly as drawn.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings { get; private set; }

        public BloomComponent(Game game)
            : base(game)
        {
            Settings = new BloomSettings();
        }

        /// <summary>
        /// Would send the scene to the bloom's target; while invisible the scene goes to the screen.
        /// </summary>
        public void BeginDraw()
        {
        }
    }
}
