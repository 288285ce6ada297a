namespace AvaGlide.Gameplay
{
    #region Using Statements
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Gameplay;
    using Jitter.Dynamics;
    using Jitter.LinearMath;
    using Fentato.Engine;
    #endregion

    /// <summary>
    /// A platform which can be 'attacked' by other players.
    /// </summary>
    class BattlePlatform: Platform
    {
        /// <summary>
        /// One indicator slot per player. A crate's OwningPlayer indexes both arrays, so each array
        /// needs an entry for every player index that can own a crate.
        /// </summary>
        private int[] playerInstanceContainerIndex;
        public int[] PlayerInstanceContainerIndex
        {
            get
            {
                return playerInstanceContainerIndex;
            }
        }

        private int[] playerInstanceIndex;
        public int[] PlayerInstanceIndex
        {
            get
            {
                return playerInstanceIndex;
            }
        }

        /// <summary>
        /// Creates an instance of the BattlePlatform class. Takes an array of
        /// InstanceManager indices for quick access to the player HUD instances.
        /// </summary>
        /// <param name="transform"> The transform of the platform. </param>
        /// <param name="instanceContainerIndex"> The index of the instance container
        ///     holding the instance data for this model. </param>
        /// <param name="instanceIndex"> The index of the instance for this model. </param>
        /// <param name="playerInstanceContainerIndex"> Instance container indices of the
        ///     player indicators. </param>
        /// <param name="playerInstanceIndex"> Instance indices of the player indicators. </param>
        public BattlePlatform(Matrix transform, int instanceContainerIndex, int instanceIndex,
            int[] playerInstanceContainerIndex, int[] playerInstanceIndex) : 
            base(transform, instanceContainerIndex, instanceIndex)
        {
            // The arrays are copied, so a caller that later changes its own arrays does not change
            // which indicator slots this platform writes to.
            this.playerInstanceContainerIndex = (int[])playerInstanceContainerIndex.Clone();
            this.playerInstanceIndex = (int[])playerInstanceIndex.Clone();
        }

        /// <summary>
        /// A BattlePlatform never lowers out of sight, so there is no update work.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Check for whether the crate is delivered to the platform.
        /// </summary>
        public override int CheckCrateDelivery(GameTime gameTime, Crate crate)
        {
            // Circular 2D platform circle (x, z).
            Vector2 platformCentre = new Vector2(transform.Translation.X, transform.Translation.Z);
            // Crate positions are in collision space. Scaling by INV_COLLISION_SCALE brings them
            // into the platform's world units. Only X and Z are compared, so the hit area is a
            // vertical cylinder.
            Vector2 diff = platformCentre - new Vector2(crate.Position.X,
                crate.Position.Z) *
                (AvaGlide.INV_COLLISION_SCALE);
            float distanceSquared = diff.LengthSquared();

            // For the height case we'll keep a little extra room above the platform because
            //  our object points sometimes protrude a little below it.
            float crateHeightForCollision = (crate.Position.Y * (AvaGlide.INV_COLLISION_SCALE)) -
                2.0f;
            
            // The slab height is scaled by the transform's Y scale. For example, M22 = 5 puts the
            // top 1.0 above the translation.
            float platformTop = transform.Translation.Y + (PLATFORM_HEIGHT * transform.M22);
            // The crate must be inside the radius, and its lowered height must be within 2.6 above
            // or below the platform top.
            if ((distanceSquared <= radius * radius) && (crateHeightForCollision <=
                platformTop + 0.026f * 100.0f) && (crateHeightForCollision >=
                platformTop - 0.026f * 100.0f)) // within 2.6 above and below.
            {
                // The crate is on this Platform.
                crate.OnPlatform = this;

                // If this is the holding crate - set it as delivered if going slow enough.
                if (crate == crateReceived)
                {
                    // If we're moving fairly slow still.
                    bool closeEnough = (((crateReceived.Velocity.LengthSquared() *
                        AvaGlide.INV_COLLISION_SCALE) < (Crate.CRATE_DELIVERY_SPEED_SQUARED * 4)) &&
                        ((crateReceived.AngularVelocity.LengthSquared() *
                        AvaGlide.INV_COLLISION_SCALE) < (Crate.CRATE_DELIVERY_ANGULAR_SPEED_SQUARED *
                        4)));

                    // A holder that is still moving keeps the platform but is not marked
                    // delivered.
                    if (closeEnough)
                    {
                        crate.Delivered = true;
                    }
                    // The holder scores nothing on later checks. Points are paid only when a crate
                    // takes the platform.
                    return 0;
                }

                // Another crate already holds the platform.
                if (receivedCrate && crateReceived != null)
                {
                    // While the holder has not settled, other crates cannot contest the platform
                    // at all.
                    if (!crateReceived.Delivered)
                    {
                        return 0;
                    }

                    // The contest is decided by distance from the centre. Only a strictly greater
                    // distance loses, so a tie goes to the challenger.
                    Vector2 receivedDiff = platformCentre - new Vector2(crateReceived.Position.X,
                        crateReceived.Position.Z) * (AvaGlide.INV_COLLISION_SCALE);
                    float receivedDistanceSquared = receivedDiff.LengthSquared();

                    // Further from the centre than the holding crate - this crate loses.
                    if (distanceSquared > receivedDistanceSquared)
                    {
                        // A losing challenger is only knocked out once it is slow enough. While it
                        // is still moving it may slide closer and win on a later check.
                        bool slowEnough = (((crate.Velocity.LengthSquared() *
                            AvaGlide.INV_COLLISION_SCALE) < (Crate.CRATE_DELIVERY_SPEED_SQUARED * 4)) &&
                            ((crate.AngularVelocity.LengthSquared() *
                            AvaGlide.INV_COLLISION_SCALE) < (Crate.CRATE_DELIVERY_ANGULAR_SPEED_SQUARED *
                            4)));

                        if (slowEnough)
                        {
                            crate.Delivered = false;
                            crate.IsActive = false;
                            crate.OnPlatform = null;
                        }
                        return 0;
                    }
                }

                // From here on, this crate takes the platform. The platform model is hidden by
                // scaling it to zero.
                crate.Delivered = true;

                // Hide our platform instance.
                InstanceManager.Instance.ContainerList[InstanceContainerIndex].
                    transforms[InstanceIndex] = Matrix.CreateScale(0.0f);

                // Knock off the previous holder.
                if (crateReceived != null && crateReceived != crate)
                {
                    // The old holder's indicator is hidden using its OwningPlayer before
                    // crateReceived is replaced further down. Doing this after the replacement
                    // would hide the new holder's indicator instead.
                    InstanceManager.Instance.
                        ContainerList[this.PlayerInstanceContainerIndex[crateReceived.OwningPlayer]].
                        transforms[this.PlayerInstanceIndex[crateReceived.OwningPlayer]] =
                        Matrix.CreateScale(0.0f);

                    crateReceived.Delivered = false;
                    crateReceived.IsActive = false;
                    crateReceived.OnPlatform = null;
                }

                // Example: radius 10 and distance 3 give a portion of 0.3.
                float distance = (float)Math.Sqrt(distanceSquared);
                float portionFromCentre = distance / radius;

                receivedCrate = true;
                crateReceived = crate;

                // Show the new holder's indicator.
                InstanceManager.Instance.
                    ContainerList[this.PlayerInstanceContainerIndex[crateReceived.OwningPlayer]].
                    transforms[this.PlayerInstanceIndex[crateReceived.OwningPlayer]] = transform;

                // Points are returned on every takeover, so one platform can pay out several
                // times.
                return PointsForDeliveryPortion(portionFromCentre);
            }

            // The crate has left the area. Only the current holder restores the platform model and
            // clears its own indicator.
            if (crate.OnPlatform == this)
            {
                crate.OnPlatform = null;
                crate.Delivered = false;

                if (crate == crateReceived)
                {
                    // Reset our platform instance.
                    InstanceManager.Instance.ContainerList[InstanceContainerIndex].
                        transforms[InstanceIndex] = transform;

                    // Remove the player's indicator.
                    InstanceManager.Instance.
                        ContainerList[this.PlayerInstanceContainerIndex[crate.OwningPlayer]].
                        transforms[this.PlayerInstanceIndex[crate.OwningPlayer]] =
                        Matrix.CreateScale(0.0f);

                    crateReceived = null;
                    receivedCrate = false;
                }
            }

            return 0;
        }

    }
}
