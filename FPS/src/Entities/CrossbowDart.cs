/*
 * Replaces the colored bullet with the crossbow arrow model, ignores the color argument, and keeps
 * it hidden until a shot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace FPS.Entities
{
    public class CrossbowDart : Dart
    {
        public override void LoadContent(ContentManager content, int color)
        {
            this.bullet = new ModelEntity("Weapons/CrossBowDartArrow");

            this.bullet.LoadContent(content);
            this.bullet.Alpha = 0.0f;
        }
    }
}
