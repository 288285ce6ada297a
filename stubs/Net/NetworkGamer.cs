// Stand-in for XNA's Microsoft.Xna.Framework.Net.NetworkGamer, LocalNetworkGamer, NetworkMachine
// and SendDataOptions (Xbox LIVE sessions): the gamers of a session. Only this machine's gamers
// exist here; a packet sent to one of them is delivered to it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// How a packet is delivered.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        /// <summary>The packet may be lost or arrive out of order.</summary>
        None = 0,
        /// <summary>The packet is sure to arrive.</summary>
        Reliable = 1,
        /// <summary>Packets arrive in the order they were sent.</summary>
        InOrder = 2,
        /// <summary>Packets are sure to arrive, in the order they were sent.</summary>
        ReliableInOrder = Reliable | InOrder,
    }

    /// <summary>
    /// A machine taking part in a network session.
    /// </summary>
    public sealed class NetworkMachine
    {
        private readonly NetworkSession session;

        internal NetworkMachine(NetworkSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Removes this machine and its gamers from the session. Removing the local machine ends
        /// the session. The events follow at the session's next Update.
        /// </summary>
        public void RemoveFromSession()
        {
            session.RemoveMachine(this);
        }
    }

    /// <summary>
    /// A gamer in a network session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        #region Fields

        private readonly NetworkMachine machine;

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the gamer plays on this machine.
        /// </summary>
        public virtual bool IsLocal { get { return false; } }

        /// <summary>
        /// Gets the machine the gamer plays on.
        /// </summary>
        public NetworkMachine Machine { get { return machine; } }

        #endregion

        internal NetworkGamer(string gamertag, NetworkMachine machine)
            : base(gamertag)
        {
            this.machine = machine;
        }
    }

    /// <summary>
    /// A network gamer who plays on this machine and can send and receive packets.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        #region Fields

        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> receivedPackets =
            new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        #endregion

        #region Properties

        /// <summary>
        /// Always true.
        /// </summary>
        public override bool IsLocal { get { return true; } }

        /// <summary>
        /// Gets whether a received packet is waiting to be read.
        /// </summary>
        public bool IsDataAvailable { get { return receivedPackets.Count > 0; } }

        #endregion

        internal LocalNetworkGamer(SignedInGamer signedInGamer, NetworkMachine machine)
            : base(signedInGamer.Gamertag, machine)
        {
        }

        #region Methods

        /// <summary>
        /// Reads the next received packet into a packet reader.
        /// </summary>
        /// <param name="data">The reader to fill; it is rewound to the packet's start.</param>
        /// <param name="sender">The gamer who sent the packet, or null when none was waiting.</param>
        /// <returns>The packet's length in bytes, or 0 when none was waiting.</returns>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (receivedPackets.Count == 0)
            {
                sender = null;
                return 0;
            }

            KeyValuePair<NetworkGamer, byte[]> packet = receivedPackets.Dequeue();
            sender = packet.Key;
            data.SetData(packet.Value);
            return packet.Value.Length;
        }

        /// <summary>
        /// Sends the packet written so far to one gamer and empties the writer. A gamer on this
        /// machine receives it at once; reliability and order don't matter within one machine.
        /// </summary>
        /// <param name="data">The packet to send.</param>
        /// <param name="options">How the packet is delivered.</param>
        /// <param name="recipient">The gamer to send to.</param>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.TakeData();
            LocalNetworkGamer localRecipient = recipient as LocalNetworkGamer;
            if (localRecipient != null)
            {
                localRecipient.receivedPackets.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, packet));
            }
        }

        /// <summary>
        /// Turns voice chat to a gamer on or off. No voice is carried here.
        /// </summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        #endregion
    }
}
