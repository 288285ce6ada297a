/*
 * Holds one shared camera for the game, reached only through the static Instance because the
 * constructor is private, and passes each frame's update on to it. Callers assign CurrentCamera
 * and then call Update every frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fentato.Engine
{
    /// <summary>
    /// The CameraManager2D is a singleton class that holds and updates the current camera in the game.
    /// </summary>
    public sealed class CameraManager2D
    {
        #region Fields/Properties

        /// <summary>
        /// The static initializer creates the single instance when the class is first used.
        /// </summary>
        private static readonly CameraManager2D instance = new CameraManager2D();
        public static CameraManager2D Instance { get { return instance; } }

        private Camera2D currentCamera;
        public Camera2D CurrentCamera
        {
            get
            {
                return currentCamera;
            }

            set
            {
                currentCamera = value;
            }
        }

        #endregion

        #region Initialization

        private CameraManager2D()
        {
        }

        #endregion

        #region Functionality/Utility Methods

        public void Update(GameTime gameTime)
        {
            // With no camera assigned, Update does nothing instead of throwing.
            if (CurrentCamera != null)
            {
                CurrentCamera.Update(gameTime);
            }
        }

        #endregion

    }
}
