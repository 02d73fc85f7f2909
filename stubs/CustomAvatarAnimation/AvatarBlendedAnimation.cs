// Replacement for the blended avatar animation helper that came with the custom avatar animation code
// (AvatarBlendedAnimation): moves smoothly from one animation to the next.
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays one animation at a time. Play(next) blends from the pose shown at that moment to the
    /// playing next animation over blendTotalTime (measured in animation time, either direction).
    /// </summary>
    public class AvatarBlendedAnimation : IAvatarAnimation
    {
        readonly Matrix[] transforms = new Matrix[AvatarRenderer.BoneCount];
        readonly Matrix[] blendFrom = new Matrix[AvatarRenderer.BoneCount];
        IAvatarAnimation current;
        TimeSpan blendTime;
        bool blending;

        public AvatarBlendedAnimation(IAvatarAnimation startAnimation)
        {
            current = startAnimation;
            current.BoneTransforms.CopyTo(transforms, 0);
            BoneTransforms = new ReadOnlyCollection<Matrix>(transforms);
        }

        public TimeSpan blendTotalTime { get; set; }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public void Play(IAvatarAnimation animation)
        {
            transforms.CopyTo(blendFrom, 0);
            current = animation;
            blendTime = TimeSpan.Zero;
            blending = true;
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            current.Update(elapsedAnimationTime, loop);
            if (blending)
            {
                blendTime += elapsedAnimationTime.Duration();
                blending = blendTime < blendTotalTime;
            }
            float amount = blending ? (float)blendTime.Ticks / blendTotalTime.Ticks : 1f;
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i] = amount < 1f
                    ? CustomAvatarAnimationPlayer.Interpolate(blendFrom[i], current.BoneTransforms[i], amount)
                    : current.BoneTransforms[i];
            }
        }
    }
}
