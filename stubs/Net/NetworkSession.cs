// Stand-in for XNA's Microsoft.Xna.Framework.Net.NetworkSession, its event arguments and
// NetworkSessionJoinException (Xbox LIVE sessions): no session server is reachable here. A search
// finds no sessions, a join fails, and a created session holds only this machine's gamers, so
// nobody else ever joins it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    #region Event Arguments and Exceptions

    /// <summary>
    /// Arguments of the NetworkSession.GamerJoined event.
    /// </summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        private readonly NetworkGamer gamer;

        /// <summary>
        /// Creates the arguments for the gamer who joined.
        /// </summary>
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>
        /// Gets the gamer who joined.
        /// </summary>
        public NetworkGamer Gamer { get { return gamer; } }
    }

    /// <summary>
    /// Arguments of the NetworkSession.GamerLeft event.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
        private readonly NetworkGamer gamer;

        /// <summary>
        /// Creates the arguments for the gamer who left.
        /// </summary>
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>
        /// Gets the gamer who left.
        /// </summary>
        public NetworkGamer Gamer { get { return gamer; } }
    }

    /// <summary>
    /// Arguments of the NetworkSession.SessionEnded event.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Thrown by NetworkSession.EndJoin when the session can't be joined.
    /// </summary>
    public class NetworkSessionJoinException : Exception
    {
        /// <summary>
        /// Creates the exception with a message saying why the join failed.
        /// </summary>
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    #endregion

    /// <summary>
    /// A network session: its gamers, its advertised properties and the events of gamers joining
    /// and leaving. The events are raised by Update.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        #region Fields

        private readonly NetworkMachine localMachine;
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly GamerCollection<LocalNetworkGamer> localGamerCollection;
        private readonly GamerCollection<NetworkGamer> remoteGamerCollection;
        private readonly NetworkSessionProperties sessionProperties;
        private readonly NetworkGamer host;

        private readonly Queue<NetworkGamer> joinedGamers = new Queue<NetworkGamer>();
        private readonly Queue<NetworkGamer> leftGamers = new Queue<NetworkGamer>();
        private bool ending;
        private bool ended;

        #endregion

        #region Events

        /// <summary>
        /// Raised by Update for each gamer who joined, this machine's own gamers included.
        /// </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary>
        /// Raised by Update for each gamer who left.
        /// </summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>
        /// Raised by Update once this machine has left the session.
        /// </summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the gamer who hosts the session.
        /// </summary>
        public NetworkGamer Host { get { return host; } }

        /// <summary>
        /// Gets whether this machine hosts the session.
        /// </summary>
        public bool IsHost { get { return host.IsLocal; } }

        /// <summary>
        /// Gets the gamers in the session who play on this machine.
        /// </summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return localGamerCollection; } }

        /// <summary>
        /// Gets the gamers in the session who play on other machines.
        /// </summary>
        public GamerCollection<NetworkGamer> RemoteGamers { get { return remoteGamerCollection; } }

        /// <summary>
        /// Gets the properties the session advertises. The host may change them.
        /// </summary>
        public NetworkSessionProperties SessionProperties { get { return sessionProperties; } }

        #endregion

        #region Initialization

        private NetworkSession(IEnumerable<SignedInGamer> signedInGamers, NetworkSessionProperties properties)
        {
            localMachine = new NetworkMachine(this);
            foreach (SignedInGamer signedInGamer in signedInGamers)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(signedInGamer, localMachine);
                localGamers.Add(gamer);
                allGamers.Add(gamer);
                joinedGamers.Enqueue(gamer);
            }
            if (localGamers.Count == 0)
                throw new ArgumentException("A session needs at least one local gamer.", "signedInGamers");

            localGamerCollection = new GamerCollection<LocalNetworkGamer>(localGamers);
            remoteGamerCollection = new GamerCollection<NetworkGamer>(remoteGamers);
            sessionProperties = new NetworkSessionProperties(properties);
            host = localGamers[0];
        }

        #endregion

        #region Create, Find and Join

        /// <summary>
        /// Begins creating a session hosted by this machine. It completes at once; the callback,
        /// if any, is called before this method returns.
        /// </summary>
        /// <param name="sessionType">The kind of session.</param>
        /// <param name="localGamers">The signed-in gamers who take part; the first one hosts.</param>
        /// <param name="maxGamers">The most gamers the session may hold.</param>
        /// <param name="privateGamerSlots">The slots kept for invited gamers.</param>
        /// <param name="sessionProperties">The properties the session advertises.</param>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties,
            AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(new NetworkSession(localGamers, sessionProperties), callback, asyncState);
        }

        /// <summary>
        /// Ends a BeginCreate and returns the new session.
        /// </summary>
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)CompletedAsyncResult.GetResult(result);
        }

        /// <summary>
        /// Begins a search for sessions to join. No other machine is reachable, so the search
        /// completes at once and finds none.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            AvailableNetworkSessionCollection found =
                new AvailableNetworkSessionCollection(new List<AvailableNetworkSession>());
            return CompletedAsyncResult.Complete(found, callback, asyncState);
        }

        /// <summary>
        /// Ends a BeginFind and returns the sessions found.
        /// </summary>
        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)CompletedAsyncResult.GetResult(result);
        }

        /// <summary>
        /// Begins joining a session a search found. Its host can't be reached, so the join
        /// completes at once and EndJoin throws.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(
                new NetworkSessionJoinException("The session is no longer available."), callback, asyncState);
        }

        /// <summary>
        /// Ends a BeginJoin and returns the joined session.
        /// </summary>
        /// <exception cref="NetworkSessionJoinException">The session could not be joined.</exception>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            object outcome = CompletedAsyncResult.GetResult(result);
            if (outcome is NetworkSessionJoinException)
                throw (NetworkSessionJoinException)outcome;
            return (NetworkSession)outcome;
        }

        #endregion

        #region Update and Dispose

        /// <summary>
        /// Raises the events of gamers who joined or left since the last Update, then SessionEnded
        /// if this machine has left.
        /// </summary>
        public void Update()
        {
            while (joinedGamers.Count > 0)
            {
                NetworkGamer gamer = joinedGamers.Dequeue();
                if (GamerJoined != null)
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
            }
            while (leftGamers.Count > 0)
            {
                NetworkGamer gamer = leftGamers.Dequeue();
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(gamer));
            }
            if (ending && !ended)
            {
                ended = true;
                if (SessionEnded != null)
                    SessionEnded(this, new NetworkSessionEndedEventArgs());
            }
        }

        /// <summary>
        /// Leaves the session. It holds no connection, so there is nothing else to release.
        /// </summary>
        public void Dispose()
        {
            ended = true;
        }

        /// <summary>
        /// Takes a machine's gamers out of the session; taking out this machine ends the session.
        /// </summary>
        internal void RemoveMachine(NetworkMachine machine)
        {
            for (int i = allGamers.Count - 1; i >= 0; i--)
            {
                NetworkGamer gamer = allGamers[i];
                if (gamer.Machine == machine)
                {
                    allGamers.RemoveAt(i);
                    localGamers.Remove(gamer as LocalNetworkGamer);
                    remoteGamers.Remove(gamer);
                    leftGamers.Enqueue(gamer);
                }
            }
            if (machine == localMachine)
                ending = true;
        }

        #endregion
    }
}
