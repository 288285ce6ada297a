// Stand-in for XNA's Microsoft.Xna.Framework.Net.AvailableNetworkSession and
// AvailableNetworkSessionCollection (Xbox LIVE sessions): what a session search returns. No
// session server is reachable here, so every search returns an empty collection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A session that a search found and that can be joined.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        private readonly string hostGamertag;
        private readonly NetworkSessionProperties sessionProperties;

        internal AvailableNetworkSession(string hostGamertag, NetworkSessionProperties sessionProperties)
        {
            this.hostGamertag = hostGamertag;
            this.sessionProperties = sessionProperties;
        }

        /// <summary>
        /// Gets the gamertag of the session's host.
        /// </summary>
        public string HostGamertag { get { return hostGamertag; } }

        /// <summary>
        /// Gets the properties the session advertises.
        /// </summary>
        public NetworkSessionProperties SessionProperties { get { return sessionProperties; } }
    }

    /// <summary>
    /// The sessions a search found.
    /// </summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }
    }
}
