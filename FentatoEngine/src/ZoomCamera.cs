using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


namespace Fentato.Engine
{
    /// <summary>
    /// A camera that zooms from its parent camera's view towards a focus position and back.
    /// </summary>
    public class ZoomCamera : BaseCamera
    {
        // Constants
        const float ZOOM_FROM_FOV_RATE                      = 1.5f;
        /// <summary>
        /// Both durations are deadlines in seconds, counted from the frame each phase starts, for
        /// turning forward and up back to the parent's.
        /// </summary>
        const float ZOOM_FROM_FORWARD_DURATION              = 0.2f;
        const float ZOOM_FROM_UP_DURATION                   = 0.2f;

        /// <summary>
        /// Forward and up count as matched when the gap between unit vectors is at most this.
        /// </summary>
        const float FINISH_ZOOM_FROM_DIFFERENCE             = 0.0001f;
        const float START_UP_INTERPOLATION_FROM             = 0.2f;
        /// <summary>
        /// A focus point farther than this is treated as no focus at all, and the camera zooms
        /// back.
        /// </summary>
        const float MAX_DIST_TO_TARGET                      = 1000.0f;

        /// <summary>
        /// FOV in radians at full zoom; ZoomToTarget blends from the parent's FOV towards it.
        /// </summary>
        const float MIN_FOV                                 = 0.3f;
        const float FOV_DISTANCE_FACTOR                     = 4.0f;

        const float ZOOM_TO_TARGET_LERP_MULT                = 4.0f;

        // Variables
        BaseCamera                  parentCamera;

        GetFocusPositionCallback    getFocusPositionCallback;

        bool                        finishedZoomFromTarget;

        float                       zoomFromForwardStartTime;
        float                       zoomFromUpStartTime;

        Vector3                     currentTarget;
        float                       currentZoomFactor;
        float                       currentDistanceToTarget;

