/*
 * Builds a collision scene from triangles: a 100 by 100 floor at y = 0 and a wall face at x = 5
 * that is 5 high. It checks a segment probe, a box sweep that slides along the wall, and a
 * frame-by-frame replay of a camera falling and settling. xUnit builds a new instance for each
 * test, so every test gets a fresh scene from the constructor.
 */
using System.Collections.Generic;
using BoxCollider;
using Microsoft.Xna.Framework;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The collision scene over a floor at y = 0 and a wall whose face is the plane x = 5, with the
    /// player's box and calls as FPSCamera makes them.
    /// </summary>
    public class CollisionTests
    {
        private const float Step = 0.4f;

        private readonly CollisionScene scene;
        /// <summary>
        /// Relative to its centre, the box is 0.7 wide and deep and reaches 1.25 up. Its bottom is
        /// raised by Step to -0.85, so a centre at y = 1.25 leaves the bottom 0.4 above the floor.
        /// </summary>
        private readonly CollisionBox box = new CollisionBox(new Vector3(-0.35f, -1.25f + Step, -0.35f), new Vector3(0.35f, 1.25f, 0.35f));

        public CollisionTests()
        {
            List<Vector3> v = new List<Vector3>();
            Quad(v, new Vector3(-50, 0, -50), new Vector3(50, 0, -50), new Vector3(50, 0, 50), new Vector3(-50, 0, 50));
            Quad(v, new Vector3(5, 0, -50), new Vector3(5, 0, 50), new Vector3(5, 5, 50), new Vector3(5, 5, -50));
            scene = new CollisionScene(v);
        }

        private static void Quad(List<Vector3> v, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            // Splits the quad a, b, c, d into the triangles a-b-c and a-c-d, as a flat vertex
            // list.
            v.AddRange(new[] { a, b, c, a, c, d });
        }

        [Fact]
        public void SegmentThroughFloorHitsItFacingUp()
        {
            float distance;
            Vector3 point, normal;
            // The segment runs from y = 2 to y = -2 and crosses the floor at (1, 0, 3), 2 units
            // from its start.
            Assert.True(scene.PointIntersect(new Vector3(1, 2, 3), new Vector3(1, -2, 3), out distance, out point, out normal));
            Assert.Equal(2f, distance, 2);
            Assert.Equal(0f, Vector3.Distance(point, new Vector3(1, 0, 3)), 2);
            Assert.Equal(Vector3.Up, normal);
        }

        [Fact]
        public void BoxMovedIntoWallStopsBeforeItAndSlides()
        {
            Vector3 start = new Vector3(4, 1.25f, 0);
            Vector3 final = Vector3.Zero;
            // Asks for a move of +2 in x and +1 in z. The wall stops the box where its 0.35 half
            // width meets x = 5, so x lands near 4.65 while z still slides the full 1.
            scene.BoxMove(box, start, start + new Vector3(2, 0, 1), 1.0f, 0.0f, 3u, ref final);

            Assert.InRange(final.X, 4.6f, 5f - 0.35f);
            Assert.Equal(1f, final.Z, 3);
            Assert.Equal(1.25f, final.Y, 3);
        }

        [Fact]
        public void BoxDroppedOntoFloorRestsOnIt()
        {
            // FPSCamera's fall, slide move and ground probe, at 60 frames a second.
            Vector3 position = new Vector3(0, 3, 0);
            float velocityY = 0f, autoMoveY = 0f, dt = 1f / 60f;
            bool onGround = false;
            for (int frame = 0; frame < 120; frame++)
            {
                // Gravity is 19.6 units per second squared, and the fall speed resets to zero
                // while the box is on the ground.
                velocityY = onGround ? 0f : velocityY - 19.6f * dt;
                // The step correction is clamped to 10 Step per second, which is about 0.067 per
                // frame at 60 frames a second.
                Vector3 next = position + new Vector3(0, velocityY * dt + MathHelper.Clamp(autoMoveY, -10f * Step * dt, 10f * Step * dt), 0);
                scene.BoxMove(box, position, next, 1.0f, 0.0f, 3u, ref next);
                position = next;

                float distance = 0f;
                Vector3 point = Vector3.Zero, normal = Vector3.Zero;
                // Probes 2 Step downward. The hit counts as ground only when the normal's Y is
                // above 0.7071, which means the surface is less than about 45 degrees from flat.
                onGround = scene.BoxIntersect(box, position, position - new Vector3(0, 2 * Step, 0), ref distance, ref point, ref normal)
                    && normal.Y > 0.7071f;
                // At rest with the centre at 1.25, the probe hits the floor 0.4 down, so the
                // correction is Step - 0.4 = 0.
                autoMoveY = onGround ? Step - distance : 0f;
            }

            Assert.True(onGround);
            // After 120 frames, which is two seconds, the box must rest with its centre 1.25 above
            // the floor.
            Assert.Equal(1.25f, position.Y, 3);
        }
    }
}
