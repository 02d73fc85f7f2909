// Replacement for the custom avatar animation library's player (CustomAvatarAnimationPlayer): plays
// keyframes into AvatarRenderer.BoneCount bone transforms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a keyframed animation. Each bone's transform is interpolated between the keys on either
    /// side of the current time (the first key before it, the last key after it); a bone without keys
    /// stays Matrix.Identity (its bind pose).
    /// </summary>
    public class CustomAvatarAnimationPlayer : IAvatarAnimation
    {
        readonly TimeSpan length;
        readonly List<Keyframe>[] boneKeys = new List<Keyframe>[AvatarRenderer.BoneCount];
        readonly List<ExpressionKeyframe> expressionKeyframes;
        readonly Matrix[] transforms = new Matrix[AvatarRenderer.BoneCount];
        TimeSpan position;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes, List<ExpressionKeyframe> expressionKeyframes)
        {
            if (length <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "An animation needs a length above zero.");
            }
            Name = name;
            this.length = length;
            this.expressionKeyframes = expressionKeyframes;
            for (int i = 0; i < boneKeys.Length; i++)
            {
                boneKeys[i] = new List<Keyframe>();
            }
            foreach (Keyframe key in keyframes)
            {
                boneKeys[key.Bone].Add(key);
            }
            BoneTransforms = new ReadOnlyCollection<Matrix>(transforms);
            Pose();
        }

        public string Name { get; private set; }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        /// <summary>
        /// The face of the last expression keyframe at or before the current time (default before any).
        /// </summary>
        public AvatarExpression Expression { get; private set; }

        /// <summary>
        /// Moves the time by elapsedAnimationTime, backwards when it is negative: wrapping round the
        /// length when looping, otherwise held at the start or the end.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            long ticks = position.Ticks + elapsedAnimationTime.Ticks;
            ticks = loop ? ((ticks % length.Ticks) + length.Ticks) % length.Ticks : Math.Clamp(ticks, 0, length.Ticks);
            position = new TimeSpan(ticks);
            Pose();
        }

        void Pose()
        {
            for (int bone = 0; bone < boneKeys.Length; bone++)
            {
                List<Keyframe> keys = boneKeys[bone];
                if (keys.Count == 0)
                {
                    transforms[bone] = Matrix.Identity;
                    continue;
                }
                int next = 0;
                while (next < keys.Count && keys[next].Time <= position)
                {
                    next++;
                }
                if (next == 0 || next == keys.Count)
                {
                    transforms[bone] = keys[next == 0 ? 0 : next - 1].Transform;
                    continue;
                }
                Keyframe before = keys[next - 1], after = keys[next];
                float amount = (float)(position - before.Time).Ticks / (after.Time - before.Time).Ticks;
                transforms[bone] = Interpolate(before.Transform, after.Transform, amount);
            }

            if (expressionKeyframes != null)
            {
                foreach (ExpressionKeyframe key in expressionKeyframes)
                {
                    if (key.Time <= position)
                    {
                        Expression = key.Expression;
                    }
                }
            }
        }

        /// <summary>
        /// Between two bone transforms: scale and translation linearly, rotation along the shortest
        /// arc.
        /// </summary>
        internal static Matrix Interpolate(Matrix from, Matrix to, float amount)
        {
            if (!from.Decompose(out Vector3 fromScale, out Quaternion fromRotation, out Vector3 fromTranslation)
                || !to.Decompose(out Vector3 toScale, out Quaternion toRotation, out Vector3 toTranslation))
            {
                return Matrix.Lerp(from, to, amount);
            }
            return Matrix.CreateScale(Vector3.Lerp(fromScale, toScale, amount))
                * Matrix.CreateFromQuaternion(Quaternion.Slerp(fromRotation, toRotation, amount))
                * Matrix.CreateTranslation(Vector3.Lerp(fromTranslation, toTranslation, amount));
        }
    }
}
