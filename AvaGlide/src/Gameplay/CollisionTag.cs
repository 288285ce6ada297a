/*
 * Defines integer collision tags 1 through 5 as static fields shared by the whole program; the
 * empty constructor adds no state.
 */
#region Using Directives
using Microsoft.Xna.Framework;
using Fentato.Engine;
#endregion

namespace AvaGlide.Gameplay
{
    public class CollisionTag
    {
        public static int Terrain = 1;
        public static int Platform = 2;
        public static int Glider = 3;
        public static int Crate = 4;
        public static int Camera = 5;

        public CollisionTag()
        {
        }
    }
}
