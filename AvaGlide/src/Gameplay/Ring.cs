/*
 * Models a ring that the glider flies through and classifies a move between two glider positions
 * against it. Ordinary rings use only a sphere test. Checkpoint rings also require the glider to
 * cross the ring's plane, and they report a near miss inside a larger sphere. The size of that
 * larger sphere can be derived from the gaps to the neighbouring checkpoints. Rings sort by Index.
 */
using System;
using System.Linq;
using Fentato.Engine;

using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Core;
using Ionic.Zlib;
using System.Xml.Serialization;

namespace AvaGlide.Gameplay
    {
    internal class Ring : IComparable<Ring>
        {
        const float MIN_NEAR_MISS_SCALE = 1.1f;
        const float MAX_NEAR_MISS_SCALE = 3f;

        const float COLLISION_MULTIPLIER = 1.2f;

        Plane plane;
        float radius;
        float portionBetweenCheckpoints;
        Matrix transform;
        int index;
        bool checkpointRing;
        int instanceContainerIndex;
        int instanceIndex;
        bool visible = true;
        float scale = 1f;
        bool active;
        /// <summary>
        /// Scales the radius to size the near-miss sphere. It is 2 by default, 1 after
        /// SetNoNearMissScale, or between 1.1 and 3 from CalculateNearMissScale.
        /// </summary>
        float nearMissScale;

        public float PortionBetweenCheckpoints { get { return portionBetweenCheckpoints; } set { portionBetweenCheckpoints = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }
        public float Scale { get { return scale; } set { scale = value; } }
        public bool Active { get { return active; } set { active = value; } }

        public Plane Plane { get { return plane; } set { plane = value; } }
        public float Radius { get { return radius; } set { radius = value; } }
        public Vector3 Position { get { return transform.Translation; } }
        public Matrix Transform { get { return transform; } }
        public int Index { get { return index; } set { index = value; } }
        public bool CheckpointRing { get { return checkpointRing; } set { checkpointRing = value; } }
        public int InstanceContainerIndex { get { return instanceContainerIndex; } }
        public int InstanceIndex { get { return instanceIndex; } }


        public Ring(Matrix transform, Plane plane, float radius, int index, bool checkpointRing, int instanceContainerIndex, int instanceIndex)
            {
            this.transform = transform;
            this.plane = plane;
            this.radius = radius;
            this.index = index;
            this.checkpointRing = checkpointRing;

            this.instanceContainerIndex = instanceContainerIndex;
            this.instanceIndex = instanceIndex;
            active = true;
            nearMissScale = 2f;
            }

        public int CompareTo(Ring otherRing)
            {
            return index.CompareTo(otherRing.index);
            }

        public enum PassedResult
        {
            NotChecked,
            OutsideRange,
            OutsidePlane,
            NearMiss,
            Passed
        }
        public PassedResult Passed(Vector3 previousGliderPosition, Vector3 gliderPosition, bool deactivateOnNearMiss)
        {
            if (!active)
            {
                return PassedResult.NotChecked;
            }

            Vector3 difference = Position - previousGliderPosition;

            // This is a squared distance, 1.2 times the radius squared: a radius of 10 gives 120,
            // about 10.95 units. It is compared against the gap from the ring centre to the
            // previous glider position.
            float nonCheckpointRadius = Radius * Radius * 4f * 0.3f;

            if (!checkpointRing)
            {
                // Ordinary rings get a further factor of 1.2, which gives 144 (12 units) for a
                // radius of 10. They need no plane crossing and stay active after being passed.
                nonCheckpointRadius *= COLLISION_MULTIPLIER;

                if (difference.LengthSquared() <= nonCheckpointRadius)
                {
                    return PassedResult.Passed;
                }
                else
                {
                    return PassedResult.OutsideRange;
                }
            }

            // With scale 2 and radius 10 this is 480, about 21.9 units. At scale 1 it equals
            // nonCheckpointRadius, so a crossing always gives Passed and never NearMiss.
            float nearMissRadius = (Radius * nearMissScale) * (Radius * nearMissScale) * 4f * 0.3f;

            if (difference.LengthSquared() <= nearMissRadius)
            {
                float previousPlanePos = Plane.DotCoordinate(previousGliderPosition);
                float planePos = Plane.DotCoordinate(gliderPosition);

                // A change of sign between the two plane distances means the glider crossed the
                // plane in either direction. A point exactly on the plane counts as the
                // non-positive side.
                if ((previousPlanePos <= 0 && planePos > 0) || (previousPlanePos > 0 && planePos <= 0))
                {
                    if (difference.LengthSquared() <= nonCheckpointRadius)
                    {
                        active = false;
                        return PassedResult.Passed;
                    }
                    else
                    {
                        if (deactivateOnNearMiss)
                        {
                            active = false;
                        }
                        return PassedResult.NearMiss;
                    }
                }
                else
                {
                    return PassedResult.OutsidePlane;
                }
            }
            else
            {
                return PassedResult.OutsideRange;
            }
        }

        internal void SetNoNearMissScale()
        {
            nearMissScale = 1f;
        }

        /// <summary>
        /// The smaller of the two scales is kept, so the closer neighbour decides.
        /// </summary>
        internal void CalculateNearMissScale(Ring previousCheckpoint, Ring nextCheckpoint)
        {
            nearMissScale = NearMissScaleDependingOn(previousCheckpoint);
            nearMissScale = Math.Min(nearMissScale, NearMissScaleDependingOn(nextCheckpoint));
        }

        internal float NearMissScaleDependingOn(Ring nearbyCheckpoint)
        {
            if (nearbyCheckpoint == null)
            {
                return MAX_NEAR_MISS_SCALE;
            }

            Vector3 difference = nearbyCheckpoint.Transform.Translation - transform.Translation;
            float distanceBetweenCentres = difference.Length();
            // This is the gap between the rims along the line joining the centres. Touching or
            // overlapping rings, or a zero radius, get the minimum scale of 1.1.
            float distanceBetweenRimsAtClosestPoint = distanceBetweenCentres - (radius + nearbyCheckpoint.radius);
            if (distanceBetweenRimsAtClosestPoint <= 0 || radius <= 0f)
            {
                return MIN_NEAR_MISS_SCALE;
            }

            float distanceBetweenRimsNormalised = distanceBetweenRimsAtClosestPoint / radius;

            // The scale is one plus the gap measured in radii. Two rings of radius 10 with centres
            // 25 apart leave a gap of 5, giving 1.5. At 50 apart the gap is 30, and the resulting
            // 4 is clamped to 3.
            return MathHelper.Clamp(1.0f + distanceBetweenRimsNormalised, MIN_NEAR_MISS_SCALE, MAX_NEAR_MISS_SCALE); 
        }
    }
}
