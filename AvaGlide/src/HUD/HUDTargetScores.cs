/*
 * A HUD panel with two lines. The first shows the player's stored score and medal. The second
 * shows a target to beat: a fixed ghost score if one was given; otherwise the lowest higher local,
 * friend or global score, or the next medal's threshold when none of those is lower. The
 * constructor builds both lines, picks the first target and subscribes to HighscoresChanged on the
 * shared HighscoreComponent, so Unload must be called to detach it. After that, Update re-picks
 * the target whenever the live score passes closestNextScore, and the handler or SetPlayerScore
 * refresh both lines.
 */
using Microsoft.Xna.Framework;
using Fentato.Engine;

namespace AvaGlide.HUD  
{
    internal class HUDTargetScores : HUDPanel
    {
        private const string noCompetitor = "No Competitor!";
        private const string dash = "-";

        private Highscore playerScore;
        private Highscore nextCompetitorScore;

        private int player;

        private HUDPanelLine linePlayerScore;
        private HUDPanelLine lineCompetitorScore;

        /// <summary>
        /// The score the live challenge score must exceed before the target is recomputed; -1 means
        /// no further threshold, so Update stops checking. With a ghost competitor
        /// FindNextCompetitor never runs, so this stays at its default 0 and Update only rewrites
        /// the ghost's text.
        /// </summary>
        private long closestNextScore;
        /// <summary>
        /// When true, the target stays fixed to the ghost score and no highscore search is done.
        /// </summary>
        private bool competitorIsGhost;

        /// <summary>
        /// Indexed by the next medal number in FindNextCompetitor; a number outside 0..3 shows
        /// noCompetitor instead.
        /// </summary>
        private static readonly string[] medalText = new string[] { "Bronze Medal", "Silver Medal", "Gold Medal", "Platinum Medal" };

        public HUDTargetScores(Highscore playerScore, int player)
            : this(playerScore, player, null)
        {
        }

        public HUDTargetScores(Highscore playerScore, int player, Highscore ghostScore)
            : this(playerScore, player, ghostScore, ViewportLocation.FullScreen)
        {
        }

        /// <summary>
        /// The fields must be set before Initialize, which reads playerScore and
        /// nextCompetitorScore, and Initialize must run before UpdateCompetitor, which writes into
        /// the lines it creates.
        /// </summary>
        public HUDTargetScores(Highscore playerScore, int player, Highscore ghostScore, ViewportLocation viewLocation)
        {
            this.viewLocation = viewLocation;
            this.playerScore = playerScore;
            this.player = player;

            if (ghostScore != null)
            {
                this.nextCompetitorScore = ghostScore;
                this.competitorIsGhost = true;
            }
            else
            {
                this.nextCompetitorScore = null;
                this.competitorIsGhost = false;
            }

            Initialize();
            UpdateCompetitor(playerScore.Score);

            // The singleton holds this handler and so keeps the panel reachable until Unload runs.
            // Removing a new delegate there still works because delegates compare by target and
            // method.
            HighscoreComponent.Instance.HighscoresChanged += new HighscoresChanged(TargetScores_HighscoresChanged);
        }

        public void Unload()
        {
            HighscoreComponent.Instance.HighscoresChanged -= new HighscoresChanged(TargetScores_HighscoresChanged);
        }

