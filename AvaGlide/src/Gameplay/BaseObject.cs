/*
 * Keeps a placed object's position, Euler angles and scale, and rebuilds a world matrix from them
 * whenever one changes, writing it straight to the SceneObject. Submit and Remove track whether
 * that SceneObject is currently with the RenderManager, so each acts only when the state actually
 * changes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Jitter.Collision;
using Jitter.Collision.Shapes;
using Jitter.Dynamics;
using Jitter.Dynamics.Constraints;
using Jitter.LinearMath;
using Fentato.Engine;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Effects.Passes;
using SynapseGaming.LightingSystem.Rendering;

namespace AvaGlide.Gameplay
{
    abstract class BaseObject
    {
        SceneObject sceneObject;
        public SceneObject SceneObject
        {
            get { return sceneObject; }
            set { sceneObject = value; }
        }

        private Vector3 position = Vector3.Zero;
        private Vector3 angles = Vector3.Zero;
        private Vector3 scale = Vector3.One;
        private Matrix world = Matrix.Identity;

        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                UpdateWorldMatrix();
            }
        }
        public Vector3 Angles
        {
            get { return angles; }
            set
            {
                angles = value;
                UpdateWorldMatrix();
            }
        }
        public Vector3 Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                UpdateWorldMatrix();
            }
        }

        public Matrix World
        {
            get { return world; }
        }

        /// <summary>
        /// Starts false. Submit sets it and Remove clears it, so RenderManager.Submit or Remove is
        /// never called twice in a row for the same object.
        /// </summary>
        private bool visible = false;
        public bool Visible { get { return visible; } }

        /// <summary>
        /// Stores the values without calling UpdateWorldMatrix, so World stays Identity and the
        /// SceneObject is untouched until one of the setters runs.
        /// </summary>
        public BaseObject(Vector3 position, Vector3 angles, Vector3 scale)
        {
            this.position = position;
            this.angles = angles;
            this.scale = scale;
        }

        
        public virtual void LoadContent(ContentManager content)
        {           
        }

        public virtual void Unload()
        {
            SceneObject = null;
        }

        public virtual void Submit()
        {
            if (!visible)
                RenderManager.Instance.Submit(SceneObject);
            visible = true;
        }

        public virtual void Remove()
        {
            if (visible)
                RenderManager.Instance.Remove(SceneObject);
            visible = false;
        }        
        
        /// <summary>
        /// Composes scale, then yaw (Y), pitch (X) and roll (Z) rotation, then translation. With
        /// XNA's row-vector matrices a vertex gets them in that order. SceneObject must already be
        /// set, because every setter calls this and it writes sceneObject.World.
        /// </summary>
        protected void UpdateWorldMatrix()
        {
            world = Matrix.CreateScale(scale);
            world *= Matrix.CreateFromYawPitchRoll(angles.Y, angles.X, angles.Z);
            world *= Matrix.CreateTranslation(position);

            sceneObject.World = world;
        }
    }
}
