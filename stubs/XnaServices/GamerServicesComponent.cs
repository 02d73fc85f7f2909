// Stands in for XNA 4.0's GamerServicesComponent (Microsoft.Xna.Framework.GamerServices): it pumps the
// stand-in services on the game thread. F8 signs the local profile out (SignedInGamer.SignedOut is raised
// here); F9 accepts the newest game invite offered on this machine (NetworkSession.InviteAccepted is raised
// here).
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        static int signOutRequested;
        static int acceptInviteRequested;
        KeyboardState lastKeys;

        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Does what the F8 key does, at the next Update: signs the local profile out. For tests.
        /// </summary>
        public static void SimulateSignOut()
        {
            Interlocked.Exchange(ref signOutRequested, 1);
        }

        /// <summary>
        /// Does what the F9 key does, at the next Update: accepts the newest game invite. For tests.
        /// </summary>
        public static void SimulateInviteAccept()
        {
            Interlocked.Exchange(ref acceptInviteRequested, 1);
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.F8) && lastKeys.IsKeyUp(Keys.F8))
            {
                SimulateSignOut();
            }
            if (keys.IsKeyDown(Keys.F9) && lastKeys.IsKeyUp(Keys.F9))
            {
                SimulateInviteAccept();
            }
            lastKeys = keys;

            if (Interlocked.Exchange(ref signOutRequested, 0) == 1 && Gamer.SignOut())
            {
                SignedInGamer.RaiseSignedOut(Gamer.Profile);
            }
            if (Interlocked.Exchange(ref acceptInviteRequested, 0) == 1)
            {
                NetworkSession.AcceptNewestInvite();
            }
            base.Update(gameTime);
        }
    }
}
