using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects.Deferred;
using SynapseGaming.LightingSystem.Rendering;

namespace Fentato.Engine
{
    /// <summary>
    /// Many instances of model geometry in one vertex and index buffer, drawn in one go as a
    /// skinned mesh whose bones are the instances: every vertex is bound to its instance's entry
    /// in transforms. Moving or hiding an instance is a write to transforms.
    /// </summary>
    public class InstanceContainer : IDisposable
    {
        #region Vertex Format

        /// <summary>
        /// A bump-mapped vertex bound wholly to one instance. The instance number fills all four
        /// blend indices, so it is also the byte at offset 59.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct InstanceVertex : IVertexType
        {
            public VertexPositionNormalTextureBump Vertex;
            public Byte4 BlendIndices;
            public Vector4 BlendWeight;

            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
                new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
                new VertexElement(56, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                new VertexElement(60, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// As many instances as a skinned effect has bones.
        /// </summary>
        public const int MaxInstances = 72;

        /// <summary>
        /// Indices are 16 bit.
        /// </summary>
        public const int MaxVertices = ushort.MaxValue;

        /// <summary>
        /// Each instance's world transform, by instance number; a zero scale hides it.
        /// </summary>
        public Matrix[] transforms = new Matrix[MaxInstances];

        /// <summary>
        /// The container's object in the scene, made by Build. InstanceManager submits it and
        /// may clear it.
        /// </summary>
        public SceneObject sceneObject;

        GraphicsDevice graphicsDevice;
        DeferredObjectEffect effect;

        List<InstanceVertex> vertices = new List<InstanceVertex>();
        List<short> indices = new List<short>();
        List<Vector3> positions = new List<Vector3>();

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        int instanceCount;
        int vertexCount;
        int primitiveCount;

        #endregion

        #region Properties

        public int InstanceCount
        {
            get { return instanceCount; }
        }

        public VertexBuffer VertexBuffer
        {
            get { return vertexBuffer; }
        }

        public IndexBuffer IndexBuffer
        {
            get { return indexBuffer; }
        }

        public int VertexCount
        {
            get { return vertexCount; }
        }

        public int VertexStride
        {
            get { return InstanceVertex.VertexDeclaration.VertexStride; }
        }

        public int PrimitiveCount
        {
            get { return primitiveCount; }
        }

        #endregion

        #region Building

        /// <summary>
        /// The effect draws every instance, so containers of one model may share it.
        /// </summary>
        public InstanceContainer(GraphicsDevice graphicsDevice, DeferredObjectEffect effect)
        {
            this.graphicsDevice = graphicsDevice;
            this.effect = effect;
        }

        public bool HasSpaceForInstance(IInstanceSourceData source)
        {
            return instanceCount < MaxInstances
                && vertices.Count + source.Vertices.Length <= MaxVertices;
        }

        public void AddInstance(IInstanceSourceData source, Matrix transform)
        {
            int vertexBase = vertices.Count;
            byte instance = (byte)instanceCount;

            InstanceVertex vertex;
            vertex.BlendIndices = new Byte4(instance, instance, instance, instance);
            vertex.BlendWeight = Vector4.UnitX;
            foreach (VertexPositionNormalTextureBump sourceVertex in source.Vertices)
            {
                vertex.Vertex = sourceVertex;
                vertices.Add(vertex);
                positions.Add(Vector3.Transform(sourceVertex.Position, transform));
            }

            foreach (short index in source.Indices)
            {
                indices.Add((short)(index + vertexBase));
            }

            transforms[instanceCount++] = transform;
        }

        /// <summary>
        /// Puts the added geometry into buffers and makes the scene object. Nothing can be added
        /// after this.
        /// </summary>
        public void Build()
        {
            vertexCount = vertices.Count;
            primitiveCount = indices.Count / 3;

            vertexBuffer = new VertexBuffer(graphicsDevice, InstanceVertex.VertexDeclaration, vertexCount, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());
            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());

            // Bounds of the instances where they start; they may be moved later.
            sceneObject = new SceneObject(effect, BoundingSphere.CreateFromPoints(positions), Matrix.Identity,
                indexBuffer, vertexBuffer, 0, vertexCount, 0, primitiveCount);

            vertices = null;
            indices = null;
            positions = null;
        }

        public void Dispose()
        {
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }
            if (indexBuffer != null)
            {
                indexBuffer.Dispose();
                indexBuffer = null;
            }
        }

        #endregion
    }
}
