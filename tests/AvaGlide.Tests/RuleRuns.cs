using System;
using System.Linq;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

using AvaGlide.Gameplay;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Runs of an event started as the menus start them, for the rule tests: the run's screen and
    /// the challenge and gliders it made; and frames played without drawing.
    /// </summary>
    sealed class RuleRun
    {
        public GameScreen Screen { get; private set; }

        RuleRun(GameScreen screen)
        {
            Screen = screen;
        }

        public Challenge Challenge { get { return GameDriver.Field<Challenge>(Screen, "challenge"); } }

        public Glider Glider { get { return GameDriver.Field<Glider>(Screen, "glider"); } }

        public Glider[] Gliders { get { return GameDriver.Field<Glider[]>(Screen, "gliders"); } }

        /// <summary>
        /// A game time at the game's step, for calling a rule's own methods between frames.
        /// </summary>
        public static GameTime Time(double totalSeconds)
        {
            return new GameTime(TimeSpan.FromSeconds(totalSeconds), GameDriver.Step);
        }

        /// <summary>
        /// Frames with their drawing skipped (as MonoGame's SuppressDraw does): the game plays on
        /// many times faster than with the software renderer drawing.
        /// </summary>
        public static void Play(GameDriver game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                game.Game.SuppressDraw();
                game.Frame();
            }
        }

        /// <summary>
        /// Plays undrawn frames until the condition holds; false if it did not within maxFrames.
        /// </summary>
        public static bool PlayUntil(GameDriver game, Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                game.Game.SuppressDraw();
                game.Frame();
            }
            return condition();
        }

        /// <summary>
        /// Puts the glider (as the split-screen respawn does) a distance short of a point, flying
        /// towards it along the heading at the speed given.
        /// </summary>
        public static void Aim(Glider glider, Vector3 at, Vector3 heading, float before, float speed)
        {
            heading.Normalize();
            Vector3 up = Math.Abs(heading.Y) > 0.9f ? Vector3.Backward : Vector3.Up;
            glider.ReInitialize(Matrix.CreateWorld(at - heading * before, -heading, up), heading * speed);
        }

        /// <summary>
        /// Starts a solo run (GameplayScreen) of the event, or the one already running is reused
        /// after the game's own restart (ResetScreen), and waits until it is in progress.
        /// </summary>
        public static RuleRun Solo(GameDriver game, string world, string eventName)
        {
            GameplayScreen running = game.Find<GameplayScreen>();
            if (running == null || !Matches(running, world, eventName) || GamerManager.Instance.NumberOfPlayers != 1)
            {
                game.ReturnToMainMenu();
                GamerManager.Instance.InitialiseSinglePlayer(PlayerIndex.One);
                GamerManager.Instance.ScreenArrangement = CameraArrangement.FrontSingle;
                running = new GameplayScreen(world, "Day", eventName, 0, "Music_Gameplay1", null);
                Load(game, running, eventName);
            }
            return Start(game, new RuleRun(running));
        }

        /// <summary>
        /// Starts a two player split-screen run (GameplaySplitScreen, side by side, pads One and
        /// Two), versus or co-op, as the split-screen menus set it up.
        /// </summary>
        public static RuleRun SplitScreen(GameDriver game, string world, string eventName, bool cooperative)
        {
            GameplaySplitScreen running = game.Find<GameplaySplitScreen>();
            if (running == null || !Matches(running, world, eventName) || GamerManager.Instance.Cooperative != cooperative)
            {
                game.ReturnToMainMenu();
                GamerManager.Instance.InitialiseMultiPlayer(PlayerIndex.One, 2, true, cooperative);
                GamerManager.Instance.SetMultiPlayerControl(1, PlayerIndex.Two, false, false);
                GamerManager.Instance.ScreenArrangement = CameraArrangement.SideBySide;
                running = new GameplaySplitScreen(world, "Day", eventName, 0, "Music_Gameplay1", GamerManager.Instance.ScreenArrangement);
                Load(game, running, eventName);
            }
            return Start(game, new RuleRun(running));
        }

        /// <summary>
        /// Starts a hot-seat run from its first turn (GameplayScreen, one view, every player on pad
        /// One), as the multiplayer menus set it up.
        /// </summary>
        public static RuleRun HotSeat(GameDriver game, string world, string eventName, int players)
        {
            game.ReturnToMainMenu();
            GamerManager.Instance.InitialiseMultiPlayer(PlayerIndex.One, players);
            GamerManager.Instance.ScreenArrangement = CameraArrangement.Single;
            GameplayScreen running = new GameplayScreen(world, "Day", eventName, 0, "Music_Gameplay1", null);
            Load(game, running, eventName);
            return Start(game, new RuleRun(running));
        }

        static bool Matches(GameScreen screen, string world, string eventName)
        {
            return GameDriver.Field<string>(screen, "worldName") == world && GameDriver.Field<string>(screen, "challengeName") == eventName
                && !screen.IsExiting;
        }

        static void Load(GameDriver game, GameScreen screen, string eventName)
        {
            LoadingScreen.Load(game.ScreenManager, true, ChallengeManager.Instance.GetHintsAndTips(eventName), PlayerIndex.One, screen);
            Assert.True(game.RunUntil(() => game.Top == screen || game.Top is InGameHowToPlayMenuScreen, GameDriver.Seconds(20)),
                "The run did not load: " + string.Join(" > ", game.ScreenHistory.Skip(Math.Max(0, game.ScreenHistory.Count - 8))));
        }

        /// <summary>
        /// Past the first play's How To Play (closed), restarted as the pause menu's Restart does
        /// (a quick reset) when it was started before, and through the countdown.
        /// </summary>
        static RuleRun Start(GameDriver game, RuleRun run)
        {
            game.ReleaseAll();
            if (run.Challenge.CurrentState != ChallengeState.PreGame)
            {
                PauseMenuScreen pause = GameDriver.Field<PauseMenuScreen>(run.Screen, "pauseScreen");
                game.ScreenManager.RemoveScreen(pause);
                game.ScreenManager.AddScreen(pause, PlayerIndex.One);
                pause.DoResetScreen(PlayerIndex.One, true);
            }
            Assert.True(PlayUntil(game, () =>
                {
                    if (game.Top is InGameHowToPlayMenuScreen)
                        game.Top.ExitScreen();
                    return game.Top == run.Screen && run.Challenge.CurrentState == ChallengeState.InProgress;
                }, GameDriver.Seconds(10)),
                "The run did not start: " + run.Challenge.CurrentState + ", " + string.Join(" > ", game.ScreenHistory.Skip(Math.Max(0, game.ScreenHistory.Count - 8))));
            return run;
        }
    }
}
