/*
 * Owns the single active World and the fixed catalogue of world names, weathers and per-world
 * sound names. Initialize must run before the rest: it creates the content manager, loads every
 * world's terrain, stores the reflection render target and installs a broadphase filter on the
 * collision system. CreateWorld sets the static thermal appearance for the chosen world and
 * weather, then either builds a new World or reuses the current one. Draw and DrawSplitScreen
 * render whatever World is current, and both do nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Jitter;
using Jitter.Dynamics;
using Jitter.Collision;
using Fentato.Engine;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using SynapseGaming.LightingSystem.Core;

namespace AvaGlide.Gameplay {
    class WorldManager
    {
        /// <summary>
        /// Index-aligned with shortWorldNames, waterAmbienceSoundName, terrainAmbienceSoundName and
        /// birdSoundName. The constructor pairs these arrays by position, so each of them needs at
        /// least as many entries as this one.
        /// </summary>
        private readonly string[] worldList = new string[] { "Red Rock Ravine", "Whistling Ridge", "Frostbite Spire" };
        private readonly string[] trialWorldList = new string[] { "Red Rock Ravine" };
        /// <summary>
        /// In trial mode, BackgroundWorldList returns this two-entry list even though only the
        /// first world is in trialWorldList.
        /// </summary>
        private readonly string[] trialBackgroundList = new string[] { "Red Rock Ravine", "Whistling Ridge" };
        private readonly string[] shortWorldNames = new string[] { "RR", "WR", "FS" };
        private readonly string[] weatherList = new string[] { "Day", "Sunset", "Night" };
        private readonly string[] waterAmbienceSoundName = new string[] { "WaterAmbience", "WaterAmbience", "WaterAmbience" };
        private readonly string[] terrainAmbienceSoundName = new string[] { "DesertAmbience", "BirdAmbience", "RockySnowyAmbience" };
        private readonly string[] birdSoundName = new string[]{ "Eagle", "Seagull", "Seagull" };
        private Dictionary<string, string> shortWorldNameList = new Dictionary<string, string>();
        private Dictionary<string, string> waterAmbienceNameList = new Dictionary<string, string>();
        private Dictionary<string, string> terrainAmbienceNameList = new Dictionary<string, string>();
        private Dictionary<string, string> birdSoundNameList = new Dictionary<string, string>();

        /// <summary>
        /// Kept in a field so the same delegate instance is the one added to PassedBroadphase.
        /// </summary>
        protected PassedBroadphaseHandler camerasIgnoreGliderCollisions;

        private ContentManager content;

        private World world;

        private Dictionary<string, Model> worldTerrainModels;

        private RenderTargetHelper reflectionTarget;

        /// <summary>
        /// Built eagerly by the static initializer. The private constructor means this is the only
        /// instance.
        /// </summary>
        private static readonly WorldManager instance = new WorldManager();

        public static WorldManager Instance
        {
            get { return instance; }
        }

        public ContentManager Content
        {
            get { return content; }
        }

        public World World
        {
            get { return world; }
            set { world = value; }
        }

        public Dictionary<string, Model> WorldTerrainModels
        {
            get { return worldTerrainModels; }
        }

        public string[] WeatherList
        {
            get { return weatherList; }
        }

        public string[] BackgroundWorldList
        {
            get
            {
                if (Guide.IsTrialMode)
                    return trialBackgroundList;
                else
                    return worldList;
            } 
        }

        public string[] WorldList
        {
            get { return worldList; }
        }

        public string[] TrialWorldList
        {
            get { return trialWorldList; }
        }

        public Dictionary<string, string> ShortWorldNameList
        {
            get { return shortWorldNameList; }
        }

        public Dictionary<string, string> WaterAmbienceNameList
        {
            get { return waterAmbienceNameList; }
        }

        public Dictionary<string, string> TerrainAmbienceNameList
        {
            get { return terrainAmbienceNameList; }
        }

        public Dictionary<string, string> BirdSoundNameList
        {
            get { return birdSoundNameList; }
        }

        private WorldManager()
        {
     
            // Builds each lookup keyed by full world name. For example, index 1 maps "Whistling
            // Ridge" to "WR", "WaterAmbience", "BirdAmbience" and "Seagull".
            for (int i = 0; i < worldList.Length; i++)
            {
                shortWorldNameList.Add(worldList[i], shortWorldNames[i]);
                waterAmbienceNameList.Add(worldList[i], waterAmbienceSoundName[i]);
                terrainAmbienceNameList.Add(worldList[i], terrainAmbienceSoundName[i]);
                birdSoundNameList.Add(worldList[i], birdSoundName[i]);
            }

            worldTerrainModels = new Dictionary<string, Model>(worldList.Length);
        }

        public void Initialize(Microsoft.Xna.Framework.Game game, RenderTargetHelper reflection)
        {
            // An existing content manager is reused, so a repeated call does not create a second
            // one.
            if (content == null)
            {
                content = new ContentManager(game.Services);
            }

            content.RootDirectory = AvaGlide.ContentRootDirectory;

            //Load the terrain of every world
            for (int i = 0; i < worldList.Length; i++)
            {
                // Terrain for all three worlds is loaded up front and stored under its world name.
                // Dictionary.Add throws on a name that is already present, so this loop expects to
                // run once per instance.
                worldTerrainModels.Add(worldList[i], content.Load<Model>("Models/" + worldList[i] + "/Terrain/Terrain"));
            }

            reflectionTarget = reflection;

            // Takes the body paired with a camera-tagged body. If that partner is tagged Camera,
            // Glider or Crate, it returns false, which makes Jitter drop the pair before
            // narrow-phase collision. For example, camera against glider returns false, while
            // camera against a body with a null or other tag returns true and still collides.
            camerasIgnoreGliderCollisions = (ent1, ent2) =>
            {
                RigidBody body1 = ent1 as RigidBody;
                RigidBody body2 = ent2 as RigidBody;

                RigidBody camera = null;
                // Tags are unboxed as int, so any non-null tag on these bodies must be a boxed int
                // for the casts to succeed.
                if (body1.Tag != null && (int)body1.Tag == CollisionTag.Camera)
                    camera = body2;
                else if (body2.Tag != null && (int)body2.Tag == CollisionTag.Camera)
                    camera = body1;

                // The variable holds the body opposite the camera, not the camera itself. When
                // neither body is a camera it stays null and the pair passes.
                if (camera != null && camera.Tag != null &&
                    (((int)camera.Tag == CollisionTag.Camera) ||
                    ((int)camera.Tag == CollisionTag.Glider) ||
                    ((int)camera.Tag == CollisionTag.Crate)))
                        return false;
                return true;
            };

            CollisionManager.Instance.Collision.PassedBroadphase += camerasIgnoreGliderCollisions;

            // Clears optimization data and forces a collection after the terrain loads, before
            // gameplay starts.
            OptimizationSystem.Clear();
            GC.Collect();
        }

        public void Unload()
        {
            // Releases everything loaded through this content manager, including the terrain
            // models stored in worldTerrainModels.
            content.Unload();
        }

        public void Update(GameTime gameTime, Vector3 cameraPosition)
        {
            World currrentWorld = World;
            if (currrentWorld == null)
                return;
        }

        public void Draw(GameTime gameTime)
        {
            if (World == null)
                return;

            // Hiding the water while the reflection pass renders keeps the water surface out of
            // its own reflection. It is made visible again before the main pass.
            World.Weather.Water.Visibility = ObjectVisibility.None;
            Fentato.Engine.RenderManager.Instance.DrawReflectionScene(gameTime, Fentato.Engine.CameraManager.Instance.CurrentCamera, reflectionTarget, World.Weather.WaterPlane);
            World.Weather.Water.Visibility = ObjectVisibility.Rendered;

            // The reflection texture is passed on to the weather's water together with the camera
            // position.
            this.UpdateWater(reflectionTarget.GetTexture(), Fentato.Engine.CameraManager.Instance.CurrentCamera.Position);


            // The single-view pass uses the first visible particle effect.
            Fentato.Engine.RenderManager.Instance.DrawScene(gameTime,
                                                          Fentato.Engine.CameraManager.Instance.CurrentCamera,
                                                          World.VisibleParticleEffects[0].Effect);
        }

        public void DrawSplitScreen(GameTime gameTime, BaseSplitChallenge splitChallenge, Pilot[] pilots)
        {
            if (World == null)
                return;

            BaseCamera[] cameras = Fentato.Engine.CameraManager.Instance.CurrentCameras;
            // Holds the other pilot's visibility for the current viewport, so it can be put back
            // once that viewport has been drawn.
            bool previousPilotVisibility = true;

            //Draw first player on top and second player on bottom
            foreach ( BaseCamera camera in cameras)
            {
                if (camera != null)
                {
                    //Setup viewport
                    Fentato.Engine.GraphicsDeviceExtensions.SetViewport(
                                                Fentato.Engine.RenderManager.Instance.Graphics.GraphicsDevice,
                                                camera.ViewLocation);

                    Effect particlesEffect = null;
                    // The top-left viewport belongs to player 0. It shows the first sky, player
                    // 0's cloud particles and challenge objects, and particle effect 0, and hides
                    // player 1's counterparts. The bottom-left branch mirrors this for player 1.
                    if (camera.ViewLocation == ViewportLocation.TopLeft)
                    {
                        World.Weather.Sky.Visibility = ObjectVisibility.Rendered;
                        World.Weather.Sky2.Visibility = ObjectVisibility.None;

                        World.ShowCloudParticles(0, true);
                        World.ShowCloudParticles(1, false);

                        splitChallenge.ShowObjectsForPlayer(0, true);
                        splitChallenge.ShowObjectsForPlayer(1, false);

                        particlesEffect = World.VisibleParticleEffects[0].Effect;

                        // Player 1's glider is forced visible so player 0 can see it. Its earlier
                        // visibility is saved first and restored after this viewport is drawn.
                        previousPilotVisibility = pilots[1].Visible;
                        //always turn visibility back on
                        if (!pilots[1].Visible)
                            pilots[1].Visible = true;
                    }
                    else if (camera.ViewLocation == ViewportLocation.BottomLeft)
                    {
                        World.Weather.Sky.Visibility = ObjectVisibility.None;
                        World.Weather.Sky2.Visibility = ObjectVisibility.Rendered;

                        World.ShowCloudParticles(1, true);
                        World.ShowCloudParticles(0, false);

                        splitChallenge.ShowObjectsForPlayer(1, true);
                        splitChallenge.ShowObjectsForPlayer(0, false);

                        particlesEffect = World.VisibleParticleEffects[1].Effect;

                        previousPilotVisibility = pilots[0].Visible;
                        if (!pilots[0].Visible)
                            pilots[0].Visible = true;
                    }

                    // Thermal visibility is chosen per camera before each viewport is drawn.
                    World.ShowThermalsForCamera(camera);

                    // A camera at any other view location reaches this call with a null particle
                    // effect and without the sky, cloud or pilot adjustments.
                    Fentato.Engine.RenderManager.Instance.DrawSplitScene(gameTime,
                                                                       camera,
                                                                       particlesEffect);

                    // Restores the pilot whose visibility was forced on above. Because of this,
                    // the forced visibility only affects the viewport just drawn.
                    if (camera.ViewLocation == ViewportLocation.TopLeft)
                    {
                        pilots[1].Visible = previousPilotVisibility;
                    }
                    else if (camera.ViewLocation == ViewportLocation.BottomLeft)
                    {
                        pilots[0].Visible = previousPilotVisibility;
                    }
                }
            }
        }


        public void UpdateWater(Texture2D reflectionTexture, Vector3 cameraPosition)
        {
            World.Weather.UpdateWater(reflectionTexture, cameraPosition);
        }

        public World CreateWorld(string worldName, string weatherName, bool isNewChallenge)
        {
            // Compacts instance containers before any world is torn down or built.
            InstanceManager.Instance.CompactInstanceContainers();

            // Thermal spiral tint, opacity and ground-thermal end transparency are static
            // settings, so they apply to thermals created after this point. A known world with an
            // unlisted weather name leaves the previous values unchanged.
            switch (worldName)
            {
                case "Red Rock Ravine":
                    switch (weatherName)
                    {
                        case "Day":
                            Thermal.SpiralTint = new Vector4(0.85f, 0.85f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.3f;
                            Thermal.SpiralOpacityVariance = 0.15f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.533333361f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.596078455f;
                            break;;

                        case "Sunset":
                            Thermal.SpiralTint = new Vector4(0.9f, 0.9f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.25f;
                            Thermal.SpiralOpacityVariance = 0.125f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.4627451f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.533333361f;
                            break;;

                        case "Night":
                            Thermal.SpiralTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.206f;
                            Thermal.SpiralOpacityVariance = 0.1f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.407843113f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.47058824f;
                            break;
                    }
                    break;


                case "Whistling Ridge":
                    switch (weatherName)
                    {
                        case "Day":
                            Thermal.SpiralTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.35f;
                            Thermal.SpiralOpacityVariance = 0.15f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.5019608f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.5647059f;
                            break; ;

                        case "Sunset":
                            Thermal.SpiralTint = new Vector4(0.9f, 0.9f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.25f;
                            Thermal.SpiralOpacityVariance = 0.125f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.4627451f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.533333361f;
                            break; ;

                        case "Night":
                            Thermal.SpiralTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.201f;
                            Thermal.SpiralOpacityVariance = 0.1f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.376470596f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.4392157f;
                            break; ;
                    }
                    break;

                case "Frostbite Spire":
                    switch (weatherName)

                    {
                        case "Day":
                            Thermal.SpiralTint = new Vector4(0.8f, 0.8f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.35f;
                            Thermal.SpiralOpacityVariance = 0.15f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.5019608f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.5647059f;
                            break; ;

                        case "Sunset":
                            Thermal.SpiralTint = new Vector4(0.85f, 0.85f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.3f;
                            Thermal.SpiralOpacityVariance = 0.15f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.4627451f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.533333361f;
                            break; ;

                        case "Night":
                            Thermal.SpiralTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                            Thermal.SpiralOpacityBase = 0.3f;
                            Thermal.SpiralOpacityVariance = 0.15f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.400000006f;
                            DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.470588237f;
                            break; ;
                    }
                    break;
                // An unrecognised world name gets fallback values here. SpiralOpacityVariance is
                // not assigned on this path.
                default:
                    Thermal.SpiralTint = Vector4.One;
                    Thermal.SpiralOpacityBase = 0.201f;
                    DPSF.ParticleSystems.GroundThermalParticleSystem.MinEndTransparency = 0.376470596f;
                    DPSF.ParticleSystems.GroundThermalParticleSystem.MaxEndTransparency = 0.4392157f;
                    break;
            }

            // A new World is built only when none exists or a different world is requested. Asking
            // for the same world name always reuses the current instance.
            if (world == null || world.WorldName != worldName)
            {                
                // The old world is removed from rendering and unloaded before its replacement is
                // constructed. The instances it leaves behind are then compacted.
                if (world != null)
                {
                    world.ClearFromRender();
                    world.Unload();

                    //clean up the instances left from this world
                    InstanceManager.Instance.CompactInstanceContainers();
                }

                world = new World(worldName, weatherName);
             }
            else
            {
                // Reusing the world for a new challenge discards only its particles and thermals.
                // The flag tells the world it is hosting a new challenge without a reload.
                if(isNewChallenge)
                {
                    world.UnloadParticlesAndThermals();

                    //clean up the instances left from this world
                    InstanceManager.Instance.CompactInstanceContainers();
                    world.IsNewChallengeInOldWorld = true;
                }

                // On a reused world, a weather change is applied in place. For example, switching
                // Red Rock Ravine from "Day" to "Night" with isNewChallenge false keeps the world
                // and calls SetNewWeatherInOldWorld("Night").
                if (world.Weather.WeatherName != weatherName)
                    world.SetNewWeatherInOldWorld(weatherName);
            }
            
            return world;
        }
    }
}
