// Stands in for XNA 4.0's NetworkSession (Microsoft.Xna.Framework.Net): sessions between game processes
// on this machine instead of Xbox LIVE. Every session member (one NetworkSession object) listens on a
// loopback TCP port in the range FPS_NET_PORT (default 31400) to FPS_NET_PORT + 15. The host's listener
// answers searches and joins; members send their packets to the host, which relays them. When the host
// leaves, the member playing the remaining gamer with the lowest Id becomes host and the others reconnect
// to its listener. A game invite is a file in the temp folder naming the session, which F9 accepts in
// another game process (GamerServicesComponent).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        const int PortCount = 16;
        const byte ToAll = 255;
        static readonly TimeSpan RejoinTime = TimeSpan.FromSeconds(5);

        // Message kinds: the first byte of every message.
        const byte Query = 1, Info = 2, Join = 3, Welcome = 4, Refused = 5, Rejoin = 6, Joined = 7, Left = 8,
            Data = 9, Migration = 10;

        static readonly List<NetworkSession> openSessions = new List<NetworkSession>();
        static string acceptedInviteId;

        readonly string sessionId;
        readonly int maxGamers;
        readonly int privateGamerSlots;
        readonly TcpListener listener;
        readonly int port;
        readonly List<NetworkGamer> all = new List<NetworkGamer>();
        readonly List<NetworkGamer> remote = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> local = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> announce = new List<NetworkGamer>();
        readonly List<Connection> peers = new List<Connection>();
        readonly ConcurrentQueue<KeyValuePair<Connection, byte[]>> incoming = new ConcurrentQueue<KeyValuePair<Connection, byte[]>>();
        Connection hostConnection;
        bool isHost;
        byte hostId;
        byte nextId;
        bool allowHostMigration;
        List<int> awaitedPorts = new List<int>();
        DateTime rejoinDeadline;
        volatile byte[] info;

        NetworkSession(string sessionId, int maxGamers, int privateGamerSlots, TcpListener listener)
        {
            this.sessionId = sessionId;
            this.maxGamers = maxGamers;
            this.privateGamerSlots = privateGamerSlots;
            this.listener = listener;
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            LocalGamers = new GamerCollection<LocalNetworkGamer>(local);
            RemoteGamers = new GamerCollection<NetworkGamer>(remote);
            AllGamers = new GamerCollection<NetworkGamer>(all);
            lock (openSessions)
            {
                openSessions.Add(this);
            }
        }

        /// <summary>
        /// Raised from GamerServicesComponent.Update when F9 accepts the newest game invite.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        /// <summary>
        /// Only Close sets this, and only to Ended, so a session here never enters Playing; in XNA
        /// the host's StartGame and EndGame move a session between Lobby and Playing.
        /// </summary>
        public NetworkSessionState SessionState { get; private set; }

        public int MaxGamers
        {
            get { return maxGamers; }
        }

        public NetworkGamer Host
        {
            get { return FindGamerById(hostId); }
        }

        public bool IsHost
        {
            get { return isHost; }
        }

        /// <summary>
        /// Whether another member takes over when the host leaves; set by the host, passed to every member.
        /// </summary>
        public bool AllowHostMigration
        {
            get { return allowHostMigration; }
            set
            {
                allowHostMigration = value;
                if (isHost)
                {
                    Broadcast(Message(Migration, w => w.Write(value)), null);
                }
            }
        }

        int OpenPublicGamerSlots
        {
            get { return Math.Max(0, maxGamers - privateGamerSlots - all.Count); }
        }

        static int BasePort
        {
            get
            {
                int basePort;
                return int.TryParse(Environment.GetEnvironmentVariable("FPS_NET_PORT"), out basePort) ? basePort : 31400;
            }
        }

        static string InviteFile
        {
            get { return Path.Combine(Path.GetTempPath(), "xna-game-invite-" + BasePort + ".txt"); }
        }

        /// <summary>
        /// The sessionType argument is ignored, so every session here can be found and joined by
        /// other game processes on this machine; in XNA a session of type Local holds only the
        /// gamers of one machine and cannot be searched for or joined over the network.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback,
            object asyncState)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            return Start(delegate
            {
                NetworkSession session = new NetworkSession(Guid.NewGuid().ToString("N"), maxGamers, privateGamerSlots, Listen());
                session.isHost = true;
                foreach (SignedInGamer gamer in gamers)
                {
                    session.Add(new LocalNetworkGamer(session, gamer, session.nextId, session.port));
                }
                session.hostId = session.local[0].Id;
                session.announce.AddRange(session.all);
                session.UpdateInfo();
                session.StartAccepting();
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Probes the port range for hosts with an open public slot.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // The sessionType and searchProperties arguments are ignored, so a search here lists
            // every hosted session with an open public slot; in XNA a search returns only sessions
            // whose type and properties match the ones asked for.
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            return Start(delegate
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                for (int i = 0; i < PortCount; i++)
                {
                    AvailableNetworkSession session = Probe(BasePort + i, gamers);
                    if (session != null && session.OpenPublicGamerSlots > 0)
                    {
                        found.Add(session);
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        /// <summary>
        /// Joins a session a search found, with the gamers that searched.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Start(delegate
            {
                return JoinAt(availableSession.Port, availableSession.SessionId, false, availableSession.LocalGamers);
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Joins the session of the invite accepted last, wherever its host now listens.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            string id = acceptedInviteId;
            return Start(delegate
            {
                if (id == null)
                {
                    // Failing to join throws InvalidOperationException here; in XNA a failed join
                    // throws NetworkSessionJoinException, whose NetworkSessionJoinError tells why.
                    throw new InvalidOperationException("No game invite has been accepted.");
                }
                for (int i = 0; i < PortCount; i++)
                {
                    AvailableNetworkSession session = Probe(BasePort + i, gamers);
                    if (session != null && session.SessionId == id)
                    {
                        return JoinAt(session.Port, id, true, gamers);
                    }
                }
                throw new InvalidOperationException("The session is no longer available.");
            }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            return all.Find(gamer => gamer.Id == gamerId);
        }

        /// <summary>
        /// Pumps the session on the game thread: joins, leaves, packets, host changes, with their events.
        /// </summary>
        public void Update()
        {
            if (SessionState == NetworkSessionState.Ended)
            {
                return;
            }
            foreach (NetworkGamer gamer in announce.ToArray())
            {
                announce.Remove(gamer);
                if (!all.Contains(gamer))
                {
                    // The gamers already in a session just joined enter its collections with their event.
                    Add(gamer);
                }
                Raise(GamerJoined, new GamerJoinedEventArgs(gamer));
            }
            KeyValuePair<Connection, byte[]> message;
            while (SessionState != NetworkSessionState.Ended && incoming.TryDequeue(out message))
            {
                Handle(message.Key, message.Value);
            }
            if (isHost && awaitedPorts.Count > 0 && DateTime.UtcNow > rejoinDeadline)
            {
                // Members that did not reconnect to the new host in time have left.
                foreach (int peerPort in awaitedPorts.ToArray())
                {
                    DropMember(peerPort);
                }
                awaitedPorts.Clear();
            }
        }

        /// <summary>
        /// Leaves the session: the connections close and the other members see this one's gamers leave.
        /// </summary>
        public void Dispose()
        {
            Close();
            foreach (LocalNetworkGamer gamer in local)
            {
                gamer.HasLeftSession = true;
            }
        }

        /// <summary>
        /// Writes the invite file naming the player's session (or the newest one open in this process).
        /// Returns the inviting gamertag, or null when there is no session to offer.
        /// </summary>
        internal static string OfferInvite(PlayerIndex player)
        {
            NetworkSession offered = null;
            lock (openSessions)
            {
                foreach (NetworkSession session in openSessions)
                {
                    if (offered == null || session.local.Exists(gamer => gamer.SignedInGamer.PlayerIndex == player))
                    {
                        offered = session;
                    }
                }
            }
            if (offered == null)
            {
                return null;
            }
            File.WriteAllLines(InviteFile, new string[] { offered.sessionId, offered.local[0].Gamertag });
            return offered.local[0].Gamertag;
        }

        /// <summary>
        /// F9: accepts the newest invite offered on this machine for the local profile (signing it in).
        /// </summary>
        internal static void AcceptNewestInvite()
        {
            string[] offer;
            try
            {
                offer = File.ReadAllLines(InviteFile);
            }
            catch (IOException)
            {
                return;
            }
            if (offer.Length < 2)
            {
                return;
            }
            acceptedInviteId = offer[0];
            Gamer.SignIn();
            Guide.Record("Game invite accepted by " + Gamer.Profile.Gamertag + ": join " + offer[1] + "'s session");
            Raise(InviteAccepted, new InviteAcceptedEventArgs(Gamer.Profile));
        }

        /// <summary>
        /// Sends a packet from a local gamer to one gamer, or to all (null) including this machine's.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, byte[] bytes, NetworkGamer recipient)
        {
            if (recipient == null)
            {
                foreach (LocalNetworkGamer gamer in local)
                {
                    gamer.Deliver(sender, bytes);
                }
            }
            else if (recipient.IsLocal)
            {
                ((LocalNetworkGamer)recipient).Deliver(sender, bytes);
                return;
            }
            byte[] message = Message(Data, delegate(BinaryWriter w)
            {
                w.Write(sender.Id);
                w.Write(recipient == null ? ToAll : recipient.Id);
                w.Write(bytes);
            });
            if (!isHost)
            {
                if (hostConnection != null)
                {
                    hostConnection.Send(message);
                }
            }
            else if (recipient == null)
            {
                Broadcast(message, null);
            }
            else
            {
                SendTo(recipient.PeerPort, message);
            }
        }

        void Handle(Connection connection, byte[] message)
        {
            if (message == null)
            {
                if (connection == hostConnection)
                {
                    HostLost();
                }
                else if (peers.Remove(connection))
                {
                    DropMember(connection.PeerPort);
                }
                return;
            }
            BinaryReader r = new BinaryReader(new MemoryStream(message, 1, message.Length - 1));
            switch (message[0])
            {
                case Join:
                    HandleJoin(connection, r);
                    break;
                case Rejoin:
                    int peerPort = r.ReadInt32();
                    bool sameSession = r.ReadString() == sessionId;
                    if (sameSession && !isHost && hostConnection != null)
                    {
                        // The member reconnecting saw the host go first.
                        HostLost();
                    }
                    if (sameSession && isHost)
                    {
                        connection.PeerPort = peerPort;
                        peers.Add(connection);
                        awaitedPorts.Remove(peerPort);
                    }
                    else
                    {
                        connection.Close();
                    }
                    break;
                case Joined:
                    NetworkGamer joined = new NetworkGamer(r.ReadString(), r.ReadByte(), r.ReadInt32(), false);
                    Add(joined);
                    UpdateInfo();
                    Raise(GamerJoined, new GamerJoinedEventArgs(joined));
                    break;
                case Left:
                    NetworkGamer left = FindGamerById(r.ReadByte());
                    if (left != null)
                    {
                        Remove(left);
                        UpdateInfo();
                        Raise(GamerLeft, new GamerLeftEventArgs(left));
                    }
                    break;
                case Migration:
                    allowHostMigration = r.ReadBoolean();
                    break;
                case Data:
                    NetworkGamer sender = FindGamerById(r.ReadByte());
                    byte to = r.ReadByte();
                    byte[] bytes = r.ReadBytes(message.Length - 3);
                    NetworkGamer recipient = to == ToAll ? null : FindGamerById(to);
                    if (sender == null || (to != ToAll && recipient == null))
                    {
                        break;
                    }
                    foreach (LocalNetworkGamer gamer in local)
                    {
                        if (recipient == null || recipient == gamer)
                        {
                            gamer.Deliver(sender, bytes);
                        }
                    }
                    if (isHost && recipient == null)
                    {
                        Broadcast(message, connection);
                    }
                    else if (isHost && !recipient.IsLocal)
                    {
                        SendTo(recipient.PeerPort, message);
                    }
                    break;
            }
        }

        /// <summary>
        /// The host takes a member in: Ids for its gamers, the session for it, the news for the others.
        /// </summary>
        void HandleJoin(Connection connection, BinaryReader r)
        {
            int peerPort = r.ReadInt32();
            bool invited = r.ReadBoolean();
            string id = r.ReadString();
            string[] gamertags = new string[r.ReadInt32()];
            for (int i = 0; i < gamertags.Length; i++)
            {
                gamertags[i] = r.ReadString();
            }
            string refusal = null;
            if (!isHost || id != sessionId)
            {
                refusal = "The session is no longer available.";
            }
            else if (invited ? all.Count + gamertags.Length > maxGamers : gamertags.Length > OpenPublicGamerSlots)
            {
                refusal = "The session is full.";
            }
            if (refusal != null)
            {
                connection.Send(Message(Refused, w => w.Write(refusal)));
                connection.Close();
                return;
            }
            List<NetworkGamer> joined = new List<NetworkGamer>();
            foreach (string gamertag in gamertags)
            {
                NetworkGamer gamer = new NetworkGamer(gamertag, nextId, peerPort, false);
                Add(gamer);
                joined.Add(gamer);
            }
            connection.PeerPort = peerPort;
            connection.Send(Message(Welcome, delegate(BinaryWriter w)
            {
                w.Write(sessionId);
                w.Write(maxGamers);
                w.Write(privateGamerSlots);
                w.Write(allowHostMigration);
                w.Write(hostId);
                w.Write(all.Count);
                foreach (NetworkGamer gamer in all)
                {
                    w.Write(gamer.Id);
                    w.Write(gamer.Gamertag);
                    w.Write(gamer.PeerPort);
                }
            }));
            foreach (NetworkGamer gamer in joined)
            {
                Broadcast(Message(Joined, delegate(BinaryWriter w)
                {
                    w.Write(gamer.Gamertag);
                    w.Write(gamer.Id);
                    w.Write(gamer.PeerPort);
                }), null);
            }
            peers.Add(connection);
            UpdateInfo();
            foreach (NetworkGamer gamer in joined)
            {
                Raise(GamerJoined, new GamerJoinedEventArgs(gamer));
            }
        }

        /// <summary>
        /// The host's connection closed: its gamers leave, and the member with the lowest remaining Id
        /// becomes host (this one, waiting for the others to reconnect, or another, to which this one
        /// reconnects). Without host migration the session ends.
        /// </summary>
        void HostLost()
        {
            NetworkGamer oldHost = Host;
            int oldPort = hostConnection.PeerPort;
            hostConnection.Close();
            hostConnection = null;
            foreach (NetworkGamer gamer in all.FindAll(g => g.PeerPort == oldPort))
            {
                Remove(gamer);
                Raise(GamerLeft, new GamerLeftEventArgs(gamer));
            }
            if (!allowHostMigration)
            {
                End();
                return;
            }
            NetworkGamer newHost = all[0];
            foreach (NetworkGamer gamer in all)
            {
                newHost = gamer.Id < newHost.Id ? gamer : newHost;
            }
            hostId = newHost.Id;
            if (newHost.IsLocal)
            {
                isHost = true;
                awaitedPorts = new List<int>(new HashSet<int>(remote.ConvertAll(gamer => gamer.PeerPort)));
                rejoinDeadline = DateTime.UtcNow + RejoinTime;
            }
            else
            {
                hostConnection = Connection.Open(newHost.PeerPort);
                if (hostConnection == null)
                {
                    End();
                    return;
                }
                hostConnection.PeerPort = newHost.PeerPort;
                hostConnection.Send(Message(Rejoin, delegate(BinaryWriter w)
                {
                    w.Write(port);
                    w.Write(sessionId);
                }));
                hostConnection.StartReading(incoming);
            }
            UpdateInfo();
            Raise(HostChanged, new HostChangedEventArgs(oldHost, newHost));
        }

        /// <summary>
        /// The host drops a member's gamers and tells the others.
        /// </summary>
        void DropMember(int peerPort)
        {
            foreach (NetworkGamer gamer in all.FindAll(g => g.PeerPort == peerPort))
            {
                Remove(gamer);
                Broadcast(Message(Left, w => w.Write(gamer.Id)), null);
                UpdateInfo();
                Raise(GamerLeft, new GamerLeftEventArgs(gamer));
            }
        }

        void Add(NetworkGamer gamer)
        {
            all.Add(gamer);
            if (gamer.IsLocal)
            {
                local.Add((LocalNetworkGamer)gamer);
            }
            else
            {
                remote.Add(gamer);
            }
            nextId = (byte)Math.Max(nextId, gamer.Id + 1);
        }

        void Remove(NetworkGamer gamer)
        {
            all.Remove(gamer);
            remote.Remove(gamer);
            gamer.HasLeftSession = true;
        }

        void Broadcast(byte[] message, Connection except)
        {
            foreach (Connection peer in peers)
            {
                if (peer != except)
                {
                    peer.Send(message);
                }
            }
        }

        void SendTo(int peerPort, byte[] message)
        {
            Connection peer = peers.Find(c => c.PeerPort == peerPort);
            if (peer != null)
            {
                peer.Send(message);
            }
        }

        void End()
        {
            Close();
            Raise(SessionEnded, new NetworkSessionEndedEventArgs());
        }

        void Close()
        {
            SessionState = NetworkSessionState.Ended;
            listener.Stop();
            if (hostConnection != null)
            {
                hostConnection.Close();
            }
            foreach (Connection peer in peers)
            {
                peer.Close();
            }
            lock (openSessions)
            {
                openSessions.Remove(this);
            }
        }

        /// <summary>
        /// What a search is told: whether this member hosts, the session, its host, gamers and open slots.
        /// </summary>
        void UpdateInfo()
        {
            NetworkGamer host = Host;
            info = Message(Info, delegate(BinaryWriter w)
            {
                w.Write(isHost);
                w.Write(sessionId);
                w.Write(host == null ? "" : host.Gamertag);
                w.Write(all.Count);
                w.Write(OpenPublicGamerSlots);
            });
        }

        void StartAccepting()
        {
            Thread accept = new Thread(delegate()
            {
                while (true)
                {
                    Connection connection;
                    try
                    {
                        connection = new Connection(listener.AcceptTcpClient());
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread serve = new Thread(() => Serve(connection));
                    serve.IsBackground = true;
                    serve.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// A connection to this member's listener: a search is answered here, anything else goes to Update.
        /// </summary>
        void Serve(Connection connection)
        {
            byte[] first;
            try
            {
                first = connection.Receive();
            }
            catch (IOException)
            {
                first = null;
            }
            if (first == null || first[0] == Query)
            {
                if (first != null)
                {
                    connection.Send(info);
                }
                connection.Close();
                return;
            }
            incoming.Enqueue(new KeyValuePair<Connection, byte[]>(connection, first));
            connection.ReadInto(incoming);
        }

        static TcpListener Listen()
        {
            for (int i = 0; i < PortCount; i++)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, BasePort + i);
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("No free network port from " + BasePort + " to " + (BasePort + PortCount - 1) + ".");
        }

        /// <summary>
        /// Asks the listener on a port about its session; null unless a host answers.
        /// </summary>
        static AvailableNetworkSession Probe(int port, List<SignedInGamer> gamers)
        {
            Connection connection = Connection.Open(port);
            if (connection == null)
            {
                return null;
            }
            try
            {
                connection.SetTimeout(2000);
                connection.Send(new byte[] { Query });
                byte[] reply = connection.Receive();
                if (reply == null || reply[0] != Info)
                {
                    return null;
                }
                BinaryReader r = new BinaryReader(new MemoryStream(reply, 1, reply.Length - 1));
                if (!r.ReadBoolean())
                {
                    return null;
                }
                return new AvailableNetworkSession(port, r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadInt32(), gamers);
            }
            catch (IOException)
            {
                return null;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Listens, connects to the host's port, asks to join and builds the session from the welcome.
        /// </summary>
        static NetworkSession JoinAt(int hostPort, string id, bool invited, List<SignedInGamer> gamers)
        {
            TcpListener listener = Listen();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Connection connection = Connection.Open(hostPort);
            try
            {
                if (connection == null)
                {
                    throw new InvalidOperationException("The session is no longer available.");
                }
                connection.Send(Message(Join, delegate(BinaryWriter w)
                {
                    w.Write(port);
                    w.Write(invited);
                    w.Write(id);
                    w.Write(gamers.Count);
                    foreach (SignedInGamer gamer in gamers)
                    {
                        w.Write(gamer.Gamertag);
                    }
                }));
                // The host answers from its Update, on its game thread.
                connection.SetTimeout(10000);
                byte[] reply = connection.Receive();
                if (reply == null)
                {
                    throw new InvalidOperationException("The session is no longer available.");
                }
                BinaryReader r = new BinaryReader(new MemoryStream(reply, 1, reply.Length - 1));
                if (reply[0] != Welcome)
                {
                    // The host's refusal reason becomes an InvalidOperationException here; in XNA
                    // a full or unavailable session makes EndJoin throw
                    // NetworkSessionJoinException with a NetworkSessionJoinError such as
                    // SessionFull.
                    throw new InvalidOperationException(r.ReadString());
                }
                NetworkSession session = new NetworkSession(r.ReadString(), r.ReadInt32(), r.ReadInt32(), listener);
                session.allowHostMigration = r.ReadBoolean();
                session.hostId = r.ReadByte();
                int count = r.ReadInt32();
                for (int i = 0, mine = 0; i < count; i++)
                {
                    byte gamerId = r.ReadByte();
                    string gamertag = r.ReadString();
                    int peerPort = r.ReadInt32();
                    NetworkGamer gamer = peerPort == port
                        ? new LocalNetworkGamer(session, gamers[mine++], gamerId, port)
                        : new NetworkGamer(gamertag, gamerId, peerPort, false);
                    if (gamer.IsLocal)
                    {
                        session.Add(gamer);
                    }
                    session.announce.Add(gamer);
                }
                session.UpdateInfo();
                connection.SetTimeout(0);
                connection.PeerPort = hostPort;
                session.hostConnection = connection;
                session.StartAccepting();
                connection.StartReading(session.incoming);
                return session;
            }
            catch (Exception)
            {
                if (connection != null)
                {
                    connection.Close();
                }
                listener.Stop();
                throw;
            }
        }

        static byte[] Message(byte kind, Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(kind);
            write(w);
            w.Flush();
            return stream.ToArray();
        }

        static void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(null, args);
            }
        }

        /// <summary>
        /// Runs the work on a worker thread; the Task is the IAsyncResult, completed when the work is done.
        /// </summary>
        static IAsyncResult Start<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            Task<T> task = Task.Factory.StartNew(state => work(), asyncState, CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
            {
                task.ContinueWith(done => callback(done));
            }
            return task;
        }

        /// <summary>
        /// The work's result, or its failure thrown again.
        /// </summary>
        static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// One loopback TCP connection carrying length-prefixed messages.
    /// </summary>
    sealed class Connection
    {
        const int MaxMessage = 1 << 20;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object sendLock = new object();

        internal Connection(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        /// <summary>
        /// The listening port of the member at the other end.
        /// </summary>
        internal int PeerPort { get; set; }

        /// <summary>
        /// Connects to a port on this machine; null when nothing listens there.
        /// </summary>
        internal static Connection Open(int port)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                client.Connect(IPAddress.Loopback, port);
                return new Connection(client);
            }
            catch (SocketException)
            {
                client.Dispose();
                return null;
            }
        }

        internal void SetTimeout(int milliseconds)
        {
            client.ReceiveTimeout = milliseconds;
        }

        internal void Send(byte[] message)
        {
            byte[] frame = new byte[4 + message.Length];
            BitConverter.GetBytes(message.Length).CopyTo(frame, 0);
            message.CopyTo(frame, 4);
            lock (sendLock)
            {
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                    // A closed connection: its reader reports the closing.
                }
            }
        }

        /// <summary>
        /// The next message; null when the other end closed.
        /// </summary>
        internal byte[] Receive()
        {
            byte[] length = new byte[4];
            if (stream.ReadAtLeast(length, 4, false) < 4)
            {
                return null;
            }
            int count = BitConverter.ToInt32(length, 0);
            if (count < 1 || count > MaxMessage)
            {
                throw new IOException("Not a session message.");
            }
            byte[] message = new byte[count];
            return stream.ReadAtLeast(message, count, false) < count ? null : message;
        }

        /// <summary>
        /// Queues every message as it arrives, then null when the connection closes.
        /// </summary>
        internal void ReadInto(ConcurrentQueue<KeyValuePair<Connection, byte[]>> queue)
        {
            try
            {
                byte[] message;
                while ((message = Receive()) != null)
                {
                    queue.Enqueue(new KeyValuePair<Connection, byte[]>(this, message));
                }
            }
            catch (Exception)
            {
            }
            queue.Enqueue(new KeyValuePair<Connection, byte[]>(this, null));
        }

        internal void StartReading(ConcurrentQueue<KeyValuePair<Connection, byte[]>> queue)
        {
            Thread reader = new Thread(() => ReadInto(queue));
            reader.IsBackground = true;
            reader.Start();
        }

        internal void Close()
        {
            client.Close();
        }
    }
}
