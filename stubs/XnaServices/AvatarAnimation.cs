// Stands in for XNA 4.0's avatar animation types (Microsoft.Xna.Framework.GamerServices: IAvatarAnimation,
// AvatarAnimation, AvatarAnimationPreset, AvatarBone). The Xbox played recorded preset animations; this
// stand-in plays a quiet standing idle on the stand-in skeleton of AvatarRenderer.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An animation that poses the avatar's AvatarRenderer.BoneCount bones. Each transform is local to
    /// the bone and applied before its bind pose (Matrix.Identity is the bind pose).
    /// </summary>
    public interface IAvatarAnimation
    {
        ReadOnlyCollection<Matrix> BoneTransforms { get; }

        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand3,
    }

    /// <summary>
    /// Bones of the stand-in skeleton that the game names (the full layout is in AvatarRenderer).
    /// </summary>
    public enum AvatarBone
    {
        /// <summary>Parent of the whole upper body; the legs hang from the root, bone 0.</summary>
        BackLower = 1,

        /// <summary>Parent of the head (bone 19) and the face.</summary>
        Neck = 17,
    }

    /// <summary>
    /// A standing preset: the bind pose, breathing slowly (the upper back sways a little) over one
    /// cycle whose length depends on the preset.
    /// </summary>
    public class AvatarAnimation : IAvatarAnimation
    {
        const int BackUpper = 4;
        const float BreathAngle = 0.03f;

        readonly Matrix[] transforms = new Matrix[AvatarRenderer.BoneCount];
        readonly TimeSpan length;
        TimeSpan position;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            length = TimeSpan.FromSeconds(animationPreset == AvatarAnimationPreset.Stand0 ? 4 : 3);
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i] = Matrix.Identity;
            }
            BoneTransforms = new ReadOnlyCollection<Matrix>(transforms);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        /// <summary>
        /// Moves the time by the (possibly negative) elapsed time: wrapping round the cycle when
        /// looping, otherwise held at either end.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            long ticks = position.Ticks + elapsedAnimationTime.Ticks;
            ticks = loop ? ((ticks % length.Ticks) + length.Ticks) % length.Ticks : Math.Clamp(ticks, 0, length.Ticks);
            position = new TimeSpan(ticks);

            double phase = MathHelper.TwoPi * position.Ticks / length.Ticks;
            transforms[BackUpper] = Matrix.CreateRotationX(BreathAngle * (float)Math.Sin(phase));
        }
    }
}
