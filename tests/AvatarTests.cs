/*
 * Checks keyframe playback and cross-fade blending of the avatar animation player against a
 * one-second animation with two keys on bone 5. The theory advances a fresh TwoKeys player by a
 * signed elapsed time, with or without looping, and compares the bone matrices. The fact blends
 * from that animation into a one-key still pose. Both tests compare matrices through AssertNear,
 * element by element.
 */
using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The custom avatar animation replacement: keyframe playback and blending.
    /// </summary>
    public class AvatarTests
    {
        private static readonly TimeSpan Second = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The end pose of TwoKeys and the whole still pose: a quarter turn about Y, then a lift of
        /// 1.
        /// </summary>
        private static readonly Matrix Turned = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 1, 0);

        /// <summary>
        /// Traced on the one-second span: 500 ms gives 0.5; 1250 ms looped wraps to 250 ms and
        /// gives 0.25; 1250 ms unlooped holds the last key at 1; -250 ms looped wraps back to 750
        /// ms and gives 0.75.
        /// </summary>
        [Theory]
        [InlineData(500, true, 0.5f)]
        [InlineData(1250, true, 0.25f)]
        [InlineData(1250, false, 1f)]
        [InlineData(-250, true, 0.75f)]
        public void TwoKeyAnimationPlays(int elapsedMilliseconds, bool loop, float expected)
        {
            CustomAvatarAnimationPlayer player = TwoKeys();
            player.Update(TimeSpan.FromMilliseconds(elapsedMilliseconds), loop);

            // The expected matrix scales the angle and the lift by the same fraction, so the
            // rotation and the translation must each be interpolated on their own.
            AssertNear(Matrix.CreateRotationY(MathHelper.PiOver2 * expected) * Matrix.CreateTranslation(0, expected, 0), player.BoneTransforms[5]);
            // Bone 6 has no keys, so it must stay at identity.
            Assert.Equal(Matrix.Identity, player.BoneTransforms[6]);
        }

        [Fact]
        public void BlendIsHalfwayAtHalfItsTime()
        {
            CustomAvatarAnimationPlayer still = new CustomAvatarAnimationPlayer("still", Second, new List<Keyframe> { new Keyframe { Bone = 5, Time = TimeSpan.Zero, Transform = Turned } }, new List<ExpressionKeyframe>());
            AvatarBlendedAnimation blend = new AvatarBlendedAnimation(TwoKeys());
            // With a 200 ms blend and a 100 ms update, the blend weight is one half.
            blend.blendTotalTime = TimeSpan.FromMilliseconds(200);

            blend.Play(still);
            blend.Update(TimeSpan.FromMilliseconds(100), true);

            // The expected pose is an eighth turn and a lift of 0.5, midway between identity (the
            // first key of TwoKeys) and Turned (the still pose).
            AssertNear(Matrix.CreateRotationY(MathHelper.PiOver4) * Matrix.CreateTranslation(0, 0.5f, 0), blend.BoneTransforms[5]);
        }

        private static CustomAvatarAnimationPlayer TwoKeys()
        {
            List<Keyframe> keys = new List<Keyframe>
            {
                new Keyframe { Bone = 5, Time = TimeSpan.Zero, Transform = Matrix.Identity },
                new Keyframe { Bone = 5, Time = Second, Transform = Turned },
            };
            return new CustomAvatarAnimationPlayer("two keys", Second, keys, new List<ExpressionKeyframe>());
        }

        private static void AssertNear(Matrix expected, Matrix actual)
        {
            for (int i = 0; i < 16; i++)
            {
                // Compares all 16 elements of the Matrix indexer, rounded to 3 decimal places.
                Assert.Equal(expected[i], actual[i], 3);
            }
        }
    }
}
