/*
 * Runs the game loop for a 3D gliding game. The constructor fixes a 30 Hz step and a 1280x720 back
 * buffer. Initialize builds the renderer preferences, the splash components, the sprite batch and
 * the screen manager, and base.Initialize then reaches LoadContent, which loads sound, worlds,
 * challenges, HUD assets and the starting orbit camera. The shared splashing flag ties Draw to
 * Update: Draw plays three splash stages in turn and only then clears the flag, and until then
 * Update skips the storage, screen, sound and render managers. Separately, Update queues the
 * background and title screens and creates the ghost highscore component a quarter second into
 * game time, and re-sends its event data if a trial ends. Event names, medal lists, seeded scores
 * and default ghosts are built in that order, because each step reads the previous one's output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

using Fentato.Engine;

using AvaGlide.Gameplay;
using DPSF.ParticleSystems;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using AvaGlide.HUD;


namespace AvaGlide
{ 
    /*
     * A 3D scene environment and gliding game. Main Game object for AvaGlide game.
     **/
    public class AvaGlide : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Used both as Content.RootDirectory and as the root passed to SoundManager.LoadContent,
        /// and CreateDefaultGhosts builds ghost file paths under Content.RootDirectory, so changing
        /// this value moves all three together.
        /// </summary>
        public static readonly string ContentRootDirectory = "Content";
        /// <summary>
        /// Kept as the reciprocal of INV_COLLISION_SCALE (1/5 against 5). Both are mutable statics,
        /// so assigning one without the other breaks that pairing. LoadContent passes this value to
        /// the starting OrbitCamera.
        /// </summary>
        public static float COLLISION_SCALE = 1.0f / 5.0f;
        public static float INV_COLLISION_SCALE = 5.0f;
        /// <summary>
        /// Starts false, but the constructor sets it to true. Initialize reads it to pick the
        /// splash scale, position and time (all 0 when false) and the ShowDuringDevelopment flag of
        /// the splash component.
        /// </summary>
        private static bool showSplashScreens = false;

        /// <summary>
        /// A compile-time constant, so code in other assemblies that reads it has the value 4 built
        /// in when that code is compiled.
        /// </summary>
        public const float GLIDER_SCALE = 4.0f;
        /// <summary>
        /// Wall-clock start time taken in the constructor. Update compares DateTime.Now against it
        /// rather than game time, so the upsell delay counts real seconds even when game time runs
        /// slower than real time.
        /// </summary>
        private DateTime realTimeStartOfGame;

        GraphicsDeviceManager graphics;                         // Graphics Device (and thus vid mode).
        SpriteBatch spriteBatch;                                // Batched sprite handler. For rendering "2D" objects (fonts, text)

        /// <summary>
        /// Set true in Initialize and cleared only at the end of Draw's splash sequence. While it
        /// is true, Update still updates input and game components, but not the storage, screen,
        /// sound or render managers.
        /// </summary>
        private bool splashing;                                 // Show splash screen?
        private SplashScreen fentatoSplash;                       // Developer logo splash effect
        private SplashScreen jitterSplash;                      // Physics engine logo splash effect
        private SplashScreenGameComponent splashScreenGameComponent; // Sunburn Splash effect
        /// <summary>
        /// Created in Initialize as a square cube target whose size comes from shadowMapSizePow2
        /// (512 at that point) and handed to WorldManager in LoadContent. UnloadContent unloads it
        /// right after the RenderManager.
        /// </summary>
        private RenderTargetHelper reflectionTarget;            // Sunburn Reflection Rendering Target

        /// <summary>
        /// Created in Initialize and given the background and title screens by Update. Draw renders
        /// it only after the splash sequence has ended.
        /// </summary>
        ScreenManager screenManager;                            // Menu management wrapper.

        /// <summary>
        /// Built in InitHighscoreComponent and passed to the ghost highscore component together
        /// with the PlayerMatch session type.
        /// </summary>
        private NetworkSessionProperties identifyAvaGlideProperties;        // Session properties identifying this title
        /// <summary>
        /// Stays null until Update first sees more than 0.25 seconds of game time. Update's null
        /// test on it is what makes the title screens and the highscore setup happen exactly once.
        /// </summary>
        private GhostHighscoreComponent highscoreComponent;                 // Highscore and ghost handling
        /// <summary>
        /// Captures Guide.IsTrialMode when the highscore component is created. If it is true and
        /// the trial later ends, Update re-sends the event data once and clears this flag.
        /// </summary>
        private bool initialisedHighScoreComponentInTrialMode;              // Highscores were set up while in trial mode

        /// <summary>
        /// Read by PrepareDeviceSettings to choose 2 samples instead of 4, and passed to
        /// RenderManager.Initialize as the HDR choice.
        /// </summary>
        bool useHDR = true;                                     // Use high-dynamic range rendering?

        /// <summary>
        /// Whether the device is first asked for with multisampling. Cleared where the display offers
        /// no multisampled device (such as Xvfb), so the game can be run again without it.
        /// </summary>
        public static bool MultiSampling = true;

        /** Game Constructor **/
        public AvaGlide()
        {
            // Recorded before anything else, so the upsell timer in Update measures from the
            // moment the game object is constructed.
            realTimeStartOfGame = DateTime.Now;
            // Overrides the static default of false, so Initialize sets up the logo splashes with
            // a 0.15 scale, a 0.15 position and 4 seconds of time.
            showSplashScreens = true;

            // A fixed step of 1/30 second per Update. FakeGhostForScore uses the same rate of 30
            // per second to turn a duration into a breadcrumb count.
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 30);
            // Asks the string manager to allocate integer strings for the whole range 0 to 99999,
            // before any screen or HUD object exists.
            StringManager.Instance.AllocateIntegerStrings(0, 99999);

            // Create Graphics devices and manager objects.
            graphics = new GraphicsDeviceManager(this)
            {
                PreferMultiSampling = MultiSampling,
                PreferredBackBufferWidth = 1280,
                PreferredBackBufferHeight = 720,
                IsFullScreen = false,
                SynchronizeWithVerticalRetrace = true,
                PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8
            };

            // Must be set before any Content.Load call, because Initialize, LoadContent and the
            // static HUD loaders all load through this ContentManager.
            Content.RootDirectory = ContentRootDirectory;
        }

        /** Set up 3d graphics environment **/
        void PrepareDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // The handler edits the presentation parameters the device is about to be created or
            // reset with, so its changes apply to that device and not to the one in use now.
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;

            // PreserveContents keeps a render target's contents when it is set again, instead of
            // letting the device discard them.
            pp.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            // Four samples are the default, and the HDR branch below can lower the count. With
            // useHDR at its default of true, the device ends up with 2.
            pp.MultiSampleCount = 4;
			
            // The HDR check runs after the count of 4 is set, so it always gets the last word on
            // the sample count.
            if (useHDR)
            {
                pp.MultiSampleCount = 2;    // Not compatible with FP formats
            }
        }


        /** Load graphics settings, content, init game world.
         */
        protected override void Initialize()
        {
            //
            // Pre-Initialization
            StorageManager.CreateInstance(Components);

            //
            // Renderer settings
            int shadowMapSizePow2 = 128;
            // Passed later to RenderTargetHelper when the reflection cube is built, and it stays 0
            // throughout this method.
            int shadowCasters = 0;
            // Assigned Medium again below, before RenderManager.Initialize reads it, so changing
            // only this line has no effect.
            DetailPreference detail = DetailPreference.Medium;

            // Two preference sets are built and both are handed to RenderManager.ApplyPreferences.
            // The Xbox 360 set asks for more than the Windows set: medium effects, high
            // post-processing, anisotropy 4 and shadow quality 2, against low detail everywhere,
            // anisotropy 2 and shadow quality 1.
            SynapseGaming.LightingSystem.Core.SystemPreferences prefsXbox360 = new SynapseGaming.LightingSystem.Core.SystemPreferences();
            SynapseGaming.LightingSystem.Core.SystemPreferences prefsWindows = null;

            // XBox 360 Preferences Package
            prefsXbox360.EffectDetail = DetailPreference.Medium;
            prefsXbox360.MaxAnisotropy = 4;
            prefsXbox360.PostProcessingDetail = DetailPreference.High;
            prefsXbox360.ShadowDetail = DetailPreference.Medium;
            prefsXbox360.ShadowQuality = 2.0f;
            prefsXbox360.LightingDetail = DetailPreference.Medium;
            prefsXbox360.TextureSampling = SamplingPreference.Anisotropic;

            // Windows Preferences Package
            prefsWindows = new SynapseGaming.LightingSystem.Core.SystemPreferences();
            // The Windows set keeps anisotropic sampling like the Xbox 360 set, but lowers every
            // detail level to Low.
            prefsWindows.EffectDetail = DetailPreference.Low;
            prefsWindows.MaxAnisotropy = 2;
            prefsWindows.PostProcessingDetail = DetailPreference.Low;
            prefsWindows.ShadowDetail = DetailPreference.Low;
            prefsWindows.ShadowQuality = 1.0f;
            prefsWindows.LightingDetail = DetailPreference.Low;
            prefsWindows.TextureSampling = SamplingPreference.Anisotropic;

            detail = DetailPreference.Medium;
            // This 512 sizes each face of the reflection cube and is also passed to
            // RenderManager.Initialize. The 128 assigned above is overwritten here before anything
            // reads it.
            shadowMapSizePow2 = 512;
            shadowCasters = 0;
                // Sets the multisampling preference and 1280x720 on the manager again, whatever
                // the constructor chose. The display check below may still lower the size. The
                // PrepareDeviceSettings handler is attached before ApplyChanges, so the settings
                // applied by that call pass through it.
                graphics.PreferMultiSampling = true;
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;

            // Call callback to make sure settings work with window size changes.
            graphics.PreparingDeviceSettings += new System.EventHandler<Microsoft.Xna.Framework.PreparingDeviceSettingsEventArgs>(PrepareDeviceSettings);

            // Adapt to available resolution in Windows
            if (graphics.GraphicsDevice.DisplayMode.Width <= 800)
            {
                // A display mode 800 pixels wide or narrower drops the back buffer to 800x600. For
                // example, a 1024-wide mode keeps 1280x720, while an 800-wide mode switches to
                // 800x600.
                graphics.PreferredBackBufferWidth = 800;
                graphics.PreferredBackBufferHeight = 600;
            }

            // Apply graphics settings.
            graphics.ApplyChanges();


            //
            // Create splash screen
            splashing = true;
            // Added invisible. Draw shows it only after the first logo splash reports
            // BeenSplashed, and removes it once DisplayComplete becomes true.
            splashScreenGameComponent = new SplashScreenGameComponent(this);
            splashScreenGameComponent.ShowDuringDevelopment = showSplashScreens;
            splashScreenGameComponent.Visible = false;
            Components.Add(splashScreenGameComponent);

            // Scale, position and time stay zero unless showSplashScreens is set. In that case
            // both logo splashes use 0.15, 0.15 and 4.
            float scale = 0.0f;
            float pos = 0.0f;
            float time = 0.0f;

            if (showSplashScreens)
            {
                scale = 0.15f;
                pos = 0.15f;
                time = 4.0f;
            }
            // First of Draw's three splash stages. It stays hidden until Draw turns it on, and is
            // removed and set to null once BeenSplashed is true.
            fentatoSplash = new SplashScreen(this, "Textures/FE/FentatoLogo700", scale, pos, time, 1.0f, true);
            fentatoSplash.Visible = false;
            Components.Add(fentatoSplash);

            // Third splash stage, shown only after the SplashScreenGameComponent finishes. It uses
            // the same scale, position and time as the first logo.
            jitterSplash = new SplashScreen(this, "Textures/FE/JitterLogo", scale, pos, time, 1.0f, true);
            jitterSplash.Visible = false;
            Components.Add(jitterSplash);


            // Some basic systems...
            spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

            // Register spriteBatch as a service, so that our ScreensManager object can use it.
            Services.AddService(typeof(SpriteBatch), spriteBatch);

            // Initialize Sunburn settings
            RenderManager.Instance.Initialize(this, Services, graphics, detail, useHDR, shadowMapSizePow2);
			// Called after RenderManager.Initialize, which has already received the device
			// manager, the Medium detail level, the HDR flag and the 512 shadow map size.
			RenderManager.Instance.ApplyPreferences(prefsXbox360, prefsWindows);

            // Reflective environments (skybox, etc)
            reflectionTarget = new RenderTargetHelper(RenderTargetHelper.TargetType.ReflectionCube, shadowMapSizePow2, shadowMapSizePow2, false, SurfaceFormat.Color, shadowCasters, RenderTargetUsage.PlatformContents);
            // The reflection cube gets its own, lower preference set: no anisotropy, bilinear
            // sampling, and ultra-low post-processing, shadow and lighting detail. Only this one
            // set is built for it, and it is applied to the reflection target alone, not to
            // RenderManager.
            SynapseGaming.LightingSystem.Core.SystemPreferences reflectionPrefsXbox360 = new SynapseGaming.LightingSystem.Core.SystemPreferences();
            reflectionPrefsXbox360.EffectDetail = DetailPreference.Low;
            reflectionPrefsXbox360.MaxAnisotropy = 0;
            reflectionPrefsXbox360.PostProcessingDetail = DetailPreference.UltraLow;
            reflectionPrefsXbox360.ShadowDetail = DetailPreference.UltraLow;
            reflectionPrefsXbox360.ShadowQuality = 0.0f;    // NA
            reflectionPrefsXbox360.LightingDetail = DetailPreference.UltraLow;
            reflectionPrefsXbox360.TextureSampling = SamplingPreference.Bilinear;
            reflectionTarget.ApplyPreferences(reflectionPrefsXbox360);

            //
            // Initialize other game components.
            //

            // Gamer Services: ie guide/multiplayer.
            GamerServicesComponent gamerServices = new GamerServicesComponent( this );
            // Gamer services back the Guide.IsTrialMode checks that Update makes every frame, so
            // this component must be in Components before those checks run.
            Components.Add( gamerServices );

            //
            // Initialize the main menu handler. We could theoretically add or remove "ScreenMgr"s for in-game too, but this is MUCH easier if it uses the same handler.
            screenManager = new ScreenManager( this );
            // Loads the screen manager's content directly, before base.Initialize runs
            // LoadContent, so the manager is ready before the first Update adds screens to it.
            screenManager.LoadContent();
            //

            base.Initialize();
        }

        /** Load game content **/
        protected override void LoadContent()
        {
            // Load sounds
            SoundManager.Instance.LoadContent(AvaGlide.ContentRootDirectory, "AvaGlide2");
            // 3D audio and the two variable thresholds are set only after the sound data has been
            // loaded from the content root above. The numbers are passed to SoundManager as they
            // stand.
            SoundManager.Instance.Initialise3DAudio(28, 3);
            SoundManager.Instance.ChangeSpeedVariableThreshold = 6;
            SoundManager.Instance.ChangeAmbientVariableThreshold = 75;
            

            // Load models, sprite sheets, etc
            ParticleTextures.LoadTextures(Content);
            // WorldManager receives the reflection target built in Initialize. That target already
            // exists here, because Initialize sets it before its own call to base.Initialize,
            // which is what reaches LoadContent.
            WorldManager.Instance.Initialize( this, reflectionTarget );
            // WorldManager and ChallengeManager are initialised here, before Update can reach
            // InitHighscoreComponent. That method's CreateEventList reads their world and
            // challenge lists.
            ChallengeManager.Instance.Initialize( this );
            HUDManager.Instance.Initialize( this );


            // Becomes the current camera. Once splashing ends, Update copies CameraManager's
            // current camera into RenderManager every frame, and the last splash frame passes it
            // to the world's wind sounds.
            BaseCamera camera = new OrbitCamera(Vector3.Up, Vector3.Zero, Vector3.UnitZ, Vector3.Zero, 90, COLLISION_SCALE);
            CameraManager.Instance.CurrentCamera = camera;
            
            // Static Content (to be made non-static, eventually)
            MessageBoxScreen.LoadStaticContent(Content);
            // These HUD classes load their assets through static LoadContent methods from the
            // game's shared ContentManager, right after the message box screen's static content.
            HUDBaseText.LoadContent(Content);
            HUDIcon.LoadContent(Content);
            HUDPanelBackground.LoadContent(Content);
            HUDCompass.LoadContent(Content);
            HUDPostGame.LoadContent(Content);
            HUDRespawnCountdown.LoadContent(Content);

            // base.LoadContent runs last, after every manager and static asset above is loaded.
            base.LoadContent();
        }

        /** Unload game content **/
        protected override void UnloadContent()
        {
            // Save highscores on exit
            HighscoreComponent.Instance.GameExiting();

            // Runs after the highscore save above, which happens while worlds and challenges are
            // still loaded. RenderManager is unloaded before the reflection target, and both
            // before the world and challenge managers.
            RenderManager.Instance.Unload();
            reflectionTarget.Unload();   // Clean-up
            
            // Unload models, sprite sheets, etc
            WorldManager.Instance.Unload();
            ChallengeManager.Instance.Unload();

            base.UnloadContent();
        }

        /** Update game **/
        protected override void Update(GameTime gameTime)
        {
            // Update input info
            InputManager.Instance.Update(gameTime);

            // Update game engine stuff (sounds, input, screens)
            if (!splashing)
            {
                // Storage, screens, sound and rendering update only after Draw has ended the
                // splash sequence. Input is updated above on every frame regardless.
                StorageManager.Instance.Update();
                screenManager.Update(gameTime);
                //
                // Update audio stuff
                SoundManager.Instance.Update(gameTime);
                //

                // Update rendering (particles, etc)
                RenderManager.Instance.Camera = CameraManager.Instance.CurrentCamera;
                // The current camera is copied into RenderManager just before its update, so a
                // camera swapped in CameraManager is used by this same update.
                RenderManager.Instance.Update(gameTime);
            }
            
            // Runs even while splashing, so everything added to Components, including the splash
            // components, is updated during the splash sequence too.
            base.Update(gameTime);


            // Not gated by splashing. A quarter second into game time, the background and title
            // screens are queued and the highscore component is created, even if splashes are
            // still showing. The screen manager neither updates nor draws them until splashing
            // ends.
            if (highscoreComponent == null)
            {
                // Measured in game time, not wall-clock time. With the fixed 1/30 second step,
                // this is reached after about eight ticks.
                if (gameTime.TotalGameTime.TotalSeconds > 0.25)
                {
                    // The background screen gets a random world from BackgroundWorldList and a
                    // random weather from WeatherList, with each array's length passed as the
                    // bound to PseudoRandom.Next. The title screen is added right after it.
                    screenManager.AddScreen(new BackgroundScreen(WorldManager.Instance.BackgroundWorldList[PseudoRandom.Next(WorldManager.Instance.BackgroundWorldList.Length)], WorldManager.Instance.WeatherList[PseudoRandom.Next(WorldManager.Instance.WeatherList.Length)], null), null);
                    screenManager.AddScreen(new TitleScreen(), null);


                    // Start downloading highscore information.
                    InitHighscoreComponent();

                    // Remembers whether setup happened during a trial, so the else branch can
                    // later notice that the trial has ended.
                    initialisedHighScoreComponentInTrialMode = Guide.IsTrialMode;
                } 
            } else
            {
                // Runs once after a trial ends, because the flag is cleared at the end of the
                // branch. A fresh dictionary is needed because CreateEventList adds every medal
                // key with Add, which throws on a key that is already present.
                if (highscoreComponent != null && initialisedHighScoreComponentInTrialMode && !Guide.IsTrialMode)
                {
                    // we are out of Trial mode! Make sure to do the proper initialisation
                    Dictionary<string, List<int>> medalDictionary = new Dictionary<string, List<int>>();
                    // Same build order as InitHighscoreComponent: event names first, then default
                    // scores for those names, then default ghosts looked up from those scores.
                    string[] eventList = CreateEventList(medalDictionary);
                    List<Highscore> defaultScores = CreateDefaultScores(eventList);
                    List<Ghost> defaultGhosts = CreateDefaultGhosts(defaultScores);
                    
                    // Replaces the existing component's event data with the freshly built lists,
                    // so the same highscore component instance is kept across the change out of
                    // trial mode.
                    highscoreComponent.SetEventList(eventList, medalDictionary, defaultScores, defaultGhosts);
                    initialisedHighScoreComponentInTrialMode = false;
                }
            }

            // Wall-clock seconds since construction. For example, with TIME_TO_SHOW at 60, the
            // upsell is queued on the first update after 60 real seconds of a trial.
            TimeSpan diff = DateTime.Now.Subtract(realTimeStartOfGame);
            // Checked on every update. The Instance test keeps a second upsell from being queued
            // while UpsellScreen.Instance is set.
            if (Guide.IsTrialMode && diff.TotalSeconds > UpsellScreen.TIME_TO_SHOW && UpsellScreen.Instance == null)
            {
                UpsellScreen upsell = new UpsellScreen();
                upsell.AllowContinue = false;
                screenManager.AddScreen(upsell, null);
            }
        }

        /// <summary>
        /// Called once from Update. It builds the event list, medal lists, default scores and
        /// default ghosts in dependency order, creates and adds the ghost highscore component, and
        /// then turns off Enabled on the shared HighscoreComponent.Instance.
        /// </summary>
        private void InitHighscoreComponent()
        {
            // Create some network session properties.  These will be used to identify
            // which multiplayer game titles are actually AvaGlide and efficiently filter
            // the results for those AvaGlide sessions only.  We do this is order to
            // reduce the amount of data the service needs to transmit to identify the
            // results that we are actually interest on on the local 360.
            identifyAvaGlideProperties = new NetworkSessionProperties();
            identifyAvaGlideProperties[0] = -789382827;
            identifyAvaGlideProperties[0] = -628283990;

            // A new dictionary on each call, because CreateEventList adds its medal keys with Add,
            // which would throw if it were given a dictionary it had already filled.
            Dictionary<string, List<int>> medalDictionary = new Dictionary<string, List<int>>();
            string[] eventList = CreateEventList(medalDictionary);
            List<Highscore> defaultScores = CreateDefaultScores(eventList);
            List<Ghost> defaultGhosts = CreateDefaultGhosts(defaultScores);

            // Member variables in Highscore component instantiated here will persist between
            // new game sessions
            NetworkSessionType networkSessionTypes = NetworkSessionType.PlayerMatch;
            // Both static limits are set before the component is constructed: 100 for the
            // aggregate count and 10 for the ghosts per event.
            HighscoreComponent.MaxAggregateCountPerEvent = 100;
            GhostHighscoreComponent.MaxGhostsPerEvent = 10;
            // The last two arguments, 0 and long.MaxValue - 1, are passed as they stand, after the
            // session type, the identifying properties and all the event and default data.
            highscoreComponent = new GhostHighscoreComponent(this, networkSessionTypes, identifyAvaGlideProperties, eventList, medalDictionary, defaultScores, defaultGhosts, 0, long.MaxValue - 1);
            Components.Add(highscoreComponent);

            // disable the HighscoreComponent()
            HighscoreComponent.Instance.Enabled = false;
        }

        /// <summary>
        /// Returns a list of the same length and order as defaultScores, so the ghost at index k
        /// belongs to score k. A null input returns null. A null score, a missing file or a ghost
        /// with no CompressedGhost each leave a null entry in its slot.
        /// </summary>
        private List<Ghost> CreateDefaultGhosts(List<Highscore> defaultScores)
        {
            if (defaultScores == null)
            {
                return null;
            }

            List<Ghost> defaultGhosts = new List<Ghost>(defaultScores.Count);

            foreach (Highscore score in defaultScores)
            {
                if (score == null)
                {
                    defaultGhosts.Add(null);
                    continue;
                }

                // The path joins the content root, the DefaultGhosts folder, the gamer and event
                // names, and .dat. With the default root, gamer G and event E give
                // Content/DefaultGhosts/G_E.dat.
                string filename = Content.RootDirectory + "/DefaultGhosts/" + score.Gamer + "_" + score.EventName + ".dat";

                // A missing file is not an error: control falls through to the null added at the
                // end of the loop body.
                if (File.Exists(filename))
                {
                    // Opened read-only. The using block disposes the stream once the Ghost has
                    // been constructed from it and checked.
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        Ghost ghost = new Ghost(fs);

                        // Make sure the ghost decompressed.
                        if (ghost.CompressedGhost == null)
                        {
                            defaultGhosts.Add(null);
                        }
                        else
                        {
                            defaultGhosts.Add(ghost);
                        }
                    }
                    // Skips the final null add, because this score already got its one entry in
                    // the branch above.
                    continue;
                }
                defaultGhosts.Add(null);
            }

            return defaultGhosts;
        }
        /// <summary>
        /// Builds a random ghost recording and returns it compressed. The breadcrumbs run in a
        /// straight line from (0, 500, 0) toward one of eight points 1000 units out at the same
        /// height, each with a random orientation and a small positional jitter.
        /// </summary>
        public byte[] FakeGhostForScore(Highscore highScore)
        {
            // The duration lies between 30 and 400 seconds if PseudoRandom.Next keeps to its
            // bounds. The 30-second floor gives at least 900 crumbs, so the interp division below
            // never divides by zero.
            float time = PseudoRandom.Next(30.0f, 400.0f);
            // Thirty crumbs per second, matching the game's fixed update rate. The int cast
            // truncates: 100.5 seconds gives 3015 crumbs, and 33.34 seconds gives 1000.
            int length = (int)(time * 30);

            // Create breadcrumbs, spiraling in from one corner to
            // the other.

            GhostRecording gr = new GhostRecording(time);

            Vector3 posStart = new Vector3(0, 500, 0);
            Vector3 posEnd = posStart;
            // Picks the end point around the start. The cases set X, Z or both to ±1000 and leave
            // Y at 500, and the default case, taken for 7 or any other value, ends at (-1000, 500,
            // -1000).
            int corner = PseudoRandom.Next(0, 8);
            switch (corner)
            {
                case 0:
                    posEnd.X = -1000;
                    break;
                case 1:
                    posEnd.X = -1000;
                    posEnd.Z = 1000;
                    break;
                case 2:
                    posEnd.Z = 1000;
                    break;
                case 3:
                    posEnd.X = 1000;
                    posEnd.Z = 1000;
                    break;
                case 4:
                    posEnd.X = 1000;
                    break;
                case 5:
                    posEnd.X = 1000;
                    posEnd.Z = -1000;
                    break;
                case 6:
                    posEnd.Z = -1000;
                    break;
                default:
                    posEnd.X = -1000;
                    posEnd.Z = -1000;
                    break;
            }
            for (int i = 0; i < length; i++)
            {
                // interp runs from 0 up to (length-1)/length, so the last crumb stops just short
                // of posEnd. For length 3000, crumb 1500 sits at the midpoint before jitter:
                // (-500, 500, 0) when the end is (-1000, 500, 0).
                float interp = (float)i / length;
                Matrix crumb = Matrix.Identity;
                // Each crumb gets its own random yaw, pitch and roll, each between -π/2 and π/2,
                // so the orientation does not follow the direction of travel.
                Quaternion rot = Quaternion.CreateFromYawPitchRoll(
                    PseudoRandom.Next(-(float)Math.PI / 2, (float)Math.PI / 2),
                    PseudoRandom.Next(-(float)Math.PI / 2, (float)Math.PI / 2),
                    PseudoRandom.Next(-(float)Math.PI / 2, (float)Math.PI / 2));
                    // Multiplying Identity by the rotation leaves just the rotation. The
                    // translation is then written into that matrix, so the position itself is not
                    // rotated.
                    crumb = crumb * Matrix.CreateFromQuaternion(rot);
                    crumb.Translation = Vector3.Lerp(posStart, posEnd, interp);
                    // Adds up to ±5 units of jitter on each axis on top of the interpolated point.
                    crumb.Translation += new Vector3(
                    PseudoRandom.Next(-5f, 5f),
                    PseudoRandom.Next(-5f, 5f),
                    PseudoRandom.Next(-5f, 5f));
                    gr.Add(crumb);
            }
            // Returns the recording's compressed bytes, not the GhostRecording object.
            return gr.Compress();
        }

        /// <summary>
        /// Fills medalScores as a side effect and returns the event names. The dictionary must be
        /// new, or at least free of these keys, because each key is added with Add.
        /// </summary>
        private string[] CreateEventList(Dictionary<string, List<int>> medalScores)
        {
            string[] allWorlds = WorldManager.Instance.WorldList;
            string[] allChallenges = ChallengeManager.Instance.FullChallengeList;

            // One name per challenge and world pair. For example, 3 challenges and 2 worlds give 6
            // names, and an empty list of either gives an empty array.
            string[] eventList = new string[allWorlds.Length * allChallenges.Length];

            for (int j = 0; j < allChallenges.Length; j++)
            {
                for (int i = 0; i < allWorlds.Length; i++)
                {
                    // Challenge-major layout at index j * worlds + i, so with 2 worlds, challenge
                    // 1 in world 0 lands at index 2. Each name is the challenge's short name
                    // followed by the world's short name, both looked up by full name.
                    eventList[j * allWorlds.Length + i] = ChallengeManager.Instance.ShortChallengeNameList[allChallenges[j]] + WorldManager.Instance.ShortWorldNameList[allWorlds[i]];
                }
            }

            // The medal lists are fixed here, not derived from eventList. There are 63 keys: nine
            // two-letter prefixes repeated for each of seven two-letter suffixes, each key holding
            // four integers in ascending order.
            medalScores.Add("TTRT", new List<int>(4));
            medalScores["TTRT"].Add(10000);
            medalScores["TTRT"].Add(20000);
            medalScores["TTRT"].Add(30000);
            medalScores["TTRT"].Add(40000);

            medalScores.Add("NRRT", new List<int>(4));
            medalScores["NRRT"].Add(1000);
            medalScores["NRRT"].Add(2000);
            medalScores["NRRT"].Add(3000);
            medalScores["NRRT"].Add(4500);
            
            medalScores.Add("IRRT", new List<int>(4));
            medalScores["IRRT"].Add(5000);
            medalScores["IRRT"].Add(10000);
            medalScores["IRRT"].Add(15000);
            medalScores["IRRT"].Add(20000);

            medalScores.Add("RRRT", new List<int>(4));
            medalScores["RRRT"].Add(10000);
            medalScores["RRRT"].Add(20000);
            medalScores["RRRT"].Add(30000);
            medalScores["RRRT"].Add(42000);

            medalScores.Add("CRRT", new List<int>(4));
            medalScores["CRRT"].Add(12000);
            medalScores["CRRT"].Add(22000);
            medalScores["CRRT"].Add(32000);
            medalScores["CRRT"].Add(44000);
            
            medalScores.Add("DERT", new List<int>(4));
            medalScores["DERT"].Add(5000);
            medalScores["DERT"].Add(15000);
            medalScores["DERT"].Add(30000);
            medalScores["DERT"].Add(45000);

            medalScores.Add("CDRT", new List<int>(4));
            medalScores["CDRT"].Add(7000);
            medalScores["CDRT"].Add(17000);
            medalScores["CDRT"].Add(32000);
            medalScores["CDRT"].Add(47000);

            medalScores.Add("CORT", new List<int>(4));
            medalScores["CORT"].Add(2000);
            medalScores["CORT"].Add(5000);
            medalScores["CORT"].Add(10000);
            medalScores["CORT"].Add(20000);

            medalScores.Add("CCRT", new List<int>(4));
            medalScores["CCRT"].Add(4000);
            medalScores["CCRT"].Add(10000);
            medalScores["CCRT"].Add(20000);
            medalScores["CCRT"].Add(35000);


            // Second suffix group, with the same nine prefixes as the first. The TT key holds
            // 10000, 20000, 30000 and 40000, as in every group.
            medalScores.Add("TTCT", new List<int>(4));
            medalScores["TTCT"].Add(10000);
            medalScores["TTCT"].Add(20000);
            medalScores["TTCT"].Add(30000);
            medalScores["TTCT"].Add(40000);

            medalScores.Add("NRCT", new List<int>(4));
            medalScores["NRCT"].Add(5000);
            medalScores["NRCT"].Add(10000);
            medalScores["NRCT"].Add(15000);
            medalScores["NRCT"].Add(21000);

            medalScores.Add("IRCT", new List<int>(4));
            medalScores["IRCT"].Add(7000);
            medalScores["IRCT"].Add(17000);
            medalScores["IRCT"].Add(20000);
            medalScores["IRCT"].Add(32000);

            medalScores.Add("RRCT", new List<int>(4));
            medalScores["RRCT"].Add(10000);
            medalScores["RRCT"].Add(20000);
            medalScores["RRCT"].Add(30000);
            medalScores["RRCT"].Add(42000);

            medalScores.Add("CRCT", new List<int>(4));
            medalScores["CRCT"].Add(10000);
            medalScores["CRCT"].Add(20000);
            medalScores["CRCT"].Add(30000);
            medalScores["CRCT"].Add(42000);

            medalScores.Add("DECT", new List<int>(4));
            medalScores["DECT"].Add(5000);
            medalScores["DECT"].Add(15000);
            medalScores["DECT"].Add(25000);
            medalScores["DECT"].Add(40000);

            medalScores.Add("CDCT", new List<int>(4));
            medalScores["CDCT"].Add(5000);
            medalScores["CDCT"].Add(15000);
            medalScores["CDCT"].Add(25000);
            medalScores["CDCT"].Add(40000);

            medalScores.Add("COCT", new List<int>(4));
            medalScores["COCT"].Add(2000);
            medalScores["COCT"].Add(5000);
            medalScores["COCT"].Add(10000);
            medalScores["COCT"].Add(20000);

            medalScores.Add("CCCT", new List<int>(4));
            medalScores["CCCT"].Add(4000);
            medalScores["CCCT"].Add(10000);
            medalScores["CCCT"].Add(20000);
            medalScores["CCCT"].Add(40000);
            


            // Third group. Several keys here repeat the second group's lists: NR, RR, CR, CO and
            // CC match it exactly.
            medalScores.Add("TTFL", new List<int>(4));
            medalScores["TTFL"].Add(10000);
            medalScores["TTFL"].Add(20000);
            medalScores["TTFL"].Add(30000);
            medalScores["TTFL"].Add(40000);

            medalScores.Add("NRFL", new List<int>(4));
            medalScores["NRFL"].Add(5000);
            medalScores["NRFL"].Add(10000);
            medalScores["NRFL"].Add(15000);
            medalScores["NRFL"].Add(21000);
            
            medalScores.Add("IRFL", new List<int>(4));
            medalScores["IRFL"].Add(7000);
            medalScores["IRFL"].Add(15000);
            medalScores["IRFL"].Add(25000);
            medalScores["IRFL"].Add(32000);

            medalScores.Add("RRFL", new List<int>(4));
            medalScores["RRFL"].Add(10000);
            medalScores["RRFL"].Add(20000);
            medalScores["RRFL"].Add(30000);
            medalScores["RRFL"].Add(42000);

            medalScores.Add("CRFL", new List<int>(4));
            medalScores["CRFL"].Add(10000);
            medalScores["CRFL"].Add(20000);
            medalScores["CRFL"].Add(30000);
            medalScores["CRFL"].Add(42000);

            medalScores.Add("DEFL", new List<int>(4));
            medalScores["DEFL"].Add(5000);
            medalScores["DEFL"].Add(15000);
            medalScores["DEFL"].Add(25000);
            medalScores["DEFL"].Add(40000);

            medalScores.Add("CDFL", new List<int>(4));
            medalScores["CDFL"].Add(5000);
            medalScores["CDFL"].Add(15000);
            medalScores["CDFL"].Add(25000);
            medalScores["CDFL"].Add(40000);

            medalScores.Add("COFL", new List<int>(4));
            medalScores["COFL"].Add(2000);
            medalScores["COFL"].Add(5000);
            medalScores["COFL"].Add(10000);
            medalScores["COFL"].Add(20000);
            
            medalScores.Add("CCFL", new List<int>(4));
            medalScores["CCFL"].Add(4000);
            medalScores["CCFL"].Add(10000);
            medalScores["CCFL"].Add(20000);
            medalScores["CCFL"].Add(40000);


            // Fourth group, with generally higher values. For example, CD here runs 20000 to
            // 55000, against 5000 to 40000 in the second group.
            medalScores.Add("TTRR", new List<int>(4));
            medalScores["TTRR"].Add(10000);
            medalScores["TTRR"].Add(20000);
            medalScores["TTRR"].Add(30000);
            medalScores["TTRR"].Add(40000);

            medalScores.Add("NRRR", new List<int>(4));
            medalScores["NRRR"].Add(12000);
            medalScores["NRRR"].Add(18000);
            medalScores["NRRR"].Add(22000);
            medalScores["NRRR"].Add(25000);

            medalScores.Add("IRRR", new List<int>(4));
            medalScores["IRRR"].Add(16000);
            medalScores["IRRR"].Add(28000);
            medalScores["IRRR"].Add(35000);
            medalScores["IRRR"].Add(40000);

            medalScores.Add("RRRR", new List<int>(4));
            medalScores["RRRR"].Add(16000);
            medalScores["RRRR"].Add(28000);
            medalScores["RRRR"].Add(35000);
            medalScores["RRRR"].Add(40000);

            medalScores.Add("CRRR", new List<int>(4));
            medalScores["CRRR"].Add(16000);
            medalScores["CRRR"].Add(28000);
            medalScores["CRRR"].Add(35000);
            medalScores["CRRR"].Add(42000);

            medalScores.Add("DERR", new List<int>(4));
            medalScores["DERR"].Add(15000);
            medalScores["DERR"].Add(25000);
            medalScores["DERR"].Add(38000);
            medalScores["DERR"].Add(50000);

            medalScores.Add("CDRR", new List<int>(4));
            medalScores["CDRR"].Add(20000);
            medalScores["CDRR"].Add(30000);
            medalScores["CDRR"].Add(42000);
            medalScores["CDRR"].Add(55000);

            medalScores.Add("CORR", new List<int>(4));
            medalScores["CORR"].Add(4000);
            medalScores["CORR"].Add(10000);
            medalScores["CORR"].Add(18000);
            medalScores["CORR"].Add(25000);

            medalScores.Add("CCRR", new List<int>(4));
            medalScores["CCRR"].Add(6000);
            medalScores["CCRR"].Add(15000);
            medalScores["CCRR"].Add(25000);
            medalScores["CCRR"].Add(40000);
            


            // Fifth group. CR, DE and CD here repeat the lists of the second group.
            medalScores.Add("TTWR", new List<int>(4));
            medalScores["TTWR"].Add(10000);
            medalScores["TTWR"].Add(20000);
            medalScores["TTWR"].Add(30000);
            medalScores["TTWR"].Add(40000);

            medalScores.Add("NRWR", new List<int>(4));
            medalScores["NRWR"].Add(10000);
            medalScores["NRWR"].Add(16000);
            medalScores["NRWR"].Add(22000);
            medalScores["NRWR"].Add(26000);

            medalScores.Add("IRWR", new List<int>(4));
            medalScores["IRWR"].Add(18000);
            medalScores["IRWR"].Add(30000);
            medalScores["IRWR"].Add(40000);
            medalScores["IRWR"].Add(48000);

            medalScores.Add("RRWR", new List<int>(4));
            medalScores["RRWR"].Add(20000);
            medalScores["RRWR"].Add(35000);
            medalScores["RRWR"].Add(45000);
            medalScores["RRWR"].Add(52000);

            medalScores.Add("CRWR", new List<int>(4));
            medalScores["CRWR"].Add(10000);
            medalScores["CRWR"].Add(20000);
            medalScores["CRWR"].Add(30000);
            medalScores["CRWR"].Add(42000);

            medalScores.Add("DEWR", new List<int>(4));
            medalScores["DEWR"].Add(5000);
            medalScores["DEWR"].Add(15000);
            medalScores["DEWR"].Add(25000);
            medalScores["DEWR"].Add(40000);

            medalScores.Add("CDWR", new List<int>(4));
            medalScores["CDWR"].Add(5000);
            medalScores["CDWR"].Add(15000);
            medalScores["CDWR"].Add(25000);
            medalScores["CDWR"].Add(40000);

            medalScores.Add("COWR", new List<int>(4));
            medalScores["COWR"].Add(4000);
            medalScores["COWR"].Add(10000);
            medalScores["COWR"].Add(18000);
            medalScores["COWR"].Add(25000);

            medalScores.Add("CCWR", new List<int>(4));
            medalScores["CCWR"].Add(6000);
            medalScores["CCWR"].Add(15000);
            medalScores["CCWR"].Add(25000);
            medalScores["CCWR"].Add(40000);


            // Sixth group. Every list here equals the second group's list for the same prefix.
            medalScores.Add("TTEC", new List<int>(4));
            medalScores["TTEC"].Add(10000);
            medalScores["TTEC"].Add(20000);
            medalScores["TTEC"].Add(30000);
            medalScores["TTEC"].Add(40000);

            medalScores.Add("NREC", new List<int>(4));
            medalScores["NREC"].Add(5000);
            medalScores["NREC"].Add(10000);
            medalScores["NREC"].Add(15000);
            medalScores["NREC"].Add(21000);

            medalScores.Add("IREC", new List<int>(4));
            medalScores["IREC"].Add(7000);
            medalScores["IREC"].Add(17000);
            medalScores["IREC"].Add(20000);
            medalScores["IREC"].Add(32000);

            medalScores.Add("RREC", new List<int>(4));
            medalScores["RREC"].Add(10000);
            medalScores["RREC"].Add(20000);
            medalScores["RREC"].Add(30000);
            medalScores["RREC"].Add(42000);

            medalScores.Add("CREC", new List<int>(4));
            medalScores["CREC"].Add(10000);
            medalScores["CREC"].Add(20000);
            medalScores["CREC"].Add(30000);
            medalScores["CREC"].Add(42000);

            medalScores.Add("DEEC", new List<int>(4));
            medalScores["DEEC"].Add(5000);
            medalScores["DEEC"].Add(15000);
            medalScores["DEEC"].Add(25000);
            medalScores["DEEC"].Add(40000);

            medalScores.Add("CDEC", new List<int>(4));
            medalScores["CDEC"].Add(5000);
            medalScores["CDEC"].Add(15000);
            medalScores["CDEC"].Add(25000);
            medalScores["CDEC"].Add(40000);

            medalScores.Add("COEC", new List<int>(4));
            medalScores["COEC"].Add(2000);
            medalScores["COEC"].Add(5000);
            medalScores["COEC"].Add(10000);
            medalScores["COEC"].Add(20000);

            medalScores.Add("CCEC", new List<int>(4));
            medalScores["CCEC"].Add(4000);
            medalScores["CCEC"].Add(10000);
            medalScores["CCEC"].Add(20000);
            medalScores["CCEC"].Add(40000);





            // Seventh and last group. CD here shares the highest top value of any key, 55000, with
            // CD in the fourth group.
            medalScores.Add("TTFS", new List<int>(4));
            medalScores["TTFS"].Add(10000);
            medalScores["TTFS"].Add(20000);
            medalScores["TTFS"].Add(30000);
            medalScores["TTFS"].Add(40000);
            
            medalScores.Add("NRFS", new List<int>(4));
            medalScores["NRFS"].Add(8000);
            medalScores["NRFS"].Add(12000);
            medalScores["NRFS"].Add(15000);
            medalScores["NRFS"].Add(17500);

            medalScores.Add("IRFS", new List<int>(4));
            medalScores["IRFS"].Add(15000);
            medalScores["IRFS"].Add(20000);
            medalScores["IRFS"].Add(28000);
            medalScores["IRFS"].Add(36000);

            medalScores.Add("RRFS", new List<int>(4));
            medalScores["RRFS"].Add(13000);
            medalScores["RRFS"].Add(25000);
            medalScores["RRFS"].Add(35000);
            medalScores["RRFS"].Add(42000);

            medalScores.Add("CRFS", new List<int>(4));
            medalScores["CRFS"].Add(10000);
            medalScores["CRFS"].Add(20000);
            medalScores["CRFS"].Add(30000);
            medalScores["CRFS"].Add(38000);

            medalScores.Add("DEFS", new List<int>(4));
            medalScores["DEFS"].Add(5000);
            medalScores["DEFS"].Add(15000);
            medalScores["DEFS"].Add(25000);
            medalScores["DEFS"].Add(40000);

            medalScores.Add("CDFS", new List<int>(4));
            medalScores["CDFS"].Add(7500);
            medalScores["CDFS"].Add(20000);
            medalScores["CDFS"].Add(32000);
            medalScores["CDFS"].Add(55000);

            medalScores.Add("COFS", new List<int>(4));
            medalScores["COFS"].Add(4000);
            medalScores["COFS"].Add(10000);
            medalScores["COFS"].Add(18000);
            medalScores["COFS"].Add(25000);

            medalScores.Add("CCFS", new List<int>(4));
            medalScores["CCFS"].Add(6000);
            medalScores["CCFS"].Add(15000);
            medalScores["CCFS"].Add(25000);
            medalScores["CCFS"].Add(40000);

            // Only the names are returned. The medal lists reach the caller through the dictionary
            // it passed in.
            return eventList;
        }

        /// <summary>
        /// Seeds fixed global entries for a subset of event names, in eventList order. Names with
        /// no case get nothing, twelve names get three entries each and fourteen get one, so a list
        /// containing each name once yields 50 entries.
        /// </summary>
        private List<Highscore> CreateDefaultScores(string[] eventList)
        {
            List<Highscore> list = new List<Highscore>();
            // One template object is reused for every entry. Each entry sets all six fields again,
            // so nothing from the previous entry carries over, and the list receives the result of
            // Clone() each time, not the template itself.
            Highscore defaultHighscore = new Highscore();

            for (int i = 0; i < eventList.Length; i++)
            {
                // Matching is by exact string. A name that appears twice in eventList would get
                // its entries added twice.
                switch (eventList[i])
                {
                    case "TTRT":
                        // Every seeded entry has Rank -1, IsLocal false and IsGlobal true. Only
                        // Gamer and Score differ between entries.
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 38147;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        // Entries are added in the order written, not sorted by score. Here the
                        // second score is below the first, and the third is above both.
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 35941;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 41521;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRRT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 8250;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        // Two of the three entries for this event hold a score of only 100.
                        defaultHighscore.Score = 100;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 100;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DERT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 32769;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 46129;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 38794;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "CORT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 10767;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 10448;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 11091;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "TTCT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 38665;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 39748;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 33528;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRCT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 40814;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 42750;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 38151;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DECT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 31797;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 42278;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 37459;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "COCT":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 11720;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 9096;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 8042;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "TTFL":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 34111;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 35887;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 41141;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRFL":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 41306;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 41250;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 38753;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DEFL":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 32644;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 39537;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 34349;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "COFL":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 9440;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Thermal77";
                        defaultHighscore.Score = 14746;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());

                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "sky drifter";
                        defaultHighscore.Score = 5975;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    // From here on, each case seeds a single entry instead of three.
                    case "NRRR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 21043;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "IRRR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 32947;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRRR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 30712;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DERR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 45831;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "CORR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 10236;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "NRWR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 25055;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRWR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 46500;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DEWR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 24594;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "COWR":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 4264;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "NRFS":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 16803;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "IRFS":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 33804;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "RRFS":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 30000;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "DEFS":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 36916;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    case "COFS":
                        defaultHighscore.Rank = -1;
                        defaultHighscore.Gamer = "Pilot 1";
                        defaultHighscore.Score = 6737;
                        defaultHighscore.EventName = eventList[i];
                        defaultHighscore.IsLocal = false;
                        defaultHighscore.IsGlobal = true;
                        list.Add(defaultHighscore.Clone());
                        break;
                    // Any other event name adds no default score, so CreateDefaultGhosts gets no
                    // entry to look up for it.
                    default:
                        break;
                }
            }

            // The list feeds CreateDefaultGhosts, which uses each entry's Gamer and EventName to
            // find a ghost file.
            return list;
        }

		/* Draw the scene - deferred lighting (does not apply to alpha)
         */
        protected override void Draw(GameTime gameTime)
        {
            // Cleared to black on every frame, before either a splash stage or the screen manager
            // draws.
            graphics.GraphicsDevice.Clear(Color.Black);
            
            // Each splash stage draws the components and returns early, so only one stage runs per
            // frame and the game screens are not drawn until all three stages have finished.
            if (splashing)
            {
                // Stage one shows the first logo until it reports BeenSplashed, then removes it
                // from Components and sets the field to null, so later frames skip straight past
                // it.
                if (fentatoSplash != null && !fentatoSplash.BeenSplashed)
                {
                    fentatoSplash.Visible = true;
                    base.Draw(gameTime);
                    return;
                } else if (fentatoSplash != null)
                {
                    Components.Remove(fentatoSplash);
                    fentatoSplash = null;
                }

                // Stage two tests the static DisplayComplete, so the check still works after the
                // field has been set to null. The null check in the else branch keeps the removal
                // to a single frame.
                if (!SplashScreenGameComponent.DisplayComplete)
                {
                    splashScreenGameComponent.Visible = true;
                    base.Draw(gameTime);
                    return;
                } else if (splashScreenGameComponent != null)
                {
                    splashScreenGameComponent.Visible = false;
                    Components.Remove(splashScreenGameComponent);
                    splashScreenGameComponent = null;
                }

                // Stage three is handled like stage one, using the second logo splash.
                if (jitterSplash != null && !jitterSplash.BeenSplashed)
                {
                    jitterSplash.Visible = true;
                    base.Draw(gameTime);
                    return;
                }
                else if (jitterSplash != null)
                {
                    Components.Remove(jitterSplash);
                    jitterSplash = null;
                }

                // start wind sounds
                World world = WorldManager.Instance.World;
                // Reached on the frame the last splash finishes. Wind and ambient sounds start on
                // WorldManager's current world, if there is one, using the current camera.
                if (world != null)
				{
					world.StartWindSounds(CameraManager.Instance.CurrentCamera, null);
                    world.StartAmbientSounds();
				}

                // Menu music starts on the same frame, just before splashing is cleared.
                SoundManager.Instance.PlayMusic("Music_Menu1");

                // From the next Update on, the storage, screen, sound and render managers run.
                // This frame also falls through and draws the screen manager.
                splashing = false;
            }
            
            // The screens are drawn before base.Draw, so game components are drawn after them, on
            // top of the screens.
            screenManager.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
