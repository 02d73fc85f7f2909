/*
 * Runs whole-game jobs through one GameFixture that all the jobs in the class share, so each job
 * starts from the state the earlier ones left. ByName orders the jobs by method name: the J01 job
 * sees the first load, and the J99 job, which ends the program, runs last. The jobs press buttons
 * and step frames through the fixture and read game state by static members or by field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace FPS.Tests
{
    /// <summary>Runs the jobs in the order of their names, so Exit comes last.</summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name);
    }

    /// <summary>
    /// One test a job, through the real Main as the start runs it: the virtual pad pressed, frames
    /// stepped. The jobs share the one game of the process.
    /// </summary>
    [TestCaseOrderer("FPS.Tests.ByName", "Tests")]
    public partial class JobTests : IClassFixture<GameFixture>
    {
        /// <summary>
        /// xUnit creates one fixture for the whole class and passes that same instance to every
        /// test.
        /// </summary>
        readonly GameFixture game;

        public JobTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void J01_StartLoadsContentOnTheLoadingThreadThenAsksForStart()
        {
            // A sign-out while the content loads keeps the loading screen until the loading is done.
            GamerServicesComponent.SimulateSignOut();
            // The sign-out comes while the content is still loading, and the game must still reach
            // the start screen within the bound of 3000.
            Assert.True(game.Until(() => Main.gameState == Main.GameState.start, 3000));
            Assert.NotNull(game.Run(() => Main.LiveDisplayMessage));
            Assert.False(Main.isLoadingGame);
        }

        [Fact]
        public void J02_StartSignsInChoosesStorageAndOpensTheTrialMainMenu()
        {
            game.ToMainMenu();
            // After reaching the main menu, pad One controls the game, storage is ready, and the
            // trial main menu shows 8 buttons.
            Assert.Equal(PlayerIndex.One, GameHelper.ControllingPlayer);
            Assert.True(Main.SaveDevice.IsReady);
            Assert.Equal(8, game.Field<Menu>("menuMainMenu").Buttons.Count);
        }

        [Fact]
        public void J03_MainMenuMovesAndBGoesBackToTheStartScreen()
        {
            game.ToMainMenu();
            Menu menu = game.Field<Menu>("menuMainMenu");
            int before = menu.SelectedIndex;
            // Holding the stick down for two frames and then releasing it must move the selection
            // by exactly one and wrap around the count, so index 7 of 8 goes to 0.
            game.Run(() => VirtualPad.VirtualGamePad.SetLeftStick(new Vector2(0, -1)));
            game.Frames(2);
            game.Run(() => VirtualPad.VirtualGamePad.SetLeftStick(Vector2.Zero));
            game.Frames(2);
            Assert.Equal((before + 1) % menu.Buttons.Count, menu.SelectedIndex);

            // B returns to the start screen and clears the controlling player.
            game.Press(Buttons.B);
            Assert.True(game.Until(() => Main.gameState == Main.GameState.start));
            Assert.Null(GameHelper.ControllingPlayer);
        }

        [Fact]
        public void J14_SignOutOnAnyScreenGoesBackToTheStartScreen()
        {
            game.ToMainMenu();
            game.Choose("Games");
            Assert.True(game.Until(() => Main.gameState == Main.GameState.menuGames));
            // Signing out from the Games screen, not only from the main menu, must also return to
            // the start screen.
            GamerServicesComponent.SimulateSignOut();
            Assert.True(game.Until(() => Main.gameState == Main.GameState.start));
            Assert.Null(GameHelper.ControllingPlayer);
        }

        [Fact]
        public void J99_ExitAsksFirstThenFadesOutAndEndsTheProgram()
        {
            game.ToMainMenu();
            game.Choose("Exit");
            // Choosing Exit first shows a confirmation box; B closes it and stays on the main
            // menu.
            Assert.True(Main.MessageBoxManager.isMessageDisplayed);
            game.Press(Buttons.B);
            Assert.False(Main.MessageBoxManager.isMessageDisplayed);
            Assert.Equal(Main.GameState.mainMenu, Main.gameState);

            game.Choose("Exit");
            game.Press(Buttons.A);
            // A confirms the exit, and the game must end within 30 seconds with its state set to
            // exit.
            Assert.True(game.Ended(TimeSpan.FromSeconds(30)));
            Assert.Equal(Main.GameState.exit, Main.gameState);
        }
    }
}
