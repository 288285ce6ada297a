/*
 * Keeps one shared set of up to four active cameras and gives each a region of the screen.
 * SetupSplitScreen clears the four slots, then fills them by arrangement, so the slot follows the
 * quarter holding each viewport's top-left corner: 0 top-left, 1 top-right, 2 bottom-left, 3
 * bottom-right. It can also pass the slots to SoundManager for positional audio. Update then steps
 * every filled slot in slot order.
 */
using Microsoft.Xna.Framework;

namespace Fentato.Engine
{
    #region CameraManager

    /// <summary>
    /// Sealed and with a private constructor, so the static instance field is the only object that
    /// exists.
    /// </summary>
    public sealed class CameraManager
    {
        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static CameraManager Instance
        {
            get { return instance; }
        }

        public BaseCamera[] CurrentCameras
        {
            // Returns the live array itself, so a caller writing into it changes what Update and
            // the audio listeners see.
            get { return currentCameras; }
        }

        public BaseCamera CurrentCamera
        {
            // Slot 0 is filled by every listed arrangement, so this is always the first entry of
            // the array passed to SetupSplitScreen.
            get { return currentCameras[0]; }
            set { currentCameras[0] = value; }
        }

        public void SetupFullScreen(BaseCamera camera)
        {
            // Wraps the single camera in a one-element array so it goes through the same clearing
            // and audio setup as split screens.
            SetupSplitScreen(CameraArrangement.FullScreen, new BaseCamera[1] { camera });
        }

        public void SetupSplitScreen(CameraArrangement arrangement, BaseCamera[] cameras)
        {
            // Positional audio listeners are set up by default.
            SetupSplitScreen(arrangement, cameras, true);
        }

        public void SetupSplitScreen(CameraArrangement arrangement, BaseCamera[] cameras, bool initAudioListeners)
        {
            // Clears all four slots first so no camera from the previous arrangement survives. For
            // example, going from QuadSplit to TopBottomSplit leaves slots 1 and 3 null.
            for (int i = 0; i < 4; i++)
                currentCameras[i] = null;

            // The cameras array needs as many entries as the arrangement uses (1, 2, 3 or 4).
            // Fewer entries throw an IndexOutOfRangeException, and a null entry fails when its
            // ViewLocation is set. Extra entries are ignored, and an unlisted arrangement leaves
            // every slot null.
            switch (arrangement)
            {
                case CameraArrangement.FullScreen:
                    CurrentCamera = cameras[0];
                    CurrentCamera.ViewLocation = ViewportLocation.FullScreen;
                    break;
                case CameraArrangement.TopBottomSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.TopHalf;
                    // The bottom camera goes to slot 2, not slot 1, so the filled slots are not
                    // contiguous and readers must skip nulls.
                    currentCameras[2] = cameras[1];
                    currentCameras[2].ViewLocation = ViewportLocation.BottomHalf;
                    break;
                case CameraArrangement.LeftRightSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.LeftHalf;
                    currentCameras[1] = cameras[1];
                    currentCameras[1].ViewLocation = ViewportLocation.RightHalf;
                    break;
                case CameraArrangement.QuadSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.TopLeftQuarter;
                    currentCameras[1] = cameras[1];
                    currentCameras[1].ViewLocation = ViewportLocation.TopRightQuarter;
                    currentCameras[2] = cameras[2];
                    currentCameras[2].ViewLocation = ViewportLocation.BottomLeftQuarter;
                    currentCameras[3] = cameras[3];
                    currentCameras[3].ViewLocation = ViewportLocation.BottomRightQuarter;
                    break;
                case CameraArrangement.ThreeWayTopSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.TopLeftQuarter;
                    currentCameras[1] = cameras[1];
                    currentCameras[1].ViewLocation = ViewportLocation.TopRightQuarter;
                    currentCameras[2] = cameras[2];
                    currentCameras[2].ViewLocation = ViewportLocation.BottomHalf;
                    break;
                case CameraArrangement.ThreeWayBottomSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.TopHalf;
                    // The input index and the slot differ here: cameras[1] becomes slot 2 and
                    // cameras[2] becomes slot 3, while slot 1 stays empty.
                    currentCameras[2] = cameras[1];
                    currentCameras[2].ViewLocation = ViewportLocation.BottomLeftQuarter;
                    currentCameras[3] = cameras[2];
                    currentCameras[3].ViewLocation = ViewportLocation.BottomRightQuarter;
                    break;
                case CameraArrangement.ThreeWayLeftSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.TopLeftQuarter;
                    currentCameras[1] = cameras[1];
                    currentCameras[1].ViewLocation = ViewportLocation.RightHalf;
                    currentCameras[2] = cameras[2];
                    currentCameras[2].ViewLocation = ViewportLocation.BottomLeftQuarter;
                    break;
                case CameraArrangement.ThreeWayRightSplit:
                    currentCameras[0] = cameras[0];
                    currentCameras[0].ViewLocation = ViewportLocation.LeftHalf;
                    currentCameras[1] = cameras[1];
                    currentCameras[1].ViewLocation = ViewportLocation.TopRightQuarter;
                    // Slot 2 stays null because the left half already covers the bottom-left
                    // quarter.
                    currentCameras[3] = cameras[2];
                    currentCameras[3].ViewLocation = ViewportLocation.BottomRightQuarter;
                    break;
            }

            // Initialise positional audio listeners - if this isn't required for some reason, audio will default to standard non-positional 7.1 playback
            if(initAudioListeners)
                SoundManager.Instance.InitialiseListeners(currentCameras);
        }

        /// <summary>
        /// The length is fixed at four, matching the hard-coded bound of the clearing loop in
        /// SetupSplitScreen.
        /// </summary>
        BaseCamera[] currentCameras = new BaseCamera[4];

        #region private constructor

        /// <summary>
        /// Initialises the foundations of the Camera manager
        /// </summary>
        private CameraManager()
        {
        }

        #endregion

        #region Update and Draw Methods

        /// <summary>
        /// Updates the currently active cameras in the available scene
        /// </summary>
        /// <param name="gameTime">Timing values passed by the Game.</param>
        public void Update(GameTime gameTime)
        {
            foreach(BaseCamera cam in currentCameras)
            {
                // Slots left empty by the current arrangement are skipped.
                if(cam != null) cam.Update(gameTime);
            }
        }

        #endregion

        /// <summary>
        /// Singleton Instance
        /// </summary>
        private static readonly CameraManager instance = new CameraManager();
    }

    #endregion
}
