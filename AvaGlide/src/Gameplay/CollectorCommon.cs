using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Fentato.Engine;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// A game play state for teh glide challenge.
    /// </summary>
    class CollectorCommon
    {
        #region Fields

        /// <summary>
        /// The time in seconds a collected star takes to shrink away.
        /// </summary>
        const float STAR_SHRINK_TIME = 0.66f;

        /// <summary>
        /// The rotation speed of the stars.
        /// </summary>
        const float STAR_ROTATION_SPEED = 3.0f;

        /// <summary>
        /// The points given for each star type.
        /// </summary>
        const int POINTS_PER_BRONZE = 50;
        /// <summary>
        /// Point values by locator index: 0 gold, 1 silver, 2 bronze, matching the order of
        /// starModels and starLocatorNames.
        /// </summary>
        const int POINTS_PER_SILVER = 200;
        const int POINTS_PER_GOLD = 1000;

        /// <summary>
        /// The amount the multiplier grows with each star collected.
        /// </summary>
        const float MULTIPLIER_PER_STAR = 0.02f;

        /// <summary>
        /// The time added for each star collected.
        /// </summary>
        const float TIME_PER_STAR = 0.0f;

        /// <summary>
        /// Locator names that are not stars.
        /// </summary>
        static readonly string[] ignoreStartLocators = { "Glider", "Camera" };

        /// <summary>
        /// The models used for each star type.
        /// </summary>
        static readonly string[] starModels = { "Models/Common/StarGold", "Models/Common/StarSilver", "Models/Common/StarBronze" };

        /// <summary>
        /// The locator names for each star type.
        /// </summary>
        static readonly string[] starLocatorNames = { "Gold", "Silver", "Bronze" };

        /// <summary>
        /// List to store stars.
        /// </summary>
        List<Star> stars;

        /// <summary>
        /// The total stars in the scene.
        /// </summary>
        int starCount;

        /// <summary>
        /// The index of the first star in the the container list.
        /// </summary>
        int starContainerStartIndex;
        
        /// <summary>
        /// The index of the last star in the the container list.
        /// </summary>
        int starContainerEndIndex;

        /// <summary>
        /// The clocks held in this level.
        /// </summary>
        ClockCollection clocks;

        /// <summary>
        /// Whether the locators were valid in this level.
        /// </summary>
        public bool ValidStars
        {
            // False until LoadContent runs and again after Unload.
            get { return (stars != null); }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CollectorCommon()
        {
            clocks = new ClockCollection();
        }

        /// <summary>
        /// Used to load objects that would directly interact with the XNA Graphics system (UI Textures for example).
        /// Called once when the manager is added to the screen.
        /// </summary>
        public void LoadRenderContent(ContentManager content)
        {
            // Add star model instances to container
            starContainerStartIndex = InstanceManager.Instance.ContainerList.Count;
            // Star containers are appended after the current end of the shared list; start and end
            // capture that range for the later render and unload calls.
            starCount = InstanceManager.Instance.AddMultipleModelInstancesToListFromMultipleLocators(
                                content,
                                starModels,
                                ChallengeManager.Instance.GameItemLocators,
                                starLocatorNames,
                                ignoreStartLocators,
                                Matrix.CreateRotationX(0.5f * (float)Math.PI)
                                );
            starContainerEndIndex = InstanceManager.Instance.ContainerList.Count;

            clocks.LoadRenderContent(content);
        }

        /// <summary>
        /// Used to load objects that would directly interact with the XNA Graphics system (UI Textures for example).
        /// Called once when the manager is added to the screen.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // Create the stars
            stars = new List<Star>(starCount);
            Model locatorsModel = ChallengeManager.Instance.GameItemLocators;
            
            int starInstanceIndex = starContainerStartIndex;
            int subInstanceIndex = 0;
            long maximumPossibleScore = 0;
            // This walk must visit locators in the same order and with the same name and ignore
            // rules the instance manager used, since each found star takes the next instance slot
            // in sequence.
            for (int i = 0; i < locatorsModel.Meshes.Count; i++)
            {
                ModelMesh mesh = locatorsModel.Meshes[i];
                int starLocatorNameFound = -1;
                for (int starLocatorNameIndex = 0; starLocatorNameIndex < starLocatorNames.Length; starLocatorNameIndex++)
                {
                    // A mesh name that contains "Glider" or "Camera" is not a star even if it also
                    // contains a star type name; the first matching type in gold, silver, bronze
                    // order wins.
                    if (mesh.Name.Contains(starLocatorNames[starLocatorNameIndex]))
                    {
                        bool ignoreStarModelType = false;
                        foreach (string startLocatorNameToIgnore in ignoreStartLocators)
                        {
                            if (mesh.Name.Contains(startLocatorNameToIgnore))
                            {
                                ignoreStarModelType = true;
                                break;
                            }
                        }

                        if (!ignoreStarModelType)
                        {
                            starLocatorNameFound = starLocatorNameIndex;
                            break;
                        }
                    }
                }
                if (starLocatorNameFound != -1)
                {
                    // The locator's placement is read back from the instance transform already
                    // filled in by LoadRenderContent.
                    Matrix starTransform = InstanceManager.Instance.ContainerList[starInstanceIndex].transforms[subInstanceIndex];

                    // Create the star
                    Vector3 starTranslation, starScale;
                    Quaternion starRotation;
                    starTransform.Decompose(out starTranslation, out starRotation, out starScale);

                    int starValue = 0;
                    if (starLocatorNameFound == 2)
                        starValue = POINTS_PER_BRONZE;
                    else if (starLocatorNameFound == 1)
                        starValue = POINTS_PER_SILVER;
                    else
                        starValue = POINTS_PER_GOLD;

                    maximumPossibleScore += starValue;

                    stars.Add(new Star(starTransform, starTranslation.X, starInstanceIndex, subInstanceIndex, starValue));
                    subInstanceIndex++;
                    // When a container's instances are used up, moving to the next container keeps
                    // the stars aligned with the instances, e.g. three gold then two silver
                    // instances map to (c,0),(c,1),(c,2),(c+1,0),(c+1,1).
                    if (subInstanceIndex >= InstanceManager.Instance.ContainerList[starInstanceIndex].InstanceCount)
                    {
                        starInstanceIndex++;
                        subInstanceIndex = 0;
                    }
                
                }
            }

            clocks.LoadContent(content);
        }

        /// <summary>
        /// Used to submit the objects to be rendered to the game graphics pipeline.
        /// </summary>
        public void SubmitToRender()
        {
            InstanceManager.Instance.SubmitToRender(starContainerStartIndex, starContainerEndIndex);

            clocks.SubmitToRender();
        }

        /// <summary>
        /// Frees content loaded that is no longer needed.
        /// </summary>
        public void Unload()
        {
            // Release the stars
            stars.Clear();
            stars = null;

            // Release the clocks
            clocks.Unload();

            // Remove instances from container
            InstanceManager.Instance.ClearFromRender(starContainerStartIndex, starContainerEndIndex);
            InstanceManager.Instance.UnloadInstances(starContainerStartIndex, starContainerEndIndex);
        }

        /// <summary>
        /// Resets all the objects to their original state (ready for a new context).
        /// </summary>
        public void Reset()
        {
            // Each star
            for (int i = 0; i < stars.Count; i++)
            {
                // Restores every star to full size and its original transform so collected stars
                // become collectable again.
                stars[i].Visible = true;
                stars[i].Scale = 1.0f;

                Matrix[] starTransforms = InstanceManager.Instance.ContainerList[stars[i].InstanceContainerIndex].transforms;
                starTransforms[stars[i].InstanceIndex] = stars[i].Transform;
            }

            clocks.Reset();
        }

        #endregion

        #region Collision detection

        /// <summary>
        /// Updates the scales and rotations of the items in this level.
        /// </summary>
        public void UpdateScalesAndRotations(GameTime gameTime, Matrix gliderTransform)
        {
            // Timing
            double time = gameTime.TotalGameTime.TotalSeconds;
            // These multipliers give the size of the spinning animation
            float oscillateMult = (float)Math.Sin(time * 5.0) * 0.05f;

            // Process each star
            for (int starIndex = 0; starIndex < stars.Count; starIndex++)
            {
                Star star = stars[starIndex];
                if (!star.Visible) continue;

                // A scale below 1 marks a collected star; it shrinks to zero over STAR_SHRINK_TIME
                // and is then hidden, e.g. at 60 fps it takes about 40 frames.
                if (star.Scale < 1.0f)
                {
                    // Shrink the star if it has just been collected
                    star.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / STAR_SHRINK_TIME;
                    if (star.Scale < 0.0f)
                    {
                        star.Scale = 0.0f;
                        star.Visible = false;
                    }
                }

                // Update the star object
                CollectorCommon.RotateYScaleTranslate(                                    // rotating the star
                    time * STAR_ROTATION_SPEED +
                        starIndex +
                        (1.0f - star.Scale) * gameTime.ElapsedGameTime.TotalSeconds * 250.0f,

                    star.Scale * (0.975f + oscillateMult + star.Transform.M11),           // scaling the star

                    Vector3.Lerp(                                                       // shrinking the star toward the glider position
                        gliderTransform.Translation + gliderTransform.Up * 2.0f - gliderTransform.Backward * 5.0f,
                        star.Transform.Translation, star.Scale),

                    ref InstanceManager.Instance.ContainerList[star.InstanceContainerIndex].transforms[star.InstanceIndex]                             // setting the star's transform
                    );
            }

            // Process each clock
            clocks.UpdateScalesAndRotations(gameTime, gliderTransform);
        }

        /// <summary>
        /// Updates the scales and rotations of the items in this level.
        /// Multiple glider transforms (network game).
        /// </summary>
        public void UpdateScalesAndRotations(GameTime gameTime, Matrix[] gliderTransforms)
        {
            // Timing
            double time = gameTime.TotalGameTime.TotalSeconds;
            // These multipliers give the size of the spinning animation
            float oscillateMult = (float)Math.Sin(time * 5.0) * 0.05f;

            // Process each star
            for (int starIndex = 0; starIndex < stars.Count; starIndex++)
            {
                Star star = stars[starIndex];
                if (!star.Visible) continue;

                // Backup the star position
                Vector3 starPosition = star.Transform.Translation;

                // With several gliders a collected star flies toward whichever glider is nearest
                // to its original placement; uncollected stars keep that placement.
                if (star.Scale < 1.0f)
                {
                    // Shrink the star if it has just been collected
                    star.Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds / STAR_SHRINK_TIME;
                    if (star.Scale < 0.0f)
                    {
                        star.Scale = 0.0f;
                        star.Visible = false;
                    }
                    else
                    {
                        // Deterime which glider was the closest to this star
                        float minDistanceSquared = float.MaxValue;
                        int indexOfClosestGlider = 0;
                        for (int i = 0; i < gliderTransforms.Length; i++)
                        {
                            float distanceSquared = Vector3.DistanceSquared(gliderTransforms[i].Translation, star.Transform.Translation);
                            if (distanceSquared < minDistanceSquared)
                            {
                                indexOfClosestGlider = i;
                                minDistanceSquared = distanceSquared;
                            }
                        }

                        // Shrink the star toward the nearest glider position
                        starPosition = Vector3.Lerp(
                            gliderTransforms[indexOfClosestGlider].Translation + gliderTransforms[indexOfClosestGlider].Up * 2.0f - gliderTransforms[indexOfClosestGlider].Backward * 5.0f,
                            star.Transform.Translation, star.Scale);
                    }
                }

                // Update the star object
                CollectorCommon.RotateYScaleTranslate(                                    // rotating the star
                    time * STAR_ROTATION_SPEED +
                        starIndex +
                        (1.0f - star.Scale) * gameTime.ElapsedGameTime.TotalSeconds * 250.0f,

                    star.Scale * (0.975f + oscillateMult + star.Transform.M11),           // scaling the star

                    starPosition,                                                       // adjustment to star origin for smoother animation

                    ref InstanceManager.Instance.ContainerList[star.InstanceContainerIndex].transforms[star.InstanceIndex]                             // setting the star's transform
                    );
            }

            // Process each clock
            clocks.UpdateScalesAndRotations(gameTime, gliderTransforms);
        }

        /// <summary>
        /// Adjusts the matrix to rotate about Y axis and scale it uniformly.
        /// </summary>
        /// <param name="rotation">The radians to rotate the matrix.</param>
        /// <param name="scale">The scale factor.</param>
        /// <param name="translation">The translation to set.</param>
        /// <param name="m">The matrix to modify.</param>
        public static void RotateYScaleTranslate(double rotation, float scale, Vector3 translation, ref Matrix m)
        {
            // Builds a Y-axis rotation with uniform scale and translation directly into the
            // matrix, overwriting every element, so the prior contents never matter.
            float c = (float)Math.Cos(rotation);
            float s = (float)Math.Sin(rotation);
            m.M11 = c * scale; m.M12 = 0.0f; m.M13 = -s * scale; m.M14 = 0.0f;
            m.M21 = 0.0f;   m.M22 = scale; m.M23 = 0.0f;    m.M24 = 0.0f;
            m.M31 = s * scale; m.M32 = 0.0f; m.M33 = c * scale; m.M34 = 0.0f;
            m.M41 = translation.X; m.M42 = translation.Y; m.M43 = translation.Z; m.M44 = 1.0f;
        }

        /// <summary>
        /// Checks whether the glider has passed up any stars.
        /// </summary>
        /// <param name="previousGliderPosition">The previous position.</param>
        /// <param name="correctedGliderPosition">The new position.</param>
        /// <param name="multiplier">The points multiplier (set within).</param>
        /// <param name="starsCollectedCount">The number of stars collected.</param>
        /// <param name="scoreToAdd">The total score gained.</param>
        /// <param name="timeToAdd">The total time gained.</param>
        public void CheckStarsAndClocksPassed(Vector3 previousGliderPosition, Vector3 correctedGliderPosition,
            ref float multiplier, ref int starsCollectedCount, out int scoreToAdd, out float timeToAdd)
        {
            // Return values
            scoreToAdd = 0;
            timeToAdd = 0;

            // Check whether the glider crosses any stars
            for (int s = 0; s < stars.Count; s++)
            {
                Star star = stars[s];

                // Don't bother checking removed stars
                if (star.Visible == false || star.Scale < 1.0f) continue;

                // If the star has been crossed
                if (star.Passed(previousGliderPosition, correctedGliderPosition))
                {
                    // Play a sound
                    SoundManager.Instance.PlayCue("StarCollected");

                    // Add to the score
                    scoreToAdd += (int)System.Math.Round(star.ScoreValue * multiplier);
                    multiplier += MULTIPLIER_PER_STAR;
                    timeToAdd += 0;
                    starsCollectedCount++;

                    // Shrink it and get rid of it at next iteration after it shrinks
                    star.Scale = 0.9999f;
                }
            }

            // Check whether the glider passes any clocks
            float clockTimeToAdd = 0;
            clocks.CheckClocksPassed(previousGliderPosition, correctedGliderPosition, out clockTimeToAdd);
            timeToAdd += clockTimeToAdd;
        }

        /// <summary>
        /// Returns the nearest visible star to an outside position.
        /// </summary>
        public Star NearestVisibleStar(Vector3 toPosition)
        {
            // Get the upper limit to the distance away from, this allows us to calculate which is
            // the nearest star.
            float minTravelled = float.MaxValue;
            int minTravelledIndex = -1;
            for (int i = 0; i < stars.Count; i++)
            {
                Star star = stars[i];

                if (!star.Visible) continue;

                // Compares squared distances, which keeps the same ordering without a square root.
                float distance = (toPosition - star.Position).LengthSquared();
                if (distance < minTravelled)
                {
                    minTravelled = distance;
                    minTravelledIndex = i;
                }
            }

            // Check whether we calculated the minumum distance, if not no star found
            if (minTravelledIndex == -1) return null;

            // Return the values of the star found
            return stars[minTravelledIndex];
        }

        /// <summary>
        /// Returns the nearest visible clock to an outside position.
        /// </summary>
        public Clock NearestVisibleClock(Vector3 toPosition)
        {
            return clocks.NearestVisibleClock(toPosition);
        }

        /// <summary>
        /// Calculates the maximum amount of time that can be added by
        /// collecting stars and clocks.
        /// </summary>
        public float GetMaxTimeAdded()
        {
            // Stars currently add no time since TIME_PER_STAR is zero, so only clocks contribute.
            return (float)clocks.GetMaxTimeAdded() + (float)stars.Count * TIME_PER_STAR;
        }

        #endregion
    }
}
