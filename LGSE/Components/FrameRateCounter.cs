namespace LGSE.Components
{
    /// <summary>
    /// A frame rate display; the game only keeps a field of this type and never creates one.
    /// </summary>
    public class FrameRateCounter
    {
    }
}
