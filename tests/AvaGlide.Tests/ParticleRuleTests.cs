using System;
using System.Collections.Generic;

using DPSF.ParticleSystems;
using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Particles: the glider's wing trail, a system of the game's own on the DPSF
    /// stand-in, emits, ages its particles through its own event functions and lets them expire.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class ParticleRuleTests
    {
        readonly GameDriver game;

        public ParticleRuleTests(GameDriver game)
        {
            this.game = game;
            game.ReturnToMainMenu();
            // As the main menu's Single Player entry sets it.
            GamerManager.Instance.InitialiseSinglePlayer(PlayerIndex.One);
        }

        [Fact]
        public void WingTrailGainsParticlesThatAgeAndExpire()
        {
            WingTrailParticleSystem trail = new WingTrailParticleSystem(null);
            trail.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, game.Game.Content, RenderManager.Instance.ParticlesSpriteBatch);
            trail.trailStrength = 0.5f;
            trail.Emitter.PositionData.Position = new Vector3(10, 700, -30);
            List<WingTrailParticle> living = GameDriver.Field<List<WingTrailParticle>>(trail, "activeParticles");

            // 60 a second, as the glider flies fast enough.
            for (int i = 0; i < 15; i++)
                trail.Update(1f / 30);
            Assert.InRange(trail.NumberOfActiveParticles, 25, 35);
            foreach (WingTrailParticle particle in living)
            {
                // Set up by InitializeParticleProperties, then aged by the size and colour events.
                Assert.Equal(new Vector3(10, 700, -30), particle.Position);
                Assert.Equal(1f, particle.Lifetime);
                Assert.Equal(3f + (0.5f - 3f) * particle.NormalizedElapsedTime, particle.Size, 3);
                Assert.InRange(particle.Size, 0.5f, 3f);
                Assert.Equal((32 + 54) / 255f, particle.EndTransparency, 4);
            }
            Assert.Contains(living, p => p.NormalizedElapsedTime > 0.4f && p.Size < 2);

            // The glider stops the emitter when it slows; the trail fades away within a second.
            trail.Emitter.ParticlesPerSecond = 0;
            for (int i = 0; i < 20; i++)
                trail.Update(1f / 30);
            Assert.NotEmpty(living);
            WingTrailParticle[] byAge = living.ToArray();
            Array.Sort(byAge, (a, b) => a.NormalizedElapsedTime.CompareTo(b.NormalizedElapsedTime));
            for (int i = 1; i < byAge.Length; i++)
                Assert.True(byAge[i].Transparency <= byAge[i - 1].Transparency, "Older particles are fainter");
            Assert.True(byAge[byAge.Length - 1].Transparency < byAge[0].EndTransparency * 0.5f);
            for (int i = 0; i < 15; i++)
                trail.Update(1f / 30);
            Assert.Equal(0, trail.NumberOfActiveParticles);
        }

        /// <summary>
        /// The glider's thermal particles stream only inside a thermal. Once it leaves, each
        /// particle's life is cut to a tenth of a second more, so all are gone soon after.
        /// </summary>
        [Fact]
        public void ThermalParticlesDieOutSoonAfterLeavingTheThermal()
        {
            GliderThermalParticleSystem thermal = new GliderThermalParticleSystem(null);
            thermal.AutoInitialize(RenderManager.Instance.Graphics.GraphicsDevice, game.Game.Content, RenderManager.Instance.ParticlesSpriteBatch);
            thermal.Emitter.PositionData.Position = new Vector3(10, 700, -30);
            thermal.InThermal = true;
            for (int i = 0; i < 15; i++)
                thermal.Update(1f / 30);
            Assert.NotEqual(0, thermal.NumberOfActiveParticles);

            thermal.InThermal = false;
            for (int i = 0; i < 9; i++)
                thermal.Update(1f / 30);
            Assert.Equal(0, thermal.NumberOfActiveParticles);
        }
    }
}
