// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (Xbox LIVE gamer
// services): the component a game adds to show it uses gamer services. It has nothing to pump.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Starts gamer services for a game when added to its components.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Creates the component for a game.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
