/*
 * Wraps an XNA network session for a multiplayer shooter. It starts asynchronous create, find,
 * join and invite operations, polls them from Update, and once a session exists it hooks the
 * session's gamer events and binds each remote gamer to a slot in Enemies. Update must run every
 * frame: it pumps the session, drops it when it ends or throws, then decodes every waiting packet
 * into enemy state or outgoing events. Each send method writes a one-byte NetworkState header and
 * then fields that ReadIncomingPackets reads back in the same order, through one shared
 * PacketWriter and PacketReader. Results reach the rest of the game only through the public
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using FPS.Helpers;
using Powerups;
using Microsoft.Xna.Framework.Graphics;
using FPS.Entities;

namespace FPS.Live
{
    /// <summary>
    /// Holds at most one session in NetworkSession; creating, searching and accepting an invite all
    /// call LeaveSession before starting their operation.
    /// </summary>
    class LIVE
    {
        /// <summary>
        /// Indexed by LivePlayer.Id, which networkSession_GamerJoined sets to the slot index; every
        /// element must exist before a remote gamer joins, because the join handler reads isEnabled
        /// on each one.
        /// </summary>
        public Enemy[] Enemies;
        public NetworkSession NetworkSession;
        /// <summary>
        /// Results of the last search; disposed and set to null when a create starts, a join
        /// completes or the session is left.
        /// </summary>
        public AvailableNetworkSessionCollection AvailableSessions;
        /// <summary>
        /// The sendGameDetails case writes into these by position, so this list must hold the same
        /// powerups in the same order as the list the host passes to SendGameDetails.
        /// </summary>
        public List<Powerup> Powerups = new List<Powerup>();

        /// <summary>
        /// Passed to BeginCreate as the session's gamer capacity.
        /// </summary>
        private int maxGamers = 4; //Max Players that can play
        /// <summary>
        /// Overwritten by CreateSession(int); the parameterless CreateSession passes 0.
        /// </summary>
        private int privateGamerSlots = 0; // for public, private non-friends. 
        /// <summary>
        /// ChooseGamers stops adding gamers once its list reaches this count.
        /// </summary>
        private int maxLocalPlayers = 1;

        /// <summary>
        /// Pending asynchronous operations; Update polls each one and removes those that have
        /// completed.
        /// </summary>
        private List<LGSE.Live.ThreadSession> threads = new List<LGSE.Live.ThreadSession>();
        /// <summary>
        /// Header byte of the packet currently being decoded; it selects the branch in
        /// ReadIncomingPackets.
        /// </summary>
        private NetworkState networkState;
        private NetworkSessionType networkSessionType;
        /// <summary>
        /// One writer and one reader are reused by every send and receive.
        /// </summary>
        private PacketWriter packetWriter = new PacketWriter();
        private PacketReader packetReader = new PacketReader();

        //Events //
        public delegate void FiredReceivedGameInfo(object sender, TimeSpan remainingTime);
        /// <summary>
        /// Raised with the match time left, as sent by SendGameDetails.
        /// </summary>
        public event FiredReceivedGameInfo GameInfoReceived;

        public delegate void FiredItemPickup(object sender, int PlayerId, short id);
        /// <summary>
        /// Carries the sender's slot Id and the pickup id from SendItemPickup.
        /// </summary>
        public event FiredItemPickup ItemPickedup;

        public delegate void FiredShot(object sender,Weapons bulletType,int PersonWhoShotYou, bool isHeadshot);
        /// <summary>
        /// PersonWhoShotYou is the shooter's slot Id in Enemies.
        /// </summary>
        public event FiredShot BeenShot;

        public delegate void FiredDeath(object sender, NetworkGamer killer, NetworkGamer killed, Weapons bulletType, bool isHeadshot);
        /// <summary>
        /// killer comes from the id in the packet; killed is the gamer who sent it.
        /// </summary>
        public event FiredDeath Killed;

        public delegate void FiredNewRound(object sender);
        public event FiredNewRound NewRound;

        /// <summary>
        /// Drains every waiting packet for one local gamer. Packets sent by a local gamer are not
        /// decoded. For the rest, the first byte picks a case and the fields after it are read in
        /// exactly the order the matching send method wrote them, so both sides must change
        /// together.
        /// </summary>
        void ReadIncomingPackets(LocalNetworkGamer localGamer)
        {
            while (localGamer.IsDataAvailable)
            {
                NetworkGamer gamer;
                localGamer.ReceiveData(packetReader, out gamer);
                if (!gamer.IsLocal)
                {
                    networkState = (NetworkState)packetReader.ReadByte();
                    // The Tag is set to a LivePlayer for every gamer in
                    // networkSession_GamerJoined; its Id indexes Enemies.
                    LivePlayer player = gamer.Tag as LivePlayer;

                    switch (networkState)
                    {
                        case NetworkState.startNewRound:
                            NewRound(this);
                            break;
                        case NetworkState.suicide:
                                // The sender lost a point; the message wording follows the enemy's
                                // isMale flag.
                                Enemies[player.Id].Score--;
                                if (Enemies[player.Id].isMale)
                                    Main.ScoreMessageDisplay.ShowMessage(
                                        Enemies[player.Id].NetworkGamer.Gamertag + " knocked himself out",
                                        Color.Red);
                                else
                                    Main.ScoreMessageDisplay.ShowMessage(
                                        Enemies[player.Id].NetworkGamer.Gamertag + " knocked herself out",
                                        Color.Red);

                            break;
                        case NetworkState.sendGameDetails:
                            // Read as two Int16 values; for example 2 and 30 become TimeSpan(0, 2,
                            // 30), 150 seconds left.
                            Int16 min = packetReader.ReadInt16();
                            Int16 sec = packetReader.ReadInt16();
                            // Rocket launcher entries carry no data on either side and are skipped
                            // here as well; with three powerups, one of them a launcher, two
                            // visibility and timer pairs are read.
                            for (int i = 0; i < Powerups.Count; i++)
                            {
                                if (!(Powerups[i].PowerupType == global::Powerups.powerupType.RocketLaunchcher))
                                {
                                    Powerups[i].isVisible = packetReader.ReadBoolean();
                                    Powerups[i].respawnTimer.TransitionPosition = packetReader.ReadSingle();
                                }
                            }
                          
                            GameInfoReceived(this,new TimeSpan(0,min,sec));
                            break;
                        case NetworkState.pickup:
                            short pickupId = packetReader.ReadInt16();
                            ItemPickedup(this, player.Id, pickupId);
                            break;
                        case NetworkState.sendAvatarDescription:

                            // The description is written with no length prefix, so exactly 1021
                            // bytes are taken; an array of another length would shift every field
                            // read after it.
                            Enemies[player.Id].LoadAvatar(packetReader.ReadBytes(1021));
                            Enemies[player.Id].Weapon = (Weapons)packetReader.ReadByte();
                            Enemies[player.Id].isDead = packetReader.ReadBoolean();
                            Enemies[player.Id].hasGodMode = packetReader.ReadBoolean();
                            // Sent as Int16 and widened back here.
                            Enemies[player.Id].Score = packetReader.ReadInt16();
                           
                            // A remote player who joins or resyncs while dead is shown fainted.
                            if (Enemies[player.Id].isDead)
                            {
                                Enemies[player.Id].PlayLegAnimation(Enemy.AnimationType.Faint, false);
                            }
                            // The arms animation follows the weapon; a weapon not listed keeps the
                            // current animation.
                            switch (Enemies[player.Id].Weapon)
                            {
                                case Weapons.HandGun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Handgun, false);
                                    break;
                                case Weapons.Shotgun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Shotgun, false);    
                                    break;
                                case Weapons.Chaingun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Uzi, false);      
                                    break;
                                case Weapons.Crossbow:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Crossbow, false);      
                                    break;
                            }
                            break;
                        case NetworkState.position:
                            // Position updates for a dead enemy are ignored.
                            if (Enemies[player.Id].isDead)
                                break;

                            player.ThumbstickLeft = packetReader.ReadVector2();

                            player.Rotation = packetReader.ReadSingle();

                            // The matrix is applied through camera.Reset only after the crouch and
                            // sprint flags are set.
                            Matrix matrix = packetReader.ReadMatrix();

                            player.LookAt = packetReader.ReadVector3();

                            Enemies[player.Id].isCrouching = packetReader.ReadBoolean();

                            Enemies[player.Id].camera.isSprinting = packetReader.ReadBoolean();
                            Enemies[player.Id].camera.Reset(matrix);
                            break;
                        case NetworkState.shoot:
                            Weapons type;
                            type = (Weapons)packetReader.ReadByte();
                            // The seed is handed to RemoteShoot together with the shooter's Id,
                            // aim, position and look direction, so the remote shot is replayed
                            // locally.
                            byte seed = packetReader.ReadByte();

                            player.ThumbstickLeft = packetReader.ReadVector2();

                            float aim = packetReader.ReadSingle();

                            player.Rotation = packetReader.ReadSingle();

                            Vector3 position = packetReader.ReadVector3();
                            player.LookAt = packetReader.ReadVector3();
                            Enemies[player.Id].RemoteShoot(type, player.Id, seed, aim, position, player.LookAt);

                            break;
                        case NetworkState.godModeOver:
                            Enemies[player.Id].hasGodMode = false;
                            break;
                        case NetworkState.beenShot:
                            Weapons shot = (Weapons)packetReader.ReadByte();
                            bool isheadshot = packetReader.ReadBoolean();

                            BeenShot(this, shot, player.Id, isheadshot);

                            break;
                        case NetworkState.death:
                            // The byte is the killer's gamer id written by Death as shotBy.
                            NetworkGamer networkGamer = NetworkSession.FindGamerById(packetReader.ReadByte());
                            Weapons weaponType = (Weapons)packetReader.ReadByte();
                            bool isHeadShot = packetReader.ReadBoolean();
                            // Movement is stopped and crouch and reload are cleared before both
                            // faint animations play and Killed is raised with the killer and the
                            // sender.
                            player.ThumbstickLeft = new Vector2(0, 0);

                            Enemies[player.Id].isDead = true;
                            Enemies[player.Id].isCrouching = false;
                            Enemies[player.Id].isReloading = false;
                            Enemies[player.Id].PlayLegAnimation(Enemy.AnimationType.Faint, false);
                            Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Faint, false);
                            Killed(this, networkGamer, gamer, weaponType, isHeadShot);
                            break;
                        case NetworkState.changeWeapon:
                            Weapons newWeapon = (Weapons)packetReader.ReadByte();
                            // The new weapon is stored first, then the matching arms animation is
                            // played.
                            Enemies[player.Id].Weapon = newWeapon;
                            switch (newWeapon)
                            {
                                case Weapons.HandGun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Handgun, false); 
                                    break;
                                case Weapons.Shotgun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Shotgun, true);    
                                    break;
                                case Weapons.Chaingun:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Uzi, false);      
                                    break;
                                case Weapons.Crossbow:
                                    Enemies[player.Id].PlayArmsAnimation(Enemy.AnimationType.Crossbow, false);      
                                    break;
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Decomposes the matrix and converts only its rotation part to Euler angles; scale and
        /// translation are discarded.
        /// </summary>
        private Vector3 GetMatrixRotation(ref Matrix matrix)
        {
            Vector3 Scale;
            Quaternion orientation;
            Vector3 Translation;

            matrix.Decompose(out Scale, out orientation, out Translation);
            return QuaternionToEuler(orientation);
        }

        /// <summary>
        /// Converts a unit quaternion to Euler angles in radians. For the identity quaternion (0,
        /// 0, 0, 1), every atan2 becomes atan2(0, 1) and asin(0), so all three angles are 0.
        /// </summary>
        public Vector3 QuaternionToEuler(Quaternion q)
        {
            Vector3 angles = Vector3.Zero;

            angles.X = (float)Math.Atan2(2 * q.Y * q.W - 2 * q.X * q.Z, 1 - 2 * Math.Pow(q.Y, 2) - 2 * Math.Pow(q.Z, 2));
            angles.Z = (float)Math.Asin(2 * q.X * q.Y + 2 * q.Z * q.W);
            angles.Y = (float)Math.Atan2(2 * q.X * q.W - 2 * q.Y * q.Z, 1 - 2 * Math.Pow(q.X, 2) - 2 * Math.Pow(q.Z, 2));

            // When xy + zw is exactly 0.5 or -0.5, the asin argument is ±1 (Z is ±90 degrees) and
            // the two atan2 results are not well defined. X is then taken from 2·atan2(x, w), with
            // its sign following the pole, and Y is set to 0.
            if (q.X * q.Y + q.Z * q.W == 0.5)
            {
                angles.X = (float)(2 * Math.Atan2(q.X, q.W));
                angles.Y = 0;
            }
            else if (q.X * q.Y + q.Z * q.W == -0.5)
            {
                angles.X = (float)(-2 * Math.Atan2(q.X, q.W));
                angles.Y = 0;
            }

            return angles;
        }

        public delegate void FiredStartSearchForSessionEvent(object sender);
        public event FiredStartSearchForSessionEvent StartSearchingForSessionEvent;

        public delegate void FiredCreateSessionEvent(object sender);
        public event FiredCreateSessionEvent StartCreateSessionEvent;

        public delegate void FiredSessionCreatedEvent(object sender, bool Success, string message);
        public event FiredSessionCreatedEvent CreateSessionEvent;

        public delegate void FiredJoiningSessionEvent(object sender, bool Success, string message);
        public event FiredJoiningSessionEvent JoinSessionEvent;

        public delegate void FiredNetworkGamerJoined(object sender, NetworkGamer networkGamer);
        public event FiredNetworkGamerJoined NetworkGamerJoined;

        public delegate void FiredNetworkGamerLeft(object sender, NetworkGamer networkGamer);
        public event FiredNetworkGamerLeft NetworkGamerLeft;

        public delegate void FiredNetworkSearchResults(object sender);
        public event FiredNetworkSearchResults SearchResults;

        public delegate void FiredNetworkSearchFail(object sender, string message);
        public event FiredNetworkSearchFail SearchFailed;



        /// <summary>
        /// The session type is kept for create, find and ChooseGamers. The empty handlers attached
        /// here mean those six events always have a subscriber when raised inside this class.
        /// </summary>
        public LIVE(NetworkSessionType sessionType)
        {
            this.networkSessionType = sessionType;
            this.StartSearchingForSessionEvent += this.LIVE_StartSearchingForSessionEvent;
            this.StartCreateSessionEvent += this.LIVE_StartCreateSessionEvent;
            this.CreateSessionEvent += this.LIVE_CreateSessionEvent;
            this.JoinSessionEvent += this.LIVE_JoinSessionEvent;
            this.NetworkGamerJoined += this.LIVE_NetworkGamerJoined;
            this.NetworkGamerLeft += this.LIVE_NetworkGamerLeft;
        }

        void LIVE_StartSearchingForSessionEvent(object sender)
        {
        }

        void LIVE_StartCreateSessionEvent(object sender)
        {
        }

        void LIVE_SearchResults(object sender)
        {
        }

        void LIVE_JoinSessionEvent(object sender, bool Success, string message)
        {
        }

        void LIVE_CreateSessionEvent(object sender, bool Success, string message)
        {
        }

        void LIVE_NetworkGamerJoined(object sender, NetworkGamer networkGamer)
        {
        }

        void LIVE_NetworkGamerLeft(object sender, NetworkGamer networkGamer)
        {
        }

        /// <summary>
        /// Call once per frame; packets are only read and operations only finish from here.
        /// </summary>
        public void Update(Game game,GameTime gameTime)
        {

            // Nothing is pumped without a signed-in gamer and a live session.
            if (SignedInGamer.SignedInGamers.Count > 0 && NetworkSession != null)
            {
                try
                {
                    NetworkSession.Update();
                    // An ended session is dropped; so is a session whose Update throws.
                    if (NetworkSession.SessionState == NetworkSessionState.Ended)
                        LeaveSession();
                }
                catch (Exception e)
                {
                   LeaveSession();
                }
                // Checked again because LeaveSession above may have set the session to null.
                if (NetworkSession != null)
                {
                    foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
                    {
                        ReadIncomingPackets(gamer);
                    }
                }
            }

            if (threads.Count > 0)
            {
                // Count is read on every pass, so an operation added by a completion handler
                // during this loop (the search handler can start a create) is also updated in the
                // same pass.
                for (int i = 0; i < threads.Count; i++)
                {
                    threads[i].Update(game);
                }
                // A finished operation has raised its event: it is watched no more.
                threads.RemoveAll(t => t.HasCompleted);
            }

        }

        /// <summary>
        /// Clears old search results and leaves any session, then creates one with no private
        /// slots.
        /// </summary>
        public void CreateSession()
        {
            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }

            if (NetworkSession != null)
            {
                LeaveSession();
            }
            CreateSession(0);
        }

        /// <summary>
        /// Raises StartCreateSessionEvent before anything else. ChooseGamers, and Value on an empty
        /// ControllingPlayer, throw straight to the caller rather than through CreateSessionEvent.
        /// </summary>
        public void CreateSession(int privateSlots)
        {
            privateGamerSlots = privateSlots;
            StartCreateSessionEvent(this);
            if (NetworkSession != null)
            {
                LeaveSession();
            }


            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();

            IEnumerable<SignedInGamer> gamers = this.ChooseGamers(LGSE.Helpers.GameHelper.ControllingPlayer.Value);

            // The session is collected later in CreateSessionOperationCompleted, once the
            // ThreadSession wrapping this result completes.
            IAsyncResult asyncResult = NetworkSession.BeginCreate(networkSessionType, gamers, maxGamers, privateGamerSlots,
                                                          sessionProperties, null, null);

            LGSE.Live.ThreadSession operation = new LGSE.Live.ThreadSession(asyncResult);
            operation.OperationCompleted += this.CreateSessionOperationCompleted;
            threads.Add(operation);

        }

        /// <summary>
        /// On success the new session allows host migration and gets its event handlers before
        /// success is reported. If EndCreate throws, NetworkSession is not assigned and the
        /// exception message is passed on.
        /// </summary>
        private void CreateSessionOperationCompleted(object sender, LGSE.Live.OperationCompletedEventArgs e)
        {
            try
            {
                NetworkSession = NetworkSession.EndCreate(e.AsyncResult);
                NetworkSession.AllowHostMigration = true;
                AddSessionEvents();
                CreateSessionEvent(this, true, null);
            }
            catch (Exception e2)
            {
               CreateSessionEvent(this, false, e2.Message);
            }
        }

        /// <summary>
        /// Raises StartSearchingForSessionEvent first, then discards earlier results and leaves any
        /// session before searching.
        /// </summary>
        public void SearchForSession()
        {
            StartSearchingForSessionEvent(this);
            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }

            if (NetworkSession != null)
            {
                LeaveSession();
            }


            IEnumerable<SignedInGamer> gamers = ChooseGamers(LGSE.Helpers.GameHelper.ControllingPlayer.Value);
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            IAsyncResult asyncResult = NetworkSession.BeginFind(networkSessionType, gamers, sessionProperties, null, null);
            LGSE.Live.ThreadSession operation = new LGSE.Live.ThreadSession(asyncResult);
            operation.OperationCompleted += this.SearchCompleted;
            threads.Add(operation);
        }

        /// <summary>
        /// If no session is found, this client creates one and becomes its host. Exceptions from
        /// EndFind, a subscriber or that create call are all reported through SearchFailed.
        /// </summary>
        private void SearchCompleted(object sender, LGSE.Live.OperationCompletedEventArgs e)
        {
            try
            {
                this.AvailableSessions = NetworkSession.EndFind(e.AsyncResult);
                SearchResults(this);
                if (AvailableSessions.Count == 0)
                {
                    CreateSession();
                }
            }
            catch (Exception e2)
            {
                this.SearchFailed(this, e2.Message);
            }
        }

        /// <summary>
        /// The session should come from AvailableSessions, which stays alive until this join
        /// completes.
        /// </summary>
        public void JoinSession(AvailableNetworkSession session)
        {
            IAsyncResult asyncResult = NetworkSession.BeginJoin(session, null, null);
            LGSE.Live.ThreadSession operation = new LGSE.Live.ThreadSession(asyncResult);
            operation.OperationCompleted += this.JoinSession_OperationCompleted;
            threads.Add(operation);
        }

        /// <summary>
        /// The search results are released before EndJoin, so they are gone whether the join
        /// succeeds or fails.
        /// </summary>
        private void JoinSession_OperationCompleted(object sender, LGSE.Live.OperationCompletedEventArgs e)
        {
            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }
            try
            {
                NetworkSession = NetworkSession.EndJoin(e.AsyncResult);
                AddSessionEvents();
               JoinSessionEvent(this, true, "");
            }
            catch (Exception e2)
            {
                JoinSessionEvent(this, false, e2.Message);
            }
        }

        /// <summary>
        /// Uses the invited gamer's controller instead of the controlling player. Errors thrown
        /// before the operation starts, such as GamerPrivilegeException from ChooseGamers, are
        /// reported as a failed join.
        /// </summary>
        public void AcceptInvite(InviteAcceptedEventArgs e)
        {
            if (NetworkSession != null)
            {
                LeaveSession();
            }

            try
            {
                IEnumerable<SignedInGamer> gamers = ChooseGamers(e.Gamer.PlayerIndex);
                IAsyncResult asyncResult = NetworkSession.BeginJoinInvited(gamers, null, null);
                LGSE.Live.ThreadSession operation = new LGSE.Live.ThreadSession(asyncResult);
                operation.OperationCompleted += this.JoinSessionInvite_OperationCompleted;
                threads.Add(operation);
            }
            catch (Exception e2)
            {
                JoinSessionEvent(this, false, e2.Message);
            }
        }

        /// <summary>
        /// Mirrors JoinSession_OperationCompleted for invited joins.
        /// </summary>
        private void JoinSessionInvite_OperationCompleted(object sender, LGSE.Live.OperationCompletedEventArgs e)
        {
            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }
            try
            {
                NetworkSession = NetworkSession.EndJoinInvited(e.AsyncResult);
                AddSessionEvents();
                JoinSessionEvent(this, true, "");
            }
            catch (Exception e2)
            {
                JoinSessionEvent(this, false, e2.Message);
            }
        }

        /// <summary>
        /// Must run once for each newly assigned session, after it is stored in NetworkSession, or
        /// joins, leaves and host changes go unhandled.
        /// </summary>
        void AddSessionEvents()
        {
            NetworkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            NetworkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networkSession_SessionEnded);
            NetworkSession.HostChanged += new EventHandler<HostChangedEventArgs>(networkSession_HostChanged);
        }

        /// <summary>
        /// Runs for local and remote gamers alike.
        /// </summary>
        void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Every time any gamer joins, the shared generator is replaced with one built from a
            // fixed seed, so each machine running this handler restarts the same sequence.
            LGSE.Helpers.GameHelper.Random = new Random(100);
            LivePlayer liveplayer = new LivePlayer();
            // Every gamer gets a tag, because ReadIncomingPackets casts Tag to LivePlayer.
            e.Gamer.Tag = liveplayer;

            if (!e.Gamer.IsLocal)
            {
                // Takes the first slot that is disabled and has no gamer, or whose gamer has left.
                // For example, if slot 0 is in use and slot 1 is disabled with a null gamer, the
                // newcomer gets Id 1.
                for (int i = 0; i < Enemies.Length; i++)
                {
                    if (!Enemies[i].isEnabled)
                    {
                        if(Enemies[i].NetworkGamer == null || Enemies[i].NetworkGamer.HasLeftSession)
                        {
                            Main.LiveDisplayMessage.ShowMessage(e.Gamer.Gamertag + " has joined the game", Color.Yellow);
                           Enemies[i].NetworkGamer = e.Gamer;
                           Enemies[i].isEnabled = true;
                           liveplayer.Id = i;
                            break;
                            
                        }
                    }
                }
            }
            else if (NetworkSession.IsHost)
            {
                // A local join only shows a message, and only on the host.
                Main.LiveDisplayMessage.ShowMessage("You are the the host", Color.Yellow);  
            }
           NetworkGamerJoined(this, e.Gamer);

        }

        /// <summary>
        /// Every slot bound to the leaving gamer is freed for reuse; NetworkGamerLeft is raised
        /// only for remote gamers.
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                for (int i = 0; i < Enemies.Length; i++)
                {
                    if (Enemies[i].NetworkGamer == e.Gamer)
                    {
                        Enemies[i].NetworkGamer = null;
                        Enemies[i].isEnabled = false;
                    }
                }
                NetworkGamerLeft(this, e.Gamer);
            }
        }


        void networkSession_HostChanged(object sender, HostChangedEventArgs e)
        {
            // Only shows which gamertag now hosts; no game state is moved here.
            Main.LiveDisplayMessage.ShowMessage("Host Changed from: " + e.OldHost.Gamertag + " to: " + e.NewHost.Gamertag, Color.Gray);  
        }

        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
         
        }

        /// <summary>
        /// Builds the list of local gamers that enter the session, starting with the controller at
        /// playerIndex.
        /// </summary>
        private IEnumerable<SignedInGamer> ChooseGamers(PlayerIndex playerIndex)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();


            SignedInGamer controllingGamer = SignedInGamer.SignedInGamers[playerIndex];


            // Fails when no gamer is signed in on that controller.
            if (controllingGamer == null)
            {
                throw new GamerPrivilegeException();
            }


            gamers.Add(controllingGamer);


            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {

                // With maxLocalPlayers at 1, the list is already full after the controlling gamer,
                // so the loop stops on its first pass.
                if (gamers.Count >= maxLocalPlayers)
                    break;


                if (gamer == controllingGamer)
                    continue;

                if (networkSessionType == NetworkSessionType.PlayerMatch)
                {

                    // Ranked matches only take extra gamers who are signed in to Live and allowed
                    // online sessions.
                    if (!gamer.IsSignedInToLive ||
                       !gamer.Privileges.AllowOnlineSessions)
                        continue;
                }

                // If the controller is a guest and still first in the list, the first non-guest
                // found is moved in front of it.
                if (controllingGamer.IsGuest && !gamer.IsGuest &&
                    (gamers[0] == controllingGamer))
                {

                    gamers.Insert(0, gamer);
                }
                else
                {
                    gamers.Add(gamer);
                }
            }

            return gamers;
        }

        /// <summary>
        /// Disposes the session and the search results; results are only released when a session
        /// existed.
        /// </summary>
        public void LeaveSession()
        {
            if (NetworkSession != null)
            {
                NetworkSession.Dispose();
                NetworkSession = null;
                if (AvailableSessions != null)
                {
                    AvailableSessions.Dispose();
                    AvailableSessions = null;
                }
            }
        }

        /*
         * Send functions are down here
         */

        public void StartNewRound()
        {
          // Sent reliably to every gamer; receivers raise NewRound.
          packetWriter.Write((byte)NetworkState.startNewRound);
          NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Each sender below returns quietly when there is no session and sends from the first
        /// local gamer.
        /// </summary>
        public void Suicide()
        {
            if (NetworkSession == null)
            {
                return;
            }
            packetWriter.Write((byte)NetworkState.suicide);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        public void ChangeWeapon(Weapons newWeapon)
        {

            if (NetworkSession == null)
            {
                return;
            }
            packetWriter.Write((byte)NetworkState.changeWeapon);
            packetWriter.Write((byte)newWeapon);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// shotBy is the killer's gamer id; receivers resolve it with FindGamerById.
        /// </summary>
        public void Death(byte shotBy,Weapons weaponUsed, bool isHeadshot)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.death);
            packetWriter.Write(shotBy);
            packetWriter.Write((byte)weaponUsed);
            packetWriter.Write(isHeadshot);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Sent only to the gamer who was hit, who raises BeenShot.
        /// </summary>
        public void Shot(Weapons bulletType, NetworkGamer personHit, bool isHeadshot)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.beenShot);
            packetWriter.Write((byte)bulletType);
            packetWriter.Write(isHeadshot);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, personHit);


        }

        public void GodModeOver()
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.godModeOver);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        public void SendItemPickup(short id)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.pickup);
            packetWriter.Write(id);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Sent to one gamer. For example, with three powerups, one of them a rocket launcher, the
        /// packet is 1 + 2 + 2 + 2 × (1 + 4) = 15 bytes.
        /// </summary>
        public void SendGameDetails(NetworkGamer sendTo, int min, int sec, List<Powerup> powerups)
        {

            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.sendGameDetails);
            // Minutes and seconds are cast to Int16 to match the reads in ReadIncomingPackets.
            packetWriter.Write((Int16)min);
            packetWriter.Write((Int16)sec);
            for (int i = 0; i < powerups.Count; i++)
            {
                if(!(powerups[i].PowerupType == global::Powerups.powerupType.RocketLaunchcher))
                {
                    packetWriter.Write(powerups[i].isVisible);
                    packetWriter.Write(powerups[i].respawnTimer.TransitionPosition);
                }
            }
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable,sendTo);
        }

        /// <summary>
        /// InOrder delivery is not guaranteed; a position that arrives after a newer one is dropped
        /// instead of being applied late.
        /// </summary>
        public void SendPlayerPosition(Vector2 controls, float rotation, Matrix matrix, Vector3 forward, bool isDucking, bool isRunning)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.position);
            packetWriter.Write(controls);
            packetWriter.Write(rotation);
            packetWriter.Write(matrix);
            packetWriter.Write(forward);
            packetWriter.Write(isDucking);
            packetWriter.Write(isRunning);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.InOrder);

        }

        /// <summary>
        /// Sent reliably to everyone; the seed lets receivers replay the shot through RemoteShoot.
        /// </summary>
        public void PlayerShoots(Weapons weapon, byte seed, float aim, Vector2 controls, float rotation, Vector3 position, Vector3 forward)
        {

            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.shoot);
            packetWriter.Write((byte)weapon);
            packetWriter.Write(seed);
            packetWriter.Write(aim);

            packetWriter.Write(controls);
            packetWriter.Write(rotation);
            packetWriter.Write(position);
            packetWriter.Write(forward);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Same payload as SendAvatar, but sent to one gamer only.
        /// </summary>
        public void SendAvatarTo(NetworkGamer sendToGamer, byte[] avatarDescription,Weapons weapon,bool isDead,bool hasGodMode, int Score)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.sendAvatarDescription);
            packetWriter.Write(avatarDescription);
            packetWriter.Write((byte)weapon);
            packetWriter.Write(isDead);
            packetWriter.Write(hasGodMode);
            // The score is cast to Int16, so values outside −32768 to 32767 wrap; 40000 arrives as
            // −25536.
            packetWriter.Write((Int16)Score);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable,sendToGamer);
        }


        /// <summary>
        /// Sends the local avatar and state to every gamer in the session.
        /// </summary>
        public void SendAvatar(byte[] avatarDescription,Weapons weapon, bool isDead, bool hasGodMode, int Score)
        {
            if (NetworkSession == null)
                return;

            packetWriter.Write((byte)NetworkState.sendAvatarDescription);
            packetWriter.Write(avatarDescription);
            packetWriter.Write((byte)weapon);
            packetWriter.Write(isDead);
            packetWriter.Write(hasGodMode);
            packetWriter.Write((Int16)Score);
            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

    }
}
