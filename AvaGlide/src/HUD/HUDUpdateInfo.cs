/*
 * Carries one frame of game state to the HUD elements, which read fields such as the challenge
 * score, target counts and drawHUD. Init returns it to its starting values, and ClearScores resets
 * only the score fields. The two-slot arrays are indexed by TargetIndicators, and the multiplayer
 * arrays hold four players.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace AvaGlide.HUD
{
    public class HUDUpdateInfo
    {
        /// <summary>
        /// Indices into the target arrays: the next challenge item and a bonus item (a clock).
        /// </summary>
        public enum TargetIndicators
        {
            NEXT_CHALLENGE,
            BONUS1
        }

        // in-game stats
        public float timeElapsed;
        public float timeRemaining;

        // glider stats
        public int gliderAltitudeSea;
        public int gliderAltitudeGround;
        public int gliderSpeed;
        public int terminalSpeed;

        // challenge stats
        public long challengeScore;
        public long trueChallengeScore;
        public long bonusScore;
        public long previousScore;
        public int challengeRingsTotal;
        public int challengeRingsCleared;
        public int challengeStarsCollected;
        public float challengeStarsMultiplier;
        public int challengeTargetsTotal;
        public int challengeTargetsCleared;

        // compass
        public float compassAlpha;
        public float thermalCentreAngle;
        public float thermalIntensity;

        // target stats
        public bool[] targetAvailable = new bool[2];
        public bool[] showNearestTargetInsideCompass = new bool[2];
        public float[] nearestTargetAngle = new float[2];
        public float[] nearestTargetDistance = new float[2];
        public Vector2[] nearestTargetScreenPosition = new Vector2[2];

        // multiplayer stats
        public long[] multiPlayerScores = new long[4];
        public long[] multiPlayerBonusScores = new long[4];
        public string[] multiPlayerNames = new string[4];

        // misc
        public float preGamePauseTime;
        public float spawnMessageSize;
        public string spawnMessage;

        public bool showPostGameScores;
        public bool toggleFlightInfo;
        public bool toggleTargetScores;
        public bool stalling;
        /// <summary>
        /// HUDManager's split-view Update copies this for each player to decide whether that half's
        /// HUD is drawn.
        /// </summary>
        public bool drawHUD;


        public HUDUpdateInfo()
        {
            Init();
        }


        /// <summary>
        /// Init leaves terminalSpeed, trueChallengeScore, thermalCentreAngle, thermalIntensity and
        /// stalling untouched, so their previous values survive a reset.
        /// </summary>
        public void Init()
        {
            timeElapsed = 0;
            timeRemaining = 0;

            gliderAltitudeSea = 0;
            gliderAltitudeGround = 0;
            gliderSpeed = 0;

            challengeRingsCleared = 0;
            challengeRingsTotal = 0;
            challengeScore = 0;
            bonusScore = 0;
            previousScore = 0;
            challengeStarsCollected = 0;
            // Starts at 1, while the other challenge fields start at 0.
            challengeStarsMultiplier = 1;
            challengeTargetsTotal = 0;
            challengeTargetsCleared = 0;

            for (int i = 0; i < 2; i++)
            {
                targetAvailable[i] = false;
                showNearestTargetInsideCompass[i] = false;
                nearestTargetAngle[i] = 0;
                nearestTargetDistance[i] = 0;
                nearestTargetScreenPosition[i] = Vector2.Zero;
            }

            compassAlpha = 0;

            preGamePauseTime = -1;

            spawnMessageSize = 0;
            spawnMessage = null;

            for (int i = 0; i < 4; i++)
            {
                multiPlayerScores[i] = 0;
                multiPlayerBonusScores[i] = 0;
                multiPlayerNames[i] = null;
            }

            // showPostGameScores and drawHUD both default to true, so the HUD is drawn unless the
            // game turns it off.
            showPostGameScores = true;

            toggleFlightInfo = false;
            toggleTargetScores = false;
            drawHUD = true;
        }


        /// <summary>
        /// Unlike Init, this keeps trueChallengeScore, the counts, the names and all non-score
        /// state.
        /// </summary>
        public void ClearScores()
        {
            challengeScore = 0;
            bonusScore = 0;
            previousScore = 0;

            for (int i = 0; i < 4; i++)
            {
                multiPlayerScores[i] = 0;
                multiPlayerBonusScores[i] = 0;
            }
        }
    }

}
