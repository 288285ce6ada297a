/*
 * Represents one clock pickup at a fixed transform with a collision radius, remembering which
 * instance container and slot draw it. The constructor marks the clock visible, and Passed reports
 * whether the glider came within range.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AvaGlide.Gameplay
{
    class Clock
    {
        private float radius = 10f;
        private const float COLLISION_MULTIPLIER = 1.2f;

        private Matrix transform = Matrix.Identity;
        private bool visible = false;
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public Vector3 Position
        {
            get { return transform.Translation; }
        }

        public Matrix Transform
        {
            get { return transform; }
        }

        private int instanceContainerIndex = -1;
        public int InstanceContainerIndex
        {
            get { return instanceContainerIndex; }
        }

        private int instanceIndex = -1;
        public int InstanceIndex
        {
            get { return instanceIndex; }
        }

        private float scale = 1f;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }


        public Clock(Matrix transform, float radius, int instanceContainerIndex, int instanceIndex)
        {
            this.transform = transform;
            this.radius = radius;
            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
            visible = true;
        }

        /// <summary>
        /// Measures from previousGliderPosition and does not check Visible, so the caller has to
        /// skip hidden clocks. The limit is radius squared times 4 times 0.3 times 1.2, which is
        /// 1.44 radius squared, or a distance of 1.2 radius. With radius 10 the squared limit is
        /// 144, so a hit needs the glider within 12 units.
        /// </summary>
        public bool Passed(Vector3 previousGliderPosition, Vector3 gliderPosition)
        {
            Vector3 distanceToGlider = Position - previousGliderPosition;
            float radiusSquared = (radius * radius * 4 * 0.3f * COLLISION_MULTIPLIER);
            if (distanceToGlider.LengthSquared() <= radiusSquared)
            {
                return true;
            }

            return false;
        }

    }
}
