/*
 * Uses reflection to check that the game's GetMatrixRotation returns exactly what the same-named
 * method on Main's Live object returns. It uses three matrices: identity, a yaw-pitch-roll with
 * translation, and a world matrix. The comparison is exact equality, not a tolerance.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The game's own types: the rotation helper that must agree with LIVE's.
    /// </summary>
    public class GameTypesTests
    {
        /// <summary>
        /// Matches public and private members, both instance and static.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// When given a Type, reads a static field with a null target; otherwise reads an instance
        /// field of the given object.
        /// </summary>
        static object Get(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            return type.GetField(name, Any).GetValue(owner is Type ? null : owner);
        }

        [Fact]
        public void GetMatrixRotationGivesWhatLiveGives()
        {
            object live = Get(typeof(Main), "Live");
            MethodInfo liveRotation = live.GetType().GetMethod("GetMatrixRotation", Any);
            // The game's method is looked up by its full type name in Main's assembly.
            MethodInfo gameRotation = typeof(Main).Assembly.GetType("FPS.GameOptions").GetMethod("GetMatrixRotation", Any);

            Matrix[] matrices =
            {
                Matrix.Identity,
                Matrix.CreateFromYawPitchRoll(0.7f, -0.3f, 0.1f) * Matrix.CreateTranslation(4, 1.9f, -7),
                Matrix.CreateWorld(new Vector3(-20, 13, -33), new Vector3(0.81f, -0.04f, 0.59f), Vector3.Up),
            };
            foreach (Matrix matrix in matrices)
            {
                // Live's method is called on the Live instance, and the game's method as a static
                // one with a null target.
                Vector3 expected = (Vector3)liveRotation.Invoke(live, new object[] { matrix });
                Vector3 actual = (Vector3)gameRotation.Invoke(null, new object[] { matrix });
                Assert.Equal(expected, actual);
            }
            // Guards against both methods returning zero and so agreeing trivially on a matrix
            // that really has a rotation.
            Assert.NotEqual(Vector3.Zero, (Vector3)gameRotation.Invoke(null, new object[] { matrices[1] }));
        }
    }
}
