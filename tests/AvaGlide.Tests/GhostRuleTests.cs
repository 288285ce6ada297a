using System;

using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Ghosts (GhostRecording): a flight recorded as the run records it, compressed for the
    /// scores file (Ionic deflate), read back and played.
    /// </summary>
    public class GhostRuleTests
    {
        /// <summary>
        /// The glider's draw transform (scale 4) in frame i of a banking, climbing turn at 30 fps.
        /// </summary>
        static Matrix Flight(int frame)
        {
            float t = frame / 30f;
            Vector3 position = new Vector3(-1500 + 900 * (float)Math.Sin(t * 0.2), 800 - 12 * t, 200 + 900 * (float)Math.Cos(t * 0.2) + 40 * t);
            Matrix rotation = Matrix.CreateFromYawPitchRoll(t * 0.2f + MathHelper.Pi, 0.1f * (float)Math.Sin(t), 0.5f * (float)Math.Cos(t * 0.7f));
            return Matrix.CreateScale(4) * rotation * Matrix.CreateTranslation(position);
        }

        [Fact]
        public void CompressedRecordingPlaysBackTheFlight()
        {
            const int frames = 60 * 30;
            GhostRecording recording = new GhostRecording(60f);
            for (int i = 0; i < frames; i++)
                recording.Add(Flight(i));

            byte[] compressed = recording.Compress();
            GhostRecording ghost = new GhostRecording(compressed);

            // One key every 8 frames, stored in less room than the keys themselves (7 floats each).
            Assert.Equal(recording.Length, ghost.Length);
            Assert.Equal((frames + 7) / 8, ghost.Length);
            Assert.InRange(compressed.Length, 1, ghost.Length * 7 * 4);
            for (int key = 0; key < ghost.Length; key++)
            {
                Matrix expected = recording.GetTransform(key), read = ghost.GetTransform(key);
                Assert.InRange(Vector3.Distance(expected.Translation, read.Translation), 0, 0.01f);
                Assert.InRange(Vector3.Distance(expected.Backward, read.Backward) / 4, 0, 0.005f);
                Assert.InRange(Vector3.Distance(expected.Up, read.Up) / 4, 0, 0.005f);
            }

            // Played frame by frame: the recorded flight, between keys too, then it holds at the end.
            ghost.InitialisePlayBack();
            for (int i = 0; i < frames + 20; i++)
            {
                Matrix original = Flight(Math.Min(i, (ghost.Length - 1) * 8));
                Assert.InRange(Vector3.Distance(original.Translation, ghost.PlaybackTransform.Translation), 0, 0.5f);
                Assert.InRange(Vector3.Distance(original.Backward, ghost.PlaybackTransform.Backward) / 4, 0, 0.05f);
                ghost.AdvancePlayback();
            }
        }
    }
}
