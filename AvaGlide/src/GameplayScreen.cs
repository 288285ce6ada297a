/*
 * Runs one play session of a gliding challenge. LoadContent builds the world, picks a challenge
 * from its name, and creates the glider, pilot, an optional ghost replay, and two chase cameras
 * that each have a zoom camera wrapped around them; it also registers callbacks and settings with
 * shared singleton managers. Each frame, Update reads the controlling player's gamepad to steer
 * the cameras, steps glider physics and collisions, drives controller feedback, and swaps to an
 * orbit camera once a finished run ends in a crash; it then passes state to the challenge, the
 * world and the HUD. Hot-seat turns move GamerManager's current player; a change or a wrap past
 * the last player resets the session or returns to the menus, and may replace the ghost with the
 * best recording. LoadContent must run before Update or Draw, and UnloadContent undoes its
 * registrations.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using AvaGlide.HUD;
using Fentato.Engine;
using AvaGlide.Gameplay;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;

#endregion

namespace AvaGlide
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    internal class GameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Number of physics sub-steps per frame once the glider has crashed; the frame time is
        /// divided by it, so with 1 a crashed glider takes a single step with the whole frame time.
        /// </summary>
        const int PHYSICS_ITERATIONS_AFTER_CRASH = 1;
        /// <summary>
        /// Multiplier for the Z parts of the chase camera offsets in LoadContent; for example
        /// camera 0's offset Z of -20 becomes -20 * 1.3 = -26.
        /// </summary>
        const float CAMERA_XSCALE = 1.3f;
        /// <summary>
        /// Multiplier for the Y parts of the chase camera offsets; for example camera 0's height of
        /// 4 becomes 4 * 1.1 = 4.4.
        /// </summary>
        const float CAMERA_YSCALE = 1.1f;

        ContentManager content;

        /// <summary>
        /// Fixed local transform for the pilot model: scale by 7, half a turn about Y, then lift by
        /// 0.3. Update multiplies it by the glider's rotation and translation every frame so the
        /// pilot rides with the glider.
        /// </summary>
        readonly Matrix pilotMatrix = Matrix.CreateScale(7f)
                                     * Matrix.CreateRotationY(MathHelper.Pi)
                                     // Note: If pilot model origin changes, then the Y component below needs to 
                                     //       change too.
                                     * Matrix.CreateTranslation(new Vector3(0, 0.3f, 0));

        /// <summary>
        /// Created by WorldManager in LoadContent; its load steps are interleaved with the glider,
        /// challenge and camera loads there.
        /// </summary>
        World world;
        /// <summary>
        /// Chosen by name in LoadContent and published as
        /// ChallengeManager.Instance.CurrentChallenge until UnloadContent clears it.
        /// </summary>
        BaseChallenge challenge;
        Glider glider;
        
        /// <summary>
        /// Replay glider; null when no ghost was supplied or it failed to decompress. In hot-seat
        /// games UpdateHotSeatGhost creates or replaces it from the latest recording.
        /// </summary>
        GhostGlider ghost;
        
        Pilot pilot;
        Random random = new Random();
        
        /// <summary>
        /// Track name handed to SoundManager.PlayMusic in LoadContent; it is stopped again in
        /// UnloadContent.
        /// </summary>
        string musicName;

        /// <summary>
        /// Controller that held the glider when content loaded; used for the loading screen when
        /// returning to the menus, even after hot-seat turns have moved glider.Player.
        /// </summary>
        PlayerIndex initialControllingPlayer;
        /// <summary>
        /// Score plus bonus of the recording the hot-seat ghost currently replays; a later
        /// recording replaces it only if it scores strictly higher.
        /// </summary>
        long hotSeatHighestScore;

        #endregion

        #region Initialization


        /// <summary>
        /// Only stores the selection; nothing is loaded until LoadContent. scoreWithGhost may be
        /// null, and then no ghost is raced.
        /// </summary>
        public GameplayScreen(string worldName, string weatherName, string challengeName, int gliderVariety, 
            string musicName, ScoreWithGhost scoreWithGhost)
        {
            this.musicName = musicName;
            this.gliderVariety = gliderVariety;

            // A 2 second transition on and a 1.5 second transition off; Draw fades to black over
            // these, and Update holds back challenge updates until the transition is mostly done.
            TransitionOnTime = TimeSpan.FromSeconds(2.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.5);
            this.challengeName = challengeName;
            this.worldName = worldName;
            this.weatherName = weatherName;
            this.scoreWithGhost = scoreWithGhost;
        }
        
        #endregion

        #region Overridden Members
        /// <summary>
        /// Set on the first frame of the fade to black after a finished run ends in a crash, so
        /// StartFadeToBlack is called only once; cleared whenever the challenge returns to
        /// NotStarted.
        /// </summary>
        bool fadeSequenceBegun;

        #region Camera

        // To view everything after the crash
        OrbitCamera orbitCam;
        
        /// <summary>
        /// Index into both cameras and zoomCameras; a new Y press cycles it 0, 1, 0. The pilot is
        /// hidden whenever it is above 0.
        /// </summary>
        int selectedCamera;

        /// <summary>
        /// Two chase cameras built in LoadContent: index 0 sits far behind and above the glider,
        /// and index 1 sits close in with a higher roll factor.
        /// </summary>
        ChaseCamera[] cameras;
        /// <summary>
        /// One zoom camera per chase camera, at the same index, each built around that chase
        /// camera.
        /// </summary>
        ZoomCamera[] zoomCameras;

        /// <summary>
        /// Camera to restore once a zoom has fully returned from its target; captured on the frame
        /// the zoom camera takes over.
        /// </summary>
        BaseCamera previousCamera;

        /// <summary>
        /// Right-stick Y, multiplied by the invert setting and clamped to [-1, 1]; converted to a
        /// pitch angle each frame.
        /// </summary>
        float camPitchOverride;
        /// <summary>
        /// Right-stick X clamped to [-1, 1]; converted to a yaw angle each frame.
        /// </summary>
        float camYawOverride;
        /// <summary>
        /// Right trigger clamped to [0, 1]; any value above 0.0001 engages the zoom camera when the
        /// challenge supplies a focus point.
        /// </summary>
        float rightTrigger;

        #endregion

        /// <summary>
        /// HUD values filled every frame by UpdateHUD and by the challenge; it also holds the
        /// drawHUD toggle and the per-player hot-seat scores read by UpdateHotSeatGhost.
        /// </summary>
        HUDUpdateInfo hudUpdateInfo;

        string challengeName;
        string worldName;
        string weatherName;

        ScoreWithGhost scoreWithGhost;

        /// <summary>
        /// A single pause screen reused for pausing and resetting; it is always removed before
        /// being added, so the screen stack never holds it twice.
        /// </summary>
        PauseMenuScreen pauseScreen;

        int gliderVariety;

        /// <summary>
        /// Consumed by the first Update, which shows the how-to-play screen and skips that frame.
        /// </summary>
        bool shouldShowHowToPlay;
        /// <summary>
        /// Passed to the how-to-play screen; true only for a player who has not played more than
        /// once.
        /// </summary>
        bool showBasics;

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // The content manager is created only once; a later LoadContent call on the same
            // instance reuses it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, AvaGlide.ContentRootDirectory);
            }

            // The result tells CreateWorld whether the level uses custom item locators.
            bool usingCustomLevelLocators =
                ChallengeManager.Instance.UpdateGameItemLocators(worldName, challengeName, content);
            
            world = WorldManager.Instance.CreateWorld(worldName, weatherName, usingCustomLevelLocators);

            // Names are matched exactly, except Ring Rush, which matches any name that contains
            // it; unknown names fall back to FreeFlight. The last argument is 300 for Time Trial,
            // 15 for Ring Rush, 120 for Delivery and 180 for Collector.
            if (challengeName == "Free Flight")
            {
                challenge = new FreeFlight(ChallengeManager.Instance, challengeName, worldName);
            }
            else if (challengeName == "Time Trial")
            {
                challenge = new TimeTrial(ChallengeManager.Instance, challengeName, worldName, 5 * 60);
            }
            else if (challengeName.Contains("Ring Rush"))
            {
                challenge = new RingRush(ChallengeManager.Instance, challengeName, worldName, 15);
            }
            else if (challengeName == "Delivery")
            {
                challenge = new Delivery(ChallengeManager.Instance, challengeName, worldName, 2 * 60);
            }
            else if (challengeName == "Collector")
            {
                challenge = new Collector(ChallengeManager.Instance, challengeName, worldName, 3 * 60);
            }
            else // Default
            {
                challenge = new FreeFlight(ChallengeManager.Instance, challengeName, worldName);
            }

            ChallengeManager.Instance.CurrentChallenge = challenge;

            // Index of the current controller, used to read that player's stored settings.
            int cpc = (int)GamerManager.Instance.CurrentPlayerController;
            bool playedMoreThanOnce = StorageManager.Instance.PlayerSettings[cpc].playedMoreThanOnce > 0;
            // True only when every bit of the challenge's EventBits is set in the stored field;
            // for example, bits 0b0110 against a field of 0b0100 give 0b0100, which differs from
            // 0b0110, so the result is false.
            bool eventPlayedPreviously =
                (StorageManager.Instance.PlayerSettings[cpc].eventsPlayedBitField & (int)challenge.EventBits)
                == (int)challenge.EventBits;

            shouldShowHowToPlay = !playedMoreThanOnce || !eventPlayedPreviously;
            showBasics = !playedMoreThanOnce;

            pauseScreen = new PauseMenuScreen();

            // A ghost that fails to decompress is removed from the stored highscores, so it will
            // not be loaded again, and the session runs without a ghost.
            if (scoreWithGhost != null && scoreWithGhost.Ghost != null)
            {
                try
                {
                    GhostRecording ghostRecording = new GhostRecording(scoreWithGhost.Ghost);
                    ghost = new GhostGlider(ghostRecording);
                }
                catch (Ionic.Zlib.ZlibException) // catch unzip/decompress exceptions
                {
                    GhostHighscoreComponent hs = HighscoreComponent.Instance as GhostHighscoreComponent;
                    hs.RemoveGhost(scoreWithGhost.Score.EventName, scoreWithGhost.Score.Gamer);
                    ghost = null;
                }
                catch (Exception)
                {
                    Console.WriteLine("Unexpected exception while de-compressing ghost. Ghost removed.");
                    GhostHighscoreComponent hs = HighscoreComponent.Instance as GhostHighscoreComponent;
                    hs.RemoveGhost(scoreWithGhost.Score.EventName, scoreWithGhost.Score.Gamer);
                    ghost = null;
                }
            }
            else
            {
                ghost = null;
            }

            // Base content has to load before GliderStartTransform is read.
            world.LoadBaseContent(ScreenManager.Game);

            Matrix worldOrientation = world.GliderStartTransform;
            
            Vector3 rotation = Vector3.Zero;
            
            Vector3 scale, translation;
            Quaternion quat;
            
            // Splits the start transform into its parts. scale.X becomes the glider's scale, and
            // the rotation is turned into yaw, pitch and roll.
            worldOrientation.Decompose(out scale, out quat, out translation);
            
            Matrix rotationMatrix = Matrix.CreateFromQuaternion(quat);
            // Yaw goes into rotation.Y, pitch into X and roll into Z, the same order the pilot
            // transform in Update reads from glider.Angles.
            MatrixHelper.ToYawPitchRoll(rotationMatrix, out rotation.Y, out rotation.X, out rotation.Z);

            // Starts the session with the chase cameras instead of the post-crash orbit camera,
            // and with no fade sequence under way.
            orbitCam = null;
            fadeSequenceBegun = false;

            selectedCamera = 0;
            cameras = new ChaseCamera[2];
            
            // Camera 0's scaled offsets work out to (0, 4.4, -26) for position and (0, 4.4, 0) for
            // the look target.
            cameras[0] = new ChaseCamera(worldOrientation.Translation, rotation, worldOrientation.Up, 
                new Vector3(0, 4 * CAMERA_YSCALE, -20 * CAMERA_XSCALE), new Vector3(0, 4 * CAMERA_YSCALE, 0 * CAMERA_XSCALE),
                3000,
                300, 10);
            cameras[0].RollFactor = 0.3f;
            cameras[0].ViewLocation = ViewportLocation.FullScreen;

            // Camera 1's scaled offsets work out to (0, 1.76, 2.08) for position and (0, 2.64,
            // 10.4) for the look target.
            cameras[1] = new ChaseCamera(worldOrientation.Translation, rotation, worldOrientation.Up, 
                new Vector3(0, 1.6f * CAMERA_YSCALE, 1.6f * CAMERA_XSCALE), new Vector3(0, 2.4f * CAMERA_YSCALE, 8 * CAMERA_XSCALE),
                10000,
                300, 10);
            cameras[1].RollFactor = 0.9f;
            cameras[1].ViewLocation = ViewportLocation.FullScreen;

            CameraManager.Instance.SetupFullScreen(cameras[selectedCamera]);

            // The glider starts at the world's start position and orientation and is controlled by
            // the current controller.
            glider = new Glider(worldOrientation.Translation, rotation, scale.X, 
                GamerManager.Instance.CurrentPlayerController, gliderVariety);

            initialControllingPlayer = GamerManager.Instance.CurrentPlayerController;

            pilot = new Pilot();

            // The loads run in stages: render content, then update content, then challenge
            // content, then collision content. The challenge's collision load receives
            // glider.Body, so the glider's collision content has to load first.
            world.LoadRenderContent(ScreenManager.Game);

            glider.LoadRenderContent(content);
            challenge.LoadRenderContent(content);

            world.LoadUpdateContent();

            challenge.LoadContent(content);

            world.LoadCollisionContent();

            glider.LoadCollisionContent();
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].LoadCollisionContent(CollisionTag.Camera, AvaGlide.COLLISION_SCALE);
            }
            challenge.LoadCollisionContent(content, glider.Body);

            

            if (ghost != null)
            {
                ghost.LoadRenderContent(content);
            }

            world.LoadParticlesContent();
            glider.LoadParticleContent(content);
            pilot.LoadContent(content);
            
            // Shows the signed-in player's avatar as the pilot; Challenge_CurrentPlayerChanged
            // repeats this when the hot-seat player changes.
            pilot.SetAvatar(glider.Player, GamerManager.Instance.CurrentPlayerSignedIn);

            // Each chase camera is reset and given a 75 degree projection from a near plane of 1
            // out to the weather's visible distance. After the loop previousCamera points at the
            // last chase camera, until a zoom replaces it.
            zoomCameras = new ZoomCamera[cameras.Length];
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].Reset();
                cameras[i].CalculateProjectionMatrix(MathHelper.ToRadians(75), RenderManager.Instance.Graphics.GraphicsDevice.Viewport.AspectRatio,
                    1, world.Weather.Environment.VisibleDistance);
                previousCamera = cameras[i];

                zoomCameras[i] = new ZoomCamera(cameras[i]);
            }

            // Recording is set up here; Update adds a frame to it each physics frame until the
            // glider crashes.
            challenge.InitialiseRecording();

            HUDManager.Instance.LoadContent(content);
            challenge.LoadHUDContent();

            hudUpdateInfo = new HUDUpdateInfo();
            // A stored compass toggle starts the compass at alpha 2, the "shown" value that
            // UpdateCompassToggleFromGamepad flips to and from 0.
            if (StorageManager.Instance.PlayerSettings[(int)glider.Player].toggleCompass > 0)
            {
                hudUpdateInfo.compassAlpha = 2;
            }
            world.SubmitToRender();
            
            challenge.SubmitToRender();
            glider.SubmitToRender();


            // Non-Sunburn render callback
            RenderManager.Instance.NonSunburnObjectDraw = DrawNonSunburnObjects;
            // The glider is given the radius of the water's bounding sphere as the world size.
            glider.WorldSize = world.Weather.Water.WorldBoundingSphere.Radius;

            // This handler is removed again in UnloadContent.
            GamerManager.Instance.CurrentPlayerChanged += Challenge_CurrentPlayerChanged;            

            SoundManager.Instance.PlayMusic(musicName);
            // The wind sounds follow the selected camera and the glider; after a crash they are
            // restarted against the orbit camera with no glider.
            world.StartWindSounds(cameras[selectedCamera], glider);
            world.StartAmbientSounds();


            // Centre the mouse, if it's being used for input
            Viewport d = this.ScreenManager.GraphicsDevice.Viewport;
            // Integer halves of the viewport size; a 1280x720 viewport puts the mouse at (640,
            // 360). The same centring runs each frame while the challenge has not started.
            Mouse.SetPosition(d.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);
            glider.ScreenCentre = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2,
                                                 (float)ScreenManager.GraphicsDevice.Viewport.Height / 2);

            // Make the garbage now, so no garbage needs to be created during gameplay
            HighscoreComponent.Instance.AllowGarbageCreation = false;
            StorageManager.Instance.AllowGarbageCreation = false;

            // Clears cached state and forces a collection, then resets elapsed time so the first
            // gameplay frame does not count the loading time.
            OptimizationSystem.Clear();
            GC.Collect();
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Hot-seat handler. An index at or beyond NumberOfPlayers is ignored here, because Update
        /// handles the wrap-around case. The player's stored score is looked up by the short
        /// challenge name followed by the short world name, and only when both names have short
        /// forms.
        /// </summary>
        private void Challenge_CurrentPlayerChanged(int newPlayer)
        {
            if (newPlayer < GamerManager.Instance.NumberOfPlayers)
            {
                glider.Player = GamerManager.Instance.CurrentPlayerController;
                
                if (ChallengeManager.Instance.ShortChallengeNameList.ContainsKey(challengeName) &&
                    WorldManager.Instance.ShortWorldNameList.ContainsKey(world.WorldName))
                {
                    challenge.SetPlayerScore(newPlayer, HighscoreComponent.Instance.GetPlayerScore(
                        ChallengeManager.Instance.ShortChallengeNameList[challengeName] +
                        WorldManager.Instance.ShortWorldNameList[world.WorldName], newPlayer));
                }

                // Moves screen input to the new player's controller and swaps the pilot avatar.
                ControllingPlayer = glider.Player;
                pilot.SetAvatar(glider.Player, GamerManager.Instance.CurrentPlayerSignedIn);
            }
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // The played-events bits are updated before the challenge is released below.
            InputManager.Instance.StopVibrations();
            challenge.UpdatePlayedEvents(GamerManager.Instance.CurrentPlayerController);

            // This needs setting back so highscores and avagames can be saved
            HighscoreComponent.Instance.AllowGarbageCreation = true;
            StorageManager.Instance.AllowGarbageCreation = true;

            // Matches the subscription made in LoadContent, so a later screen does not receive
            // calls for this glider.
            GamerManager.Instance.CurrentPlayerChanged -= Challenge_CurrentPlayerChanged;

            // Unload challenge resources before we show the cursor
            challenge.Unload();
            challenge = null;
            ChallengeManager.Instance.CurrentChallenge = null;
 
            glider.UnloadContent();
            glider = null;

            // The non-Sunburn draw callback is cleared only when a ghost existed.
            if (ghost != null)
            {
                // We won't submit this to the renderer next time, and since GameplayScreen.UnloadContent()
                // is called every time a new game is about to be instantiated, it is acceptable behaviour
                RenderManager.Instance.NonSunburnObjectDraw = null;

                ghost.UnloadContent();
                ghost = null;
            }

            pilot.Remove();
            pilot.Unload();
            pilot = null;

            // Each chase camera and its zoom camera are unloaded together; both arrays share the
            // same length.
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].UnloadContent();
                zoomCameras[i].UnloadContent();
            }

            HUDManager.Instance.UnloadContent();

            // Releases everything loaded through this screen's content manager; the glider, ghost
            // and challenge were given this manager.
            content.Unload();

            SoundManager.Instance.StopMusic();
            SoundManager.Instance.StopAllCuesNow();
            SoundManager.Instance.StopAmbience();
        }

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The how-to-play screen is added once and this frame skips every other update,
            // including base.Update.
            if (shouldShowHowToPlay)
            {
                InGameHowToPlayMenuScreen howto = new InGameHowToPlayMenuScreen(challenge.EventBits, showBasics);
                ScreenManager.AddScreen(howto, ControllingPlayer);
                shouldShowHowToPlay = false;
                return;
            }

            // Gameplay only advances while this screen is active, uncovered and not exiting;
            // otherwise the else branch below keeps the weather running.
            if (IsActive && !coveredByOtherScreen && !IsExiting)
            {
                // Update the cameras
                Vector3 glidersPosition = glider.Position;
                Vector3 glidersForward = glider.Forward;
                Vector3 glidersUp = glider.Up;

                bool cycleCamera = false;
                bool useMouse = false;

                // A stored invert setting flips the sign of the camera pitch input.
                float inv = 1.0f;

                if (StorageManager.Instance.PlayerSettings[(int)glider.Player].invertCameraY > 0)
                {
                    inv = -1.0f;
                }

                camPitchOverride = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].
                    ThumbSticks.Right.Y * inv;
                camYawOverride = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].
                    ThumbSticks.Right.X;

                // Holding the left shoulder sets useMouse once the challenge has started, and only
                // camera 0 receives it.
                if (challenge.CurrentState != ChallengeState.NotStarted && 
                    InputManager.Instance.CurrentGamePadStates[(int)glider.Player].Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    useMouse = true;
                }

                rightTrigger =
                    InputManager.Instance.CurrentGamePadStates[(int)glider.Player].
                        Triggers.Right;

                if (InputManager.Instance.IsNewButtonPress(Buttons.Y, glider.Player))
                {
                    cycleCamera = true;
                }

                rightTrigger = MathHelper.Clamp(rightTrigger, 0, 1);

                camPitchOverride = MathHelper.Clamp(camPitchOverride, -1, 1);
                camYawOverride = MathHelper.Clamp(camYawOverride, -1, 1);

                // Full stick deflection maps to 80 degrees of pitch and 100 degrees of yaw, with
                // the signs reversed; for example stick Y at 0.5 gives -40 degrees.
                float pitch = MathHelper.ToRadians(camPitchOverride * -80);
                float yaw = MathHelper.ToRadians(camYawOverride * -100);

                // Chase and zoom cameras are driven only until an orbit camera exists; after that
                // only the orbit camera updates.
                if (orbitCam == null)
                {
                    if (cycleCamera)
                    {
                        selectedCamera++;
                        if (selectedCamera >= cameras.Length)
                        {
                            selectedCamera = 0;
                        }
 
                        CameraManager.Instance.CurrentCamera = cameras[selectedCamera];

                        pilot.Visible = true;
                        if (selectedCamera > 0)
                        {
                            pilot.Visible = false;
                        }
                    }

                    // Both chase cameras follow the glider every frame, not just the selected one.
                    for (int i = 0; i < cameras.Length; i++)
                    {
                        cameras[i].Update(gameTime, glidersPosition, glidersForward, glidersUp, pitch, yaw, 
                            i > 0 ? false : useMouse); // Only the main camera recentres with the shoulder button
                    }                        

                    // Zooming needs both a pressed right trigger and a focus callback from the
                    // challenge.
                    GetFocusPositionCallback focusCallback = challenge.GetFocusPositionDelegate();

                    if (rightTrigger > 0.0001f && focusCallback != null)
                    {
                        zoomCameras[selectedCamera].SetFocusPositionCallback(focusCallback,
                            cameras[selectedCamera].Forward, cameras[selectedCamera].Up);

                        // previousCamera is captured only on the frame the zoom takes over, so
                        // holding the trigger does not overwrite it with the zoom camera itself.
                        if (CameraManager.Instance.CurrentCamera != zoomCameras[selectedCamera])
                        {
                            previousCamera = CameraManager.Instance.CurrentCamera;
                        }

                        CameraManager.Instance.CurrentCamera = zoomCameras[selectedCamera];

                        zoomCameras[selectedCamera].Update(gameTime, rightTrigger);
                    }
                    else 
                    {
                        // After the trigger is released the zoom camera keeps updating until it
                        // reports FinishedZoomFromTarget, and then the remembered camera is
                        // restored.
                        if (CameraManager.Instance.CurrentCamera == zoomCameras[selectedCamera])
                        {
                            zoomCameras[selectedCamera].SetFocusPositionCallback(null, cameras[selectedCamera].Forward, 
                                cameras[selectedCamera].Up);
                            if (zoomCameras[selectedCamera].FinishedZoomFromTarget)
                            {
                                CameraManager.Instance.CurrentCamera = previousCamera;
                            }
                            else
                            {
                                zoomCameras[selectedCamera].Update(gameTime, rightTrigger);
                            }
                        }
                    }
                }
                else
                {
                    orbitCam.Update(gameTime);
                }

                // This is used later to determine transitions to and from crashed state and stalling
                bool oldActionPressed = false;
                bool oldExtraActionPressed = false;
                // These flags are captured before physics, so crash and stall onsets can be found
                // by comparing them with the new state.
                bool gliderWasCrashed = glider.Crashed;
                bool gliderWasStalling = glider.Stalling;

                // The glider's position before this frame's physics is handed to challenge.Update
                // later in the frame.
                Vector3 gliderPositionBeforeUpdate = glider.Position;

                // check state
                if (challenge.CurrentState == ChallengeState.NotStarted)
                {
                    glider.ReInitialize();
                    if (ghost != null)
                    {
                        ghost.ReInitialize();
                    }

                    // Centre the mouse, if it's being used for input
                    Viewport d = this.ScreenManager.GraphicsDevice.Viewport;
                    Mouse.SetPosition(d.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);
                    glider.ScreenCentre = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2,
                                                         (float)ScreenManager.GraphicsDevice.Viewport.Height / 2);

                    HUDManager.Instance.CancelFades();

                    fadeSequenceBegun = false;

                    if (orbitCam != null)
                    {
                        orbitCam = null;
                        CameraManager.Instance.CurrentCamera = cameras[selectedCamera];

                        world.StartWindSounds(cameras[selectedCamera], null);
                        world.StartAmbientSounds(); 
                    }

                    for (int i = 0; i < cameras.Length; i++)
                    {
                        // The chase target is placed 6.5 units ahead of the glider, with right
                        // computed as the cross product of forward and up.
                        cameras[i].ChasePosition = glider.Position + glider.Forward * 6.5f;
                        cameras[i].ChaseForward = glider.Forward;
                        cameras[i].ChaseUp = glider.Up;
                        cameras[i].ChaseRight = Vector3.Cross(cameras[i].ChaseForward, cameras[i].ChaseUp);
                        cameras[i].Reset();
                    }

                    pilot.Reset();
                    pilot.Visible = true;
                    if (selectedCamera > 0)
                    {
                        pilot.Visible = false;
                    }

                    world.Reset();
                }
                else
                {
                    // update the glider physics
                    int iter = 1;
                    if (glider.Crashed)
                    {
                        iter = PHYSICS_ITERATIONS_AFTER_CRASH;
                    }

                    // Split the elapsed time across the physics iterations
                    float iterSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds / iter;

                    for (int i = 0; i < iter; i++)
                    {
                        glider.Update(iterSeconds);
                        CollisionManager.Instance.Update(iterSeconds);
                        glider.PostCollisionUpdate(iterSeconds);
                    }

                    // Recording stops once a crash has been seen at the start of a frame, so the
                    // crash frame itself is still recorded.
                    if (!gliderWasCrashed)
                    {
                        challenge.UpdateRecording(glider.GetDrawTransform());
                    }

                    if (ghost != null)
                    {
                        ghost.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                    }

                    // Vibrate / pulse the controller if the glider crashes
                    if (!gliderWasCrashed && glider.Crashed)
                    {                    
                        InputManager.Instance.PulseController(glider.Player, 0.8f, 0.94f);
                        InputManager.Instance.VibrateController(glider.Player, 0.8f, 0.94f);

                        Matrix? newGliderTransform;
                        Vector3? forwardsDirection;

                        // Only do the default if the challenge has no override
                        if (challenge.OnGliderCrashed(out newGliderTransform, out forwardsDirection))
                        {
                            glider.ReInitialize(newGliderTransform, forwardsDirection);                        
                        }
                        else
                        {
                            pilot.OnGliderCrashed(glider.Velocity);
                        }
                    }
                    // Pulse the controller if the glider moves near a thermal centre
                    else if (!glider.Stalling && glider.PortionToThermalCentre < 1.0f && !glider.Crashed)
                    {
                        // Nearness is 1 minus the portion, clamped to [0.2, 1]. For example a
                        // portion of 0.9 gives 0.1, which clamps to 0.2, for an intensity of
                        // lerp(0.06, 0.09, 0.2) = 0.066.
                        float thermalProx = MathHelper.Clamp((1.0f - glider.PortionToThermalCentre), 0.2f, 1.0f);
                        float intensity = MathHelper.Lerp(0.06f, 0.09f, thermalProx);
                        InputManager.Instance.PulseController(glider.Player, intensity, 0.2f, false);
                        InputManager.Instance.VibrateController(glider.Player, intensity, 0.2f, false);
                    }
                    else if (glider.Stalling && !glider.Crashed)
                    {
                        const float slowSpeed = 40;
                        const float fastSpeed = 140;

                        // Start stalling
                        if (!gliderWasStalling)
                        {
                            pilot.OnGliderStalled();
                        }

                        // Altitude is capped at 500 and mapped to a heartbeat from 40 bpm at 500
                        // or above up to 140 bpm at 0; for example 250 gives lerp(40, 140, 0.5) =
                        // 90.
                        float cutoff = 500.0f;
                        float al = glider.AbsoluteAltitude;
                        float predicate = (al > cutoff ? cutoff : al);

                        float bpm = MathHelper.Lerp(slowSpeed, fastSpeed, 1.0f - (predicate / cutoff));

                        InputManager.Instance.SetHeartBeatBPM(glider.Player, bpm);
                    }

                    // By default the glider's own action buttons are what challenge.Update
                    // receives.
                    oldActionPressed = glider.ActionPressed;
                    oldExtraActionPressed = glider.ExtraActionPressed;

                    if (challenge.CurrentState == ChallengeState.Completed || challenge.CurrentState == ChallengeState.Failed)
                    {
                        // Fade crash back from black once the glider comes to a stop                    
                        if (glider.Crashed)
                        {
                            // The first frame fades to black. Once the screen is fully black, the
                            // orbit camera is built, the sounds are moved onto it, and a fade back
                            // from black starts.
                            if (!fadeSequenceBegun)
                            {
                                fadeSequenceBegun = true;
                                HUDManager.Instance.StartFadeToBlack(1, 0);
                            }
                            else if (fadeSequenceBegun && HUDManager.Instance.IsFadedToBlack(0) && orbitCam == null)
                            {
                                // The orbit centres on the world's orbit start position, and its
                                // origin, radius and look offset vary on the timings set below.
                                orbitCam = new OrbitCamera(Vector3.Up, new Vector3(0, 0, 0), 
                                    world.OrbitCameraStartTransform.Translation, 
                                    new Vector3(0, 100, 0), 90, AvaGlide.COLLISION_SCALE);
                                orbitCam.OrbitOriginVariance = new Vector3(200, 0, 200);
                                orbitCam.OrbitOriginVarianceTime = new Vector3(20, 0, 30);
                                orbitCam.OrbitRadiusVariance = new Vector3(0, 200, 300);
                                orbitCam.OrbitRadiusVarianceTime = new Vector3(0, 25, 70);
                                orbitCam.LookOffsetVariance = new Vector3(0, 100, 0);
                                orbitCam.LookOffsetVarianceTime = new Vector3(0, 40, 0);
                                orbitCam.CalculateStartPosition();

                                orbitCam.CalculateProjectionMatrix(MathHelper.ToRadians(75), RenderManager.Instance.Graphics.GraphicsDevice.Viewport.AspectRatio,
                                    1, world.Weather.Environment.VisibleDistance);
                                
                                world.StopWindSounds();
                                SoundManager.Instance.StopAmbience();

                                CameraManager.Instance.CurrentCamera = orbitCam;
                                
                                world.StartWindSounds(orbitCam, null);
                                world.StartAmbientSounds();

                                // Commence a fade from black
                                HUDManager.Instance.StartFadeFromBlack(5, 0);
                            }
                        }

                        // In hot-seat play, every player except the last hands control of the next
                        // step to the next player's controller: A advances and X sets the extra
                        // flag.
                        if (!GamerManager.Instance.SinglePlayer)
                        {
                            // In a hot-seat game, the next player decides whether to advance or repeat

                            // The player using controller '0' is always the last player to have soared
                            if (GamerManager.Instance.CurrentPlayer < GamerManager.Instance.NumberOfPlayers - 1)
                            {
                                oldActionPressed = false;
                                oldExtraActionPressed = false;

                                if (InputManager.Instance.IsNewButtonPress(Buttons.A, (GamerManager.Instance.NextPlayerController)))
                                {
                                    oldActionPressed = true; // Advance to the next player
                                }
                                if (InputManager.Instance.IsNewButtonPress(Buttons.X, (GamerManager.Instance.NextPlayerController)))
                                {
                                    oldExtraActionPressed = true; // Repeat the challenge
                                }
                            }
                        }

                        // Backing out is the same as repeating the challenge
                        if (oldExtraActionPressed)
                        {
                            oldActionPressed = true;
                        }
                    }
                }

                // Pilot Animation
                pilot.World = pilotMatrix 
                            * Matrix.CreateFromYawPitchRoll(glider.Angles.Y, glider.Angles.X, glider.Angles.Z) 
                            * Matrix.CreateTranslation(glider.Position);
                    

                pilot.Update(gameTime, glider.NormalisedTargetAngles, glider.LeftHandPosition, glider.RightHandPosition,
                    glider.AirSpeed, glider.FlareMagnitude);

                // Captured before challenge.Update, so a change of current player during that call
                // can be detected afterwards.
                int startingPlayerIndex = GamerManager.Instance.CurrentPlayer;
                // The challenge updates only once TransitionPosition drops below 0.75, that is,
                // once the screen is mostly transitioned on.
                if (TransitionPosition < 0.75f) 
                {
                    challenge.Update(ControllingPlayer, gameTime,
                        glider.Velocity, glider.Transform, gliderPositionBeforeUpdate, glider.Body, oldActionPressed);
                }

                // Set the current player to the beginning of the list so we can continue where we left off, if the glider has crashed during the repeat recording
                if (GamerManager.Instance.CurrentPlayer >= GamerManager.Instance.NumberOfPlayers)
                {
                    GamerManager.Instance.CurrentPlayer = 0;
                    if (!oldExtraActionPressed)
                    {
                        if (!GamerManager.Instance.SinglePlayer)
                        {
                            UpdateHotSeatGhost(startingPlayerIndex);
                        }

                        hudUpdateInfo.ClearScores();
                        DoReset();

                        if (UpsellScreen.Instance == null && Guide.IsTrialMode)
                        {
                            UpsellScreen upsell = new UpsellScreen();
                            upsell.AllowContinue = true;
                            
                            ScreenManager.AddScreen(upsell, null);
                        }
                    }
                    else
                    {
                        MenuScreen ms = null;
                        MenuScreen challengeMenu = null;

                        // Returns through a loading screen to the main, level-select and
                        // event-select menus, over a background with a random world and weather.
                        ms = new LevelSelectMenuScreen(null);
                        challengeMenu = new EventSelectMenuScreen(WorldManager.Instance.World.WorldName, WorldManager.Instance.World.Weather.WeatherName);

                        string[] hintsAndTips = ChallengeManager.Instance.GetHintsAndTips(null);

                        LoadingScreen.Load(ScreenManager, true, hintsAndTips, initialControllingPlayer,
                            new BackgroundScreen(WorldManager.Instance.BackgroundWorldList[PseudoRandom.Next(WorldManager.Instance.BackgroundWorldList.Length)],
                                                WorldManager.Instance.WeatherList[PseudoRandom.Next(WorldManager.Instance.WeatherList.Length)], "Music_Menu1"),
                            new MainMenuScreen(), ms, challengeMenu);
                        
                        ExitScreen();

                        if (UpsellScreen.Instance == null && Guide.IsTrialMode)
                        {
                            UpsellScreen upsell = new UpsellScreen();
                            upsell.AllowContinue = true;

                            ScreenManager.AddScreen(upsell, null);
                        }
                        // Repeat ourselves, to avoid a half-second delay between confirming a dialog
                        // and regaining control of the glider
                        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                    }

                    return;
                }

                // This continues a recording if the player has crashed but has more players in the list
                // Also, the previous player selects 'repeat' when the most recent challenge is finished
                if (!GamerManager.Instance.SinglePlayer && startingPlayerIndex != GamerManager.Instance.CurrentPlayer)
                {
                    UpdateHotSeatGhost(startingPlayerIndex);

                    DoReset();
                    return;
                }

                // Once the orbit camera is active, the world updates without the glider.
                if (orbitCam == null)
                {
                    world.Update(gameTime, CameraManager.Instance.CurrentCamera.Position, glider);
                }
                else
                {
                    world.Update(gameTime, CameraManager.Instance.CurrentCamera.Position, null);
                }

                world.UpdateParticles(gameTime, CameraManager.Instance.CurrentCameras);
                glider.UpdateParticles(gameTime);

                UpdateHUD(gameTime);
            }
            else
            {
                // An inactive or covered screen stops vibration but keeps the weather running
                // around the current camera.
                InputManager.Instance.StopVibrations();
                world.Weather.Update(gameTime, CameraManager.Instance.CurrentCamera.Position);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// The pause screen is removed and added back, so exactly one copy is on the stack, and is
        /// then told to reset without being shown as a pause menu.
        /// </summary>
        private void DoReset()
        {
            ScreenManager.RemoveScreen(pauseScreen);
            ScreenManager.AddScreen(pauseScreen, ControllingPlayer);

            // Stop wind sounds if they were created in orbitCam mode
            if (orbitCam != null)
            {
                world.StopWindSounds();
                SoundManager.Instance.StopAmbience();
            }

            pauseScreen.DoResetScreen(ControllingPlayer, false);
        }

        /// <summary>
        /// The candidate score is the previous player's score plus bonus. The first call builds the
        /// ghost from the current recording; later calls replace the recording only on a strictly
        /// higher score, so scores of 1200 then 1200 keep the first ghost.
        /// </summary>
        private void UpdateHotSeatGhost(int previousPlayer)
        {
            long bestScore = hudUpdateInfo.multiPlayerScores[previousPlayer] + hudUpdateInfo.multiPlayerBonusScores[previousPlayer];

            if (ghost == null)
            {
                ghost = new GhostGlider(challenge.Recording);
                ghost.LoadRenderContent(content);
                hotSeatHighestScore = bestScore;

                return;
            }

            if (bestScore > hotSeatHighestScore)
            {
                ghost.SetRecording(challenge.Recording);

                hotSeatHighestScore = bestScore;
            }
        }

        protected void UpdateHUD(GameTime gameTime)
        {
            // Speeds and altitudes are divided by 4 and speeds are also multiplied by 3.6; for
            // example an airspeed of 40 gives 40 / 4 * 3.6 = 36.
            hudUpdateInfo.gliderSpeed = (int)((glider.AirSpeed) / 4 * 3.6);
            hudUpdateInfo.terminalSpeed = (int)((glider.TerminalSpeed) / 4 * 3.6);
            hudUpdateInfo.stalling = glider.Stalling;
            // Sea altitude is floored at 0 while ground altitude is not; for example a
            // TrueAltitude of 800 shows as 200.
            hudUpdateInfo.gliderAltitudeSea = (int)Math.Max(0, (glider.TrueAltitude / 4));
            hudUpdateInfo.gliderAltitudeGround = (int)(glider.AbsoluteAltitude / 4);
            
            // Positive only when the glider is closer than a portion of 1 to a thermal centre;
            // otherwise the compass angle is reset to 0.
            hudUpdateInfo.thermalIntensity = 1.0f - glider.PortionToThermalCentre;

            // When there is more than one thermal, it is possible that you'll find yourself right inside a thermal and
            // the nearest thermal will be quite far away. The compass will be pointing in the right direction
            // but really be off to the side at high altitude
            
            if (hudUpdateInfo.thermalIntensity > 0)
            {
                Vector2 screenPos = Vector2.Zero;

                // The thermal centre's 2D X and Y become world X and Z, and the point is placed 50
                // units above the glider.
                Vector3 worldPos = new Vector3(glider.NearestThermalCentre.X, glider.Position.Y + 50, glider.NearestThermalCentre.Y);

                BaseCamera cam = CameraManager.Instance.CurrentCamera;
                float oldAngle = hudUpdateInfo.thermalCentreAngle;
                float angle;
                cam.WorldToScreen(worldPos, out screenPos, out angle);

                // Angle is away from the -y axis and clockwise, on a LH system
                if (angle > MathHelper.ToRadians(45))
                {
                    angle = MathHelper.ToRadians(45);
                }
                else if (angle < MathHelper.ToRadians(-45))
                {
                    angle = MathHelper.ToRadians(-45);
                }

                float amt = angle - oldAngle;
                if (amt > MathHelper.ToRadians(11.25f))
                {
                    amt = MathHelper.ToRadians(11.25f);
                }
                else if (amt < MathHelper.ToRadians(-11.25f))
                {
                    amt = MathHelper.ToRadians(-11.25f);
                }

                hudUpdateInfo.thermalCentreAngle = oldAngle + amt;
            }
            else
            {
                hudUpdateInfo.thermalCentreAngle = 0;
            }

            // Both toggles are cleared every frame before the challenge fills in the HUD info.
            hudUpdateInfo.toggleFlightInfo = false;
            hudUpdateInfo.toggleTargetScores = false;

            float leftTrigger = 0.0f;
            leftTrigger = InputManager.Instance.CurrentGamePadStates[(int)glider.Player].Triggers.Left;

            // Toggle mode flips the compass on a press; otherwise the compass alpha follows the
            // left trigger, except during the pre-game pause.
            if (StorageManager.Instance.PlayerSettings[(int)glider.Player].toggleCompass > 0)
            {
                UpdateCompassToggleFromGamepad((int)glider.Player, leftTrigger, hudUpdateInfo);
            }
            else
            {
                if (leftTrigger > 0.001f && hudUpdateInfo.preGamePauseTime <= 0)
                {
                    hudUpdateInfo.compassAlpha = leftTrigger;
                }
                else
                {
                    hudUpdateInfo.compassAlpha = 0.0f;
                }
            }


            // The challenge fills in its targets and scores, projected through the current camera
            // into viewport pixels.
            challenge.UpdateHUDInfo(hudUpdateInfo, CameraManager.Instance.CurrentCamera,
                CameraManager.Instance.CurrentCamera.Projection, HUDManager.Instance.Graphics.Viewport.Width,
                HUDManager.Instance.Graphics.Viewport.Height);

            // Scale and move distance info back into the range of the avaglide scale
            for (int i = 0; i < hudUpdateInfo.nearestTargetDistance.Length; i++)
            {
                hudUpdateInfo.nearestTargetDistance[i] /= 4;
            }

            HUDManager.Instance.Update(gameTime, hudUpdateInfo);
        }

        /// <summary>
        /// Only a rising edge across 0.5 toggles the compass between 2 and 0: a trigger going from
        /// 0.4 to 0.7 toggles it, but one going from 0.7 to 0.9 does not.
        /// </summary>
        private void UpdateCompassToggleFromGamepad(int player, float leftTrigger, HUDUpdateInfo hudUpdateInfo)
        {
            const float threshold = 0.5f;

            float oldLeftTrigger = InputManager.Instance.LastGamePadStates[player].Triggers.Left;

            if (hudUpdateInfo.compassAlpha == 2)
            {
                if (leftTrigger > threshold && oldLeftTrigger <= threshold)
                {
                    hudUpdateInfo.compassAlpha = 0;
                }
            }
            else
            {
                if (leftTrigger > threshold && oldLeftTrigger <= threshold)
                {
                    hudUpdateInfo.compassAlpha = 2;
                }
            }
        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputManager input)
        {
            // ControllingPlayer has to be set, because its Value is read directly.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            PlayerIndex i = ControllingPlayer.Value;

            // Look up inputs for the active player profile.
            GamePadState gamePadState = input.CurrentGamePadStates[(int)i];

            

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected && input.GamePadWasConnected[(int)i]; 
            // IsPauseGame overwrites i with the player who paused. A controller that was connected
            // earlier and is now disconnected also pauses the game, while one that was never
            // connected does not.
            if (input.IsPauseGame(ControllingPlayer, out i) || gamePadDisconnected)
            {
                if (!IsExiting)
                {
                    // The pause screen is removed before it is prepared and added, so repeated
                    // pauses never stack it twice.
                    ScreenManager.RemoveScreen(pauseScreen);
                    pauseScreen.PrepareToShow();
                    ScreenManager.AddScreen(pauseScreen, ControllingPlayer);
                }
            }
            else if (!IsExiting)
            {
                // Back toggles HUD drawing only when it was pressed on the controlling player's
                // controller.
                PlayerIndex receivedPlayer = new PlayerIndex();
                if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out receivedPlayer))
                {
                    if (ControllingPlayer == receivedPlayer)
                    {
                        hudUpdateInfo.drawHUD = !hudUpdateInfo.drawHUD;
                    }
                }
            }
        }


        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // This gameplay screen has its own render loop
            WorldManager.Instance.Draw(gameTime);

            // The HUD is skipped while the drawHUD toggle is off, and the world still draws.
            if (hudUpdateInfo.drawHUD)
            {
                HUDManager.Instance.Draw(gameTime);
            }

            // If the game is transitioning on or off, fade it out to black.
            if (base.TransitionPosition > 0)
            {
                // The alpha is the byte inverse of TransitionAlpha: fully on at 255 gives 0, that
                // is, no fade.
                ScreenManager.FadeBackBufferToBlack(255 - base.TransitionAlpha);
            }
        }

        /// <summary>
        /// Set in LoadContent as RenderManager's non-Sunburn draw callback. It draws the ghost, if
        /// any, and then the current world's thermals with the view and projection passed in.
        /// </summary>
        public void DrawNonSunburnObjects(Matrix view, Matrix projection)
        {
            if (ghost != null)
            {
                ghost.Draw(view, projection);
            }
            if (WorldManager.Instance.World != null)
            {
                WorldManager.Instance.World.DrawThermals(view, projection);
            }
        }
        #endregion
    }
}
