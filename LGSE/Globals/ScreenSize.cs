namespace LGSE.Globals
{
    /// <summary>
    /// The size of the back buffer in pixels, set by the game at start; the layout code reads it.
    /// </summary>
    public static class ScreenSize
    {
        public static int Width { get; set; }

        public static int Height { get; set; }
    }
}
