// Stands in for the Xbox's sign-in service of XNA 4.0 (Microsoft.Xna.Framework.GamerServices: Gamer,
// SignedInGamer and their collections, presence, privileges, friends). One local profile is signed in on
// pad one, its gamertag from the FPS_GAMERTAG setting (default "Player1"), signed in to LIVE, not a guest.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player: a signed-in profile, a friend or a gamer in a network session.
    /// </summary>
    public abstract class Gamer
    {
        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(signedIn);
        static SignedInGamer profile;

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// The profiles signed in on this machine; the local profile is signed in on first use.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get
            {
                EnsureProfile();
                return signedInGamers;
            }
        }

        /// <summary>
        /// The machine's one local profile (signed in or not).
        /// </summary>
        internal static SignedInGamer Profile
        {
            get
            {
                EnsureProfile();
                return profile;
            }
        }

        static void EnsureProfile()
        {
            lock (signedIn)
            {
                if (profile == null)
                {
                    string gamertag = Environment.GetEnvironmentVariable("FPS_GAMERTAG");
                    profile = new SignedInGamer(string.IsNullOrEmpty(gamertag) ? "Player1" : gamertag, PlayerIndex.One);
                    signedIn.Add(profile);
                }
            }
        }

        /// <summary>
        /// Signs the local profile in again on its pad; false if it already was.
        /// </summary>
        internal static bool SignIn()
        {
            SignedInGamer gamer = Profile;
            lock (signedIn)
            {
                if (signedIn.Contains(gamer))
                {
                    return false;
                }
                signedIn.Add(gamer);
                return true;
            }
        }

        /// <summary>
        /// Signs the local profile out; false if it was not signed in.
        /// </summary>
        internal static bool SignOut()
        {
            SignedInGamer gamer = Profile;
            lock (signedIn)
            {
                return signedIn.Remove(gamer);
            }
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    /// <summary>
    /// A read-only list of gamers.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// The profiles signed in, indexed by the pad each is signed in on (null where nobody is).
    /// </summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list)
            : base(list)
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A profile signed in on one pad of this machine.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        readonly GamerPresence presence = new GamerPresence();
        readonly GamerPrivileges privileges = new GamerPrivileges();

        /// <summary>
        /// Makes a profile for the given pad without signing it in. The game uses the machine's own
        /// profile from SignedInGamers; tests build a second local gamer with this to take part in a
        /// network session of their own.
        /// </summary>
        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }

        /// <summary>
        /// Raised on the game thread (from GamerServicesComponent.Update) when a profile signs out.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public bool IsGuest
        {
            get { return false; }
        }

        /// <summary>
        /// Players in this profile's party: nobody here has a party.
        /// </summary>
        public int PartySize
        {
            get { return 0; }
        }

        public GamerPresence Presence
        {
            get { return presence; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        /// <summary>
        /// The profile's friends list: the local profile has no friends.
        /// </summary>
        public FriendCollection GetFriends()
        {
            return new FriendCollection(new List<FriendGamer>());
        }

        internal static void RaiseSignedOut(SignedInGamer gamer)
        {
            EventHandler<SignedOutEventArgs> handler = SignedOut;
            if (handler != null)
            {
                handler(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// What a profile shows its friends it is doing.
    /// </summary>
    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public enum GamerPresenceMode
    {
        AtMenu,
        AtMainMenu,
        ConfiguringSettings,
        FreePlay,
        LookingForGames,
        Multiplayer
    }

    /// <summary>
    /// What a profile may do: the local profile may play online.
    /// </summary>
    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Thrown when a profile may not do what was asked (or none is signed in).
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The gamer is not signed in or lacks the privilege for this.")
        {
        }
    }

    public sealed class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public sealed class FriendCollection : GamerCollection<FriendGamer>
    {
        internal FriendCollection(IList<FriendGamer> list)
            : base(list)
        {
        }
    }
}
