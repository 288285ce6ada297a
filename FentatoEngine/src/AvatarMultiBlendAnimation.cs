using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using CustomAvatarAnimation;

namespace Fentato.Engine
{
    /// <summary>
    /// Blends one default avatar animation with any number of extra animations, each scaled by its
    /// own weight. The weights are given per update, and index i of the weight array always drives
    /// blendToAnimations[i].
    /// </summary>
    public class AvatarMultiBlendAnimation
    {
        //
        // Our bone transforms
        private Matrix[] avatarBones = new Matrix[AvatarRenderer.BoneCount];

        //
        // Working bones
        private Matrix[][] workBones;

        // Our animations
        private string defaultAnimationName;
        private string[] blendToAnimationNames;

        private CustomAvatarAnimationPlayer defaultAnimation;
        private CustomAvatarAnimationPlayer[] blendToAnimations;

        // Our current bone transforms
        private ReadOnlyCollection<Matrix> boneTransforms;

        /// <summary>
        /// Not read by any of the methods here. The blend weights supplied by the caller decide how
        /// far each blend goes.
        /// </summary>
        private TimeSpan blendTotalTime = new TimeSpan(0, 0, 0, 0, 250);

        /// <summary>
        /// This is a read-only view over avatarBones, not a copy. It reflects every update and
        /// every edit made through BonesForEdit.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get
            {
                return boneTransforms;
            }
        }

        /// <summary>
        /// Returns the live array behind BoneTransforms. Writes made here show up there, but the
        /// next Update call overwrites them.
        /// </summary>
        public Matrix[] BonesForEdit
        {
            get
            {
                return avatarBones;
            }
        }

        //
        // Constructor
        public AvatarMultiBlendAnimation(string defaultAnimationName, string[] customAnimationNames)
        {
            this.defaultAnimationName = defaultAnimationName;
            // The number of custom names fixes the length of blendToAnimations and workBones. A
            // weight array passed to an update must be no longer than this, or indexing runs past
            // the end.
            blendToAnimationNames = customAnimationNames;

            blendToAnimations = new CustomAvatarAnimationPlayer[customAnimationNames.Length];
        
            // Wraps avatarBones once, so the array must never be replaced after construction or
            // BoneTransforms would go stale.
            boneTransforms = new ReadOnlyCollection<Matrix>(avatarBones);

            workBones = new Matrix[customAnimationNames.Length][];

            for (int i = 0; i < customAnimationNames.Length; i++)
            {
                workBones[i] = new Matrix[AvatarRenderer.BoneCount];
            }

        }

        /// <summary>
        /// Load the animation.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            // Must run before InitialiseDefaultAnimation or either update, because until it runs
            // defaultAnimation and blendToAnimations are null.
            CustomAvatarAnimationData data;

            data = content.Load<CustomAvatarAnimationData>("Animations/" + defaultAnimationName);
            defaultAnimation = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
           
