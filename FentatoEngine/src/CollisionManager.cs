using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Physics;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Editor;
using Jitter;
using Jitter.Dynamics;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics.Constraints;
using Jitter.LinearMath;
using HeightMapShared;
using CollisionMeshTypes;

namespace Fentato.Engine
{
    #region Collision Manager

    /// <summary>
    /// A type that contains all the logic related to collision, including
    /// bringing in Jitter, creating necessary stepping parts, and allowing
    /// other classes to add objects and such to the collision world.<br /><br />
    /// 
    /// Should be instantiated in beginRun() and stepped in its own method
    /// to ensure proper timing of these events.
    /// </summary>
    public class CollisionManager
    {
        #region Singleton Factory
        /// <summary>
        /// Stores the singleton instance of the CollisionManager.
        /// </summary>
        private static readonly CollisionManager instance = new CollisionManager();

        /// <summary>
        /// Gets the singleton instance of the CollisionManager.
        /// </summary>
        public static CollisionManager Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        #region Constants
        /// <summary>Maximum length of a downward ray cast to the terrain.</summary>
        public const float MAX_RAYLENGTH = 10000f;
        /// <summary>Angles below this value are treated as no rotation.</summary>
        private const float VERY_SMALL_ANGLE = 0.001f;
        /// <summary>Vertical offset of tree collision, scaled by the tree's height.</summary>
        private const float CONE_TREE_COLLISION_YOFFSET = 0.588f;
        /// <summary>Height multiplier of the tree cone.</summary>
        private const float CONE_TREE_COLLISION_HEIGHT_MULT = 0.847f;
        /// <summary>Radius multiplier of the tree cone.</summary>
        private const float CONE_TREE_COLLISION_RADIUS_MULT = 0.354f;
        /// <summary>Height multiplier of the tree trunk.</summary>
        private const float CONE_TREE_COLLISION_TRUNK_HEIGHT = 0.588f;
        /// <summary>Radius multiplier of the tree trunk.</summary>
        private const float CONE_TREE_COLLISION_TRUNK_RADIUS = 0.087f;
        /// <summary>Vertical offset of the trunk relative to the cone.</summary>
        private const float CONE_TREE_COLLISION_TRUNK_VERTICAL_OFFSET = -0.5f;
        #endregion

        #region Fields
        /// <summary>Stores an instance of the world used for collision and game physics.</summary>
        private World world;
        /// <summary>Stores an instance of the Collision System used for collision detection.</summary>
        private CollisionSystem collision;
        /// <summary>Stores the root of all static 'terrain' collision assets (like the ground).</summary>
        private RigidBody terrain;
        /// <summary>Tags which entities in the world are 'terrain'.</summary>
        private int[] terrainTags = null;
        /// <summary>Cached terrain only callback object to avoid generation of new objects.</summary>
        private RaycastCallback cachedTerrainOnlyCallback;
        /// <summary>Cached ignore callback object to avoid generation of new objects.</summary>
        private RaycastCallback cachedRayCastIgnoreBodyCallback;
        /// <summary>Readonly access to contraints.</summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<Constraint> constraints;
        /// <summary>Stores a known terrain height map to save ray casting.</summary>
        private HeightMap heightMap;
        /// <summary>
        /// Stores the lowest point of terrain. Optimization for when
        /// terrain is the only thing being ray-cast to below it.
        /// </summary>
        private float lowestTerrainHeight;
        /// <summary>A body to ignore collision with during raycast.</summary>
        private RigidBody rayCastIgnoreBody = null;
        #endregion

        #region Properties

        /// <summary>
        /// Public readonly access to the Collision System.
        /// </summary>
        public CollisionSystem Collision
        {
            get { return this.collision; }
        }

        /// <summary>
        /// Gets whether or not collision updates are running.
        /// </summary>
        public bool DoCollisionUpdate
        {
            get { return doCollisionUpdate; }
        }
        private bool doCollisionUpdate = true;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new instance of the CollisionManager class.
        /// </summary>
        private CollisionManager()
        {
            // Initialize the collision detection and response system. It requires a BroadphaseSystem. 
            // The SAP (SweepAndPrune) broadphase does excellent for 5000 rigidbodies. It's important to choose
            // an Broadphase system which represents your scene.
            this.collision = new CollisionSystemSAP();

            // Initialize the Jitter World - note, this should come after the Collision instantiation:
            this.world = new World(this.collision, 76, 4, 8, false);

            // Settings specific to Fentato
            this.world.AllowDeactivation = true;
            // Gravity is zero in this world, so bodies only move from forces and impulses the game
            // applies itself.
            this.world.Gravity = JVector.Zero;
            // Fewer solver iterations trade contact and joint accuracy for CPU time per step.
            this.world.SetIterations(5, 2);
            // World.Constraints is a live read-only view, so AreBodiesConstrained sees constraints
            // added or removed after construction without refreshing this field.
            this.constraints = this.world.Constraints;

            // Cache some things
            cachedTerrainOnlyCallback = new RaycastCallback(RaycastOnlyTerrainCallback);
            // Both ray callbacks are built once here so that every ray cast reuses the same
            // delegates instead of creating a new one each frame.
            cachedRayCastIgnoreBodyCallback = new RaycastCallback(RaycastIgnoreBodyCallback);
        }
        #endregion

        #region Methods

        #region Collision Creation Methods

