using System;
using System.Globalization;

using Microsoft.Xna.Framework.Net;

namespace Fentato.Engine
{
    /// <summary>
    /// One gamer's score for one event. Sorting a list of them puts the best, the highest score,
    /// first.
    /// </summary>
    public class Highscore : IComparable<Highscore>
    {
        /// <summary>
        /// Separates the fields of an encoded line; gamertags and event names never hold it.
        /// </summary>
        private const char SEPARATOR = '\t';

        /// <summary>
        /// 1-based place in its table, or -1 while unranked.
        /// </summary>
        public int Rank = -1;
        public string Gamer;
        public long Score;
        public string EventName;
        public bool IsLocal;
        public bool IsGlobal;

        public Highscore Clone()
        {
            return (Highscore)MemberwiseClone();
        }

        /// <summary>
        /// Higher scores come first; equal scores are ordered by gamer so every machine sorts a
        /// table the same way.
        /// </summary>
        public int CompareTo(Highscore other)
        {
            int result = other.Score.CompareTo(Score);
            if (result == 0)
            {
                result = string.CompareOrdinal(Gamer, other.Gamer);
            }
            return result;
        }

        #region Storage

        /// <summary>
        /// One line of a scores file, newline included: event, gamer and score. Rank and the
        /// table flags are set again when the line is read back.
        /// </summary>
        public string Encode()
        {
            return EventName + SEPARATOR + Gamer + SEPARATOR + Score.ToString(CultureInfo.InvariantCulture) + "\n";
        }

        /// <summary>
        /// Reads a line written by Encode. Returns false, leaving this score unchanged, when the
        /// line is not one.
        /// </summary>
        public bool Decode(string line)
        {
            string[] fields = line.Split(SEPARATOR);
            long score;
            if (fields.Length != 3
                || fields[0].Length == 0
                || fields[1].Length == 0
                || !long.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out score))
            {
                return false;
            }

            EventName = fields[0];
            Gamer = fields[1];
            Score = score;
            Rank = -1;
            return true;
        }

        #endregion

        #region Network

        /// <summary>
        /// Reads a score sent by Write. Scores from other machines are global only.
        /// </summary>
        public bool Read(PacketReader reader)
        {
            EventName = reader.ReadString();
            Gamer = reader.ReadString();
            Score = reader.ReadInt64();
            Rank = -1;
            IsLocal = false;
            IsGlobal = true;
            return !string.IsNullOrEmpty(EventName) && !string.IsNullOrEmpty(Gamer);
        }

        public bool Write(PacketWriter writer)
        {
            if (string.IsNullOrEmpty(EventName) || string.IsNullOrEmpty(Gamer))
            {
                return false;
            }

            writer.Write(EventName);
            writer.Write(Gamer);
            writer.Write(Score);
            return true;
        }

        /// <summary>
        /// A hash of event, gamer and score that is the same on every machine and every run, so
        /// two machines holding the same scores get the same sum.
        /// </summary>
        public int GetCheapHashCode()
        {
            int hash = (int)Score ^ (int)(Score >> 32);
            for (int i = 0; i < Gamer.Length; ++i)
            {
                hash = hash * 31 + Gamer[i];
            }
            for (int i = 0; i < EventName.Length; ++i)
            {
                hash = hash * 31 + EventName[i];
            }
            return hash;
        }

        #endregion
    }
}
