/*
 * Tests for high scores in two groups. HighscoreTests checks a single Highscore: the line Encode
 * writes and Decode reads back, which lines Decode rejects, the sort order, and a hash that
 * depends only on content. HighscoreComponentTests builds a HighscoreComponent or
 * GhostHighscoreComponent with medal thresholds for NRRR and DEWR. It checks ranking, the next
 * score to beat, medals and the change event. Last, it saves settings, a score and its ghost
 * through StorageManager to a temporary folder, then loads them again with a second component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// A score's line in the scores file and its place in a table.
    /// </summary>
    public class HighscoreTests
    {
        static Highscore Score(string gamer, long score, string eventName = "NRRR")
        {
            return new Highscore() { Gamer = gamer, Score = score, EventName = eventName };
        }

        /// <summary>
        /// The three scores include a name with a space, a zero score and a score near
        /// long.MaxValue. Each Encode must end its own line for ReadLine to split them apart.
        /// </summary>
        [Fact]
        public void EncodedScoresReadBackLineByLine()
        {
            // StorageManager writes each Encode() with Write and reads the file with ReadLine.
            Highscore[] scores = { Score("Player 1", 38147), Score("sky drifter", 0, "DEWR"), Score("Thermal77", long.MaxValue - 1) };
            StringWriter file = new StringWriter();
            foreach (Highscore score in scores)
                file.Write(score.Encode());

            StringReader reader = new StringReader(file.ToString());
            foreach (Highscore expected in scores)
            {
                Highscore read = new Highscore();
                // Rank is not stored in the line, so a decoded score always has rank -1.
                Assert.True(read.Decode(reader.ReadLine()));
                Assert.Equal(expected.EventName, read.EventName);
                Assert.Equal(expected.Gamer, read.Gamer);
                Assert.Equal(expected.Score, read.Score);
                Assert.Equal(-1, read.Rank);
            }
            // After the third line nothing is left, not even an empty line.
            Assert.Null(reader.ReadLine());
        }

        /// <summary>
        /// The bad lines are: empty, a line with no tabs, one missing the score, one with a word
        /// where the score should be, and one with an empty event name.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("not a score")]
        [InlineData("NRRR\tPlayer 1")]
        [InlineData("NRRR\tPlayer 1\tlots")]
        [InlineData("\tPlayer 1\t12")]
        public void BadLinesAreNotScores(string line)
        {
            Highscore score = Score("Player 1", 5);
            Assert.False(score.Decode(line));
            // A failed Decode leaves the score's existing values untouched, so 5 stays.
            Assert.Equal(5, score.Score);
        }

        [Fact]
        public void SortingPutsTheBestFirst()
        {
            List<Highscore> table = new List<Highscore> { Score("b", 10), Score("c", 30), Score("a", 10), Score("d", 20) };
            table.Sort();

            // The highest score comes first. The two 10s are in name order, "a" before "b",
            // whatever order they were added in.
            Assert.Equal(new[] { "c", "d", "a", "b" }, table.ConvertAll(s => s.Gamer));
        }

        [Fact]
        public void CheapHashIsFixedByContent()
        {
            Highscore score = Score("Player 1", 38147);

            // A clone hashes the same, and a score just one point higher hashes differently.
            Assert.Equal(score.GetCheapHashCode(), score.Clone().GetCheapHashCode());
            Assert.NotEqual(score.GetCheapHashCode(), Score("Player 1", 38148).GetCheapHashCode());
            // The same number on every machine and run, unlike string.GetHashCode.
            Assert.Equal(-1370689191, score.GetCheapHashCode());
        }
    }

    /// <summary>
    /// High-score tables, medals and their storage through HighscoreComponent.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class HighscoreComponentTests
    {
        const string Event = "NRRR";
        readonly Game game;

        public HighscoreComponentTests(GameDriver fixture)
        {
            game = fixture.Game;
            // GamerManager is reset to pad One, so player 0 records scores as "Player 1".
            GamerManager.CreateInstance(PlayerIndex.One);
        }

        /// <summary>
        /// NRRR's medal thresholds are 100 to 400 and DEWR's are 10 to 40. The defaults, when
        /// given, only fill NRRR.
        /// </summary>
        HighscoreComponent CreateComponent(List<Highscore> defaults)
        {
            Dictionary<string, List<int>> medals = new Dictionary<string, List<int>>();
            medals[Event] = new List<int> { 100, 200, 300, 400 };
            medals["DEWR"] = new List<int> { 10, 20, 30, 40 };
            return new HighscoreComponent(game, NetworkSessionType.PlayerMatch, new NetworkSessionProperties(),
                new string[] { Event, "DEWR" }, medals, defaults, 0, long.MaxValue - 1);
        }

        /// <summary>
        /// The ghost component takes one more null argument and knows only NRRR.
        /// </summary>
        GhostHighscoreComponent CreateGhostComponent()
        {
            Dictionary<string, List<int>> medals = new Dictionary<string, List<int>>();
            medals[Event] = new List<int> { 100, 200, 300, 400 };
            return new GhostHighscoreComponent(game, NetworkSessionType.PlayerMatch, new NetworkSessionProperties(),
                new string[] { Event }, medals, null, null, 0, long.MaxValue - 1);
        }

        static Highscore Default(string gamer, long score)
        {
            // Default scores are global only, never local.
            return new Highscore() { Rank = -1, Gamer = gamer, Score = score, EventName = Event, IsLocal = false, IsGlobal = true };
        }

        [Fact]
        public void TableIsRankedBestFirstWithOneEntryPerGamer()
        {
            HighscoreComponent scores = CreateComponent(new List<Highscore> { Default("Pilot 1", 300), Default("Thermal77", 500) });

            // Player 1's first score of 400 enters both the local and the global tables.
            Assert.Equal(HighscoreComponent.ScoreAdded.LocalScoreAdded | HighscoreComponent.ScoreAdded.GlobalScoreAdded,
                scores.SetNewScore(0, 400, Event));
            // 350 is below Player 1's own 400, so it adds nothing: each gamer has only one row.
            Assert.Equal(HighscoreComponent.ScoreAdded.NoScoreAdded, scores.SetNewScore(0, 350, Event));

            List<Highscore> table = scores.GetGlobalHighscores(Event);
            Assert.Equal(new[] { "Thermal77", "Player 1", "Pilot 1" }, table.ConvertAll(s => s.Gamer));
            // Ranks are numbered from 1 in table order.
            Assert.Equal(new[] { 1, 2, 3 }, table.ConvertAll(s => s.Rank));

            // 600 replaces Player 1's 400 instead of adding a second row, and moves Player 1 to
            // the top.
            scores.SetNewScore(0, 600, Event);
            table = scores.GetGlobalHighscores(Event);
            Assert.Equal(new[] { "Player 1", "Thermal77", "Pilot 1" }, table.ConvertAll(s => s.Gamer));
            Assert.Equal(600, table[0].Score);

            // The local table holds only Player 1's own score, and DEWR had no defaults.
            Assert.Single(scores.GetLocalHighscores(Event));
            Assert.Empty(scores.GetGlobalHighscores("DEWR"));
        }

        [Fact]
        public void PlayerScoreAndNextScoreToBeat()
        {
            HighscoreComponent scores = CreateComponent(new List<Highscore> { Default("Pilot 1", 300), Default("Thermal77", 500) });

            // With no score yet, a placeholder with score 0 and rank -1 comes back instead of
            // null.
            Highscore none = scores.GetPlayerScore(Event, 0);
            Assert.Equal(0, none.Score);
            Assert.Equal(-1, none.Rank);
            // The next score to beat is the lowest one above the given score: above 0 that is
            // Pilot 1's 300, not Thermal77's 500.
            Assert.Equal("Pilot 1", scores.GetNextGlobal(Event, 0).Gamer);

            scores.SetNewScore(0, 400, Event);

            Assert.Equal(400, scores.GetPlayerScore(Event, 0).Score);
            Assert.Equal("Thermal77", scores.GetNextGlobal(Event, 400).Gamer);
            // Nothing is above 500, and the local table has nothing above 400, so both calls give
            // null.
            Assert.Null(scores.GetNextGlobal(Event, 500));
            Assert.Null(scores.GetNextLocal(Event, 400));
        }

        [Fact]
        public void MedalsFollowTheEventsThresholds()
        {
            HighscoreComponent scores = CreateComponent(null);

            // The medal is the index of the highest threshold reached: 99 reaches none, which
            // gives -1; 250 reaches 200, which gives 1; 1000 reaches all four, which gives 3.
            Assert.Equal(-1, scores.GetCurrentMedal(Event, 99));
            Assert.Equal(0, scores.GetCurrentMedal(Event, 100));
            Assert.Equal(1, scores.GetCurrentMedal(Event, 250));
            Assert.Equal(3, scores.GetCurrentMedal(Event, 1000));
            Assert.Equal(1, scores.GetCurrentMedal("DEWR", 25));

            // The next medal is the first threshold above the score: 0 gives 100 and 250 gives
            // 300. At 400 no threshold is higher, so the result is -1.
            Assert.Equal(100, scores.GetScoreForNextMedal(Event, 0));
            Assert.Equal(300, scores.GetScoreForNextMedal(Event, 250));
            Assert.Equal(-1, scores.GetScoreForNextMedal(Event, 400));
        }

        [Fact]
        public void NewScoreRaisesHighscoresChanged()
        {
            HighscoreComponent scores = CreateComponent(null);
            scores.GetGlobalHighscores(Event);
            int changes = 0;
            scores.HighscoresChanged += delegate { changes++; };

            scores.SetNewScore(0, 120, Event);
            scores.GetGlobalHighscores(Event);
            scores.GetGlobalHighscores(Event);

            // The event fires once for the new score and not again for the two reads after it.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void SettingsScoresAndGhostsAreSavedAndLoadedAtTheNextStart()
        {
            // A new folder for each run. The checks below find the files in it because
            // StorageManager is pointed there through AVAGLIDE_SAVE_DIR.
            string saveFolder = Path.Combine(Path.GetTempPath(), "avaglide-scores-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("AVAGLIDE_SAVE_DIR", saveFolder);
            try
            {
                GameComponentCollection components = new GameComponentCollection();
                // StorageManager adds itself as a component, and updating it once finishes the
                // device prompt.
                StorageManager.CreateInstance(components);
                StorageManager.Instance.Initialise("AvaGlide2 Storage");
                StorageManager.Instance.PromptForDevice(PlayerIndex.One);
                ((IUpdateable)components[0]).Update(new GameTime());
                Assert.True(StorageManager.Instance.HasValidStorageDevice);

                StorageManager.Instance.Settings.musicVolume = Volume.LOW;
                StorageManager.Instance.SaveSettings();
                byte[] ghost = { 1, 2, 3, 5, 8, 13 };
                GhostHighscoreComponent first = CreateGhostComponent();
                first.SetNewScore(0, 1234, Event, ghost);
                // GameExiting is what writes the score and its ghost to the files checked below.
                first.GameExiting();

                // The storage device's files hold the settings, the score and its ghost...
                string container = Path.Combine(saveFolder, "AvaGlide2 Storage");
                using (FileStream file = File.OpenRead(Path.Combine(container, "settings.xml")))
                    Assert.Equal(Volume.LOW, ((SavedSettings)new XmlSerializer(typeof(SavedSettings)).Deserialize(file)).musicVolume);
                Highscore line = new Highscore();
                // local_scores.dat holds exactly one encoded score line.
                Assert.True(line.Decode(File.ReadLines(Path.Combine(container, "local_scores.dat")).Single()));
                Assert.Equal("Player 1", line.Gamer);
                Assert.Equal(1234, line.Score);
                // local_ghosts.dat is read back through Ghost, with its score and the compressed
                // bytes as they were given.
                Ghost saved = new Ghost(File.OpenRead(Path.Combine(container, "local_ghosts.dat")));
                Assert.Equal(1234, saved.Score);
                Assert.Equal(ghost, saved.CompressedGhost);

                // ...which the next start reads.
                GhostHighscoreComponent next = CreateGhostComponent();
                next.GameExiting();

                Highscore local = Assert.Single(next.GetLocalHighscores(Event));
                Assert.Equal("Player 1", local.Gamer);
                Assert.Equal(1234, local.Score);
                // The loaded local score also shows in the global table.
                Assert.Equal(1234, Assert.Single(next.GetGlobalHighscores(Event)).Score);
                Assert.Equal(ghost, next.GetLocalGhost(Event, "Player 1"));
            }
            finally
            {
                // The variable is cleared and the folder deleted even when an assert fails.
                Environment.SetEnvironmentVariable("AVAGLIDE_SAVE_DIR", null);
                if (Directory.Exists(saveFolder))
                    Directory.Delete(saveFolder, true);
            }
        }
    }
}
