using System;
using Microsoft.Xna.Framework;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Shadows;

using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;

namespace Fentato.Engine
{
    /// <summary>
    /// The base empty object. This is implemented when no render
    /// or physics engine are needed - simple logical code objects
    /// </summary>
    public abstract class Object
    {
        /// <summary>
        /// The render position value of the physical object
        /// </summary>
        public Vector3 RenderPosition
        {
            get { return renderPosition; }
        }

        /// <summary>
        /// Private field for the render position of the object
        /// </summary>
        Vector3 renderPosition = Vector3.Zero;

        /// <summary>
        /// Update call of the object
        /// </summary>
        /// <param name="gameTime">Timing values passed by the Game.</param>
        public abstract void Update(GameTime gameTime);
    }
}
