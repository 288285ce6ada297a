/*
 * Builds and lays out the end-of-event results panel. It shows a four-row score table (name,
 * score, bonus, total), two boxes comparing this run's score and medal with the previous best, a
 * summary line naming the leader or the tied players, and button prompts to continue, retry or
 * hand over to the next player. LoadContent must fill the static textures before the constructor
 * runs, because the constructor reads the size of the first medal image. The constructor creates
 * every element once at fixed positions, mostly hidden. Show then fills in text, chooses what is
 * visible from the GamerManager player mode and the HUDUpdateInfo data, and moves the prompts into
 * place. Between Show calls the instance remembers the last turn, leader and top score so it can
 * word the summary, and Reset clears that memory.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fentato.Engine;
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayerController = Microsoft.Xna.Framework.PlayerIndex;

namespace AvaGlide.HUD
{
    /// <summary>
    /// A HUD group whose children are all created in the constructor. After that they are only
    /// re-texted, shown, hidden or moved by Show, and Update does no work.
    /// </summary>
    class HUDPostGame : HUDBaseGroup
    {
        /// <summary>
        /// The two run boxes start 97 px below the panel's top edge. The left box sits 12 px in
        /// from the panel's left edge, and each box is 270 by 150 px.
        /// </summary>
        const int RUN_TOP_EDGE = 97;
        const int RUN_BORDER_EDGE = 12;
        const int RUN_BACKGROUND_WIDTH = 270;
        const int RUN_BACKGROUND_HEIGHT = 150;
        /// <summary>
        /// RUN_BORDER is the inner margin for the medal and for the right-aligned score and medal
        /// name. RUN_VERTICAL_BORDER is both the gap from the screen centre to the right box and
        /// the drop of each box title below the box top.
        /// </summary>
        const int RUN_BORDER = 8;
        const int RUN_VERTICAL_BORDER = 6;

        const int MEDAL_WIDTH = 96;
        const int MEDAL_HEIGHT = 96;
        
        const int BUTTON_WIDTH = 48;
        const int BUTTON_HEIGHT = 48;

        /// <summary>
        /// The medal name is placed 150 - 40 = 110 px below the top of its run box.
        /// </summary>
        const int MEDAL_NAME_BOTTOM_OFFSET = 40;

        /// <summary>
        /// Prompt layout spacing used by Show: 64 px between two button-and-message pairs, 8 px
        /// between a button and its text, and buttons raised 6 px above their text line.
        /// </summary>
        const int BUTTON_MESSAGE_HORIZONAL_SEPARATE = 64;
        const int BUTTON_HORIZONTAL_SEPARATE = 8;
        const int BUTTON_VERTICAL_OFFSET = 6;

        const float RUN_BACKGROUND_ALPHA = 0.4f;

        /// <summary>
        /// Indexed in step with medalImages: slot 0 is no medal and slots 1 to 4 run bronze to
        /// platinum. Show indexes both arrays with the medal value plus one.
        /// </summary>
        static readonly string[] medalText = { "No Medal", "Bronze Medal", "Silver Medal", "Gold Medal", "Platinum Medal" };

        /// <summary>
        /// Static textures shared by every instance; they stay null until LoadContent runs.
        /// </summary>
        static Texture2D[] medalImages;
        static Texture2D buttonAImage;
        static Texture2D buttonXImage;

        /// <summary>
        /// Names of everyone whose total equals the highest total, rebuilt on each Show call. A
        /// count above one means a tie.
        /// </summary>
        List<string> tiedPlayers = new List<string>(4);

        HUDPanelBackground background;
        HUDHeadingText title;

        HUDTitleText nameTitle;
        HUDTitleText scoreTitle;
        HUDTitleText bonusTitle;
        HUDTitleText totalTitle;

        /// <summary>
        /// Four parallel arrays, one slot per table row. Slot i shows player i from the
        /// HUDUpdateInfo name and score arrays.
        /// </summary>
        HUDTitleText[] completionNames;
        HUDTitleText[] challengeScores;
        HUDTitleText[] bonusScores;
        HUDTitleText[] totalScores;
        
        HUDBaseGraphic buttonA;
        HUDBaseGraphic buttonX;

        HUDTitleText summaryMessage;
        HUDTitleText continueMessage;
        /// <summary>
        /// These anchors are read right after SetArea in the constructor. Show offsets from them,
        /// so repeated calls do not stack earlier shifts on top of each other.
        /// </summary>
        Vector2 continueMessagePosition;
        HUDTitleText retryMessage;
        Vector2 retryMessagePosition;
        HUDTitleText nextPlayerMessage;
        Vector2 nextPlayerMessagePosition;

        HUDPanelBackground thisRunBackground;
        HUDTitleText thisRunTitle;
        HUDBaseGraphic thisRunMedal;
        
        HUDGiantTextBig thisRunScore;
        HUDTitleText thisRunMedalName;
        
        HUDPanelBackground previousBestBackground;
        HUDTitleText previousBestTitle;
        HUDBaseGraphic previousBestMedal;
        
        HUDGiantTextBig previousBestScore;
        HUDTitleText previousBestMedalName;

        /// <summary>
        /// Memory kept between Show calls in turn-based competitive play, where -1 means no turn
        /// shown yet, no leader or no score. Reset sets all three back to -1.
        /// </summary>
        int previousPlayer;
        int previousWinningPlayer;
        long previousHighestScore;

        public HUDPostGame()
        {
            // The group itself is always visible. Each child's own Visible flag decides what Show
            // reveals.
            Visible = true;

            background = new HUDPanelBackground();
            // The panel is 576 by 260 px, centred horizontally, with its top 110 px above the
            // screen's vertical centre. For example, a 1280 by 720 viewport gives a top-left
            // corner of (352, 250).
            background.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2 - 288, HUDManager.Instance.Graphics.Viewport.Height / 2 - 110, 576, 260));
            AddElement(background);

            title = new HUDHeadingText("Results");
            title.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2, background.Rect.Y, 50, 50));
            title.HAlign = HUDBase.HAlignment.Centered;
            title.VAlign = HUDBase.VAlignment.Bottom;
            title.Color = new Color(255, 222, 0, 255);
            AddElement(title);
            
            // determine column widths
            Vector2 maxScoreSize = HUDBaseText.bodyLargeFont.MeasureString("00000");
            Vector2 maxNameSize = HUDBaseText.bodyLargeFont.MeasureString("WWWWWWWWWWWWWWW");
            Vector2 maxBonusSize = Vector2.Zero;
            // Gap between the right edges of neighbouring score columns, added to one five-digit
            // score width.
            float horizontalSeparation = 30;

            // Determine column locations
            int totalColumnStart = (int)background.Rect.X + 20;
            // Columns span the panel minus a 20 px margin each side. With the 1280-wide example
            // that is 372 to 908.
            int totalColumnEnd = (int)background.Rect.X + (int)background.Rect.Width - 20;

            // The score columns are right-aligned and stepped leftwards from the Total column. If
            // "00000" measures 70 px, Bonus ends at 908 - 100 = 808 and Score ends at 708.
            int bonusColumnEnd = (int)totalColumnEnd - ((int)maxScoreSize.X + (int)horizontalSeparation);
            int challengeColumnEnd = (int)bonusColumnEnd - ((int)maxScoreSize.X + (int)horizontalSeparation);

            // Create column titles
            nameTitle = new HUDTitleText("Player");
            nameTitle.HAlign = HUDBase.HAlignment.Left;
            nameTitle.VAlign = HUDBase.VAlignment.Top;
            nameTitle.Color = new Color(255, 222, 0, 255);
            nameTitle.SetArea(new Rectangle(totalColumnStart,
                                      (int)background.Rect.Y + 15, 
                                      HUDManager.Instance.Graphics.Viewport.Width,
                                      HUDManager.Instance.Graphics.Viewport.Height));
            AddElement(nameTitle);

            scoreTitle = new HUDTitleText("Score");
            scoreTitle.HAlign = HUDBase.HAlignment.Right;
            scoreTitle.VAlign = HUDBase.VAlignment.Top;
            scoreTitle.Color = new Color(255, 222, 0, 255);
            scoreTitle.SetArea(new Rectangle(challengeColumnEnd,
                                                (int)background.Rect.Y + 15,
                                                HUDManager.Instance.Graphics.Viewport.Width,
                                                HUDManager.Instance.Graphics.Viewport.Height));
            AddElement(scoreTitle);
            
            bonusTitle = new HUDTitleText("Bonus");
            bonusTitle.HAlign = HUDBase.HAlignment.Right;
            bonusTitle.VAlign = HUDBase.VAlignment.Top;
            bonusTitle.Color = new Color(255, 222, 0, 255);
            bonusTitle.SetArea(new Rectangle(bonusColumnEnd,
                                                (int)background.Rect.Y + 15,
                                                HUDManager.Instance.Graphics.Viewport.Width,
                                                HUDManager.Instance.Graphics.Viewport.Height));
            AddElement(bonusTitle);

            totalTitle = new HUDTitleText("Total");
            totalTitle.HAlign = HUDBase.HAlignment.Right;
            totalTitle.VAlign = HUDBase.VAlignment.Top;
            totalTitle.Color = new Color(255, 222, 0, 255);
            totalTitle.SetArea(new Rectangle(totalColumnEnd,
                                                (int)background.Rect.Y + 15,
                                                HUDManager.Instance.Graphics.Viewport.Width,
                                                HUDManager.Instance.Graphics.Viewport.Height));
            AddElement(totalTitle);

            
            // The table always has exactly four rows. Show indexes these arrays up to the player
            // count, so that count must not exceed 4.
            completionNames = new HUDTitleText[4];
            challengeScores = new HUDTitleText[4];
            bonusScores = new HUDTitleText[4];
            totalScores = new HUDTitleText[4];

            for (int i = 0; i < 4; i++)
            {
                // Row i sits at panel top + 15 + (i + 1) × (line height - 10). With a 40 px line,
                // the rows fall 45, 75, 105 and 135 px below the panel top.
                completionNames[i] = new HUDTitleText("Player " + (i + 1));
                completionNames[i].Visible = false;
                completionNames[i].HAlign = HUDBase.HAlignment.Left;
                completionNames[i].SetArea(new Rectangle(totalColumnStart,
                                          (int)background.Rect.Y + 15 + (int)((i + 1) * (maxScoreSize.Y - 10)),
                                          HUDManager.Instance.Graphics.Viewport.Width,
                                          HUDManager.Instance.Graphics.Viewport.Height));
                AddElement(completionNames[i]);


                // Placeholder text. Show overwrites it for each used row before making the row
                // visible.
                challengeScores[i] = new HUDTitleText("31500");
                challengeScores[i].Visible = false;
                challengeScores[i].HAlign = HUDBase.HAlignment.Right;
                challengeScores[i].SetArea(new Rectangle(challengeColumnEnd,
                                                         (int)background.Rect.Y + 15 + (int)((i + 1) * (maxScoreSize.Y - 10)),
                                                         HUDManager.Instance.Graphics.Viewport.Width,
                                                         HUDManager.Instance.Graphics.Viewport.Height));
                AddElement(challengeScores[i]);


                bonusScores[i] = new HUDTitleText("1000");
                bonusScores[i].Visible = false;
                bonusScores[i].HAlign = HUDBase.HAlignment.Right;
                bonusScores[i].SetArea(new Rectangle(bonusColumnEnd,
                                                     (int)background.Rect.Y + 15 + (int)((i + 1) * (maxScoreSize.Y - 10)),
                                                     HUDManager.Instance.Graphics.Viewport.Width,
                                                     HUDManager.Instance.Graphics.Viewport.Height));
                AddElement(bonusScores[i]);


                totalScores[i] = new HUDTitleText("32500");
                totalScores[i].Visible = false;
                totalScores[i].HAlign = HUDBase.HAlignment.Right;
                totalScores[i].SetArea(new Rectangle(totalColumnEnd,
                                                     (int)background.Rect.Y + 15 + (int)((i + 1) * (maxScoreSize.Y - 10)),
                                                     HUDManager.Instance.Graphics.Viewport.Width,
                                                     HUDManager.Instance.Graphics.Viewport.Height));
                AddElement(totalScores[i]);
            }

            // Determine where Run "boxes" should be placed
            int newRunStartX = (int)background.StaticGlobalPosition.X + RUN_BORDER_EDGE;
            int newRunStartY = (int)background.StaticGlobalPosition.Y + RUN_TOP_EDGE;
            int oldRunStartX = HUDManager.Instance.Graphics.Viewport.Width / 2 + RUN_VERTICAL_BORDER;
            int oldRunStartY = (int)background.StaticGlobalPosition.Y + RUN_TOP_EDGE;

            
            // This run
            thisRunBackground = new HUDPanelBackground();
            thisRunBackground.SetArea(new Rectangle(newRunStartX, newRunStartY, RUN_BACKGROUND_WIDTH, RUN_BACKGROUND_HEIGHT));
            thisRunBackground.Alpha = RUN_BACKGROUND_ALPHA;
            thisRunBackground.Visible = false;
            AddElement(thisRunBackground);
            
            thisRunTitle = new HUDTitleText("This Run");
            thisRunTitle.Visible = false; 
            thisRunTitle.HAlign = HUDBase.HAlignment.Centered;
            thisRunTitle.Color = new Color(255, 222, 0, 255);
            // Horizontally centred on the box: its start plus half of its 270 px width.
            thisRunTitle.SetArea(new Rectangle((int)(newRunStartX + 270 / 2),
                                                 (int)newRunStartY + RUN_VERTICAL_BORDER,
                                                 200, 100));
            AddElement(thisRunTitle);
            
            // The source rectangle comes from the first medal texture, so LoadContent must already
            // have run. Show later swaps the texture to match the medal earned.
            thisRunMedal = new HUDBaseGraphic(new Rectangle(0, 0, medalImages[0].Width, medalImages[0].Height));
            thisRunMedal.RenderDepth = HUDBase.DrawDepth.Icon;
            // The medal sits in the box's left margin, just below the title.
            thisRunMedal.SetArea(new Rectangle((int)newRunStartX + RUN_BORDER,
                                               (int)newRunStartY + thisRunTitle.Rect.Height + 4,
                                               MEDAL_WIDTH, 
                                               MEDAL_HEIGHT));
            thisRunMedal.Visible = false;
            AddElement(thisRunMedal);
            
            thisRunScore = new HUDGiantTextBig("99,999");
            // The score's right edge is 8 px inside the box's right edge, and it is centred
            // vertically 83 px below the box top.
            thisRunScore.SetArea(new Rectangle((int)newRunStartX + RUN_BACKGROUND_WIDTH - RUN_BORDER, 
                                               (int)newRunStartY + 75 + RUN_BORDER,
                                               200, 200));
            thisRunScore.HAlign = HUDBase.HAlignment.Right;
            thisRunScore.VAlign = HUDBase.VAlignment.Centered;
            thisRunScore.Visible = false;
            AddElement(thisRunScore);

            thisRunMedalName = new HUDTitleText("Platinum");
            thisRunMedalName.Font = HUDBaseText.bodySmallFont; 
            // The medal name is right-aligned with the score and set in the small body font.
            thisRunMedalName.SetArea(new Rectangle((int)newRunStartX + RUN_BACKGROUND_WIDTH - RUN_BORDER,
                                                   (int)newRunStartY + RUN_BACKGROUND_HEIGHT - MEDAL_NAME_BOTTOM_OFFSET,
                                                   200, 200));
            thisRunMedalName.Visible = false;
            thisRunMedalName.HAlign = HUDBase.HAlignment.Right;
            AddElement(thisRunMedalName);

            // Previous best
            previousBestBackground = new HUDPanelBackground();
            previousBestBackground.SetArea(new Rectangle((int)oldRunStartX, 
                                                         (int)oldRunStartY, 
                                                         RUN_BACKGROUND_WIDTH, 
                                                         RUN_BACKGROUND_HEIGHT));
            previousBestBackground.Alpha = RUN_BACKGROUND_ALPHA;
            previousBestBackground.Visible = false; // show only on demand
            AddElement(previousBestBackground);

            previousBestTitle = new HUDTitleText("Previous Best");
            previousBestTitle.Visible = false; // show only on demand
            previousBestTitle.HAlign = HUDBase.HAlignment.Centered;
            previousBestTitle.Color = new Color(255, 222, 0, 255);
            previousBestTitle.SetArea(new Rectangle((int)(oldRunStartX + RUN_BACKGROUND_WIDTH / 2), 
                                                        (int)oldRunStartY + RUN_VERTICAL_BORDER, 
                                                        200, 100));
            AddElement(previousBestTitle);

            // Same layout as the left box, offset to the right box origin.
            previousBestMedal = new HUDBaseGraphic(new Rectangle(0, 0, medalImages[0].Width, medalImages[0].Height));
            previousBestMedal.RenderDepth = HUDBase.DrawDepth.Icon;
            previousBestMedal.SetArea(new Rectangle((int)oldRunStartX + RUN_BORDER,
                                                    (int)oldRunStartY + previousBestTitle.Rect.Height + 4,                                               
                                                    MEDAL_WIDTH, 
                                                    MEDAL_HEIGHT));
            previousBestMedal.Visible = false; // show only on demand
            AddElement(previousBestMedal);

            previousBestScore = new HUDGiantTextBig("99,999");
            previousBestScore.SetArea(new Rectangle((int)oldRunStartX + RUN_BACKGROUND_WIDTH - RUN_BORDER,
                                                    (int)oldRunStartY + 75 + RUN_BORDER,
                                                    200, 200));
            previousBestScore.HAlign = HUDBase.HAlignment.Right;
            previousBestScore.VAlign = HUDBase.VAlignment.Centered;
            previousBestScore.Visible = false; // show only on demand
            AddElement(previousBestScore);

            previousBestMedalName = new HUDTitleText("Platinum");
            previousBestMedalName.Font = HUDBaseText.bodySmallFont;
            previousBestMedalName.SetArea(new Rectangle((int)oldRunStartX + RUN_BACKGROUND_WIDTH - RUN_BORDER,
                                                        (int)oldRunStartY + RUN_BACKGROUND_HEIGHT - MEDAL_NAME_BOTTOM_OFFSET,
                                                        200, 200));
            previousBestMedalName.Visible = false;// show only on demand
            previousBestMedalName.HAlign = HUDBase.HAlignment.Right;
            AddElement(previousBestMedalName);

            // Summary message
            summaryMessage = new HUDTitleText("WWWWWWWWWWWWWWWW, WWWWWWWWWWWWWWWW, WWWWWWWWWWWWWWWW and WWWWWWWWWWWWWWWW tied");
            summaryMessage.HAlign = HUDBase.HAlignment.Centered;
            summaryMessage.VAlign = HUDBase.VAlignment.Top;
            summaryMessage.Color = new Color(255, 222, 0, 255);
            Vector2 tempV = summaryMessage.Font.MeasureString("WWWWWWWWWWWWWWWW, WWWWWWWWWWWWWWWW, WWWWWWWWWWWWWWWW and WWWWWWWWWWWWWWWW tied");
            // Centred on screen, just below the fourth table row.
            summaryMessage.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                                        (int)background.Rect.Y + 15 + (int)(4 * maxScoreSize.Y) + 10,
                                        HUDManager.Instance.Graphics.Viewport.Width,
                                        HUDManager.Instance.Graphics.Viewport.Height));
            summaryMessage.Visible = false;
            AddElement(summaryMessage);

            // Retry message
            retryMessage = new HUDTitleText("Restart Event");
            retryMessage.HAlign = HUDBase.HAlignment.Left;
            retryMessage.VAlign = HUDBase.VAlignment.Top;
            retryMessage.Color = new Color(90, 160, 230);
            Vector2 tempV2 = retryMessage.Font.MeasureString("Restart Event");
            retryMessage.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                                                         background.Rect.Y + background.Rect.Height + 5,
                                                         HUDManager.Instance.Graphics.Viewport.Width,
                                                         HUDManager.Instance.Graphics.Viewport.Height));
            // The anchor is read right after SetArea so Show can recompute the layout from an
            // unmoved position.
            retryMessagePosition = retryMessage.StaticGlobalPosition;
            AddElement(retryMessage);

            // Next player message
            nextPlayerMessage = new HUDTitleText("WWWWWWWWWWWWWWWW Start");
            nextPlayerMessage.HAlign = HUDBase.HAlignment.Left;
            nextPlayerMessage.VAlign = HUDBase.VAlignment.Top;
            nextPlayerMessage.Color = new Color(90, 160, 230);
            Vector2 tempV3 = nextPlayerMessage.Font.MeasureString("WWWWWWWWWWWWWWWW Start");
            nextPlayerMessage.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                                                    background.Rect.Y + background.Rect.Height + 5,
                                                    HUDManager.Instance.Graphics.Viewport.Width,
                                                    HUDManager.Instance.Graphics.Viewport.Height));
            nextPlayerMessagePosition = nextPlayerMessage.StaticGlobalPosition;
            AddElement(nextPlayerMessage);
            
            // Continue message
            continueMessage = new HUDTitleText("Return to Menu");
            continueMessage.HAlign = HUDBase.HAlignment.Left;
            continueMessage.VAlign = HUDBase.VAlignment.Top;
            continueMessage.Color = new Color(90, 160, 230);
            Vector2 tempV4 = continueMessage.Font.MeasureString("Return to Menu");
            continueMessage.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                                                 background.Rect.Y + background.Rect.Height + 5,
                                                 HUDManager.Instance.Graphics.Viewport.Width,
                                                 HUDManager.Instance.Graphics.Viewport.Height));
            continueMessagePosition = continueMessage.StaticGlobalPosition;
            AddElement(continueMessage);

            // Both buttons stay hidden until Show decides which prompts apply.
            buttonA = new HUDBaseGraphic(buttonAImage);
            buttonA.RenderDepth = HUDBase.DrawDepth.Icon;
            buttonA.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                                  background.Rect.Y + background.Rect.Height + 5,
                                  BUTTON_WIDTH, BUTTON_HEIGHT));
            buttonA.Visible = false;
            buttonA.HAlign = HUDBase.HAlignment.Centered;
            AddElement(buttonA);

            buttonX = new HUDBaseGraphic(buttonXImage);
            buttonX.RenderDepth = HUDBase.DrawDepth.Icon;
            buttonX.SetArea(new Rectangle(HUDManager.Instance.Graphics.Viewport.Width / 2,
                      background.Rect.Y + background.Rect.Height + 5,
                      BUTTON_WIDTH, BUTTON_HEIGHT));
            buttonX.Visible = false;
            buttonX.HAlign = HUDBase.HAlignment.Centered;
            AddElement(buttonX);

            HAlign = HUDBase.HAlignment.Left;
            VAlign = HUDBase.VAlignment.Top;
            // The group covers the whole viewport from the top-left corner, while its children
            // keep the absolute positions set above.
            SetArea(new Rectangle(0, 0, HUDManager.Instance.Graphics.Viewport.Width,
                      HUDManager.Instance.Graphics.Viewport.Height));

            // Starts with no remembered turn, leader or score.
            Reset();
        }
       
        /// <summary>
        /// Must run before any HUDPostGame is constructed, because the constructor reads
        /// medalImages[0]. Array slots 0 to 4 match the order of medalText.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            HUDPostGame.medalImages = new Texture2D[5];
            HUDPostGame.medalImages[0] = content.Load<Texture2D>("Textures/Frontend/Medals_None");
            HUDPostGame.medalImages[1] = content.Load<Texture2D>("Textures/Frontend/Medals_Bronze");
            HUDPostGame.medalImages[2] = content.Load<Texture2D>("Textures/Frontend/Medals_Silver");
            HUDPostGame.medalImages[3] = content.Load<Texture2D>("Textures/Frontend/Medals_Gold");
            HUDPostGame.medalImages[4] = content.Load<Texture2D>("Textures/Frontend/Medals_Platinum");
            HUDPostGame.buttonAImage = content.Load<Texture2D>("Textures/Buttons/48/button_a");
            HUDPostGame.buttonXImage = content.Load<Texture2D>("Textures/Buttons/48/button_x");
        }
        
        /// <summary>
        /// Clears the memory used to word the competitive summary. After this, the next Show treats
        /// any positive leading total as a new lead and hides the summary on a non-split-screen
        /// first turn.
        /// </summary>
        public void Reset()
        {
            previousPlayer = -1;
            previousWinningPlayer = -1;
            previousHighestScore = -1;
        }

        /// <summary>
        /// Fills and reveals the results for the current turn, then lays out the prompts. The
        /// HUDUpdateInfo arrays must have entries for every player index used, and
        /// showPostGameScores switches the whole table and its headings on or off.
        /// </summary>
        public void Show(HUDUpdateInfo updateInfo, string shortEventName)
        {
            int winningPlayer = -1;
            long highestScore = -1;

            // Cooperative split-screen is shown as a single row, so only entry 0 is listed.
            int numberOfPlayers = GamerManager.Instance.NumberOfPlayers;
            if (GamerManager.Instance.SplitScreen && GamerManager.Instance.Cooperative)
            {
                numberOfPlayers = 1;
            }

            // Cleared here because the list is filled fresh from this call's totals below.
            tiedPlayers.Clear();
            for (int i = 0; i < numberOfPlayers; i++)
            {
                // Scores use "N0" with the current culture, so thousands separators follow the
                // machine's settings (12345 shows as "12,345" under en-US).
                completionNames[i].Visible = updateInfo.showPostGameScores;
                completionNames[i].Text = updateInfo.multiPlayerNames[i];

                challengeScores[i].Visible = updateInfo.showPostGameScores;
                // A score of zero or less shows a dash instead of a number.
                if (updateInfo.multiPlayerScores[i] > 0)
                {
                    challengeScores[i].Text = updateInfo.multiPlayerScores[i].ToString("N0");
                }
                else
                {
                    challengeScores[i].Text = "   -   ";
                }


                bonusScores[i].Visible = updateInfo.showPostGameScores;
                if (updateInfo.multiPlayerBonusScores[i] > 0)
                {
                    bonusScores[i].Text = updateInfo.multiPlayerBonusScores[i].ToString("N0");
                }
                else
                {
                    bonusScores[i].Text = "   -   ";
                }

                // Each total is score plus bonus; for example, 31500 + 1000 gives 32500.
                long playerTotal = updateInfo.multiPlayerScores[i] + updateInfo.multiPlayerBonusScores[i];
                totalScores[i].Visible = updateInfo.showPostGameScores;
                if (playerTotal > 0)
                {
                    totalScores[i].Text = playerTotal.ToString("N0");
                }
                else
                {
                    totalScores[i].Text = "   -   ";
                }

                // In turn-based play only players up to the current one have finished, so only
                // they can lead; in split-screen everyone counts. The strict greater-than keeps
                // the lowest index when totals are equal.
                if (i <= GamerManager.Instance.CurrentPlayer ||
                    GamerManager.Instance.SplitScreen)
                {
                    if (playerTotal > highestScore)
                    {
                        highestScore = playerTotal;
                        winningPlayer = i;
                    }
                }
            }

            // Tie scan range: players who have played so far, or both players in competitive
            // split-screen.
            int NumberOfPlayersToQuery = GamerManager.Instance.CurrentPlayer + 1;
            if (GamerManager.Instance.SplitScreen &&
                !GamerManager.Instance.Cooperative)
            {
                NumberOfPlayersToQuery = 2;
            }

            for (int i = 0; i < NumberOfPlayersToQuery; i++)
            {
                long playerTotal = updateInfo.multiPlayerScores[i] + updateInfo.multiPlayerBonusScores[i];

                // The leader matches its own total, so a count of one means a sole leader and more
                // than one means a tie.
                if (playerTotal == highestScore)
                {
                    tiedPlayers.Add(updateInfo.multiPlayerNames[i]);
                }
            }

            // Hides rows past the player count, which can be left over from an earlier Show with
            // more players.
            for (int i = numberOfPlayers; i < completionNames.Length; i++)
            {
                completionNames[i].Visible = false;
                challengeScores[i].Visible = false;
                bonusScores[i].Visible = false;
                totalScores[i].Visible = false;
            }

            background.Visible = updateInfo.showPostGameScores;
            title.Visible = updateInfo.showPostGameScores;

            nameTitle.Visible = updateInfo.showPostGameScores;
            scoreTitle.Visible = updateInfo.showPostGameScores;
            bonusTitle.Visible = updateInfo.showPostGameScores;
            totalTitle.Visible = updateInfo.showPostGameScores;
            
            // Single-player and cooperative modes show the this-run and previous-best boxes;
            // competitive modes instead show the summary line.
            if (GamerManager.Instance.SinglePlayer ||
                GamerManager.Instance.Cooperative)
            {
                // Without an event name no medal can be looked up, so both boxes stay as they
                // were.
                if (shortEventName != null)
                {
                    // set up medals and text
                    long thisRunTotalScore = updateInfo.multiPlayerScores[0] + updateInfo.multiPlayerBonusScores[0];
                    // The returned medal value is shifted by one to index medalImages and
                    // medalText. A value of -1 selects "No Medal" and 3 selects "Platinum", so
                    // values outside -1 to 3 would index out of range.
                    int thisRunMedalIndex = (int)HighscoreComponent.Instance.GetCurrentMedal(shortEventName, thisRunTotalScore);
                    int previousBestMedalIndex = (int)HighscoreComponent.Instance.GetCurrentMedal(shortEventName, updateInfo.previousScore);

                    // convert the score to a string with thousand separator
                    NumberFormatInfo nf = new CultureInfo("en-US").NumberFormat;
                    nf.NumberDecimalDigits = 0;
                    
                    if (thisRunTotalScore > 0)
                    {
                        thisRunScore.Text = thisRunTotalScore.ToString("N", nf);
                    }
                    else
                    {
                        thisRunScore.Text = "-";
                    }
                    thisRunMedal.Texture = medalImages[thisRunMedalIndex + 1];
                    thisRunMedalName.Text = medalText[thisRunMedalIndex + 1];

                    thisRunBackground.Visible = true;
                    thisRunTitle.Visible = true;
                    thisRunMedal.Visible = true;
                    thisRunScore.Visible = true;
                    thisRunMedalName.Visible = true;

                    // The previous score gets the same dash-or-number formatting as this run.
                    if (updateInfo.previousScore > 0)
                    {
                        previousBestScore.Text = updateInfo.previousScore.ToString("N", nf);
                    }
                    else
                    {
                        previousBestScore.Text = "-";
                    }
                    previousBestMedal.Texture = medalImages[previousBestMedalIndex + 1];
                    previousBestMedalName.Text = medalText[previousBestMedalIndex + 1];
                    
                    previousBestBackground.Visible = true;
                    previousBestTitle.Visible = true;
                    previousBestMedal.Visible = true;
                    previousBestScore.Visible = true;
                    previousBestMedalName.Visible = true;
                }
            }
            else if (!GamerManager.Instance.SinglePlayer &&
                     !GamerManager.Instance.Cooperative)
            {
                // On the first turn of a turn-based game there is no earlier result to compare
                // with, so the summary stays hidden. The "No score" case below can still reveal
                // it.
                if (previousPlayer == -1 && !GamerManager.Instance.SplitScreen)
                {
                    summaryMessage.Visible = false;
                }
                else
                {
                    summaryMessage.Visible = updateInfo.showPostGameScores;
                }

                // Everyone counted so far totalled zero.
                if (highestScore == 0)
                {
                    summaryMessage.Text = "No score";
                    summaryMessage.Visible = updateInfo.showPostGameScores;
                }
                else if (highestScore > previousHighestScore &&
                         tiedPlayers.Count <= 1)
                {
                    summaryMessage.Text = updateInfo.multiPlayerNames[winningPlayer];
                    summaryMessage.TextBuilder.Append(" has taken the lead");
                    summaryMessage.CalculateSize();

                    previousHighestScore = highestScore;
                    previousWinningPlayer = winningPlayer;
                }
                else if (tiedPlayers.Count > 1)
                {
                    summaryMessage.TextBuilder.Remove(0, summaryMessage.TextBuilder.Length);

                    for (int i = 0; i < tiedPlayers.Count; i++)
                    {
                        summaryMessage.TextBuilder.Append(tiedPlayers[i]);
                        if (i == tiedPlayers.Count - 2)
                        {
                            summaryMessage.TextBuilder.Append(" and ");
                        }
                        else if (i == tiedPlayers.Count - 1)
                        {
                            summaryMessage.TextBuilder.Append(" tied");
                        }
                        else
                        {
                            summaryMessage.TextBuilder.Append(", ");
                        }
                    }

                    summaryMessage.CalculateSize();
                }
                else if (previousWinningPlayer >= 0 &&
                         previousWinningPlayer < GamerManager.Instance.NumberOfPlayers)
                {
                    summaryMessage.Text = updateInfo.multiPlayerNames[previousWinningPlayer];
                    summaryMessage.TextBuilder.Append(" retains the lead");
                    summaryMessage.CalculateSize();
                }

                // On the final turn, or in split-screen, an untied remembered leader replaces
                // whatever message was built above with the winner's congratulation.
                bool onLastPlayer = ((GamerManager.Instance.SplitScreen) ||
                                     (GamerManager.Instance.CurrentPlayer >= GamerManager.Instance.NumberOfPlayers - 1));
                if (onLastPlayer && 
                    previousWinningPlayer >= 0 &&
                    previousWinningPlayer < GamerManager.Instance.NumberOfPlayers &&
                    tiedPlayers.Count <= 1)
                {
                    summaryMessage.Text = "Congratulations ";
                    summaryMessage.TextBuilder.Append(updateInfo.multiPlayerNames[previousWinningPlayer]);
                    summaryMessage.TextBuilder.Append(", you are the winner!");
                    summaryMessage.CalculateSize();
                }
                
                // Recorded so the next Show no longer treats its turn as the first.
                previousPlayer = GamerManager.Instance.CurrentPlayer;
            }

            // After the last turn, or in split-screen, the round is over, so both the continue and
            // retry prompts show.
            if (GamerManager.Instance.SplitScreen ||
                GamerManager.Instance.CurrentPlayer >= GamerManager.Instance.NumberOfPlayers - 1)
            {
                continueMessage.Visible = true;
                nextPlayerMessage.Visible = false;
                retryMessage.Visible = true;
                PlayerController controller = GamerManager.Instance.CurrentPlayerController;
            }
            else
            {
                if (!GamerManager.Instance.SinglePlayer && 
                    !GamerManager.Instance.Cooperative)
                {
                    retryMessage.Visible = false;
                    // Names the next player in turn. CalculateSize runs before the layout below
                    // reads this message's width.
                    nextPlayerMessage.Text = updateInfo.multiPlayerNames[GamerManager.Instance.CurrentPlayer + 1];
                    nextPlayerMessage.TextBuilder.Append(" Start");
                    nextPlayerMessage.CalculateSize();
                    nextPlayerMessage.Visible = true;
                    // Re-read after the text change so the layout below starts from the message's
                    // current position.
                    nextPlayerMessagePosition = nextPlayerMessage.StaticGlobalPosition;

                    PlayerController controller = GamerManager.Instance.NextPlayerController;
                }
                continueMessage.Visible = false;
            }
            
            // totalX is the full row width: each visible message plus a 48 px button and an 8 px
            // gap, plus 64 px between two pairs. A 150 px continue message and a 130 px retry
            // message give (150 + 56) + (130 + 56) + 64 = 456.
            int totalX = 0;
            if (continueMessage.Visible)
            {
                totalX += continueMessage.GetGlobalRectangle().Width + BUTTON_WIDTH + BUTTON_HORIZONTAL_SEPARATE;
            }
            if (nextPlayerMessage.Visible)
            {
                totalX += nextPlayerMessage.GetGlobalRectangle().Width + BUTTON_WIDTH + BUTTON_HORIZONTAL_SEPARATE;
            }
            if (retryMessage.Visible)
            {
                totalX += retryMessage.GetGlobalRectangle().Width + BUTTON_WIDTH + BUTTON_HORIZONTAL_SEPARATE;
            }

            if ((continueMessage.Visible && retryMessage.Visible) ||
                (nextPlayerMessage.Visible && retryMessage.Visible)) 
            {
                totalX += BUTTON_MESSAGE_HORIZONAL_SEPARATE;
            }

            // The X button leads the row. Its X is the anchor minus (totalX / 2 - 24), which is
            // anchor - 204 in the example above, and its message sits 24 + 8 = 32 px further
            // right.
            if (continueMessage.Visible)
            {
                Vector2 newPosition = continueMessagePosition;
                newPosition.X = newPosition.X - ((totalX / 2) - BUTTON_WIDTH / 2);
                buttonX.SetArea(new Rectangle((int)newPosition.X, (int)newPosition.Y - BUTTON_VERTICAL_OFFSET,
                                              buttonA.Rect.Width, buttonA.Rect.Height));
                newPosition.X = newPosition.X + BUTTON_WIDTH / 2 + BUTTON_HORIZONTAL_SEPARATE;
                continueMessage.StaticGlobalPosition = newPosition;
                buttonX.Visible = true;
            }
            else if (nextPlayerMessage.Visible)
            {
                Vector2 newPosition = nextPlayerMessagePosition;
                newPosition.X = newPosition.X - ((totalX / 2) - BUTTON_WIDTH / 2);
                buttonX.SetArea(new Rectangle((int)newPosition.X, (int)newPosition.Y - BUTTON_VERTICAL_OFFSET,
                                              buttonA.Rect.Width, buttonA.Rect.Height));
                newPosition.X = newPosition.X + BUTTON_WIDTH / 2 + BUTTON_HORIZONTAL_SEPARATE;
                nextPlayerMessage.StaticGlobalPosition = newPosition;
                buttonX.Visible = true;
            }
            else
            {
                buttonA.Visible = false;
            }

            // Retry comes second, 64 px past the right edge of the first message, with button A in
            // front of it. With no first message, it starts from the same centred offset instead.
            if (retryMessage.Visible)
            {
                Vector2 newPosition = retryMessagePosition;
                newPosition.X = newPosition.X - ((totalX / 2) - BUTTON_WIDTH / 2);
                
                if (continueMessage.Visible)
                {
                    newPosition.X = continueMessage.GetGlobalRectangle().X + continueMessage.GetGlobalRectangle().Width + BUTTON_MESSAGE_HORIZONAL_SEPARATE;
                }
                else if (nextPlayerMessage.Visible)
                {
                    newPosition.X = nextPlayerMessage.GetGlobalRectangle().X + nextPlayerMessage.GetGlobalRectangle().Width + BUTTON_MESSAGE_HORIZONAL_SEPARATE;
                }

                buttonA.SetArea(new Rectangle((int)newPosition.X, (int)newPosition.Y - BUTTON_VERTICAL_OFFSET,
                                              buttonA.Rect.Width, buttonA.Rect.Height));
                newPosition.X = newPosition.X + BUTTON_WIDTH / 2 + BUTTON_HORIZONTAL_SEPARATE;
                retryMessage.StaticGlobalPosition = newPosition;
                
                buttonA.Visible = true;
            }
            else
            {
                buttonA.Visible = false;
            }
        }

        /// <summary>
        /// There is nothing to animate per frame; all content and layout are set in Show.
        /// </summary>
        public override void Update(GameTime gameTime, HUDUpdateInfo updateInfo)
        {

        }
    }
}
