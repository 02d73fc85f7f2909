using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The main menu's own screens: Options, Games, Unlockables, Tell your friends, Purchase.
    /// </summary>
    public partial class JobTests
    {
        [Fact]
        public void J06_OptionsInvertYSavedWithBAndLoadedAtTheNextStart()
        {
            game.ToMainMenu();
            string file = Path.Combine(game.SaveFolder, game.Run(() => Gamer.SignedInGamers[PlayerIndex.One].Gamertag), "Settings.xml");
            try
            {
                game.Choose("Options");
                Menu options = game.Field<Menu>("menuOptions");
                while (options.SelectedIndex != 0)
                    game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                Assert.True(Main.gameSettings.isInverted);
                game.Press(Buttons.B);
                Assert.Equal(Main.GameState.mainMenu, Main.gameState);
                Assert.True(game.Until(() => File.Exists(file) && File.ReadAllText(file).Contains("<isInverted>true</isInverted>")));

                GamerServicesComponent.SimulateSignOut();
                Assert.True(game.Until(() => Main.gameState == Main.GameState.start));
                // As a new start of the program has it: the defaults until the file is read.
                game.Run(() => Main.gameSettings = new GameSettings());
                game.ToMainMenu();
                Assert.True(Main.gameSettings.isInverted);
                game.Choose("Options");
                Assert.Equal("Invert Y-Axis: On", options.Buttons[0].Name);
            }
            finally
            {
                if (File.Exists(file))
                    File.Delete(file);
                game.Run(() => Main.gameSettings.isInverted = false);
            }
        }

        [Fact]
        public void J07_GamesAShowsTheNextPictureXThePreviousBGoesBack()
        {
            game.ToMainMenu();
            game.Choose("Games");
            Assert.Equal(Main.GameState.menuGames, Main.gameState);
            GamesMenu games = game.Field<GamesMenu>("gamesMenu");
            int first = game.Field<int>("selectedIndex", games);
            game.Press(Buttons.A);
            Assert.Equal((first + 1) % 5, game.Field<int>("selectedIndex", games));
            game.Press(Buttons.X);
            Assert.Equal(first, game.Field<int>("selectedIndex", games));
            game.Press(Buttons.B);
            Assert.Equal(Main.GameState.mainMenu, Main.gameState);
        }

        [Fact]
        public void J08_UnlockablesShowsTheRewardAndBGoesBack()
        {
            game.ToMainMenu();
            game.Choose("Unlockables");
            Assert.Equal(Main.GameState.menuRewards, Main.gameState);
            Assert.True(game.Until(() => game.Field<LGSE.Helpers.FadeTimer>("fadeRewardsMenu").TransitionPosition == 1, 120));
            // The reward picture (a flat placeholder colour) fills the middle of the screen.
            Assert.Equal(new Color(210, 90, 75), DrawnAt(700, 300));
            game.Press(Buttons.B);
            Assert.Equal(Main.GameState.mainMenu, Main.gameState);
        }

        [Fact]
        public void J09_TellYourFriendsOpensTheComposeMessageGuide()
        {
            // The stand-in signs in only a LIVE profile that is not a guest, so the message box
            // branch for other profiles cannot be reached here.
            game.ToMainMenu();
            string before = Guide.LastShown;
            game.Choose("Tell your friends");
            // Each screen shown is a new string, so a different reference means a new screen.
            Assert.NotSame(before, Guide.LastShown);
            Assert.StartsWith("Compose message", Guide.LastShown);
            Assert.EndsWith("that you can play with your avatars!", Guide.LastShown);
            Assert.False(Main.MessageBoxManager.isMessageDisplayed);
        }

        [Fact]
        public void J10_PurchaseOpensTheMarketplaceAndTheGameStaysATrial()
        {
            game.ToMainMenu();
            string before = Guide.LastShown;
            game.Choose("Purchase");
            game.Frames(2);
            Assert.NotSame(before, Guide.LastShown);
            Assert.StartsWith("Marketplace", Guide.LastShown);
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(Main.GameState.mainMenu, Main.gameState);
            Assert.Equal(8, game.Field<Menu>("menuMainMenu").Buttons.Count);
        }

        /// <summary>The colour of one pixel of the next frame, read after everything is drawn on it.</summary>
        Color DrawnAt(int x, int y)
        {
            PixelProbe probe = game.Run(() =>
            {
                PixelProbe p = new PixelProbe(game.Game, new Rectangle(x, y, 1, 1));
                game.Game.Components.Add(p);
                return p;
            });
            Assert.True(game.Until(() => probe.Seen != null, 10));
            game.Run(() => game.Game.Components.Remove(probe));
            return probe.Seen.Value;
        }

        /// <summary>Drawn last of the frame (after Main's drawing), it reads one pixel of the back buffer.</summary>
        sealed class PixelProbe : DrawableGameComponent
        {
            readonly Rectangle at;
            public Color? Seen;

            public PixelProbe(Game game, Rectangle at) : base(game)
            {
                this.at = at;
                DrawOrder = int.MaxValue;
            }

            public override void Draw(GameTime gameTime)
            {
                Color[] pixel = new Color[1];
                GraphicsDevice.GetBackBufferData(at, pixel, 0, 1);
                Seen = pixel[0];
            }
        }
    }
}
