// Stands in for XNA 4.0's avatar expression types (Microsoft.Xna.Framework.GamerServices: AvatarExpression,
// AvatarEye, AvatarEyebrow, AvatarMouth). The members are the ones the game uses, some of which XNA 4.0 lacked.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An avatar's face: both eyes, both eyebrows and the mouth. The default is all Neutral.
    /// </summary>
    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }

    public enum AvatarEye
    {
        Neutral,
        Angry,
        Blink,
        Confused,
        Happy,
        Laughing,
        LookDown,
        LookLeft,
        LookRight,
        LookUp,
        Sad,
        Shocked,
        Yawning,
        Sheepish,
        Sleepy,
        Surprised,
    }

    public enum AvatarEyebrow
    {
        Neutral,
        Angry,
        Confused,
        Raised,
        Sad,
        Sorry,
    }

    public enum AvatarMouth
    {
        Neutral,
        Angry,
        Confused,
        Happy,
        Laughing,
        PhoneticAi,
        PhoneticDth,
        PhoneticEe,
        PhoneticFv,
        PhoneticL,
        PhoneticO,
        Sad,
        Shocked,
        Surprised,
    }
}
