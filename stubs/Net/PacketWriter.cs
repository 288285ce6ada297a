// Stand-in for XNA's Microsoft.Xna.Framework.Net.PacketWriter (Xbox LIVE sessions): a BinaryWriter
// that collects one packet in memory until LocalNetworkGamer.SendData takes it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Builds the data of a packet to send. Sending takes the data written so far and leaves the
    /// writer empty for the next packet.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>
        /// Creates an empty packet writer.
        /// </summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Returns the bytes written since the last send and empties the writer.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }
}
