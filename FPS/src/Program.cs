namespace FPS
{
    static class Program
    {
        /// <summary>
        /// The start: the game, the virtual game pad that stands in for the Xbox controller, then the loop.
        /// </summary>
        static void Main(string[] args)
        {
            using (FPS.Main game = new FPS.Main())
            {
                VirtualPad.VirtualGamePad.Attach(game);
                game.Run();
            }
        }
    }
}
