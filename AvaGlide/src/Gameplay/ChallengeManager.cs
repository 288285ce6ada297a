/*
 * Holds the fixed catalogue of glider challenges: which names exist, which play modes each allows,
 * and their display names, short codes, loading-screen hints and gameplay tips. It also keeps the
 * currently selected challenge and the item-locator model for the current world and challenge. One
 * instance is created in a static field and shared through Instance, and the private constructor
 * fills every lookup dictionary. GetHintsAndTips turns a challenge name into four strings, and
 * UpdateGameItemLocators reloads the locator model only when the world or challenge changes. The
 * getters hand out the live arrays and dictionaries, so a change made by one caller is seen by
 * every user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Jitter;
using Fentato.Engine;
using Jitter.Collision;
using Jitter.LinearMath;
using Jitter.Dynamics;

namespace AvaGlide.Gameplay
{
    class ChallengeManager
    {
        #region Singleton pattern

        /// <summary>
        /// Created by a static initializer, so the constructor's tables are filled before any
        /// caller can read Instance.
        /// </summary>
        static readonly ChallengeManager instance = new ChallengeManager();
        
        public static ChallengeManager Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// The four bool arrays below are read by position in this list, so inserting or reordering
        /// a name here needs the same change in each of them.
        /// </summary>
        private readonly string[] challengeList = new string[] { "Free Flight", "Nov Ring Rush", "Int Ring Rush", "Pro Ring Rush", "Delivery", "Collector",
            "Co-op Ring Rush", "Co-op Delivery", "Co-op Collector"};

        /// <summary>
        /// Same names as challengeList without Free Flight.
        /// </summary>
        private readonly string[] fullChallengeList = new string[] { "Nov Ring Rush", "Int Ring Rush", "Pro Ring Rush", "Delivery", "Collector",
            "Co-op Ring Rush", "Co-op Delivery", "Co-op Collector" };

        private readonly string[] trialChallengeList = new string[] { "Nov Ring Rush" };

        // Events map event name to whether it is solo, coop, versus, hotseat etc.
        // Index matches challengeList.
        private static bool[] eventsSolo = { true, true, true, true, true, true, false, false, false };
        /// <summary>
        /// Coop is the exact complement of Solo: only the three Co-op names are true. Free Flight,
        /// at index 0, is true only in Solo and false in versus and hot-seat.
        /// </summary>
        private static bool[] eventsCoop = { false, false, false, false, false, false, true, true, true };
        private static bool[] eventsVersus = { false, true, true, true, true, true, false, false, false };
        private static bool[] eventsHotSeat = { false, true, true, true, true, true, false, false, false };

        /// <summary>
        /// Maps a challenge name to a two-letter code. "Ring Rush" and "Pro Ring Rush" both map to
        /// "RR", so a code does not identify one name. Free Flight has no entry, so indexing this
        /// dictionary with it throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> shortChallengeNameList = new Dictionary<string, string>();

        /// <summary>
        /// Has every name in challengeList plus the base names "Time Trial" and "Ring Rush";
        /// GetHintsAndTips reads it with the indexer, so a name missing here throws.
        /// </summary>
        private Dictionary<string, string> challengeDisplayNames = new Dictionary<string, string>();

        // Event descriptions, not tips in game area
        private Dictionary<string, string> challengeHints1 = new Dictionary<string, string>();

        // Event descriptions, not tips in game area
        private Dictionary<string, string> challengeHints2 = new Dictionary<string, string>();

        /// <summary>
        /// Fallback pool for GetHintsAndTips, used for a null name, for names without a
        /// challengeTips entry, and whenever the random draw picks a general tip.
        /// </summary>
        private readonly string[] generalGameTips = new string[] 
        {
            "Thermals will give your glider a lift",
            "Soaring birds indicate thermals",
            "Pitch up for too long and you will stall",
            "Pitch down to gain speed at the cost of altitude",
            "Dive steeply then gradually pull up to recover from a stall",
            "Pitch up while turning to make tighter turns",
            "Use the Right Stick to view your surroundings",
            "Hold Left Shoulder to see how happy your avatar is",
            "Play Free Flight to explore, relax, or practice maneuvers",
            "With practice, controlled stalls can be used to your advantage",
            "Check the scoreboards to see how you rank against the world",
            "Scores are shared online during play. Play often to keep updated!",
            "Try disabling the Auto-Center option for an added challenge!",
            "Fly alongside a ghost to learn from the best players in the world",
        };

        private readonly string[] timeTrialTips = new string[]
        {
            "If the course is completed time left will be added as a bonus",
            "Hold Left Trigger to locate the next checkpoint"
        };

        private readonly string[] ringRushTips = new string[]
        {
            "Prioritize rings rather than stars while you learn the course",
            "Don't try to collect every star or you'll soon run out of time",
            "If the course is completed time left will be added as a bonus",
            "If you're low on time head straight for the next ring",
            "Practice the course to learn which routes are most effective",
            "Hold Left Trigger to locate the next ring"
        };

        private readonly string[] coopRingRushTips = new string[]
        {
            "Prioritize rings rather than stars while you learn the course",
            "If the course is completed time left will be added as a bonus",
            "If you're low on time head straight for the next ring",
            "Hold Left Trigger to locate the next ring",
            "Fly through rings together for maximum points and time",
        };

        private readonly string[] deliveryTips = new string[]
        {
            "More points are awarded for more accurate deliveries",
            "Scores are banded according to the segments of the target",
            "Deliveries are easier when near a target than when high above",
            "Hold Right Trigger to watch the last released crate falling",
            "Anticipate the momentum of the crate when timing your delivery",
            "Careful route planning will yield a higher score",
            "If all deliveries are made time left will be added as a bonus",
            "Hold Left Trigger to locate the closest target platform"
        };

        private readonly string[] collectorTips = new string[]
        {
            "Bronze, silver and gold stars award progressively higher scores",
            "Each star you collect increases your score multiplier by 2%",
            "Each clock pickup extends your time limit by 30 seconds",
            "Careful route planning will yield a higher score",
            "Don't linger in one area long or you'll run out of clock pickups",
            "Hold Left Trigger to locate nearest star (yellow) or clock (blue)",
        };

        /// <summary>
        /// Several keys share one array: the three Ring Rush difficulties all hold ringRushTips,
        /// and Co-op Delivery and Co-op Collector reuse the solo arrays, so editing an array
        /// changes the tips for every key holding it. Free Flight has no key.
        /// </summary>
        private Dictionary<string, string[]> challengeTips = new Dictionary<string, string[]>();

        /// <summary>
        /// Base entries such as "Ring Rush" must be added before the variants that copy them,
        /// because the copies read challengeHints1 and challengeHints2 through the indexer, which
        /// throws if the base key is absent. Dictionary.Add throws on a duplicate key, so each name
        /// can go into a table once.
        /// </summary>
        private ChallengeManager()
        {
            shortChallengeNameList.Add("Time Trial", "TT");
            shortChallengeNameList.Add("Ring Rush", "RR");
            shortChallengeNameList.Add("Delivery", "DE");
            shortChallengeNameList.Add("Collector", "CO");
            shortChallengeNameList.Add("Nov Ring Rush", "NR");
            shortChallengeNameList.Add("Int Ring Rush", "IR");
            shortChallengeNameList.Add("Pro Ring Rush", "RR");            
            shortChallengeNameList.Add("Co-op Ring Rush", "CR");
            shortChallengeNameList.Add("Co-op Delivery", "CD");
            shortChallengeNameList.Add("Co-op Collector", "CC");

            challengeDisplayNames.Add("Time Trial", "Time Trial");
            challengeDisplayNames.Add("Ring Rush", "Ring Rush");
            challengeDisplayNames.Add("Delivery", "Delivery Dash");
            challengeDisplayNames.Add("Collector", "Star Smash");
            challengeDisplayNames.Add("Free Flight", "Free Flight");
            challengeDisplayNames.Add("Nov Ring Rush", "Ring Rush (Nov)");
            challengeDisplayNames.Add("Int Ring Rush", "Ring Rush (Int)");
            challengeDisplayNames.Add("Pro Ring Rush", "Ring Rush (Pro)");
            challengeDisplayNames.Add("Co-op Ring Rush", "Ring Rush (Coop)");
            challengeDisplayNames.Add("Co-op Delivery", "Delivery (Coop)");
            challengeDisplayNames.Add("Co-op Collector", "Star Smash (Coop)");
            
            challengeHints1.Add("Time Trial", "Fly through the rings to complete the course");
            challengeHints2.Add("Time Trial", "You are scored based on the time taken");
            challengeHints1.Add("Ring Rush", "Fly through the rings to complete the course");
            challengeHints2.Add("Ring Rush", "Collect stars for bonus points");
            challengeHints1.Add("Delivery", "Deliver the crates to the target platforms");
            challengeHints2.Add("Delivery", "Press A or Right Shoulder to release a crate");
            challengeHints1.Add("Collector", "Collect stars to earn points and increase multiplier");
            challengeHints2.Add("Collector", "Clocks will extend your time limit");
            challengeHints1.Add("Free Flight", "Sit back and enjoy the freedom of flight");
            challengeHints2.Add("Free Flight", "");
            challengeHints1.Add("Nov Ring Rush", challengeHints1["Ring Rush"]);
            challengeHints1.Add("Int Ring Rush", challengeHints1["Ring Rush"]);
            challengeHints1.Add("Pro Ring Rush", challengeHints1["Ring Rush"]);
            challengeHints2.Add("Nov Ring Rush", challengeHints2["Ring Rush"]);
            challengeHints2.Add("Int Ring Rush", challengeHints2["Ring Rush"]);
            challengeHints2.Add("Pro Ring Rush", challengeHints2["Ring Rush"]);
            challengeHints1.Add("Co-op Ring Rush", challengeHints1["Ring Rush"]);
            challengeHints2.Add("Co-op Ring Rush", challengeHints2["Ring Rush"]);
            challengeHints1.Add("Co-op Delivery", challengeHints1["Delivery"]);
            challengeHints2.Add("Co-op Delivery", challengeHints2["Delivery"]);
            challengeHints1.Add("Co-op Collector", challengeHints1["Collector"]);
            challengeHints2.Add("Co-op Collector", challengeHints2["Collector"]);

            challengeTips.Add("Time Trial", timeTrialTips);
            challengeTips.Add("Ring Rush", ringRushTips);
            challengeTips.Add("Delivery", deliveryTips);
            challengeTips.Add("Collector", collectorTips);
            challengeTips.Add("Nov Ring Rush", ringRushTips);
            challengeTips.Add("Int Ring Rush", ringRushTips);
            challengeTips.Add("Pro Ring Rush", ringRushTips);
            challengeTips.Add("Co-op Ring Rush", coopRingRushTips);
            challengeTips.Add("Co-op Delivery", deliveryTips);
            challengeTips.Add("Co-op Collector", collectorTips);
        }

        /// <summary>
        /// Returns four strings in fixed order: display name, first hint, second hint, one gliding
        /// tip. A null name gives three empty strings and a general tip. Any other name is looked
        /// up with dictionary indexers, so a name missing from challengeDisplayNames or either hint
        /// table throws KeyNotFoundException; "Free Flight" and "Time Trial" both have all three
        /// entries.
        /// </summary>
        public string[] GetHintsAndTips(string eventName)
        {
            string[] hintsAndTips = new string[4];

            if (eventName == null) // General tips
            {
                hintsAndTips[0] = "";
                hintsAndTips[1] = "";
                hintsAndTips[2] = "";
                hintsAndTips[3] = generalGameTips[PseudoRandom.Next(0, generalGameTips.Length)];
            }
            else
            {
                // Name of event
                hintsAndTips[0] = challengeDisplayNames[eventName];

                // Hint 1
                hintsAndTips[1] = challengeHints1[eventName];

                // Hint 2
                hintsAndTips[2] = challengeHints2[eventName];

                // Gliding tip
                if (!challengeTips.ContainsKey(eventName) || (PseudoRandom.NextDouble() < 0.33))
                {
                    // Reached when the name has no tips array, as for Free Flight, or when
                    // NextDouble returns a value below 0.33; otherwise the challenge's own tips
                    // are used.
                    hintsAndTips[3] = generalGameTips[PseudoRandom.Next(0, generalGameTips.Length)];
                }
                else
                {                    
                    hintsAndTips[3] = challengeTips[eventName][PseudoRandom.Next(0, challengeTips[eventName].Length)];
                }
            }

            return hintsAndTips;
        }

        /// <summary>
        /// Returns the dictionary itself rather than a copy, so a caller's additions or removals
        /// affect every user of the singleton.
        /// </summary>
        public Dictionary<string, string> ShortChallengeNameList
        {
            get { return shortChallengeNameList; }
        }

        public Dictionary<string, string> ChallengeDisplayNames
        {
            get { return challengeDisplayNames; }
        }

        /// <summary>
        /// Holds whichever Challenge a caller last assigned; nothing else in this class reads or
        /// writes it.
        /// </summary>
        public Challenge CurrentChallenge
        {
            get { return currentChallenge; }
            set { currentChallenge = value; }
        }

        private Challenge currentChallenge;

        /// <summary>
        /// Like the other list getters, this hands out the array itself. Writing an element changes
        /// it for every caller and can break the positional match with the Events arrays.
        /// </summary>
        public string[] ChallengeList
        {
            get { return challengeList; }
        }

        public string[] FullChallengeList
        {
            get { return fullChallengeList; }
        }

        public string[] TrialChallengeList
        {
            get { return trialChallengeList; }
        }

        /// <summary>
        /// Indexed in step with ChallengeList: for example, EventsSolo[6] is false because index 6
        /// is "Co-op Ring Rush".
        /// </summary>
        public bool[] EventsSolo
        {
            get { return eventsSolo; }
        }

        public bool[] EventsCoop
        {
            get { return eventsCoop; }
        }

        public bool[] EventsVersus
        {
            get { return eventsVersus; }
        }

        public bool[] EventsHotSeat
        {
            get { return eventsHotSeat; }
        }

        /// <summary>
        /// Stays null until the first UpdateGameItemLocators call, so GameItemLocators returns null
        /// before then.
        /// </summary>
        private Model gameItemLocators = null;
        public Model GameItemLocators
        {
            get { return gameItemLocators; }
        }


        public void Initialize(Game game)
        {
        }

        public void Unload()
        {
        }


        public void Update(GameTime gameTime, Vector3 gliderVelocity, Matrix gliderTransform, bool actionPressed)
        {
            
        }

        /// <summary>
        /// Loads the locator model for a world and challenge and reports whether it did. The
        /// model's Tag holds the joined world and challenge names from the last load; a match skips
        /// the load and returns false. For world "W" and challenge "Delivery" the asset is
        /// "Models/W/GameItems/Delivery" and the Tag becomes "WDelivery".
        /// </summary>
        public bool UpdateGameItemLocators(string worldName, string challengeName, Microsoft.Xna.Framework.Content.ContentManager content)
        {
            bool isNewChallenge = gameItemLocators == null || worldName + challengeName != gameItemLocators.Tag.ToString();
            if (isNewChallenge)
            {
                gameItemLocators = content.Load<Model>("Models/" + worldName + "/GameItems/" + challengeName);
                // Must follow the load, since the next call compares against this Tag, and a null
                // Tag there would make ToString throw.
                gameItemLocators.Tag = worldName + challengeName;
            }
            return isNewChallenge;
        }
    }
}
