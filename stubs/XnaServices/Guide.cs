// Stands in for the Xbox Guide of XNA 4.0 (Microsoft.Xna.Framework.GamerServices.Guide): trial mode, the
// marketplace, sign-in and the compose-message, game-invite and party screens. Those screens belong to the
// host machine: the stand-in records what would be shown (LastShown, and the file named by FPS_GUIDE_LOG)
// and returns. The game stays a trial: the marketplace answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static readonly object logLock = new object();

        static Guide()
        {
            SimulateTrialMode = true;
        }

        /// <summary>
        /// True while the game is the trial: nothing here buys the full version.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The trial state IsTrialMode answers; true unless a test sets the full version itself.
        /// </summary>
        public static bool SimulateTrialMode { get; set; }

        /// <summary>
        /// Whether a Guide screen covers the game: the screens are the host's and return at once.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// The last screen the Guide would have shown, as text.
        /// </summary>
        public static string LastShown { get; private set; }

        /// <summary>
        /// The marketplace offer to buy the game: it answers unpaid and the trial stays on.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Record("Marketplace for " + player + ": purchase not completed, the game stays a trial");
        }

        /// <summary>
        /// The sign-in screen: the local profile signs in again on its pad.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignIn();
            Record("Sign in (" + paneCount + " pane" + (onlineOnly ? ", LIVE profiles only" : "") + "): "
                + Gamer.Profile.Gamertag + " signed in on " + Gamer.Profile.PlayerIndex);
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            Record("Compose message from " + player + " to " + Names(recipients) + ": " + text);
        }

        /// <summary>
        /// The game-invite screen: offers the player's network session to the other game processes here.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            string host = Microsoft.Xna.Framework.Net.NetworkSession.OfferInvite(player);
            Record("Game invite from " + player + " to " + Names(recipients) + ": "
                + (host == null ? "no network session to offer" : host + "'s session offered to the game processes here"));
        }

        public static void ShowParty(PlayerIndex player)
        {
            Record("Party of " + player);
        }

        /// <summary>
        /// Keeps the screen's text in LastShown and appends it to the FPS_GUIDE_LOG file if one is set.
        /// </summary>
        internal static void Record(string text)
        {
            lock (logLock)
            {
                LastShown = text;
                string log = Environment.GetEnvironmentVariable("FPS_GUIDE_LOG");
                if (!string.IsNullOrEmpty(log))
                {
                    File.AppendAllText(log, DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine);
                }
            }
        }

        static string Names(IEnumerable<Gamer> gamers)
        {
            if (gamers == null)
            {
                return "(chosen on the Guide)";
            }
            StringBuilder names = new StringBuilder();
            foreach (Gamer gamer in gamers)
            {
                names.Append(names.Length == 0 ? "" : ", ").Append(gamer.Gamertag);
            }
            return names.Length == 0 ? "(nobody)" : names.ToString();
        }
    }
}
