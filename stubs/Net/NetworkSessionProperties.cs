// Stand-in for XNA's Microsoft.Xna.Framework.Net.NetworkSessionProperties and NetworkSessionType
// (Xbox LIVE sessions): the numbered values a session advertises so searches can tell titles and
// session states apart.
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// The kind of network session.
    /// </summary>
    public enum NetworkSessionType
    {
        /// <summary>An unranked session over Xbox LIVE.</summary>
        PlayerMatch,
    }

    /// <summary>
    /// A fixed number of optional integer slots that a session advertises. An unset slot is null.
    /// </summary>
    public class NetworkSessionProperties
    {
        #region Fields

        private const int PropertyCount = 8;

        private readonly int?[] values = new int?[PropertyCount];

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of slots.
        /// </summary>
        public int Count { get { return values.Length; } }

        /// <summary>
        /// Gets or sets the value of a slot; null when unset.
        /// </summary>
        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates a set of properties with every slot unset.
        /// </summary>
        public NetworkSessionProperties()
        {
        }

        /// <summary>
        /// Creates a copy of another set of properties; a null source leaves every slot unset.
        /// </summary>
        internal NetworkSessionProperties(NetworkSessionProperties source)
        {
            if (source != null)
                Array.Copy(source.values, values, PropertyCount);
        }

        #endregion
    }
}
