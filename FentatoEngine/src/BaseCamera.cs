/*
 * Keeps a camera's position, target and up vector, and turns them into a world transform, a view
 * matrix and a view frustum on each Update. The projection matrix is built separately by
 * CalculateProjectionMatrix. LoadCollisionContent gives the camera a physics sphere and subscribes
 * to the global collision event. That event raises a collided flag, which Update clears again, so
 * the flag covers only the span between two updates. Ear-position and velocity callbacks, built
 * once, feed the sound system. ViewLocation carves the viewport out of the back buffer, and
 * WorldToScreen uses that viewport to map world points to pixels.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Jitter.Collision;
using Jitter.Dynamics;

namespace Fentato.Engine {
    /// <summary>
    /// up has no initializer, so it starts as the zero vector; a subclass must assign it before
    /// Update builds the world and view matrices from it.
    /// </summary>
    public abstract class BaseCamera {
        // camera base variables
        protected const float COLLISION_RADIUS = 7f; // used for both camera and items that we want to alert the camera

        protected Vector3 position = Vector3.Zero, velocity = Vector3.Zero, target = Vector3.Forward, up;
        protected Matrix transform = Matrix.Identity;
        /// <summary>
        /// 75 degrees, held in radians; it only changes through CalculateProjectionMatrix, which
        /// clamps it.
        /// </summary>
        private float fov = MathHelper.ToRadians(75f);
        protected float aspectRatio;
        protected float nearPlaneDistance, farPlaneDistance;
        /// <summary>
        /// Both stay identity until Update (view) and CalculateProjectionMatrix (projection) first
        /// run.
        /// </summary>
        private Matrix view = Matrix.Identity, projection = Matrix.Identity;
        private BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);
        private GetSoundPositionCallback getLeftEarSoundPositionCallback;
        private GetSoundPositionCallback getRightEarSoundPositionCallback;
        protected GetSoundVelocityCallback getVelocityCallback;

        /// <summary>
        /// Set from the contact normal, negated when the camera's body is the second of the pair,
        /// so it has the same orientation whichever slot the camera occupies; it keeps its last
        /// value after collided is cleared.
        /// </summary>
        protected Vector3 awayFromCollision = Vector3.Zero;

        // keeps track of this camera's collision box
        protected RigidBody body;
        /// <summary>
        /// Kept so UnloadContent can remove this handler from the shared collision event.
        /// </summary>
        protected CollisionDetectedHandler cameraCollidedDetectionHandler;
        /// <summary>
        /// Set during the physics step by CameraCollided and cleared at the end of Update, so a
        /// subclass must read it before calling base.Update.
        /// </summary>
        protected bool collided;

        private ViewportLocation viewLocation;
        /// <summary>
        /// X, Y, Width and Height stay zero until ViewLocation is assigned, and WorldToScreen
        /// divides the screen by these values.
        /// </summary>
        private Viewport viewport = new Viewport {
            MinDepth = 0f,
            MaxDepth = 1f // might need to modify for post effects such as shadow mapping (see viewport in RenderManager)
        };

        /// <summary>
        /// Factor from camera units to physics units: positions are multiplied by it going into the
        /// body, and the sphere radius is COLLISION_RADIUS times it, so a scale of 0.5 gives a
        /// radius of 3.5.
        /// </summary>
        protected float collisionScale;

        /// <summary>
        /// Each delegate is created once, so every call to a callback property returns the same
        /// instance.
        /// </summary>
        protected BaseCamera() {
            getLeftEarSoundPositionCallback = new GetSoundPositionCallback(this.GetLeftEarPosition);
            getRightEarSoundPositionCallback = new GetSoundPositionCallback(this.GetRightEarPosition);
            getVelocityCallback = new GetSoundVelocityCallback(this.GetVelocity);
        }

        /// <summary>
        /// With friction at zero the sphere has no grip on surfaces it touches, and a restitution
        /// of 0.5 makes it bounce back with part of its speed; the tag lets collision code tell
        /// this body apart.
        /// </summary>
        public virtual void LoadCollisionContent(int collisionTag, float collisionScale) {
            this.collisionScale = collisionScale;
            body = CollisionManager.Instance.CreateSphereRigidBody(COLLISION_RADIUS * collisionScale); 
            body.Material.StaticFriction = 0f;
            body.Material.DynamicFriction = 0f;
            body.Material.Restitution = 0.5f;
            body.Tag = collisionTag;
            // setup call back
            cameraCollidedDetectionHandler = new CollisionDetectedHandler(this.CameraCollided);
            // The event fires for every colliding pair in the world; CameraCollided ignores pairs
            // that do not include this body.
            CollisionManager.Instance.Collision.CollisionDetected += cameraCollidedDetectionHandler;
        }

        public Matrix Transform {
            get { return transform; }
        }

        public Vector3 Position {
            get { return position; }
        }

        public Vector3 Velocity {
            get { return velocity; }
        }

        public Vector3 Target {
            get { return target; }
        }

        public Vector3 Up {
            get { return up; }
        }

        public Vector3 Forward {
            get { return transform.Forward; }
        }

        public float FOV {
            get { return fov; }
            // Rebuilds the projection with the current aspect ratio and plane distances, so
            // CalculateProjectionMatrix must have been called once to set them.
            protected set { CalculateProjectionMatrix(value, aspectRatio, nearPlaneDistance, farPlaneDistance); }
        }

        public float AspectRatio {
            get { return aspectRatio; }
        }

        public float NearPlaneDistance {
            get { return nearPlaneDistance; }
        }

        public float FarPlaneDistance {
            get { return farPlaneDistance; }
        }

        public Vector3 GetPosition() {
            return position;
        }

        /// <summary>
        /// Ears sit 3 units either side along the transform's left/right axis, a tenth of a unit
        /// ahead of it: MonoGame's Cue.Apply3D throws when rounding pans a sound exactly on that
        /// axis past full left or right. transform changes only in Update, so this reflects the
        /// last update's orientation.
        /// </summary>
        public Vector3 GetLeftEarPosition() {
            return position + (transform.Left * 3f) + (transform.Forward * 0.1f); // we need to offset the left and right position for the ears
        }

        public GetSoundPositionCallback GetLeftEarSoundPositionCallback {
            get { return getLeftEarSoundPositionCallback; }
        }

        public Vector3 GetRightEarPosition() {
            return position + (transform.Right * 3f) + (transform.Forward * 0.1f); // we need to offset the left and right position for the ears
        }

        public GetSoundPositionCallback GetRightEarSoundPositionCallback {
            get { return getRightEarSoundPositionCallback; }
        }

        /// <summary>
        /// Subclasses may point getVelocityCallback somewhere else, so the sound velocity callback
        /// need not return this value.
        /// </summary>
        public Vector3 GetVelocity() {
            return velocity;
        }

        public GetSoundVelocityCallback GetVelocityCallback {
            get { return getVelocityCallback; }
        }

        public Matrix View {
            get { return view; }
            protected set { view = value; }
        }

        public Matrix Projection {
            get { return projection; }
            protected set { projection = value; }
        }

        public BoundingFrustum Frustum {
            get { return frustum; }
        }

        public RigidBody Body {
            get { return body; }
        }

        public Viewport Viewport {
            get { return viewport; }
        }

        public ViewportLocation ViewLocation {
            get { return viewLocation; }
            // The rectangle is computed from the back buffer at the moment of assignment; it is
            // not updated if the back buffer size later changes. Integer halving means a
            // 721-pixel-high buffer gives two halves of 360 rows, with the bottom half starting at
            // row 360. A value not listed below stores the location but leaves the previous
            // rectangle in place.
            set {
                this.viewLocation = value;

                GraphicsDevice device = RenderManager.Instance.Graphics.GraphicsDevice;
                switch (viewLocation) {
                case ViewportLocation.FullScreen:
                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth;
                    viewport.Height = device.PresentationParameters.BackBufferHeight;
                    break;
                case ViewportLocation.TopHalf:
                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                case ViewportLocation.BottomHalf:
                    viewport.X = 0;
                    viewport.Y = device.PresentationParameters.BackBufferHeight / 2;
                    viewport.Width = device.PresentationParameters.BackBufferWidth;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                case ViewportLocation.LeftHalf:
                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight;
                    break;
                case ViewportLocation.RightHalf:
                    viewport.X = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight;
                    break;
                case ViewportLocation.TopLeftQuarter:
                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                case ViewportLocation.TopRightQuarter:
                    viewport.X = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Y = 0;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                case ViewportLocation.BottomLeftQuarter:
                    viewport.X = 0;
                    viewport.Y = device.PresentationParameters.BackBufferHeight / 2;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                case ViewportLocation.BottomRightQuarter:
                    viewport.X = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Y = device.PresentationParameters.BackBufferHeight / 2;
                    viewport.Width = device.PresentationParameters.BackBufferWidth / 2;
                    viewport.Height = device.PresentationParameters.BackBufferHeight / 2;
                    break;
                }
            }
        }

        public virtual void CalculateProjectionMatrix(float newFOV, float aspectRatio, float nearPlaneDistance, float farPlaneDistance) {
            // Clamping keeps the angle strictly between 0 and π, the open range
            // CreatePerspectiveFieldOfView accepts; aspect ratio and plane distances are passed
            // through unchecked.
            this.fov = MathHelper.Clamp(newFOV, 0.00001f, MathHelper.Pi - 0.00001f);
            this.aspectRatio = aspectRatio;
            this.nearPlaneDistance = nearPlaneDistance;
            this.farPlaneDistance = farPlaneDistance;

            projection = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        /// <summary>
        /// Removes the body from the physics world and unsubscribes the handler, so a camera that
        /// is no longer used stops receiving collision callbacks.
        /// </summary>
        public virtual void UnloadContent() {
            CollisionManager.Instance.RemoveRigidBody(body);
            CollisionManager.Instance.Collision.CollisionDetected -= cameraCollidedDetectionHandler;
        }

        public virtual void Update(GameTime gameTime) {
            // The forward axis is the normalized difference target minus position, so the two
            // points must differ.
            transform = Matrix.CreateWorld(position, Vector3.Normalize(target - position), up);
            view = Matrix.CreateLookAt(position, target, up);

            // Built after the new view, so culling matches the current pose and the most recent
            // projection.
            frustum.Matrix = view * projection;

            collided = false; // reset in case camera isn't bumping into anything -- no events generated so we are safe to do so
        }

        /// <summary>
        /// The point is taken through view and projection into clip space, then divided by W into
        /// normalized coordinates (-1 to 1), then mapped onto the viewport with Y flipped because
        /// screen Y grows downward. With a 1280x720 viewport at the origin, normalized (0.5, 0.5)
        /// becomes (960, 180).
        /// </summary>
        public Vector2 WorldToScreen(Vector3 point, out bool behind) {
            Vector4 position = new Vector4(point, 1.0f);
            behind = false;

            position = Vector4.Transform(position, view);
            position = Vector4.Transform(position, projection);

            // With this perspective projection, clip Z is negative for points nearer than the near
            // plane, and everything behind the eye falls in that range.
            if (position.Z < 0)
                behind = true;

            position = position / position.W;

            float halfWidth = (float)viewport.Width * 0.5f;
            float halfHeight = (float)viewport.Height * 0.5f;
            return new Vector2((position.X * halfWidth) + halfWidth + viewport.X, -(position.Y * halfHeight) + halfHeight + viewport.Y);
        }

        /// <summary>
        /// Returns true only when the projected point lies strictly inside the viewport and is not
        /// behind the camera. The angle is measured at the viewport centre: 0 straight up, growing
        /// clockwise to π straight down, and negative on the left half.
        /// </summary>
        public bool WorldToScreen(Vector3 point, out Vector2 screenPosition, out float angleFromScreenCentre) {
            bool visible = false;
            bool behind = false;

            screenPosition = this.WorldToScreen(point, out behind);

            // if not behind make sure we are in the screen else get point rotated by 180 degrees (not exact but that's all we really care about)
            if (screenPosition.X > viewport.X && screenPosition.X < viewport.X + viewport.Width && 
                screenPosition.Y > viewport.Y && screenPosition.Y < viewport.Y + viewport.Height) {
                    visible = true;
            }

            Vector2 centre = new Vector2((float)viewport.X + ((float)viewport.Width * 0.5f), (float)viewport.Y + ((float)viewport.Height * 0.5f));
            // if the point is behind us but coordinates went positive from the projection process it means that point is opposite of where it should be on the screen
            // because we multiplied by w, flip the values so we can get the correct orientation of where the object is
            if (behind) {
                visible = false;
                // Reflects the point through the centre so an object behind the camera points the
                // right way; with centre X 640, X 900 becomes 380.
                screenPosition.X = (2f * centre.X) - screenPosition.X;
                screenPosition.Y = (2f * centre.Y) - screenPosition.Y;
            }

            Vector2 unitY = Vector2.UnitY;
            // The vector runs from the point to the centre, so a point directly above the centre
            // yields (0, positive), a dot product of 1 and an angle of 0, while a point directly
            // to the right yields a dot product of 0 and an angle of π/2.
            Vector2 v = centre - screenPosition;
            v.Normalize();
            float dot = Vector2.Dot(unitY, v);
            dot = MathHelper.Clamp(dot, -1f, 1f); // acos demands -1 to 1 so make sure we are in that range
            angleFromScreenCentre = (float)Math.Acos(dot);
            // if the point is on the left of the screen we need a negative angle
            if (screenPosition.X < centre.X)
                angleFromScreenCentre = -angleFromScreenCentre;

            return visible;
        }

        /// <summary>
        /// Runs during the physics step and only records state; Update and subclasses act on
        /// collided and awayFromCollision later.
        /// </summary>
        private void CameraCollided(RigidBody body1, RigidBody body2, Jitter.LinearMath.JVector point1, Jitter.LinearMath.JVector point2, Jitter.LinearMath.JVector normal, float penetration) {
            if (body1 == body) {
                collided = true;
                awayFromCollision = Conversion.ToXNAVector(normal);
            }
            else if (body2 == body) {
                collided = true;
                awayFromCollision = -Conversion.ToXNAVector(normal);
            }
        }
    }
}
