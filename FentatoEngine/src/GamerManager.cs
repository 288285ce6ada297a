using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Fentato.Engine
{
    /// <summary>
    /// Who is playing: one player, two in split screen (versus or co-op), or up to four taking
    /// turns on one screen (hot-seat). Each player slot has a controller, sign-in flags and a
    /// name. A player not signed in plays under a local name, so their scores are still kept.
    /// </summary>
    public class GamerManager
    {
        #region Singleton

        private static GamerManager instance = null;

        /// <summary>
        /// Null until CreateInstance.
        /// </summary>
        public static GamerManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts as a single player game on the pad that pressed Start.
        /// </summary>
        public static void CreateInstance(PlayerIndex mainPlayer)
        {
            instance = new GamerManager(mainPlayer);
        }

        private GamerManager(PlayerIndex mainPlayer)
        {
            InitialiseSinglePlayer(mainPlayer);
        }

        #endregion

        #region Fields and Properties

        public const int MaxPlayers = 4;

        public delegate void PlayerChanged(int newPlayer);

        /// <summary>
        /// Raised every time CurrentPlayer is set, even to the value it already has.
        /// </summary>
        public event PlayerChanged CurrentPlayerChanged;

        /// <summary>
        /// Raised with the new NextPlayer every time CurrentPlayer is set.
        /// </summary>
        public event PlayerChanged NextPlayerChanged;

        private PlayerIndex[] playerControllers = new PlayerIndex[MaxPlayers];
        private bool[] playerSignedIn = new bool[MaxPlayers];
        private bool[] playerSignedInToLive = new bool[MaxPlayers];

        private int numberOfPlayers;
        public int NumberOfPlayers
        {
            get { return numberOfPlayers; }
        }

        private bool splitScreen;
        public bool SplitScreen
        {
            get { return splitScreen; }
        }

        private bool cooperative;
        public bool Cooperative
        {
            get { return cooperative; }
        }

        public bool SinglePlayer
        {
            get { return numberOfPlayers == 1; }
        }

        private CameraArrangement screenArrangement = CameraArrangement.FullScreen;
        public CameraArrangement ScreenArrangement
        {
            get { return screenArrangement; }
            set { screenArrangement = value; }
        }

        private int currentPlayer;
        /// <summary>
        /// The player whose turn it is, and the first player in split screen. Hot-seat steps it
        /// past the last player to end a round, then sets it back to 0.
        /// </summary>
        public int CurrentPlayer
        {
            get { return currentPlayer; }
            set
            {
                currentPlayer = value;

                if (CurrentPlayerChanged != null)
                    CurrentPlayerChanged(currentPlayer);
                if (NextPlayerChanged != null)
                    NextPlayerChanged(NextPlayer);
            }
        }

        /// <summary>
        /// The player after CurrentPlayer, wrapping to the first: the second player in split
        /// screen, the one whose turn comes next in hot-seat.
        /// </summary>
        public int NextPlayer
        {
            get { return (currentPlayer + 1) % numberOfPlayers; }
        }

        public PlayerIndex CurrentPlayerController
        {
            get { return GetPlayerController(currentPlayer); }
        }

        public PlayerIndex NextPlayerController
        {
            get { return GetPlayerController(NextPlayer); }
        }

        public bool CurrentPlayerSignedIn
        {
            get { return playerSignedIn[currentPlayer % numberOfPlayers]; }
        }

        public bool NextPlayerSignedIn
        {
            get { return playerSignedIn[NextPlayer]; }
        }

        public string CurrentPlayerName
        {
            get { return NameFromPlayer(currentPlayer); }
        }

        #endregion

        #region Initialisation

        public void InitialiseSinglePlayer(PlayerIndex player)
        {
            InitialiseMultiPlayer(player, 1, false, false);

            SignedInGamer gamer = SignedInGamerOn(player);
            playerSignedIn[0] = gamer != null;
            playerSignedInToLive[0] = gamer != null && gamer.IsSignedInToLive;
        }

        /// <summary>
        /// Hot-seat: the players take turns on one screen.
        /// </summary>
        public void InitialiseMultiPlayer(PlayerIndex primaryPlayer, int players)
        {
            InitialiseMultiPlayer(primaryPlayer, players, false, false);
        }

        /// <summary>
        /// Every slot starts on the primary player's pad, not signed in, until
        /// SetMultiPlayerControl gives it its own.
        /// </summary>
        public void InitialiseMultiPlayer(PlayerIndex primaryPlayer, int players, bool splitScreen, bool cooperative)
        {
            numberOfPlayers = players;
            this.splitScreen = splitScreen;
            this.cooperative = cooperative;
            currentPlayer = 0;

            for (int i = 0; i < MaxPlayers; ++i)
            {
                playerControllers[i] = primaryPlayer;
                playerSignedIn[i] = false;
                playerSignedInToLive[i] = false;
            }
        }

        public void SetMultiPlayerControl(int player, PlayerIndex controller, bool signedIn, bool signedInToLive)
        {
            playerControllers[player] = controller;
            playerSignedIn[player] = signedIn;
            playerSignedInToLive[player] = signedInToLive;
        }

        #endregion

        #region Players

        /// <summary>
        /// The pad a player uses. Numbers past the last player wrap round.
        /// </summary>
        public PlayerIndex GetPlayerController(int player)
        {
            return playerControllers[player % numberOfPlayers];
        }

        public bool IsPlayerSignedInToLive(int player)
        {
            return player >= 0 && player < numberOfPlayers && playerSignedInToLive[player];
        }

        /// <summary>
        /// A player's gamertag when signed in, else their local name. Null for a number that is
        /// no player.
        /// </summary>
        public string NameFromPlayer(int player)
        {
            if (player < 0 || player >= numberOfPlayers)
                return null;

            if (playerSignedIn[player])
            {
                SignedInGamer gamer = SignedInGamerOn(playerControllers[player]);
                if (gamer != null)
                    return gamer.Gamertag;
            }

            return "Player " + (player + 1);
        }

        /// <summary>
        /// The name of whoever holds a pad: the gamertag signed in on it, else the name of the
        /// first player using it, else a local name for the pad.
        /// </summary>
        public string NameFromPlayer(PlayerIndex controller)
        {
            SignedInGamer gamer = SignedInGamerOn(controller);
            if (gamer != null)
                return gamer.Gamertag;

            for (int i = 0; i < numberOfPlayers; ++i)
            {
                if (playerControllers[i] == controller)
                    return NameFromPlayer(i);
            }

            return "Player " + ((int)controller + 1);
        }

        /// <summary>
        /// The name a co-op team posts its shared score under.
        /// </summary>
        public string CoopName()
        {
            return NameFromPlayer(currentPlayer) + " & " + NameFromPlayer(NextPlayer);
        }

        private static SignedInGamer SignedInGamerOn(PlayerIndex controller)
        {
            for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[i];
                if (gamer.PlayerIndex == controller)
                    return gamer;
            }
            return null;
        }

        #endregion
    }
}