        private void Initialize()
        {
            flipTitleAlignment = true;

            title.Text = "Target Scores";
            titleIcon.Texture = null;

            // Icons are dropped only in cooperative split screen on a viewport 800 pixels wide or
            // less. Their absence narrows the panel and is why every later icon update checks Icon
            // for null.
            bool drawTextureIcons = !(GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative) || HUDManager.Instance.Graphics.Viewport.Width > 800;

            // medalIcons is read at medal + 1, so a medal of -1 maps to slot 0.
            int medalIndex = HighscoreComponent.Instance.GetCurrentMedal(playerScore.EventName, playerScore.Score);
            // Clamping keeps the lookup inside the IntStrings table. Scores past its end show the
            // last entry, and negative scores read entry 0, though a score of 0 or less is shown
            // as a dash here.
            int indexNumber = (int)MathHelper.Clamp(playerScore.Score, 0, StringManager.Instance.IntStrings.Length - 1);

            linePlayerScore = new HUDPanelLine(
                new Rectangle(0, 0, 0, 0), 
                drawTextureIcons ?
                    HUDIcon.medalIcons[medalIndex + 1] : 
                    null, 
                playerScore.Gamer, 
                (playerScore.Score > 0) ? StringManager.Instance.IntStrings[indexNumber] : dash, 
                "");

            lines.Add(linePlayerScore);
            AddElement(linePlayerScore);

            string compScoreTitle = noCompetitor;
            string compScoreResult = dash;
            // -1 selects icon slot 0 when there is no competitor, the same as a score with no
            // medal.
            int compMedalIndex = -1;

            if (nextCompetitorScore != null)
            {
                compScoreTitle = nextCompetitorScore.Gamer;
                indexNumber = (int)MathHelper.Clamp(nextCompetitorScore.Score, 0, StringManager.Instance.IntStrings.Length - 1);
                compScoreResult = StringManager.Instance.IntStrings[indexNumber];
                compMedalIndex = HighscoreComponent.Instance.GetCurrentMedal(nextCompetitorScore.EventName, nextCompetitorScore.Score);
            }

            lineCompetitorScore = new HUDPanelLine(
                new Rectangle(0, 0, 0, 0), 
                drawTextureIcons ?
                    HUDIcon.medalIcons[compMedalIndex + 1] : 
                    null, 
                compScoreTitle, 
                compScoreResult, 
                "");

            lines.Add(lineCompetitorScore);
            AddElement(lineCompetitorScore);

            this.HAlign = HAlignment.Right;
            this.VAlign = VAlignment.Bottom;

            this.collapseDown = true;

            int width = drawTextureIcons ? 240 : 198; 
            SetWidth(width);

            // The panel is aligned bottom-right, so this puts its right edge 5 pixels left of the
            // viewport centre rather than at the safe zone's right edge.
            if (viewLocation == ViewportLocation.TopCenter)
            {
                SetPosition(HUDManager.Instance.Graphics.Viewport.Width / 2 - 5, HUDManager.Instance.SafeZone.Bottom);
            }
            else
            {
                SetPosition(HUDManager.Instance.SafeZone.Right, HUDManager.Instance.SafeZone.Bottom);
            }
        }

        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {
            if (updateInfo.toggleTargetScores)
            {
                ToggleCollapse();
            }

            // update competitor score if the player beats the current one
            if (closestNextScore != -1 && updateInfo.trueChallengeScore > closestNextScore)
            {
                // The -1 check keeps the sentinel from counting as a beatable score. Once the
                // player passes the target, the search restarts from the live score rather than
                // the stored one.
                UpdateCompetitor(updateInfo.trueChallengeScore);
            }

            base.Update(gameTime, updateInfo);
        }

        private void TargetScores_HighscoresChanged(HighscoreComponent sender)
        {
            // Re-reads the stored score for this event and player, then refreshes the title, value
            // and icon the same way Initialize did. The competitor is then recomputed from the
            // stored score, not the live one.
            playerScore = sender.GetPlayerScore(playerScore.EventName, player);
            linePlayerScore.Title.Text = playerScore.Gamer;

            int indexNumber = (int)MathHelper.Clamp(playerScore.Score, 0, StringManager.Instance.IntStrings.Length - 1);
            linePlayerScore.ValueMajor.Text = (playerScore.Score > 0) ? StringManager.Instance.IntStrings[indexNumber] : dash;

            if (linePlayerScore.Icon != null)
            {
                int medalIndex = HighscoreComponent.Instance.GetCurrentMedal(playerScore.EventName, playerScore.Score);
                linePlayerScore.Icon.SourceRect = HUDIcon.TextureSheet.SourceRectangle(HUDIcon.medalIcons[medalIndex + 1]);
            }

            UpdateCompetitor(playerScore.Score);

        }

        /// <summary>
        /// Repeats the HighscoresChanged refresh with a supplied score. player also feeds the
        /// controller lookup for friend scores in FindNextCompetitor.
        /// </summary>
        public void SetPlayerScore(Highscore playerScore, int newPlayer)
        {
            this.playerScore = playerScore;
            this.player = newPlayer;

            linePlayerScore.Title.Text = playerScore.Gamer;

            int indexNumber = (int)MathHelper.Clamp(playerScore.Score, 0, StringManager.Instance.IntStrings.Length - 1);
            linePlayerScore.ValueMajor.Text = (playerScore.Score > 0) ? StringManager.Instance.IntStrings[indexNumber] : dash;

            if (linePlayerScore.Icon != null)
            {
                int medalIndex = HighscoreComponent.Instance.GetCurrentMedal(playerScore.EventName, playerScore.Score);
                linePlayerScore.Icon.SourceRect = HUDIcon.TextureSheet.SourceRectangle(HUDIcon.medalIcons[medalIndex + 1]);
            }

            UpdateCompetitor(playerScore.Score);
        }

