using System;
using System.Collections.Generic;
using System.Linq;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using AvaGlide.Gameplay;
using AvaGlide.HUD;

namespace AvaGlide.Tests
{
    /// <summary>
    /// The runs of the single-player events (jobs 4-8): Ring Rush, Delivery, Collector, ghosts and
    /// the flight itself. The helpers are in SinglePlayerJobTests.cs.
    /// </summary>
    public partial class SinglePlayerJobTests
    {
        [Fact]
        public void RingRush()
        {
            // Nov Ring Rush, the trial's event: the countdown holds the glider at the start.
            List<string> countdown = new List<string>();
            Vector3? start = null;
            Action watchCountdown = () =>
            {
                GameplayScreen screen = game.Find<GameplayScreen>();
                HUDUpdateInfo hud = screen == null ? null : Hud(screen);
                if (hud != null && CurrentChallenge.CurrentState == ChallengeState.PreGame && hud.spawnMessage != null
                    && !countdown.Contains(hud.spawnMessage))
                {
                    countdown.Add(hud.spawnMessage);
                    start = start ?? Glider(screen).Position;
                    Assert.Equal(start, Glider(screen).Position);
                }
            };
            GameplayScreen run = StartRun(0, 0, "Nov Ring Rush", watchCountdown);
            RingRush ringRush = Assert.IsType<RingRush>(CurrentChallenge);
            Glider glider = Glider(run);
            Assert.True(Fly(GameDriver.Seconds(4), () =>
            {
                watchCountdown();
                return State == ChallengeState.InProgress;
            }));
            Assert.Equal(new[] { "3", "2", "1", "Fly!" }, countdown);

            // The pad steers through the rings; each checkpoint but the last adds 10 s.
            RingRushCommon course = GameDriver.Field<RingRushCommon>(ringRush, "rrc");
            int checkpoints = course.checkpointRingIndices.Length;
            Assert.Equal(5, checkpoints);
            int passed = 0;
            Assert.True(Autopilot(glider, () => NextAhead(glider, course.rings.Where(r => r.Visible && r.Active && r.Scale >= 1
                    && r.Index <= course.checkpointRingIndices[Math.Min(course.currentCheckpoint, checkpoints - 1)]).Select(r => r.Position)),
                () =>
                {
                    if (course.currentCheckpoint > passed)
                    {
                        passed = course.currentCheckpoint;
                        if (passed < checkpoints)
                            Assert.Equal(10f, GameDriver.Field<float>(ringRush, "timeAddedBank"), 1f);
                    }
                    return State != ChallengeState.InProgress;
                }, GameDriver.Seconds(90)));
            Assert.Equal(ChallengeState.Completed, State);
            Assert.Equal(15f + 10 * (checkpoints - 1), GameDriver.Field<float>(ringRush, "timeLimit"), 0.01f);

            // The results: score, bonus for the time left, medal; the score is saved.
            long total = GameDriver.Field<long>(ringRush, "challengeScore");
            long bonus = Hud(run).bonusScore;
            Assert.True(total >= checkpoints * 500);
            Assert.Equal((GameDriver.Field<float>(ringRush, "timeLimit") - GameDriver.Field<float>(ringRush, "elapsedTime")) * 250.0, bonus, 1.0);
            HUDPostGame results = GameDriver.Field<HUDPostGame>(ringRush, "hudPostGame");
            Assert.True(GameDriver.Field<HUDBase>(results, "thisRunMedal").Visible);
            string[] medals = { "No Medal", "Bronze Medal", "Silver Medal", "Gold Medal", "Platinum Medal" };
            Assert.Equal(medals[HighscoreComponent.Instance.GetCurrentMedal("NRRR", total + bonus) + 1],
                GameDriver.Field<HUDTitleText>(results, "thisRunMedalName").Text);
            Assert.Equal((total + bonus).ToString("N0"), GameDriver.Field<HUDBaseText>(results, "thisRunScore").Text);

            // A restarts the challenge (the trial shows its upsell); the countdown runs again.
            game.PressButton(Buttons.A);
            ContinuePastUpsell();
            Assert.True(game.RunUntil(() => game.Top is GameplayScreen && State == ChallengeState.PreGame, GameDriver.Seconds(5)));
            Assert.Equal(0, course.currentCheckpoint);
            Assert.True(Fly(GameDriver.Seconds(3), () => State == ChallengeState.InProgress));

            // Out of the run, the score (held back from the tables while flying) is in them.
            game.ReturnToMainMenu();
            Assert.True(HighscoreComponent.Instance.GetPlayerScore("NRRR", 0).Score >= total + bonus);

            // Int Ring Rush (bought): one checkpoint, then the clock runs out.
            Purchased(() =>
            {
                run = StartRun(0, 0, "Int Ring Rush");
                ringRush = (RingRush)CurrentChallenge;
                course = GameDriver.Field<RingRushCommon>(ringRush, "rrc");
                glider = Glider(run);
                Assert.Equal(6, course.checkpointRingIndices.Length);
                Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
                Assert.True(Autopilot(glider, () => course.CurrentCheckpointPosition, () => course.currentCheckpoint == 1, GameDriver.Seconds(20)));
                Assert.True(Autopilot(glider, () => course.CurrentCheckpointPosition + new Vector3(250, 0, 0), () => State != ChallengeState.InProgress, GameDriver.Seconds(40)));
                Assert.Equal(ChallengeState.Failed, State);
                Assert.Equal(25f, GameDriver.Field<float>(ringRush, "elapsedTime"), 0.1f);
                results = GameDriver.Field<HUDPostGame>(ringRush, "hudPostGame");
                Assert.Equal("   -   ", GameDriver.Field<HUDTitleText[]>(results, "bonusScores")[0].Text);
                long score = GameDriver.Field<long>(ringRush, "challengeScore");
                Assert.True(score >= 500);
                Assert.Equal(score.ToString("N0"), GameDriver.Field<HUDTitleText[]>(results, "challengeScores")[0].Text);
            });
        }

