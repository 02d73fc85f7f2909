using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace FPS.Tests
{
    /// <summary>
    /// The stand-ins for the Xbox's sign-in, Guide and network sessions.
    /// </summary>
    public class XnaServicesTests
    {
        [Fact]
        public void TrialStaysOnAfterMarketplace()
        {
            Guide.ShowMarketplace(PlayerIndex.One);

            Assert.True(Guide.IsTrialMode);
            Assert.StartsWith("Marketplace", Guide.LastShown);
        }

        [Fact]
        public void SignOutRaisesSignedOutOnceAndShowSignInSignsInAgain()
        {
            int raised = 0;
            EventHandler<SignedOutEventArgs> count = (sender, e) => raised++;
            SignedInGamer.SignedOut += count;
            try
            {
                GamerServicesComponent component = new GamerServicesComponent(null);
                GamerServicesComponent.SimulateSignOut();
                component.Update(new GameTime());
                component.Update(new GameTime());

                Assert.Equal(1, raised);
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.One]);

                Guide.ShowSignIn(1, false);
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
            }
            finally
            {
                SignedInGamer.SignedOut -= count;
            }
        }

        [Fact]
        public void SessionsCarryGamersPacketsAndChangeHost()
        {
            NetworkSession a = Wait(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch,
                new[] { new SignedInGamer("Alpha", PlayerIndex.Two) }, 4, 0, new NetworkSessionProperties(), null, null),
                NetworkSession.EndCreate);
            a.AllowHostMigration = true;
            NetworkSession b = JoinFound("Beta", a);
            NetworkSession c = JoinFound("Gamma", a, b);
            Pump(() => b.AllGamers.Count == 3 && c.AllGamers.Count == 3, a, b, c);
            Assert.Equal("Gamma", b.FindGamerById(c.LocalGamers[0].Id).Gamertag);

            PacketWriter writer = new PacketWriter();
            writer.Write(new Vector3(1, 2, 3));
            b.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
            Pump(() => c.LocalGamers[0].IsDataAvailable, a, b, c);
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            c.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal("Beta", sender.Gamertag);
            Assert.Equal(new Vector3(1, 2, 3), reader.ReadVector3());
            b.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.True(sender.IsLocal);

            // The host leaves: Beta (the lowest Id left) hosts, Gamma reconnects to it.
            NetworkGamer newHost = null;
            c.HostChanged += (s, e) => newHost = e.NewHost;
            a.Dispose();
            Pump(() => b.IsHost && newHost != null && b.AllGamers.Count == 2, b, c);
            Assert.Equal("Beta", newHost.Gamertag);
            writer.Write(true);
            c.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, c.Host);
            Pump(() => b.LocalGamers[0].IsDataAvailable, b, c);
            b.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal("Gamma", sender.Gamertag);

            NetworkGamer left = null;
            b.GamerLeft += (s, e) => left = e.Gamer;
            c.Dispose();
            Pump(() => left != null, b);
            Assert.Equal("Gamma", left.Gamertag);
            b.Dispose();
        }

        [Fact]
        public void AcceptedInviteJoinsTheOfferedSession()
        {
            SignedInGamer inviter = new SignedInGamer("Inviter", PlayerIndex.Four);
            NetworkSession host = Wait(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, new[] { inviter },
                4, 3, new NetworkSessionProperties(), null, null), NetworkSession.EndCreate);
            InviteAcceptedEventArgs accepted = null;
            EventHandler<InviteAcceptedEventArgs> accept = (s, e) => accepted = e;
            NetworkSession.InviteAccepted += accept;
            try
            {
                Guide.ShowGameInvite(PlayerIndex.Four, null);
                GamerServicesComponent.SimulateInviteAccept();
                new GamerServicesComponent(null).Update(new GameTime());
                Assert.NotNull(accepted);

                NetworkSession joined = Wait(NetworkSession.BeginJoinInvited(new[] { accepted.Gamer }, null, null),
                    NetworkSession.EndJoinInvited, host);
                joined.Update();
                Assert.Equal("Inviter", joined.Host.Gamertag);
                joined.Dispose();
            }
            finally
            {
                NetworkSession.InviteAccepted -= accept;
                host.Dispose();
            }
        }

        static NetworkSession JoinFound(string gamertag, params NetworkSession[] running)
        {
            SignedInGamer gamer = new SignedInGamer(gamertag, PlayerIndex.Three);
            AvailableNetworkSessionCollection found = Wait(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch,
                new[] { gamer }, new NetworkSessionProperties(), null, null), NetworkSession.EndFind);
            AvailableNetworkSession session = found.First(s => s.HostGamertag == "Alpha");
            return Wait(NetworkSession.BeginJoin(session, null, null), NetworkSession.EndJoin, running);
        }

        /// <summary>
        /// Pumps the sessions (their hosts answer from Update) until the operation is done, then ends it.
        /// </summary>
        static T Wait<T>(IAsyncResult result, Func<IAsyncResult, T> end, params NetworkSession[] sessions)
        {
            Pump(() => result.IsCompleted, sessions);
            return end(result);
        }

        static void Pump(Func<bool> done, params NetworkSession[] sessions)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < until)
            {
                foreach (NetworkSession session in sessions)
                {
                    session.Update();
                }
                Thread.Sleep(5);
            }
            Assert.True(done());
        }
    }
}
