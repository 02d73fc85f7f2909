namespace FPS.Effects
{
    /// <summary>
    /// The values a bloom pass is tuned by; the game sets all six (normal look, hit flash, god
    /// mode, death fade).
    /// </summary>
    public class BloomSettings
    {
        public float BlurAmount { get; set; }
        public float BloomIntensity { get; set; }
        public float BloomSaturation { get; set; }
        public float BloomThreshold { get; set; }
        public float BaseIntensity { get; set; }
        public float BaseSaturation { get; set; }
    }
}
