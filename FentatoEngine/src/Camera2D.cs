using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Fentato.Engine
{    
    /// <summary>
    /// This is a very simple 2D camera.
    /// </summary>
    public class Camera2D
    {
        #region Fields

        // The entire world space the camera can view
        RectangleF      worldSpaceScreen;
        /// <summary>
        /// This is in map units; worldSpaceScreen is in map units scaled by unitSize.
        /// </summary>
        Vector2         position;

        Vector2         unitSize;
        Vector2         halfMapSize;
        
        float           viewWidth;
        float           aspectRatio;

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Vector2 Position
        {
            set
            {
                position                        = value;
                // Only X and Y move here; the rectangle's size is fixed by the constructor. A map
                // position of -halfMapSize maps to 0.
                worldSpaceScreen.X              = (position.X + halfMapSize.X) * unitSize.X - worldSpaceScreen.Width * 0.5f;
                worldSpaceScreen.Y              = (position.Y + halfMapSize.Y) * unitSize.Y - worldSpaceScreen.Height * 0.5f;
            }

            get
            {

                return position;
            }
        }
        
        /// <summary>
        /// Gets the world space screen.
        /// </summary>
        /// <value>The world space screen.</value>
        public RectangleF WorldSpaceScreen
        {
            get
            {
                return worldSpaceScreen;
            }
        }

        /// <summary>
        /// Gets or sets the width of the view.
        /// </summary>
        /// <value>The width of the view.</value>
        public float ViewWidth
        {
            get
            {
                return viewWidth;
            }
            set
            {
                viewWidth = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        /// <value>The aspect ratio.</value>
        public float AspectRatio
        {
            get
            {
                return aspectRatio;
            }
            set
            {
                aspectRatio = value;
            }
        }

        /// <summary>
        /// Gets the transform.
        /// </summary>
        /// <value>The transform.</value>
        public Matrix Transform
        {
            get
            {
                Vector3 screenPos = new Vector3(worldSpaceScreen.Centre.X, worldSpaceScreen.Centre.Y, 0);

                // This moves the rectangle's centre to the origin, then shifts it by half the
                // rectangle's scaled size, so the top-left corner ends up at the origin.
                return Matrix.CreateTranslation(-screenPos) * Matrix.CreateTranslation(new Vector3(worldSpaceScreen.Width * 0.5f, worldSpaceScreen.Height * 0.5f, 0));
            }
        }

        #endregion 

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera2D"/> class.
        /// </summary>
        public Camera2D(Vector2 startPosition, float viewWidth, float aspectRatio, Vector2 unitSize, Vector2 halfMapSize)
        {
            position            = startPosition;            

            this.viewWidth      = viewWidth;
            this.aspectRatio    = aspectRatio;
            this.unitSize       = unitSize;
            this.halfMapSize    = halfMapSize;    

            // With halfMapSize (50,50), unitSize (16,16) and position (0,0), the centre is
            // (800,800). A viewWidth of 20 at aspect 2 gives a size of 320×160, so the corner is
            // at (640,720).
            Vector2 screenPos   = (position + halfMapSize) * unitSize;
            Vector2 screenSize  = new Vector2(viewWidth * unitSize.X, viewWidth / aspectRatio * unitSize.Y);
            screenPos           -= screenSize * 0.5f;
            
            worldSpaceScreen    = new RectangleF(screenPos, screenSize);
        }

        #endregion

        #region Update

        /// <summary>
        /// Allows the camera to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void Update(GameTime gameTime)
        {           
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {            
        }

        #endregion 

        #region World To Screen

        /// <summary>
        /// Converts the given world space point to a screen space point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Point in screen space</returns>
        public Vector2 WorldToScreen(Vector2 point)
        {
            // The point must already be in the rectangle's scaled units. Measuring from the centre
            // and then adding half the size makes the result relative to the top-left corner.
            Vector2 sp = point - worldSpaceScreen.Centre;
            sp.X += worldSpaceScreen.Width * 0.5f;
            sp.Y += worldSpaceScreen.Height * 0.5f;

            return sp;
        }
        #endregion
    }
}