        [Fact]
        public void Delivery()
        {
            Purchased(() =>
            {
                GameplayScreen run = StartRun(0, 0, "Delivery");
                Delivery delivery = Assert.IsType<Delivery>(CurrentChallenge);
                Glider glider = Glider(run);
                CrateManager crates = GameDriver.Field<CrateManager>(delivery, "cm");
                List<Crate> crateList = GameDriver.Field<List<Crate>>(crates, "crates");
                Func<Crate> carried = () => crateList.SingleOrDefault(c => c.AttachedToGlider);
                Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));

                // A crate hangs under the glider.
                Fly(10);
                Vector3 crate = carried().Position * AvaGlide.INV_COLLISION_SCALE;
                Assert.InRange(Vector3.Distance(crate, glider.Position), 1, 10);
                Assert.True(Vector3.Dot(crate - glider.Position, glider.Up) < 0);

                // A clock gives 30 s.
                List<Clock> clocks = GameDriver.Field<List<Clock>>(GameDriver.Field<ClockCollection>(delivery, "clocks"), "clocks");
                Clock clock = clocks.OrderBy(c => Vector3.Distance(c.Position, glider.Position)).First();
                Place(glider, clock.Position - 200 * Vector3.UnitZ, Vector3.UnitZ, 100);
                Assert.True(Autopilot(glider, () => clock.Position, () => clock.Scale < 1, GameDriver.Seconds(5)));
                Assert.Equal(30f, GameDriver.Field<float>(delivery, "timeAddedBank"), 1f);

                // Over a platform, pad A lets the crate go; it lands and is scored by its distance
                // from the centre.
                DeliveryCommon common = GameDriver.Field<DeliveryCommon>(delivery, "dc");
                Platform platform = GameDriver.Field<List<Platform>>(common, "platforms")[0];
                Place(glider, platform.Position + new Vector3(0, 40, -55), Vector3.UnitZ, 100);
                Crate released = carried();
                game.PressButton(Buttons.A);
                Assert.False(released.AttachedToGlider);
                Place(glider, platform.Position + new Vector3(0, 400, -300), Vector3.UnitZ, 100);

                // The trigger zooms the camera onto the falling crate.
                game.HoldTriggers(0, 1);
                Fly(5);
                Assert.IsType<ZoomCamera>(CameraManager.Instance.CurrentCamera);
                game.HoldTriggers(0, 0);

                Assert.True(Fly(GameDriver.Seconds(10), () => crates.CratesDeliveredCount == 1));
                Assert.True(platform.ReceivedCrate);
                Assert.True(released.Delivered);
                long scored = GameDriver.Field<long>(delivery, "challengeScore") + GameDriver.Field<long>(delivery, "challengeScoreBank");
                Vector3 landed = released.Position * AvaGlide.INV_COLLISION_SCALE;
                float portion = new Vector2(landed.X - platform.Position.X, landed.Z - platform.Position.Z).Length() / GameDriver.Field<float>(platform, "radius");
                Assert.InRange(scored, portion <= 0.16f ? 3000 : 50, 4000);

                // A new crate is hung under the glider.
                Assert.True(Fly(GameDriver.Seconds(3), () => carried() != null && carried() != released));
            });
        }

        [Fact]
        public void Collector()
        {
            Purchased(() =>
            {
                GameplayScreen run = StartRun(0, 0, "Collector");
                Collector collector = Assert.IsType<Collector>(CurrentChallenge);
                Glider glider = Glider(run);
                CollectorCommon common = GameDriver.Field<CollectorCommon>(collector, "cc");
                Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
                Func<long> banked = () => GameDriver.Field<long>(collector, "challengeScore") + GameDriver.Field<long>(collector, "challengeScoreBank");

                // Gold, silver and bronze stars: each scores its value times the multiplier, which
                // rises with every star.
                List<Star> stars = GameDriver.Field<List<Star>>(common, "stars");
                Func<Star, bool> firstFromTheLeft = s => !stars.Any(o => o != s && Math.Abs(o.Position.Z - s.Position.Z) < 30 && o.Position.X < s.Position.X);
                Star[] targets = { stars.First(s => s.ScoreValue == 1000), stars.First(s => s.ScoreValue == 200), stars.Last(s => s.ScoreValue == 50 && firstFromTheLeft(s)) };
                float multiplier = 1;
                long expected = 0;
                foreach (Star star in targets)
                {
                    // Flying across the course onto it.
                    Place(glider, star.Position - 150 * Vector3.UnitX, Vector3.UnitX, 100);
                    Assert.True(Autopilot(glider, () => star.Position, () => star.Scale < 1, GameDriver.Seconds(4)));
                    expected += (long)Math.Round(star.ScoreValue * multiplier);
                    multiplier += 0.02f;
                    Assert.Equal(expected, banked());
                    Assert.Equal(multiplier, GameDriver.Field<float>(collector, "multiplier"), 0.001f);
                }
                Assert.Equal(3, GameDriver.Field<int>(collector, "starsCollectedCount"));
                Assert.Equal(3, Hud(run).challengeStarsCollected);

                // A clock gives 30 s.
                Clock clock = GameDriver.Field<List<Clock>>(GameDriver.Field<ClockCollection>(common, "clocks"), "clocks")[0];
                float limit = GameDriver.Field<float>(collector, "timeLimit");
                Place(glider, clock.Position - 150 * Vector3.UnitZ, Vector3.UnitZ, 100);
                Assert.True(Autopilot(glider, () => clock.Position, () => clock.Scale < 1, GameDriver.Seconds(4)));
                Fly(GameDriver.Seconds(2));
                Assert.Equal(limit + 30, GameDriver.Field<float>(collector, "timeLimit"), 0.01f);
                Assert.Equal(ChallengeState.InProgress, State);
            });
        }

        [Fact]
        public void GhostsAreRecordedChosenAndRaced()
        {
            // A timed run (Nov Ring Rush, the trial's event) records the flight; the finished run
            // saves its score with the ghost.
            GameplayScreen run = StartRun(0, 0, "Nov Ring Rush");
            RingRush ringRush = (RingRush)CurrentChallenge;
            RingRushCommon course = GameDriver.Field<RingRushCommon>(ringRush, "rrc");
            Glider glider = Glider(run);
            Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
            Assert.True(Autopilot(glider, () => course.CurrentCheckpointPosition, () => course.currentCheckpoint == 2, GameDriver.Seconds(30)));
            Assert.InRange(ringRush.Recording.Length, 10, 1000);
            Assert.True(Crash(glider));
            Fly(2);
            Assert.Equal(ChallengeState.Failed, State);
            long runScore = GameDriver.Field<long>(ringRush, "challengeScore");
            GhostRecording recorded = ringRush.Recording;

            // X returns to the menus (past the trial's upsell), where the ghost is in the tables.
            game.PressButton(Buttons.X);
            ContinuePastUpsell();
            EventSelectMenuScreen events = WaitFor<EventSelectMenuScreen>(GameDriver.Seconds(20));
            GhostHighscoreComponent highscores = (GhostHighscoreComponent)HighscoreComponent.Instance;
            byte[] ghost = highscores.GetLocalGhost("NRRR", "Player 1");
            Assert.NotNull(ghost);

            // Challenge info: X opens Choose Ghost; Right shows the local ghosts, Down moves to the
            // player's, Enter takes it.
            ChooseEvent(events, "Nov Ring Rush");
            ChallengeInfoMenuScreen info = WaitFor<ChallengeInfoMenuScreen>();
            game.Press(Keys.Space);
            WaitFor<ChooseGhostScreen>();
            game.Press(Keys.Right);
            List<ScoreWithGhost> ghosts = GameDriver.Field<List<ScoreWithGhost>>(typeof(ChooseGhostScreen), "ghosts");
            for (int i = 0; i < ghosts.Count && ghosts[GameDriver.Field<int>(typeof(ChooseGhostScreen), "selectedGhost")].Score.Gamer != "Player 1"; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            WaitFor<ChallengeInfoMenuScreen>();
            ScoreWithGhost chosen = ChooseGhostScreen.GetChosenGhostWithScoreForEvent("Nov Ring Rush", "Red Rock Ravine");
            Assert.Equal("Player 1", chosen.Score.Gamer);
            Assert.Same(ghost, chosen.Ghost);
            Assert.False(GameDriver.Entries(info).Single(e => e.Text == "Filter").IsAvailable);

            // Start: the run races the ghost, which flies the recorded path.
            try
            {
                game.Select("Start");
                run = WaitForRun();
                GhostGlider rival = GameDriver.Field<GhostGlider>(run, "ghost");
                Assert.NotNull(rival);
                Assert.Same(chosen.Score, GameDriver.Field<Highscore>(GameDriver.Field<HUDTargetScores>(CurrentChallenge, "targetScores"), "nextCompetitorScore"));
                GhostRecording playback = GameDriver.Field<GhostRecording>(rival, "recording");
                Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
                Matrix first = playback.PlaybackTransform;
                Fly(GameDriver.Seconds(2));
                Assert.True(Vector3.Distance(first.Translation, playback.PlaybackTransform.Translation) > 100);
                // Unless an earlier run scored more, the ghost is the flight just recorded.
                if (chosen.Score.Score == runScore)
                    Assert.InRange(playback.Length, recorded.Length - 1, recorded.Length + 1);
            }
            finally
            {
                ChooseGhostScreen.ClearGhost();
            }
        }

        [Fact]
        public void InFlight()
        {
            // The first play of an event shows its How To Play (with the basics on a first play
            // at all); Right pages through it and past its last page starts the game.
            PlayerSavedSettings player = StorageManager.Instance.PlayerSettings[0];
            player.playedMoreThanOnce = 0;
            player.eventsPlayedBitField &= ~(int)ChallengeTypesPlayedFlags.RingRush;
            ChooseEvent(OpenEventSelect(0, 0), "Nov Ring Rush");
            game.Press(Keys.Enter);
            InGameHowToPlayMenuScreen howToPlay = WaitFor<InGameHowToPlayMenuScreen>(GameDriver.Seconds(20));
            Assert.Equal("1/7", GameDriver.Field<string>(howToPlay, "pageOfTotalPages"));
            for (int page = 2; page <= 7; page++)
                game.Press(Keys.Right);
            Assert.Equal("7/7", GameDriver.Field<string>(howToPlay, "pageOfTotalPages"));
            game.Press(Keys.Right);
            GameplayScreen run = WaitFor<GameplayScreen>();
            Glider glider = Glider(run);
            HUDUpdateInfo hud = Hud(run);
            Assert.True(Fly(GameDriver.Seconds(4), () => State == ChallengeState.InProgress));
            Fly(5);

            // HUD panels: speed, altitude, time, rings, target scores and the compass.
            List<HUDBase> panels = GameDriver.Field<List<HUDBase>>(HUDManager.Instance, "hudElements");
            foreach (Type panel in new[] { typeof(HUDSpeed), typeof(HUDTimerRemainingElapsed), typeof(HUDChallengeRingRush), typeof(HUDTargetScores), typeof(HUDCompass) })
                Assert.Contains(panels, p => p.GetType() == panel && p.Visible);
            Assert.InRange(hud.gliderSpeed, 50, 300);
            Assert.True(hud.gliderAltitudeSea > 100 && hud.gliderAltitudeGround > 0);
            Assert.InRange(hud.timeRemaining, 1, 15);
            Assert.Equal(5, hud.challengeRingsTotal);
            game.PressButton(Buttons.Back);
            Assert.False(hud.drawHUD);
            game.PressButton(Buttons.Back);
            Assert.True(hud.drawHUD);

            // The compass (on by the saved setting) points at the next checkpoint; the left
            // trigger toggles it.
            Assert.Equal(2, hud.compassAlpha);
            Assert.True(hud.targetAvailable[0]);
            game.HoldTriggers(1, 0);
            Fly(2);
            game.HoldTriggers(0, 0);
            Fly(2);
            Assert.Equal(0, hud.compassAlpha);
            game.HoldTriggers(1, 0);
            Fly(2);
            game.HoldTriggers(0, 0);
            Assert.Equal(2, hud.compassAlpha);

            // Camera: Y changes to the pilot's view and back; the right stick looks around.
            ChaseCamera[] cameras = GameDriver.Field<ChaseCamera[]>(run, "cameras");
            game.PressButton(Buttons.Y);
            Assert.Same(cameras[1], CameraManager.Instance.CurrentCamera);
            game.PressButton(Buttons.Y);
            Assert.Same(cameras[0], CameraManager.Instance.CurrentCamera);
            Vector3 ahead = cameras[0].Position - glider.Position;
            game.HoldRightStick(new Vector2(1, 0));
            Fly(20);
            Assert.Equal(1, GameDriver.Field<float>(run, "camYawOverride"));
            Assert.True(Vector3.Distance(Vector3.Normalize(ahead), Vector3.Normalize(cameras[0].Position - glider.Position)) > 0.5f);
            game.HoldRightStick(Vector2.Zero);

            // A dive into the ground (60 above it at the middle of the world) crashes the glider
            // once it has scraped along it a while, which fails the run before its time is up; the
            // screen fades to an orbiting camera.
            Place(glider, new Vector3(0, 85, 0), new Vector3(0, -1, 1), 100);
            Assert.True(Crash(glider));
            Assert.True(glider.Position.Y > 1);
            Assert.Equal(ChallengeState.Failed, State);
            Assert.True(GameDriver.Field<float>(CurrentChallenge, "elapsedTime") < GameDriver.Field<float>(CurrentChallenge, "timeLimit"));
            Assert.True(game.RunUntil(() => CameraManager.Instance.CurrentCamera is OrbitCamera, GameDriver.Seconds(5)));

            // A restarts the run (past the trial's upsell).
            game.PressButton(Buttons.A);
            ContinuePastUpsell();
            Assert.True(game.RunUntil(() => game.Top is GameplayScreen && State == ChallengeState.InProgress, GameDriver.Seconds(8)));

            // A thermal lifts the glider.
            Thermal thermal = GameDriver.Field<List<Thermal>>(WorldManager.Instance.World, "thermals")[0];
            Vector3 core = thermal.Position + new Vector3(0, thermal.Height / 2, 0);
            Place(glider, core - thermal.Radius * Vector3.UnitX, Vector3.UnitX, 60);
            Assert.True(Fly(GameDriver.Seconds(2), () => glider.ThermalLift > 0));
            float height = glider.Position.Y;
            Fly(GameDriver.Seconds(1));
            Assert.True(glider.Position.Y > height);
            Assert.True(glider.PortionToThermalCentre < 1 && hud.thermalIntensity > 0);

            // Pulling back slows the glider into a stall.
            game.HoldStick(new Vector2(0, -1));
            Assert.True(Fly(GameDriver.Seconds(8), () => glider.Stalling && hud.stalling));
            game.HoldStick(Vector2.Zero);

            // At the edge of the world the glider turns back towards the middle by itself.
            Vector3 outwards = Vector3.Normalize(new Vector3(1, 0, 1));
            Place(glider, outwards * GameDriver.Field<float>(glider, "worldSize") * 0.33f + new Vector3(0, 900, 0), outwards, 100);
            Fly(1);
            Assert.True(GameDriver.Field<bool>(glider, "nearingEdgeOfWorld"));
            Assert.True(Fly(GameDriver.Seconds(10), () => Vector3.Dot(Vector3.Normalize(new Vector3(glider.Velocity.X, 0, glider.Velocity.Z)), -outwards) > 0.3f));

            // A dive into the sea crashes it too.
            Place(glider, new Vector3(-738, 60, 0), new Vector3(0, -1, 1), 100);
            Assert.True(Crash(glider));
            Assert.Equal(0, glider.Position.Y);
            Assert.Equal(ChallengeState.Failed, State);
            Assert.True(GameDriver.Field<float>(CurrentChallenge, "elapsedTime") < GameDriver.Field<float>(CurrentChallenge, "timeLimit"));
        }
    }
}
