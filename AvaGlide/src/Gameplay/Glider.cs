/*
 * Simulates one player-controlled glider. Gamepad input sets target pitch and roll angles, and
 * Update eases the real angles toward them while steering yaw along the ground track. Update then
 * integrates lift, drag, gravity and thrust into velocity in substeps. The glider keeps its own
 * position and velocity and copies them into a Jitter rigid body each frame; after the physics
 * engine runs, PostCollisionUpdate either takes the body's state (after a contact or crash) or
 * integrates position itself, then handles the water plane at Y = 0. Contacts reported by the
 * collision event reduce health, play impact sounds and can crash the glider, which stops steering
 * and leaves only gravity. The expected order is the constructor, LoadRenderContent,
 * LoadCollisionContent and LoadParticleContent, then Update, PostCollisionUpdate and
 * UpdateParticles each frame; ReInitialize and UnloadContent depend on what those loaders create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DPSF;
using DPSF.ParticleSystems;
using Jitter.Collision;
using Jitter.Dynamics;
using Jitter.LinearMath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Effects;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    class Glider
    {
        /// <summary>
        /// Bundles the aerodynamic and handling parameters for one selectable glider; the
        /// index-based constructor reads every field of one entry and forwards it to the long
        /// constructor.
        /// </summary>
        struct GliderVariety
        {
            public string gliderName;

            public float surfaceArea;
            public float liftCoefficient;
            public float dragCoefficient;

            public float mass;

            /// <summary>
            /// sweetSpot is the angle of attack, in radians, at which UpdateFromPhysics reaches the
            /// full liftCoefficient; above it the glider counts as stalling. turnBias scales the
            /// roll easing rate by (1 + turnBias), so 0.5 rolls half again as fast and -0.5 half as
            /// fast.
            /// </summary>
            public float sweetSpot;
            public float turnBias;

            public GliderVariety(string gliderName, float surfaceArea, float liftCoefficient, float dragCoefficient, float mass, float sweetSpot, float turnBias)
            {
                this.gliderName = gliderName;

                this.surfaceArea = surfaceArea;
                this.liftCoefficient = liftCoefficient;
                this.dragCoefficient = dragCoefficient;
                
                this.mass = mass;

                this.sweetSpot = sweetSpot;
                this.turnBias = turnBias;
            }
        }

        /// <summary>
        /// Indexed by gliderVarietyIndex in the first constructor; an index outside 0..2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        static GliderVariety[] gliderVarieties =
            new GliderVariety[]
            {
                new GliderVariety("GliderStandard", 18, 0.33f, 0.0075f, 80, MathHelper.ToRadians(20), 0),
                new GliderVariety("GliderStandard", 15, 1, 0.0075f, 90, 0.4f, 0.5f),
                new GliderVariety("GliderStandard", 40, 0.7f, 0.025f, 100, 0.3f, -0.5f),
            };

        private const float METRES_TO_UNITS = 10;

        /// <summary>
        /// DEFAULT_PITCH is added to stick pitch in auto-centre mode; MAX_INPUT_ROLL and
        /// MAX_INPUT_PITCH bound the target angles and divide them in NormalisedAngles.
        /// </summary>
        private const float DEFAULT_PITCH = 0.08726647f;
        private const float MAX_INPUT_ROLL = 0.9519978f;
        private const float MAX_INPUT_PITCH = 1.2566371f;

        /// <summary>
        /// Air density shared by the lift, drag and terminal-speed formulas.
        /// </summary>
        private const float AIR_DENSITY = 1.29f;

        /// <summary>
        /// Downward acceleration, applied as mass * GRAVITY in the force sum and also used to
        /// derive terminalSpeed.
        /// </summary>
        private static float GRAVITY = 24.525002f;

        /// <summary>
        /// Integrated glider state. angles holds pitch in X, yaw in Y and roll in Z, in radians,
        /// matching the Matrix.CreateFromYawPitchRoll calls; targetAngles uses the same layout for
        /// where input and heading steering want the glider to be.
        /// </summary>
        struct GliderState
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 resultantForce;
            public Vector3 acceleration;
            public Vector3 angles;
            public Vector3 targetAngles;
        }

        /// <summary>
        /// Values recomputed from GliderState: orientation built from angles, velocityOrientation
        /// whose Forward is the flight direction and whose Up leans toward the body's Up, and an
        /// angular velocity toward the target angles that is handed to the rigid body.
        /// </summary>
        struct DerivedGliderState
        {
            public Matrix orientation;
            public Matrix velocityOrientation;

            public Vector3 angularVelocity;
        }

        /// <summary>
        /// startState is set once by the constructor and copied back by ReInitialize; currentState
        /// is what every update changes.
        /// </summary>
        private GliderState startState;
        private GliderState currentState;

        /// <summary>
        /// Height limit for the nearing-edge test as a fraction of worldSize; with worldSize 1000,
        /// any Y above 160 counts as nearing the edge.
        /// </summary>
        private static float maxHeightMult = 0.16f;

        private string gliderName;
        private DerivedGliderState derivedState;

        /// <summary>
        /// Two wing-trail systems, index 0 at the model's -X wingtip and index 1 at +X, plus one
        /// thermal system.
        /// </summary>
        private List<WingTrailParticleSystem> trailParticles;
        private GliderThermalParticleSystem thermalParticles;

        private float surfaceArea;
        private float liftCoefficient;
        private float sweetSpot;
        private float dragCoefficient;
        private float mass;
        /// <summary>
        /// Speed at which drag with the base coefficient balances gravity, fixed in the
        /// constructor; the starting speed and the trail strength are expressed relative to it.
        /// </summary>
        private float terminalSpeed;

        private float turnBias;

        /// <summary>
        /// Scales trigger thrust; at 0 the thrust target is always zero, so Thrust stays zero.
        /// </summary>
        private static float THRUST_FACTOR = 0;

        private SceneObject sceneObject;
        private Model gliderModel;

        private PlayerIndex player;

        /// <summary>
        /// Latest lift force vector from UpdateFromPhysics, exposed scaled down through Lift.
        /// </summary>
        private Vector3 lift;

        /// <summary>
        /// Jitter body kept in collision units: positions, velocities and forces are multiplied by
        /// AvaGlide.COLLISION_SCALE going in and by INV_COLLISION_SCALE coming out.
        /// </summary>
        private Jitter.Dynamics.RigidBody body;
        private bool crashed;

        /// <summary>
        /// thermalLift is the raw upward speed set from outside; effectiveThermalLift ramps toward
        /// its area-scaled value in UpdateFromPhysics and is added to Y in PostCollisionUpdate.
        /// </summary>
        private float thermalLift;
        private float effectiveThermalLift;

        private bool actionPressed;
        private bool extraActionPressed;

        /// <summary>
        /// collided is set by the collision event and cleared at the end of Update, so it covers
        /// contacts reported since the last Update; stalling is recomputed on every physics
        /// substep.
        /// </summary>
        private bool collided;
        private bool stalling;
        
        /// <summary>
        /// Pitch and roll easing: each *_INPUT_FACTOR scales how far toward the target the angle
        /// moves per second, and each *_LERP_TIME smooths the per-frame rate over roughly that many
        /// seconds.
        /// </summary>
        private const float PITCH_INPUT_FACTOR = 0.5f;
        private const float PITCH_INPUT_LERP_TIME = 0.4f;
        /// <summary>
        /// Physics substeps per Update when the glider is not in contact.
        /// </summary>
        private const int PHYSICS_ITERATIONS = 2;

        private const float ROLL_INPUT_FACTOR = 0.9f;
        private const float ROLL_INPUT_LERP_TIME = 0.33f;

        private const float YAW_INPUT_FACTOR = 6;

        /// <summary>
        /// Floors that keep the lift and drag coefficients and the areas from reaching zero in the
        /// force formulas.
        /// </summary>
        private const float MIN_LIFT_COEFFICIENT = 0.001f;
        private const float MIN_DRAG_COEFFICIENT = 0.001f;
        private const float MAX_DRAG_COEFFICIENT = 1f;
        
        private const float MIN_PLANAR_AREA = 1f;
        private const float MIN_SURFACE_AREA = 2f;

        private float absoluteAltitude;
        private float trueAltitude;
        private float airSpeed;
        private float groundSpeed;
        private float worldSize;
        private bool nearingEdgeOfWorld;

        /// <summary>
        /// Stored so UnloadContent can unsubscribe the same delegate instance it subscribed.
        /// </summary>
        private CollisionDetectedHandler collisionDetectHandler;

        /// <summary>
        /// Delegates built once in the constructor, so a playing cue can query the glider's current
        /// position or velocity each time it needs them.
        /// </summary>
        private GetSoundPositionCallback getSoundPositionCallback;
        private GetSoundPositionCallback getSoundLeftWingPositionCallback;
        private GetSoundPositionCallback getSoundRightWingPositionCallback;

        private GetSoundVelocityCallback getSoundVelocityCallback;

        /// <summary>
        /// Counts down in Update; an impact sound plays only once it is at or below zero, and then
        /// it is reset to TIME_BETWEEN_COLLISION_SOUNDS. Starting at -1 lets the first impact play
        /// at once.
        /// </summary>
        private float collisionSoundTime = -1;

        private Vector2 screenCentre;

        /// <summary>
        /// Both come from the player's stored settings; invertY is 1 or -1 and multiplies stick
        /// pitch.
        /// </summary>
        private bool autoCenter;
        private float invertY;

        const float NO_AUTOCENTER_PITCH_INPUT_FACTOR = 1.3f;
        const float NO_AUTOCENTER_ROLL_INPUT_FACTOR = 1.5f;
        
        /// <summary>
        /// Ranges 0..1, rising while B is held and falling after release; it blends in more drag,
        /// less lift and a nose-up pitch offset.
        /// </summary>
        private float flareMagnitude;
        private const float FLARE_DRAG_SCALE = 15;
        private const float FLARE_LIFT_SCALE = 0.25f;

        /// <summary>
        /// Smoothed per-frame pitch and roll changes; each is reset to zero when its angle reaches
        /// the target.
        /// </summary>
        private float rollRate;
        private float pitchRate;

        /// <summary>
        /// At full flare, stick pitch Y becomes Y * 0.2 - 0.3 and stick roll X becomes X * 0.3
        /// before they are turned into target angles.
        /// </summary>
        const float FLARE_PITCH_INPUT_OFFSET = -0.3f;
        const float FLARE_PITCH_INPUT_SCALE = 0.2f;
        const float FLARE_ROLL_INPUT_SCALE = 0.3f;
        
        /// <summary>
        /// Seconds for flareMagnitude to go from 0 to 1 and from 1 back to 0.
        /// </summary>
        const float FLARE_IN_TIME = 0.7f;
        const float FLARE_OUT_TIME = 0.7f;

        const float TIME_BETWEEN_COLLISION_SOUNDS = 0.5f;

        const float HAND_HORIZONTAL_OFFSET = 0.5f;
        const float HAND_VERTICAL_OFFSET = -0.025f;
        const float HAND_FORWARD_OFFSET = 0.1f;

        const float IMPACT_SPEED_FOR_SOUND = 5;

        /// <summary>
        /// Health starts at INITIAL_HEALTH and regenerates HEALTH_REGENERATION_RATE per second
        /// while not in contact; each impact costs its speed clamped to 5..100 times
        /// DAMAGE_FOR_IMPACT_FACTOR (0.25 to 5), times 10 against platforms.
        /// </summary>
        const float INITIAL_HEALTH = 85;
        const float MIN_DAMAGE_FOR_IMPACT = 5;
        const float MAX_DAMAGE_FOR_IMPACT = 100;
        const float DAMAGE_FOR_IMPACT_FACTOR = 0.05f;

        const float DAMAGE_MULTIPLIER_FOR_PLATFORMS = 10;

        const float HEALTH_REGENERATION_RATE = 1;

        /// <summary>
        /// Used as the Lerp amount for thrust; at 1 Thrust jumps straight to its target each frame.
        /// </summary>
        const float ENGINE_DELAY = 1;
        
        /// <summary>
        /// Supplied by SetNearestThermal; a portion below 1 switches the thermal particles into
        /// thermal mode.
        /// </summary>
        private Vector2 nearestThermalCentre;
        private float portionToThermalCentre;

        private float health;

        /// <summary>
        /// Roll in X and pitch in Y divided by their input limits, giving ±1 at those limits.
        /// </summary>
        public Vector2 NormalisedAngles
        {
            get { return new Vector2(currentState.angles.Z / MAX_INPUT_ROLL, currentState.angles.X / MAX_INPUT_PITCH); }
        }

        public Vector2 NormalisedTargetAngles
        {
            get { return new Vector2(currentState.targetAngles.Z / MAX_INPUT_ROLL, currentState.targetAngles.X / MAX_INPUT_PITCH); }
        }

        public Vector3 Up
        {
            get { return derivedState.orientation.Up; }
        }

        public Vector3 Forward
        {
            get { return derivedState.orientation.Forward; }
        }

        /// <summary>
        /// Lift force scaled by 0.005 for outside use.
        /// </summary>
        public Vector3 Lift
        {
            get { return lift * 0.005f; }
        }

        public PlayerIndex Player
        {
            get { return player; }
            set { player = value; }
        }

        public bool Crashed
        {
            get { return crashed; }
        }

        /// <summary>
        /// Handle of the looping "Thermal" cue, or -1 when none is playing.
        /// </summary>
        private int thermalSoundIndex = -1;

        public float ThermalLift
        {
            get { return thermalLift; }
            set
            {
                // The cue starts only on the change from no lift to positive lift and stops only
                // on the opposite change, so repeated positive values keep a single cue playing.
                if (thermalLift <= 0 && value > 0)
                {
                    if (thermalSoundIndex == -1)
                    {
                        thermalSoundIndex = SoundManager.Instance.PlayCue("Thermal", currentState.position, Vector3.Zero, getSoundPositionCallback);
                    }
                }
                else if (thermalLift > 0 && value <= 0)
                {
                    if (thermalSoundIndex != -1)
                    {
                        SoundManager.Instance.StopCue(thermalSoundIndex);
                        thermalSoundIndex = -1;
                    }
                }

                thermalLift = value;
            }
        }

        /// <summary>
        /// Stores the nearest thermal and, while the thermal cue plays, passes it the portion times
        /// MAX_DAMAGE_FOR_IMPACT (100) as its distance variable; a portion of 0.3 sends 30.
        /// </summary>
        internal void SetNearestThermal(Vector2 thermalCentre, float portionToThermalCentre)
        {
            nearestThermalCentre = thermalCentre;
            this.portionToThermalCentre = portionToThermalCentre;

            if (thermalSoundIndex != -1)
            {
                SoundManager.Instance.SetCueVariable(thermalSoundIndex, "DistanceToThermalCentre", portionToThermalCentre * MAX_DAMAGE_FOR_IMPACT);
            }
        }

        public bool ActionPressed
        {
            get { return actionPressed; }
        }

        public bool ExtraActionPressed
        {
            get { return extraActionPressed; }
        }

        /// <summary>
        /// Rotation from orientation with the glider position as translation, without the scale and
        /// half turn that UpdateDrawTransform adds for drawing.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                Matrix transform = derivedState.orientation;
                transform.Translation = currentState.position;
                return transform;
            }
        }

        public float AbsoluteAltitude
        {
            get { return absoluteAltitude; }
        }

        public float TrueAltitude
        {
            get { return trueAltitude; }
        }

        public float AirSpeed
        {
            get { return airSpeed; }
        }

        public float GroundSpeed
        {
            get { return groundSpeed; }
        }

        public Vector3 GetPosition()
        {
            return currentState.position;
        }

        /// <summary>
        /// A point 3 units out along the body's left axis, used as the left wing sound position.
        /// </summary>
        public Vector3 GetLeftWingPosition()
        {
            const float WING_OFFSET = 3;
            return currentState.position + derivedState.orientation.Left * WING_OFFSET;
        }

        public Vector3 GetRightWingPosition()
        {
            const float WING_OFFSET = 3;
            return currentState.position + derivedState.orientation.Right * WING_OFFSET;
        }

        public Vector3 Position
        {
            get { return currentState.position; }
            set { currentState.position = value; }
        }

        /// <summary>
        /// Hand point offset from the glider position along the body's side, down and backward
        /// axes.
        /// </summary>
        public Vector3 LeftHandPosition
        {
            get
            {
                return currentState.position
                    + derivedState.orientation.Right * HAND_HORIZONTAL_OFFSET
                    + derivedState.orientation.Down * HAND_VERTICAL_OFFSET
                    + derivedState.orientation.Backward * HAND_FORWARD_OFFSET;
            }
        }

        public Vector3 RightHandPosition
        {
            get
            {
                return currentState.position
                    + derivedState.orientation.Left * HAND_HORIZONTAL_OFFSET
                    + derivedState.orientation.Down * HAND_VERTICAL_OFFSET
                    + derivedState.orientation.Backward * HAND_FORWARD_OFFSET;
            }
        }

        public Vector3 Angles
        {
            get { return currentState.angles; }
            set { currentState.angles = value; }
        }

        /// <summary>
        /// Serves as the sound velocity callback; it reports three quarters of the velocity while
        /// stalling.
        /// </summary>
        public Vector3 GetVelocity()
        {
            if (!stalling)
            {
                return currentState.velocity;
            }
            else
            {
                return currentState.velocity * 0.75f;
            }
        }

        public Vector3 Velocity
        {
            get { return currentState.velocity; }
            set { currentState.velocity = value; }
        }

        public Vector3 AngularVelocity
        {
            get { return derivedState.angularVelocity; }
        }

        /// <summary>
        /// The getter rebuilds the matrix from angles rather than returning the cached orientation;
        /// the setter breaks a matrix into yaw, pitch and roll and refreshes all derived state,
        /// which is how PostCollisionUpdate takes the body's orientation.
        /// </summary>
        public Matrix Orientation
        {
            get { return Matrix.CreateFromYawPitchRoll(currentState.angles.Y, currentState.angles.X, currentState.angles.Z); }
            set
            {
                MatrixHelper.ToYawPitchRoll(value, out currentState.angles.Y, out currentState.angles.X, out currentState.angles.Z);
                UpdateDerivedState();
            }
        }

        public float WorldSize
        {
            set { worldSize = value; }
        }

        public RigidBody Body
        {
            get { return body; }
        }

        public GetSoundVelocityCallback GetGliderSoundVelocityCallback
        {
            get { return getSoundVelocityCallback; }
        }

        public Vector2 ScreenCentre
        {
            get { return screenCentre; }
            set { screenCentre = value; }
        }

        public float FlareMagnitude
        {
            get { return flareMagnitude; }
        }

        public Vector2 NearestThermalCentre
        {
            get { return nearestThermalCentre; }
        }

        public float PortionToThermalCentre
        {
            get { return portionToThermalCentre; }
        }

        public float TerminalSpeed
        {
            get { return terminalSpeed; }
        }

        public bool Stalling
        {
            get { return stalling; }
        }

        /// <summary>
        /// Looks up one variety and forwards its fields; the index must be a valid entry of
        /// gliderVarieties.
        /// </summary>
        public Glider(Vector3 position, Vector3 angles, float speedFactor, PlayerIndex player, int gliderVarietyIndex)
            : this(position, angles, speedFactor, gliderVarieties[gliderVarietyIndex].surfaceArea, gliderVarieties[gliderVarietyIndex].liftCoefficient, gliderVarieties[gliderVarietyIndex].dragCoefficient, gliderVarieties[gliderVarietyIndex].mass, gliderVarieties[gliderVarietyIndex].sweetSpot, gliderVarieties[gliderVarietyIndex].turnBias, gliderVarieties[gliderVarietyIndex].gliderName, player)
        {
        }
        
        /// <summary>
        /// Builds the start state from a position, initial angles and a starting speed given as a
        /// fraction of terminal speed, and keeps it for ReInitialize.
        /// </summary>
        public Glider(Vector3 position, Vector3 angles, float speedFactor,
            float surfaceArea, float liftCoefficient, float dragCoefficient,
            float mass, float sweetSpot, float turnBias, string gliderName,
            PlayerIndex player)
        {
            this.gliderName = gliderName;

            getSoundPositionCallback = new GetSoundPositionCallback(GetPosition);
            getSoundVelocityCallback = new GetSoundVelocityCallback(GetVelocity);

            getSoundLeftWingPositionCallback = new GetSoundPositionCallback(GetLeftWingPosition);
            getSoundRightWingPositionCallback = new GetSoundPositionCallback(GetRightWingPosition);

            // Surface area below 2 is raised to 2, which also keeps the terminal-speed denominator
            // away from zero.
            surfaceArea = MathHelper.Clamp(surfaceArea, MIN_SURFACE_AREA, 1e18f);
            this.surfaceArea = surfaceArea;
            this.liftCoefficient = liftCoefficient;

            // The drag coefficient is raised to at least MIN_DRAG_COEFFICIENT.
            dragCoefficient = MathHelper.Clamp(dragCoefficient, MIN_DRAG_COEFFICIENT, System.Math.Abs(dragCoefficient));
            this.dragCoefficient = dragCoefficient;

            this.mass = mass;
            // Terminal speed is sqrt(2 m g / (rho A Cd)); for variety 0 (mass 80, area 18, drag
            // 0.0075) that is sqrt(3924 / 0.17415), about 150.
            this.terminalSpeed = (float)Math.Sqrt((2 * mass * GRAVITY) / (AIR_DENSITY * surfaceArea * dragCoefficient));

            this.sweetSpot = sweetSpot;
            this.turnBias = turnBias;

            this.player = player;

            // Settings are indexed by player index, so each local player keeps their own
            // auto-centre and invert choices.
            autoCenter = StorageManager.Instance.PlayerSettings[(int)player].autoCenter > 0;

            invertY = 1;
            rollRate = 0;
            pitchRate = 0;
            if (StorageManager.Instance.PlayerSettings[(int)player].invertY > 0)
            {
                invertY = -1;
            }

            // Initial pitch and roll are limited to the input range; yaw is left as given.
            angles.X = MathHelper.Clamp(angles.X, -MAX_INPUT_PITCH, MAX_INPUT_PITCH);
            angles.Z = MathHelper.Clamp(angles.Z, -MAX_INPUT_ROLL, MAX_INPUT_ROLL);

            derivedState.orientation = Matrix.CreateFromYawPitchRoll(angles.Y, angles.X, angles.Z);
            derivedState.velocityOrientation = derivedState.orientation;
            derivedState.angularVelocity = Vector3.Zero;

            startState.position = position;
            // The glider flies along its Backward axis, so the starting velocity points there with
            // magnitude terminalSpeed times speedFactor; 0.5 gives about 75 for variety 0.
            // Acceleration is seeded with the unit Backward direction.
            startState.velocity = derivedState.velocityOrientation.Backward * terminalSpeed * speedFactor;
            startState.acceleration = derivedState.velocityOrientation.Backward;
            startState.resultantForce = Vector3.Zero;
            startState.angles = angles;
            startState.targetAngles = angles;

            currentState = startState;

            health = INITIAL_HEALTH;

            // Derives the velocity frame, draw transform and angular velocity from the new state;
            // sceneObject is still null here, so only the cached matrices change.
            UpdateDerivedState();
        }

        public void LoadRenderContent(ContentManager content)
        {
            LoadRenderContent(content, true, null);
        }

        /// <summary>
        /// Loads the model from a folder named after the glider. With textureReplace, every mesh
        /// part using a BaseMaterialEffect is switched to one shared clone whose diffuse map is the
        /// replacement; parts with other effect types are left as they are.
        /// </summary>
        public void LoadRenderContent(ContentManager content, bool castShadow, string textureReplace)
        {
            gliderModel = content.Load<Model>("Models/Vehicles/" + gliderName + "/Glider");

            if (textureReplace != null)
            {
                Texture2D replaceTexture = content.Load<Texture2D>(textureReplace);

                Effect effect = null;

                foreach (ModelMesh mesh in gliderModel.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        BaseMaterialEffect existing = part.Effect as BaseMaterialEffect;
                        
                        if (existing != null)
                        {
                            // only clone one effect, and re-use it
                            if (effect == null)
                            {   
                                // clone any material based effect
                                effect = existing.Clone();

                                (effect as BaseMaterialEffect).DiffuseMapTexture = replaceTexture;
                            }

                            part.Effect = effect;
                        }
                    }
                }
            }

            // The scene object updates automatically and casts shadows only when castShadow is
            // true.
            sceneObject = new SceneObject(gliderModel);
            sceneObject.UpdateType = UpdateType.Automatic;

            if (castShadow)
            {
                sceneObject.Visibility = ObjectVisibility.RenderedAndCastShadows;
            }
            else
            {
                sceneObject.Visibility = ObjectVisibility.Rendered;
            }
        }

        /// <summary>
        /// Builds the collision body from two boxes sized and offset in collision units, gives it
        /// the glider's mass and a fixed diagonal inertia, tags it as a glider and subscribes to
        /// the world's collision events.
        /// </summary>
        public void LoadCollisionContent()
        {
            float COLLISION_SCALE = AvaGlide.COLLISION_SCALE;

            float height1 = 32 * COLLISION_SCALE;
            float height2 = 1 * COLLISION_SCALE;

            float width1 = 6.4f * COLLISION_SCALE;
            float width2 = 6.4f * COLLISION_SCALE;
            
            float depth1 = 7.2f * COLLISION_SCALE;
            float depth2 = 10 * COLLISION_SCALE;

            Vector3 offset1 = new Vector3(0, 4.5f, -4) * COLLISION_SCALE;
            Vector3 offset2 = new Vector3(0, 2.4f, -1) * COLLISION_SCALE;

            body = CollisionManager.Instance.CreateDoubleCubeRigidBody(height1, height2, width1, width2, depth1, depth2, offset1, offset2);

            // not using CollisionManager.Instance.GetIsPieceDynamic as rigid bodies must always DYNAMIC in Jitter in order to have initial force to update position
            body.IsStatic = false;

            // Friction of 0.05 and restitution of 0.2 set how the body slides and bounces on
            // contact.
            body.Material.StaticFriction = 0.05f;
            body.Material.DynamicFriction = 0.05f;

            body.Material.Restitution = 0.2f;

            body.Mass = mass;
            
            JMatrix inertia = JMatrix.Identity;
            inertia.M11 = 15.726571f;
            inertia.M22 = 117.39778f;
            inertia.M33 = 111.104965f;
            
            // Passing false gives the inertia and mass directly rather than as inverse values.
            body.SetMassProperties(inertia, mass, false);
            
            body.Tag = CollisionTag.Glider;

            collisionDetectHandler = new CollisionDetectedHandler(this.Collision_CollisionDetected);
            CollisionManager.Instance.Collision.CollisionDetected += collisionDetectHandler;

            // Places the new body at the glider's current position, orientation and velocity, with
            // the current force applied.
            UpdateRigidBodyFromCurrentState();

            gliderModel = null;
        }

        /// <summary>
        /// Creates the two wing-trail systems and the thermal system and registers all three with
        /// the particle manager; ReInitialize and UnloadContent rely on trailParticles existing.
        /// </summary>
        public void LoadParticleContent(ContentManager content)
        {
            trailParticles = new List<WingTrailParticleSystem>();

            // Code for wing trails
            WingTrailParticleSystem wingTrailParticleSystem = new WingTrailParticleSystem(null);

            wingTrailParticleSystem.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, content, RenderManager.Instance.ParticlesSpriteBatch);
            trailParticles.Add(wingTrailParticleSystem);

            wingTrailParticleSystem = new WingTrailParticleSystem(null);

            wingTrailParticleSystem.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, content, RenderManager.Instance.ParticlesSpriteBatch);
            trailParticles.Add(wingTrailParticleSystem);

            thermalParticles = new GliderThermalParticleSystem(null);
            thermalParticles.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, content, RenderManager.Instance.ParticlesSpriteBatch);

            for (int i = 0; i < trailParticles.Count; i++)
            {
                RenderManager.Instance.ParticleSystemManager.AddParticleSystem(trailParticles[i]);
            }

            RenderManager.Instance.ParticleSystemManager.AddParticleSystem(thermalParticles);
        }

        public void SubmitToRender()
        {
            RenderManager.Instance.Submit(sceneObject);
        }

        /// <summary>
        /// Reverses the three loaders: removes the scene object, unsubscribes and removes the rigid
        /// body, clears and unregisters the particle systems, and stops the thermal cue by name.
        /// </summary>
        public void UnloadContent()
        {
            RenderManager.Instance.Remove(sceneObject);
            sceneObject = null;

            CollisionManager.Instance.Collision.CollisionDetected -= collisionDetectHandler;
            collisionDetectHandler = null;

            CollisionManager.Instance.RemoveRigidBody(body);
            body = null;

            for (int i = 0; i < trailParticles.Count; i++)
            {
                trailParticles[i].RemoveAllParticles();
                RenderManager.Instance.ParticleSystemManager.RemoveParticleSystem(trailParticles[i]);
            }

            thermalParticles.RemoveAllParticles();
            RenderManager.Instance.ParticleSystemManager.RemoveParticleSystem(thermalParticles);

            SoundManager.Instance.StopCueNow("Thermal");
            thermalSoundIndex = -1;
        }

        /// <summary>
        /// Per-frame step that runs before the collision engine; elapsedSeconds is the frame time.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            collisionSoundTime -= elapsedSeconds;

            // Nearing the edge means a full 3D distance from the origin of at least 0.32
            // worldSize, or a height above maxHeightMult worldSize; worldSize 1000 gives a radius
            // of 320 and a height of 160.
            nearingEdgeOfWorld = (currentState.position.LengthSquared() >= (worldSize * 0.32f) * (worldSize * 0.32f));
            nearingEdgeOfWorld |= currentState.position.Y > worldSize * maxHeightMult;

            // Input is read before the crashed check; for a crashed glider away from the world
            // edge it clears thrust and returns false.
            bool newInput = UpdateFromInput(elapsedSeconds);

            if (!crashed)
            {
                // Regenerates toward INITIAL_HEALTH, but not in a frame that follows a reported
                // contact.
                if (!collided && health < INITIAL_HEALTH)
                {
                    health += elapsedSeconds * HEALTH_REGENERATION_RATE;

                    if (health > INITIAL_HEALTH)
                    {
                        health = INITIAL_HEALTH;
                    }
                }

                // Heading steering: the yaw target follows the horizontal velocity direction,
                // measured from +Z with acos and signed by the velocity frame's Forward X.
                Vector2 desiredDir = new Vector2(currentState.velocity.X, currentState.velocity.Z);
                float original = currentState.targetAngles.Y;
                
                // Skipped when there is no horizontal motion, which avoids dividing by zero.
                if (groundSpeed > 0)
                {
                    desiredDir /= groundSpeed;

                    float amountBack = Vector2.Dot(Vector2.UnitY, desiredDir);
                    amountBack = MathHelper.Clamp(amountBack, -1, 1f);

                    // clamp amountBack between -1 and 1, to avoid precision errors
                    float angleToTarget = 0;

                    if (derivedState.velocityOrientation.Forward.X < 0)
                    {
                        angleToTarget = -(float)Math.Acos(amountBack);
                    }
                    else
                    {
                        angleToTarget = (float)Math.Acos(amountBack);
                    }

                    // A new heading is accepted only when its magnitude is within 45 degrees of
                    // the current target's, which rejects large jumps such as those across the ±π
                    // seam.
                    if (Math.Abs(Math.Abs(currentState.targetAngles.Y) - Math.Abs(angleToTarget)) < MathHelper.ToRadians(45))
                    {
                        currentState.targetAngles.Y = angleToTarget;
                    }
                }
                
                float maxLerpScale = 1.2f;
                
                // UpdateFromInput rewrites the pitch target every frame, so without stick input
                // this only pulls it a fraction elapsedSeconds * 1.2 toward zero, about 2% at 60
                // frames per second.
                if (!newInput && autoCenter)
                {
                    currentState.targetAngles.Z = 0;

                    if (Math.Abs(currentState.targetAngles.X) < float.Epsilon)
                    {
                        currentState.targetAngles.X = 0;
                    }
                    else
                    {
                        currentState.targetAngles.X = MathHelper.Lerp(currentState.targetAngles.X, 0, (elapsedSeconds * maxLerpScale));
                    }
                }

                // Pitch approaches its target in two stages: a Lerp gives this frame's step toward
                // the target, and pitchRate then eases toward that step so changes of direction
                // build up gradually. At 60 frames per second the step is 1% of the gap (1/60 ×
                // 0.5 × 1.2), and pitchRate moves about 4% of the way to it (1/60 ÷ 0.4).
                if (Math.Abs(currentState.angles.X - currentState.targetAngles.X) < float.Epsilon)
                {
                    currentState.angles.X = currentState.targetAngles.X;
                    pitchRate = 0;
                }
                else
                {
                    float lerped = MathHelper.Lerp(currentState.angles.X, currentState.targetAngles.X, (elapsedSeconds * PITCH_INPUT_FACTOR * maxLerpScale));
                    float lerpedDiff = lerped - currentState.angles.X;

                    pitchRate = MathHelper.Lerp(pitchRate, lerpedDiff, elapsedSeconds / PITCH_INPUT_LERP_TIME);
                    currentState.angles.X += pitchRate;
                }

                // Yaw wrap handling: when angle and target lie on opposite sides of ±π, either the
                // angle is wrapped by 2π once it passes π, or the target is shifted by 2π, so the
                // Lerp takes the short way round. An angle of 3.0 with a target of -3.0 gets a
                // target of about 3.28.
                float yawTarget = currentState.targetAngles.Y;

                if (currentState.angles.Y > MathHelper.PiOver2 && currentState.targetAngles.Y < 0)
                {
                    if (currentState.angles.Y >= MathHelper.Pi)
                    {
                        currentState.angles.Y -= MathHelper.TwoPi;
                    }
                    else
                    {
                        yawTarget += MathHelper.TwoPi;
                    }
                }
                else if (currentState.angles.Y < -MathHelper.PiOver2 && currentState.targetAngles.Y > 0)
                {
                    if (currentState.angles.Y <= -MathHelper.Pi)
                    {
                        currentState.angles.Y += MathHelper.TwoPi;
                    }
                    else
                    {
                        yawTarget -= MathHelper.TwoPi;
                    }
                }
                else if (Math.Abs(Math.Abs(currentState.angles.Y) - Math.Abs(yawTarget)) >= MathHelper.ToRadians(45))
                {
                    yawTarget = original;
                    currentState.targetAngles.Y = original;
                }

                // Yaw covers 6 × elapsedSeconds of the remaining gap per frame, 10% at 60 frames
                // per second.
                currentState.angles.Y = MathHelper.Lerp(currentState.angles.Y, yawTarget, elapsedSeconds * YAW_INPUT_FACTOR);

                if (Math.Abs(currentState.angles.Z - currentState.targetAngles.Z) < float.Epsilon)
                {
                    currentState.angles.Z = currentState.targetAngles.Z;
                    rollRate = 0;
                }
                else
                {
                    // Roll uses the same two-stage easing as pitch, with the step rate scaled by
                    // (1 + turnBias).
                    float lerped = MathHelper.Lerp(currentState.angles.Z, currentState.targetAngles.Z, elapsedSeconds * ROLL_INPUT_FACTOR * (1 + turnBias) * maxLerpScale);
                    float lerpedDiff = lerped - currentState.angles.Z;

                    rollRate = MathHelper.Lerp(rollRate, lerpedDiff, elapsedSeconds / ROLL_INPUT_LERP_TIME);
                    currentState.angles.Z += rollRate;
                }

                // Forces are integrated in two equal substeps, or in one after a contact; the
                // velocity frame is rebuilt after each substep so the next one uses the new flight
                // direction.
                int physicsIterations = PHYSICS_ITERATIONS;

                if (collided)
                {
                    physicsIterations = 1;
                }

                float bSecondsFactor = elapsedSeconds / physicsIterations;
                for (int i = 0; i < physicsIterations; i++)
                {                    
                    UpdateFromPhysics(bSecondsFactor);
                    UpdateDerivedVelocity();
                }
            }
            else
            {
                // A crashed glider only records a gravity force for the rigid body and no longer
                // integrates velocity here; its target angles are zeroed so the angular velocity
                // sent to the body aims at level.
                currentState.resultantForce = Vector3.Down * mass * GRAVITY;
                currentState.acceleration = currentState.resultantForce / mass;

                currentState.targetAngles = Vector3.Zero;
                stalling = false;
            }

            // trueAltitude is height above Y = 0; absoluteAltitude is the vertical distance to
            // terrain, converted from collision units back to glider units.
            trueAltitude = currentState.position.Y;
            absoluteAltitude = CollisionManager.Instance.GetVerticalDistanceToTerrain(currentState.position * AvaGlide.COLLISION_SCALE);
            absoluteAltitude *= AvaGlide.INV_COLLISION_SCALE;

            // When that distance reaches the threshold derived from 10000 collision units,
            // absoluteAltitude becomes trueAltitude + 25 instead.
            if (absoluteAltitude >= 10000 * AvaGlide.INV_COLLISION_SCALE - HAND_FORWARD_OFFSET * AvaGlide.INV_COLLISION_SCALE)
            {
                absoluteAltitude = trueAltitude + 25;
            }
            
            // Refreshes the draw matrix and angular velocity, then copies position, orientation,
            // velocity and force into the body before the collision engine runs.
            UpdateDrawTransform();
            UpdateAngularVelocity();

            UpdateRigidBodyFromCurrentState();

            // Cleared here so the next collision pass sets it again for PostCollisionUpdate and
            // the next Update.
            collided = false;
        }

        /// <summary>
        /// ThrustMagnitude holds the left trigger value; Thrust is the force vector added to the
        /// resultant in UpdateFromPhysics.
        /// </summary>
        private float ThrustMagnitude = 0;
        private Vector3 Thrust = new Vector3();

        /// <summary>
        /// Reads the player's pad, updates flare and thrust, and writes new target pitch and roll.
        /// It returns whether the stick, or forced edge steering, was off centre before the flare
        /// adjustments.
        /// </summary>
        private bool UpdateFromInput(float elapsedSeconds)
        {
            Vector2 input = Vector2.Zero;
            actionPressed = false;
            extraActionPressed = false;

            input = InputManager.Instance.CurrentGamePadStates[(int)player].ThumbSticks.Left;
            ThrustMagnitude = InputManager.Instance.CurrentGamePadStates[(int)player].Triggers.Left;

            // A or the right shoulder counts as the action button and X as the extra action, each
            // only on the frame it is first pressed.
            if (InputManager.Instance.IsNewButtonPress(Buttons.A, player) || InputManager.Instance.IsNewButtonPress(Buttons.RightShoulder, player))
            {
                actionPressed = true;
            }

            if (InputManager.Instance.IsNewButtonPress(Buttons.X, player))
            {
                extraActionPressed = true;
            }

            if (InputManager.Instance.CurrentGamePadStates[(int)player].Buttons.B == ButtonState.Pressed)
            {
                flareMagnitude += elapsedSeconds / FLARE_IN_TIME;
            }
            else
            {
                flareMagnitude -= elapsedSeconds / FLARE_OUT_TIME;
            }

            flareMagnitude = MathHelper.Clamp(flareMagnitude, 0, 1);

            // Near the world edge the player's stick is replaced: thrust decays and the trigger is
            // ignored. Unless the flight axis already points roughly toward the origin (dot of 0.3
            // or more), full roll toward the side where the origin lies is forced and pitch input
            // is zeroed.
            if (nearingEdgeOfWorld)
            {
                Thrust = Vector3.Multiply(Thrust, 0.6f);
                ThrustMagnitude = 0;

                // backwardVec points horizontally from the glider to the origin; forwardVec is the
                // horizontal part of the flight axis.
                Vector2 backwardVec = new Vector2(-currentState.position.X, -currentState.position.Z);
                Vector2 forwardVec = new Vector2(derivedState.orientation.Backward.X, derivedState.orientation.Backward.Z);

                forwardVec.Normalize();
                backwardVec.Normalize();

                float angle = Vector2.Dot(forwardVec, backwardVec);

                if (angle < 0.3f)
                {
                    // left is forwardVec turned a quarter turn; the sign of its dot product with
                    // the origin direction chooses which way to roll.
                    Vector2 left = forwardVec;
                    left.X = -forwardVec.Y;
                    left.Y = forwardVec.X;

                    if (Vector2.Dot(left, backwardVec) > 0)
                    {
                        input.X = MAX_INPUT_ROLL;
                    }
                    else
                    {
                        input.X = -MAX_INPUT_ROLL;
                    }

                    input.Y = 0;
                }
            }
            else
            {
                if (crashed)
                {
                    Thrust = Vector3.Zero;
                    ThrustMagnitude = 0;

                    return false;
                }

                // invertY applies only to player input, not to forced edge steering.
                input.Y = input.Y * invertY;
            }

            Thrust = Vector3.Lerp(Thrust, derivedState.orientation.Forward * THRUST_FACTOR * ThrustMagnitude, ENGINE_DELAY);
                                                
            bool newInput = (input.X != 0) || (input.Y != 0);

            // Flare blends stick pitch toward Y * 0.2 - 0.3 and roll toward X * 0.3; at full flare
            // a centred stick gives a pitch input of -0.3.
            input.Y = MathHelper.Lerp(input.Y, input.Y * FLARE_PITCH_INPUT_SCALE + FLARE_PITCH_INPUT_OFFSET, flareMagnitude);

            input.X = MathHelper.Lerp(input.X, input.X * FLARE_ROLL_INPUT_SCALE, flareMagnitude);

            // Auto-centre maps the stick straight to target angles around DEFAULT_PITCH. Without
            // it the stick changes the targets at a rate: full pitch moves the target by
            // MAX_INPUT_PITCH × 1.3 per second, and the results are clamped to the input limits.
            if (autoCenter)
            {
                currentState.targetAngles.X = DEFAULT_PITCH + (input.Y * MAX_INPUT_PITCH);
                currentState.targetAngles.Z = input.X * MAX_INPUT_ROLL;
            }
            else
            {
                currentState.targetAngles.X += (input.Y * MAX_INPUT_PITCH) * NO_AUTOCENTER_PITCH_INPUT_FACTOR * elapsedSeconds;
                currentState.targetAngles.Z += (input.X * MAX_INPUT_ROLL) * NO_AUTOCENTER_ROLL_INPUT_FACTOR * elapsedSeconds;

                currentState.targetAngles.X = MathHelper.Clamp(currentState.targetAngles.X, -MAX_INPUT_PITCH, MAX_INPUT_PITCH);
                currentState.targetAngles.Z = MathHelper.Clamp(currentState.targetAngles.Z, -MAX_INPUT_ROLL, MAX_INPUT_ROLL);
            }

            return newInput;
        }

        /// <summary>
        /// One physics substep that turns the current orientation and velocity into forces,
        /// acceleration and a new velocity.
        /// </summary>
        private void UpdateFromPhysics(float elapsedSeconds)
        {
            float velocityScalar = currentState.velocity.LengthSquared();

            // Angle of attack is the angle between the flight direction and the body's Backward
            // axis, made negative when the body axis points lower than the flight path.
            float amountToBack = Vector3.Dot(derivedState.velocityOrientation.Forward, derivedState.orientation.Backward);
            amountToBack = MathHelper.Clamp(amountToBack, -1, 1);

            float angleOfAttack = (float)Math.Acos(amountToBack);

            if (derivedState.orientation.Backward.Y < derivedState.velocityOrientation.Forward.Y)
            {
                angleOfAttack = -angleOfAttack;
            }

            // Lift and drag force = 1/2 * coefficient * air density * planar/surface area * speed * speed

            float scalar = Math.Abs(Vector3.Dot(currentState.velocity, derivedState.orientation.Backward));

            // Planar area is the wing area times the absolute cosine of the tilt of body Up from
            // vertical, with a floor of 1; banked 60 degrees, variety 0 gives 18 × 0.5 = 9.
            float planarArea = Math.Abs(Vector3.Dot(Vector3.Up, derivedState.orientation.Up));
            planarArea = Math.Max(surfaceArea * planarArea, MIN_PLANAR_AREA);

            float liftCoefficientToUse = liftCoefficient;
            float dragCoefficientToUse = dragCoefficient;

            stalling = false;

            // Below -90 degrees there is no lift and the base drag applies.
            if (angleOfAttack < -MathHelper.PiOver2)
            {
                liftCoefficientToUse = 0;
                dragCoefficientToUse = dragCoefficient;
            }
            else if (angleOfAttack < MathHelper.PiOver2)
            {
                float minAngleToSweetspot;
                float angleToSweetspot;
                float originalLiftCoefficient;
                float maxLiftCoefficient;

                float minDragCoefficient;
                float maxDragCoefficient;
                
                if (angleOfAttack < -0.08726646f)
                {
                    minAngleToSweetspot = MathHelper.PiOver2 - 0.08726646f;
                    angleToSweetspot = Math.Abs(angleOfAttack) + 0.08726646f;

                    originalLiftCoefficient = 0;
                    maxLiftCoefficient = MIN_LIFT_COEFFICIENT;

                    minDragCoefficient = dragCoefficient;
                    maxDragCoefficient = dragCoefficient - MIN_DRAG_COEFFICIENT;
                }
                else if (angleOfAttack > -0.08726646f && angleOfAttack <= sweetSpot)
                {
                    minAngleToSweetspot = sweetSpot + 0.08726646f;
                    angleToSweetspot = angleOfAttack + 0.08726646f;
                    
                    originalLiftCoefficient = MIN_LIFT_COEFFICIENT;
                    maxLiftCoefficient = liftCoefficient;

                    minDragCoefficient = dragCoefficient - MIN_DRAG_COEFFICIENT;
                    maxDragCoefficient = MIN_DRAG_COEFFICIENT;
                }
                else
                {
                    stalling = true;

                    minAngleToSweetspot = MathHelper.PiOver2 - sweetSpot;
                    angleToSweetspot = angleOfAttack - sweetSpot;

                    originalLiftCoefficient = liftCoefficient;
                    maxLiftCoefficient = MIN_LIFT_COEFFICIENT;

                    minDragCoefficient = MIN_DRAG_COEFFICIENT;
                    maxDragCoefficient = dragCoefficient;
                }

                // For variety 1 (sweetSpot 0.4, lift 1, drag 0.0075) at an angle of attack of 0.2,
                // amount is 0.2873 / 0.4873 ≈ 0.59, so the lift coefficient is about 0.59; drag
                // uses 0.59² ≈ 0.35 between 0.0065 and 0.001, giving about 0.0046.
                float amount = angleToSweetspot / minAngleToSweetspot;

                liftCoefficientToUse = MathHelper.Lerp(originalLiftCoefficient, maxLiftCoefficient, amount);                

                float sqrdMinAngleToSweetspot = minAngleToSweetspot * minAngleToSweetspot;
                float sqrdAngleToSweetspot = angleToSweetspot * angleToSweetspot;

                amount = sqrdAngleToSweetspot / sqrdMinAngleToSweetspot;
                dragCoefficientToUse = MathHelper.Lerp(minDragCoefficient, maxDragCoefficient, amount);
            }
            else
            {
                // At or beyond +90 degrees the glider is stalled, with no lift and the base drag.
                stalling = true;

                liftCoefficientToUse = 0;
                dragCoefficientToUse = dragCoefficient;
            }

            // Lift equation using the speed along the body axis; full flare reduces it to a
            // quarter.
            float liftMagnitude = 0.5f * liftCoefficientToUse * AIR_DENSITY * planarArea * scalar * scalar * MathHelper.Lerp(1, FLARE_LIFT_SCALE, flareMagnitude);

            // Lift acts along the velocity frame's Up, perpendicular to the flight direction.
            lift = derivedState.velocityOrientation.Up;
            lift.Normalize();
            lift *= liftMagnitude;

            // Thermal lift is scaled by how flat the wing is. While positive, effectiveThermalLift
            // rises at twice the planar lift per second and reaches it in half a second; otherwise
            // it falls at 12 per second down to zero.
            float planarLift = thermalLift * (planarArea / surfaceArea);

            if (planarLift > 0)
            {
                effectiveThermalLift += planarLift * elapsedSeconds * 2;

                if (effectiveThermalLift > planarLift)
                {
                    effectiveThermalLift = planarLift;
                }
            }
            else
            {
                effectiveThermalLift -= elapsedSeconds * 12;

                if (effectiveThermalLift < 0)
                {
                    effectiveThermalLift = 0;
                }
            }
            
            // Drag opposes the flight direction.
            Vector3 drag = -derivedState.velocityOrientation.Forward;

            // Drag area grows with the angle between the flight direction and body Down; a level
            // glider flying horizontally has that angle at 90 degrees and uses half its surface
            // area, 9 of 18 for variety 0.
            float dragAngle = Vector3.Dot(derivedState.velocityOrientation.Forward, derivedState.orientation.Down);
            dragAngle = MathHelper.Clamp(dragAngle, -1, 1);

            float angle = (float)Math.Acos(dragAngle);
            float dragArea = Math.Max(surfaceArea * (angle / MathHelper.Pi), MIN_PLANAR_AREA);
           
            // Unlike lift, drag uses the full speed squared.
            float dragMagnitude = 0.5f * dragCoefficientToUse * AIR_DENSITY * dragArea * velocityScalar ;
            // Full flare multiplies drag by 15.
            dragMagnitude *= MathHelper.Lerp(1, FLARE_DRAG_SCALE, flareMagnitude);
            
            drag *= dragMagnitude;

            Vector3 gravity = Vector3.Down;
            gravity *= mass * GRAVITY;

            currentState.resultantForce = gravity + lift + drag + Thrust;

            currentState.acceleration = currentState.resultantForce / mass;

            // Velocity is updated before position; groundSpeed is refreshed for the next Update's
            // heading steering.
            currentState.velocity += currentState.acceleration * elapsedSeconds;

            Vector2 groundVelocity = new Vector2(currentState.velocity.X, currentState.velocity.Z);
            groundSpeed = groundVelocity.Length();            

            // When the collision engine is active, position is advanced in PostCollisionUpdate
            // instead.
            if (!CollisionManager.Instance.DoCollisionUpdate)
            {
                currentState.position += currentState.velocity * elapsedSeconds;
            }
        }

        /// <summary>
        /// Refreshes everything derived from currentState; the order matters because the draw
        /// transform and angular velocity read the orientation rebuilt first.
        /// </summary>
        private void UpdateDerivedState()
        {
            UpdateDerivedVelocity();
            UpdateDrawTransform();
            UpdateAngularVelocity();
        }

        /// <summary>
        /// Rebuilds the body orientation from the angles, then the velocity frame with Forward
        /// along the velocity and Up leaning toward the body's Up; at near-zero speed the body
        /// orientation is used instead.
        /// </summary>
        private void UpdateDerivedVelocity()
        {
            derivedState.orientation = Matrix.CreateFromYawPitchRoll(currentState.angles.Y, currentState.angles.X, currentState.angles.Z);

            if (currentState.velocity.Length() > float.Epsilon)
            {
                Vector3 worldForward = derivedState.orientation.Up;

                derivedState.velocityOrientation = Matrix.CreateWorld(Vector3.Zero, Vector3.Normalize(currentState.velocity), worldForward);
            }
            else
            {
                derivedState.velocityOrientation = derivedState.orientation;
            }
        }

        private void UpdateDrawTransform()
        {
            // Scales the model by 4 and turns it half a turn about Y before applying orientation
            // and position; the emitter offsets in UpdateParticles are in this model space.
            Matrix toWorld = Matrix.CreateScale(4) * Matrix.CreateRotationY(MathHelper.Pi) * derivedState.orientation;

            toWorld.Translation = currentState.position;
                        
            if (sceneObject != null)
            {
                sceneObject.World = toWorld;
            }
        }

        /// <summary>
        /// Reads sceneObject, so LoadRenderContent must have run.
        /// </summary>
        public Matrix GetDrawTransform()
        {
            return sceneObject.World;
        }

        /// <summary>
        /// Approximates an angular velocity from the current orientation toward the target angles:
        /// axes come from cross products of the current and target Forward and Right vectors,
        /// summed and normalised, and the magnitude is the mean of the two angles.
        /// </summary>
        private void UpdateAngularVelocity()
        {            
            Matrix targetOrientation = Matrix.CreateFromYawPitchRoll(currentState.targetAngles.Y, currentState.targetAngles.X, currentState.targetAngles.Z);

            Vector3 prevForward = derivedState.orientation.Forward;
            Vector3 newForward = targetOrientation.Forward;

            Vector3 difference = newForward - prevForward;

            Vector3 yawAxis = Vector3.Zero;
            float yawAngle = 0;

            // If the two vectors are exactly opposite, the cross product is zero and Normalize
            // yields NaN; UpdateRigidBodyFromCurrentState checks for that.
            if (difference.LengthSquared() > 0)
            {
                yawAxis = Vector3.Cross(prevForward, newForward);

                float dot = Vector3.Dot(prevForward, newForward);
                dot = MathHelper.Clamp(dot, -1, 1);

                yawAxis.Normalize();
                yawAngle = (float)Math.Acos(dot);
            }

            Vector3 prevRight = derivedState.orientation.Right;
            Vector3 newRight = targetOrientation.Right;
            difference = newRight - prevRight;

            Vector3 rollAxis = Vector3.Zero;
            float rollAngle = 0;

            if (difference.LengthSquared() > 0)
            {
                rollAxis = Vector3.Cross(prevRight, newRight);

                float dot = Vector3.Dot(prevRight, newRight);
                dot = MathHelper.Clamp(dot, -1, 1);

                rollAxis.Normalize();
                rollAngle = (float)Math.Acos(dot);
            }

            Vector3 angularAxis = yawAxis + rollAxis;

            if (angularAxis.LengthSquared() > 0)
            {
                angularAxis.Normalize();
            }

            float theta = (yawAngle + rollAngle) * 0.5f;

            derivedState.angularVelocity = angularAxis * theta;
        }

        /// <summary>
        /// Copies the glider state into the rigid body in collision units and adds the resultant
        /// force, so the engine sees the same forces the glider integrated.
        /// </summary>
        private void UpdateRigidBodyFromCurrentState()
        {
            body.SetPositionAndOrientation(Conversion.ToJitterVector(Position * AvaGlide.COLLISION_SCALE), Conversion.ToJitterMatrix(Orientation));
            body.LinearVelocity = Conversion.ToJitterVector(Velocity * AvaGlide.COLLISION_SCALE);

            // A NaN angular velocity is not passed on; the body's existing spin is damped to a
            // tenth instead.
            if (float.IsNaN(AngularVelocity.X + AngularVelocity.Y + AngularVelocity.Z))
            {
                body.AngularVelocity *= 0.1f;
            }
            else
            {
                body.AngularVelocity = Conversion.ToJitterVector(AngularVelocity * AvaGlide.COLLISION_SCALE);
            }

            body.AddForce(Conversion.ToJitterVector(currentState.resultantForce * AvaGlide.COLLISION_SCALE));
        }

        /// <summary>
        /// Receives every contact in the collision world, not only this glider's.
        /// </summary>
        private void Collision_CollisionDetected(RigidBody body1, RigidBody body2, JVector point1, JVector point2, JVector normal, float penetration)
        {
            // Contacts between this body and terrain, platforms or other gliders cost health and
            // may crash the glider.
            if (body1 == body || body2 == body)
            {
                RigidBody otherBody = body1;
                if (body == body1)
                {
                    otherBody = body2;
                }

                if (otherBody.Tag != null && ((int)otherBody.Tag == CollisionTag.Terrain || (int)otherBody.Tag == CollisionTag.Platform || (int)otherBody.Tag == CollisionTag.Glider))
                {
                    // Impact speed is the sum of each body's velocity along the line between the
                    // contact points, converted back to glider units.
                    float velocity1 = Jitter.LinearMath.JVector.Dot(body1.LinearVelocity, Jitter.LinearMath.JVector.Normalize(point1 - point2));
                    float velocity2 = Jitter.LinearMath.JVector.Dot(body2.LinearVelocity, Jitter.LinearMath.JVector.Normalize(point2 - point1));

                    float realVelocity = Math.Abs(velocity1 + velocity2) * AvaGlide.INV_COLLISION_SCALE;

                    collided = true;

                    // At an impact speed of 40 the damage is 40 × 0.05 = 2, or 20 against a
                    // platform; speeds below 5 still cost 0.25, and glider-on-glider contact costs
                    // nothing.
                    float damageForThisImpact = Math.Min(MAX_DAMAGE_FOR_IMPACT, Math.Max(MIN_DAMAGE_FOR_IMPACT, realVelocity));
                    damageForThisImpact *= DAMAGE_FOR_IMPACT_FACTOR;

                    if ((int)otherBody.Tag == CollisionTag.Platform)
                    {
                        damageForThisImpact *= DAMAGE_MULTIPLIER_FOR_PLATFORMS;
                    }
                    else if ((int)otherBody.Tag == CollisionTag.Glider)
                    {
                        damageForThisImpact = 0;
                    }

                    health -= damageForThisImpact;
                    
                    // A sound needs an impact above 5 with the cooldown expired, and it plays at
                    // this glider's contact point.
                    if (realVelocity > IMPACT_SPEED_FOR_SOUND && collisionSoundTime <= 0)
                    {
                        int cueIndex = -1;

                        if (body == body1)
                        {
                            cueIndex = SoundManager.Instance.PlayCue("GliderCollide", Conversion.ToXNAVector(point1));
                        }
                        else
                        {
                            cueIndex = SoundManager.Instance.PlayCue("GliderCollide", Conversion.ToXNAVector(point2));
                        }
                        SoundManager.Instance.SetCueVariable(cueIndex, "ImpactSpeed", realVelocity);

                        collisionSoundTime = TIME_BETWEEN_COLLISION_SOUNDS;
                    }  
                    
                    // The crash sound plays only on the first change into the crashed state.
                    if (health <= 0)
                    {
                        if (!crashed)
                        {
                            SoundManager.Instance.PlayCue("Crash", currentState.position, currentState.velocity, getSoundPositionCallback);
                        }

                        crashed = true;
                    }
                }
            }
            else if (body1.Tag != null && body2.Tag != null)
            {
                RigidBody otherBody = null;

                if ((int)body1.Tag == CollisionTag.Crate && ((int)body2.Tag == CollisionTag.Terrain || (int)body2.Tag == CollisionTag.Platform))
                {
                    otherBody = body1;
                }
                else if ((int)body2.Tag == CollisionTag.Crate && ((int)body1.Tag == CollisionTag.Terrain || (int)body1.Tag == CollisionTag.Platform))
                {
                    otherBody = body2;
                }

                if (otherBody != null && CollisionManager.Instance.AreBodiesConstrained(body, otherBody))
                {
                    collided = true;
                }
            }
        }

        /// <summary>
        /// Runs after the collision engine step and does nothing when collision updates are off.
        /// </summary>
        public void PostCollisionUpdate(float elapsedSeconds)
        {
            if (!CollisionManager.Instance.DoCollisionUpdate)
            {
                return;
            }

            Vector3 oldPosition = currentState.position;

            // After a contact or crash the body's position, velocity and orientation are adopted;
            // otherwise the glider integrates its own velocity, adds the thermal climb and copies
            // the result back to the body.
            if (collided || crashed)
            {
                Position = Conversion.ToXNAVector(body.Position * AvaGlide.INV_COLLISION_SCALE);
                Velocity = Conversion.ToXNAVector(body.LinearVelocity * AvaGlide.INV_COLLISION_SCALE);

                Orientation = Conversion.ToXNAMatrix(body.Orientation);
            }
            else
            {
                currentState.position += currentState.velocity * elapsedSeconds;
                currentState.position.Y += effectiveThermalLift * elapsedSeconds;

                // Derived state must be rebuilt before the body sync, since the sync reads
                // AngularVelocity from it.
                UpdateDerivedState();

                UpdateRigidBodyFromCurrentState();
            }

            // Reaching Y = 0 clamps both glider and body to the surface, damps their velocities by
            // 2.5% per frame and crashes the glider, playing the water sound only the first time.
            if (currentState.position.Y <= 0)
            {
                currentState.position.Y = 0;
                currentState.velocity *= 0.975f;

                body.Position = new JVector(body.Position.X, 0, body.Position.Z);
                body.LinearVelocity *= 0.975f;
                
                if (!crashed)
                {
                    SoundManager.Instance.PlayCue("WaterCrash", currentState.position, currentState.velocity, getSoundPositionCallback);
                }

                crashed = true;
            }

            Vector3 newPosition = currentState.position;
            Vector3 distanceMoved = newPosition - oldPosition;

            // airSpeed is the distance actually moved this frame divided by elapsedSeconds, so it
            // includes thermal climb and collision response; elapsedSeconds must be nonzero.
            airSpeed = distanceMoved.Length() / elapsedSeconds;
        }

        /// <summary>
        /// Does nothing before LoadRenderContent has created the scene object.
        /// </summary>
        public void UpdateParticles(GameTime gameTime)
        {
            if (sceneObject == null)
            {
                return;
            }

            // Trail strength is air speed relative to terminal speed. Below an air speed of 35 the
            // trails stop emitting and strength is zero; otherwise they emit 60 particles per
            // second, or 30 in split screen.
            float currentSpeed = airSpeed / terminalSpeed;
            if (airSpeed < 35)
            {
                currentSpeed = 0;

                trailParticles[0].Emitter.ParticlesPerSecond = 0;
                trailParticles[1].Emitter.ParticlesPerSecond = 0;
            }
            else
            {
                if(GamerManager.Instance != null && GamerManager.Instance.SplitScreen)
                {
                    trailParticles[0].Emitter.ParticlesPerSecond = 30;
                    trailParticles[1].Emitter.ParticlesPerSecond = 30;
                }
                else
                {
                    trailParticles[0].Emitter.ParticlesPerSecond = 60;
                    trailParticles[1].Emitter.ParticlesPerSecond = 60;
                }
            }

            trailParticles[0].trailStrength = currentSpeed;
            // Emitters sit at ±4.2 across the model and are transformed by the draw matrix, so
            // they follow its scale and orientation.
            trailParticles[0].Emitter.PositionData.Position = Vector3.Transform(new Vector3(-4.2f, 1, 1.8f), sceneObject.World);
            trailParticles[0].Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            trailParticles[1].trailStrength = currentSpeed;
            trailParticles[1].Emitter.PositionData.Position = Vector3.Transform(new Vector3(4.2f, 1, 1.8f), sceneObject.World);
            trailParticles[1].Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            thermalParticles.Emitter.PositionData.Position = sceneObject.World.Translation;
            thermalParticles.Emitter.PositionData.Velocity = currentState.velocity;

            // The glider counts as in a thermal whenever portionToThermalCentre is below 1.
            thermalParticles.InThermal = portionToThermalCentre < 1;

            thermalParticles.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Restarts from a transform using only its translation and rotation, with the scale
        /// discarded; with a velocity, that velocity replaces the start speed and the body and
        /// derived values are synced again. A null transform restarts at the start state.
        /// </summary>
        public void ReInitialize(Matrix? reInitTransform, Vector3? reInitVelocity)
        {
            if (reInitTransform == null)
            {
                ReInitialize();
            }
            else
            {
                Vector3 scale;
                Vector3 translation;
                Quaternion rotation;
                Matrix rotationMatrix;

                Vector3 angles = Vector3.Zero;

                reInitTransform.Value.Decompose(out scale, out rotation, out translation);
                rotationMatrix = Matrix.CreateFromQuaternion(rotation);

                MatrixHelper.ToYawPitchRoll(rotationMatrix, out angles.Y, out angles.X, out angles.Z);

                ReInitialize(translation, angles);

                if (reInitVelocity != null)
                {
                    this.currentState.velocity = reInitVelocity.Value;
                    this.currentState.acceleration = Vector3.Zero;

                    UpdateRigidBodyFromCurrentState();
                    UpdateDerivedState();

                    trueAltitude = currentState.position.Y;
                    airSpeed = currentState.velocity.Length();

                    Vector2 groundVelocity = new Vector2(currentState.velocity.X, currentState.velocity.Z);
                    groundSpeed = groundVelocity.Length();
                }
            }
        }

        /// <summary>
        /// Restarts at the start position and angles.
        /// </summary>
        public void ReInitialize()
        {
            ReInitialize(startState.position, startState.angles);
        }

        /// <summary>
        /// Restarts at the start angles and horizontal position but at a new height.
        /// </summary>
        public void ReInitialize(float height)
        {
            ReInitialize(new Vector3(startState.position.X, height, startState.position.Z), startState.angles);
        }

        /// <summary>
        /// Resets every flag, health, flare and rate to start values and points the start speed
        /// along the new heading, so a start speed of 75 stays 75 whatever the new yaw. Requires
        /// the rigid body and trail particles to exist.
        /// </summary>
        public void ReInitialize(Vector3 position, Vector3 angles)
        {
            currentState = startState;
            currentState.position = position;
            currentState.angles = angles;
            currentState.targetAngles = angles;
            
            derivedState.orientation = Matrix.CreateFromYawPitchRoll(angles.Y, angles.X, angles.Z);
            derivedState.velocityOrientation = derivedState.orientation;
            derivedState.angularVelocity = Vector3.Zero;

            // Keeps the magnitude of the start velocity but points it along the new Backward axis.
            currentState.velocity = derivedState.velocityOrientation.Backward * startState.velocity.Length();
            currentState.acceleration = derivedState.velocityOrientation.Backward;

            UpdateRigidBodyFromCurrentState();
            UpdateDerivedState();

            trueAltitude = currentState.position.Y;
            airSpeed = currentState.velocity.Length();

            Vector2 groundVelocity = new Vector2(currentState.velocity.X, currentState.velocity.Z);
            groundSpeed = groundVelocity.Length();

            // Goes through the ThermalLift setter, so a playing thermal cue is stopped.
            ThermalLift = 0;
            effectiveThermalLift = 0;

            flareMagnitude = 0;
            
            collided = false;
            stalling = false;
            actionPressed = false;
            extraActionPressed = false;
            nearingEdgeOfWorld = false;
            crashed = false;

            rollRate = 0;
            pitchRate = 0;

            health = INITIAL_HEALTH;

            // Clears existing trail particles so no trail connects the old position to the new
            // one.
            for (int i = 0; i < trailParticles.Count; i++)
            {
                WingTrailParticleSystem p = trailParticles[i];
                p.RemoveAllParticles();
            }
        }
                        
        /// <summary>
        /// Drawing goes through the scene object submitted in SubmitToRender; this method draws
        /// nothing.
        /// </summary>
        public void Draw(GameTime gameTime, SceneInterface sceneInterface)
        {
        }
    }
}
