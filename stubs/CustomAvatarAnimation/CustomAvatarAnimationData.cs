// Replacement for the custom avatar animation library's content types (CustomAvatarAnimationData, Keyframe,
// ExpressionKeyframe). Built from IntermediateSerializer XML by the content pipeline's XmlImporter and read
// at run time by MonoGame's ReflectiveReader: public parameterless constructors and public settable members.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// One avatar animation as stored in content: bone keyframes and face keyframes over Length.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name { get; set; }
        public TimeSpan Length { get; set; }

        /// <summary>
        /// Sorted by Time.
        /// </summary>
        public List<Keyframe> Keyframes { get; set; }

        /// <summary>
        /// Sorted by Time; may be empty.
        /// </summary>
        public List<ExpressionKeyframe> ExpressionKeyframes { get; set; }
    }

    /// <summary>
    /// The local transform of one bone (0..70) at one time, relative to the bone's bind pose
    /// (Matrix.Identity is the bind pose).
    /// </summary>
    public class Keyframe
    {
        public int Bone { get; set; }
        public TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// The face from one time on.
    /// </summary>
    public class ExpressionKeyframe
    {
        public TimeSpan Time { get; set; }
        public AvatarExpression Expression { get; set; }
    }
}
