/*
 * Flattens a whole model into one vertex list and one index list in model space, for
 * InstanceContainer to copy per instance. For each mesh part it reads the raw vertex bytes by the
 * part's own vertex declaration, moves each vertex by the mesh's absolute bone transform, and
 * appends it. It then appends the part's indices, shifted by the number of vertices already
 * gathered. The result is built once in the constructor and never changed.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Core;

namespace Fentato.Engine
{
    /// <summary>
    /// The geometry of a whole model, every part of every mesh placed by its bones, as one vertex
    /// and index list for instancing.
    /// </summary>
    public class InstanceModelSourceData : IInstanceSourceData
    {
        VertexPositionNormalTextureBump[] vertices;
        short[] indices;

        public override VertexPositionNormalTextureBump[] Vertices
        {
            get { return vertices; }
        }

        public override short[] Indices
        {
            get { return indices; }
        }

        public InstanceModelSourceData(Model model)
        {
            Matrix[] boneTransforms = new Matrix[model.Bones.Count];
            // Absolute transforms are already combined with every parent bone, so a mesh nested
            // under other bones lands where the model itself would draw it.
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            List<VertexPositionNormalTextureBump> vertexList = new List<VertexPositionNormalTextureBump>();
            List<short> indexList = new List<short>();

            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix transform = boneTransforms[mesh.ParentBone.Index];

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Taken before this part's vertices are appended, so it is the list position
                    // of the part's first vertex; if an earlier part added 100 vertices, this
                    // part's index 0 becomes 100.
                    int vertexBase = vertexList.Count;
                    ReadVertices(part, ref transform, vertexList);

                    // Part indices count from the part's first vertex.
                    int indexCount = part.PrimitiveCount * 3;
                    if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                    {
                        ushort[] partIndices = new ushort[indexCount];
                        // StartIndex counts indices, while GetData takes a byte offset, hence two
                        // bytes per 16-bit index.
                        part.IndexBuffer.GetData(part.StartIndex * 2, partIndices, 0, indexCount);
                        for (int i = 0; i < indexCount; ++i)
                            indexList.Add((short)(partIndices[i] + vertexBase));
                    }
                    else
                    {
                        int[] partIndices = new int[indexCount];
                        // Same as above with four bytes per 32-bit index; every index is still
                        // stored as a short.
                        part.IndexBuffer.GetData(part.StartIndex * 4, partIndices, 0, indexCount);
                        for (int i = 0; i < indexCount; ++i)
                            indexList.Add((short)(partIndices[i] + vertexBase));
                    }
                }
            }

            vertices = vertexList.ToArray();
            indices = indexList.ToArray();
        }

        /// <summary>
        /// Reads position, normal, texture coordinate, binormal and tangent from whatever vertex
        /// layout the part has; elements it lacks stay zero.
        /// </summary>
        static void ReadVertices(ModelMeshPart part, ref Matrix transform, List<VertexPositionNormalTextureBump> vertexList)
        {
            VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
            int stride = declaration.VertexStride;
            // Only this part's vertices are read, starting VertexOffset vertices into the shared
            // buffer, so the byte array begins at the part's first vertex.
            byte[] data = new byte[part.NumVertices * stride];
            part.VertexBuffer.GetData(part.VertexOffset * stride, data, 0, data.Length);

            // Minus one marks an element the layout lacks; ReadVector3 turns it into a zero
            // vector. If a usage appears more than once, the last offset found wins.
            int position = -1, normal = -1, texture = -1, binormal = -1, tangent = -1;
            foreach (VertexElement element in declaration.GetVertexElements())
            {
                switch (element.VertexElementUsage)
                {
                    case VertexElementUsage.Position: position = element.Offset; break;
                    case VertexElementUsage.Normal: normal = element.Offset; break;
                    case VertexElementUsage.Binormal: binormal = element.Offset; break;
                    case VertexElementUsage.Tangent: tangent = element.Offset; break;
                    case VertexElementUsage.TextureCoordinate:
                        // Only the first texture coordinate set is taken; any further sets are
                        // ignored.
                        if (element.UsageIndex == 0)
                            texture = element.Offset;
                        break;
                }
            }

            for (int i = 0; i < part.NumVertices; ++i)
            {
                int start = i * stride;
                VertexPositionNormalTextureBump vertex = new VertexPositionNormalTextureBump();
                // Positions take the full transform, translation included; directions below take
                // only its rotation and scale.
                vertex.Position = Vector3.Transform(ReadVector3(data, start, position), transform);
                vertex.Normal = ReadDirection(data, start, normal, ref transform);
                vertex.Binormal = ReadDirection(data, start, binormal, ref transform);
                vertex.Tangent = ReadDirection(data, start, tangent, ref transform);
                if (texture >= 0)
                {
                    // Read as two 4-byte floats at the element's offset within this vertex.
                    vertex.TextureCoordinate = new Vector2(BitConverter.ToSingle(data, start + texture),
                                                           BitConverter.ToSingle(data, start + texture + 4));
                }
                vertexList.Add(vertex);
            }
        }

        static Vector3 ReadVector3(byte[] data, int start, int offset)
        {
            if (offset < 0)
                return Vector3.Zero;

            return new Vector3(BitConverter.ToSingle(data, start + offset),
                               BitConverter.ToSingle(data, start + offset + 4),
                               BitConverter.ToSingle(data, start + offset + 8));
        }

        static Vector3 ReadDirection(byte[] data, int start, int offset, ref Matrix transform)
        {
            // TransformNormal drops translation, but bone scaling can still change the length, so
            // the result is normalized again.
            Vector3 direction = Vector3.TransformNormal(ReadVector3(data, start, offset), transform);
            // A missing element reads as zero, and normalizing a zero vector would divide by a
            // zero length, so it stays zero.
            if (direction != Vector3.Zero)
                direction.Normalize();
            return direction;
        }
    }
}
