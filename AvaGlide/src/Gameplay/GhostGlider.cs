/*
 * Replays a recorded flight as a half-transparent glider model. Each Update advances the
 * recording's playback and copies its current transform onto the model's root bone. Draw combines
 * that root transform with each mesh's parent bone. The model exists only between
 * LoadRenderContent and UnloadContent, and outside that window both the transform copy and the
 * drawing are skipped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Fentato.Engine;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace AvaGlide.Gameplay
{
    class GhostGlider
    {
        GhostRecording recording;
        Model gliderModel;

        public GhostGlider(GhostRecording recording)
        {
            this.recording = recording;
        }

        public void SetRecording(GhostRecording recording)
        {
            this.recording = recording;
            // Swapping recordings restarts playback, so the ghost does not carry on from the old
            // recording's position.
            ReInitialize();
        }

        public void LoadRenderContent(ContentManager content)
        {
            gliderModel = content.Load<Model>("Models/Vehicles/GliderStandard/GliderGhost");
        }

        public void UnloadContent()
        {
            gliderModel = null;
        }

        public void Update(float elapsedSeconds)
        {
            recording.AdvancePlayback();
            UpdateDrawTransform();
        }

        private void UpdateDrawTransform()
        {
            // A model loaded after the last Update keeps its previous root transform until the
            // next Update or ReInitialize copies a fresh one.
            if (gliderModel != null)
                gliderModel.Root.Transform = recording.PlaybackTransform;
        }

        public void ReInitialize()
        {
            recording.InitialisePlayBack();
            UpdateDrawTransform();
        }

        public void Draw(Matrix view, Matrix projection)
        {
            // Don't bother to draw if no model loaded!
            if (gliderModel == null)
                return;

            // Alpha blending with read-only depth lets the 0.5-alpha ghost blend over the scene
            // without writing depth that would hide geometry drawn after it.
            RenderManager.Instance.Graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            RenderManager.Instance.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Use model's bindpose transform cos that has proper scale in
            foreach (ModelMesh mesh in gliderModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.View = view;
                    effect.Projection = projection;

                    effect.World = mesh.ParentBone.Transform * gliderModel.Root.Transform;
                    effect.Alpha = 0.5f;
                }
                mesh.Draw();
            }

            // When drawing ends, the device is left with additive blending and default depth
            // testing rather than the states it had before Draw.
            RenderManager.Instance.Graphics.GraphicsDevice.BlendState = BlendState.Additive;
            RenderManager.Instance.Graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }
}