        /// <summary>
        /// Creates a terrain collision for this world.
        /// </summary>
        /// <param name="terrainSceneObject">The complete terrain except for props.</param>
        /// <param name="props">The props in the terrain.</param>
        /// <param name="worldScale">The world scale. Used for modification of vertices to properly reflect the actual scale.</param>
        public void CreateTerrainCollision(SceneObject terrainSceneObject, Model terrainModel,
            List<InstanceContainer> props, List<object> propCollision, Matrix worldScale, int[] terrainTags, float propPositionScale)
        {
            // The tags are stored before any body is built because every terrain and prop body
            // below takes terrainTags[0], and the terrain-only ray callback compares against this
            // array. An empty array throws at the first tag assignment.
            this.terrainTags = terrainTags;
            Octree octree = null;

            // Do we have a height map to decrease ray casting loads?
            heightMap = (HeightMap)terrainModel.Tag;
            // The model's Tag decides the path. With no height map, the whole scene object becomes
            // one static triangle mesh. With a height map, props are stamped into it, and one
            // TerrainShape is built from it at the end.
            if (heightMap == null)
            {
                // Generate octree from full terrain first.
                List<JVector> cubeVertices = new List<JVector>();
                List<TriangleVertexIndices> cubeIndices = new List<TriangleVertexIndices>();
                ExtractVertexAndIndexLists(cubeVertices, cubeIndices, terrainSceneObject);
                // The render mesh is in world units; bodies, rays and altitudes are at posScale.
                for (int i = 0; i < cubeVertices.Count; i++)
                    cubeVertices[i] *= propPositionScale;
                octree = new Octree(cubeVertices, cubeIndices);

                // The 'terrain' octree is going to be static and should make sure nothing is able to push it around
                TriangleMeshShape cubeShape = new TriangleMeshShape(octree);
                terrain = new RigidBody(cubeShape);
                terrain.AllowDeactivation = true;
                terrain.Position = new JVector(0.0f, 0.0f, 0.0f);
                terrain.IsStatic = true;
                terrain.Tag = terrainTags[0];
                this.world.AddBody(terrain);
            }
            else
            {
                // The lowest height lets GetVerticalDistanceToTerrain answer for positions outside
                // the grid without casting a ray.
                lowestTerrainHeight = heightMap.lowestHeight;
            }

            // Handle any prop collisions
            if (propCollision.Count > 0)
            {
                // propCollision is read in step with the flattened list of every instance of every
                // prop, so it must hold exactly one entry per instance, in prop order and then
                // instance order.
                int propCollisionIdx = 0;
                for (int m = 0; m < props.Count; ++m)
                {
                    for (int n = 0; n < props[m].InstanceCount; n++)
                    {
                        // Is this prop a height map type?
                        HeightMap propHeightMap = propCollision[propCollisionIdx] as HeightMap;

                        // Is this prop a list of collision meshes?
                        List<CollisionMesh> collisionMeshes = propCollision[propCollisionIdx] as List<CollisionMesh>;

                        // Alright, only alter the terrain base height map if the collision is a height map.
                        if (propHeightMap != null && heightMap != null)
                        {
                            // Height map props are only merged when the terrain itself has a
                            // height map. Without one, a height map prop adds no collision at all.
                            Vector3 propPosition = Vector3.Zero;
                            Vector3 propScale = Vector3.One;
                            Quaternion propOrientation = Quaternion.Identity;
                            props[m].transforms[n].Decompose(out propScale, out propOrientation, out propPosition);

                            // Account for world scale
                            propPosition *= propPositionScale;

                            // Source heights are scaled by the prop's Y scale here, before any
                            // rotation or resampling. The lowest scaled height fills the cells
                            // that are exposed by rotation.
                            float[] rawHeights = new float[propHeightMap.xLength * propHeightMap.zLength];
                            float lowestHeight = float.MaxValue;

                            int i;
                            for (i = 0; i < rawHeights.Length; ++i)
                            {
                                rawHeights[i] = propHeightMap.heights[i] * propScale.Y;
                                if (rawHeights[i] < lowestHeight) lowestHeight = rawHeights[i];
                            }

                            // Step 1: Rotate, if possible
                            Matrix propRotationMatrix = Matrix.CreateFromQuaternion(propOrientation);
                            float yaw, pitch, roll;
                            MatrixHelper.ToYawPitchRoll(propRotationMatrix, out yaw, out pitch, out roll);

                            float[] heightMapToUse = rawHeights;
                            int heightMapWidthToUse = propHeightMap.xLength;
                            int heightMapHeightToUse = propHeightMap.zLength;
                            float heightMapXOffsetToUse = propHeightMap.xOffset;
                            float heightMapZOffsetToUse = propHeightMap.zOffset;
                            // The yaw is negated before rotating because RotateHeightMap samples
                            // the source backwards from each destination cell.
                            yaw = -yaw;

                            // Yaw near zero skips the expand and rotate steps, so the original
                            // grid size and offsets are kept unchanged.
                            if (Math.Abs(yaw) > VERY_SMALL_ANGLE)
                            {
                                // Step A: Expand it
                                float[] embedded = EmbedForRotation(rawHeights, propHeightMap.xLength, propHeightMap.zLength, yaw, lowestHeight, out heightMapWidthToUse, out heightMapHeightToUse);

                                // Step B: Rotate it
                                heightMapToUse = RotateHeightMap(embedded, heightMapWidthToUse, heightMapHeightToUse, yaw, lowestHeight);

                                // Step C: Fix the position of it
                                heightMapXOffsetToUse = propHeightMap.xOffset - ((float)(heightMapWidthToUse - propHeightMap.xLength) * propHeightMap.xScale) * 0.5f;
                                // The grid grew evenly on both sides when it was embedded, so each
                                // offset moves back by half the growth. For example, a grid that
                                // grows from 10 to 14 columns with xScale 2 has its xOffset
                                // reduced by (14 - 10) * 2 * 0.5 = 4.
                                heightMapZOffsetToUse = propHeightMap.zOffset - ((float)(heightMapHeightToUse - propHeightMap.zLength) * propHeightMap.zScale) * 0.5f;
                            }

                            // Step 2: Scale it
                            float finalScaledWidth = ((float)heightMapWidthToUse * propHeightMap.xScale) * propScale.X;
                            // This is the prop's footprint in world units after its own cell
                            // spacing and the instance scale are applied.
                            float finalScaledHeight = ((float)heightMapHeightToUse * propHeightMap.zScale) * propScale.Z;

                            // The footprint is converted into a count of terrain cells, so the
                            // prop ends up with the terrain's spacing. For example, 20 units over
                            // a terrain xScale of 2 gives 10 cells.
                            int finalWidth = (int)Math.Round(finalScaledWidth / heightMap.xScale);
                            int finalHeight = (int)Math.Round(finalScaledHeight / heightMap.zScale);
                            float[,] resampledHeightMap = null;
                            ResampleHeightMap(heightMapToUse, heightMapWidthToUse, heightMapHeightToUse, out resampledHeightMap, finalWidth, finalHeight);

                            // Step 3: Apply offset to the returned array of values from resampling.
                            int z, x;
                            for (z = 0; z < finalHeight; ++z)
                            {
                                for (x = 0; x < finalWidth; ++x)
                                {
                                    // The prop's world Y is added after resampling, so the
                                    // interpolation works only on the relative shape of the prop.
                                    resampledHeightMap[x, z] += propPosition.Y;
                                }
                            }

                            // Step 4: Properly add prop height map to the terrain height map
                            float finalPositionX = propPosition.X - heightMap.xOffset;
                            // This turns the prop position into coordinates local to the terrain
                            // grid, whose origin sits at the terrain's xOffset and zOffset.
                            float finalPositionZ = propPosition.Z - heightMap.zOffset;

                            // Account for height map offset due to rotation
                            finalPositionX += heightMapXOffsetToUse * propScale.X;
                            // The prop's own offset, including the extra shift from rotation, is
                            // scaled by the instance's X and Z scale because the footprint was
                            // scaled the same way.
                            finalPositionZ += heightMapZOffsetToUse * propScale.Z;

                            int positionIndexX = (int)Math.Round(finalPositionX / heightMap.xScale);
                            // This is the terrain cell where the prop's first column and row land.
                            // The loop below writes from this cell, skipping cells outside the
                            // grid.
                            int positionIndexZ = (int)Math.Round(finalPositionZ / heightMap.zScale);

                            int pz, px;
                            for (pz = 0, z = positionIndexZ; pz < finalHeight; ++pz, ++z)
                            {
                                for (px = 0, x = positionIndexX; px < finalWidth; ++px, ++x)
                                {
                                    if (z < 0 || z >= heightMap.zLength || x < 0 || x >= heightMap.xLength) continue;
                                    // Apply changes, taking the highest value of the terrain vs. prop height map in cases where they intersect.
                                    heightMap.heights[z * heightMap.xLength + x] = Math.Max(heightMap.heights[z * heightMap.xLength + x], resampledHeightMap[px, pz]);
                                }
                            }
                        }
                        else if (collisionMeshes != null)
                        {
                            Vector3 propPosition = Vector3.Zero;
                            Vector3 propScale = Vector3.One;
                            Quaternion propOrientation = Quaternion.Identity;
                            props[m].transforms[n].Decompose(out propScale, out propOrientation, out propPosition);
                            // Only the scale is baked into the vertices. Rotation and position are
                            // set on the body instead.
                            Matrix propScaleMatrix = Matrix.CreateScale(propScale);

                            // Account for world scale
                            propPosition *= propPositionScale;

                            // Go through each remaining collision mesh and create a rigid body for it.
                            foreach (CollisionMesh collisionMesh in collisionMeshes)
                            {
                                // Meshes with no vertices are skipped so no body is created
                                // without a shape.
                                if (collisionMesh.vertices.Count > 0)
                                {
                                    // Update vertices to include scale.
                                    List<JVector> vertices = new List<JVector>(collisionMesh.vertices.Count);
                                    int v;
                                    for (v = 0; v < collisionMesh.vertices.Count; ++v)
                                    {
                                        vertices.Add(Conversion.ToJitterVector(Vector3.Transform(collisionMesh.vertices[v], propScaleMatrix)));
                                    }

                                    // Any mesh that is not a convex hull is treated as a triangle
                                    // list. Its index list is read in groups of three, so its
                                    // length has to be a multiple of 3.
                                    ConvexHullCollision convexCollision = collisionMesh as ConvexHullCollision;
                                    TriangleListCollision triangleListCollision = collisionMesh as TriangleListCollision;

                                    Shape shape = null;
                                    octree = null;

                                    if (convexCollision != null)
                                    {
                                        // Create a convex hull shape
                                        shape = new ConvexHullShape(vertices, true);
                                    }
                                    else
                                    {
                                        // Create a triangle mesh shape
                                        List<TriangleVertexIndices> indices = new List<TriangleVertexIndices>(triangleListCollision.indices.Count);
                                        for (int tI = 0; tI < triangleListCollision.indices.Count; tI += 3)
                                        {
                                            TriangleVertexIndices index = new TriangleVertexIndices();
                                            index.I0 = triangleListCollision.indices[tI];
                                            index.I1 = triangleListCollision.indices[tI + 1];
                                            index.I2 = triangleListCollision.indices[tI + 2];
                                            indices.Add(index);
                                        }

                                        octree = new Octree(vertices, indices);
                                        shape = new TriangleMeshShape(octree);
                                    }
                                    RigidBody collisionAsset = new RigidBody(shape);
                                    collisionAsset.AllowDeactivation = true;
                                    collisionAsset.Position = Conversion.ToJitterVector(propPosition);
                                    collisionAsset.Orientation = Conversion.ToJitterMatrix(Matrix.CreateFromQuaternion(propOrientation));
                                    collisionAsset.IsStatic = true;
                                    collisionAsset.Tag = terrainTags[0];
                                    // Terrain and prop bodies have zero friction and zero
                                    // restitution, so anything touching them slides along without
                                    // bouncing.
                                    collisionAsset.Material.StaticFriction = 0;
                                    collisionAsset.Material.DynamicFriction = 0;
                                    collisionAsset.Material.Restitution = 0;
                                    this.world.AddBody(collisionAsset);
                                }
                            }
                        }
                        // The index moves forward for every instance, even when nothing was built
                        // for it, which keeps it aligned with propCollision.
                        ++propCollisionIdx;
                    }
                }
            }

            // Then generate a secondary terrain out of the altered height map and add it
            // with the same tag.
            {
                // The height map body is built only after all props are stamped in, so the merged
                // heights are the ones used. Building it earlier would leave out every height map
                // prop.
                if (heightMap != null)
                {
                    TerrainShape reducedTerrainShape = new TerrainShape(heightMap.heights,
                     heightMap.xLength, heightMap.zLength, heightMap.xScale, heightMap.zScale);

                    reducedTerrainShape.SphericalExpansion = 1.0f;
                    terrain = new RigidBody(reducedTerrainShape);
                    terrain.AllowDeactivation = true;
                    // The TerrainShape grid begins at the body's position, which is why the height
                    // map offsets are used as X and Z and Y stays at 0.
                    terrain.Position = new JVector(heightMap.xOffset, 0.0f, heightMap.zOffset);
                    terrain.IsStatic = true;
                    terrain.Tag = terrainTags[0];
                    this.world.AddBody(terrain);
                }
                // When there is no height map, these settings apply to the mesh terrain made at
                // the start. In both cases `terrain` has to have been set by this point.
                terrain.Material.StaticFriction = 0;
                terrain.Material.DynamicFriction = 0;
                terrain.Material.Restitution = 0;
            }
        }

