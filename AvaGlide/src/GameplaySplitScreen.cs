/*
 * Runs a two-player split-screen session of a glider challenge. LoadContent chooses a challenge
 * class from the challenge name and the co-op flag, then builds the world, two gliders with their
 * pilots, and a 2x2 grid of chase cameras, each wrapped in a zoom camera; UnloadContent tears this
 * down in reverse. Each Update reads both gamepads and steps glider physics in three stages:
 * glider update, collision, then post-collision. It then reacts to crashes, stalls and thermals,
 * feeds the challenge, and updates the world and HUD. Per-player arrays indexed 0 and 1 carry
 * state between these steps, and the CameraManager.CurrentCameras slots are swapped among chase,
 * zoom and orbit cameras.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Shadows;
using Fentato.Engine;
using Jitter.Dynamics;
using Ionic.Zlib;
using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide
{
    /// <summary>
    /// Indices for the split screen: Player1/Player2 index the per-player arrays, Chase1/Chase2 a
    /// player's chase cameras, and Chase1 to Chase3 the CurrentCameras slots (player 2 uses Chase2
    /// in a vertical split and Chase3 in a horizontal one).
    /// </summary>
    enum CameraIndices
    {
        /// <summary>
        /// Several names share a value: Player1 and Chase1 are both 0, and Player2 and Chase2 are
        /// both 1. The code only uses these names through int casts as array indices.
        /// </summary>
        Player1 = 0,
        Player2 = 1,
        Chase1 = 0,
        Chase2 = 1,
        Chase3 = 2
    }

    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    class GameplaySplitScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Each glider starts this far along the start transform's right or left axis, so the two
        /// start 100 units apart. UpdateHUD also uses this value as a height offset above the
        /// glider when it aims the thermal arrow.
        /// </summary>
        const float START_SEPARATION = 50.0f;

        /// <summary>
        /// These two values replace the default separation for competitive Pro Ring Rush on
        /// Frostbite Spire. Glider 0 moves Right * -10, which is 10 units to the left, and glider 1
        /// moves Left * 90. Both gliders therefore start on the left side, 80 units apart.
        /// </summary>
        const float PRO_RR_FS_START_SEPARATION_LEFT = -10.0f;
        /// <summary>
        /// UpdateFadeToOrbitCam also passes this value as a constructor argument to each orbit
        /// camera.
        /// </summary>
        const float PRO_RR_FS_START_SEPARATION_RIGHT = 90.0f;

        /// <summary>
        /// Multiplies the z components of the chase camera offset vectors; CAMERA_YSCALE multiplies
        /// their y components. For example, the far chase offset (0, 4, -20) becomes (0, 4.4, -26).
        /// </summary>
        static float CAMERA_XSCALE = 1.3f;
        static float CAMERA_YSCALE = 1.1f;

        /// <summary>
        /// Created on the first LoadContent and reused if LoadContent runs again. UnloadContent
        /// unloads everything it loaded.
        /// </summary>
        ContentManager content;

        World world;
        /// <summary>
        /// Also registered as ChallengeManager.Instance.CurrentChallenge for the lifetime of the
        /// screen.
        /// </summary>
        BaseSplitChallenge challenge;
        Glider[] gliders;
        Pilot[] pilots;
        /// <summary>
        /// Indexed [player, camera]. Camera 0 is the far chase view. Camera 1 is the close view,
        /// and the pilot model is hidden while it is selected.
        /// </summary>
        ChaseCamera[,] cameras;
        /// <summary>
        /// Holds the chase camera each player currently has selected. It is passed to CameraManager
        /// at setup and to the challenge when HUD info is filled.
        /// </summary>
        ChaseCamera[] selectedCameras;
        /// <summary>
        /// One ZoomCamera per chase camera, at the same indices. A zoom camera takes over the
        /// player's CurrentCameras slot while the right trigger is held.
        /// </summary>
        ZoomCamera[,] zoomCameras;
        /// <summary>
        /// The camera a player's slot returns to once a zoom has finished zooming back out.
        /// </summary>
        BaseCamera[] previousCameras;
        /// <summary>
        /// Non-null only after a crash has faded to black. While it is set, the glider is left out
        /// of the world update, input drives only the orbit camera, and PreGameReset clears it
        /// again.
        /// </summary>
        OrbitCamera[] orbitCams = new OrbitCamera[2];
        /// <summary>
        /// The second index into cameras for each player. It starts at 0 and cycles 0, 1, 0 on each
        /// Y press.
        /// </summary>
        int[] selectedCameraIDs;
        /// <summary>
        /// Right-stick values clamped to -1..1. UpdateFromInputs turns them into pitch and yaw
        /// angles for the chase cameras.
        /// </summary>
        float[] camPitchOverrides;
        float[] camYawOverrides;
        /// <summary>
        /// Right trigger per player, clamped to 0..1. Any value above 0.0001 drives the zoom
        /// camera.
        /// </summary>
        float[] rightTriggers;
        HUDUpdateInfo[] hudUpdateInfos;
        /// <summary>
        /// Set on the first crashed frame so the fade to black starts only once. PreGameReset
        /// clears it.
        /// </summary>
        bool[] fadeSequencesBegun = new bool[2];
        
        Random random = new Random();

        /// <summary>
        /// This array and the four below are refilled in every Update and then passed to
        /// challenge.Update and world.Update.
        /// </summary>
        PlayerIndex[] controllingPlayers = new PlayerIndex[2];
        Vector3[] gliderVelocities = new Vector3[2];
        Matrix[] gliderTransforms = new Matrix[2];
        Vector3[] previousGliderPositions = new Vector3[2];
        RigidBody[] gliderBodies = new RigidBody[2];
        Glider[] activeGliders = new Glider[2];

        bool[] actionsPressed = new bool[2];

        /// <summary>
        /// Crash and stall state captured before the physics step. Comparing it with the state
        /// after the step finds the single frame on which a glider first crashes or first stalls.
        /// </summary>
        bool[] gliderCrashed = new bool[2];
        bool[] gliderStalled = new bool[2];

        string musicName;
        string challengeName;
        string worldName;
        string weatherName;

        /// <summary>
        /// Decides the aspect ratio of each pane, which CurrentCameras slot player 2 uses (1 for a
        /// vertical split, 2 for a horizontal one), and the orbit camera's viewport.
        /// </summary>
        CameraArrangement camArrangement;

        /// <summary>
        /// One instance is reused throughout. It is removed before each re-add so only one copy is
        /// ever on the screen stack.
        /// </summary>
        PauseMenuScreen pauseScreen;
        int gliderVariety;
        /// <summary>
        /// Both flags are computed in LoadContent. The first Update opens the how-to-play screen
        /// when shouldShowHowToPlay is set, passing showBasics, and then clears the flag.
        /// </summary>
        bool shouldShowHowToPlay;
        bool showBasics;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplaySplitScreen(string worldName, string weatherName, string challengeName, int gliderVariety, string musicName, CameraArrangement camArrangement)
        {
            // Only stores settings and transition times (2 s on, 1.5 s off). All loading waits
            // until LoadContent.
            this.musicName = musicName;
            this.gliderVariety = gliderVariety;
            this.camArrangement = camArrangement;
            this.TransitionOnTime = TimeSpan.FromSeconds(2.0);
            this.TransitionOffTime = TimeSpan.FromSeconds(1.5);
            this.challengeName = challengeName;
            this.worldName = worldName;
            this.weatherName = weatherName;
        }

        #region LoadContent

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);

            // Whether the challenge has game item locators in this world is passed on to world
            // creation.
            bool challengeHasLocator = ChallengeManager.Instance.UpdateGameItemLocators(worldName, challengeName, content);
            world = WorldManager.Instance.CreateWorld(worldName, weatherName, challengeHasLocator);
            // The name checks run in order, and any name that matches none of them falls back to
            // Ring Rush with 15.0. The float argument differs by mode: Ring Rush 60 co-op or 45
            // competitive, Delivery 120 or 240, and Collector 180 in both.
            if (challengeName.Contains("Ring Rush"))
            {
                if (GamerManager.Instance.Cooperative)
                {
                    challenge = new RingRushSplitCooperativeB(ChallengeManager.Instance, challengeName, worldName, 60.0f);
                }
                else
                {
                    challenge = new RingRushSplitCompetitiveB(ChallengeManager.Instance, challengeName, worldName, 45.0f);
                }
            }
            else if (challengeName.Contains("Delivery"))
            {
                if (GamerManager.Instance.Cooperative)
                {
                    challenge = new DeliverySplitCooperative(ChallengeManager.Instance, challengeName, worldName, 120.0f);
                }
                else
                {
                    challenge = new DeliverySplitCompetitiveB(ChallengeManager.Instance, challengeName, worldName, 240.0f);
                }
            }
            else if (challengeName.Contains("Collector"))
            {
                if (GamerManager.Instance.Cooperative)
                {
                    challenge = new CollectorSplitCooperative(ChallengeManager.Instance, challengeName, worldName, 180.0f);
                }
                else
                {
                    challenge = new CollectorSplitCompetitive(ChallengeManager.Instance, challengeName, worldName, 180.0f);
                }
            }
            else
            {
                if (GamerManager.Instance.Cooperative)
                {
                    challenge = new RingRushSplitCooperativeB(ChallengeManager.Instance, challengeName, worldName, 15.0f);
                }
                else
                {
                    challenge = new RingRushSplitCompetitiveB(ChallengeManager.Instance, challengeName, worldName, 15.0f);
                }
            }
            // Registered globally here and set back to null in UnloadContent.
            ChallengeManager.Instance.CurrentChallenge = challenge;

            // The how-to-play screen is shown if any of the two players has not played more than
            // once, or if any player lacks this challenge's EventBits in eventsPlayedBitField. For
            // example, if player 1 has the bit and player 2's field masks to 0, the screen is
            // shown. The basics part is shown only in the first case.
            bool allEventsTutorialedBeforeForAllPlayers = true;
            bool allPlayedMoreThanOnce = true;
            for (int i = 0; i < 2; ++i)
            {
                // The controller for slot i, cast to int, indexes PlayerSettings. Settings are
                // therefore looked up per controller, not per split-screen slot.
                int playerIndex = (int)GamerManager.Instance.GetPlayerController(i);
                if (StorageManager.Instance.PlayerSettings[playerIndex].playedMoreThanOnce == 0)
                    allPlayedMoreThanOnce = false;
                if ((StorageManager.Instance.PlayerSettings[playerIndex].eventsPlayedBitField & (int)challenge.EventBits) == 0)
                    allEventsTutorialedBeforeForAllPlayers = false;
            }

            shouldShowHowToPlay = !allPlayedMoreThanOnce || !allEventsTutorialedBeforeForAllPlayers;
            showBasics = !allPlayedMoreThanOnce;

            // Made once here. DoReset and HandleInput add it to the screen stack when needed.
            pauseScreen = new PauseMenuScreen();

            // Setup the RenderManager for split screen rendering
            RenderManager.Instance.InitForSplitScreen();

            // Load the game world content
            world.LoadBaseContent(ScreenManager.Game);

            // Setup the scene

            // The glider chases are not actually attached to the gliders so we need to calculate world space positions for them
            Matrix worldMatrix = world.GliderStartTransform;
            // The start transform is split into scale, rotation and translation. Yaw, pitch and
            // roll are read from the rotation alone into orientationAng (Y = yaw, X = pitch, Z =
            // roll). That vector seeds both cameras and gliders, and scale.X becomes the glider
            // scale.
            Vector3 scale;
            Quaternion rotation;
            Vector3 worldTranslation;
            worldMatrix.Decompose(out scale, out rotation, out worldTranslation);
            Matrix worldTransform = Matrix.CreateFromQuaternion(rotation);
            Vector3 orientationAng = Vector3.Zero;
            MatrixHelper.ToYawPitchRoll(worldTransform, out orientationAng.Y, out orientationAng.X, out orientationAng.Z);

            // Both players get the same pair of cameras at the start transform. The far camera
            // uses vectors (0, 4.4, -26) and (0, 4.4, 0), the value 3000 and roll factor 0.3. The
            // close camera uses (0, 1.76, 2.08) and (0, 2.64, 10.4), the value 10000 and roll
            // factor 0.9.
            cameras = new ChaseCamera[2, 2];
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1] = new ChaseCamera(worldMatrix.Translation, orientationAng, worldMatrix.Up, new Vector3(0, 4.0f * CAMERA_YSCALE, -20.0f * CAMERA_XSCALE), new Vector3(0, 4.0f * CAMERA_YSCALE, 0 * CAMERA_XSCALE), 3000.0f, 300.0f, 10.0f);
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1].RollFactor = 0.3f;
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1].ViewLocation = ViewportLocation.LeftSplit;
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase2] = new ChaseCamera(worldMatrix.Translation, orientationAng, worldMatrix.Up, new Vector3(0, 1.6f * CAMERA_YSCALE, 1.6f * CAMERA_XSCALE), new Vector3(0, 2.4f * CAMERA_YSCALE, 8.0f * CAMERA_XSCALE), 10000.0f, 300.0f, 10.0f);
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase2].RollFactor = 0.9f;
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase2].ViewLocation = ViewportLocation.LeftSplit;
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1] = new ChaseCamera(worldMatrix.Translation, orientationAng, worldMatrix.Up, new Vector3(0, 4.0f * CAMERA_YSCALE, -20.0f * CAMERA_XSCALE), new Vector3(0, 4.0f * CAMERA_YSCALE, 0 * CAMERA_XSCALE), 3000.0f, 300.0f, 10.0f);
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1].RollFactor = 0.3f;
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1].ViewLocation = ViewportLocation.RightSplit;
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase2] = new ChaseCamera(worldMatrix.Translation, orientationAng, worldMatrix.Up, new Vector3(0, 1.6f * CAMERA_YSCALE, 1.6f * CAMERA_XSCALE), new Vector3(0, 2.4f * CAMERA_YSCALE, 8.0f * CAMERA_XSCALE), 10000.0f, 300.0f, 10.0f);
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase2].RollFactor = 0.9f;
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase2].ViewLocation = ViewportLocation.RightSplit;

            // All zeros at first, so each player starts on the far chase camera.
            selectedCameraIDs = new int[2];
            selectedCameras = new ChaseCamera[2];
            selectedCameras[(int)CameraIndices.Player1] = cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1];
            selectedCameras[(int)CameraIndices.Player2] = cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1];

            // Must come after selectedCameras is filled, because the array is handed over here.
            CameraManager.Instance.SetupSplitScreen(camArrangement, selectedCameras);

            // Create the player gliders
            gliders = new Glider[2];
            // By default glider 0 sits 50 units to the right of the start point and glider 1 sits
            // 50 units to the left.
            Vector3 relativeMovement = worldMatrix.Right * START_SEPARATION;
            Vector3 relativeMovement2 = worldMatrix.Left * START_SEPARATION;
            if ((challengeName == "Pro Ring Rush") && (worldName == "Frostbite Spire") && !GamerManager.Instance.Cooperative)
            {
                relativeMovement = worldMatrix.Right * PRO_RR_FS_START_SEPARATION_LEFT;
                relativeMovement2 = worldMatrix.Left * PRO_RR_FS_START_SEPARATION_RIGHT;
            }

            // Glider 0 belongs to the current player's controller and glider 1 to the next
            // player's. The player-changed handlers keep these in step.
            gliders[0] = new Glider(worldMatrix.Translation + relativeMovement, orientationAng, scale.X, GamerManager.Instance.CurrentPlayerController, gliderVariety);
            gliders[1] = new Glider(worldMatrix.Translation + relativeMovement2, orientationAng, scale.X, GamerManager.Instance.NextPlayerController, gliderVariety);

            pilots = new Pilot[2];
            pilots[0] = new Pilot();
            pilots[1] = new Pilot();

            // Load all render content for the game
            world.LoadRenderContent(ScreenManager.Game);

            world.Weather.EnableWater(false);

            // Load all render content for the gliders and the challenge
            gliders[0].LoadRenderContent(content, true, "Models/Vehicles/GliderStandard/GliderBlue_Diffuse");
            gliders[1].LoadRenderContent(content, true, "Models/Vehicles/GliderStandard/GliderRed_Diffuse");
            challenge.LoadRenderContent(content);

            // Load all update content for the game
            world.LoadUpdateContent();
            challenge.LoadContent(content);

            // Load all collision content for the game
            world.LoadCollisionContent();
            gliders[0].LoadCollisionContent();
            gliders[1].LoadCollisionContent();
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1].LoadCollisionContent(CollisionTag.Camera, AvaGlide.COLLISION_SCALE);
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase2].LoadCollisionContent(CollisionTag.Camera, AvaGlide.COLLISION_SCALE);
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1].LoadCollisionContent(CollisionTag.Camera, AvaGlide.COLLISION_SCALE);
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase2].LoadCollisionContent(CollisionTag.Camera, AvaGlide.COLLISION_SCALE);
            // The glider bodies only exist once LoadCollisionContent has run. They are stored here
            // because the challenge needs them for its own collision setup and for every
            // challenge.Update.
            gliderBodies[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Body;
            gliderBodies[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Body;
            challenge.LoadCollisionContent(content, gliderBodies);

            world.LoadParticlesContent();
            gliders[0].LoadParticleContent(content);
            gliders[1].LoadParticleContent(content);

            pilots[0].LoadContent(content);
            // The avatar for each pilot follows the signed-in state of the matching controller.
            pilots[0].SetAvatar(gliders[0].Player, GamerManager.Instance.CurrentPlayerSignedIn, false);
            pilots[1].LoadContent(content);
            pilots[1].SetAvatar(gliders[1].Player, GamerManager.Instance.NextPlayerSignedIn, false);

            //create cameras starting point

            float aspectRatio = 1.0f;
            // Each pane's aspect ratio comes from the back buffer halved along the split. On a
            // 1280x720 buffer a vertical split gives 640/720 ≈ 0.89 and a horizontal split gives
            // 1280/360 ≈ 3.56. Any other arrangement keeps the full buffer.
            float width = RenderManager.Instance.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            float height = RenderManager.Instance.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;

            float widthStraightUp = width;
            float heightStraightUp = height;
            if (camArrangement == CameraArrangement.VerticalSplit)
                widthStraightUp = width / 2.0f;
            else if (camArrangement == CameraArrangement.HorizontalSplit)
                heightStraightUp = height / 2.0f;
            aspectRatio = widthStraightUp / heightStraightUp;

            zoomCameras = new ZoomCamera[2, 2];
            // Each camera is reset and given a 75-degree projection, with near plane 1 and far
            // plane at the weather's visible distance. It is then wrapped in its own ZoomCamera at
            // the same indices.
            for (int p = 0; p < cameras.GetLength(0); ++p)
            {
                for (int c = 0; c < cameras.GetLength(1); ++c)
                {
                    cameras[p, c].Reset();
                    cameras[p, c].CalculateProjectionMatrix(MathHelper.ToRadians(75.0f), aspectRatio, 1.0f, world.Weather.Environment.VisibleDistance);
                    zoomCameras[p, c] = new ZoomCamera(cameras[p, c]);
                }
            }

            // Defaults to the far chase camera, so leaving a zoom always has a camera to return
            // to.
            previousCameras = new BaseCamera[2];
            previousCameras[(int)CameraIndices.Player1] = cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1];
            previousCameras[(int)CameraIndices.Player2] = cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1];

            camPitchOverrides = new float[2];
            camPitchOverrides[(int)CameraIndices.Player1] = 0.0f;
            camPitchOverrides[(int)CameraIndices.Player2] = 0.0f;
            camYawOverrides = new float[2];
            camYawOverrides[(int)CameraIndices.Player1] = 0.0f;
            camYawOverrides[(int)CameraIndices.Player2] = 0.0f;

            rightTriggers = new float[2];
            rightTriggers[(int)CameraIndices.Player1] = 0.0f;
            rightTriggers[(int)CameraIndices.Player2] = 0.0f;

            HUDManager.Instance.LoadContent(content);
            challenge.LoadHUDContent();

            // A compassAlpha of 2.0 is the marker for "stay visible" in toggle mode. Players with
            // toggleCompass set start with the compass shown, and UpdateCompassToggleFromGamepad
            // flips between 2.0 and 0.
            hudUpdateInfos = new HUDUpdateInfo[2];
            for (int i = 0; i < 2; ++i)
            {
                hudUpdateInfos[i] = new HUDUpdateInfo();
                if (StorageManager.Instance.PlayerSettings[(int)gliders[i].Player].toggleCompass > 0)
                {
                    hudUpdateInfos[i].compassAlpha = 2.0f;
                }
            }

            world.SubmitToRender();
            challenge.SubmitToRender();
            gliders[0].SubmitToRender();
            gliders[1].SubmitToRender();

            // RenderManager calls this method back so that thermals can be drawn outside the main
            // lighting pass.
            RenderManager.Instance.NonSunburnObjectDraw = DrawNonSunburnObjects;

            // Both gliders take the radius of the water's world bounding sphere as their world
            // size.
            gliders[0].WorldSize = world.Weather.Water.WorldBoundingSphere.Radius;
            gliders[1].WorldSize = world.Weather.Water.WorldBoundingSphere.Radius;

            // These handlers read gliders, pilots and challenge. UnloadContent removes them before
            // nulling those fields.
            GamerManager.Instance.CurrentPlayerChanged += Challenge_CurrentPlayerChanged;
            GamerManager.Instance.NextPlayerChanged += Challenge_NextPlayerChanged;

            // Start the music
            SoundManager.Instance.PlayMusic(musicName);

            // Wind sound for each player starts on that player's far chase camera and glider. An
            // orbit camera replaces it after a crash, and the chase camera gets it back on reset.
            world.StartWindSounds(cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1], gliders[(int)CameraIndices.Player1], (int)CameraIndices.Player1);
            world.StartWindSounds(cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1], gliders[(int)CameraIndices.Player2], (int)CameraIndices.Player2);
            world.StartAmbientSounds();

            // The mouse and both glider screen centres are set to the centre of a single pane, not
            // of the whole back buffer.
            Mouse.SetPosition((int)(widthStraightUp / 2), (int)(heightStraightUp / 2));
            gliders[0].ScreenCentre = new Vector2(widthStraightUp * 0.5f, heightStraightUp * 0.5f);
            gliders[1].ScreenCentre = new Vector2(widthStraightUp * 0.5f, heightStraightUp * 0.5f);

            // Both managers are told not to create garbage while play runs, and a full collection
            // runs now. UnloadContent turns garbage creation back on.
            HighscoreComponent.Instance.AllowGarbageCreation = false;
            StorageManager.Instance.AllowGarbageCreation = false;
            OptimizationSystem.Clear();
            GC.Collect();

            // Make sure enough time has passed before we allow the game to look at time differences again
            ScreenManager.Game.ResetElapsedTime();
        }
        #endregion

        /// <summary>
        /// Runs when the controller for player slot 1 changes. It moves glider 0, the screen's
        /// ControllingPlayer and pilot 0's avatar to the new controller. It then loads that
        /// player's stored score into challenge slot 0, but only if the index is within
        /// NumberOfPlayers and both short-name tables have entries. The score key is the short
        /// challenge name followed by the short world name.
        /// </summary>
        void Challenge_CurrentPlayerChanged(int newPlayer)
        {
            gliders[0].Player = GamerManager.Instance.CurrentPlayerController;
            ControllingPlayer = gliders[0].Player;
            pilots[0].SetAvatar(gliders[0].Player, GamerManager.Instance.CurrentPlayerSignedIn, false);

            if (newPlayer < GamerManager.Instance.NumberOfPlayers && ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName) && WorldManager.Instance.ShortWorldNameList.ContainsKey(world.WorldName))
            {
                challenge.SetPlayerScore(0, HighscoreComponent.Instance.GetPlayerScore(ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[world.WorldName], newPlayer));
            }
        }

        /// <summary>
        /// The same as the current-player handler, but for slot 2: glider 1, pilot 1 and challenge
        /// score slot 1. The screen's ControllingPlayer is left unchanged.
        /// </summary>
        void Challenge_NextPlayerChanged(int newPlayer)
        {
            gliders[1].Player = GamerManager.Instance.NextPlayerController;
            pilots[1].SetAvatar(gliders[1].Player, GamerManager.Instance.NextPlayerSignedIn, false);

            if (newPlayer < GamerManager.Instance.NumberOfPlayers && ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName) && WorldManager.Instance.ShortWorldNameList.ContainsKey(world.WorldName))
            {
                challenge.SetPlayerScore(1, HighscoreComponent.Instance.GetPlayerScore(ChallengeManager.Instance.ShortChallengeNameList[challengeName] + WorldManager.Instance.ShortWorldNameList[world.WorldName], newPlayer));
            }
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Teardown runs in this order: stop rumble, record played events for both controllers
            // while the challenge still exists, re-enable garbage creation, unsubscribe the
            // handlers, and then release the challenge, gliders, pilots, cameras and HUD before
            // unloading the content manager.
            InputManager.Instance.StopVibrations();

            for (int i = 0; i < 2; ++i)
            {
                challenge.UpdatePlayedEvents(GamerManager.Instance.GetPlayerController(i));
            }

            HighscoreComponent.Instance.AllowGarbageCreation = true;
            StorageManager.Instance.AllowGarbageCreation = true;

            GamerManager.Instance.CurrentPlayerChanged -= Challenge_CurrentPlayerChanged;
            GamerManager.Instance.NextPlayerChanged -= Challenge_NextPlayerChanged;

            challenge.Unload();
            challenge = null;
            ChallengeManager.Instance.CurrentChallenge = null;

            gliders[0].UnloadContent();
            gliders[1].UnloadContent();
            gliders = null;
            pilots[0].Remove();
            pilots[0].Unload();
            pilots[1].Remove();
            pilots[1].Unload();
            pilots = null;

            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase1].UnloadContent();
            cameras[(int)CameraIndices.Player1, (int)CameraIndices.Chase2].UnloadContent();
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase1].UnloadContent();
            cameras[(int)CameraIndices.Player2, (int)CameraIndices.Chase2].UnloadContent();

            HUDManager.Instance.UnloadContent();

            // Remove any references to content, so it can be unloaded (saves memory)
            content.Unload();

            SoundManager.Instance.StopMusic();

            // The sky visibility is set back to the main sky shown and the second sky hidden
            // before full-screen rendering resumes.
            world.Weather.Sky.Visibility = ObjectVisibility.Rendered;
            world.Weather.Sky2.Visibility = ObjectVisibility.None;

            // Reset the RenderManager after split screen rendering
            RenderManager.Instance.InitForFullScreen();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances the whole split-screen session by one frame: input, physics, crash handling,
        /// challenge, world and HUD.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // On the first frame the how-to-play screen is pushed and nothing else happens, not
            // even base.Update. Simulation begins on the next frame.
            if (shouldShowHowToPlay)
            {
                InGameHowToPlayMenuScreen howToPlayScreen = new InGameHowToPlayMenuScreen(challenge.EventBits, showBasics);
                ScreenManager.AddScreen(howToPlayScreen, null);

                shouldShowHowToPlay = false;
            }
            else
            {


                // The full simulation runs only while this screen is active, not covered and not
                // exiting. Otherwise rumble stops and only the weather advances.
                if (IsActive && !coveredByOtherScreen && !IsExiting)
                {
                    UpdateFromInputs(gameTime, (int)CameraIndices.Player1);
                    UpdateFromInputs(gameTime, (int)CameraIndices.Player2);

                    bool extraActionPressed = false;

                    // These snapshots must be taken before the gliders are stepped. Otherwise the
                    // crash and stall checks below could never see a change.
                    gliderCrashed[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Crashed;
                    gliderCrashed[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Crashed;
                    gliderStalled[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Stalling;
                    gliderStalled[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Stalling;
                    previousGliderPositions[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Position;
                    previousGliderPositions[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Position;

                    // While the challenge is in Setup, both gliders are re-initialised with
                    // default placement and the world is reset on every frame. No physics step
                    // runs.
                    if (challenge.CurrentState == ChallengeState.Setup)
                    {
                        PreGameReset(0, null, null);
                        PreGameReset(1, null, null);

                        world.Reset();
                    }
                    else
                    {
                        // This is used for slow motion and for frame stepping
                        int updateCounterMax = 1;
                        float timeStep = elapsedTime / updateCounterMax;

                        for (int i = 0; i < updateCounterMax; ++i)
                        {
                            // Update the gliders
                            for (int player = (int)CameraIndices.Player1; player < gliders.Length; ++player)
                            {
                                // A respawning glider is moved to the position the challenge
                                // gives, which may be null, instead of being simulated. It also
                                // skips the post-collision update.
                                if (challenge.IsRespawning(player))
                                {
                                    Matrix? respawnTransform;
                                    Vector3? respawnVelocity;

                                    challenge.GetRespawnPositions(player, out respawnTransform, out respawnVelocity);
                                    PreGameReset(player, respawnTransform, respawnVelocity);
                                }
                                else
                                {
                                    gliders[player].Update(timeStep);
                                }
                            }
                            // Collision must run after every glider has moved and before any
                            // post-collision update, so that both gliders are resolved against the
                            // same state.
                            CollisionManager.Instance.Update(timeStep);
                            for (int player = 0; player < gliders.Length; ++player)
                            {
                                if (!challenge.IsRespawning(player))
                                {
                                    gliders[player].PostCollisionUpdate(timeStep);
                                }
                            }
                        }

                        for (int p = (int)CameraIndices.Player1; p < gliders.Length; ++p)
                        {
                            Glider glider = gliders[p];
                            // Reacts only on the frame the glider first crashes, using the
                            // snapshot from before the step. If the challenge reports that respawn
                            // is done, the glider is placed again at once and its cloud particles
                            // are cleared. Otherwise the pilot plays its crash reaction, and the
                            // fade to an orbit camera follows below.
                            if (!gliderCrashed[p] && glider.Crashed)
                            {
                                InputManager.Instance.PulseController(glider.Player, 0.8f, 0.94f);
                                InputManager.Instance.VibrateController(glider.Player, 0.8f, 0.94f);

                                Matrix? respawnMatrix;
                                Vector3? respawnVelocity;
                                bool respawnDone = challenge.OnGliderCrashed(gameTime, p, out respawnMatrix, out respawnVelocity);
                                if (respawnDone)
                                {
                                    PreGameReset(p, respawnMatrix, respawnVelocity);
                                    world.ClearCloudParticles(p);
                                }
                                else
                                {
                                    pilots[p].OnGliderCrashed(glider.Velocity);
                                }
                            }
                            else if (!glider.Stalling && glider.PortionToThermalCentre < 1.0f && !glider.Crashed)
                            {
                                float intensity = MathHelper.Clamp(1.0f - glider.PortionToThermalCentre, 0.2f, 1.0f);
                                float intensityScale = MathHelper.Lerp(0.06f, 0.09f, intensity);
                                InputManager.Instance.PulseController(glider.Player, intensityScale, 0.2f, false);
                                InputManager.Instance.VibrateController(glider.Player, intensityScale, 0.2f, false);
                            }
                            else if (glider.Stalling && !glider.Crashed)
                            {
                                // The pilot's stall reaction fires only on the first stalled
                                // frame.
                                if (!gliderStalled[p])
                                {
                                    pilots[p].OnGliderStalled();
                                }

                                // While stalling, the heart rate rises as the glider nears the
                                // ground. Altitude is capped at 500, and BPM = Lerp(40, 140, 1 -
                                // altitude/500). So 250 gives 90, and 500 or more gives 40.
                                float minHeartRate = 40.0f;
                                float maxHeartRate = 140.0f;
                                float vTime = 500.0f;
                                float absoluteBPMHeight = glider.AbsoluteAltitude > vTime ? vTime : glider.AbsoluteAltitude;


                                float newBPMValue = MathHelper.Lerp(minHeartRate, maxHeartRate, 1.0f - (absoluteBPMHeight / vTime));


                                InputManager.Instance.SetHeartBeatBPM(glider.Player, newBPMValue);
                            }
                        }
                        // Called on every crashed frame. The first call starts the fade, and a
                        // later call, once the fade is complete, swaps in the orbit camera.
                        for (int p = (int)CameraIndices.Player1; p < gliders.Length; ++p)
                        {
                            if (gliders[p].Crashed)
                            {
                                UpdateFadeToOrbitCam(p);
                            }
                        }

                        actionsPressed[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].ActionPressed;
                        actionsPressed[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].ActionPressed;

                        // Once the challenge has Completed or Failed, each player's extra action
                        // also counts as that player's action press. Either player's extra press
                        // also chooses the exit-to-menu path below.
                        extraActionPressed = gliders[(int)CameraIndices.Player1].ExtraActionPressed || gliders[(int)CameraIndices.Player2].ExtraActionPressed;
                        if (challenge.CurrentState == ChallengeState.Completed || challenge.CurrentState == ChallengeState.Failed)
                        {
                            if (gliders[(int)CameraIndices.Player1].ExtraActionPressed)
                            {
                                actionsPressed[(int)CameraIndices.Player1] = true;
                            }
                            if (gliders[(int)CameraIndices.Player2].ExtraActionPressed)
                            {
                                actionsPressed[(int)CameraIndices.Player2] = true;
                            }
                        }
                    }

                    // Update the pilots
                    pilots[(int)CameraIndices.Player1].World = Matrix.CreateScale(7.0f) * Matrix.CreateRotationY(MathHelper.Pi) * Matrix.CreateTranslation(new Vector3(0.0f, 0.3f, 0.0f)) * Matrix.CreateFromYawPitchRoll(gliders[(int)CameraIndices.Player1].Angles.Y, gliders[(int)CameraIndices.Player1].Angles.X, gliders[(int)CameraIndices.Player1].Angles.Z) * Matrix.CreateTranslation(gliders[(int)CameraIndices.Player1].Position);
                    pilots[(int)CameraIndices.Player1].Update(gameTime, gliders[(int)CameraIndices.Player1].NormalisedTargetAngles, gliders[(int)CameraIndices.Player1].LeftHandPosition, gliders[(int)CameraIndices.Player1].RightHandPosition, gliders[(int)CameraIndices.Player1].AirSpeed, gliders[(int)CameraIndices.Player1].FlareMagnitude);
                    pilots[(int)CameraIndices.Player2].World = Matrix.CreateScale(7.0f) * Matrix.CreateRotationY(MathHelper.Pi) * Matrix.CreateTranslation(new Vector3(0.0f, 0.3f, 0.0f)) * Matrix.CreateFromYawPitchRoll(gliders[(int)CameraIndices.Player2].Angles.Y, gliders[(int)CameraIndices.Player2].Angles.X, gliders[(int)CameraIndices.Player2].Angles.Z) * Matrix.CreateTranslation(gliders[(int)CameraIndices.Player2].Position);
                    pilots[(int)CameraIndices.Player2].Update(gameTime, gliders[(int)CameraIndices.Player2].NormalisedTargetAngles, gliders[(int)CameraIndices.Player2].LeftHandPosition, gliders[(int)CameraIndices.Player2].RightHandPosition, gliders[(int)CameraIndices.Player2].AirSpeed, gliders[(int)CameraIndices.Player2].FlareMagnitude);

                    // These arrays are refreshed just before challenge.Update reads them.
                    controllingPlayers[(int)CameraIndices.Player1] = GamerManager.Instance.CurrentPlayerController;
                    controllingPlayers[(int)CameraIndices.Player2] = GamerManager.Instance.NextPlayerController;
                    gliderVelocities[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Velocity;
                    gliderVelocities[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Velocity;
                    gliderTransforms[(int)CameraIndices.Player1] = gliders[(int)CameraIndices.Player1].Transform;
                    gliderTransforms[(int)CameraIndices.Player2] = gliders[(int)CameraIndices.Player2].Transform;

                    // The challenge is not updated until TransitionPosition has dropped below
                    // 0.75.
                    if (TransitionPosition < 0.75f)
                    {
                        // Check for a finished event
                        challenge.Update(controllingPlayers, gameTime, gliderVelocities, gliderTransforms, previousGliderPositions, gliderBodies, actionsPressed);
                    }
                    // When the challenge finishes, the screen either shows the pause screen's
                    // reset menu or, if extra action was pressed, loads the main menu with level
                    // and event selection over a random background world and weather, then exits.
                    // Both paths may add a trial upsell and return early, skipping the world and
                    // HUD updates. Only the exit path calls base.Update.
                    if (challenge.Finished)
                    {
                        if (!extraActionPressed)
                        {
                            DoReset();
                            if (UpsellScreen.Instance == null)
                            {
                                if (Guide.IsTrialMode)
                                {
                                    UpsellScreen upsell = new UpsellScreen();
                                    upsell.AllowContinue = true;
                                    ScreenManager.AddScreen(upsell, null);
                                }
                            }
                        }
                        else
                        {
                            LevelSelectMenuScreen levelSelectScreen = null;
                            EventSelectMenuScreen eventSelectScreen = null;

                            levelSelectScreen = new LevelSelectMenuScreen(null);
                            eventSelectScreen = new EventSelectMenuScreen(WorldManager.Instance.World.WorldName, WorldManager.Instance.World.Weather.WeatherName);

                            string[] hintsAndTips = ChallengeManager.Instance.GetHintsAndTips(null);
                            LoadingScreen.Load(ScreenManager, true, hintsAndTips, ControllingPlayer, new BackgroundScreen(WorldManager.Instance.BackgroundWorldList[PseudoRandom.Next(WorldManager.Instance.BackgroundWorldList.Length)], WorldManager.Instance.WeatherList[PseudoRandom.Next(WorldManager.Instance.WeatherList.Length)], "Music_Menu1"), new MainMenuScreen(), levelSelectScreen, eventSelectScreen);
                            ExitScreen();
                            if (UpsellScreen.Instance == null)
                            {
                                if (Guide.IsTrialMode)
                                {
                                    UpsellScreen upsell = new UpsellScreen();
                                    upsell.AllowContinue = true;
                                    ScreenManager.AddScreen(upsell, null);
                                }
                            }
                            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                        }
                        // Early out
                        return;
                    }

                    for (int player = (int)CameraIndices.Player1; player < gliders.Length; ++player)
                    {
                        // A player on the orbit camera is passed to the world as null, so the
                        // world updates only gliders still in play.
                        activeGliders[player] = orbitCams[player] == null ? gliders[player] : null;
                    }

                    // Update the world
                    world.Update(gameTime, CameraManager.Instance.CurrentCameras, activeGliders);

                    world.UpdateParticles(gameTime, CameraManager.Instance.CurrentCameras);
                    gliders[(int)CameraIndices.Player1].UpdateParticles(gameTime);
                    gliders[(int)CameraIndices.Player2].UpdateParticles(gameTime);

                    UpdateHUDs(gameTime);
                }
                else
                {
                    InputManager.Instance.StopVibrations();
                    // Just update the weather
                    world.Weather.Update(gameTime, CameraManager.Instance.CurrentCameras);
                }

                // Runs every frame except the how-to-play frame and the early return after a
                // finished challenge.
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
        }


        /// <summary>
        /// Shows the end-of-challenge reset menu. The pause screen is removed and added again so
        /// only one copy exists, and both HUD scores are cleared. Wind and ambience are stopped for
        /// any player still watching an orbit camera.
        /// </summary>
        void DoReset()
        {
            ScreenManager.RemoveScreen(pauseScreen);
            hudUpdateInfos[0].ClearScores();
            hudUpdateInfos[1].ClearScores();
            ScreenManager.AddScreen(pauseScreen, ControllingPlayer);
            for (int player = 0; player < 2; player++)
            {
                if (orbitCams[player] != null)
                {
                    world.StopWindSounds(player);
                    SoundManager.Instance.StopAmbience();
                }
            }
            pauseScreen.DoResetScreen(ControllingPlayer, false);
        }

        /// <summary>
        /// A two-phase state machine driven by fadeSequencesBegun. The first call starts a 1-second
        /// fade to black. Later calls wait for the fade to finish and then, once only, build an
        /// orbit camera over the world's orbit start point and put it in the player's
        /// CurrentCameras slot. Sounds are moved to it and the pane fades back in over 5 seconds.
        /// After that, calls do nothing until PreGameReset.
        /// </summary>
        void UpdateFadeToOrbitCam(int player)
        {
            if (!fadeSequencesBegun[player])
            {
                fadeSequencesBegun[player] = true;
                HUDManager.Instance.StartFadeToBlack(1.0f, player);
            }
            else if (fadeSequencesBegun[player] && HUDManager.Instance.IsFadedToBlack(player) && orbitCams[player] == null)
            {
                // Swap to new camera and fade hud back in
                orbitCams[player] = new OrbitCamera(Vector3.Up, Vector3.Zero, world.OrbitCameraStartTransform.Translation, new Vector3(0, 100, 0), PRO_RR_FS_START_SEPARATION_RIGHT, AvaGlide.COLLISION_SCALE);
                orbitCams[player].OrbitOriginVariance = new Vector3(200.0f, 0.0f, 200.0f);
                orbitCams[player].OrbitOriginVarianceTime = new Vector3(20.0f, 0.0f, 30.0f);
                orbitCams[player].OrbitRadiusVariance = new Vector3(0.0f, 200, 300);
                orbitCams[player].OrbitRadiusVarianceTime = new Vector3(0.0f, 25, 70);
                orbitCams[player].LookOffsetVariance = new Vector3(0.0f, 100, 0.0f);
                orbitCams[player].LookOffsetVarianceTime = new Vector3(0.0f, 40, 0.0f);
                orbitCams[player].CalculateStartPosition();

                float aspectRatio = 1.0f;
                float width = RenderManager.Instance.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                float height = RenderManager.Instance.Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;

                // The slot and viewport match the chase camera layout. A vertical split uses slots
                // 0 and 1 (left and right), and a horizontal split uses slots 0 and 2 (top and
                // bottom). Any other arrangement leaves slot 0 and the full-buffer aspect ratio.
                float widthStraightUp = width;
                float heightStraightUp = height;
                int cameraIndex = 0;

                if (camArrangement == CameraArrangement.VerticalSplit)
                {
                    widthStraightUp = width / 2.0f;
                    if (player == 0)
                    {
                        cameraIndex = 0;
                        orbitCams[player].ViewLocation = ViewportLocation.LeftSplit;
                    }
                    else
                    {
                        cameraIndex = 1;
                        orbitCams[player].ViewLocation = ViewportLocation.RightSplit;
                    }
                }
                else if (camArrangement == CameraArrangement.HorizontalSplit)
                {
                    heightStraightUp = height / 2.0f;
                    if (player == 0)
                    {
                        cameraIndex = 0;
                        orbitCams[player].ViewLocation = ViewportLocation.TopSplit;
                    }
                    else
                    {
                        cameraIndex = 2;
                        orbitCams[player].ViewLocation = ViewportLocation.BottomSplit;
                    }
                }
                aspectRatio = widthStraightUp / heightStraightUp;

                orbitCams[player].CalculateProjectionMatrix(MathHelper.ToRadians(75.0f), aspectRatio, 1.0f, world.Weather.Environment.VisibleDistance);
                world.StopWindSounds(player);
                SoundManager.Instance.StopAmbience();

                CameraManager.Instance.CurrentCameras[cameraIndex] = orbitCams[player];

                // The orbit camera carries the wind sound without a glider, since the player's
                // glider has crashed.
                world.StartWindSounds(orbitCams[player], null, player);
                world.StartAmbientSounds();
                HUDManager.Instance.StartFadeFromBlack(5.0f, player);
            }
        }

        /// <summary>
        /// Reads one player's pad and drives that player's cameras. The right stick sets pitch and
        /// yaw, the left shoulder locks roll, Y cycles the chase camera and the right trigger
        /// zooms. When an orbit camera is active, only that camera is updated.
        /// </summary>
        void UpdateFromInputs(GameTime gameTime, int player)
        {
            Glider glider = gliders[player];
            ChaseCamera activeCamera = cameras[player, selectedCameraIDs[player]];
            ZoomCamera zoomDelegate = zoomCameras[player, selectedCameraIDs[player]];

            Vector3 position = glider.Position;
            Vector3 forward = glider.Forward;
            Vector3 up = glider.Up;
            bool rollLock = false;
            bool switchCamera = false;

            float pitchInvert = 1.0f;
            // Settings are indexed by the glider's controller, so invert-Y follows the person
            // holding the pad.
            if (StorageManager.Instance.PlayerSettings[(int)glider.Player].invertCameraY > 0) pitchInvert = -1.0f;

            camPitchOverrides[player] = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].ThumbSticks.Right.Y * pitchInvert;
            camYawOverrides[player] = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].ThumbSticks.Right.X;

            // Roll lock is ignored while the glider is respawning.
            if (!challenge.IsRespawning(player) && (InputManager.Instance.CurrentGamePadStates[(int)glider.Player].Buttons.LeftShoulder == ButtonState.Pressed))
                rollLock = true;

            rightTriggers[player] = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].Triggers.Right;

            if (InputManager.Instance.IsNewButtonPress(Buttons.Y, glider.Player))
            {
                switchCamera = true;
            }

            rightTriggers[player] = MathHelper.Clamp(rightTriggers[player], 0.0f, 1.0f);
            camPitchOverrides[player] = MathHelper.Clamp(camPitchOverrides[player], -1.0f, 1.0f);
            camYawOverrides[player] = MathHelper.Clamp(camYawOverrides[player], -1.0f, 1.0f);
            // Stick values in -1..1 become angles of up to 80 degrees pitch and 100 degrees yaw,
            // with the sign reversed. A stick Y of 0.5 with no inversion gives -40 degrees of
            // pitch.
            float pitch = MathHelper.ToRadians(camPitchOverrides[player] * -80);
            float yaw = MathHelper.ToRadians(camYawOverrides[player] * -100);

            if (orbitCams[player] == null)
            {
                if (switchCamera)
                {
                    // Cycles through cameras.GetLength(1) cameras: 0, 1, then back to 0. The pilot
                    // is hidden on any camera past the first.
                    selectedCameraIDs[player] += 1;
                    if (selectedCameraIDs[player] >= cameras.GetLength(1))
                    {
                        selectedCameraIDs[player] = 0;
                    }

                    selectedCameras[player] = cameras[player, selectedCameraIDs[player]];
                    pilots[player].Visible = true;
                    if (selectedCameraIDs[player] > 0)
                    {
                        pilots[player].Visible = false;
                    }
                }

                // Both chase cameras follow the glider every frame, not just the one shown. Roll
                // lock is applied only to the far camera at index 0.
                for (int i = 0; i < cameras.GetLength(1); ++i)
                {
                    cameras[player, i].Update(gameTime, position, forward, up, pitch, yaw, i > 0 ? false : rollLock);
                }

                GetFocusPositionCallback focusCallback = challenge.GetFocusPositionDelegate(player);
                // This slot choice must match the one in PreGameReset and UpdateFadeToOrbitCam.
                // Player 2 uses slot 2 in a horizontal split and slot 1 otherwise.
                CameraIndices cameraIndex = CameraIndices.Chase1;
                if (camArrangement == CameraArrangement.HorizontalSplit)
                {
                    if (player == (int)CameraIndices.Player1)
                        cameraIndex = CameraIndices.Chase1;
                    else
                        cameraIndex = CameraIndices.Chase3;
                }
                else
                {
                    if (player == (int)CameraIndices.Player1)
                        cameraIndex = CameraIndices.Chase1;
                    else
                        cameraIndex = CameraIndices.Chase2;
                }
                // This is how a camera switch takes effect. The slot is pointed at the selected
                // chase camera unless a zoom currently owns it.
                if (CameraManager.Instance.CurrentCameras[(int)cameraIndex] != zoomDelegate)
                    CameraManager.Instance.CurrentCameras[(int)cameraIndex] = selectedCameras[player];
                // Zoom starts only while the trigger is held and the challenge supplies a focus
                // callback. The camera in the slot is saved only on the frame zoom takes over, so
                // the chase camera is not lost while zoom keeps the slot.
                if (rightTriggers[player] > 0.0001f && focusCallback != null)
                {
                    zoomDelegate.SetFocusPositionCallback(focusCallback, activeCamera.Forward, activeCamera.Up);
                    if (CameraManager.Instance.CurrentCameras[(int)cameraIndex] != zoomDelegate)
                    {
                        previousCameras[player] = CameraManager.Instance.CurrentCameras[(int)cameraIndex];
                    }
                    CameraManager.Instance.CurrentCameras[(int)cameraIndex] = zoomDelegate;
                    zoomDelegate.Update(gameTime, rightTriggers[player]);
                }
                else if (CameraManager.Instance.CurrentCameras[(int)cameraIndex] == zoomDelegate)
                {
                    zoomDelegate.SetFocusPositionCallback(null, activeCamera.Forward, activeCamera.Up);
                    if (zoomDelegate.FinishedZoomFromTarget)
                    {
                        CameraManager.Instance.CurrentCameras[(int)cameraIndex] = previousCameras[player];
                    }
                    else
                    {
                        zoomDelegate.Update(gameTime, rightTriggers[player]);
                    }
                }
            }
            else
            {
                orbitCams[player].Update(gameTime);
            }
        }

        /// <summary>
        /// Places one glider at a given transform and velocity, or at the default placement when
        /// both are null. It clears the fade state, returns the slot from an orbit camera to the
        /// selected chase camera, and snaps both chase cameras and the pilot to the new position.
        /// </summary>
        void PreGameReset(int player, Matrix? reInitTransform, Vector3? reInitVelocity)
        {
            Glider glider = gliders[player];
            ChaseCamera activeCamera = cameras[player, selectedCameraIDs[player]];

            // CancelFades takes no player, so a reset of either player cancels any running fade.
            HUDManager.Instance.CancelFades();
            fadeSequencesBegun[player] = false;

            if (orbitCams[player] != null)
            {
                // remove orbit camera
                int cameraIndex = (int)CameraIndices.Chase1;
                // Here any arrangement other than horizontal or vertical keeps slot 0.
                if (camArrangement == CameraArrangement.HorizontalSplit)
                {
                    if (player == (int)CameraIndices.Player1)
                        cameraIndex = (int)CameraIndices.Chase1;
                    else
                        cameraIndex = (int)CameraIndices.Chase3;
                }
                else if (camArrangement == CameraArrangement.VerticalSplit)
                {
                    if (player == (int)CameraIndices.Player1)
                        cameraIndex = (int)CameraIndices.Chase1;
                    else
                        cameraIndex = (int)CameraIndices.Chase2;
                }
                orbitCams[player] = null;
                CameraManager.Instance.CurrentCameras[cameraIndex] = activeCamera;
                world.StartWindSounds(activeCamera, null, player);
                // Ambience is started again only if the other player's orbit-camera changes have
                // not already restarted it.
                if (!SoundManager.Instance.IsAmbiencePlaying())
                {
                    world.StartAmbientSounds();
                }
            }

            glider.ReInitialize(reInitTransform, reInitVelocity);
            // Unlike LoadContent, this centres the mouse and glider screen centre on the current
            // full viewport, not on one pane.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Mouse.SetPosition(viewport.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);
            glider.ScreenCentre = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);

            for (int i = 0; i < 2; ++i)
            {
                // Each chase camera is put 6.5 units ahead of the glider and aligned with its
                // axes, with right = forward × up. Reset then snaps it there instead of easing in
                // from its old spot.
                cameras[player, i].ChasePosition = glider.Position + glider.Forward * 6.5f;
                cameras[player, i].ChaseForward = glider.Forward;
                cameras[player, i].ChaseUp = glider.Up;
                cameras[player, i].ChaseRight = Vector3.Cross(cameras[player, i].ChaseForward, cameras[player, i].ChaseUp);
                cameras[player, i].Reset();
            }

            Pilot p = pilots[player];
            p.Reset();
        }

        /// <summary>
        /// Fills each player's HUD info, lets the challenge add its own values, and then divides
        /// every nearest-target distance by 4. This is the same factor UpdateHUD applies to speeds
        /// and altitudes. The division must come after the challenge has filled the distances.
        /// </summary>
        void UpdateHUDs(GameTime gameTime)
        {
            UpdateHUD(gameTime, (int)CameraIndices.Player1);
            UpdateHUD(gameTime, (int)CameraIndices.Player2);

            challenge.UpdateHUDInfo(hudUpdateInfos, selectedCameras);
            for (int i = 0; i < hudUpdateInfos.Length; ++i)
            {
                for (int j = 0; j < hudUpdateInfos[i].nearestTargetDistance.Length; ++j)
                {
                    hudUpdateInfos[i].nearestTargetDistance[j] /= 4.0f;
                }
            }
            HUDManager.Instance.Update(gameTime, hudUpdateInfos);
        }

        /// <summary>
        /// Copies one glider's flight values into its HUD info, steers the thermal arrow and sets
        /// the compass visibility for the frame.
        /// </summary>
        protected void UpdateHUD(GameTime gameTime, int player)
        {
            HUDUpdateInfo info = hudUpdateInfos[player];
            Glider glider = gliders[player];

            // Speeds are divided by 4 and multiplied by 3.6, which is the m/s to km/h factor, then
            // truncated. An air speed of 40 shows as 36.
            info.gliderSpeed = (int)((glider.AirSpeed / 4.0f) * 3.6f);
            info.terminalSpeed = (int)((glider.TerminalSpeed / 4.0f) * 3.6f);
            info.stalling = glider.Stalling;
            // Sea altitude is clamped at 0 and ground altitude is not.
            info.gliderAltitudeSea = System.Math.Max(0, (int)(glider.TrueAltitude / 4.0f));
            info.gliderAltitudeGround = (int)(glider.AbsoluteAltitude / 4.0f);
            info.thermalIntensity = 1.0f - glider.PortionToThermalCentre;
            if (info.thermalIntensity > 0.0f)
            {
                Vector2 screenRight = Vector2.Zero;
                // The target sits at the thermal centre, whose X and Y map to world X and Z, 50
                // units above the glider. It is projected through the selected chase camera even
                // while a zoom or orbit camera is showing.
                Vector3 targetPos = new Vector3(glider.NearestThermalCentre.X, glider.Position.Y + START_SEPARATION, glider.NearestThermalCentre.Y);
                BaseCamera cam = cameras[player, selectedCameraIDs[player]];
                float previousAngle = info.thermalCentreAngle;
                float screenAngle = 0.0f;
                cam.WorldToScreen(targetPos, out screenRight, out screenAngle);
                info.thermalCentreAngle = screenAngle;

                // The arrow angle is first limited to ±π/4. Its change from the previous value is
                // then limited to ±π/16, applied per call with no scaling by elapsed time. For
                // example, with a previous angle of 0 and a new one of 0.6, the first limit leaves
                // 0.6 and the arrow moves to 0.196.
                const float maxAngle = 0.7853982f;
                if (info.thermalCentreAngle > maxAngle)
                    info.thermalCentreAngle = maxAngle;
                else if (info.thermalCentreAngle < -maxAngle)
                    info.thermalCentreAngle = -maxAngle;

                float deltaAngle = info.thermalCentreAngle - previousAngle;
                const float maxPerSecAngleLimit = 0.19634955f;
                if (deltaAngle > maxPerSecAngleLimit)
                    deltaAngle = maxPerSecAngleLimit;
                else if (deltaAngle < -maxPerSecAngleLimit)
                    deltaAngle = -maxPerSecAngleLimit;
                info.thermalCentreAngle = previousAngle + deltaAngle;
            }
            else
            {
                info.thermalCentreAngle = 0.0f;
            }

            // Both toggles are forced off every frame in split screen.
            info.toggleFlightInfo = false;
            info.toggleTargetScores = false;

            float compassTrigger = 0.0f;
            compassTrigger = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].Triggers.Left;

            // In toggle mode the left trigger flips the compass on and off. Otherwise the compass
            // fades with the trigger, but only after any pre-game pause is over.
            if (StorageManager.Instance.PlayerSettings[(int)glider.Player].toggleCompass > 0)
                UpdateCompassToggleFromGamepad((int)glider.Player, compassTrigger, info);
            else
            {
                if ((compassTrigger > 0.001f) && (info.preGamePauseTime <= 0.0f))
                    info.compassAlpha = compassTrigger;
                else
                    info.compassAlpha = 0.0f;
            }
        }

        /// <summary>
        /// Flips compassAlpha between the 2.0 "stay visible" marker and 0 on each rising edge of
        /// the left trigger across 0.5. The edge is found against last frame's pad state, so
        /// holding the trigger flips it only once. Any alpha other than 2.0 counts as hidden.
        /// </summary>
        private void UpdateCompassToggleFromGamepad(int player, float leftTrigger, HUDUpdateInfo hudUpdateInfo)
        {
            // Set toggle compass state based on gamepad toggle.

            float treshold = 0.5f;
            // Get previous frame trigger value.
            float previousValue = InputManager.Instance.LastGamePadStates[player].Triggers.Left;

            if (hudUpdateInfo.compassAlpha == 2.0f)
            {
                // Currently set to stay permanently visible

                // If the trigger is crossing the treshold while activating animation 
                if (leftTrigger > treshold && previousValue <= treshold)
                {
                    // Switch back to default state by setting alpha to 0 to hide it
                    hudUpdateInfo.compassAlpha = 0;
                }
            }
            else
            {
                // If the trigger is crossing treshold from the default state 
                if (leftTrigger > treshold && previousValue <= treshold)
                {
                    // Set to stay permanently visible
                    hudUpdateInfo.compassAlpha = 2.0f;
                }
            }
        }

        /// <summary>
        /// Handle inputs.
        /// </summary>
        public override void HandleInput(InputManager input)
        {
            // Checks both players' controllers each frame, pairing each with its own HUD info.
            if (input == null)
                throw new ArgumentNullException("input");

            // If they pressed pause, bring up the pause menu
            HandleInput(input, (int)GamerManager.Instance.CurrentPlayerController, hudUpdateInfos[0]);
            HandleInput(input, (int)GamerManager.Instance.NextPlayerController, hudUpdateInfos[1]);
        }

        private void HandleInput(InputManager input, int playerIndex, HUDUpdateInfo hudUpdateInfo)
        {
            // Handles pause, disconnect and the HUD toggle for one controller. playerIndex is a
            // controller index, not a split-screen slot.
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            // True only on the frame the pad goes from connected to disconnected.
            bool becameDisconnected = !gamePadState.IsConnected && input.GamePadWasConnected[playerIndex];

            PlayerIndex player = PlayerIndex.One;
            if ((input.IsPauseGame((PlayerIndex)playerIndex, out player)) || becameDisconnected)
            {
                if (!IsExiting)
                {
                    // The pause screen is removed and then added back, owned by the controller
                    // that paused. Returning skips the Back check on that frame.
                    ScreenManager.RemoveScreen(pauseScreen);
                    pauseScreen.PrepareToShow();
                    ScreenManager.AddScreen(pauseScreen, (PlayerIndex)playerIndex);
                    return;
                }
            }

            if (!IsExiting)
            {
                player = PlayerIndex.One;
                // The HUD toggle flips only if the Back press came from this same controller.
                if ((input.IsNewButtonPress(Buttons.Back, (PlayerIndex)playerIndex, out player)) && (playerIndex == (int)player))
                {
                    hudUpdateInfo.drawHUD = !hudUpdateInfo.drawHUD;
                }
            }
        }

        /// <summary>
        /// Implement drawing logic for this screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The world draws both panes. The viewport is then reset to full screen so the HUD and
            // transition fade cover the whole buffer.
            WorldManager.Instance.DrawSplitScreen(gameTime, challenge, pilots);

            // Reset the viewport to the fullscreen
            RenderManager.Instance.Graphics.GraphicsDevice.SetViewport(ViewportLocation.Fullscreen);

            // Draw the HUD AFTER everything else - it's XNA non-PBR and xg is calling device settings that conflict with PBR stuff
            HUDManager.Instance.DrawSplit(gameTime);

            if (TransitionPosition > 0)
            {
                // During transitions the back buffer is darkened by 255 - TransitionAlpha.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
        }

        /// <summary>
        /// Called back by RenderManager with the current view and projection, as registered in
        /// LoadContent. It draws nothing while no world exists.
        /// </summary>
        public void DrawNonSunburnObjects(Matrix view, Matrix projection)
        {
            // Draw the thermals (particle beams) now - they need to be drawn after XNA HUD Stuff
            if (WorldManager.Instance.World != null)
            {
                WorldManager.Instance.World.DrawThermals(view, projection);
            }
        }
        #endregion
    }
}
