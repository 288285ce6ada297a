/*
 * Runs a fresh ScreenManager over the shared game fixture through screen transitions and input
 * focus. It adds TestScreen instances that count their content, input and draw calls, and steps
 * Update and Draw with synthetic frames. It then asserts on each screen's state, transition alpha,
 * active flag and membership in the manager's list. xUnit builds a new class instance per test, so
 * every test starts with an empty manager.
 */
using System;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Screen transitions and input focus, driven through the ScreenManager as the game drives it.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class ScreenManagerTests
    {
        /// <summary>
        /// Records how often the manager calls each overridable hook, so tests can assert which
        /// screens were loaded, unloaded, given input or drawn.
        /// </summary>
        class TestScreen : GameScreen
        {
            public int Loads, Unloads, Inputs, Draws;

            /// <summary>
            /// The on and off times set how long the fade in and fade out take; popup and
            /// takesFocus default to a plain full screen that takes input.
            /// </summary>
            public TestScreen(double onSeconds, double offSeconds, bool popup = false, bool takesFocus = true)
            {
                TransitionOnTime = TimeSpan.FromSeconds(onSeconds);
                TransitionOffTime = TimeSpan.FromSeconds(offSeconds);
                IsPopup = popup;
                TakesFocus = takesFocus;
            }

            public override void LoadContent() { Loads++; }
            public override void UnloadContent() { Unloads++; }
            public override void HandleInput(InputManager input) { Inputs++; }
            public override void Draw(GameTime gameTime) { Draws++; }
        }

        readonly ScreenManager screenManager;

        public ScreenManagerTests(GameDriver fixture)
        {
            screenManager = new ScreenManager(fixture.Game);
        }

        /// <summary>
        /// Only the elapsed time matters for transition progress, so the total time is left at zero
        /// and each call advances transitions by the given seconds.
        /// </summary>
        static GameTime Frame(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void AddedScreenLoadsAndFadesOnUntilActive()
        {
            TestScreen screen = new TestScreen(1.0, 0.0);
            screenManager.AddScreen(screen, PlayerIndex.Two);

            Assert.Equal(1, screen.Loads);
            Assert.Equal(PlayerIndex.Two, screen.ControllingPlayer);
            Assert.Equal(0, screen.TransitionAlpha);

            // With a 1 s on time, a 0.5 s frame is half the fade, so alpha is near 255 × 0.5 ≈
            // 127; the range allows for rounding. The next 0.6 s brings the total to 1.1 s, past 1
            // s, so the screen is Active at full alpha.
            screenManager.Update(Frame(0.5));
            Assert.Equal(ScreenState.TransitionOn, screen.ScreenState);
            Assert.InRange(screen.TransitionAlpha, 120, 135);
            Assert.True(screen.IsActive);

            screenManager.Update(Frame(0.6));
            Assert.Equal(ScreenState.Active, screen.ScreenState);
            Assert.Equal(255, screen.TransitionAlpha);
        }

        [Fact]
        public void OnlyTheTopScreenHandlesInput()
        {
            TestScreen bottom = new TestScreen(0, 0);
            TestScreen top = new TestScreen(0, 0);
            screenManager.AddScreen(bottom, null);
            screenManager.AddScreen(top, null);

            // A single frame is enough: both screens have zero transition times, and only the
            // topmost focus-taking screen gets HandleInput.
            screenManager.Update(Frame(0.1));

            Assert.Equal(1, top.Inputs);
            Assert.Equal(0, bottom.Inputs);
            Assert.True(top.IsActive);
            Assert.False(bottom.IsActive);
        }

        [Fact]
        public void ScreenThatTakesNoFocusPassesInputDown()
        {
            TestScreen bottom = new TestScreen(0, 0);
            TestScreen overlay = new TestScreen(0, 0, popup: true, takesFocus: false);
            screenManager.AddScreen(bottom, null);
            screenManager.AddScreen(overlay, null);

            // The overlay takes no focus, so the manager hands input to the screen beneath it.
            screenManager.Update(Frame(0.1));

            Assert.Equal(0, overlay.Inputs);
            Assert.Equal(1, bottom.Inputs);
        }

        [Fact]
        public void CoveredScreenFadesOffAndIsNoLongerDrawn()
        {
            TestScreen bottom = new TestScreen(0, 0.5);
            screenManager.AddScreen(bottom, null);
            screenManager.Update(Frame(0.1));
            screenManager.AddScreen(new TestScreen(0, 0), null);

            // After 0.25 s of a 0.5 s off time the covered screen is mid-fade; the next 0.3 s
            // takes it to 0.55 s, past its off time, so it is Hidden and Draw skips it.
            screenManager.Update(Frame(0.25));
            Assert.Equal(ScreenState.TransitionOff, bottom.ScreenState);

            screenManager.Update(Frame(0.3));
            Assert.Equal(ScreenState.Hidden, bottom.ScreenState);

            screenManager.Draw(Frame(0.1));
            Assert.Equal(0, bottom.Draws);
        }

        [Fact]
        public void PopupLeavesTheScreenBelowShownButTakesItsInput()
        {
            TestScreen bottom = new TestScreen(0, 0.5);
            TestScreen popup = new TestScreen(0, 0.2, popup: true);
            screenManager.AddScreen(bottom, null);
            screenManager.AddScreen(popup, null);

            // A popup does not cover the screen below, which stays Active and is drawn, but the
            // popup alone gets input.
            screenManager.Update(Frame(1.0));
            screenManager.Draw(Frame(0.1));

            Assert.Equal(ScreenState.Active, bottom.ScreenState);
            Assert.Equal(1, bottom.Draws);
            Assert.Equal(1, popup.Draws);
            Assert.Equal(0, bottom.Inputs);
            Assert.Equal(1, popup.Inputs);
        }

        [Fact]
        public void ExitingScreenFadesOffThenIsRemoved()
        {
            TestScreen bottom = new TestScreen(0, 0);
            TestScreen top = new TestScreen(0, 0.5);
            screenManager.AddScreen(bottom, null);
            screenManager.AddScreen(top, null);
            screenManager.Update(Frame(0.1));

            top.ExitScreen();
            Assert.True(top.IsExiting);

            // While the exiting screen fades off it stays in the list, yet input already goes to
            // the screen below. Once 0.55 s has passed it is removed and unloaded once, and the
            // next frame makes the lower screen active.
            screenManager.Update(Frame(0.25));
            Assert.Equal(ScreenState.TransitionOff, top.ScreenState);
            Assert.Contains(top, screenManager.GetScreens());
            Assert.Equal(1, bottom.Inputs);

            screenManager.Update(Frame(0.3));
            Assert.DoesNotContain(top, screenManager.GetScreens());
            Assert.Equal(1, top.Unloads);

            screenManager.Update(Frame(0.1));
            Assert.True(bottom.IsActive);
        }

        [Fact]
        public void ScreenWithNoOffTimeLeavesAtOnce()
        {
            TestScreen screen = new TestScreen(0, 0);
            screenManager.AddScreen(screen, null);

            // With zero off time, ExitScreen removes and unloads the screen at once, without any
            // Update.
            screen.ExitScreen();

            Assert.Empty(screenManager.GetScreens());
            Assert.Equal(1, screen.Unloads);
        }
    }
}
