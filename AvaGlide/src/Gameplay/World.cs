using System;
using System.Collections.Generic;
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using DPSF;
using DPSF.ParticleSystems;


namespace AvaGlide.Gameplay
{
    /// <summary> Holds all objects and data of the world including Terrain, Thermals, Weather Objects etc </summary>
    class World
    {
        /// <summary>
        /// The number of birds per thermal.
        /// </summary>
        const int BIRDS_PER_THERMAL = 2;

        /// <summary>
        /// The number of birds per thermal for the splitscren version.
        /// </summary>
        const int SPLITSCREEN_BIRDS_PER_THERMAL = 1;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C)
        /// when close to the terrain.
        /// </summary>
        const float LERP_TO_AMBIENT_DISTANCE = 0.1f;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C)
        /// when far away from the terrain.
        /// </summary>
        const float LERP_FROM_AMBIENT_DISTANCE = 0.005f;

        /// <summary>
        /// Max ambient value at which sound dist is considered 'far away'.
        /// Used to lerp sound dist value to ambient dist contant (C2C).
        /// </summary>
        const float MAX_AMBIENT_DISTANCE = 450f;

        /// <summary>
        /// Max ambient value at which high terrain sound dist is considered
        /// 'far away'. Used to lerp high terrain sound dist value to ambient
        /// dist contant (C2C).
        /// </summary>
        static float MAX_HIGH_AMBIENT_DISTANCE = 650f;

        /// <summary>
        /// Height the high terrain ambient distance is measured from.
        /// </summary>
        static float HIGH_AMBIENT_HEIGHT = 700f;

        /// <summary>
        /// Height at which terrain transitions from 'shore' to 'coastal shores'.
        /// </summary>
        const float SHORE_HEIGHT = 100f;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C)
        /// when close to the terrain. (High terrain).
        /// </summary>
        static float LERP_TO_HIGH_AMBIENT_DISTANCE = LERP_TO_AMBIENT_DISTANCE;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C)
        /// when far away from the terrain. (High terrain).
        /// </summary>
        static float LERP_FROM_HIGH_AMBIENT_DISTANCE = LERP_FROM_AMBIENT_DISTANCE;

        /// <summary>
        /// The content manager for models, music, and all other objects in the world.
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// The content manager for all thermals and particles in the world.
        /// </summary>
        private ContentManager thermalsAndParticlesContent;

        /// <summary>
        /// The name of the world (Folder it is at in the content directory).
        /// </summary>
        private string worldName;

        /// <summary>
        /// The folder path of the world.
        /// </summary>
        string worldPath;

        /// <summary>
        /// The folder path of the terrain of the world.
        /// </summary>
        string terrainPath;

        /// <summary>
        /// The folder path of the props of the world.
        /// </summary>
        string propPath;

        /// <summary>
        /// The weather of the world (Clear, Deltas, Thermals etc)
        /// </summary>
        private Weather weather;

        /// <summary>
        /// The terrain scene object of the world.
        /// </summary>
        SceneObject terrain;

        /// <summary>
        /// The terrain model of the world.
        /// </summary>
        Model terrainModel;

        /// <summary>
        /// The terrain world transform of the world.
        /// </summary>
        private Matrix terrainWorld;

        /// <summary>
        /// List of all the thermals in the world.
        /// </summary>
        List<Thermal> thermals;

        Matrix[] thermalModelBones;
        Model thermalModel;

        /// <summary>
        /// Used to set the thermal model translations when drawing them all at once.
        /// </summary>
        DynamicVertexBuffer thermalSpiralsVertexBuffer;

        Matrix[] thermalTransforms;
        Vector4[] thermalColours;
        VertexBufferBinding[] thermalVertexBufferBindings;
        static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0,  VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3),
            new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.Color, 0));
        private int visibleThermalModelsCount;

        /// <summary> List of all birds in the world </summary>
        List<Bird> birds;

        private int birdsPerThermal;

        /// <summary>
        /// Sound GetParameter callback that returns the ambient distance for the Terrain sound.
        /// </summary>
        GetSoundVariableValueCallback getTerrainDistanceCallback;

        /// <summary>
        /// Sound GetParameter callback that returns the ambient distance for the High Terrain sound.
        /// </summary>
        GetSoundVariableValueCallback getHighTerrainDistanceCallback;

        /// <summary>
        /// Sound GetParameter callback that returns the ambient distance for the Water sound.
        /// </summary>
        GetSoundVariableValueCallback getWaterDistanceCallback;

        /// <summary> The Ambient smoke effect lib sky motes particle systems </summary>
        SkyMotesParticleSystem[] skyMotes;

        /// <summary> The Ambient smoke effect lib clouds particle systems </summary>
        CloudsParticleSystem[] clouds;

        /// <summary> Gets the initial location and orientation for the Glider in the world </summary>
        public Matrix GliderStartTransform { get { return gliderStartTransform; } }

        /// <summary> Gets the initial location and orientation for the OrbitCamera in the world </summary>
        public Matrix OrbitCameraStartTransform { get { return orbitCameraStartTransform; } }

        /// <summary> Gets the name of the world </summary>
        public string WorldName { get { return worldName; } }

        /// <summary> Gets the weather of the world </summary>
        public Weather Weather { get { return weather; } }

        /// <summary> Gets the terrain world transform </summary>
        public Matrix TerrainWorld { get { return terrainWorld; } }

        Matrix gliderStartTransform;
        Matrix orbitCameraStartTransform;

        /// <summary>
        /// Stored property info for all props in the world.
        /// These are loaded into a corresponding InstanceContainer.
        /// </summary>
        List<PropCollectionInfo> propsInfo;

        /// <summary>
        /// The starting index for all of the props in the world in the InstanceManager list of containers.
        /// </summary>
        int propsContainerStartIndex;

        /// <summary>
        /// The ending index for all of the props in the world in the InstanceManager list of containers.
        /// </summary>
        int propsContainerEndIndex;

        /// <summary>
        /// The starting index for all of the birds in the world in the InstanceManager list of containers.
        /// </summary>
        int birdContainerStartIndex;

        /// <summary>
        /// The ending index for all of the birds in the world in the InstanceManager list of containers.
        /// </summary>
        int birdContainerEndIndex;

        /// <summary> Lowest absolute altitude (not terrain!) (used for ambient sound distances) </summary>
        float lowestGliderAbsAltitude = float.MaxValue;

        /// <summary>
        /// Lowest camera height (used for ambient sound distances).
        /// </summary>
        float lowestCameraHeight = float.MaxValue;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C).
        /// </summary>
        float previousTerrainDistance = MAX_AMBIENT_DISTANCE;

        /// <summary>
        /// Used to lerp high terrain sound dist value to ambient dist contant (C2C).
        /// </summary>
        float previousHighTerrainDistance = MAX_HIGH_AMBIENT_DISTANCE;

        /// <summary>
        /// Used to lerp sound dist value to ambient dist contant (C2C).
        /// </summary>
        float previousWaterDistance = MAX_AMBIENT_DISTANCE;

        /// <summary> Water ambience cue name </summary>
        string waterAmbienceName;

        /// <summary> Terrain ambience cue name </summary>
        string terrainAmbienceName;

        /// <summary> High terrain ambience cue name </summary>
        string highTerrainAmbienceName;

        /// <summary> Bird call sound name </summary>
        string birdSoundName;

        /// <summary> Wind cue left ear </summary>
        private int[] leftEarWindCue = new int[2];

        /// <summary> Wind cue right ear </summary>
        private int[] rightEarWindCue = new int[2];

        /// <summary>
        /// Has the world loaded all graphical content yet?
        /// </summary>
        bool isContentLoaded;

        /// <summary>
        /// Is this a new weather in an old world?
        /// </summary>
        bool isNewWeatherInOldWorld;

        /// <summary>
        /// Is this a new challenge in an old world?
        /// </summary>
        public bool IsNewChallengeInOldWorld;

        static bool doProps = true;
        static bool doThermals = true;
        static bool doBirds = true;

        private Vector3[] cameraPositions = new Vector3[2];

        /// <summary>
        /// Gets the visible particle effects.
        /// </summary>
        /// <value>The visible particle effects.</value>
        public IDPSFParticleSystem[] VisibleParticleEffects
        {
            get
            {
                return skyMotes;
            }
        }

        /// <summary>
        /// World constructor.
        /// </summary>
        /// <param name="worldName">Folder name the world data is in.</param>
        /// <param name="weatherName">Weather type string (Empty/Clear/Thermals/Deltas)</param>
        public World(string worldName, string weatherName)
        {
            this.worldName = worldName;

            this.getTerrainDistanceCallback = GetTerrainDistance;
            this.getHighTerrainDistanceCallback = GetHighTerrainDistance;
            this.getWaterDistanceCallback = GetWaterDistance;

            this.worldPath = string.Format("Models/{0}/", worldName);
            this.terrainPath = this.worldPath + "Terrain/";
            this.propPath = this.worldPath + "Props/";

            this.weather = new Weather(this, weatherName, 0f);

            this.waterAmbienceName = WorldManager.Instance.WaterAmbienceNameList[worldName];
            this.terrainAmbienceName = WorldManager.Instance.TerrainAmbienceNameList[worldName];
            this.birdSoundName = WorldManager.Instance.BirdSoundNameList[worldName];
            this.highTerrainAmbienceName = "High" + this.terrainAmbienceName;

            // Split-screen uses fewer birds per thermal, which changes the bird instance count and
            // the angle spacing.
            birdsPerThermal = BIRDS_PER_THERMAL;

            if (GamerManager.Instance != null)
            {
                if (GamerManager.Instance.SplitScreen)
                {
                    birdsPerThermal = SPLITSCREEN_BIRDS_PER_THERMAL;
                }
            }

            this.isContentLoaded = false;
            this.IsNewChallengeInOldWorld = false;
            this.isNewWeatherInOldWorld = false;
        }

        public void SetNewWeatherInOldWorld(string weatherName)
        {
            this.weather.ClearFromRender();
            this.weather.Unload();
            this.weather = new Weather(this, weatherName, 0f);
            this.isNewWeatherInOldWorld = true;
        }

        /// <summary>
        /// Load base content (used by challenges before loading screen) for world (from locators and other base definitions).
        /// </summary>
        /// <param name="game">Game.</param>
        public void LoadBaseContent(Microsoft.Xna.Framework.Game game)
        {
            // When the world is already loaded, locators are reread only for a new challenge,
            // because a new challenge brings new locator data.
            if (this.isContentLoaded && !this.IsNewChallengeInOldWorld)
            {
                return;
            }

            Model gameItemLocators = ChallengeManager.Instance.GameItemLocators;

            Matrix gameItemLocatorsTransform = gameItemLocators.Root.Transform;

            // This is the fallback start used when the locators hold no "GliderStart" mesh.
            this.gliderStartTransform = Matrix.CreateFromYawPitchRoll(
                MathHelper.ToRadians(180f),
                MathHelper.ToRadians(45f), 0f);
            this.gliderStartTransform.Translation = new Vector3(0f, 700f, 1200f);

            for (int i = 0; i < gameItemLocators.Meshes.Count; i++)
            {
                ModelMesh mesh = gameItemLocators.Meshes[i];

                if (mesh.Name.Contains("GliderStart"))
                {
                    // The position comes from the bone transform with the locator root applied.
                    // The orientation uses only the bone's own rotation, re-based by -90 degrees
                    // about X and 180 degrees about Y.
                    Matrix temp = mesh.ParentBone.Transform * gameItemLocatorsTransform;
                    Vector3 translation = temp.Translation;

                    temp = mesh.ParentBone.Transform;
                    temp.Translation = Vector3.Zero;
                    this.gliderStartTransform = (Matrix.CreateRotationX(-MathHelper.PiOver2) *
                        Matrix.CreateRotationY((float)Math.PI)) * temp;

                    this.gliderStartTransform.Translation = translation;

                    break;
                }
            }

            // The orbit camera defaults to the glider start when no "OrbitCameraStart" locator
            // exists.
            this.orbitCameraStartTransform = this.gliderStartTransform;

            for (int i = 0; i < gameItemLocators.Meshes.Count; i++)
            {
                ModelMesh mesh = gameItemLocators.Meshes[i];

                if (mesh.Name.Contains("OrbitCameraStart"))
                {
                    Matrix temp = mesh.ParentBone.Transform * gameItemLocatorsTransform;
                    Vector3 translation = temp.Translation;

                    temp = mesh.ParentBone.Transform;
                    temp.Translation = Vector3.Zero;
                    this.orbitCameraStartTransform = (Matrix.CreateRotationX(-MathHelper.PiOver2) *
                        Matrix.CreateRotationY((float)Math.PI)) * temp;

                    this.orbitCameraStartTransform.Translation = translation;

                    break;
                }
            }

            // This seeds the lowest altitude so the ambience has a finite value before the first
            // Update.
            if (this.gliderStartTransform.Translation.Y < this.lowestGliderAbsAltitude)
            {
                this.lowestGliderAbsAltitude = this.gliderStartTransform.Translation.Y;
            }
        }

        /// <summary>
        /// Load render content (used by challenges before loading screen) for world (from locators, terrain, and other base definitions).
        /// A huge hitch in gameplay has occurred on PC and Xbox when this is done after loading screen
        /// (due to having to submit stuff to the render manager).
        /// </summary>
        /// <param name="game">Game.</param>
        public void LoadRenderContent(Microsoft.Xna.Framework.Game game)
        {
            // When the world is already loaded, only the weather and thermals are reloaded. The
            // terrain, props and spiral mesh stay in place.
            if (this.isContentLoaded)
            {
                if (this.isNewWeatherInOldWorld)
                {
                    this.weather.LoadContent(game);
                    this.weather.EnableWater(true);
                }

                if (this.IsNewChallengeInOldWorld)
                {
                    this.LoadThermals(game);
                }

                return;
            }

            if (this.content == null)
            {
                this.content =
                    new ContentManager(
                        game.Services,
                        AvaGlide.ContentRootDirectory);
            }

            // Load terrain

            this.terrainModel = WorldManager.Instance.WorldTerrainModels[this.worldName];

            this.terrain = new SceneObject(this.terrainModel);
            this.terrain.UpdateType = UpdateType.None;
            this.terrain.Visibility = ObjectVisibility.RenderAll;

            this.terrainWorld = Matrix.CreateScale(1f);
            this.terrain.World = this.terrainWorld;

            this.weather.LoadContent(game);
            this.weather.EnableWater(true);

            // Load props
            this.propsContainerStartIndex = 0;
            this.propsContainerEndIndex = 0;
            if (doProps)
            {
                // Props fill the instance manager's container range from here to the end index
                // recorded after loading. ClearFromRender unloads exactly this range.
                this.propsContainerStartIndex = InstanceManager.Instance.ContainerList.Count;

                InstanceManager.Instance.AddPropsToListFromLocators(this.content, this.terrainPath + "Props", this.propPath,
                    Matrix.CreateRotationX(MathHelper.PiOver2), out this.propsInfo);

                this.propsContainerEndIndex = InstanceManager.Instance.ContainerList.Count;
            }

            // Load thermal vertex buffers

            this.thermalModel = this.content.Load<Model>("Models/Common/ThermalSpiral");

            this.thermalModelBones = new Matrix[this.thermalModel.Bones.Count];
            // The bone transforms are cached once and used as the World matrix for each spiral
            // mesh when drawing.
            this.thermalModel.CopyAbsoluteBoneTransformsTo(this.thermalModelBones);

            this.thermalVertexBufferBindings = new VertexBufferBinding[2];
            ModelMeshPart meshPart = this.thermalModel.Meshes[0].MeshParts[0];
            this.thermalVertexBufferBindings[0] = new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset);

            LoadThermals(game);
        }

        /// <summary>
        /// Loads the thermals.
        /// </summary>
        /// <param name="game">The game.</param>
        private void LoadThermals(Microsoft.Xna.Framework.Game game)
        {
            if (this.thermalsAndParticlesContent == null)
            {
                this.thermalsAndParticlesContent =
                    new ContentManager(
                        game.Services,
                        AvaGlide.ContentRootDirectory);
            }

            int thermalCount = 0;
            Model gameItemLocators = ChallengeManager.Instance.GameItemLocators;
            if (doThermals)
            {
                // The thermal count here must match the one LoadUpdateContent finds with the same
                // "Thermal" name test, because bird instances and instance buffers are sized from
                // it.
                for (int i = 0; i < gameItemLocators.Meshes.Count && doThermals; i++)
                {
                    ModelMesh mesh = gameItemLocators.Meshes[i];

                    if (mesh.Name.Contains("Thermal"))
                    {
                        thermalCount++;
                    }
                }
            }

            this.birdContainerStartIndex = 0;
            this.birdContainerEndIndex = 0;
            if (doBirds)
            {
                this.birdContainerStartIndex = InstanceManager.Instance.ContainerList.Count;

                InstanceManager.Instance.AddModelInstancesToList(
                    this.thermalsAndParticlesContent, "Models/Common/Gull", thermalCount * this.birdsPerThermal, Matrix.Identity);

                this.birdContainerEndIndex = InstanceManager.Instance.ContainerList.Count;
            }

            // With no thermals, the buffer and arrays stay null. DrawThermals returns early
            // because the visible count is zero, and UpdateThermalTransforms never indexes the
            // arrays.
            if (thermalCount > 0)
            {
                // Init vertex buffers
                this.thermalSpiralsVertexBuffer = new DynamicVertexBuffer(RenderManager.Instance.Graphics.GraphicsDevice, instanceVertexDeclaration,
                    thermalCount, BufferUsage.WriteOnly);

                this.thermalTransforms = new Matrix[thermalCount];
                this.thermalColours = new Vector4[thermalCount];
                // The instance stream uses step rate 1, so each thermal spiral instance reads one
                // 80-byte record. Slot 0 of the bindings holds the spiral mesh, which
                // LoadRenderContent sets before calling here.
                this.thermalVertexBufferBindings[1] = new VertexBufferBinding(this.thermalSpiralsVertexBuffer, 0, 1);
            }

            this.visibleThermalModelsCount = 0;
        }

        public void LoadUpdateContent()
        {
            if (this.isContentLoaded && !this.IsNewChallengeInOldWorld)
            {
                return;
            }

            Model gameItemLocators = ChallengeManager.Instance.GameItemLocators;
            Matrix gameItemLocatorsTransform = gameItemLocators.Root.Transform;

            this.thermals = new List<Thermal>();
            for (int i = 0; i < gameItemLocators.Meshes.Count && doThermals; i++)
            {
                ModelMesh mesh = gameItemLocators.Meshes[i];

                if (mesh.Name.Contains("Thermal"))
                {
                    Matrix temp = Matrix.Multiply(mesh.ParentBone.Transform, gameItemLocatorsTransform);

                    Vector3 size;
                    Vector3 translation;
                    Quaternion rotation;
                    temp.Decompose(out size, out rotation, out translation);

                    // Scale X and Z of the locator become the thermal's radius and height
                    // arguments. Rotation and the decomposed translation are not used.
                    this.thermals.Add(new Thermal(temp.Translation, size.X, size.Z));
                }
            }

            this.birds = new List<Bird>(thermals.Count * this.birdsPerThermal);

            if (doBirds)
            {
                float anglePerBird = MathHelper.TwoPi / birdsPerThermal;
                for (int t = 0; t < thermals.Count; t++)
                {
                    float curAngle = 0f;
                    for (int b = 0; b < birdsPerThermal; b++)
                    {
                        Vector3 position = thermals[t].Position;
                        position.Y += thermals[t].Height;

                        // Each further bird in a thermal circles 15 units further in, and the
                        // birds are spread evenly by angle. With 2 birds per thermal, they sit at
                        // 0 and pi radians on radii R and R-15.
                        Bird temp = new Bird(position, thermals[t].Radius - (15 * b), curAngle, this.birdSoundName);
                        this.birds.Add(temp);

                        curAngle += anglePerBird;
                    }
                }

                // Set World transform of birds.
                int birdIndex = 0;
                // The bird list and the gull instances are paired in order. The instance count was
                // created as thermalCount times birdsPerThermal in LoadThermals, so both counts
                // must come from the same locator model and the same birdsPerThermal, or birdIndex
                // runs past the list.
                for (int c = this.birdContainerStartIndex; c < this.birdContainerEndIndex; c++)
                {
                    InstanceManager.Instance.ContainerList[c].sceneObject.Visibility = ObjectVisibility.Rendered;

                    for (int i = 0; i < InstanceManager.Instance.ContainerList[c].InstanceCount; ++i)
                    {
                        this.birds[birdIndex].SetInstanceIndices(c, i);
                        InstanceManager.Instance.ContainerList[c].transforms[i] = this.birds[birdIndex].Transform;

                        ++birdIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the collision content.
        /// </summary>
        public void LoadCollisionContent()
        {
            if (this.isContentLoaded)
            {
                return;
            }

            // Finds all collison tags for each type of prop (model).
            List<object> tags = new List<object>(100);
            List<InstanceContainer> collisionContainers = new List<InstanceContainer>(20);

            if (doProps)
            {
                string priorModelName = null;
                string priorCollisionName = null;
                Model priorModel = null, priorCollisionModel = null;
                foreach (PropCollectionInfo info in this.propsInfo)
                {
                    foreach (string modelName in info.modelsInPropCollection)
                    {
                        // Get the prop model to use for collision.
                        if (priorModelName == null || !priorModelName.Equals(modelName))
                        {
                            priorModelName = modelName;
                            priorModel = content.Load<Model>(priorModelName);
                        }

                        // A model with no tag of its own uses its "_Collision" companion. A
                        // missing companion adds null, so tags stay one per model name.
                        if (priorModel.Tag == null)
                        {
                            // Checks for a _Collision model that corresponds to the prop model.
                            string collisionModelName = priorModelName + "_Collision";

                            if (priorCollisionName == null || !priorCollisionName.Equals(collisionModelName))
                            {
                                priorCollisionName = collisionModelName;
                                
                                try
                                {
                                    // The missing-asset exception is swallowed so that props
                                    // without a collision model still load.
                                    priorCollisionModel = content.Load<Model>(priorCollisionName);
                                }
                                catch (Exception)
                                {
                                    priorCollisionModel = null;
                                }
                            }

                            tags.Add(priorCollisionModel == null ? null : priorCollisionModel.Tag);
                        }
                        else
                        {
                            tags.Add(priorModel.Tag);
                        }
                    }

                    collisionContainers.AddRange(InstanceManager.Instance.ContainerList.
                        GetRange(info.instanceContainerStartIndex, info.instanceContainerCount));
                }
            }

            // Create a terrain collision for phsyics of the terrain and props.
            CollisionManager.Instance.CreateTerrainCollision(this.terrain, this.terrainModel,
                collisionContainers, tags, this.terrainWorld,
                new int[] { CollisionTag.Terrain, CollisionTag.Platform }, AvaGlide.COLLISION_SCALE);

            // Remove model and props storage information from memory (at least in this class).
            this.terrainModel = null;
            // These are dropped once collision is built. This method must run after
            // LoadRenderContent and only once per load.
            this.propsInfo = null;
        }

        /// <summary>
        /// Loads the particles content.
        /// </summary>
        public void LoadParticlesContent()
        {
            if (this.isContentLoaded && !this.IsNewChallengeInOldWorld)
            {
                return;
            }

            // There are two particle sets, one per split-screen player, indexed by the
            // particlesIndex used in UpdateParticles and ShowCloudParticles.
            this.skyMotes = new SkyMotesParticleSystem[2];
            this.clouds = new CloudsParticleSystem[2];

            for (int i = 0; i < 2; i++)
            {
                this.skyMotes[i] = new SkyMotesParticleSystem(null);
                RenderManager.Instance.ParticleSystemManager.AddParticleSystem(this.skyMotes[i]);
                this.skyMotes[i].AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, this.thermalsAndParticlesContent,
                    RenderManager.Instance.ParticlesSpriteBatch);

                this.clouds[i] = new CloudsParticleSystem(null);
                RenderManager.Instance.ParticleSystemManager.AddParticleSystem(this.clouds[i]);
                this.clouds[i].AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, thermalsAndParticlesContent,
                    RenderManager.Instance.ParticlesSpriteBatch);
            }

            for (int i = 0; i < thermals.Count; i++)
            {
                this.thermals[i].LoadParticlesContent(this.thermalsAndParticlesContent);
            }
        }

        /// <summary>
        /// Submits this instance to render.
        /// A huge hitch in gameplay has occurred on PC and Xbox when this is done after loading screen
        /// (due to having to submit stuff to the render manager).
        /// </summary>
        public void SubmitToRender()
        {
            // A reload in an old world submits only the new weather and birds, then clears the
            // flags that LoadRenderContent and the other loaders read.
            if (this.isContentLoaded)
            {
                if (this.isNewWeatherInOldWorld)
                {
                    this.weather.SubmitToRender();
                    this.isNewWeatherInOldWorld = false;
                }

                if (this.IsNewChallengeInOldWorld)
                {
                    InstanceManager.Instance.SubmitToRender(this.birdContainerStartIndex, this.birdContainerEndIndex);
                    this.IsNewChallengeInOldWorld = false;
                }

                return;
            }

            RenderManager.Instance.Submit(this.terrain);

            this.weather.SubmitToRender();

            // Add props to render manager.
            InstanceManager.Instance.SubmitToRender(this.propsContainerStartIndex, this.propsContainerEndIndex);

            // Add birds to render manager.
            InstanceManager.Instance.SubmitToRender(this.birdContainerStartIndex, this.birdContainerEndIndex);

            // Everything is marked loaded only after submission, so the load methods skip work on
            // later calls.
            this.isContentLoaded = true;
        }

        /// <summary>
        /// Remove world objects from render manager.
        /// </summary>
        public void ClearFromRender()
        {
            RenderManager.Instance.Remove(this.terrain);

            this.weather.ClearFromRender();

            InstanceManager.Instance.ClearFromRender(
                this.propsContainerStartIndex,
                this.propsContainerEndIndex);

            InstanceManager.Instance.UnloadInstances(
                this.propsContainerStartIndex,
                this.propsContainerEndIndex);

            InstanceManager.Instance.ClearFromRender(
                this.birdContainerStartIndex,
                this.birdContainerEndIndex);

            InstanceManager.Instance.UnloadInstances(
                this.birdContainerStartIndex,
                this.birdContainerEndIndex);

            // The bird range is zeroed so that a later unload does not touch containers that have
            // been reused.
            this.birdContainerStartIndex = 0;
            this.birdContainerEndIndex = 0;
        }

        /// <summary>
        /// Starts the wind sounds.
        /// </summary>
        public void StartWindSounds(BaseCamera camera, Glider glider)
        {
            StartWindSounds(camera, glider, 0);
        }

        /// <summary>
        /// Starts the wind sounds.
        /// </summary>
        public void StartWindSounds(BaseCamera camera, Glider glider, int player)
        {
            GetSoundVelocityCallback velocityCallback = camera.GetVelocityCallback;
            if (glider != null)
            {
                velocityCallback = glider.GetGliderSoundVelocityCallback;
            }

            // Cue handles are stored per player (0 or 1) so that StopWindSounds can stop that
            // player's pair.
            leftEarWindCue[player] = SoundManager.Instance.PlayCue("Wind_Left", camera.GetLeftEarPosition(),
                camera.GetVelocity(), camera.GetLeftEarSoundPositionCallback, velocityCallback);

            rightEarWindCue[player] = SoundManager.Instance.PlayCue("Wind_Right", camera.GetRightEarPosition(),
                camera.GetVelocity(), camera.GetRightEarSoundPositionCallback, velocityCallback);
        }

        /// <summary>
        /// Stops the wind sounds.
        /// </summary>
        public void StopWindSounds()
        {
            StopWindSounds(0);
        }

        /// <summary>
        /// Stops the wind sounds.
        /// </summary>
        public void StopWindSounds(int player)
        {
            SoundManager.Instance.StopCue(leftEarWindCue[player]);
            SoundManager.Instance.StopCue(rightEarWindCue[player]);
        }

        /// <summary>
        /// Starts the ambient sounds.
        /// </summary>
        public void StartAmbientSounds()
        {
            // The smoothing state restarts at the maximum so that ambience fades in from far away.
            this.previousWaterDistance = MAX_AMBIENT_DISTANCE;
            this.previousTerrainDistance = MAX_AMBIENT_DISTANCE;
            this.previousHighTerrainDistance = MAX_HIGH_AMBIENT_DISTANCE;

            // Ambient sounds
            SoundManager.Instance.PlayAmbience(0, this.terrainAmbienceName, "AmbientDistance",
                this.getTerrainDistanceCallback, MAX_AMBIENT_DISTANCE);
            SoundManager.Instance.PlayAmbience(1, this.waterAmbienceName, "AmbientDistance",
                this.getWaterDistanceCallback, MAX_AMBIENT_DISTANCE);
            SoundManager.Instance.PlayAmbience(2, this.highTerrainAmbienceName, "AmbientDistance",
                this.getHighTerrainDistanceCallback, MAX_HIGH_AMBIENT_DISTANCE);
        }

        /// <summary>
        /// Gets the position of terrain directly below glider.
        /// </summary>
        /// <returns>Position of terrain directly below glider.</returns>
        public Vector3 GetTerrainPositionBelowGlider()
        {
            Vector3 lowestCameraPosition = CameraManager.Instance.CurrentCamera.Position;
            this.lowestCameraHeight = lowestCameraPosition.Y;

            BaseCamera[] currentCameras = CameraManager.Instance.CurrentCameras;

            // Yucky and problematic to assume primary camera is at index 0...oh well
            for (int i = 1; i < 4; ++i)
            {
                BaseCamera camera = currentCameras[i];

                if ((camera != null) && (camera.Position.Y < lowestCameraPosition.Y))
                {
                    lowestCameraPosition = camera.Position;
                    this.lowestCameraHeight = camera.Position.Y;
                }
            }

            // The result's Y is the lowest camera height minus the lowest glider altitude. Callers
            // test it against zero and shore height as the ground height below.
            lowestCameraPosition.Y -= this.lowestGliderAbsAltitude;

            return lowestCameraPosition;
        }

        /// <summary>
        /// Gets the high terrain distance.
        /// </summary>
        /// <returns>The calculated high terrain distance.</returns>
        public float GetHighTerrainDistance()
        {
            // The search starts at zero, so cameras below zero height count as height 0.
            float highestCameraHeight = 0f;

            BaseCamera[] currentCameras = CameraManager.Instance.CurrentCameras;

            for (int i = 0; i < 4; ++i)
            {
                BaseCamera camera = currentCameras[i];

                if ((camera != null) && (camera.Position.Y > highestCameraHeight))
                {
                    highestCameraHeight = camera.Position.Y;
                }
            }

            // The distance is measured from a fixed height of 700, not from the terrain. A camera
            // at 900 gives 200, which is under 650, so the high ambience fades in.
            float distFromTerrain = Math.Abs(highestCameraHeight - HIGH_AMBIENT_HEIGHT);

            float value = MAX_HIGH_AMBIENT_DISTANCE;
            float constrValue = Math.Min(distFromTerrain, MAX_HIGH_AMBIENT_DISTANCE);

            if (distFromTerrain < MAX_HIGH_AMBIENT_DISTANCE)
            {
                value = MathHelper.Lerp(this.previousHighTerrainDistance, distFromTerrain,
                    LERP_TO_HIGH_AMBIENT_DISTANCE);
            }
            else
            {
                value = MathHelper.Lerp(this.previousHighTerrainDistance, constrValue,
                    LERP_FROM_HIGH_AMBIENT_DISTANCE);
            }

            this.previousHighTerrainDistance = value;
            return value;
        }

        /// <summary>
        /// Gets the terrain distance.
        /// </summary>
        /// <returns>The calculated terrain distance.</returns>
        public float GetTerrainDistance()
        {
            Vector3 lowestTerrainPosition = GetTerrainPositionBelowGlider();

            // Each call reads and writes previousTerrainDistance. Calling it more often than the
            // sound system polls speeds up the smoothing.
            var dist = lowestGliderAbsAltitude;
            var camDist = lowestCameraHeight;
            var value = MAX_AMBIENT_DISTANCE;
            var constrValue = Math.Min(dist, MAX_AMBIENT_DISTANCE);

            // If a camera is below the glider altitude, the fade-out target is forced to the
            // maximum distance, so the terrain ambience recedes.
            if (camDist < dist)
            {
                constrValue = MAX_AMBIENT_DISTANCE;
            }

            // The sound only moves toward closer when over land (below-point height above zero)
            // and nearer than the last value. It approaches quickly at 0.1 per call and recedes
            // slowly at 0.005 per call. For example, from 450 toward 100 the first call gives 415.
            if ((dist < MAX_AMBIENT_DISTANCE) &&
                (lowestTerrainPosition.Y > 0f) && (dist < this.previousTerrainDistance))
            {
                value = MathHelper.Lerp(this.previousTerrainDistance, dist,
                    LERP_TO_AMBIENT_DISTANCE);
            }
            else
            {
                value = MathHelper.Lerp(this.previousTerrainDistance, constrValue,
                    LERP_FROM_AMBIENT_DISTANCE);
            }

            this.previousTerrainDistance = value;
            return value;
        }

        /// <summary>
        /// Gets the water distance.
        /// </summary>
        /// <returns>The calculated water distance.</returns>
        public float GetWaterDistance()
        {
            Vector3 lowestTerrainPosition = GetTerrainPositionBelowGlider();

            var camDist = lowestCameraHeight;
            var value = MAX_AMBIENT_DISTANCE;
            var constrValue = Math.Min(camDist, MAX_AMBIENT_DISTANCE);

            // Above high ground and above shore height, the water ambience is pushed out to its
            // maximum distance.
            if ((lowestTerrainPosition.Y >= SHORE_HEIGHT) && (camDist > SHORE_HEIGHT))
            {
                constrValue = MAX_AMBIENT_DISTANCE;
            }

            // Water only approaches when the ground below is below shore height. It uses the
            // camera height, not the glider altitude.
            if ((camDist < MAX_AMBIENT_DISTANCE) && (lowestTerrainPosition.Y < SHORE_HEIGHT) &&
                (camDist < this.previousWaterDistance))
            {
                value = MathHelper.Lerp(this.previousWaterDistance, camDist,
                    LERP_TO_AMBIENT_DISTANCE);
            }
            else
            {
                value = MathHelper.Lerp(this.previousWaterDistance, constrValue,
                    LERP_FROM_AMBIENT_DISTANCE);
            }

            this.previousWaterDistance = value;
            return value;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // The high-terrain smoothing value is not reset here, unlike in StartAmbientSounds.
            this.previousWaterDistance = MAX_AMBIENT_DISTANCE;
            this.previousTerrainDistance = MAX_AMBIENT_DISTANCE;
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload()
        {
            terrain.Clear();
            terrain = null;

            CollisionManager.Instance.RemoveTerrainCollision();

            // Particles and thermals are unloaded before the weather and the main content are
            // released.
            this.UnloadParticlesAndThermals();

            weather.Unload();
            weather = null;

            content.Unload();
            content = null;

            SoundManager.Instance.StopAllCuesNow();
            SoundManager.Instance.StopAmbience();
            SoundManager.Instance.EmptyGarbage();

            RenderManager.Instance.Clear();

            isContentLoaded = false;
        }

        /// <summary>
        /// Unloads the particles and thermals.
        /// </summary>
        public void UnloadParticlesAndThermals()
        {
            for (int i = 0; i < skyMotes.Length; ++i)
            {
                this.skyMotes[i].RemoveAllParticles();
                RenderManager.Instance.ParticleSystemManager.RemoveParticleSystem(this.skyMotes[i]);
            }

            this.skyMotes = null;

            for (int i = 0; i < clouds.Length; ++i)
            {
                this.clouds[i].RemoveAllParticles();
                RenderManager.Instance.ParticleSystemManager.RemoveParticleSystem(this.clouds[i]);
            }

            this.clouds = null;

            int t;
            for (t = 0; t < thermals.Count; ++t)
            {
                this.thermals[t].Unload();
            }

            this.thermals.Clear();
            this.thermals = null;

            if (this.thermalSpiralsVertexBuffer != null)
            {
                this.thermalSpiralsVertexBuffer.Dispose();
            }

            this.thermalSpiralsVertexBuffer = null;

            this.birds.Clear();
            this.birds = null;

            InstanceManager.Instance.ClearFromRender(this.birdContainerStartIndex, this.birdContainerEndIndex);
            InstanceManager.Instance.UnloadInstances(this.birdContainerStartIndex, this.birdContainerEndIndex);
            this.birdContainerStartIndex = 0;
            this.birdContainerEndIndex = 0;

            if (this.thermalsAndParticlesContent != null)
            {
                this.thermalsAndParticlesContent.Unload();
                this.thermalsAndParticlesContent = null;
            }
        }

        /// <summary>
        /// Updates this instance of the world.
        /// </summary>
        /// <param name="gameTime">A snapshot of game timing values provided by the framework.</param>
        /// <param name="cameras">The cameras.</param>
        /// <param name="gliders">The gliders.</param>
        public void Update(GameTime gameTime, BaseCamera[] cameras, Glider[] gliders)
        {
            // The cameras array must hold at least two entries, even in single-player.
            this.cameraPositions[0] = cameras[0].Position;
            this.cameraPositions[1] = cameras[1].Position;

            this.weather.Update(gameTime, cameras);

            // This is the same array as cameraPositions, not a copy. Writing glider positions into
            // it overwrites the camera positions that the birds and the terrain distance queries
            // below read.
            Vector3[] watchPositions = this.cameraPositions;
            if (gliders != null)
            {
                if (gliders[0] != null)
                {
                    watchPositions[0] = gliders[0].Position;
                }

                if (gliders[1] != null)
                {
                    watchPositions[1] = gliders[1].Position;
                }
            }

            float highestThermalForce = 0f;
            float highestThermalForce2 = 0f;

            // A rim distance of 1 means no nearby thermal. Gliders then receive a zero offset with
            // distance 1.
            float closestThermalDist = 1f;
            float closestThermalDist2 = 1f;

            Vector2 closestThermalHorizOffset = Vector2.Zero;
            Vector2 closestThermalHorizOffset2 = Vector2.Zero;

            // Process Thermal collisions
            for (int t = 0; t < thermals.Count; t++)
            {
                float distFromThermalRim;
                highestThermalForce = Math.Max(highestThermalForce,
                    thermals[t].GetForceForGlider(watchPositions[0], out distFromThermalRim));

                // The offset is taken before the minimum is updated, so it belongs to the thermal
                // whose rim distance is smallest so far. Distances of 1 or more never record an
                // offset.
                if (distFromThermalRim < closestThermalDist)
                {
                    closestThermalHorizOffset = new Vector2(thermals[t].Position.X, thermals[t].Position.Z);
                }

                closestThermalDist =
                    Math.Min(closestThermalDist, distFromThermalRim);

                highestThermalForce2 = Math.Max(highestThermalForce2,
                    thermals[t].GetForceForGlider(watchPositions[1], out distFromThermalRim));

                if (distFromThermalRim < closestThermalDist2)
                {
                    closestThermalHorizOffset2 = new Vector2(thermals[t].Position.X, thermals[t].Position.Z);
                }

                closestThermalDist2 =
                    Math.Min(closestThermalDist2, distFromThermalRim);
            }

            // Update birds
            for (int b = 0; b < birds.Count; b++)
            {
                Bird bird = birds[b];

                bird.Update(gameTime, cameraPositions);

                InstanceManager.Instance.ContainerList[bird.InstanceContainerIndex].transforms[bird.InstanceIndex] = bird.Transform;
            }

            float abs;
            float abs2;

            if (gliders == null)
            {
                abs = CollisionManager.Instance.GetVerticalDistanceToTerrain(cameraPositions[0] * AvaGlide.COLLISION_SCALE) *
                    AvaGlide.INV_COLLISION_SCALE;

                abs2 = CollisionManager.Instance.GetVerticalDistanceToTerrain(cameraPositions[1] * AvaGlide.COLLISION_SCALE) *
                    AvaGlide.INV_COLLISION_SCALE;
            }
            else
            {
                // With gliders supplied, a null slot falls back to the camera's distance to
                // terrain, so the lowest altitude below always takes both players into account.
                if (gliders[0] != null)
                {
                    abs = gliders[0].AbsoluteAltitude;

                    // Lift is assigned only when it changes, so a glider property setter does not
                    // run every frame.
                    if (gliders[0].ThermalLift != highestThermalForce)
                    {
                        gliders[0].ThermalLift = highestThermalForce;
                    }

                    // Set relative thermal position.
                    if (closestThermalDist < 1f)
                    {
                        gliders[0].SetNearestThermal(closestThermalHorizOffset, closestThermalDist);
                    }
                    else
                    {
                        gliders[0].SetNearestThermal(Vector2.Zero, 1f);
                    }
                }
                else
                {
                    abs = CollisionManager.Instance.GetVerticalDistanceToTerrain(cameraPositions[0] * AvaGlide.COLLISION_SCALE) *
                        AvaGlide.INV_COLLISION_SCALE;
                }

                if (gliders[1] != null)
                {

                    abs2 = gliders[1].AbsoluteAltitude;

                    if (gliders[1].ThermalLift != highestThermalForce2)
                    {
                        gliders[1].ThermalLift = highestThermalForce2;
                    }

                    // Set relative thermal position.
                    if (closestThermalDist2 < 1f)
                    {
                        gliders[1].SetNearestThermal(closestThermalHorizOffset2, closestThermalDist2);
                    }
                    else
                    {
                        gliders[1].SetNearestThermal(Vector2.Zero, 1f);
                    }
                }
                else
                {
                    abs2 = CollisionManager.Instance.GetVerticalDistanceToTerrain(cameraPositions[1] * AvaGlide.COLLISION_SCALE) *
                        AvaGlide.INV_COLLISION_SCALE;
                }
            }

            // The lower of the two altitudes drives the terrain ambience, so the player nearest
            // the ground decides how loud it is.
            this.lowestGliderAbsAltitude = Math.Min(abs, abs2);
        }

        /// <summary>
        /// Updates this instance of the world (single camera).
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="cameraPosition">The camera position.</param>
        /// <param name="glider">The glider.</param>
        public void Update(GameTime gameTime, Vector3 cameraPosition, Glider glider)
        {
            this.weather.Update(gameTime, cameraPosition);

            Vector3 watchPosition = cameraPosition;
            if (glider != null)
            {
                watchPosition = glider.Position;
            }

            float highestThermalForce = 0f;
            float closestThermalDist = 1f;
            Vector2 closestThermalHorizOffset = Vector2.Zero;

            // Process Thermal collisions
            for (int t = 0; t < thermals.Count; t++)
            {
                float distFromThermalRim;
                highestThermalForce = Math.Max(highestThermalForce,
                    thermals[t].GetForceForGlider(watchPosition, out distFromThermalRim));

                if (distFromThermalRim < closestThermalDist)
                {
                    closestThermalHorizOffset = new Vector2(thermals[t].Position.X, thermals[t].Position.Z);
                }

                closestThermalDist =
                    Math.Min(closestThermalDist, distFromThermalRim);
            }

            // Update birds
            for (int b = 0; b < birds.Count; b++)
            {
                Bird bird = birds[b];

                // The single-camera update passes birds a squared distance, while the split-screen
                // update passes both camera positions.
                bird.Update(gameTime, Vector3.DistanceSquared(bird.Transform.Translation, cameraPosition));

                InstanceManager.Instance.ContainerList[bird.InstanceContainerIndex].transforms[bird.InstanceIndex] = bird.Transform;
            }

            if (glider == null)
            {
                this.lowestGliderAbsAltitude = CollisionManager.Instance.GetVerticalDistanceToTerrain(cameraPosition *
                    AvaGlide.COLLISION_SCALE) * AvaGlide.INV_COLLISION_SCALE;
            }
            else
            {
                if (glider.ThermalLift != highestThermalForce)
                {
                    glider.ThermalLift = highestThermalForce;
                }

                if (closestThermalDist < 1f)
                {
                    glider.SetNearestThermal(closestThermalHorizOffset, closestThermalDist);
                }
                else
                {
                    glider.SetNearestThermal(Vector2.Zero, 1f);
                }

                this.lowestGliderAbsAltitude = glider.AbsoluteAltitude;
            }
        }

        /// <summary>
        /// Updates the particles effects and positions.
        /// </summary>
        /// <param name="gameTime">A snapshot of game timing values provided by the framework.</param>
        /// <param name="cameras">The cameras.</param>
        public void UpdateParticles(GameTime gameTime, BaseCamera[] cameras)
        {
            int particlesIndex = 0;
            // Particle systems are filled densely by non-null cameras. Only two are created, so
            // more than two non-null cameras would overrun the arrays.
            for (int i = 0; i < cameras.Length; i++)
            {
                BaseCamera camera = cameras[i];

                if (camera != null)
                {
                    // The emitter follows the camera each frame, so motes and clouds always
                    // surround the viewer.
                    this.skyMotes[particlesIndex].Emitter.PositionData.Position = cameras[i].Position;
                    this.skyMotes[particlesIndex].Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    this.clouds[particlesIndex].Emitter.PositionData.Position = cameras[i].Position;
                    this.clouds[particlesIndex].Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                    particlesIndex++;
                }
            }

            for (int i = 0; i < thermals.Count; i++)
            {
                thermals[i].UpdateParticles(gameTime, cameras);
            }
        }

        /// <summary>
        /// Sets the visibility of thermals for emission visibility.
        /// </summary>
        public void ShowThermalsForCamera(BaseCamera cam)
        {
            for (int i = 0; i < thermals.Count; ++i)
            {
                this.thermals[i].SetVisibilityForCamera(cam);
            }
        }

        /// <summary>
        /// Updates the thermal model transforms to the thermalTransforms array.
        /// Calls are then made to DrawThermals to do a hardware instanced draw to the render device.
        /// </summary>
        public void UpdateThermalTransforms()
        {
            this.visibleThermalModelsCount = 0;
            for (int i = 0; i < thermals.Count; i++)
            {
                // A thermal that is fully faded is skipped as well as one outside the frustum, so
                // no zero-alpha instances are drawn.
                if (thermals[i].InFrustum && thermals[i].ThermalOpacity > 0f)
                {
                    // The visible thermals are packed to the front of the arrays. The arrays are
                    // sized to the thermal count taken at load, so the thermal list must not grow
                    // beyond that count.
                    this.thermalTransforms[this.visibleThermalModelsCount] = thermals[i].World;

                    this.thermalColours[this.visibleThermalModelsCount] =
                        Thermal.SpiralTint * thermals[i].ThermalOpacity;

                    this.visibleThermalModelsCount++;
                }
            }
        }

        /// <summary>
        /// Shows the cloud particles.  Used for transitioning to other worlds that have cloud particles.
        /// </summary>
        /// <param name="particlesIndex">Index of the particle list to access (split screen support).</param>
        /// <param name="show">if set to <c>true</c> [show].</param>
        public void ShowCloudParticles(int particlesIndex, bool show)
        {
            this.skyMotes[particlesIndex].Visible = show;
            this.clouds[particlesIndex].Visible = show;
        }

        /// <summary>
        /// Clears the cloud particles.  Used for transitioning to other worlds that have cloud particles.
        /// </summary>
        /// <param name="particlesIndex">Index of the particle list to access (split screen support).</param>
        public void ClearCloudParticles(int particlesIndex)
        {
            this.skyMotes[particlesIndex].RemoveAllParticles();
            this.clouds[particlesIndex].RemoveAllParticles();
        }

        /// <summary>
        /// Draws the thermals with a hardware instanced draw, after filling the instance data
        /// with the transforms of the visible thermals.
        /// </summary>
        public void DrawThermals(Matrix view, Matrix projection)
        {
            // The instance data is rebuilt on every draw, so each split-screen view uses its own
            // frustum results.
            UpdateThermalTransforms();

            if (this.visibleThermalModelsCount <= 0)
            {
                return;
            }

            RasterizerState state = RenderManager.Instance.Graphics.GraphicsDevice.RasterizerState;
            RenderManager.Instance.Graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            RenderManager.Instance.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            RenderManager.Instance.Graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // Update translations in vertex buffer
            this.thermalSpiralsVertexBuffer.SetData<Matrix>(0, this.thermalTransforms, 0,
                this.visibleThermalModelsCount, instanceVertexDeclaration.VertexStride, SetDataOptions.Discard);

            // The colours go into the same buffer without discarding it, so the matrices just
            // written stay. Only the first visibleThermalModelsCount entries hold current data.
            this.thermalSpiralsVertexBuffer.SetData<Vector4>(64, this.thermalColours, 0,
                this.visibleThermalModelsCount, instanceVertexDeclaration.VertexStride, SetDataOptions.NoOverwrite);

            // Render the vertex buffer
            foreach (ModelMesh mesh in this.thermalModel.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    RenderManager.Instance.Graphics.GraphicsDevice.SetVertexBuffers(this.thermalVertexBufferBindings);
                    RenderManager.Instance.Graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;

                    Effect effect = meshPart.Effect;

                    // The effect on the spiral model must define a "HardwareInstancing" technique
                    // and World, View and Projection parameters.
                    effect.CurrentTechnique = effect.Techniques["HardwareInstancing"];

                    effect.Parameters["World"].SetValue(this.thermalModelBones[mesh.ParentBone.Index]);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        // Every mesh part binds the same instance stream, so all visible thermals
                        // are drawn in one call per pass.
                        RenderManager.Instance.Graphics.GraphicsDevice.DrawInstancedPrimitives(
                            PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex,
                            meshPart.PrimitiveCount, this.visibleThermalModelsCount);
                    }
                }
            }

            // Blend state is restored to Additive rather than to its value on entry, and depth to
            // Default. Only the rasterizer state is saved and put back.
            RenderManager.Instance.Graphics.GraphicsDevice.RasterizerState = state;
            RenderManager.Instance.Graphics.GraphicsDevice.BlendState = BlendState.Additive;
            RenderManager.Instance.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
