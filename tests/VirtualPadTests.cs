using LGSE.Globals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VirtualPad;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The virtual game pad as the screens see it: through MonoGame's GamePad and InputState.
    /// </summary>
    public class VirtualPadTests
    {
        [Fact]
        public void PressOfAIsNewForOneUpdate()
        {
            using (Game game = new Game())
            {
                new GraphicsDeviceManager(game);
                VirtualGamePad.Attach(game);
                // The first frame handles SDL's controller-added event: MonoGame opens the pad.
                game.RunOneFrame();
                InputState.Update();

                VirtualGamePad.SetButton(Buttons.A, true);
                game.RunOneFrame();
                InputState.Update();
                bool first = InputState.IsNewButtonPress(Buttons.A, PlayerIndex.One);
                game.RunOneFrame();
                InputState.Update();
                bool second = InputState.IsNewButtonPress(Buttons.A, PlayerIndex.One);
                VirtualGamePad.SetButton(Buttons.A, false);

                Assert.True(first);
                Assert.False(second);
            }
        }
    }
}
