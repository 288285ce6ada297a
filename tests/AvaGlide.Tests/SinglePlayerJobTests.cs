using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// The single-player jobs, played through the program's own AvaGlide
    /// game: the menus with the keyboard, the flight with the virtual pad. Flight frames skip their
    /// Draw (Game.SuppressDraw), which the game's rules do not need.
    /// </summary>
    [Collection(GameCollection.Name)]
    public partial class SinglePlayerJobTests
    {
        readonly GameDriver game;

        public SinglePlayerJobTests(GameDriver game)
        {
            this.game = game;
            game.ReturnToMainMenu();
            ChooseGhostScreen.ClearGhost();
        }

        #region Menus

        T WaitFor<T>(int maxFrames = 150) where T : GameScreen
        {
            Assert.True(game.RunUntil(() => game.Top is T && game.Top.ScreenState == ScreenState.Active, maxFrames),
                typeof(T).Name + " did not show: " + string.Join(" > ", game.ScreenHistory.Skip(game.ScreenHistory.Count - 8)));
            return (T)game.Top;
        }

        /// <summary>
        /// Moves a row menu (worlds, events) to an entry with Right, as a player.
        /// </summary>
        void MoveRightTo(GameScreen menu, int entry)
        {
            for (int i = 0; i < 10 && GameDriver.SelectedEntry(menu) != entry; i++)
                game.Press(Keys.Right);
            Assert.Equal(entry, GameDriver.SelectedEntry(menu));
        }

        /// <summary>
        /// Main menu, Single Player, a world (Right) and a weather (X presses), then Enter.
        /// </summary>
        EventSelectMenuScreen OpenEventSelect(int world, int weatherPresses)
        {
            game.Select("Single Player");
            LevelSelectMenuScreen levels = WaitFor<LevelSelectMenuScreen>();
            MoveRightTo(levels, world);
            for (int i = 0; i < weatherPresses; i++)
                game.Press(Keys.Space);
            game.Press(Keys.Enter);
            return WaitFor<EventSelectMenuScreen>();
        }

        void ChooseEvent(EventSelectMenuScreen events, string eventName)
        {
            int[] ids = GameDriver.Field<int[]>(events, "eventIDs");
            int entry = Array.IndexOf(ids, Array.IndexOf(ChallengeManager.Instance.ChallengeList, eventName));
            MoveRightTo(events, entry);
            game.Press(Keys.Enter);
        }

        /// <summary>
        /// From the main menu to a run of a timed event: level, event, challenge info, Start.
        /// </summary>
        GameplayScreen StartRun(int world, int weatherPresses, string eventName, Action everyFrame = null)
        {
            ChooseEvent(OpenEventSelect(world, weatherPresses), eventName);
            ChallengeInfoMenuScreen info = WaitFor<ChallengeInfoMenuScreen>();
            Assert.Equal("Start", GameDriver.Entries(info)[GameDriver.SelectedEntry(info)].Text);
            game.Press(Keys.Enter);
            return WaitForRun(everyFrame);
        }

        /// <summary>
        /// Waits for the run to load and skips its first-play How To Play.
        /// </summary>
        GameplayScreen WaitForRun(Action everyFrame = null)
        {
            everyFrame = everyFrame ?? (() => { });
            Assert.True(game.RunUntil(() => game.Find<GameplayScreen>() != null
                && !GameDriver.Field<bool>(game.Find<GameplayScreen>(), "shouldShowHowToPlay"), GameDriver.Seconds(20)),
                "No run: " + string.Join(" > ", game.ScreenHistory.Skip(game.ScreenHistory.Count - 8)));
            if (game.Top is InGameHowToPlayMenuScreen)
                game.Press(Keys.Escape);
            Assert.True(game.RunUntil(() =>
            {
                everyFrame();
                return game.Top is GameplayScreen && game.Top.ScreenState == ScreenState.Active;
            }, 150));
            return (GameplayScreen)game.Top;
        }

        /// <summary>
        /// The trial's upsell after a run; pad A continues.
        /// </summary>
        void ContinuePastUpsell()
        {
            if (Guide.IsTrialMode)
            {
                Assert.True(game.RunUntil(() => game.Top is UpsellScreen, 30));
                game.PressButton(Buttons.A);
            }
        }

        static void Purchased(Action test)
        {
            Guide.SimulateTrialMode = false;
            try
            {
                test();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        #endregion

        #region Flight

        static Challenge CurrentChallenge { get { return ChallengeManager.Instance.CurrentChallenge; } }

        static ChallengeState State { get { return CurrentChallenge.CurrentState; } }

        Glider Glider(GameplayScreen run)
        {
            return GameDriver.Field<Glider>(run, "glider");
        }

        HUDUpdateInfo Hud(GameplayScreen run)
        {
            return GameDriver.Field<HUDUpdateInfo>(run, "hudUpdateInfo");
        }

        /// <summary>
        /// Frames without their Draw until the condition holds; false if it did not.
        /// </summary>
        bool Fly(int maxFrames, Func<bool> until = null)
        {
            return RuleRun.PlayUntil(game, until ?? (() => false), maxFrames) || until == null;
        }

        /// <summary>
        /// Flies with the pad's left stick towards the point the target gives (null: straight on)
        /// until the condition holds.
        /// </summary>
        bool Autopilot(Glider glider, Func<Vector3?> target, Func<bool> until, int maxFrames)
        {
            try
            {
                return Fly(maxFrames, () =>
                {
                    Vector3? aim = target();
                    game.HoldStick(Steer(glider, aim ?? glider.Position + glider.Velocity));
                    return until();
                });
            }
            finally
            {
                game.HoldStick(Vector2.Zero);
            }
        }

        /// <summary>
        /// The left stick that turns the flight path towards a point: stick right (+X) turns the
        /// heading atan2(x, z) down, stick up (+Y) dives.
        /// </summary>
        static Vector2 Steer(Glider glider, Vector3 target)
        {
            Vector3 to = target - glider.Position, velocity = glider.Velocity;
            float headingError = MathHelper.WrapAngle((float)Math.Atan2(to.X, to.Z) - (float)Math.Atan2(velocity.X, velocity.Z));
            float climb = (float)Math.Atan2(velocity.Y, new Vector2(velocity.X, velocity.Z).Length());
            float wantedClimb = (float)Math.Atan2(to.Y, new Vector2(to.X, to.Z).Length());
            return new Vector2(MathHelper.Clamp(-3 * headingError, -1, 1), MathHelper.Clamp(-2 * (wantedClimb - climb), -1, 1));
        }

        /// <summary>
        /// The nearest of the points still ahead of the glider.
        /// </summary>
        static Vector3? NextAhead(Glider glider, IEnumerable<Vector3> points)
        {
            Vector3? next = null;
            foreach (Vector3 point in points)
                if (Vector3.Dot(point - glider.Position, glider.Velocity) > 0
                    && (next == null || Vector3.DistanceSquared(point, glider.Position) < Vector3.DistanceSquared(next.Value, glider.Position)))
                    next = point;
            return next;
        }

        /// <summary>
        /// Puts the glider at a point, its nose along a direction, at a speed (the respawn path
        /// the split-screen challenges use).
        /// </summary>
        static void Place(Glider glider, Vector3 position, Vector3 direction, float speed)
        {
            direction.Normalize();
            Matrix pose = Matrix.CreateWorld(position, -direction, Vector3.Up);
            glider.ReInitialize(pose, direction * speed);
        }

        /// <summary>
        /// Dives the glider into the ground with the stick held forward; true once it crashed.
        /// </summary>
        bool Crash(Glider glider)
        {
            game.HoldStick(new Vector2(0, 1));
            try
            {
                return Fly(GameDriver.Seconds(30), () => glider.Crashed);
            }
            finally
            {
                game.HoldStick(Vector2.Zero);
            }
        }

        #endregion

        [Fact]
        public void LevelEventAndChallengeInfoLeadToTheRun()
        {
            Purchased(() =>
            {
                // Level select: Left/Right move through the worlds, X changes the weather.
                game.Select("Single Player");
                LevelSelectMenuScreen levels = WaitFor<LevelSelectMenuScreen>();
                MoveRightTo(levels, 0);
                game.Press(Keys.Right);
                Assert.Equal(1, GameDriver.SelectedEntry(levels));
                game.Press(Keys.Left);
                game.Press(Keys.Left);
                Assert.Equal(2, GameDriver.SelectedEntry(levels));
                game.Press(Keys.Right);
                game.Press(Keys.Right);
                game.Press(Keys.Space);
                Assert.Equal("Sunset flight at Whistling Ridge", GameDriver.Entries(levels)[1].HelpText);
                game.Press(Keys.Enter);

                // Event select for that world and weather; Pro Ring Rush leads to its info.
                EventSelectMenuScreen events = WaitFor<EventSelectMenuScreen>();
                Assert.Equal("Whistling Ridge", GameDriver.Field<string>(events, "levelName"));
                Assert.Equal("Sunset", GameDriver.Field<string>(events, "weatherName"));
                Assert.Equal(6, GameDriver.Entries(events).Count);

                // Challenge info: the event's scoreboard, here with six scores of other gamers,
                // more than its page of five holds.
                SeedScores("RRWR", 6);
                ChooseEvent(events, "Pro Ring Rush");
                ChallengeInfoMenuScreen info = WaitFor<ChallengeInfoMenuScreen>();
                Assert.Equal("RRWR", GameDriver.Field<string>(info, "shortEventName"));
                game.MoveTo("Filter");
                Assert.Equal(0, GameDriver.Field<int>(info, "selectedFilter"));
                List<Highscore> global = GameDriver.Field<List<Highscore>>(info, "highScores");
                Assert.Contains(global, s => s.Gamer == "Rival 1");
                game.Press(Keys.Right);
                Assert.Equal(1, GameDriver.Field<int>(info, "selectedFilter"));
                Assert.Equal(HighscoreComponent.Instance.GetLocalHighscores("RRWR"), GameDriver.Field<List<Highscore>>(info, "highScores"));
                game.Press(Keys.Right);
                Assert.Equal(2, GameDriver.Field<int>(info, "selectedFilter"));
                List<Highscore> friends = GameDriver.Field<List<Highscore>>(info, "highScores");
                Assert.DoesNotContain(friends ?? new List<Highscore>(), s => s.Gamer.StartsWith("Rival"));
                game.Press(Keys.Right);
                Assert.Equal(0, GameDriver.Field<int>(info, "selectedFilter"));

                game.MoveTo("Page");
                Assert.Equal(2, GameDriver.Field<int>(info, "totalPages"));
                game.Press(Keys.Right);
                Assert.Equal(2, GameDriver.Field<int>(info, "selectedPage"));
                game.Press(Keys.Right);
                Assert.Equal(1, GameDriver.Field<int>(info, "selectedPage"));
                game.Press(Keys.Left);
                Assert.Equal(2, GameDriver.Field<int>(info, "selectedPage"));

                // Start runs the event in that world and weather, with no ghost.
                game.Select("Start");
                GameplayScreen run = WaitForRun();
                Assert.Equal("Whistling Ridge", WorldManager.Instance.World.WorldName);
                Assert.Equal("Sunset", WorldManager.Instance.World.Weather.WeatherName);
                Assert.IsType<RingRush>(CurrentChallenge);
                Assert.Equal("Pro Ring Rush", CurrentChallenge.ChallengeName);
                Assert.Null(GameDriver.Field<GhostGlider>(run, "ghost"));
                Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
            });
        }

        [Fact]
        public void FreeFlight()
        {
            Purchased(() =>
            {
                ChooseEvent(OpenEventSelect(0, 0), "Free Flight");
                GameplayScreen run = WaitForRun();
                Assert.IsType<FreeFlight>(CurrentChallenge);
                Cue[] music = GameDriver.Field<Cue[]>(SoundManager.Instance, "musicCue");
                Assert.Contains(music, cue => cue != null && cue.Name == "FreeFlightMusic" && cue.IsPlaying);

                // No countdown, no clock and no ghost recording: the flight is free from the first
                // frame, and the pad steers it.
                Glider glider = Glider(run);
                Assert.True(Fly(5, () => State == ChallengeState.InProgress));
                Assert.Null(((BaseChallenge)CurrentChallenge).Recording);
                Vector3 start = glider.Position;
                float heading = (float)Math.Atan2(glider.Velocity.X, glider.Velocity.Z);
                game.HoldStick(new Vector2(-1, 0));
                Fly(GameDriver.Seconds(3));
                game.HoldStick(Vector2.Zero);
                Fly(GameDriver.Seconds(20));
                Assert.Equal(ChallengeState.InProgress, State);
                Assert.True(Vector3.Distance(start, glider.Position) > 1000);
                Assert.True(MathHelper.WrapAngle((float)Math.Atan2(glider.Velocity.X, glider.Velocity.Z) - heading) > 0.3f);
            });
        }

        [Fact]
        public void PauseResumeRestartAndQuit()
        {
            GameplayScreen run = StartRun(0, 0, "Nov Ring Rush");
            Glider glider = Glider(run);
            Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
            Fly(GameDriver.Seconds(2));

            // Escape pauses: the flight holds until Resume.
            game.Press(Keys.Escape);
            PauseMenuScreen pause = WaitFor<PauseMenuScreen>(30);
            Assert.Equal(new[] { "Resume Game", "Restart Challenge", "Quit Game" }, GameDriver.Entries(pause).Select(e => e.Text));
            Vector3 held = glider.Position;
            float elapsed = GameDriver.Field<float>(CurrentChallenge, "elapsedTime");
            game.Frames(10);
            Assert.Equal(held, glider.Position);
            game.Select("Resume Game");
            WaitFor<GameplayScreen>(30);
            game.Frames(5);
            Assert.NotEqual(held, glider.Position);
            Assert.True(GameDriver.Field<float>(CurrentChallenge, "elapsedTime") > elapsed);

            // Restart asks first; No keeps the run, Yes starts it again.
            game.Press(Keys.Escape);
            WaitFor<PauseMenuScreen>(30);
            game.Select("Restart Challenge");
            WaitFor<MessageBoxScreen>(30);
            game.Press(Keys.Escape);
            WaitFor<PauseMenuScreen>(30);
            game.Select("Restart Challenge");
            WaitFor<MessageBoxScreen>(30);
            game.Press(Keys.Enter);
            Assert.True(game.RunUntil(() => game.Top is GameplayScreen && State == ChallengeState.PreGame, GameDriver.Seconds(5)));
            Assert.Equal(0, GameDriver.Field<float>(CurrentChallenge, "elapsedTime"));
            Assert.True(Fly(GameDriver.Seconds(3), () => State == ChallengeState.InProgress));

            // Quit asks first, then goes back to the menus: main, level and event select.
            game.Press(Keys.Escape);
            WaitFor<PauseMenuScreen>(30);
            game.Select("Quit Game");
            WaitFor<MessageBoxScreen>(30);
            game.Press(Keys.Enter);
            EventSelectMenuScreen events = WaitFor<EventSelectMenuScreen>(GameDriver.Seconds(20));
            Assert.Equal("Red Rock Ravine", GameDriver.Field<string>(events, "levelName"));
            Assert.Equal(new[] { "BackgroundScreen", "MainMenuScreen", "LevelSelectMenuScreen", "EventSelectMenuScreen" },
                game.Screens.Select(s => s.GetType().Name));
            Assert.Null(ChallengeManager.Instance.CurrentChallenge);
        }

        /// <summary>
        /// Every world, in each weather, with every event's game items, loads through the
        /// game's own screens (their LoadContent: ChallengeManager's item locators, WorldManager's
        /// world, the challenge) and unloads; solo events in a GameplayScreen, co-op ones in a
        /// GameplaySplitScreen.
        /// </summary>
        [Fact]
        public void EachWorldLoadsWithEachEventsGameItems()
        {
            PlayerSavedSettings player = StorageManager.Instance.PlayerSettings[0];
            int played = player.playedMoreThanOnce, events = player.eventsPlayedBitField;
            string[] worlds = WorldManager.Instance.WorldList, weathers = WorldManager.Instance.WeatherList;
            // The menus and their background leave, as for a loading screen.
            foreach (GameScreen menu in game.Screens)
                game.ScreenManager.RemoveScreen(menu);
            try
            {
                for (int w = 0; w < worlds.Length; w++)
                {
                    for (int e = 0; e < ChallengeManager.Instance.ChallengeList.Length; e++)
                    {
                        string eventName = ChallengeManager.Instance.ChallengeList[e], weather = weathers[(w + e) % weathers.Length];
                        bool coop = !ChallengeManager.Instance.EventsSolo[e];
                        GameScreen screen;
                        if (coop)
                        {
                            GamerManager.Instance.InitialiseMultiPlayer(PlayerIndex.One, 2, true, true);
                            GamerManager.Instance.SetMultiPlayerControl(1, PlayerIndex.Two, false, false);
                            GamerManager.Instance.ScreenArrangement = CameraArrangement.SideBySide;
                            screen = new GameplaySplitScreen(worlds[w], weather, eventName, 0, "Music_Gameplay1", CameraArrangement.SideBySide);
                        }
                        else
                        {
                            GamerManager.Instance.InitialiseSinglePlayer(PlayerIndex.One);
                            screen = new GameplayScreen(worlds[w], weather, eventName, 0, "Music_Gameplay1", null);
                        }
                        game.ScreenManager.AddScreen(screen, PlayerIndex.One);

                        Assert.Equal(worlds[w] + eventName, ChallengeManager.Instance.GameItemLocators.Tag);
                        Assert.Equal(worlds[w], WorldManager.Instance.World.WorldName);
                        Assert.Equal(weather, WorldManager.Instance.World.Weather.WeatherName);
                        string kind = eventName.Contains("Ring Rush") ? "RingRush" : eventName.Contains("Delivery") ? "Delivery"
                            : eventName.Contains("Collector") ? "Collector" : "FreeFlight";
                        Assert.StartsWith(kind, ChallengeManager.Instance.CurrentChallenge.GetType().Name);
                        Assert.Equal(coop, ChallengeManager.Instance.CurrentChallenge is BaseSplitCooperativeChallenge);
                        game.ScreenManager.RemoveScreen(screen);
                    }
                }
            }
            finally
            {
                GamerManager.Instance.InitialiseSinglePlayer(PlayerIndex.One);
                player.playedMoreThanOnce = played;
                player.eventsPlayedBitField = events;
                // Back to the menus over the world left loaded, as a quit from a run does.
                LoadingScreen.Load(game.ScreenManager, true, ChallengeManager.Instance.GetHintsAndTips(null), PlayerIndex.One,
                    new BackgroundScreen(null, null, "Music_Menu1"), new MainMenuScreen());
                WaitFor<MainMenuScreen>(GameDriver.Seconds(20));
            }
        }

        /// <summary>
        /// Scores of other gamers on an event's tables, as the high-score component takes those
        /// read from storage or received from a session.
        /// </summary>
        static void SeedScores(string eventName, int count)
        {
            MethodInfo add = typeof(HighscoreComponent).GetMethod("AddNewScore", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 1; i <= count; i++)
            {
                Highscore score = new Highscore { Gamer = "Rival " + i, Score = 100 * i, EventName = eventName, IsLocal = true, IsGlobal = true, Rank = -1 };
                add.Invoke(HighscoreComponent.Instance, new object[] { score });
            }
        }
    }
}