        /// <summary>
        /// Gets a value indicating whether [finished zoom from target].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [finished zoom from target]; otherwise, <c>false</c>.
        /// </value>
        public bool FinishedZoomFromTarget
        {
            get { return finishedZoomFromTarget; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomCamera"/> class.
        /// </summary>
        /// <param name="parentCamera">The parent camera.</param>
        public ZoomCamera(BaseCamera parentCamera)
        {
            // Every field is copied from the parent so the first frame looks exactly like the
            // parent's view.
            this.parentCamera   = parentCamera;
            ViewLocation        = parentCamera.ViewLocation;
            position            = parentCamera.Position;
            velocity            = parentCamera.Velocity;
            target              = parentCamera.Target;
            up                  = parentCamera.Up;
            View                = parentCamera.View;

            Vector3 forward = target - position;
            forward.Normalize();
            transform           = Matrix.CreateWorld(Position, forward, up);

            CalculateProjectionMatrix(parentCamera.FOV, parentCamera.AspectRatio, parentCamera.NearPlaneDistance, parentCamera.FarPlaneDistance);

            // -1 marks that no zoom-back phase has started; ZoomFromTargetB latches the start time
            // on its first frame.
            zoomFromForwardStartTime = -1.0f;
            zoomFromUpStartTime      = -1.0f;
        }

        public override void LoadCollisionContent(int collisionTag, float collisionScale)
        {
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the specified game time.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        public void Update(GameTime gameTime, float zoomFactor)
        {
            // Position always follows the parent; this camera only changes direction and FOV.
            position = parentCamera.Position;

            // Without a focus the camera zooms back in two stages: A eases the zoom factor down by
            // one per second, then B turns back to the parent. A factor of 1.0 gives one second of
            // A.
            if (getFocusPositionCallback == null)
            {
                if (currentZoomFactor > 0)
                {
                    ZoomFromTargetA(gameTime, currentZoomFactor);
                }
                else
                {
                    ZoomFromTargetB(gameTime, currentZoomFactor);
                }
            }
            else
            {
                Vector3 newTarget = getFocusPositionCallback();
                Vector3 diff = newTarget - position;
                float distToTarget = diff.Length();

                if (distToTarget > MAX_DIST_TO_TARGET)
                {
                    if (currentZoomFactor > 0)
                    {
                        ZoomFromTargetA(gameTime, currentZoomFactor);
                    }
                    else
                    {
                        ZoomFromTargetB(gameTime, currentZoomFactor);
                    }
                }
                else
                {
                    // The zoom-back timers restart from zero once focus is lost again.
                    zoomFromForwardStartTime = -1.0f;
                    zoomFromUpStartTime = -1.0f;

                    // These are kept so ZoomFromTargetA can keep aiming at the last focus after it
                    // goes away.
                    currentTarget = newTarget;
                    currentZoomFactor = zoomFactor;
                    currentDistanceToTarget = distToTarget;

                    ZoomToTarget(gameTime, newTarget, distToTarget, zoomFactor);
                }
            }
        }

        /// <summary>
        /// Zooms from last target a.
        /// 
        /// The zoom out is too complicated for now, we just leave it as the last target and pretend it's moving super fast towards
        /// and away from it.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        private void ZoomFromTargetA(GameTime gameTime, float zoomFactor)
        {
            // The factor can dip up to one frame's elapsed time below zero; Update then switches
            // to B.
            ZoomToTarget(gameTime, currentTarget, currentDistanceToTarget, currentZoomFactor);
            currentZoomFactor -= (float) gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Zooms from last target b.
        /// 
        /// A zoom from the last target until you are zoomed to the parent camera and then smoothly transition.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        private void ZoomFromTargetB(GameTime gameTime, float zoomFactor)
        {
            // Zoom from the target to the current position
            Vector3 forward = target - position;
            Vector3 endForward = parentCamera.Target - position;

            endForward.Normalize();
            forward.Normalize();

            Vector3 diff = endForward - forward;
            float diffLen = diff.Length();
            Vector3 diffUp = parentCamera.Up - up;
            float diffUpLen = diffUp.Length();
            
            // Set on the first frame of this phase only; Update resets it to -1 whenever a focus
            // is in range.
            if (zoomFromForwardStartTime < 0)
            {
                zoomFromForwardStartTime = (float) gameTime.TotalGameTime.TotalSeconds;
            }

            float remainingTime = (ZOOM_FROM_FORWARD_DURATION) - ((float) gameTime.TotalGameTime.TotalSeconds - zoomFromForwardStartTime);
            Vector3 newForward;

            if (remainingTime > 0)
            {
                // This spreads the remaining gap over the remaining time. With a gap of 0.4, 0.1 s
                // left and 1/60 s elapsed, factor = 0.4 / 0.1 / 60 ≈ 0.067. The clamp keeps it at
                // 1 or below on long frames.
                float angle = diffLen / remainingTime;
                float factor = angle * (float) gameTime.ElapsedGameTime.TotalSeconds;
                factor = MathHelper.Clamp(factor, 0, 1);

                newForward = MatrixHelper.VectorSlerp(forward, endForward, factor);
            }
            else
            {
                // Once the deadline has passed, the camera snaps to the parent's direction.
                newForward = endForward;
            }

            newForward.Normalize();
            // Only the direction matters, so target is placed well beyond any focus distance.
            target = position + (newForward * MAX_DIST_TO_TARGET * 2);

            // Lerp or slerp the up vector when we are almost at the final forward vector
            if (diffLen < START_UP_INTERPOLATION_FROM)
            {
                if (zoomFromUpStartTime < 0)
                {
                    zoomFromUpStartTime = (float) gameTime.TotalGameTime.TotalSeconds;
                }

                remainingTime = ZOOM_FROM_UP_DURATION - ((float) gameTime.TotalGameTime.TotalSeconds - zoomFromUpStartTime);                                            
            
                if (remainingTime > 0)
                {
                    float angle = diffUpLen / remainingTime;
                    float factor = angle * (float) gameTime.ElapsedGameTime.TotalSeconds;
                    factor = MathHelper.Clamp(factor, 0, 1);

                    up = MatrixHelper.VectorSlerp(up, parentCamera.Up, factor);
                    up.Normalize();
                }
                else
                {
                    up = parentCamera.Up;
                }
            }

            // This is taken before CreateWorld re-orthogonalises up, so the finish test below
            // compares what was interpolated.
            Vector3 interpolatedUp = up;
            transform = Matrix.CreateWorld(position, newForward, up);
            up = transform.Up;
                        
            // Lerp the FOV
            float fovEndToCurrentRate = Math.Abs(FOV - parentCamera.FOV);

            if (fovEndToCurrentRate > 0)
            {
                // Dividing by the gap makes the lerp move FOV at a constant 1.5 rad/s. With a 0.5
                // gap at 60 fps the parameter is 1/60 × 1.5 × 2 = 0.05.
                fovEndToCurrentRate = 1.0f / fovEndToCurrentRate;
            }
            else
            {
                // When there is no gap, the parameter clamps to 1 and FOV snaps.
                fovEndToCurrentRate = float.MaxValue;
            }

            float newFovParameter = (float) gameTime.ElapsedGameTime.TotalSeconds * ZOOM_FROM_FOV_RATE * fovEndToCurrentRate;
            newFovParameter = MathHelper.Clamp(newFovParameter, 0, 1);
            FOV = MathHelper.Lerp(FOV, parentCamera.FOV, newFovParameter);

            // Forward is measured again after this frame's turn so the finish test sees the new
            // state.
            forward = target - position;
            forward.Normalize();

            diff = endForward - forward;
            diffLen = diff.Length();
            diffUpLen = (parentCamera.Up - interpolatedUp).Length();

            // The zoom finishes only when FOV reached the parent's this frame and both vectors are
            // within tolerance; then everything is snapped exactly to the parent.
            if (newFovParameter >= 1.0f && diffUpLen <= FINISH_ZOOM_FROM_DIFFERENCE && diffLen <= FINISH_ZOOM_FROM_DIFFERENCE)
            {
                Trace.WriteLine("Finished");
                FOV = parentCamera.FOV;
                target = parentCamera.Target;
                up = parentCamera.Up;

                finishedZoomFromTarget = true;
            }

            base.Update(gameTime);
        }
        
        /// <summary>
        /// Zooms to target.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="newTarget">The new target.</param>
        /// <param name="distanceToTarget">The distance to the target.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        private void ZoomToTarget(GameTime gameTime, Vector3 newTarget, float distanceToTarget, float zoomFactor)
        {
            Vector3 parentForward = parentCamera.Target - position;
            Vector3 newForward = newTarget - position;

            parentForward.Normalize();
            newForward.Normalize();
           
            // Despite its name, this holds the direction straight at the new target, used below to
            // measure how far the turn still has to go.
            Vector3 parentForwardOriginal = newForward;

            // A zoomFactor of 0 keeps the parent's forward, and 1 aims straight at the target.
            newForward = MatrixHelper.VectorSlerp(parentForward, newForward, zoomFactor);
            newForward.Normalize();                        

            // Interpolate between the target and the current forward using a factor.		    
            float interpolate       = (float) gameTime.ElapsedGameTime.TotalSeconds * ZOOM_TO_TARGET_LERP_MULT;
            Vector3 currentForward  = target - position;            

            interpolate = MathHelper.Clamp(interpolate, 0, 1);
            currentForward.Normalize();

            Vector3 finalForward = MatrixHelper.VectorSlerp(currentForward, newForward, interpolate);
            finalForward.Normalize();

            target  = position + (finalForward * distanceToTarget * 2);
            // Up comes from the previous transform and CreateWorld re-orthogonalises it against
            // the new forward.
            up      = transform.Up;

            transform = Matrix.CreateWorld(position, finalForward, up);
            up = transform.Up;

            // Lerp the FOV based on factor of how close we are to the new target
            Vector3 forwardDiff = finalForward - parentForwardOriginal;
            // Unit vectors differ by 0 to 2, so this is 1 when aimed at the target and 0 when
            // facing away.
            float forwardDiffFactor = 1.0f - forwardDiff.Length() * 0.5f;
            forwardDiffFactor = MathHelper.Clamp(forwardDiffFactor, 0, 1);

            // The zoom strength grows with distance and is full from 250 units: a target at 100
            // units gives 0.4, scaled by zoomFactor and the alignment factor above.
            float newFovParamater = (FOV_DISTANCE_FACTOR * distanceToTarget) / MAX_DIST_TO_TARGET;
            newFovParamater = MathHelper.Clamp(newFovParamater, 0, 1);
            newFovParamater *= zoomFactor * forwardDiffFactor;

            FOV = MathHelper.Lerp(parentCamera.FOV, MIN_FOV, newFovParamater);
            // Any zoom towards a target clears the finished flag until ZoomFromTargetB completes
            // again.
            finishedZoomFromTarget = false;

            base.Update(gameTime);
        }
        
        /// <summary>
        /// Sets the focus position callback.
        /// </summary>
        /// <param name="getFocusPositionCallback">The get focus position callback.</param>
        /// <param name="forward">The forward.</param>
        /// <param name="up">The up.</param>
        public void SetFocusPositionCallback(GetFocusPositionCallback getFocusPositionCallback, Vector3 forward, Vector3 up)
        {
            // Only a change to a different non-null callback resets the view to the parent's
            // target and FOV with the given orientation. Passing the same callback again resets
            // nothing, and null leaves the state for Update to zoom back from.
            if (this.getFocusPositionCallback != getFocusPositionCallback)
            {
                if (getFocusPositionCallback != null)
                {                    
                    this.up = up;
                    transform = Matrix.CreateWorld(position, forward, up);
                    target = parentCamera.Target;
                    FOV = parentCamera.FOV;
                }
            }

            this.getFocusPositionCallback = getFocusPositionCallback;
        }        
    }
}
