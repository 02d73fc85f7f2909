using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FPS.Entities;
using FPS.Helpers;
using FPS.Live;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// Play Online and the invite, in the full version the test sets; a session of the test process
    /// plays the other gamer, its packets written by a LIVE of its own as the game writes them.
    /// </summary>
    public partial class JobTests
    {
        [Fact]
        public void J12_PlayOnlineFindsNothingHostsAndPlaysWithAnotherGamer()
        {
            NetworkSession session = null;
            Guide.SimulateTrialMode = false;
            try
            {
                game.ToMainMenu();
                Assert.True(game.Until(() => game.Field<Menu>("menuMainMenu").Buttons.Count == 7));
                game.Choose("Play Online");
                Assert.True(game.Until(() => Main.gameState == Main.GameState.gameplay, 1200));
                Assert.True(game.Run(() => Main.Live.NetworkSession.IsHost));

                // Another gamer finds the game's session and joins it.
                SignedInGamer other = new SignedInGamer("Other", PlayerIndex.Two);
                AvailableNetworkSession found = Await(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                    new[] { other }, new NetworkSessionProperties(), null, null), NetworkSession.EndFind).Single();
                session = Await(NetworkSession.BeginJoin(found, null, null), NetworkSession.EndJoin);
                LIVE live = new LIVE(NetworkSessionType.PlayerMatch) { NetworkSession = session };
                Enemy enemy = null;
                Assert.True(Until(session, () => (enemy = Main.Live.Enemies.FirstOrDefault(e => e.isEnabled)) != null));
                Assert.Equal("Other", enemy.NetworkGamer.Gamertag);
                Assert.True(Shown("Other has joined the game"));

                // Its position puts its enemy there, walking; then a shot, a hit on the game's gamer, its death.
                Player player = game.Field<Player>("localPlayer", game.Field<Gameplay>("gameplay"));
                Vector3 at = game.Run(() => Main.FPSCamera.WorldMatrix.Translation + new Vector3(0, 0, 2));
                live.SendPlayerPosition(new Vector2(0, 1), 0, Matrix.CreateTranslation(at), Vector3.Forward, false, false);
                Assert.True(Until(session, () => Vector2.Distance(Flat(enemy.Position), Flat(at)) < 0.5f));
                Assert.True(Until(session, () => Vector2.Distance(Flat(enemy.Position), Flat(at)) > 1f));

                // A third gamer joins, sprints (its own avatar runs) and leaves; then the other gamer
                // reports being knocked out by it.
                SignedInGamer third = new SignedInGamer("Third", PlayerIndex.Three);
                found = Await(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                    new[] { third }, new NetworkSessionProperties(), null, null), NetworkSession.EndFind).Single();
                byte gone;
                using (NetworkSession thirdSession = Await(NetworkSession.BeginJoin(found, null, null), NetworkSession.EndJoin))
                {
                    gone = thirdSession.LocalGamers[0].Id;
                    Enemy runner = null;
                    Assert.True(Until(thirdSession, () => (runner = Main.Live.Enemies.FirstOrDefault(e => e.isEnabled && e != enemy)) != null));
                    new LIVE(NetworkSessionType.PlayerMatch) { NetworkSession = thirdSession }.SendPlayerPosition(new Vector2(0, 1), 0, Matrix.CreateTranslation(at), Vector3.Forward, false, true);
                    Assert.True(Until(thirdSession, () => runner.currentType == Enemy.AnimationType.Run && enemy.currentType != Enemy.AnimationType.Run));
                }
                Assert.True(Until(session, () => Main.Live.Enemies.Count(e => e.isEnabled) == 1));
                live.Death(gone, Weapons.HandGun, false);
                Assert.True(Until(session, () => enemy.isDead));
                live.PlayerShoots(Weapons.HandGun, 7, 0, Vector2.Zero, 0, at, Vector3.Forward);
                Assert.True(Until(session, () => game.Field<Dart[]>("darts", enemy).Any(d => d.isEnabled)));
                live.Shot(Weapons.HandGun, session.Host, false);
                Assert.True(Until(session, () => player.Health == 50));
                live.Death(session.Host.Id, Weapons.HandGun, false);
                Assert.True(Until(session, () => player.Score == 1 && enemy.isDead));
                Assert.True(Shown(session.Host.Gamertag + " knocked out Other with a handgun"));

                // The game's own position and a shot (RT) reach the other gamer.
                game.Run(() => VirtualPad.VirtualGamePad.SetTriggers(0, 1));
                Until(session, () => false, 4);
                game.Run(() => VirtualPad.VirtualGamePad.SetTriggers(0, 0));
                HashSet<NetworkState> received = new HashSet<NetworkState>();
                PacketReader reader = new PacketReader();
                Assert.True(Until(session, delegate
                {
                    while (session.LocalGamers[0].IsDataAvailable)
                    {
                        session.LocalGamers[0].ReceiveData(reader, out NetworkGamer sender);
                        if (!sender.IsLocal)
                            received.Add((NetworkState)reader.ReadByte());
                    }
                    return received.Contains(NetworkState.position) && received.Contains(NetworkState.shoot);
                }));

                // A lethal headshot from the gamer who has left still knocks the game's gamer out.
                game.Run(() => player.GotHit(gone, Weapons.HandGun, true, Main.Live.Enemies));
                Assert.True(game.Run(() => player.isDead && player.Health == 0));

                // The game leaves and the other gamer hosts.
                LeaveToMainMenu();
                Assert.True(Until(session, () => session.IsHost && session.AllGamers.Count == 1));
            }
            finally
            {
                session?.Dispose();
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void J13_AcceptedInviteJoinsThroughStorageAndTheOnlineMenu()
        {
            NetworkSession host = null;
            Guide.SimulateTrialMode = false;
            try
            {
                game.ToMainMenu();
                host = Await(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, new[] { new SignedInGamer("Inviter", PlayerIndex.Three) },
                    4, 0, new NetworkSessionProperties(), null, null), NetworkSession.EndCreate);
                Guide.ShowGameInvite(PlayerIndex.Three, null);
                GamerServicesComponent.SimulateInviteAccept();

                // Storage is chosen again, then the fade to the online menu, where the join waits for the host.
                Assert.True(game.Until(() => Main.gameState == Main.GameState.menuOnline, 1200));
                Assert.True(Until(host, () => Main.gameState == Main.GameState.gameplay && Main.Live.NetworkSession != null));
                Assert.Equal(Gamer.SignedInGamers[PlayerIndex.One].Gamertag, host.RemoteGamers.Single().Gamertag);
                Assert.Equal("Inviter", game.Run(() => Main.Live.NetworkSession.Host.Gamertag));

                LeaveToMainMenu();
                Assert.True(Until(host, () => host.RemoteGamers.Count == 0));
            }
            finally
            {
                host?.Dispose();
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>From gameplay to the main menu by the pause menu's last entry.</summary>
        void LeaveToMainMenu()
        {
            game.Press(Buttons.Start);
            game.Press(Buttons.DPadUp);
            game.Press(Buttons.A);
            Assert.True(game.Until(() => Main.gameState == Main.GameState.mainMenu && Main.Live.NetworkSession == null));
        }

        /// <summary>Ends an operation of the test's own session once done, stepping the game's frames meanwhile.</summary>
        T Await<T>(IAsyncResult result, Func<IAsyncResult, T> end)
        {
            Assert.True(game.Until(() => result.IsCompleted));
            return end(result);
        }

        /// <summary>Steps frames, pumping the test's session between them, until the condition holds.</summary>
        bool Until(NetworkSession session, Func<bool> condition, int maxFrames = 300)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                session.Update();
                if (game.Run(condition))
                    return true;
            }
            return false;
        }

        /// <summary>Whether a message with this text is on the score message display.</summary>
        bool Shown(string text) => game.Run(() => game.Field<IEnumerable>("messages", Main.ScoreMessageDisplay).Cast<object>()
            .Any(m => (string)m.GetType().GetField("Text").GetValue(m) == text));

        static Vector2 Flat(Vector3 v) => new Vector2(v.X, v.Z);
    }
}
