using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// The jobs of several players and of the high scores, played through the program's own
    /// AvaGlide game behind the purchase, with a second pad for player two.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class MultiplayerJobTests
    {
        readonly GameDriver game;

        /// <summary>
        /// Player two's pad (PlayerIndex.Two), plugged in beside the driver's for the whole run.
        /// </summary>
        static VirtualGamePad secondPad;

        public MultiplayerJobTests(GameDriver game)
        {
            this.game = game;
            game.ReturnToMainMenu();
            if (secondPad == null)
                secondPad = VirtualGamePad.Attach();
        }

        #region Helpers

        void PressSecond(Buttons button)
        {
            secondPad.SetButton(button, true);
            game.Frame();
            secondPad.SetButton(button, false);
            game.Frame();
        }

        /// <summary>
        /// Runs frames until the condition holds, without drawing them (MonoGame's SuppressDraw)
        /// except while a loading screen waits to be drawn: the game plays on the same, many
        /// times faster than with the software renderer drawing every frame.
        /// </summary>
        bool Until(Func<bool> condition, double seconds)
        {
            for (int i = 0; i < GameDriver.Seconds(seconds); i++)
            {
                if (condition())
                    return true;
                if (game.Find<LoadingScreen>() == null)
                    game.Game.SuppressDraw();
                game.Frame();
            }
            return condition();
        }

        static Challenge Challenge
        {
            get { return ChallengeManager.Instance.CurrentChallenge; }
        }

        string History
        {
            get { return string.Join(" > ", game.ScreenHistory.Skip(Math.Max(0, game.ScreenHistory.Count - 12))); }
        }

        /// <summary>
        /// Main menu, Multiplayer, the split-screen entry, player two's Start on the second pad,
        /// the level (Right from the first): the event menu of that mode.
        /// </summary>
        void OpenSplitScreen(string entry, int level)
        {
            game.Select("Multiplayer");
            Assert.True(Until(() => game.Top is MultiplayerTypeMenuScreen, 1));
            game.Select(entry);
            Assert.True(Until(() => game.Top is SplitScreenMenuScreen, 1));
            Assert.Equal("Player 2 Press Start", GameDriver.Entries(game.Top)[0].Text);

            // Start on the pad that opened the menu is not player two's.
            game.PressButton(Buttons.Start);
            game.Frames(5);
            Assert.IsType<SplitScreenMenuScreen>(game.Top);
            PressSecond(Buttons.Start);
            Assert.True(Until(() => game.Top is LevelSelectMenuScreen, 1), History);
            Assert.Equal(PlayerIndex.One, GamerManager.Instance.GetPlayerController(0));
            Assert.Equal(PlayerIndex.Two, GamerManager.Instance.GetPlayerController(1));

            for (int i = 0; i < level; i++)
                game.Press(Keys.Right);
            game.Press(Keys.Enter);
            Assert.True(Until(() => game.Top is EventSelectMenuScreen, 1));
        }

        string[] OfferedEvents()
        {
            int[] ids = GameDriver.Field<int[]>(game.Top, "eventIDs");
            return ids.Where(id => id >= 0).Select(id => ChallengeManager.Instance.ChallengeList[id]).ToArray();
        }

        /// <summary>
        /// Moves the event menu to the event (Right) and selects it; skips the first play's How
        /// To Play, and waits for the flight to start.
        /// </summary>
        void StartEvent(string eventName)
        {
            GameScreen events = game.Top;
            int index = Array.IndexOf(OfferedEvents(), eventName);
            Assert.True(index >= 0, eventName + " is not offered");
            while (GameDriver.SelectedEntry(events) != index)
                game.Press(Keys.Right);
            game.Press(Keys.Enter);
            if (GamerManager.Instance.SinglePlayer || GamerManager.Instance.Cooperative)
            {
                Assert.True(Until(() => game.Top is ChallengeInfoMenuScreen, 1));
                game.Select("Start");
            }
            Assert.True(Until(() => game.Top is InGameHowToPlayMenuScreen || (game.Top is GameplayScreen || game.Top is GameplaySplitScreen)
                && Challenge != null && Challenge.CurrentState == ChallengeState.InProgress, 30), History);
            if (game.Top is InGameHowToPlayMenuScreen)
                game.Press(Keys.Escape);
            Assert.True(Until(() => Challenge != null && Challenge.CurrentState == ChallengeState.InProgress, 10), History);
            Assert.Equal(eventName, Challenge.ChallengeName);
        }

        /// <summary>
        /// Pause, Quit Game, yes: back to the event menu.
        /// </summary>
        void QuitToEventMenu()
        {
            game.ReleaseAll();
            secondPad.Release();
            game.Press(Keys.Escape);
            Assert.True(Until(() => game.Top is PauseMenuScreen, 1));
            game.Select("Quit Game");
            Assert.True(Until(() => game.Top is MessageBoxScreen, 1));
            game.Press(Keys.Enter);
            Assert.True(Until(() => game.Top is EventSelectMenuScreen, 20), History);
        }

        /// <summary>
        /// The line of the results that names the leader or the winner.
        /// </summary>
        static string PostGameSummary()
        {
            HUDPostGame results = GameDriver.Field<HUDPostGame>(Challenge, "hudPostGame");
            return GameDriver.Field<HUDTitleText>(results, "summaryMessage").TextBuilder.ToString();
        }

        /// <summary>
        /// Both gliders of the split screen: in flight, each on its own pad, moving apart from
        /// where they were a second ago.
        /// </summary>
        Glider[] AssertBothFlying()
        {
            Glider[] gliders = GameDriver.Field<Glider[]>(game.Top, "gliders");
            Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, gliders.Select(g => g.Player));
            Vector3[] before = gliders.Select(g => g.Position).ToArray();
            Until(() => false, 1);
            for (int p = 0; p < 2; p++)
            {
                Assert.False(gliders[p].Crashed);
                Assert.True(Vector3.Distance(before[p], gliders[p].Position) > 20, "Glider " + p + " is not flying");
            }
            Assert.True(Vector3.Distance(gliders[0].Position, gliders[1].Position) > 20);
            return gliders;
        }

        /// <summary>
        /// The high scores as the program starts them (AvaGlide.InitHighscoreComponent: its event
        /// list, medals, default scores and ghosts), read from the storage device's files as at
        /// the program's next start. The game keeps its own component; the new one is
        /// HighscoreComponent.Instance until the driver restores the game's.
        /// </summary>
        GhostHighscoreComponent StartHighscores()
        {
            GhostHighscoreComponent own = GameDriver.Field<GhostHighscoreComponent>(game.Game, "highscoreComponent");
            typeof(global::AvaGlide.AvaGlide).GetMethod("InitHighscoreComponent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(game.Game, null);
            GhostHighscoreComponent started = GameDriver.Field<GhostHighscoreComponent>(game.Game, "highscoreComponent");
            game.Game.Components.Remove(started);
            GameDriver.SetField(game.Game, "highscoreComponent", own);
            // What its first updates do: read the files, then save what it holds.
            started.GameExiting();
            return started;
        }

        #endregion

        [Fact]
        public void SplitScreenVersus()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                game.Frames(2);
                OpenSplitScreen("Split-Screen (Vs)", 0);
                Assert.Equal(new[] { "Nov Ring Rush", "Int Ring Rush", "Pro Ring Rush", "Delivery", "Collector" }, OfferedEvents());
                Assert.False(GamerManager.Instance.Cooperative);

                // Ring Rush, each on a course of their own: player two dives into the ground at
                // once and, offered the respawn, stays down; player one glides on through the
                // first rings.
                StartEvent("Nov Ring Rush");
                Assert.IsType<RingRushSplitCompetitiveB>(Challenge);
                BaseSplitCompetitiveChallenge race = (BaseSplitCompetitiveChallenge)Challenge;
                Glider[] gliders = AssertBothFlying();
                secondPad.SetSticks(new Vector2(0, 1), Vector2.Zero);
                Assert.True(Until(() => race.IsRespawning(1), 40), "Player two did not crash");
                secondPad.Release();
                Assert.False(race.IsRespawning(0));

                // Player two's clock runs out first; player one, ahead on points, has won.
                Assert.True(Until(() => race.CurrentState != ChallengeState.InProgress, 60));
                ChallengeState[] players = GameDriver.Field<ChallengeState[]>(race, "playerStates");
                long[] scores = GameDriver.Field<long[]>(race, "challengeScores");
                Assert.Equal(ChallengeState.Completed, race.CurrentState);
                Assert.Equal(new[] { ChallengeState.Completed, ChallengeState.Failed }, players);
                Assert.True(scores[0] > 0 && scores[1] == 0);
                Assert.Equal("Congratulations Player 1, you are the winner!", PostGameSummary());

                // X goes back to the event menu; the other two events start with both gliders.
                Assert.True(Until(() =>
                {
                    game.PressButton(Buttons.X);
                    return game.Find<LoadingScreen>() != null;
                }, 20), History);
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 20), History);
                StartEvent("Delivery");
                Assert.IsType<DeliverySplitCompetitiveB>(Challenge);
                AssertBothFlying();
                QuitToEventMenu();
                StartEvent("Collector");
                Assert.IsType<CollectorSplitCompetitive>(Challenge);
                AssertBothFlying();
                QuitToEventMenu();
            }
            finally
            {
                secondPad.Release();
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void SplitScreenCoopWithRespawnChoice()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                game.Frames(2);
                OpenSplitScreen("Split-Screen (Co-op)", 1);
                Assert.Equal(new[] { "Co-op Ring Rush", "Co-op Delivery", "Co-op Collector" }, OfferedEvents());
                Assert.True(GamerManager.Instance.Cooperative);

                StartEvent("Co-op Delivery");
                Assert.IsType<DeliverySplitCooperative>(Challenge);
                AssertBothFlying();
                QuitToEventMenu();
                StartEvent("Co-op Collector");
                Assert.IsType<CollectorSplitCooperative>(Challenge);
                AssertBothFlying();
                QuitToEventMenu();

                // Ring Rush together, on one clock: player two dives into the ground and is offered
                // the places stored at the rings passed; the D-pad picks the earlier one, A
                // flies on from there after a second's countdown.
                StartEvent("Co-op Ring Rush");
                Assert.IsType<RingRushSplitCooperativeB>(Challenge);
                BaseSplitChallenge team = (BaseSplitChallenge)Challenge;
                Glider[] gliders = AssertBothFlying();
                Until(() => false, 7);
                secondPad.SetSticks(new Vector2(0, 1), Vector2.Zero);
                Assert.True(Until(() => team.IsRespawning(1), 40), "Player two did not crash");
                secondPad.Release();
                int[] choice = GameDriver.Field<int[]>(team, "crashedPhysicStateIndex");
                Assert.Equal(1, choice[1]);
                Matrix? latest, earlier;
                Vector3? velocity;
                team.GetRespawnPositions(1, out latest, out velocity);
                PressSecond(Buttons.DPadLeft);
                Assert.Equal(0, choice[1]);
                team.GetRespawnPositions(1, out earlier, out velocity);
                Assert.NotEqual(latest.Value.Translation, earlier.Value.Translation);
                Assert.True(team.IsRespawning(1));
                PressSecond(Buttons.A);
                Assert.True(Until(() => !team.IsRespawning(1), 2));
                Assert.False(gliders[1].Crashed);
                Assert.True(Vector3.Distance(earlier.Value.Translation, gliders[1].Position) < 10);
                AssertBothFlying();

                // Flown to the end of the shared clock: the team's score (Whistling Ridge's Co-op
                // Ring Rush) is both players'.
                Assert.True(Until(() => team.CurrentState != ChallengeState.InProgress, 90));
                long score = GameDriver.Field<long>(team, "challengeScore");
                Assert.True(score > 0);
                Assert.True(Until(() =>
                {
                    PressSecond(Buttons.X);
                    return game.Find<LoadingScreen>() != null;
                }, 20));
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 20), History);
                Assert.Equal(score, HighscoreComponent.Instance.GetPlayerScore("CRWR", 0).Score);
                Assert.Equal(score, HighscoreComponent.Instance.GetPlayerScore("CRWR", 1).Score);
            }
            finally
            {
                secondPad.Release();
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void HotSeatTurnsResultsAndGhost()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                game.Frames(2);
                game.Select("Multiplayer");
                Assert.True(Until(() => game.Top is MultiplayerTypeMenuScreen, 1));
                game.Select("Hot-Seat");
                Assert.True(Until(() => game.Top is MultiplayerMenuScreen, 1));

                // Two to four players; then each claims a pad, the first press of a pad with
                // nobody signed in only offers the sign-in. Player three shares player one's pad.
                GameScreen setup = game.Top;
                for (int i = 0; i < 3; i++)
                    game.Press(Keys.Right);
                Assert.Equal(4, GameDriver.Field<int>(setup, "selectedPlayerCount"));
                game.Press(Keys.Left);
                game.Press(Keys.Enter);
                game.Press(Keys.Enter);
                Assert.Equal("Player One", GameDriver.Entries(setup)[0].Text);
                game.Press(Keys.Enter);
                Assert.True(Until(() => GameDriver.Entries(setup)[0].Text == "Player Two", 1));
                PressSecond(Buttons.A);
                Assert.Equal("Player Two", GameDriver.Entries(setup)[0].Text);
                PressSecond(Buttons.A);
                Assert.True(Until(() => GameDriver.Entries(setup)[0].Text == "Player Three", 1));
                game.Press(Keys.Enter);
                Assert.True(Until(() => game.Top is LevelSelectMenuScreen, 1), History);
                GamerManager gamers = GamerManager.Instance;
                Assert.Equal(3, gamers.NumberOfPlayers);
                Assert.False(gamers.SinglePlayer || gamers.SplitScreen);
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.One }, Enumerable.Range(0, 3).Select(gamers.GetPlayerController));

                game.Press(Keys.Enter);
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 1));
                Assert.Equal(new[] { "Nov Ring Rush", "Int Ring Rush", "Pro Ring Rush", "Delivery", "Collector" }, OfferedEvents());
                StartEvent("Nov Ring Rush");

                // Turns on one screen: player one glides through the first rings and then dives,
                // the others dive at once; after each run the next player's A hands over.
                GameplayScreen screen = (GameplayScreen)game.Top;
                Glider glider = GameDriver.Field<Glider>(screen, "glider");
                long[] turnScores = new long[3];
                for (int turn = 0; turn < 3; turn++)
                {
                    Assert.Equal(turn, gamers.CurrentPlayer);
                    Assert.Equal(gamers.GetPlayerController(turn), glider.Player);
                    Assert.True(Until(() => Challenge.CurrentState == ChallengeState.InProgress, 10));
                    if (glider.Player == PlayerIndex.One)
                        game.HoldStick(Vector2.Zero);
                    if (turn == 0)
                        Until(() => false, 7);
                    if (glider.Player == PlayerIndex.One)
                        game.HoldStick(new Vector2(0, 1));
                    else
                        secondPad.SetSticks(new Vector2(0, 1), Vector2.Zero);
                    Assert.True(Until(() => Challenge.CurrentState == ChallengeState.Failed, 60), "Turn " + turn + " did not end");
                    game.ReleaseAll();
                    secondPad.Release();
                    HUDUpdateInfo info = GameDriver.Field<HUD.HUDUpdateInfo>(screen, "hudUpdateInfo");
                    turnScores[turn] = info.multiPlayerScores[turn];
                    if (turn == 2)
                        break;

                    // The next player's A: a new turn, raced against the best run so far.
                    Until(() => false, 1);
                    if (gamers.NextPlayerController == PlayerIndex.Two)
                        PressSecond(Buttons.A);
                    else
                        game.PressButton(Buttons.A);
                    Assert.True(Until(() => gamers.CurrentPlayer == turn + 1 && Challenge.CurrentState == ChallengeState.PreGame, 10), History);
                    Assert.NotNull(GameDriver.Field<object>(screen, "ghost"));
                    Assert.Equal(turnScores[0], GameDriver.Field<long>(screen, "hotSeatHighestScore"));
                }
                Assert.True(turnScores[0] > 0);
                Assert.Equal("Congratulations Player 1, you are the winner!", PostGameSummary());

                // A after the last turn starts the next round with player one, whose pause menu
                // offers no restart; quit. Player one's run is on the scoreboard, with its ghost.
                game.PressButton(Buttons.A);
                Assert.True(Until(() => gamers.CurrentPlayer == 0 && game.Top == screen && Challenge.CurrentState == ChallengeState.PreGame, 10), History);
                Assert.Equal(PlayerIndex.One, glider.Player);
                game.Press(Keys.Escape);
                Assert.True(Until(() => game.Top is PauseMenuScreen, 1));
                Assert.DoesNotContain(GameDriver.Entries(game.Top), e => e.Text == "Restart Challenge");
                game.Select("Quit Game");
                Assert.True(Until(() => game.Top is MessageBoxScreen, 1));
                game.Press(Keys.Enter);
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 20), History);
                Assert.True(HighscoreComponent.Instance.GetPlayerScore("NRRR", 0).Score >= turnScores[0]);
                Assert.NotNull(((GhostHighscoreComponent)HighscoreComponent.Instance).GetLocalGhost("NRRR", "Player 1"));
            }
            finally
            {
                game.ReleaseAll();
                secondPad.Release();
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void ScoreboardsLevelEventFilterPagesAndFindMe()
        {
            // Scores of thirteen other pilots and Player 1's, as an earlier session left them in
            // the global scores file, read at a start.
            string folder = Path.Combine(Path.GetTempPath(), "avaglide-scoreboards-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "AvaGlide2 Storage"));
            using (StreamWriter file = new StreamWriter(Path.Combine(folder, "AvaGlide2 Storage", "global_scores.dat")))
            {
                for (int k = 1; k <= 13; k++)
                    file.Write(new Highscore() { Gamer = "Glider " + k, Score = 22000 + 1000 * k, EventName = "NRRR" }.Encode());
                file.Write(new Highscore() { Gamer = "Player 1", Score = 9000, EventName = "NRRR" }.Encode());
                file.Write(new Highscore() { Gamer = "Glider 1", Score = 60000, EventName = "DEWR" }.Encode());
            }
            StorageManager gameStorage = StorageManager.Instance;
            Guide.SimulateTrialMode = false;
            try
            {
                Environment.SetEnvironmentVariable("AVAGLIDE_SAVE_DIR", folder);
                GameComponentCollection components = new GameComponentCollection();
                StorageManager.CreateInstance(components);
                StorageManager.Instance.Initialise("AvaGlide2 Storage");
                StorageManager.Instance.PromptForDevice(PlayerIndex.One);
                ((IUpdateable)components[0]).Update(new GameTime());
                StartHighscores();
                GameDriver.SetField(typeof(StorageManager), "instance", gameStorage);

                game.Frames(2);
                game.Select("Scoreboards");
                Assert.True(Until(() => game.Top is ScoreboardsMenuScreen, 1));
                GameScreen boards = game.Top;
                Func<List<Highscore>> shown = () => GameDriver.Field<List<Highscore>>(boards, "highScores");
                Func<string, int> field = name => GameDriver.Field<int>(boards, name);

                // It opens on the solo total of every level, global: each pilot's events summed.
                Assert.Equal(WorldManager.Instance.WorldList.Length, field("selectedWorld"));
                Assert.Equal(ChallengeManager.Instance.FullChallengeList.Length + 1, field("selectedEvent"));
                Highscore glider1 = shown().Single(h => h.Gamer == "Glider 1");
                Assert.Equal(23000 + 60000, glider1.Score);
                Assert.Equal(shown().IndexOf(glider1) + 1, glider1.Rank);
                Assert.Equal(shown().OrderByDescending(h => h.Score).Select(h => h.Gamer), shown().Select(h => h.Gamer));

                // Red Rock Ravine, Nov Ring Rush: fifteen scores over two pages, paged round.
                game.Press(Keys.Right);
                Assert.Equal(0, field("selectedWorld"));
                game.MoveTo("Event");
                game.Press(Keys.Right);
                Assert.Equal(0, field("selectedEvent"));
                Assert.Equal(15, shown().Count);
                Assert.Equal("Glider 13", shown()[0].Gamer);
                Assert.Equal(2, field("totalPages"));
                game.MoveTo("Page");
                game.Press(Keys.Right);
                Assert.Equal(2, field("selectedPage"));
                game.Press(Keys.Right);
                Assert.Equal(1, field("selectedPage"));

                // Find Me turns to the page holding the player's own row.
                game.Press(Keys.Space);
                Assert.Equal(2, field("selectedPage"));
                Assert.Equal(15, shown().Single(h => h.Gamer == "Player 1").Rank);

                // Local holds only this machine's scores: none here, so Find Me says so.
                game.MoveTo("Filter");
                game.Press(Keys.Right);
                Assert.Equal(1, field("selectedFilter"));
                Assert.Empty(shown());
                game.Press(Keys.Space);
                Assert.True(Until(() => game.Top is MessageBoxScreen, 1));
                game.Press(Keys.Enter);
                Assert.True(Until(() => game.Top == boards, 1));

                // Friends: nobody is signed in, so only the player's own score could show.
                game.Press(Keys.Right);
                Assert.Equal(2, field("selectedFilter"));
                Assert.True(shown() == null || shown().All(h => h.Gamer == "Player 1"));
                game.Press(Keys.Escape);
                Assert.True(Until(() => game.Top is MainMenuScreen, 1));
            }
            finally
            {
                GameDriver.SetField(typeof(StorageManager), "instance", gameStorage);
                game.RestoreSingletons();
                Guide.SimulateTrialMode = true;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ScoresAndGhostsAreSavedAndReadAtTheNextStart()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                // A Nov Ring Rush in Frostbite Spire: through the first rings, then down.
                game.Frames(2);
                game.Select("Single Player");
                Assert.True(Until(() => game.Top is LevelSelectMenuScreen, 1));
                game.Press(Keys.Right);
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 1));
                StartEvent("Nov Ring Rush");
                Until(() => false, 7);
                game.HoldStick(new Vector2(0, 1));
                Assert.True(Until(() => Challenge.CurrentState == ChallengeState.Failed, 60));
                long score = GameDriver.Field<long>(Challenge, "challengeScore");
                GhostRecording flown = ((BaseChallenge)Challenge).Recording;
                Assert.True(score > 0);
                DateTime failed = DateTime.UtcNow;
                game.ReleaseAll();

                // Back in the menus the high scores save what the run posted to the files.
                Assert.True(Until(() =>
                {
                    game.PressButton(Buttons.X);
                    return game.Find<LoadingScreen>() != null;
                }, 20));
                Assert.True(Until(() => game.Top is EventSelectMenuScreen, 20), History);
                GhostHighscoreComponent own = (GhostHighscoreComponent)HighscoreComponent.Instance;
                Assert.Equal(score, own.GetPlayerScore("NRFS", 0).Score);
                byte[] ghost = own.GetLocalGhost("NRFS", "Player 1");
                Assert.NotNull(ghost);
                string storage = Path.Combine(game.SaveFolder, "AvaGlide2 Storage");
                Assert.True(Until(() => File.GetLastWriteTimeUtc(Path.Combine(storage, "local_ghosts.dat")) > failed
                    && !GameDriver.Field<bool>(own, "saveSoon_") && !GameDriver.Field<bool>(own, "waitingForSave"), 10));

                // The next start reads the score and the ghost back, and rates the score by the
                // event's medal thresholds (Frostbite Spire's Nov Ring Rush: 8000, 12000, 15000,
                // 17500).
                GhostHighscoreComponent next = StartHighscores();
                Highscore read = next.GetLocalHighscores("NRFS").Single(h => h.Gamer == "Player 1");
                Assert.Equal(score, read.Score);
                Assert.Equal(score, next.GetPlayerScore("NRFS", 0).Score);
                Assert.Equal(ghost, next.GetLocalGhost("NRFS", "Player 1"));
                Assert.Equal(flown.Length, new GhostRecording(next.GetLocalGhost("NRFS", "Player 1")).Length);
                int[] thresholds = { 8000, 12000, 15000, 17500 };
                Assert.Equal(thresholds.Count(t => score >= t) - 1, next.GetCurrentMedal("NRFS", score));
                Assert.Equal(new[] { -1, 0, 1, 2, 3 }, new long[] { 7999, 8000, 12000, 15000, 17500 }.Select(v => next.GetCurrentMedal("NRFS", v)));
                Assert.Equal(12000, next.GetScoreForNextMedal("NRFS", 8000));
            }
            finally
            {
                game.ReleaseAll();
                game.RestoreSingletons();
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void HighScoreExchangeRunsAgainstTheNetStandIn()
        {
            Guide.SimulateTrialMode = false;
            HighscoreComponent scores = HighscoreComponent.Instance;
            string[] events = GameDriver.Field<string[]>(scores, "eventList");
            Func<string> tables = () => string.Join(";", events.Select(e => string.Join(",", scores.GetGlobalHighscores(e).Select(h => h.Gamer + h.Score))));
            Func<object> session = () => GameDriver.Field<object>(scores, "session_");
            IList<SignedInGamer> signedIn = (IList<SignedInGamer>)typeof(System.Collections.ObjectModel.ReadOnlyCollection<SignedInGamer>)
                .GetProperty("Items", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Gamer.SignedInGamers);
            try
            {
                // The main menu lets the high scores run three seconds after it opened.
                Assert.True(Until(() => scores.Enabled, 4));
                string before = tables();

                // Nobody signed in: nobody to take part, the exchange waits and tries again.
                Assert.False(Until(() => session() != null, 20));
                Assert.True(scores.Enabled);

                // Signed in, as the Guide would sign a gamer in (the stand-in never does): a search
                // finds no session, so the component hosts one of its own, which nobody joins; it
                // leaves again after its quiet time, and keeps running.
                signedIn.Add((SignedInGamer)Activator.CreateInstance(typeof(SignedInGamer), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null, new object[] { "Thermal Rider", PlayerIndex.One, false, true }, null));
                Assert.True(Until(() => session() != null, 20));
                Microsoft.Xna.Framework.Net.NetworkSession hosted = (Microsoft.Xna.Framework.Net.NetworkSession)session();
                Assert.True(hosted.IsHost);
                Assert.Empty(hosted.RemoteGamers);
                Assert.True(Until(() => session() == null, 90));
                Assert.True(scores.Enabled);

                // The scores stayed this machine's.
                Assert.Equal(before, tables());
            }
            finally
            {
                signedIn.Clear();
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
