// Stand-in for XNA's Microsoft.Xna.Framework.Net.PacketReader (Xbox LIVE sessions): a BinaryReader
// over the bytes of the last packet received.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Reads the data of a received packet. LocalNetworkGamer.ReceiveData fills it with one packet
    /// and rewinds it to the start.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        #region Properties

        /// <summary>
        /// Gets the length of the packet in bytes.
        /// </summary>
        public int Length { get { return (int)BaseStream.Length; } }

        /// <summary>
        /// Gets or sets the read position within the packet.
        /// </summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates an empty packet reader.
        /// </summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        #endregion

        /// <summary>
        /// Replaces the reader's contents with a received packet and moves to its start.
        /// </summary>
        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
