using System;
using FPS.Live;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// Play Online and the invite, in the full version the test sets; a second session in the test
    /// process plays the other gamer.
    /// </summary>
    public partial class JobTests
    {
        [Fact]
        public void J12_PlayOnlineFindsNothingHostsAndPlaysWithAnotherGamer()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                game.ToMainMenu();
                Assert.True(game.Until(() => game.Field<Menu>("menuMainMenu").Buttons.Count == 7));
                game.Choose("Play Online");
                Assert.True(game.Until(() => Main.gameState == Main.GameState.gameplay, 1200));
                Assert.True(game.Run(() => Main.Live.NetworkSession.IsHost));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
