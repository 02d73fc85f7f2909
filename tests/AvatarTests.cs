using System;
using System.Collections.Generic;
using System.Reflection;
using CustomAvatarAnimation;
using FPS.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The avatar stand-ins: skeleton, descriptions, keyframe playback and blending.
    /// </summary>
    public class AvatarTests
    {
        private static readonly TimeSpan Second = TimeSpan.FromSeconds(1);
        private static readonly Matrix Turned = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 1, 0);

        [Fact]
        public void EnemyHeadSphereIsAtHeadHeightInTheBindPose()
        {
            AvatarDescription description = AvatarDescription.CreateRandom();
            AvatarRenderer renderer = new AvatarRenderer(description);
            Vector3 position = new Vector3(3, 2, -4);
            // Enemy.Update's world matrix, then Enemy's own BonesToWorldSpace.
            renderer.World = Matrix.CreateScale(1.4f) * Matrix.CreateWorld(position - new Vector3(0, 0.5f, 0), Vector3.Forward, Vector3.Up);
            List<Matrix> bones = new List<Matrix>(new Matrix[AvatarRenderer.BoneCount]);
            Matrix[] identity = new Matrix[AvatarRenderer.BoneCount];
            Array.Fill(identity, Matrix.Identity);
            typeof(Enemy).GetMethod("BonesToWorldSpace", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { renderer, identity, bones });

            Vector3 head = bones[19].Translation + new Vector3(0, 0.1f, 0) - position;
            Assert.InRange(head.Y, description.Height - 0.45f + 0.2f, 1.4f * description.Height - 0.5f);
            Assert.Equal(0, head.X, 3);
            Assert.Equal(0, head.Z, 3);
        }

        [Fact]
        public void DescriptionSurvivesItsBytes()
        {
            AvatarDescription sent = AvatarDescription.CreateRandom();
            byte[] bytes = sent.Description;
            AvatarDescription received = new AvatarDescription(bytes);

            Assert.Equal(1021, bytes.Length);
            Assert.True(received.IsValid);
            Assert.Equal(bytes, received.Description);
            Assert.Equal(sent.Height, received.Height);
            Assert.Equal(sent.BodyType, received.BodyType);
        }

        [Theory]
        [InlineData(500, true, 0.5f)]
        [InlineData(1250, true, 0.25f)]
        [InlineData(1250, false, 1f)]
        [InlineData(-250, true, 0.75f)]
        public void TwoKeyAnimationPlays(int elapsedMilliseconds, bool loop, float expected)
        {
            CustomAvatarAnimationPlayer player = TwoKeys();
            player.Update(TimeSpan.FromMilliseconds(elapsedMilliseconds), loop);

            AssertNear(Matrix.CreateRotationY(MathHelper.PiOver2 * expected) * Matrix.CreateTranslation(0, expected, 0), player.BoneTransforms[5]);
            Assert.Equal(Matrix.Identity, player.BoneTransforms[6]);
        }

        [Fact]
        public void BlendIsHalfwayAtHalfItsTime()
        {
            CustomAvatarAnimationPlayer still = new CustomAvatarAnimationPlayer("still", Second, new List<Keyframe> { new Keyframe { Bone = 5, Time = TimeSpan.Zero, Transform = Turned } }, new List<ExpressionKeyframe>());
            AvatarBlendedAnimation blend = new AvatarBlendedAnimation(TwoKeys());
            blend.blendTotalTime = TimeSpan.FromMilliseconds(200);

            blend.Play(still);
            blend.Update(TimeSpan.FromMilliseconds(100), true);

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
                Assert.Equal(expected[i], actual[i], 3);
            }
        }
    }
}
