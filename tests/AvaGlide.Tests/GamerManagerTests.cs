/*
 * Tests for GamerManager, which tracks who plays, on which pad, and under which name. Each test
 * first calls CreateInstance with the pad that starts the game and then reads Instance.
 * Multiplayer tests then call InitialiseMultiPlayer and SetMultiPlayerControl before checking
 * turns, pads, names and flags. The class is in the GameCollection collection, so xUnit runs it
 * one test at a time alongside the other tests that share that singleton state.
 */
using System.Collections.Generic;

using Fentato.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvaGlide.Tests
{
    /// <summary>
    /// Who plays, on which pad, and under which name. Nobody is signed in, so every player has a
    /// local name.
    /// </summary>
    [Collection(GameCollection.Name)]
    public class GamerManagerTests
    {
        [Fact]
        public void SinglePlayerPlaysUnderOneLocalName()
        {
            // The game starts on pad Two, but the name still comes from the player's slot, so it
            // reads "Player 1".
            GamerManager.CreateInstance(PlayerIndex.Two);
            GamerManager gamers = GamerManager.Instance;

            Assert.True(gamers.SinglePlayer);
            Assert.Equal(1, gamers.NumberOfPlayers);
            Assert.Equal(PlayerIndex.Two, gamers.CurrentPlayerController);
            Assert.Equal("Player 1", gamers.CurrentPlayerName);
            // The scoreboards find the player's rows by the pad's name.
            Assert.Equal(gamers.NameFromPlayer(0), gamers.NameFromPlayer(PlayerIndex.Two));
            // There is no second player in a single-player game, so index 1 gives a null name
            // rather than an error.
            Assert.Null(gamers.NameFromPlayer(1));
            Assert.False(gamers.IsPlayerSignedInToLive(0));
        }

        [Fact]
        public void HotSeatPlayersTakeTurnsOnTheirPads()
        {
            GamerManager.CreateInstance(PlayerIndex.One);
            GamerManager gamers = GamerManager.Instance;
            // Three players take turns on two pads: slots 0 and 2 share pad One. Both flags are
            // false, as for player 0 in the split-screen test, so no player here counts as signed
            // in.
            gamers.InitialiseMultiPlayer(PlayerIndex.One, 3);
            gamers.SetMultiPlayerControl(0, PlayerIndex.One, false, false);
            gamers.SetMultiPlayerControl(1, PlayerIndex.Three, false, false);
            gamers.SetMultiPlayerControl(2, PlayerIndex.One, false, false);

            Assert.False(gamers.SinglePlayer);
            Assert.False(gamers.SplitScreen);
            Assert.Equal(new[] { "Player 1", "Player 2", "Player 3" },
                new[] { gamers.NameFromPlayer(0), gamers.NameFromPlayer(1), gamers.NameFromPlayer(2) });

            // Player 1 is on pad Three, and the next turn goes to slot 2, which is back on pad
            // One.
            gamers.CurrentPlayer = 1;
            Assert.Equal(PlayerIndex.Three, gamers.CurrentPlayerController);
            Assert.Equal(2, gamers.NextPlayer);
            Assert.Equal(PlayerIndex.One, gamers.NextPlayerController);
            // Asking by pad finds pad Three's slot 1, so the name is "Player 2".
            Assert.Equal("Player 2", gamers.NameFromPlayer(PlayerIndex.Three));

            // With three players, the turn after slot 2 wraps round to slot 0.
            gamers.CurrentPlayer = 2;
            Assert.Equal(0, gamers.NextPlayer);
        }

        [Fact]
        public void SettingTheCurrentPlayerAlwaysTellsListeners()
        {
            GamerManager.CreateInstance(PlayerIndex.One);
            GamerManager gamers = GamerManager.Instance;
            gamers.InitialiseMultiPlayer(PlayerIndex.One, 2);
            List<int> current = new List<int>();
            List<int> next = new List<int>();
            gamers.CurrentPlayerChanged += current.Add;
            gamers.NextPlayerChanged += next.Add;

            // Setting the same value twice still raises both events each time. The ++ then moves
            // to 1, and with two players the next player wraps back to 0.
            gamers.CurrentPlayer = 0;
            gamers.CurrentPlayer = 0;
            gamers.CurrentPlayer++;

            Assert.Equal(new[] { 0, 0, 1 }, current);
            Assert.Equal(new[] { 1, 1, 0 }, next);
        }

        [Fact]
        public void SplitScreenCoopKeepsEachPlayersPadAndFlags()
        {
            GamerManager.CreateInstance(PlayerIndex.One);
            GamerManager gamers = GamerManager.Instance;
            // The two extra true arguments turn on SplitScreen and Cooperative, as the asserts
            // below show.
            gamers.InitialiseMultiPlayer(PlayerIndex.One, 2, true, true);
            gamers.SetMultiPlayerControl(0, PlayerIndex.One, false, false);
            gamers.SetMultiPlayerControl(1, PlayerIndex.Four, true, true);
            gamers.CurrentPlayer = 0;

            Assert.True(gamers.SplitScreen);
            Assert.True(gamers.Cooperative);
            Assert.Equal(PlayerIndex.Four, gamers.NextPlayerController);
            Assert.Equal(PlayerIndex.Four, gamers.GetPlayerController(1));
            Assert.True(gamers.NextPlayerSignedIn);
            Assert.False(gamers.CurrentPlayerSignedIn);
            Assert.True(gamers.IsPlayerSignedInToLive(1));
            Assert.False(gamers.IsPlayerSignedInToLive(0));
            // The coop name joins each player's name with " & ".
            Assert.Equal("Player 1 & Player 2", gamers.CoopName());
        }

        [Fact]
        public void EachPlayersScoreIsKeptUnderTheirName()
        {
            GamerManager.CreateInstance(PlayerIndex.One);
            GamerManager.Instance.InitialiseMultiPlayer(PlayerIndex.One, 2);
            Dictionary<string, List<int>> medals = new Dictionary<string, List<int>>();
            medals["NRRR"] = new List<int> { 1, 2, 3, 4 };
            // The component is built with no game and no default scores. NRRR has four medal
            // thresholds.
            HighscoreComponent scores = new HighscoreComponent(null, Microsoft.Xna.Framework.Net.NetworkSessionType.PlayerMatch,
                new Microsoft.Xna.Framework.Net.NetworkSessionProperties(), new[] { "NRRR" }, medals, null, 0, 1000);

            scores.SetNewScore(0, 10, "NRRR");
            scores.SetNewScore(1, 20, "NRRR");

            // Scores are kept under player names, best first: Player 2's 20 comes before Player
            // 1's 10.
            Assert.Equal(new[] { "Player 2", "Player 1" }, scores.GetLocalHighscores("NRRR").ConvertAll(s => s.Gamer));
            Assert.Equal(20, scores.GetPlayerScore("NRRR", 1).Score);
        }
    }
}