            for (int i = 0; i < blendToAnimationNames.Length; i++)
            {
                data = content.Load<CustomAvatarAnimationData>("Animations/" + blendToAnimationNames[i]);
                blendToAnimations[i] = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
                blendToAnimations[i].CurrentPosition = TimeSpan.Zero;
            }


        }

        /// <summary>
        /// Resets the default animation to its start and publishes its first pose, so
        /// BoneTransforms is valid before the first update.
        /// </summary>
        public void InitialiseDefaultAnimation()
        {
            defaultAnimation.CurrentPosition = TimeSpan.Zero;
            defaultAnimation.BoneTransforms.CopyTo(avatarBones, 0);
        }

        /// <summary>
        /// Blend between the default animation
        /// 
        /// and then between all remaining blend animations based on the current blend weightings.
        /// 
        /// Fast but may have some blending issues
        /// </summary>
        /// <param name="elapsedAnimationTime"></param>
        /// <param name="blendWeightings"></param>
        /// <param name="loop"></param>
        public void UpdateBlendSimple(TimeSpan elapsedAnimationTime, float[] blendWeightings, bool loop)
        {
            //
            // Firstly update the default animation
            defaultAnimation.Update(elapsedAnimationTime, true);
            // The default pose is the base. With no positive weight the output is exactly this
            // pose.
            defaultAnimation.BoneTransforms.CopyTo(avatarBones, 0);

            //
            // Blend between the bones that are changing
            for (int i = 0; i < blendWeightings.Length; i++)
            {
                // Zero or negative weights skip that animation entirely. Each positive weight
                // blends the running result toward its animation, so later entries are applied on
                // top of earlier ones and can dilute them. For example, weights 1 then 0.5 give a
                // pose halfway between animations 0 and 1, with none of the default pose left.
                if (blendWeightings[i] > 0.0f)
                {
                    CustomAvatarAnimationPlayer animation = blendToAnimations[i];

                    // Ensure the animation is in sync.
                    animation.CurrentPosition = defaultAnimation.CurrentPosition;

                    IList<Matrix> blendWithBones = animation.BoneTransforms;

                    // Blend between the default and the adittive.
                    BlendBones(avatarBones, blendWithBones, avatarBones, blendWeightings[i]);
                }
            }
        }

        /// <summary>
        /// Blends each weighted animation against its own copy of the default pose, then chains
        /// those copies together. The result therefore depends less on the pure order of
        /// accumulation than UpdateBlendSimple does.
        /// </summary>
        public void UpdateBlendComplex(TimeSpan elapsedAnimationTime, float[] blendWeightings, bool loop)
        {
            // Set the current bone transforms from the default position
            defaultAnimation.Update(elapsedAnimationTime, true);

            defaultAnimation.BoneTransforms.CopyTo(avatarBones, 0);

            // Stays false when no weight is positive. In that case avatarBones keeps the plain
            // default pose.
            bool needWorkBlend = false;

            int workBone = 0;
            //
            // For any blends that will be used we need to setup the start bones for now.
            for (int i = 0; i < blendWeightings.Length; i++)
            {
                if (blendWeightings[i] > 0.0f)
                {
                    needWorkBlend = true;
                    // Each active slot starts from the default pose, so every per-animation blend
                    // is measured from the same base.
                    defaultAnimation.BoneTransforms.CopyTo(workBones[i], 0);
                }
            }

            //
            // If we don't actually have any animations to blend then finish
            if (needWorkBlend == false)
            {
                // Returning early avoids the final copy, which would otherwise read workBones[0]
                // even though it was never filled this frame.
                return;
            }

            //
            // Blend between all the bones that are changing
            for (int i = 0; i < blendWeightings.Length; i++)
            {
                if (blendWeightings[i] > 0.0f)
                {
                    CustomAvatarAnimationPlayer animation = blendToAnimations[i];

                    // Ensure the animation is in sync.
                    animation.CurrentPosition = defaultAnimation.CurrentPosition;

                    // Because the player's position was just forced to the default animation's
                    // time, both poses come from the same moment in time.
                    IList<Matrix> blendWithBones = animation.BoneTransforms;

                    // Blend between the default and the adittive.
                    BlendBones(workBones[i], blendWithBones, workBones[i], blendWeightings[i]);
                }
            }

            //
            // Now blend between the workbones
            for (int a = 0; a < blendWeightings.Length; a++)
            {
                // Each active slot a is blended forward into every later active slot b. Slot b
                // ends up holding the accumulated result, and the last active slot holds the final
                // pose.
                if (blendWeightings[a] > 0.0f)
                {
                    // set this as the final skipped bone
                    workBone = a;

                    for (int b = a + 1; b < blendWeightings.Length; b++)
                    {
                        if (blendWeightings[b] > 0.0f)
                        {
                            // set this as the final skipped bone
                            workBone = b;

                            // Blend between the default and the added animations
                            BlendBones(workBones[a], workBones[b], workBones[b], blendWeightings[b]);
                        }
                    }
                }
            }

            //
            // Copy the final workbone set of bones
            for (int i = 0; i < avatarBones.Length; i++)
            {
                // Copies element by element into the existing array, so the ReadOnlyCollection
                // view stays bound to avatarBones.
                avatarBones[i] = workBones[workBone][i];
            }
        }

        /// <summary>
        /// Linearly interpolates between two sets of bone transform matrices, 
        /// so the set passed in as the blendedBones will be a blend between the sourceBones and targetBones.
        /// </summary>
        private void BlendBones(Matrix[] sourceBones, IList<Matrix> targetBones, Matrix[] blendedBones, float blendFactor)
        {
            // Very slight shortcut
            if (blendFactor >= 1.0f)
            {
                // At a weight of 1 or more the target is copied as it is. This also keeps the
                // matrix scale, which the slerp path below drops.
                for (int i = 0; i < blendedBones.Length; i++)
                {
                    blendedBones[i] = targetBones[i];
                }
                return;
            }

            // Iterates over sourceBones.Length. targetBones and blendedBones are assumed to be at
            // least that long.
            for (int i = 0; i < sourceBones.Length; i++)
            {
                // Interpolate the rotation
                Quaternion sourceQuaternion = Quaternion.CreateFromRotationMatrix(sourceBones[i]);
                // Only rotation and translation survive this path. Any scale or shear in the
                // matrices is lost when they are rebuilt below.
                Quaternion targetQuaternion = Quaternion.CreateFromRotationMatrix(targetBones[i]);

                Quaternion blendedQuaternion;
                // Slerp takes the shortest path between the two rotations. A factor of 0.25 moves
                // a quarter of the way from the source toward the target.
                Quaternion.Slerp(ref sourceQuaternion, ref targetQuaternion, blendFactor, out blendedQuaternion);

                // Interpolate the translation
                Vector3 sourceTranslation = sourceBones[i].Translation;
                Vector3 targetTranslation = targetBones[i].Translation;

                Vector3 blendedTranslation;
                Vector3.Lerp(ref sourceTranslation, ref targetTranslation, blendFactor, out blendedTranslation);

                // Construct the blended transform
                blendedBones[i] = Matrix.CreateFromQuaternion(blendedQuaternion) * Matrix.CreateTranslation(blendedTranslation);
            }
        }
    }
}
