/*
 * Holds a score and a compressed byte payload, either passed in directly or read from a stream
 * laid out as two discarded strings, an Int64 score, an Int32 byte count, then that many bytes. A
 * failed read leaves CompressedGhost null, which marks an unusable ghost.
 */
using System;
using System.IO;

using Jitter.LinearMath;
using Jitter;

namespace Fentato.Engine
{
    public class Ghost
    {
        public Byte[] CompressedGhost;
        public Int64 Score;

        public Ghost(Byte[] compressedGhost, Int64 score)
        {
            CompressedGhost = compressedGhost;
            Score = score;
        }

        public Ghost(Stream readStream)
        {
            try
            {
                // Disposing the reader also closes readStream, so the caller cannot reuse the
                // stream afterwards.
                using (BinaryReader reader = new BinaryReader(readStream))
                {
                    // skip the two leading strings
                    reader.ReadString();
                    reader.ReadString();
                    Score = reader.ReadInt64();
                    int length = reader.ReadInt32();
                    CompressedGhost = reader.ReadBytes(length);
                }
            }
            catch (Exception)
            {
                CompressedGhost = null;
            }
        }
    }
}
