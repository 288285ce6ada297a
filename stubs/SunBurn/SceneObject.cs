// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem.Rendering): a scene object and
// its renderable meshes. It keeps the model's mesh parts (effect, buffers and ranges), its world
// transform, visibility and update kind, and gives back the mesh world transforms and the world
// bounding sphere computed from the model. The stand-in draws no 3D scene.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>
    /// An object placed in the scene, made of one renderable mesh per model mesh part.
    /// </summary>
    public class SceneObject
    {
        #region Fields
        private List<RenderableMesh> renderableMeshes = new List<RenderableMesh>();
        private BoundingSphere objectBoundingSphere;
        private Matrix world = Matrix.Identity;
        private ObjectVisibility visibility = ObjectVisibility.RenderedAndCastShadows;
        private UpdateType updateType = UpdateType.None;
        #endregion

        #region Properties
        /// <summary>
        /// Object to world transform.
        /// </summary>
        public Matrix World
        {
            get { return world; }
            set { world = value; }
        }

        public ObjectVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public UpdateType UpdateType
        {
            get { return updateType; }
            set { updateType = value; }
        }

        /// <summary>
        /// One mesh per model mesh part, in model order.
        /// </summary>
        public List<RenderableMesh> RenderableMeshes
        {
            get { return renderableMeshes; }
        }

        /// <summary>
        /// The sphere around every mesh, in world space.
        /// </summary>
        public BoundingSphere WorldBoundingSphere
        {
            get { return objectBoundingSphere.Transform(world); }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Builds the object from a model: every mesh part becomes a renderable mesh with the part's
        /// effect and buffers, placed by its mesh's bone.
        /// </summary>
        public SceneObject(Model model)
        {
            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);

            bool first = true;
            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix meshToObject = bones[mesh.ParentBone.Index];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    renderableMeshes.Add(new RenderableMesh(this, part.Effect, meshToObject,
                        part.IndexBuffer, part.VertexBuffer, part.VertexOffset, part.NumVertices,
                        part.StartIndex, part.PrimitiveCount));
                }

                BoundingSphere meshSphere = mesh.BoundingSphere.Transform(meshToObject);
                objectBoundingSphere = first ? meshSphere : BoundingSphere.CreateMerged(objectBoundingSphere, meshSphere);
                first = false;
            }
        }

        /// <summary>
        /// Builds the object from geometry made at run time: one mesh drawn with the effect, its
        /// object-space bounding sphere given.
        /// </summary>
        public SceneObject(Effect effect, BoundingSphere objectBoundingSphere, Matrix world,
            IndexBuffer indexBuffer, VertexBuffer vertexBuffer, int vertexBase, int vertexCount,
            int elementStart, int primitiveCount)
        {
            this.objectBoundingSphere = objectBoundingSphere;
            this.world = world;
            renderableMeshes.Add(new RenderableMesh(this, effect, Matrix.Identity,
                indexBuffer, vertexBuffer, vertexBase, vertexCount, elementStart, primitiveCount));
        }
        #endregion

        /// <summary>
        /// Releases the object's meshes.
        /// </summary>
        public void Clear()
        {
            renderableMeshes.Clear();
        }
    }

    /// <summary>
    /// One drawable piece of a scene object: an effect and a range of its buffers.
    /// </summary>
    public class RenderableMesh
    {
        #region Fields
        private SceneObject sceneObject;
        private Effect effect;
        private Matrix meshToObject;
        private IndexBuffer indexBuffer;
        private VertexBuffer vertexBuffer;
        private int vertexBase;
        private int vertexCount;
        private int elementStart;
        private int primitiveCount;
        #endregion

        #region Properties
        public Effect Effect
        {
            get { return effect; }
            set { effect = value; }
        }

        /// <summary>
        /// Mesh to world: the mesh's place in its object combined with the object's World.
        /// </summary>
        public Matrix World
        {
            get { return meshToObject * sceneObject.World; }
        }

        public IndexBuffer IndexBuffer { get { return indexBuffer; } }
        public VertexBuffer VertexBuffer { get { return vertexBuffer; } }

        /// <summary>
        /// The first vertex of the mesh in the vertex buffer; indices count from it.
        /// </summary>
        public int VertexBase { get { return vertexBase; } }
        public int VertexCount { get { return vertexCount; } }

        /// <summary>
        /// The first index of the mesh in the index buffer.
        /// </summary>
        public int ElementStart { get { return elementStart; } }

        /// <summary>
        /// Number of triangles.
        /// </summary>
        public int PrimitiveCount { get { return primitiveCount; } }
        #endregion

        internal RenderableMesh(SceneObject sceneObject, Effect effect, Matrix meshToObject,
            IndexBuffer indexBuffer, VertexBuffer vertexBuffer, int vertexBase, int vertexCount,
            int elementStart, int primitiveCount)
        {
            this.sceneObject = sceneObject;
            this.effect = effect;
            this.meshToObject = meshToObject;
            this.indexBuffer = indexBuffer;
            this.vertexBuffer = vertexBuffer;
            this.vertexBase = vertexBase;
            this.vertexCount = vertexCount;
            this.elementStart = elementStart;
            this.primitiveCount = primitiveCount;
        }
    }
}