        #region Helper methods for ray cast height template functionality

        /// <summary>
        /// Given a prop's height map and scale, resamples a height map. 
        /// Probably won't return a good result for volumes with descrepancies
        /// between width and height, as height maps as intended to be square.
        /// </summary>
        /// <param name="source">Height Map to resample from.</param>
        /// <param name="sourceWidth">Width of Height Map to resample from.</param>
        /// <param name="sourceHeight">Height of Height Map to resample from.</param>
        /// <param name="destination">Height Map that is resampled.</param>
        /// <param name="destinationWidth">Width of Height Map that is resampled.</param>
        /// <param name="destinationHeight">Height of Height Map that is resampled.</param>
        private void ResampleHeightMap(float[] source, int sourceWidth, int sourceHeight,
            out float[,] destination, int destinationWidth, int destinationHeight)
        {
            // This is the source step per destination cell. For example, a source of 10 cells
            // resampled to 5 gives a step of 2.0, and resampled to 20 gives a step of 0.5.
            double xScaleValue = (double)sourceWidth / (double)destinationWidth;
            double zScaleValue = (double)sourceHeight / (double)destinationHeight;
            destination = new float[destinationWidth, destinationHeight];

            double x, y;
            x = y = 0;
            double xPercent, yPercent;
            for (int z = 0; z < destinationHeight; ++z)
            {
                for (int i = 0; i < destinationWidth; ++i)
                {
                    // xPercent and yPercent are the fractional positions between neighbouring
                    // source cells, used as weights for bilinear interpolation.
                    xPercent = x - Math.Floor(x);
                    yPercent = y - Math.Floor(y);

                    // On the last column or row, the ceiling index would fall outside the source.
                    // These branches use the floor sample in place of the missing neighbour on
                    // that axis.
                    if (Math.Ceiling(x) >= sourceWidth && Math.Ceiling(y) >= sourceHeight)
                    {
                        destination[i, z] = (float)(
                                    (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))]
                                            * (1.0 - yPercent)
                                            + source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * (1.0 - xPercent)
                                    + (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))] * (1.0 - yPercent)
                                            + source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * xPercent);
                    }
                    else if (Math.Ceiling(x) >= sourceWidth)
                    {
                        destination[i, z] = (float)(
                                    (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))]
                                            * (1.0 - yPercent)
                                            + source[(int)(Math.Ceiling(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * (1.0 - xPercent)
                                    + (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))] * (1.0 - yPercent)
                                            + source[(int)(Math.Ceiling(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * xPercent);
                    }
                    else if (Math.Ceiling(y) >= sourceHeight)
                    {
                        destination[i, z] = (float)(
                                    (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))]
                                            * (1.0 - yPercent)
                                            + source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * (1.0 - xPercent)
                                    + (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Ceiling(x))] * (1.0 - yPercent)
                                            + source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Ceiling(x))] * yPercent) * xPercent);
                    }
                    else
                    {
                        destination[i, z] = (float)(
                                    (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Floor(x))]
                                            * (1.0 - yPercent)
                                            + source[(int)(Math.Ceiling(y) * (int)sourceWidth + Math.Floor(x))] * yPercent) * (1.0 - xPercent)
                                    + (source[(int)(Math.Floor(y) * (int)sourceWidth + Math.Ceiling(x))] * (1.0 - yPercent)
                                            + source[(int)(Math.Ceiling(y) * (int)sourceWidth + Math.Ceiling(x))] * yPercent) * xPercent);
                    }
                    x += xScaleValue;
                }

                y += zScaleValue;
                // x goes back to zero at the start of each row, while y keeps building up across
                // rows.
                x = 0;
            }
        }

        /// <summary>
        /// Returns an array to be used in rotation of a height map that provides good
        /// dimensions to rotate about without clipping the height map during the rotation
        /// operation.
        /// </summary>
        /// <param name="pixs">Height map to expand.</param>
        /// <param name="width">Width of height map to expand.</param>
        /// <param name="height">Height of height map to expand.</param>
        /// <param name="angle">Angle to rotate the height map to (in radians). Used to output proper sizes.</param>
        /// <param name="defaultHeight">Default height to fill empty parts of the height map.</param>
        /// <param name="wnew">Width of new height map.</param>
        /// <param name="hnew">Height of new height map.</param>
        /// <returns>The new expanded height map.</returns>
        private float[] EmbedForRotation(float[] pixs, int width, int height, float angle,
            float defaultHeight, out int wnew, out int hnew)
        {
            int w, h;
            float[] pixs2;
            // For a near-zero angle, the returned grid is the right size but filled only with
            // defaultHeight, not the source heights. The caller in this file only calls this
            // method when the yaw is above the threshold.
            if (Math.Abs(angle) < VERY_SMALL_ANGLE)
            {
                // not rotating...
                pixs2 = new float[width * height];
                for (int i = 0; i < width * height; i++)
                {
                    pixs2[i] = defaultHeight;
                }

                wnew = width;
                hnew = height;
                return pixs2;
            }

            double cosangle = Math.Cos(angle);
            double sinangle = Math.Sin(angle);

            double dw = (double)width;
            double dh = (double)height;

            // calculate new image size based on rotation angle
            // This is the larger of the two possible tilings
            int w1 = (int)Math.Abs(dw * cosangle - dh * sinangle);
            // Each size is the projection of the rotated rectangle onto an axis, taking the larger
            // of the two corner combinations. The results are truncated to int, which can be a
            // cell shorter than the exact value.
            int w2 = (int)Math.Abs(-dw * cosangle - dh * sinangle);
            int h1 = (int)Math.Abs(dw * sinangle + dh * cosangle);
            int h2 = (int)Math.Abs(-dw * sinangle + dh * cosangle);
            w = Math.Max(w1, w2);
            // For example, a 10 by 10 grid rotated by 45 degrees gives about 14 by 14.
            h = Math.Max(h1, h2);

            // create new image
            pixs2 = new float[w * h];

            // initialize with "defaultHeight"
            for (int i = 0; i < (w * h); i++)
            {
                pixs2[i] = defaultHeight;
            }

            // add the original image to this new image in center pos
            int woffset = (w - width) / 2;
            // Integer division centres the source grid. With an odd difference, the extra cell
            // ends up on the far side.
            int hoffset = (h - height) / 2;

            // Both the target range and the source range are checked, so a truncated size can
            // never read past the source grid.
            for (int y = hoffset, y2 = 0; y < (h - hoffset) && y2 < height; y++, y2++)
            {
                int offset = y * (int)w;
                int offset2 = y2 * (int)width;
                for (int x = woffset, x2 = 0; x < (w - woffset) && x2 < width; x++, x2++)
                {
                    pixs2[offset + x] = pixs[offset2 + x2];
                }
            }

            wnew = w;
            hnew = h;
            return pixs2;
        }

        /// <summary>
        /// Rotates a given height map by a specific angle. The height map must already have the correct dimensions
        /// to prevent pixel loss when rotated.
        /// </summary>
        /// <param name="source">Height Map to rotate.</param>
        /// <param name="w">Width of Height Map to rotate.</param>
        /// <param name="h">Height of Height Map to rotate.</param>
        /// <param name="angle">Angle to rotate the Height Map (in radians).</param>
        /// <param name="defaultValue">Default value for bounds in the new height map.</param>
        /// <returns>The rotated height map (to the amount specified in @angle).</returns>
        private float[] RotateHeightMap(float[] source, int w, int h, float angle, float defaultValue)
        {
            int i, j, coordyw, right, bottom, x, y, cx, cy, xx, yy;

            float sangle, cangle, fpcol;
            // Rotation happens around the integer centre of the grid.
            cx = w / 2;
            cy = h / 2;

            // if we're using a zero angle, just return the original image
            if (Math.Abs(angle) < VERY_SMALL_ANGLE)
            {
                // A near-zero angle returns the same array instance rather than a copy.
                return source;
            }

            // create the destination image
            float[] outh = new float[w * h];

            // initialize with "defaultHeight"
            for (i = 0; i < (w * h); i++)
            {
                outh[i] = defaultValue;
            }

            // precalculate values to be used during rotation
            sangle = (float)Math.Sin(angle);
            cangle = (float)Math.Cos(angle);
            right = w - 1;
            bottom = h - 1;

            for (i = 0; i < h; i++)
            {
                coordyw = i * w;
                yy = cy - i;
                for (j = 0; j < w; j++)
                {
                    xx = cx - j;

                    // rotating cx,cy by angle moves it to x, y
                    x = cx + (int)(-xx * cangle - yy * sangle);
                    if (x < 0 || x > right) continue;

                    y = cy + (int)(-yy * cangle + xx * sangle);
                    if (y < 0 || y > bottom) continue;

                    // move the pixel value from x, y in the src image to i, j in the
                    // destination image
                    fpcol = source[(y * w) + x];
                    outh[coordyw + j] = fpcol;
                }
            }

            return outh;
        }

        #endregion

        /// <summary>
        /// Creates terrain collision for a given model instance.
        /// </summary>
        /// <param name="model">The specified model. Entire model is used as terrain.</param>
        /// <param name="props">List of props to use.</param>
        /// <param name="worldScale">Scale to apply to the world while loading the model.</param>
        public void CreateTerrainCollision(Model model, List<InstanceContainer> props, Matrix worldScale,
            int[] terrainTags)
        {
            this.terrainTags = terrainTags;
            Octree octree = null;

            // Do we have a height map to decrease ray casting loads?
            heightMap = (HeightMap)model.Tag;
            if (heightMap == null)
            {
                List<JVector> cubeVertices = new List<JVector>();
                List<TriangleVertexIndices> cubeIndices = new List<TriangleVertexIndices>();
                ExtractVertexAndIndexLists(cubeVertices, cubeIndices, model, worldScale);
                octree = new Octree(cubeVertices, cubeIndices);

                // The 'terrain' octree is going to be static and should make sure nothing is able to push it around
                TriangleMeshShape cubeShape = new TriangleMeshShape(octree);
                terrain = new RigidBody(cubeShape);
                terrain.AllowDeactivation = true;
                terrain.Position = new JVector(0.0f, 0.0f, 0.0f);
                terrain.IsStatic = true;
                terrain.Tag = terrainTags[0];
                this.world.AddBody(terrain);
            }
            else
            {
                lowestTerrainHeight = heightMap.lowestHeight;
                
                // Load a different body for the terrain
                TerrainShape reducedTerrainShape = new TerrainShape(heightMap.heights,
                    heightMap.xLength, heightMap.zLength, heightMap.xScale, heightMap.zScale);
                reducedTerrainShape.SphericalExpansion = 1.0f;
                terrain = new RigidBody(reducedTerrainShape);
                terrain.AllowDeactivation = true;
                terrain.Position = new JVector(heightMap.xOffset, 0.0f, heightMap.zOffset);
                terrain.IsStatic = true;
                terrain.Tag = terrainTags[0];
                this.world.AddBody(terrain);
            }

            // Handle any prop collisions
            for (int m = 0; m < props.Count; ++m)
            {
                for (int n = 0; n < props[m].InstanceCount; n++)
                {
                    Vector3 instanceScale;
                    Vector3 instancePosition;
                    Quaternion instanceOrientation;
                    props[m].transforms[n].Decompose(out instanceScale, out instanceOrientation, out instancePosition);
                    // The body is lifted by a fraction of the tree's height so the collision sits
                    // around the canopy and trunk, not centred on the base.
                    instancePosition.Y += (CONE_TREE_COLLISION_YOFFSET * instanceScale.Y);

                    // We're guaranteed that trees in THIS game use cones so...cone it
                    ConeShape coneCollisionData = new ConeShape(
                        CONE_TREE_COLLISION_HEIGHT_MULT * instanceScale.Y,
                        CONE_TREE_COLLISION_RADIUS_MULT * Math.Max(instanceScale.X, instanceScale.Z));
                    CylinderShape trunkCollisionData = new CylinderShape(
                        CONE_TREE_COLLISION_TRUNK_HEIGHT * instanceScale.Y,
                        (CONE_TREE_COLLISION_TRUNK_RADIUS * Math.Max(instanceScale.X, instanceScale.Z)));

                    // Marry the two shapes together for the tree
                    CompoundShape compoundCollision = new CompoundShape(
                        new CompoundShape.TransformedShape[]
                        {
                            new CompoundShape.TransformedShape(
                                coneCollisionData,
                                JMatrix.Identity,
                                JVector.Zero),
                            new CompoundShape.TransformedShape(
                                trunkCollisionData,
                                JMatrix.Identity,
                                new JVector(0.0f, CONE_TREE_COLLISION_TRUNK_VERTICAL_OFFSET * instanceScale.Y, 0.0f))
                        });
                    RigidBody treeCollisionBody = new RigidBody(compoundCollision);
                    treeCollisionBody.AllowDeactivation = true;
                    treeCollisionBody.Position = Conversion.ToJitterVector(instancePosition);
                    treeCollisionBody.Orientation = Conversion.ToJitterMatrix(Matrix.CreateFromQuaternion(instanceOrientation));
                    treeCollisionBody.IsStatic = true;
                    treeCollisionBody.Tag = terrainTags[0];

                    treeCollisionBody.Material.StaticFriction = 0;
                    treeCollisionBody.Material.DynamicFriction = 0;
                    treeCollisionBody.Material.Restitution = 0;

                    this.world.AddBody(treeCollisionBody);
                }
            }
            // `terrain` is always set above in both branches, so this affects whichever terrain
            // body was built.
            terrain.Material.StaticFriction = 0;
            terrain.Material.DynamicFriction = 0;
            terrain.Material.Restitution = 0;
        }

        /// <summary>
        /// Creates a cube type rigid body attached to Jitter.
        /// </summary>
        /// <param name="size">Size for the cube in meters.</param>
        public RigidBody CreateCubeRigidBody(float size)
        {
            BoxShape boxShape = new BoxShape(size, size, size);
            RigidBody r = new RigidBody(boxShape);
            // The shape-creating methods add the body at the origin with default settings, so the
            // caller sets position and material afterwards.
            r.Position = JVector.Zero;

            this.world.AddBody(r);
            return r;
        }

        /// <summary>
        /// Creates a custom shaped rigid body consisting of two cubes.
        /// </summary>
        /// <param name="length1">Length of first cube.</param>
        /// <param name="height1">Height of first cube.</param>
        /// <param name="width1">Width of first cube.</param>
        /// <param name="length2">Length of second cube.</param>
        /// <param name="height2">Height of second cube.</param>
        /// <param name="width2">Width of second cube.</param>
        /// <param name="offset1">Offset of first cube from center.</param>
        /// <param name="offset2">Offset of second cube fro center.</param>
        public RigidBody CreateDoubleCubeRigidBody(float length1, float height1, float width1, float length2,
            float height2, float width2, Vector3 offset1, Vector3 offset2)
        {
            BoxShape boxShape1 = new BoxShape(length1, height1, width1);
            BoxShape boxShape2 = new BoxShape(length2, height2, width2);
            CompoundShape shape = new CompoundShape(
                new CompoundShape.TransformedShape[]
                {
                    new CompoundShape.TransformedShape(boxShape1, JMatrix.Identity, Conversion.ToJitterVector(offset1)),
                    new CompoundShape.TransformedShape(boxShape2, JMatrix.Identity, Conversion.ToJitterVector(offset2))
                });
            RigidBody r = new RigidBody(shape);
            r.Position = JVector.Zero;

            this.world.AddBody(r);
            return r;
        }

        /// <summary>
        /// Creates a cylinder type rigid body attached to Jitter.
        /// </summary>
        /// <param name="height">Height of the cylinder.</param>
        /// <param name="radius">Radius of the cylinder.</param>
        public RigidBody CreateCylinderRigidBody(float height, float radius)
        {
            CylinderShape cylinderShape = new CylinderShape(height, radius);
            RigidBody r = new RigidBody(cylinderShape);
            r.Position = JVector.Zero;

            this.world.AddBody(r);
            return r;
        }

        /// <summary>
        /// Creates a custom shaped rigid body consisting of two cylinders.
        /// </summary>
        /// <param name="height1">Height of first cylinder.</param>
        /// <param name="radius1">Radius of first cylinder.</param>
        /// <param name="height2">Height of second cylinder.</param>
        /// <param name="radius2">Radius of second cylinder.</param>
        public RigidBody CreateDoubleCylinderRigidBody(float height1, float radius1,
            float height2, float radius2, Vector3 secondPillarOffset)
        {
            CylinderShape cylinderShape1 = new CylinderShape(height1, radius1);
            CylinderShape cylinderShape2 = new CylinderShape(height2, radius2);
            CompoundShape shape = new CompoundShape(
                new CompoundShape.TransformedShape[]
                {
                    new CompoundShape.TransformedShape(cylinderShape1, JMatrix.Identity, JVector.Zero),
                    new CompoundShape.TransformedShape(cylinderShape2, JMatrix.Identity, Conversion.ToJitterVector(secondPillarOffset))
                });
            RigidBody r = new RigidBody(shape);
            r.Position = JVector.Zero;

            this.world.AddBody(r);
            return r;
        }

        /// <summary>
        /// Creates and adds a new RigidBody to the CollisionManager's CollisionSystem.
        /// </summary>
        /// <returns>Rigidbody with scene object's triangle mesh shape.</returns>
        public RigidBody CreateRigidBody(SceneObject sceneObject)
        {
            // create a collision body
            List<JVector> cubeVertices = new List<JVector>();
            List<TriangleVertexIndices> cubeIndices = new List<TriangleVertexIndices>();
            ExtractVertexAndIndexLists(cubeVertices, cubeIndices, sceneObject);
            Octree octree = new Octree(cubeVertices, cubeIndices);

            TriangleMeshShape cubeShape = new TriangleMeshShape(octree);
            RigidBody cube = new RigidBody(cubeShape);
            cube.Position = new JVector(0.0f, 0.0f, 0.0f);
            this.world.AddBody(cube);
            return cube;
        }

        /// <summary>
        /// Creates a sphere type rigid body attached to Jitter.
        /// </summary>
        /// <param name="radius">Desired radius for this sphere.</param>
        public RigidBody CreateSphereRigidBody(float radius)
        {
            SphereShape sphereShape = new SphereShape(radius);
            RigidBody sphere = new RigidBody(sphereShape);
            sphere.Position = new JVector(0.0f, 0.0f, 0.0f);

            this.world.AddBody(sphere);
            return sphere;
        }

        /// <summary>
        /// Adds a RigidBody that has not yet been added.
        /// </summary>
        /// <param name="body">Body to add.</param>
        public void AddRigidBody(RigidBody body)
        {
            this.world.AddBody(body);
        }

        /// <summary>
        /// Adds a Constraint that has not yet been added.
        /// </summary>
        /// <param name="constraint">Constarint to add.</param>
        public void AddConstraint(Constraint constraint)
        {
            this.world.AddConstraint(constraint);
        }

        /// <summary>
        /// Adds a ragdoll made of bodies and constraints.
        /// </summary>
        /// <param name="bodies">Bodies of ragdoll.</param>
        /// <param name="constraints">Constraints of ragdoll.</param>
        public void AddRagdoll(RigidBody[] bodies, PointOnPoint[] constraints)
        {
            for (int i = 0; i < bodies.Length; ++i)
                this.world.AddBody(bodies[i]);
            // Bodies are added before the constraints that link them.
            for (int j = 0; j < constraints.Length; ++j)
                this.world.AddConstraint(constraints[j]);
        }

        /// <summary>
        /// Removes an RigidBody from the CollisionManager's CollisionSystem.
        /// </summary>
        public void RemoveRigidBody(RigidBody body)
        {
            this.world.RemoveBody(body);
        }

        /// <summary>
        /// Removes the terrain collision and clears the world.
        /// </summary>
        public void RemoveTerrainCollision()
        {
            // The terrain body is removed, then Clear removes every remaining body and constraint,
            // including props and dynamic bodies. The cached lowestTerrainHeight is not reset.
            this.world.RemoveBody(terrain);
            this.terrain = null;
            this.terrainTags = null;
            this.heightMap = null;
            this.world.Clear();
        }

        /// <summary>
        /// Removes the ragdoll.
        /// </summary>
        /// <param name="bodies">Bodies of ragdoll.</param>
        /// <param name="constraints">Constraints of ragdoll.</param>
        public void RemoveRagdoll(RigidBody[] bodies, PointOnPoint[] constraints)
        {
            // Constraints are removed before their bodies, the reverse of the order in AddRagdoll.
            for (int i = 0; i < constraints.Length; ++i)
                this.world.RemoveConstraint(constraints[i]);
            for (int j = 0; j < bodies.Length; ++j)
                this.world.RemoveBody(bodies[j]);
        }

        /// <summary>
        /// Removes a constraint.
        /// </summary>
        /// <param name="constraint">Constraint to remove.</param>
        /// <returns>Whether or not the constraint was successfully removed.</returns>
        public bool RemoveConstraint(Constraint constraint)
        {
            return this.world.RemoveConstraint(constraint);
        }
        #endregion

        #region Update and DebugDraw Methods

        /// <summary>
        /// Steps the physics simulation by the duration of the last frame,
        /// unless collision updates are off or the duration is negative.
        /// </summary>
        /// <param name="elapsedSeconds">Duration of last frame.</param>
        public void Update(float elapsedSeconds)
        {
            if (!doCollisionUpdate) return;
            // A negative elapsed time is skipped. Zero is still passed through to Step.
            if (elapsedSeconds < 0.0f) return;
            
            // Step the simulation --- this function also carries out the
            // collision process, so it, can be quite processing intensive for
            // the CPU
            this.world.Step(elapsedSeconds, false);
        }

        /// <summary>
        /// Debug draw registration of a rigid body shape. Currently does nothing.
        /// </summary>
        /// <param name="body">Rigid body to add to be drawn.</param>
        /// <param name="vertices">Vertices to draw lines between.</param>
        /// <param name="indices">Indices used for the faces.</param>
        /// <param name="color">Color to make the lines (2-Point).</param>
        public void AddToDebugDraw(RigidBody body, List<JVector> vertices, List<int> indices, Color color)
        {
        }

        /// <summary>
        /// Debug draw registration of a convex shape. Currently does nothing.
        /// </summary>
        /// <param name="body">Rigid body to add to be drawn.</param>
        /// <param name="color">Color to use for the convex shape (assumed to be a bounding box).</param>
        public void AddToDebugDraw(RigidBody body, Color color, float scale)
        {
        }

        /// <summary>
        /// Debug drawing of the collision world. Currently does nothing.
        /// </summary>
        /// <param name="camera">Camera to use to render Debug Draws in their view.</param>
        public void DebugDraw(BaseCamera camera, float scale)
        {
        }
        #endregion

        #region Triangle mesh shape creation helpers

        /// <summary>
        /// JitterPhysics only desires the indices and verticies of a generic 3D object
        /// for collision purposes.  Though vertex normals, textures, and other attributes
        /// Fentato generates would make for pretty ugly and complicated physics objects, it
        /// would be silly of us to pass these to JitterPhysics for collision detection only
        /// to convert them to triangles.
        /// 
        /// This method converts a XNA model into the required verticies and indices needed
        /// to create a triangle mesh shape for JitterPhysics.
        /// </summary>
        /// <param name="vertices">List of vertices for building a collision shape.</param>
        /// <param name="indices">List of indices pointing to vertices for creating triangle faces.</param>
        /// <param name="model">XNA model to extract data from.</param>
        /// <param name="world">Matrix to scale the world by.</param>
        private void ExtractVertexAndIndexLists(List<JVector> vertices, List<TriangleVertexIndices> indices,
            Model model, Matrix world)
        {
            // Look up combined bone matrices for the entire model.  
            Matrix[] transforms = new Matrix[model.Bones.Count];
            // Absolute bone transforms are needed because each mesh's vertices are relative to its
            // parent bone.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Determine the vertices of the model(and their indices),
            // which represent the model in a transformed state.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Mesh transform from the bone hierarchy.
                Matrix transform = transforms[mesh.ParentBone.Index];

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // The offset shifts this part's local indices past the vertices that earlier
                    // parts already added to the shared list.
                    int vertexOffset = vertices.Count();

                    // Convert vertices to jitter format and transform them to their model state.
                    Vector3[] vertexData = new Vector3[part.NumVertices];
                    // Reading with the stride from the part's vertex offset pulls only the
                    // leading Vector3, the position, out of each vertex.
                    part.VertexBuffer.GetData<Vector3>(part.VertexOffset * part.VertexBuffer.VertexDeclaration.VertexStride, vertexData, 0,
                        part.NumVertices, part.VertexBuffer.VertexDeclaration.VertexStride);
                    for (int j = 0; j < vertexData.Length; j++)
                    {
                        // Update vertices in place such that re-use of the same vertex data variable is possible
                        Vector3.Transform(ref vertexData[j], ref transform, out vertexData[j]);

                        // Update vertices again in place to move from model to world
                        Vector3.Transform(ref vertexData[j], ref world, out vertexData[j]);
                    }

                    // Add the vertices to the list
                    for (int j = 0; j < vertexData.Length; j++)
                    {
                        vertices.Add(new JVector(vertexData[j].X, vertexData[j].Y, vertexData[j].Z));
                    }

                    // Determine triangle composition(indices).
                    // A triangle is the smallest amount of vertices to form
                    // a two-dimensional surface.
                    TriangleVertexIndices[] triangles = new TriangleVertexIndices[part.PrimitiveCount];
                    {
                        int[] tmp = new int[part.PrimitiveCount * 3];
                        ushort[] tmp2 = new ushort[part.PrimitiveCount * 3];
                        // Indices are read as 16-bit, starting at the part's StartIndex.
                        part.IndexBuffer.GetData<ushort>(part.StartIndex * sizeof(ushort), tmp2, 0, part.PrimitiveCount * 3);
                        for (int ns = 0; ns < part.PrimitiveCount * 3; ++ns)
                        {
                            tmp[ns] = (int)tmp2[ns];
                        }
                        for (int j = 0; j != triangles.Length; ++j)
                        {
                            // According to the jitter physics wiki, JitterPhysics may require its triangle
                            // order to be reversed.  Hence it is I2, I1, then I0.
                            triangles[j].I0 = tmp[j * 3 + 2] + vertexOffset;
                            triangles[j].I1 = tmp[j * 3 + 1] + vertexOffset;
                            triangles[j].I2 = tmp[j * 3 + 0] + vertexOffset;
                        }
                    }
                    indices.AddRange(triangles);
                }
            }
        }

        /// <summary>
        /// JitterPhysics only desires the indices and verticies of a generic 3D object
        /// for collision purposes.  Though vertex normals, textures, and other attributes
        /// Fentato generates would make for pretty ugly and complicated physics objects, it
        /// would be silly of us to pass these to JitterPhysics for collision detection only
        /// to convert them to triangles.
        /// 
        /// This method converts a scene object into the required verticies and indices needed
        /// to create a triangle mesh shape for JitterPhysics.
        /// </summary>
        /// <param name="vertices">List of vertices for building a collision shape.</param>
        /// <param name="indices">List of indices pointing to vertices for creating triangle faces.</param>
        /// <param name="sceneObject">Scene object to extract data from.</param>
        private void ExtractVertexAndIndexLists(List<JVector> vertices, List<TriangleVertexIndices> indices,
            SceneObject sceneObject)
        {
            // Determine the vertices of the model(and their indices),
            // which represent the model in a transformed state.
            foreach (RenderableMesh mesh in sceneObject.RenderableMeshes)
            {
                // Combine world transform with mesh transform.
                Matrix transform = mesh.World;

                int vertexOffset = vertices.Count();

                // Convert vertices to jitter format and transform them to their model state.
                Vector3[] vertexData = new Vector3[mesh.VertexCount];
                // The byte offset is VertexBase times the stride. Reading with the stride pulls
                // only the leading Vector3, the position, out of each vertex.
                mesh.VertexBuffer.GetData<Vector3>(mesh.VertexBase * mesh.VertexBuffer.VertexDeclaration.VertexStride, vertexData, 0,
                    mesh.VertexCount, mesh.VertexBuffer.VertexDeclaration.VertexStride);
                for (int j = 0; j < vertexData.Length; j++)
                {
                    // Update vertices in place such that re-use of the same vertex data variable is possible
                    Vector3.Transform(ref vertexData[j], ref transform, out vertexData[j]);
                }

                // Add the vertices to the list
                for (int j = 0; j < vertexData.Length; j++)
                {
                    vertices.Add(new JVector(vertexData[j].X, vertexData[j].Y, vertexData[j].Z));
                }

                // Determine triangle composition(indices).
                // A triangle is the smallest amount of vertices to form
                // a two-dimensional surface.
                TriangleVertexIndices[] triangles = new TriangleVertexIndices[mesh.PrimitiveCount];
                {
                    // Only 16-bit index buffers can be read as ushort here. A 32-bit buffer throws
                    // instead of returning garbage indices.
                    if (mesh.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                        throw new Exception(string.Format("Model uses 32-bit indices, which are not supported."));

                    ushort[] tmp = new ushort[mesh.PrimitiveCount * 3];
                    // ElementStart is counted in indices, so it is multiplied by the 2-byte size
                    // of each index to get a byte offset.
                    mesh.IndexBuffer.GetData<ushort>(mesh.ElementStart * sizeof(ushort), tmp, 0, mesh.PrimitiveCount * 3);
                    for (int j = 0; j != triangles.Length; ++j)
                    {
                        // According to the jitter physics wiki, JitterPhysics may require its triangle
                        // order to be reversed.  Hence it is I2, I1, then I0.
                        triangles[j].I0 = tmp[j * 3 + 2] + vertexOffset;
                        triangles[j].I1 = tmp[j * 3 + 1] + vertexOffset;
                        triangles[j].I2 = tmp[j * 3 + 0] + vertexOffset;
                    }
                }
                indices.AddRange(triangles);
            }
        }

        /// <summary>
        /// Extracts the vertices and indices of a single instance from an instance container.
        /// </summary>
        private void ExtractVertexAndIndexLists(List<JVector> vertices,
            List<TriangleVertexIndices> indices, InstanceContainer instances, int instanceIndex)
        {
            if (instances.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                throw new Exception(string.Format("Model uses 32-bit indices, which are not supported."));

            Matrix[] transforms = new Matrix[instances.InstanceCount];
            for (int i = 0; i < instances.InstanceCount; ++i)
            {
                transforms[i] = instances.transforms[i];
            }

            // The vertices of the matching instance are added to the list, while the index values
            // are still offset by vertexOffset as if every vertex had been added.
            int vertexOffset = vertices.Count();
            int vertexCount = instances.VertexCount;
            Vector3[] vertexData = new Vector3[vertexCount];
            byte[] vertexInstances = new byte[vertexCount];

            int vertSkip = instances.VertexStride;

            instances.VertexBuffer.GetData<Vector3>(0, vertexData, 0,
                vertexCount, vertSkip);

            // This reads one byte at offset 59 of every vertex as the vertex's instance number,
            // using the same stride as the positions.
            instances.VertexBuffer.GetData<byte>(59, vertexInstances, 0,
                vertexCount, vertSkip);

            for (int i = 0; i < vertexCount; ++i)
            {
                if (vertexInstances[i] == instanceIndex)
                {
                    Matrix transform = transforms[vertexInstances[i]];
                    Vector3.Transform(ref vertexData[i], ref transform, out vertexData[i]);
                    vertices.Add(new JVector(vertexData[i].X, vertexData[i].Y, vertexData[i].Z));
                }
            }

            int indexCount = instances.PrimitiveCount * 3;
            ushort[] indicesData = new ushort[indexCount];
            instances.IndexBuffer.GetData<ushort>(0, indicesData, 0, indexCount);
            TriangleVertexIndices[] triangles = new TriangleVertexIndices[instances.PrimitiveCount];
            for (int j = 0; j != triangles.Length; ++j)
            {
                // According to the jitter physics wiki, JitterPhysics may require its triangle
                // order to be reversed.  Hence it is I2, I1, then I0.
                triangles[j].I0 = indicesData[j * 3 + 2] + vertexOffset;
                triangles[j].I1 = indicesData[j * 3 + 1] + vertexOffset;
                triangles[j].I2 = indicesData[j * 3 + 0] + vertexOffset;
            }

            indices.AddRange(triangles);
        }
        #endregion

        #region Ray-Casting Helpers
        private bool RaycastOnlyTerrainCallback(RigidBody body, JVector normal, float fraction)
        {
            // The terrain body is accepted directly. Any other body counts only if its int Tag
            // matches one of the terrain tags. A non-int Tag throws on the cast.
            if (body == terrain) return true;
            if (body.Tag != null)
            {
                for (int i = 0; i < terrainTags.Length; ++i)
                    if ((int)body.Tag == terrainTags[i])
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts every body except the one currently set to be ignored by the ray cast.
        /// </summary>
        private bool RaycastIgnoreBodyCallback(RigidBody body, JVector normal, float fraction)
        {
            if (body == this.rayCastIgnoreBody) return false;

            return true;
        }

        public float RayCast(Vector3 fromPosition, Vector3 direction, float length, RigidBody ignoreBody)
        {
            // With updates off this returns 0, meaning an immediate hit. The other method returns
            // 200 in the same case.
            if (!doCollisionUpdate) return 0.0f;

            // The ignored body is kept in a field because the cached callback cannot take
            // arguments. That makes this method unsafe to call from more than one thread at once.
            this.rayCastIgnoreBody = ignoreBody;
            JVector origin = Conversion.ToJitterVector(fromPosition);
            // The length is folded into the direction vector, so the returned fraction is relative
            // to the length. 1.0 means nothing was hit within that length.
            JVector direction2 = Conversion.ToJitterVector(direction * length);
            RigidBody body;
            JVector normal = JVector.Up;
            float fraction = 1.0f;
            if (!this.collision.Raycast(origin, direction2, cachedRayCastIgnoreBodyCallback, out body, out normal, out fraction))
                return 1.0f;

            return fraction;
        }

        /// <summary>
        /// Gets the vertical distance (not accounting for orientation) to the terrain.
        /// </summary>
        /// <param name="position">Position from which to measure.</param>
        /// <returns>Distance to the terrain.</returns>
        public float GetVerticalDistanceToTerrain(Vector3 position)
        {
            if (!doCollisionUpdate) return 200.0f;

            // Height Map optimization if we have a terrain height map
            if (heightMap == null)
            {
                // Just cast on the terrain with a ray if bodies were ignored.
                JVector origin = new JVector(position.X, position.Y, position.Z);
                JVector direction2 = JVector.Down;
                direction2 *= MAX_RAYLENGTH;
                RigidBody body = null;
                JVector normal = JVector.Up;
                float fraction = 0.0f;
                if (this.collision.Raycast(origin, direction2, cachedTerrainOnlyCallback, out body, out normal, out fraction))
                {
                    // The fraction is relative to the full ray. For example, a hit at 0.002 is 20
                    // units below.
                    return (MAX_RAYLENGTH * fraction);
                }

                return MAX_RAYLENGTH;
            }
            else
            {
                // Normalize position given position of terrain.
                Vector2 normalizedPosition = new Vector2(position.X - (float)heightMap.xOffset, position.Z - (float)heightMap.zOffset);

                // Calculate x and y coordinates on terrain map
                int xCoordinate = (int)Math.Round(normalizedPosition.X / heightMap.xScale);
                // Rounding picks the nearest cell instead of interpolating, so the result can be
                // off by up to half a cell's slope.
                int zCoordinate = (int)Math.Round(normalizedPosition.Y / heightMap.zScale);

                if (xCoordinate < 0 || xCoordinate >= heightMap.xLength || zCoordinate < 0 || zCoordinate >= heightMap.zLength)
                {
                    // Outside the grid, the lowest terrain height is used as the ground.
                    return (position.Y - lowestTerrainHeight);
                }

                // Check if position is under terrain.
                float terrainHeight = heightMap.heights[zCoordinate * heightMap.xLength + xCoordinate];
                // A position at or under the terrain surface reports MAX_RAYLENGTH, the same
                // result as finding no ground, rather than a zero or negative distance.
                if (position.Y <= terrainHeight) return MAX_RAYLENGTH;

                // Return the height of the terrain relative to the position.
                return (position.Y - terrainHeight);
            }
        }

        #endregion

        /// <summary>
        /// Adds a normal HingeJoint (rotation about a single axis, like a door). Does not support constraining on
        /// a constrained rigid body
        /// </summary>
        /// <param name="rigidBody_1">First rigid body to join.</param>
        /// <param name="rigidBody_2">Second body to join.</param>
        /// <param name="jointConnectionPosition">Point where the two bodies are connected.</param>
        /// <param name="jointHingeAxis">The axis around which rotation will be possible.</param>
        /// <returns>The resultant Jitter hinge.</returns>
        public Jitter.Dynamics.Joints.HingeJoint AddHingeJoint(RigidBody rigidBody_1, RigidBody rigidBody_2, Vector3 jointConnectionPosition, Vector3 jointHingeAxis)
        {
            // The joint is made with this world but not added here, so the caller must activate it
            // or add it separately.
            return new Jitter.Dynamics.Joints.HingeJoint(this.world, rigidBody_1, rigidBody_2, Conversion.ToJitterVector(jointConnectionPosition),
                Conversion.ToJitterVector(jointHingeAxis));
        }

        /// <summary>
        /// Checks for any constraints between two given bodies
        /// </summary>
        /// <param name="body1">First body.</param>
        /// <param name="body2">Second body.</param>
        /// <returns>Whether or not a constraint exists between these two</returns>
        public bool AreBodiesConstrained(RigidBody body1, RigidBody body2)
        {
            for (int i = 0; i < this.constraints.Count; ++i)
            {
                Constraint c = constraints[i];
                // The match is checked in both orders, so constraints are treated as undirected.
                if ((c.Body1 == body1 && c.Body2 == body2)
                    || (c.Body2 == body1 && c.Body1 == body2))
                    return true;
            }
            return false;
        }
        #endregion
    }
    #endregion
}
