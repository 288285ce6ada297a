using Microsoft.Xna.Framework;

using SynapseGaming.LightingSystem.Core;

namespace Fentato.Engine
{
    /// <summary>
    /// Interface for a generic data structure for storing model instancing data.
    /// </summary>
    public abstract class IInstanceSourceData
    {
        /// <summary>
        /// Gets the instancing vertex data.
        /// </summary>
        public abstract VertexPositionNormalTextureBump[] Vertices{ get;}

        /// <summary>
        /// Gets the instancing index data.
        /// </summary>
        public abstract short[] Indices{ get;}
    }
}
