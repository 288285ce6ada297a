using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CollisionMeshTypes
{
    public class CollisionMesh
    {
        /// <summary>
        /// Starts empty, never null; subclasses add their data alongside this shared point list.
        /// </summary>
        public List<Vector3> vertices = new List<Vector3>();
    }

    public class ConvexHullCollision : CollisionMesh
    {
        /*
        Used for objects for which collision tests can be performed quickly. For example, a cube is a convex
        object, so it can be represented by its hull, but a coffee cup is not convex, because you can draw a line
        between two points on the rim that cut through the body of the mug.
         */
    }

    public class TriangleListCollision : CollisionMesh
    {
        /*
        Represents bodies as a list of m triangles, having up to m*3 vertices.
         */

        public List<int> indices = new List<int>();
    }
}
