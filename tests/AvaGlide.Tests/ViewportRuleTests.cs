using System;
using System.Collections.Generic;

using Fentato.Engine;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Where the split-screen menu's layout (CameraArrangement) meets the names the cameras, the
    /// world's per-player drawing and the HUD use for each player's view (ViewportLocation).
    /// </summary>
    [Collection(GameCollection.Name)]
    public class ViewportRuleTests
    {
        readonly GameDriver game;

        public ViewportRuleTests(GameDriver game)
        {
            this.game = game;
        }

        [Fact]
        public void EachPlayersViewIsTheSameHalfForCamerasWorldAndHud()
        {
            RuleRun run = RuleRun.SplitScreen(game, "Red Rock Ravine", "Nov Ring Rush", false);
            Assert.Equal(CameraArrangement.SideBySide, GamerManager.Instance.ScreenArrangement);

            // CameraManager puts the players' cameras in the first two slots, named as the world's
            // split-screen drawing (first player TopLeft, second BottomLeft) looks for them.
            BaseCamera[] cameras = CameraManager.Instance.CurrentCameras;
            Assert.Equal(ViewportLocation.TopLeft, cameras[0].ViewLocation);
            Assert.Equal(ViewportLocation.BottomLeft, cameras[1].ViewLocation);
            int width = RenderManager.Instance.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            Assert.Equal(new[] { 0, width / 2 }, new[] { cameras[0].Viewport.X, cameras[1].Viewport.X });
            Assert.Equal(new[] { width / 2, width / 2 }, new[] { cameras[0].Viewport.Width, cameras[1].Viewport.Width });

            // The HUD files each player's panels under the same half.
            List<HUDBase>[] split = GameDriver.Field<List<HUDBase>[]>(HUDManager.Instance, "hudSplitElements");
            HUDChallengeRingRush[] panels = GameDriver.Field<HUDChallengeRingRush[]>(run.Challenge, "ringRushHUDs");
            HUDCompass[] compasses = GameDriver.Field<HUDCompass[]>(run.Challenge, "compasses");
            for (int player = 0; player < 2; player++)
            {
                Assert.Contains(panels[player], split[player]);
                Assert.Contains(compasses[player], split[player]);
                Assert.Equal(cameras[player].ViewLocation, panels[player].ViewLocation);
            }
        }
    }
}
