/*
 * Holds a collectible star's placement, score value and render instance slot. It tests whether the
 * glider reached the star with a sphere check around its centre. The constructor also builds two
 * planes, each set a small depth away from the star's face, one on either side.
 */
using Microsoft.Xna.Framework;

namespace AvaGlide.Gameplay
{
    class Star
    {
        const float STAR_DEPTH_FACTOR = 0.01f;
        const float COLLISION_MULTIPLIER = 1.2f;

        Plane frontPlane;
        Plane rearPlane;
        bool visible;
        int scoreValue;

        public bool Visible { get { return visible; } set { visible = value; } }
        public float Scale { get { return scale; } set { scale = value; } }

        public Vector3 Position { get { return transform.Translation; } }
        public Matrix Transform { get { return transform; } }
        public int InstanceContainerIndex { get { return instanceContainerIndex; } }
        public int InstanceIndex { get { return instanceIndex; } }
        public int ScoreValue { get { return scoreValue; } }

        float radius = 10;
        float depth = 0.5f;
        Matrix transform = Matrix.Identity;
        int instanceContainerIndex = -1;
        int instanceIndex = -1;
        float scale = 1;

        /// <summary>
        /// Matrix is a struct, so shifting the parameter's translation below leaves the stored
        /// field, and therefore Position, at the original centre.
        /// </summary>
        public Star(Matrix transform, float radius, int instanceContainerIndex, int instanceIndex, int scoreValue)
        {
            this.scoreValue = scoreValue;
            this.transform = transform;
            this.radius = radius;
            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
            visible = true;

            // For a radius of 10 the depth is 0.1. The first plane lies 0.1 along Backward, and
            // the move of 0.2 along Forward puts the second plane 0.1 along Forward.
            depth = radius * STAR_DEPTH_FACTOR;
            transform.Translation += transform.Backward*depth;
            // The three points span the transform's local X and Y axes, so the plane is parallel
            // to the star's face.
            frontPlane = new Plane(Vector3.Transform(new Vector3(1, 0, 0), transform),
                            Vector3.Transform(new Vector3(-1, 0, 0), transform),
                            Vector3.Transform(new Vector3(0, 1, 0), transform));
            transform.Translation += transform.Forward*depth*2;
            rearPlane = new Plane(Vector3.Transform(new Vector3(1, 0, 0), transform),
                            Vector3.Transform(new Vector3(-1, 0, 0), transform),
                            Vector3.Transform(new Vector3(0, 1, 0), transform));
            // Negating both Normal and D keeps the same plane but swaps which side DotCoordinate
            // reports as positive.
            rearPlane.Normal = -rearPlane.Normal;
            rearPlane.D = -rearPlane.D;
        }

        public bool Passed(Vector3 previousGliderPosition, Vector3 gliderPosition)
        {
            Vector3 difference = Position - previousGliderPosition;
            // The threshold is 1.44 times the radius squared, measured from the previous position:
            // a radius of 10 gives 144, which means within 12 units.
            float starRadiusSquared = radius * radius * 4f * 0.3f * COLLISION_MULTIPLIER;
            if (difference.LengthSquared() <= starRadiusSquared)
            {
                return true;
            }
            return false;
        }
    }

}
