// Stand-in for DPSF (Dynamic Particle System Framework): the generic particle system base class
// the game's sprite particle systems derive from. Written from those systems and their callers:
// it keeps a pool of particles, emits at the emitter's rate, runs the system's initialization
// function on each new particle and its every-time events on each living particle, ages and
// removes particles, and draws each living particle through the system's DrawSprite.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DPSF
{
    /// <summary>
    /// Base class of a particle system with particles of type TParticle.
    /// </summary>
    /// <typeparam name="TParticle">The particle type.</typeparam>
    /// <typeparam name="TVertex">The vertex type the particles are drawn with.</typeparam>
    public class DPSF<TParticle, TVertex> : IDPSFParticleSystem
        where TParticle : DPSFParticle, new()
        where TVertex : struct
    {
        #region Delegates

        /// <summary>
        /// Sets up a newly emitted particle.
        /// </summary>
        public delegate void InitializeParticleDelegate(TParticle cParticle);

        /// <summary>
        /// Updates one living particle.
        /// </summary>
        public delegate void UpdateParticleDelegate(TParticle cParticle, float fElapsedTimeInSeconds);

        /// <summary>
        /// Updates the particle system as a whole.
        /// </summary>
        public delegate void UpdateParticleSystemDelegate(float fElapsedTimeInSeconds);

        #endregion

        #region Event Lists

        /// <summary>
        /// A list of functions that run on every update, in the order they were added.
        /// </summary>
        /// <typeparam name="TDelegate">The kind of function.</typeparam>
        public class EveryTimeEventList<TDelegate> where TDelegate : class
        {
            /// <summary>
            /// The functions, in the order they were added.
            /// </summary>
            internal List<TDelegate> events = new List<TDelegate>();

            /// <summary>
            /// Adds a function that runs on every update.
            /// </summary>
            public void AddEveryTimeEvent(TDelegate everyTimeEvent)
            {
                events.Add(everyTimeEvent);
            }

            /// <summary>
            /// Removes every function.
            /// </summary>
            public void RemoveAllEvents()
            {
                events.Clear();
            }
        }

        #endregion

        #region Fields

        private Game game;
        private GraphicsDevice graphicsDevice;
        private ContentManager contentManager;
        private SpriteBatch spriteBatch;
        private Texture2D texture;

        private Effect effect;
        private RenderProperties renderProperties;
        private Emitter emitter;
        private RandomNumbers randomNumber;
        private AutoMemoryManagerSettings autoMemoryManagerSettings;

        private EveryTimeEventList<UpdateParticleDelegate> particleEvents;
        private EveryTimeEventList<UpdateParticleSystemDelegate> particleSystemEvents;
        private InitializeParticleDelegate particleInitializationFunction;

        private List<TParticle> activeParticles = new List<TParticle>();
        private Stack<TParticle> inactiveParticles = new Stack<TParticle>();
        private int maxNumberOfParticles;

        private Matrix world = Matrix.Identity;
        private Matrix view = Matrix.Identity;
        private Matrix projection = Matrix.Identity;

        private int updatesPerSecond;
        private float timeSinceLastUpdate;
        private bool visible = true;
        private bool isInitialized;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the particle system. It does nothing until it is initialized.
        /// </summary>
        /// <param name="game">The game, or null.</param>
        public DPSF(Game game)
        {
            this.game = game;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the game given to the constructor.
        /// </summary>
        protected Game Game
        {
            get { return game; }
        }

        /// <summary>
        /// Gets the graphics device given at initialization.
        /// </summary>
        protected GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        /// <summary>
        /// Gets the content manager given at initialization.
        /// </summary>
        protected ContentManager ContentManager
        {
            get { return contentManager; }
        }

        /// <summary>
        /// Gets the texture the particles are drawn with.
        /// </summary>
        protected Texture2D Texture
        {
            get { return texture; }
        }

        /// <summary>
        /// Gets or sets the effect the particle system is drawn with.
        /// </summary>
        public Effect Effect
        {
            get { return effect; }
            protected set { effect = value; }
        }

        /// <summary>
        /// Gets the render states the particle system asks for.
        /// </summary>
        protected RenderProperties RenderProperties
        {
            get { return renderProperties; }
        }

        /// <summary>
        /// Gets the emitter the particles are born from.
        /// </summary>
        public Emitter Emitter
        {
            get { return emitter; }
        }

        /// <summary>
        /// Gets the random number generator for initializing particles.
        /// </summary>
        protected RandomNumbers RandomNumber
        {
            get { return randomNumber; }
        }

        /// <summary>
        /// Gets the settings of the particle pool.
        /// </summary>
        protected AutoMemoryManagerSettings AutoMemoryManagerSettings
        {
            get { return autoMemoryManagerSettings; }
        }

        /// <summary>
        /// Gets the events run on every living particle on each update.
        /// </summary>
        protected EveryTimeEventList<UpdateParticleDelegate> ParticleEvents
        {
            get { return particleEvents; }
        }

        /// <summary>
        /// Gets the events run on the particle system on each update.
        /// </summary>
        protected EveryTimeEventList<UpdateParticleSystemDelegate> ParticleSystemEvents
        {
            get { return particleSystemEvents; }
        }

        /// <summary>
        /// Gets or sets the function that sets up each newly emitted particle.
        /// </summary>
        protected InitializeParticleDelegate ParticleInitializationFunction
        {
            get { return particleInitializationFunction; }
            set { particleInitializationFunction = value; }
        }

        /// <summary>
        /// Gets or sets how many times a second the particles are updated. 0 updates them on every
        /// call to Update.
        /// </summary>
        public int UpdatesPerSecond
        {
            get { return updatesPerSecond; }
            set { updatesPerSecond = value; }
        }

        /// <summary>
        /// Gets the world matrix.
        /// </summary>
        protected Matrix World
        {
            get { return world; }
        }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        protected Matrix View
        {
            get { return view; }
        }

        /// <summary>
        /// Gets the projection matrix.
        /// </summary>
        protected Matrix Projection
        {
            get { return projection; }
        }

        /// <summary>
        /// Gets or sets whether the particle system is drawn.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Gets whether the particle system has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// Gets the number of living particles.
        /// </summary>
        public int NumberOfActiveParticles
        {
            get { return activeParticles.Count; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the particle system with its settings and events.
        /// </summary>
        public virtual void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Initializes a particle system whose particles are sprites drawn through a SpriteBatch.
        /// Calls InitializeRenderProperties and then AfterInitialize.
        /// </summary>
        /// <param name="cGraphicsDevice">The graphics device.</param>
        /// <param name="cContentManager">The content manager.</param>
        /// <param name="iNumberOfParticlesToAllocateMemoryFor">How many particles the pool starts with.</param>
        /// <param name="iMaxNumberOfParticlesToAllow">How many particles may live at once.</param>
        /// <param name="cTexture">The texture the particles are drawn with.</param>
        /// <param name="cSpriteBatch">The SpriteBatch the particles are drawn through.</param>
        protected void InitializeSpriteParticleSystem(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            int iNumberOfParticlesToAllocateMemoryFor, int iMaxNumberOfParticlesToAllow, Texture2D cTexture, SpriteBatch cSpriteBatch)
        {
            graphicsDevice = cGraphicsDevice;
            contentManager = cContentManager;
            texture = cTexture;
            spriteBatch = cSpriteBatch;

            activeParticles.Clear();
            inactiveParticles.Clear();
            maxNumberOfParticles = iMaxNumberOfParticlesToAllow;
            for (int i = 0; i < iNumberOfParticlesToAllocateMemoryFor && i < maxNumberOfParticles; i++)
            {
                inactiveParticles.Push(new TParticle());
            }

            emitter = new Emitter();
            randomNumber = new RandomNumbers();
            autoMemoryManagerSettings = new AutoMemoryManagerSettings();
            particleEvents = new EveryTimeEventList<UpdateParticleDelegate>();
            particleSystemEvents = new EveryTimeEventList<UpdateParticleSystemDelegate>();
            renderProperties = new RenderProperties();
            timeSinceLastUpdate = 0.0f;

            InitializeRenderProperties();

            isInitialized = true;

            AfterInitialize();
        }

        /// <summary>
        /// Sets the render properties and the effect. Derived systems call the base first.
        /// </summary>
        protected virtual void InitializeRenderProperties()
        {
            renderProperties = new RenderProperties();
        }

        /// <summary>
        /// Called at the end of initialization.
        /// </summary>
        protected virtual void AfterInitialize()
        {
        }

        /// <summary>
        /// Called after the particle system is destroyed.
        /// </summary>
        protected virtual void AfterDestroy()
        {
        }

        #endregion

        #region Update

        /// <summary>
        /// Ages the living particles, removes those whose lifetime has run out, runs the every-time
        /// events on the rest, emits new particles at the emitter's rate and runs the system
        /// events. Works at the rate set by UpdatesPerSecond, saving up the time in between.
        /// </summary>
        /// <param name="fElapsedTimeInSeconds">Seconds since the last call.</param>
        public void Update(float fElapsedTimeInSeconds)
        {
            if (!isInitialized)
            {
                return;
            }

            timeSinceLastUpdate += fElapsedTimeInSeconds;
            if (updatesPerSecond > 0 && timeSinceLastUpdate < 1.0f / updatesPerSecond)
            {
                return;
            }

            float elapsedTime = timeSinceLastUpdate;
            timeSinceLastUpdate = 0.0f;

            // Update the living particles
            List<UpdateParticleDelegate> events = particleEvents.events;
            for (int i = activeParticles.Count - 1; i >= 0; i--)
            {
                TParticle particle = activeParticles[i];
                particle.elapsedTime += elapsedTime;

                if (particle.elapsedTime >= particle.Lifetime)
                {
                    activeParticles.RemoveAt(i);
                    inactiveParticles.Push(particle);
                    continue;
                }

                for (int j = 0; j < events.Count; j++)
                {
                    events[j](particle, elapsedTime);
                }
            }

            // Emit new particles
            int numberToEmit = emitter.GetNumberOfParticlesToEmit(elapsedTime);
            for (int i = 0; i < numberToEmit; i++)
            {
                TParticle particle;
                if (inactiveParticles.Count > 0)
                {
                    particle = inactiveParticles.Pop();
                }
                else if (autoMemoryManagerSettings.MemoryManagementMode == AutoMemoryManagerModes.Automatic
                    && activeParticles.Count < maxNumberOfParticles)
                {
                    particle = new TParticle();
                }
                else
                {
                    break;
                }

                particle.Reset();
                if (particleInitializationFunction != null)
                {
                    particleInitializationFunction(particle);
                }
                activeParticles.Add(particle);
            }

            List<UpdateParticleSystemDelegate> systemEvents = particleSystemEvents.events;
            for (int i = 0; i < systemEvents.Count; i++)
            {
                systemEvents[i](elapsedTime);
            }

            AfterUpdate(elapsedTime);
        }

        /// <summary>
        /// Called at the end of each update that did work.
        /// </summary>
        /// <param name="fElapsedTimeInSeconds">The time the update covered.</param>
        protected virtual void AfterUpdate(float fElapsedTimeInSeconds)
        {
        }

        /// <summary>
        /// Removes every living particle.
        /// </summary>
        public void RemoveAllParticles()
        {
            for (int i = 0; i < activeParticles.Count; i++)
            {
                inactiveParticles.Push(activeParticles[i]);
            }
            activeParticles.Clear();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Sets the camera's position.
        /// </summary>
        public virtual void SetCameraPosition(Vector3 cameraPosition)
        {
        }

        /// <summary>
        /// Sets the world, view and projection matrices used to draw.
        /// </summary>
        public void SetWorldViewProjectionMatrices(Matrix world, Matrix view, Matrix projection)
        {
            this.world = world;
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Draws every living particle through DrawSprite and the system's SpriteBatch, which the
        /// caller has begun, then calls AfterDraw.
        /// </summary>
        public void Draw()
        {
            if (!visible || !isInitialized)
            {
                return;
            }

            SetEffectParameters();

            for (int i = 0; i < activeParticles.Count; i++)
            {
                DrawSprite(activeParticles[i], spriteBatch);
            }

            AfterDraw();
        }

        /// <summary>
        /// Sets the effect's parameters before the particles are drawn.
        /// </summary>
        protected virtual void SetEffectParameters()
        {
        }

        /// <summary>
        /// Draws one particle through the SpriteBatch.
        /// </summary>
        /// <param name="Particle">The particle.</param>
        /// <param name="cSpriteBatch">The SpriteBatch to draw through.</param>
        protected virtual void DrawSprite(DPSFParticle Particle, SpriteBatch cSpriteBatch)
        {
        }

        /// <summary>
        /// Called after the particles are drawn.
        /// </summary>
        protected virtual void AfterDraw()
        {
        }

        #endregion
    }
}