        private void UpdateCompetitor(long playersCurrentScore)
        {
            // A ghost is searched past only if it is null, which the constructor never allows, so
            // a ghost target is effectively permanent.
            if (!competitorIsGhost || nextCompetitorScore == null)
            {
                FindNextCompetitor(playersCurrentScore);
            }

            SetNextCompetitorScoreText();
        }

        /// <summary>
        /// The next medal's threshold is the starting candidate, and each of the local, friend and
        /// global scores replaces it only if strictly lower, or if no threshold exists (-1).
        /// Example: threshold 500, local 450, friend 480, global 420. Local takes 450, friend fails
        /// since 480 is not below 450, and global takes 420. The result is closestNextScore = 420
        /// with the global entry as target.
        /// </summary>
        private void FindNextCompetitor(long playersCurrentScore)
        {
            Highscore localScore = HighscoreComponent.Instance.GetNextLocal(
                playerScore.EventName,
                playersCurrentScore);

            Highscore steamScore = HighscoreComponent.Instance.GetNextFriend(
                playerScore.EventName,
                playersCurrentScore,
                GamerManager.Instance.GetPlayerController(player));

            Highscore globalScore = HighscoreComponent.Instance.GetNextGlobal(
                playerScore.EventName,
                playersCurrentScore);

            closestNextScore = HighscoreComponent.Instance.GetScoreForNextMedal(playerScore.EventName, playersCurrentScore);
            int nextMedal = HighscoreComponent.Instance.GetCurrentMedal(playerScore.EventName, playersCurrentScore) + 1;

            // Cleared so that, if no score wins, the medal fallback below writes the line and
            // SetNextCompetitorScoreText leaves it alone.
            nextCompetitorScore = null;

            if (localScore != null)
            {
                if (localScore.Score < closestNextScore || closestNextScore == -1)
                {
                    nextCompetitorScore = localScore;
                    closestNextScore = localScore.Score;
                }
            }

            if (steamScore != null)
            {
                if (steamScore.Score < closestNextScore || closestNextScore == -1)
                {
                    nextCompetitorScore = steamScore;
                    closestNextScore = steamScore.Score;
                }
            }

            if (globalScore != null)
            {
                if (globalScore.Score < closestNextScore || closestNextScore == -1)
                {
                    nextCompetitorScore = globalScore;
                    closestNextScore = globalScore.Score;
                }
            }

            if (nextCompetitorScore == null)
            {
                // A player already holding the top medal (3) gets nextMedal 4 and sees
                // noCompetitor.
                if (nextMedal > medalText.Length - 1 || nextMedal < 0)
                {
                    lineCompetitorScore.Title.Text = noCompetitor;
                    lineCompetitorScore.ValueMajor.Text = dash;

                    if (lineCompetitorScore.Icon != null)
                    {
                        lineCompetitorScore.Icon.SourceRect = HUDIcon.TextureSheet.SourceRectangle(HUDIcon.medalIcons[0]);
                    }
                }
                else
                {
                    lineCompetitorScore.Title.Text = medalText[nextMedal];

                    // closestNextScore still holds the medal threshold here, since no score
                    // replaced it.
                    int indexNumber = (int)MathHelper.Clamp(closestNextScore, 0, StringManager.Instance.IntStrings.Length - 1);
                    lineCompetitorScore.ValueMajor.Text = StringManager.Instance.IntStrings[indexNumber];

                    if (lineCompetitorScore.Icon != null)
                    {
                        lineCompetitorScore.Icon.SourceRect = HUDIcon.TextureSheet.SourceRectangle(HUDIcon.medalIcons[nextMedal + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Only writes when a competitor score exists. The null case was already written by
        /// FindNextCompetitor or Initialize.
        /// </summary>
        private void SetNextCompetitorScoreText()
        {
            if (nextCompetitorScore != null)
            {
                int nmedalIndex = HighscoreComponent.Instance.GetCurrentMedal(nextCompetitorScore.EventName, nextCompetitorScore.Score);

                if (lineCompetitorScore.Icon != null)
                {
                    lineCompetitorScore.Icon.SourceRect = HUDIcon.TextureSheet.SourceRectangle(HUDIcon.medalIcons[nmedalIndex + 1]);
                }

                lineCompetitorScore.Title.Text = nextCompetitorScore.Gamer;

                int indexNumber2 = (int)MathHelper.Clamp(nextCompetitorScore.Score, 0, StringManager.Instance.IntStrings.Length - 1);
                lineCompetitorScore.ValueMajor.Text = StringManager.Instance.IntStrings[indexNumber2];
            }
        }   
    }
}
