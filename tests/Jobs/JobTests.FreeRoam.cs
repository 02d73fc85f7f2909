/*
 * Drives the running game through the shared fixture into Free Roam and checks landing, walking,
 * looking, jumping, firing, pickups and the pause menu. FreeRoam navigates there and reads
 * Gameplay by field name. StandOn moves the camera onto a pickup, and PauseChoose steps the pause
 * selection. Inputs are set on the virtual pad inside game.Run, and each is released before its
 * assert so that a failure leaves no input held for the jobs that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FPS.Entities;
using LGSE.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Powerups;
using VirtualPad;
using Xunit;

namespace FPS.Tests
{
    /// <summary>Free Roam and the pause menu.</summary>
    public partial class JobTests
    {
        /// <summary>From any screen through the main menu into Free Roam; gives the game's Gameplay.</summary>
        Gameplay FreeRoam()
        {
            game.ToMainMenu();
            game.Choose("Free Roam");
            Assert.True(game.Until(() => Main.gameState == Main.GameState.gameplay));
            // Reads the Main field named "gameplay" through the fixture, so it depends on that
            // field's name.
            return game.Field<Gameplay>("gameplay");
        }

        /// <summary>Moves the camera onto the level's pickup of that type (walking there takes too long).</summary>
        Powerup StandOn(Gameplay gameplay, powerupType type)
        {
            // First throws if the level has no pickup of that type.
            Powerup pickup = game.Field<List<Powerup>>("Powerups", gameplay).First(p => p.PowerupType == type);
            game.Run(() =>
            {
                // Keeps the camera's current orientation and only replaces the translation,
                // placing the eye 1.25 above the pickup.
                Matrix at = Main.FPSCamera.transform;
                at.Translation = pickup.Position + new Vector3(0, 1.25f, 0);
                Main.FPSCamera.Reset(at);
            });
            return pickup;
        }

        /// <summary>Moves the pause menu's selection down to the row, then presses A.</summary>
        void PauseChoose(int row)
        {
            // Each pass reads the selection on the game's side, then presses down once.
            while (game.Run(() => game.Field<int>("selectedIndex", Gameplay.menu)) != row)
                game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
        }

        Vector3 Eye() => game.Run(() => Main.FPSCamera.WorldMatrix.Translation);

        [Fact]
        public void J04_FreeRoamLandsWalksLooksJumpsAndFires()
        {
            Player player = game.Field<Player>("localPlayer", FreeRoam());
            Assert.True(game.Until(() => Main.FPSCamera.onGround));
            game.Frames(30);
            Vector3 rest = Eye();
            // At rest after landing, the eye must sit between 1.85 and 1.95.
            Assert.InRange(rest.Y, 1.85f, 1.95f);

            // The game runs on while the test waits, so each input is held until its effect shows.
            game.Run(() => VirtualGamePad.SetLeftStick(new Vector2(0, 1)));
            // Walking forward must carry the eye more than 2 units from rest before the second
            // argument's bound runs out.
            bool walked = game.Until(() => Vector3.Distance(rest, Main.FPSCamera.WorldMatrix.Translation) > 2, 120);
            game.Run(() => VirtualGamePad.SetLeftStick(Vector2.Zero));
            Assert.True(walked);

            Vector3 forward = game.Run(() => Main.FPSCamera.WorldMatrix.Forward);
            game.Run(() => VirtualGamePad.SetRightStick(new Vector2(1, 0)));
            // A dot product below 0.9 means the forward vector has turned more than about 26
            // degrees.
            bool looked = game.Until(() => Vector3.Dot(forward, Main.FPSCamera.WorldMatrix.Forward) < 0.9f, 120);
            game.Run(() => VirtualGamePad.SetRightStick(Vector2.Zero));
            Assert.True(looked);

            game.Frames(2);
            // The jump and landing are measured against this resting eye height.
            float ground = Eye().Y;
            game.Run(() => VirtualGamePad.SetButton(Buttons.A, true));
            bool rose = game.Until(() => Main.FPSCamera.WorldMatrix.Translation.Y > ground + 0.3f, 60);
            game.Run(() => VirtualGamePad.SetButton(Buttons.A, false));
            Assert.True(rose);
            // A landing counts only when the camera is on the ground and back within 0.01 of the
            // starting height.
            Assert.True(game.Until(() => Main.FPSCamera.onGround && Math.Abs(Main.FPSCamera.WorldMatrix.Translation.Y - ground) < 0.01f, 120));

            game.Run(() => VirtualGamePad.SetTriggers(0, 1));
            // Holding the right trigger must drop the clip below 6.
            bool fired = game.Until(() => player.RemainingBulletsInClip < 6, 60);
            game.Run(() => VirtualGamePad.SetTriggers(0, 0));
            Assert.True(fired);
            // A shot also needs at least one dart in the player's pool to be enabled.
            Assert.True(game.Run(() => game.Field<Dart[]>("darts", player).Any(d => d.isEnabled)));
        }

        [Fact]
        public void J04b_StandingOnAPickupTakesItButTheTrialCrossbowAsksToPurchase()
        {
            Gameplay gameplay = FreeRoam();
            Player player = game.Field<Player>("localPlayer", gameplay);
            // Health is lowered to 50 so the pickup's effect shows; the later check expects 75.
            game.Run(() => player.Health = 50);
            Powerup health = StandOn(gameplay, powerupType.Health);
            Assert.True(game.Until(() => !health.isVisible, 10));
            Assert.Equal(75, game.Run(() => player.Health));

            Powerup crossbow = StandOn(gameplay, powerupType.Crossbow);
            // The crossbow is not taken in the trial; instead it raises the purchase prompt, and
            // after 40 frames the crossbow is still visible and the player still holds the
            // handgun.
            Assert.True(game.Until(() => Main.purchaseGun, 10));
            game.Frames(40);
            Assert.Equal((true, false, Weapons.HandGun), game.Run(() => (crossbow.isVisible, player.hasCrossbow, player.Weapon)));
        }

        /// <summary>
        /// The uzi pickup adds one clip (20) to the reserve and switches to the uzi; X reloads the
        /// fired darts from the reserve, and so does a reload the game starts; further pickups stop
        /// at a reserve of 40.
        /// </summary>
        [Fact]
        public void J04c_UziPickupFiresReloadsFromTheReserveAndCapsIt()
        {
            Gameplay gameplay = FreeRoam();
            Player player = game.Field<Player>("localPlayer", gameplay);
            StandOn(gameplay, powerupType.Chaingun);
            Assert.True(game.Until(() => player.Weapon == Weapons.Chaingun, 120));
            // Right after the pickup, both the clip and the reserve hold 20.
            Assert.Equal((20, 20), game.Run(() => (player.RemainingBulletsInClip, player.Totalbullets)));

            game.Run(() => VirtualGamePad.SetTriggers(0, 1));
            // The wait is not asserted; the range check below tests how many shots were fired.
            game.Until(() => player.RemainingBulletsInClip <= 15, 120);
            game.Run(() => VirtualGamePad.SetTriggers(0, 0));
            int fired = 20 - game.Run(() => player.RemainingBulletsInClip);
            Assert.InRange(fired, 5, 19);

            game.Press(Buttons.X);
            Assert.True(game.Until(() => !player.isReloading && player.RemainingBulletsInClip == 20, 300));
            // A reload refills the clip from the reserve, so the reserve drops by the number
            // fired. For example, 7 fired leaves 13.
            Assert.Equal(20 - fired, game.Run(() => player.Totalbullets));

            game.Run(() => VirtualGamePad.SetTriggers(0, 1));
            game.Until(() => player.RemainingBulletsInClip <= 15, 120);
            game.Run(() => VirtualGamePad.SetTriggers(0, 0));
            int again = 20 - game.Run(() => player.RemainingBulletsInClip);
            // A reload the game starts by calling Reload directly must take from the reserve in
            // the same way as the X button.
            game.Run(() => player.chaingun.Reload());
            Assert.True(game.Until(() => !player.isReloading && player.RemainingBulletsInClip == 20, 300));
            Assert.Equal(20 - fired - again, game.Run(() => player.Totalbullets));

            // The reserve is below 40 here, so two pickups of 20 each would pass 40; the check
            // expects the total to stop at 40.
            game.Run(() => { player.PickupUzi(); player.PickupUzi(); });
            Assert.Equal(40, game.Run(() => player.Totalbullets));
        }

        [Fact]
        public void J05_PauseMenuChangesAimSpeedRespawnsForAPointAndLeaves()
        {
            Player player = game.Field<Player>("localPlayer", FreeRoam());
            game.Press(Buttons.Start);
            Assert.True(game.Run(() => Gameplay.menu.isPaused));

            // Choosing row 1 raises AimSpeed by one and wraps after 10, so 4 becomes 5 and 10
            // becomes 1.
            int changed = game.Run(() => Main.gameSettings.AimSpeed) % 10 + 1;
            PauseChoose(1);
            Assert.Equal(changed, game.Run(() => Main.gameSettings.AimSpeed));
            // From row 1, moving up to row 0 and pressing A must close the pause menu.
            game.Press(Buttons.DPadUp);
            game.Press(Buttons.A);
            Assert.False(game.Run(() => Gameplay.menu.isPaused));
            string settings = Path.Combine(game.SaveFolder, game.Run(() => GameHelper.GetSignedInGamerTag()), "Settings.xml");
            // The setting must reach the save folder as Settings.xml under the signed-in gamertag,
            // holding the new AimSpeed element.
            Assert.True(game.Until(() => File.Exists(settings) && File.ReadAllText(settings).Contains("<AimSpeed>" + changed + "<"), 60));

            FPSCamera before = game.Run(() => Main.FPSCamera);
            game.Press(Buttons.Start);
            PauseChoose(4);
            // Respawning through row 4 costs a point, leaving a score of -1, and replaces the
            // FPSCamera with a new instance.
            Assert.Equal(-1, game.Run(() => player.Score));
            Assert.NotSame(before, game.Run(() => Main.FPSCamera));

            game.Press(Buttons.Start);
            PauseChoose(6);
            // Row 6 leaves Free Roam for the main menu.
            Assert.True(game.Until(() => Main.gameState == Main.GameState.mainMenu));
        }
    }
}
