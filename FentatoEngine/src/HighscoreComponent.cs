/*
 * Keeps global and local high-score tables for each event, saves and loads them through
 * StorageManager, and trades global scores with other consoles over XNA network sessions. New
 * scores wait in per-gamer pending lists until AggregateScores merges, sorts, ranks, trims and
 * hash-sums them, either on demand from a getter or before a save. Each Update runs one step of a
 * storage state machine, whose flags are guarded by storageDoor and set by the load and save
 * callbacks. It then finds, joins or creates a session, exchanges per-event hash sums with peers,
 * and sends the global scores of events whose sums differ. SetEventList must run before any score
 * is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace Fentato.Engine
{
    /// <summary>
    /// Singleton: each constructed instance replaces the static Instance.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        /// <summary>
        /// Sleep interval for the blocking waits in SetEventList, GameExiting and AggregateScores
        /// while a load or save is pending.
        /// </summary>
        protected const int SLEEP_FOR_STORAGE_MS = 10;

        /// <summary>
        /// 630 seconds; half of it, 315 s, seeds both the running total and the average session
        /// duration, so host cooldowns start from 315 s before any session has ended.
        /// </summary>
        private const float EXPECTED_MAX_SESSION_DURATION = 10.5f * 60.0f;
        /// <summary>
        /// A session is kept at least this many seconds before a quiet-time disconnect is
        /// considered, and the average session duration never falls below it.
        /// </summary>
        private const float MIN_SESSION_DURATION = 30.0f;
        /// <summary>
        /// Seconds of silence past both nextSendTime and nextReceiveTime before a session is ended;
        /// also the backoff applied after errors, failed joins and finds.
        /// </summary>
        private const float DISCONNECT_AFTER_QUIET = 15.0f;
        /// <summary>
        /// Shorter quiet time used once the host has told this client it has finished sending.
        /// </summary>
        private const float DISCONNECT_AFTER_ALL_RECEIVED_AND_NO_SEND_DATA = 3.0f;
        /// <summary>
        /// Each score travels in its own packet, so these two caps limit score packets sent per
        /// UpdateSend and read per UpdateReceive.
        /// </summary>
        private const int MAX_SCORES_SENT_PER_PACKET = 12;
        protected const int MAX_SCORES_RECEIVED_PER_PACKET = 12;
        /// <summary>
        /// Seconds between sends; a client multiplies this by its number of remote gamers in
        /// UpdateSendReceiveTimes.
        /// </summary>
        private const float TIME_BETWEEN_PACKETS = 0.134f;

        /// <summary>
        /// Display names in the order of the Competitor values 0, 1 and 2.
        /// </summary>
        public static readonly string[] CompetitorNames = new string[] { "Next Global", "Next Local", "Next Friend" };

        /// <summary>
        /// Per-event cap on aggregated scores: a new score that does not beat the last entry of a
        /// full list is rejected, and lists are trimmed to this length. A change alters list
        /// capacity only at the next SetEventList.
        /// </summary>
        public static int MaxAggregateCountPerEvent = 100;

        /// <summary>
        /// Seconds between timed saves, counted from the last successful save.
        /// </summary>
        public float TimeBetweenSaves
        {
            get { return timeBetweenSaves; }
            set { timeBetweenSaves = value; }
        }
        private float timeBetweenSaves = 120.0f;
        /// <summary>
        /// Game time in seconds after which unaggregated changes trigger a save; starts at 120 s.
        /// </summary>
        private float nextSaveTime = 120.0f;

        /// <summary>
        /// False whenever pending or edited scores have not yet been merged by AggregateScores; the
        /// getters and the storage loop test it to decide whether to aggregate.
        /// </summary>
        protected bool aggregated_ = true;
        /// <summary>
        /// Index 0 (SessionProperty.GameIdentifier) must match a found session's property 0 before
        /// joining; index 1 (GlobalHashSum) is overwritten with the current global hash sum on
        /// every aggregation, and the whole set is passed as the properties of created sessions.
        /// </summary>
        private NetworkSessionProperties identifier_;
        private NetworkSessionType netSessionType;
        /// <summary>
        /// Gamertags tried first when choosing a session to join; one is picked with PseudoRandom
        /// on each completed find.
        /// </summary>
        private static readonly string[] preferredHosts = new string[] { "HostAlpha", "HostBeta", "HostGamma" };
        /// <summary>
        /// Starts true so the first storage pass loads the file; hasReadFile_ becomes true once a
        /// load callback has been consumed.
        /// </summary>
        private bool userWantsToLoad_ = true;
        private bool hasReadFile_ = false;
        /// <summary>
        /// Makes AggregateScores raise HighscoresChanged even when nothing new was merged, because
        /// an existing entry was edited in place.
        /// </summary>
        private bool forceHighScoresChanged = false;

        /// <summary>
        /// Lock for the load and save flags below. FinishedLoadScores and FinishedSaveScores take
        /// it, while the game-thread paths only try to take it, so a frame never blocks on storage.
        /// </summary>
        protected object storageDoor = new object();
        /// <summary>
        /// saveSoon_ stays set until a save reports success. The waitingFor flags mean an
        /// asynchronous operation is running; the JustCompleted and Success flags are set by its
        /// callback and consumed by the next UpdateScoreStorage pass.
        /// </summary>
        private bool saveSoon_ = false;
        private bool waitingForLoad = false;
        private bool loadJustCompleted = false;
        private bool loadSuccess = false;
        private bool waitingForSave = false;
        private bool saveJustCompleted = false;
        private bool saveSuccess = false;

        /// <summary>
        /// Running average of session length in seconds, used to work out how long joined hosts are
        /// skipped. numberOfSessions starts at 1 to match the seeded total.
        /// </summary>
        private float averageSessionDuration = EXPECTED_MAX_SESSION_DURATION / 2.0f;
        private float totalSessionDuration = EXPECTED_MAX_SESSION_DURATION / 2.0f;
        private float numberOfSessions = 1;
        /// <summary>
        /// Seconds left before Update may resume network work; while positive, session search,
        /// completion of pending operations and session traffic are skipped.
        /// </summary>
        private float backoffTime_ = 1.0f;
        /// <summary>
        /// Tell which operation async_ holds: create, join, or a find when both are false.
        /// </summary>
        private bool isJoin_ = false;
        private bool isCreate_ = false;
        /// <summary>
        /// Game times in seconds: the next send may happen after nextSendTime, and the quiet-time
        /// checks measure from both values; -1 lets the first send go at once.
        /// </summary>
        private float nextSendTime = -1.0f;
        private float nextReceiveTime = -1.0f;

        /// <summary>
        /// Packet buffers shared by every send and receive, so packets are built and read one at a
        /// time on the game thread.
        /// </summary>
        protected PacketReader reader_ = new PacketReader();
        protected PacketWriter writer_ = new PacketWriter();

        /// <summary>
        /// timeToDisconnect_ lets Update end the session once it is quiet; disconnectWhenAllSent is
        /// set on a client that received a Finished packet.
        /// </summary>
        private bool timeToDisconnect_ = false;
        private bool disconnectWhenAllSent = false;

        /// <summary>
        /// Seconds spent in the current session, folded into the average by CleanupSession.
        /// </summary>
        private float sessionDuration_ = 0.0f;

        /// <summary>
        /// While AllowGarbageCreation is false, discarded lists, scores and gamers are added here
        /// instead of being dropped, and they are cleared when it is set back to true.
        /// </summary>
        private List<List<Highscore>> garbageScoreLists = new List<List<Highscore>>(256);
        protected List<NetworkGamer> garbageGamers = new List<NetworkGamer>(256);

        /// <summary>
        /// Set instead of tearing a session down while garbage creation is off. UpdateInDeadSession
        /// cleans it up once garbage creation is allowed again, and Update skips session traffic in
        /// the meantime.
        /// </summary>
        private bool inDeadSession = false;

        /// <summary>
        /// Pending BeginFind, BeginJoin or BeginCreate result; null when no session operation is
        /// running.
        /// </summary>
        private IAsyncResult async_;
        protected NetworkSession session_;
        /// <summary>
        /// For each remote gamer, the global scores still to send. Entries are sent from the end
        /// and removed, and a gamer is dropped after a Finished packet goes out for its empty list.
        /// </summary>
        protected Dictionary<NetworkGamer, List<Highscore>> toSend_ = new Dictionary<NetworkGamer, List<Highscore>>();
        /// <summary>
        /// Reused one-element array passed as the local gamer list to BeginFind and BeginCreate.
        /// </summary>
        private SignedInGamer[] onlyTheGamerWithOnlinePrivileges = new SignedInGamer[1];
        /// <summary>
        /// Remote gamers still owed our per-event hash sums; they are served before any scores.
        /// </summary>
        protected List<NetworkGamer> hashSumsToSendTo = new List<NetworkGamer>(32);

        /// <summary>
        /// Maps a host gamertag to the game time, in seconds, before which that host is not joined
        /// again. More than 9 entries make UpdateNewSession create a session rather than search.
        /// </summary>
        private Dictionary<string, float> previousHosts_ = new Dictionary<string, float>();
        private string hostOfSessionToJoin;

        /// <summary>
        /// Scores per gamer added since the last aggregation. allGlobalScores and allLocalScores
        /// index every entry per gamer, whether pending or aggregated, with at most one entry per
        /// event.
        /// </summary>
        protected Dictionary<string, List<Highscore>> newGlobalScores = new Dictionary<string, List<Highscore>>();
        private Dictionary<string, List<Highscore>> newLocalScores = new Dictionary<string, List<Highscore>>();
        private Dictionary<string, List<Highscore>> allGlobalScores = new Dictionary<string, List<Highscore>>();
        private Dictionary<string, List<Highscore>> allLocalScores = new Dictionary<string, List<Highscore>>();

        /// <summary>
        /// Maps each event name to its ranked score list; these lists are what the getters return
        /// and what Save writes. They are changed in place until SetEventList replaces them, so a
        /// caller holding one sees later merges.
        /// </summary>
        protected Dictionary<string, List<Highscore>> aggregateGlobalHighscores_;
        private Dictionary<string, List<Highscore>> aggregateLocalHighscores_;
        private List<Highscore> garbageScores = new List<Highscore>(32);
        protected Highscore tempHighscore = new Highscore();
        /// <summary>
        /// True when any event has at least one global score after aggregation; a find that joins
        /// nothing leads to creating a session only when this is set.
        /// </summary>
        private bool haveGlobalHighScores = false;
        protected string[] eventList;
        private Dictionary<string, List<int>> eventMedals;
        /// <summary>
        /// Parallel to eventList: entry i is the hash sum of the global list for eventList[i], and
        /// globalScoresHashSum is the total of all entries.
        /// </summary>
        protected int[] eventGlobalScoresHashSums;
        private int globalScoresHashSum = 0;
        /// <summary>
        /// While false, aggregation and storage are skipped, ended sessions are only marked dead,
        /// and removed objects are kept in the garbage lists.
        /// </summary>
        protected bool allowGarbageCreation = true;
        public virtual bool AllowGarbageCreation
        {
            get { return allowGarbageCreation; }
            // Setting it to true releases the kept references by clearing the garbage lists.
            set
            {
                allowGarbageCreation = value;
                if (allowGarbageCreation)
                {
                    garbageScores.Clear();
                    garbageScoreLists.Clear();
                    garbageGamers.Clear();
                }
            }
        }
        /// <summary>
        /// True after a load has completed, whether or not it succeeded.
        /// </summary>
        public bool HasReadFile
        {
            get { return hasReadFile_; }
        }

        /// <summary>
        /// Inclusive bounds that every added score is clamped to.
        /// </summary>
        private long minScore;
        private long maxScore;

        /// <summary>
        /// A reference to the static instance of this singleton class.
        /// </summary>
        private static HighscoreComponent instance;

        /// <summary>
        /// Indexes into identifier_ and the network session properties.
        /// </summary>
        public enum SessionProperty
        {
            GameIdentifier,
            GlobalHashSum,
            Count
        }

        /// <summary>
        /// Used as bit flags: AddNewScore ORs the two results, so a score taken by both tables
        /// yields the unnamed value 3.
        /// </summary>
        public enum ScoreAdded
        {
            NoScoreAdded = 0,
            LocalScoreAdded = 1,
            GlobalScoreAdded = 2
        }

        /// <summary>
        /// First_Competitor and Next_Global share the value 0, and the values index
        /// CompetitorNames.
        /// </summary>
        public enum Competitor
        {
            First_Competitor = 0,
            Next_Global = First_Competitor,
            Next_Local = 1,
            Next_Friend = 2,
            Last_Competitor = Next_Friend
        }

        /// <summary>
        /// Leading byte of each packet: Finished ends a score transfer, HashSums carries one Int32
        /// per event, and Score carries one Highscore. Any other byte is treated as a bad packet.
        /// </summary>
        private enum PacketIdentifier : byte
        {
            Finished = 0,
            HashSums,
            Score,
            Count
        }

        public event HighscoresChanged HighscoresChanged;
        public static HighscoreComponent Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Publishes itself as Instance and builds all per-event tables through SetEventList.
        /// medalScores needs an entry for each event name, or the Dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public HighscoreComponent(Microsoft.Xna.Framework.Game g, NetworkSessionType netSessionType, NetworkSessionProperties identifier,
            string[] eventList, Dictionary<string, List<int>> medalScores, List<Highscore> defaultScores, long minScore, long maxScore)
            : base(g)
        {
            this.netSessionType = netSessionType;
            this.minScore = minScore;
            this.maxScore = maxScore;

            identifier_ = identifier;
            instance = this;
            SetEventList(eventList, medalScores, defaultScores);
        }

        /// <summary>
        /// Rebuilds the per-event tables for a new event list. It carries over the aggregate lists
        /// and hash sums of event names present in both lists and drops the rest. It first spins
        /// until no load or save is pending, so the dictionaries handed to Save and fed by the load
        /// callback are not swapped during an operation. Default scores go through AddNewScore
        /// under the same per-gamer and cap rules as any other score.
        /// </summary>
        public virtual void SetEventList(string[] eventList, Dictionary<string, List<int>> medalScores, List<Highscore> defaultScores)
        {
            while (waitingForSave || waitingForLoad)
            {
                // The callbacks clear the waiting flags; each pass also runs the storage loop so
                // completed results are consumed.
                System.Threading.Thread.Sleep(SLEEP_FOR_STORAGE_MS);
                UpdateScoreStorage();
            }

            string[] oldEventList = this.eventList;
            int[] oldEventGlobalScoresHashSums = eventGlobalScoresHashSums;
            Dictionary<string, List<Highscore>> oldAggregateGlobalHighscores_ = aggregateGlobalHighscores_;

            this.eventList = eventList;
            eventGlobalScoresHashSums = new int[eventList.Length];
            aggregateGlobalHighscores_ = new Dictionary<string, List<Highscore>>(eventList.Length);
            for (int i = 0; i < eventList.Length; i++)
            {
                // Capacity is a fifth above the cap, for example 120 for a cap of 100, which
                // leaves room for merged scores before trimming.
                aggregateGlobalHighscores_.Add(eventList[i], new List<Highscore>(MaxAggregateCountPerEvent + MaxAggregateCountPerEvent / 5));
                if (oldAggregateGlobalHighscores_ != null)
                {
                    if (oldAggregateGlobalHighscores_.ContainsKey(eventList[i]) && (oldAggregateGlobalHighscores_[eventList[i]] != null))
                    {
                        aggregateGlobalHighscores_[eventList[i]].AddRange(oldAggregateGlobalHighscores_[eventList[i]]);
                    }
                }
                // Hash sums are matched by event name, so reordering events keeps each sum; new
                // events start at 0.
                if (oldEventGlobalScoresHashSums != null && oldEventList != null)
                {
                    for (int j = 0; j < oldEventList.Length; j++)
                    {
                        if (eventList[i] == oldEventList[j])
                        {
                            eventGlobalScoresHashSums[i] = oldEventGlobalScoresHashSums[j];
                            break;
                        }
                    }
                }
            }

            Dictionary<string, List<Highscore>> oldAggregateLocalHighscores_ = aggregateLocalHighscores_;
            aggregateLocalHighscores_ = new Dictionary<string, List<Highscore>>(eventList.Length);
            for (int i = 0; i < eventList.Length; i++)
            {
                aggregateLocalHighscores_.Add(eventList[i], new List<Highscore>(MaxAggregateCountPerEvent + MaxAggregateCountPerEvent / 5));
                if (oldAggregateLocalHighscores_ != null)
                {
                    if (oldAggregateLocalHighscores_.ContainsKey(eventList[i]) && (oldAggregateLocalHighscores_[eventList[i]] != null))
                    {
                        aggregateLocalHighscores_[eventList[i]].AddRange(oldAggregateLocalHighscores_[eventList[i]]);
                    }
                }
            }

            eventMedals = new Dictionary<string, List<int>>(eventList.Length);
            for (int i = 0; i < eventList.Length; i++)
            {
                eventMedals.Add(eventList[i], medalScores[eventList[i]]);
            }
            if (defaultScores != null)
            {
                for (int i = 0; i < defaultScores.Count; i++)
                {
                    AddNewScore(defaultScores[i]);
                }
            }
            // Makes the next storage pass or getter aggregate the carried-over and default scores,
            // and requests a load followed by a save.
            aggregated_ = false;
            userWantsToLoad_ = true;
            saveSoon_ = true;
        }

        /// <summary>
        /// Initialize the component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Gamer.SignedInGamers and the network sessions used here rely on gamer services, so
            // setup fails at once without the component.
            GamerServicesComponent service =
                Find<IGameComponent>(Game.Components, FilterGamerServicesComponent) as GamerServicesComponent;

            if (service == null)
            {
                throw new InvalidOperationException("You must add the GamerServicesComponent to your component collection.");
            }
        }

        public delegate bool FilterFunc<T>(T t);

        /// <summary>
        /// Returns the first element the filter accepts, converted with as, so a match that is not
        /// a GameComponent yields null just like no match.
        /// </summary>
        public static GameComponent Find<T>(IEnumerable<T> collection, FilterFunc<T> func) where T : class
        {
            foreach (T t in collection)
            {
                if (func(t))
                {
                    return t as GameComponent;
                }
            }
            return null;
        }

        private static bool FilterGamerServicesComponent(IGameComponent gc)
        {
            return gc is GamerServicesComponent;
        }

        /// <summary>
        /// Sets a new high score for a player.
        /// </summary>
        public ScoreAdded SetNewScore(int playerNumber, long score, string eventName)
        {
            string gamerName = GamerManager.Instance.NameFromPlayer(playerNumber);
            // Players without a name cannot be stored.
            if (gamerName == null)
            {
                return ScoreAdded.NoScoreAdded;
            }

            ScoreAdded ret = ScoreAdded.NoScoreAdded;
            Trace.WriteLine("request tempHighscore");
            // The shared tempHighscore is filled under its own lock. AddNewScore clamps it in
            // place and the tables store clones, so the object can be reused on every call.
            lock (tempHighscore)
            {
                Trace.WriteLine("locked tempHighscore");
                tempHighscore.Rank = -1;
                tempHighscore.Gamer = gamerName;
                tempHighscore.Score = score;
                tempHighscore.EventName = eventName;
                tempHighscore.IsLocal = true;
                // The score counts as global in PlayerMatch sessions or when the player is signed
                // in to Live; scores set on this console are always local.
                tempHighscore.IsGlobal = netSessionType == NetworkSessionType.PlayerMatch || GamerManager.Instance.IsPlayerSignedInToLive(playerNumber);

                ret = AddNewScore(tempHighscore);

                // Requests a save even when no table changed.
                saveSoon_ = true;
            }

            return ret;
        }

        /// <summary>
        /// Entry point for every score, whether set by a player, fed back by the load callback or
        /// received from a peer. Scores for events outside the current list are dropped. The score
        /// is clamped in place, for example to 0 when minScore is 0 and the score is -5, then
        /// offered to the global and local tables according to its flags, and the two results are
        /// ORed.
        /// </summary>
        private ScoreAdded AddNewScore(Highscore newHighScore)
        {
            ScoreAdded ret = ScoreAdded.NoScoreAdded;
            Trace.WriteLine("request tempHighscore");
            lock (tempHighscore)
            {
                Trace.WriteLine("locked tempHighscore");
                if (!aggregateGlobalHighscores_.ContainsKey(newHighScore.EventName))
                {
                    return ScoreAdded.NoScoreAdded;
                }
                if (newHighScore.Score < minScore)
                {
                    newHighScore.Score = minScore;
                }
                if (newHighScore.Score > this.maxScore)
                {
                    newHighScore.Score = this.maxScore;
                }

                if (newHighScore.IsGlobal)
                {
                    ret |= AddNewGlobalScore(newHighScore);
                }
                if (newHighScore.IsLocal)
                {
                    ret |= AddNewLocalScore(newHighScore);
                }
            }

            return ret;
        }

        /// <summary>
        /// Each gamer holds at most one global entry per event. A score is rejected outright when
        /// the event list is full and it does not beat the last, lowest entry. An existing entry is
        /// replaced only by a higher score, or by an equal one flagged local. Brand-new entries are
        /// cloned into both the pending and the per-gamer lists.
        /// </summary>
        private ScoreAdded AddNewGlobalScore(Highscore newHighScore)
        {
            List<Highscore> globalHighScoreList = aggregateGlobalHighscores_[newHighScore.EventName];
            if (globalHighScoreList.Count >= MaxAggregateCountPerEvent
                && newHighScore.Score <= globalHighScoreList[globalHighScoreList.Count - 1].Score)
            {
                return ScoreAdded.NoScoreAdded;
            }

            if (!newGlobalScores.ContainsKey(newHighScore.Gamer))
            {
                newGlobalScores.Add(newHighScore.Gamer, new List<Highscore>());
            }
            if (!allGlobalScores.ContainsKey(newHighScore.Gamer))
            {
                allGlobalScores.Add(newHighScore.Gamer, new List<Highscore>());
            }

            bool isNew = true;
            bool updatedScore = false;

            for (int i = 0; i < allGlobalScores[newHighScore.Gamer].Count; ++i)
            {
                Highscore oldScore = allGlobalScores[newHighScore.Gamer][i];
                if (oldScore.EventName == newHighScore.EventName)
                {
                    isNew = false;
                    // An equal score that is local still counts, so it can mark the stored entry
                    // as local.
                    if (newHighScore.Score > oldScore.Score || (newHighScore.Score == oldScore.Score && newHighScore.IsLocal))
                    {
                        // When the list is full and the old entry is not in it (trimmed or still
                        // pending) but the new score makes the cut, the old entry is discarded and
                        // a fresh clone is queued. Otherwise the stored object, which may already
                        // sit in the aggregate list, is edited in place and re-sorted at the next
                        // aggregation.
                        if (globalHighScoreList.Count >= MaxAggregateCountPerEvent
                        && !globalHighScoreList.Contains(oldScore)
                        && newHighScore.Score > globalHighScoreList[globalHighScoreList.Count - 1].Score)
                        {
                            if (!allowGarbageCreation)
                            {
                                garbageScores.Add(oldScore);
                            }

                            allGlobalScores[newHighScore.Gamer].Remove(oldScore);
                            if (newGlobalScores.ContainsKey(oldScore.Gamer))
                            {
                                newGlobalScores[newHighScore.Gamer].Remove(oldScore);
                            }
                            isNew = true;
                        }
                        else
                        {
                            oldScore.Score = newHighScore.Score;
                            oldScore.IsLocal = newHighScore.IsLocal;
                            updatedScore = true;
                        }
                        // An in-place edit adds nothing to the pending lists, so this flag makes
                        // AggregateScores still raise HighscoresChanged.
                        forceHighScoresChanged = true;
                        aggregated_ = false;
                    }
                    break;
                }
            }

            if (isNew)
            {
                Highscore newScore = newHighScore.Clone();
                newGlobalScores[newHighScore.Gamer].Add(newScore);
                allGlobalScores[newHighScore.Gamer].Add(newScore);

                aggregated_ = false;
            }

            // NoScoreAdded when the gamer already had an equal or better entry for the event.
            if (!isNew && !updatedScore)
            {
                return ScoreAdded.NoScoreAdded;
            }

            return ScoreAdded.GlobalScoreAdded;
        }

        /// <summary>
        /// Mirrors AddNewGlobalScore on the local tables, except that an in-place update copies
        /// IsGlobal rather than IsLocal.
        /// </summary>
        private ScoreAdded AddNewLocalScore(Highscore newHighScore)
        {
            List<Highscore> localHighScoreList = aggregateLocalHighscores_[newHighScore.EventName];
            if (localHighScoreList.Count >= MaxAggregateCountPerEvent
                && newHighScore.Score <= localHighScoreList[localHighScoreList.Count - 1].Score)
            {
                return ScoreAdded.NoScoreAdded;
            }

            if (!newLocalScores.ContainsKey(newHighScore.Gamer))
            {
                newLocalScores.Add(newHighScore.Gamer, new List<Highscore>());
            }
            if (!allLocalScores.ContainsKey(newHighScore.Gamer))
            {
                allLocalScores.Add(newHighScore.Gamer, new List<Highscore>());
            }

            bool isNew = true;
            bool updatedScore = false;

            for (int i = 0; i < allLocalScores[newHighScore.Gamer].Count; ++i)
            {
                Highscore oldScore = allLocalScores[newHighScore.Gamer][i];
                if (oldScore.EventName == newHighScore.EventName)
                {
                    isNew = false;
                    if (newHighScore.Score > oldScore.Score || (newHighScore.Score == oldScore.Score && newHighScore.IsLocal))
                    {
                        if (localHighScoreList.Count >= MaxAggregateCountPerEvent
                        && !localHighScoreList.Contains(oldScore)
                        && newHighScore.Score > localHighScoreList[localHighScoreList.Count - 1].Score)
                        {
                            if (!allowGarbageCreation)
                            {
                                garbageScores.Add(oldScore);
                            }

                            allLocalScores[newHighScore.Gamer].Remove(oldScore);
                            if (newLocalScores.ContainsKey(oldScore.Gamer))
                            {
                                newLocalScores[newHighScore.Gamer].Remove(oldScore);
                            }
                            isNew = true;
                        }
                        else
                        {
                            oldScore.Score = newHighScore.Score;
                            updatedScore = true;
                            oldScore.IsGlobal = newHighScore.IsGlobal;
                        }
                        forceHighScoresChanged = true;
                        aggregated_ = false;
                    }
                    break;
                }
            }

            if (isNew)
            {
                Highscore newScore = newHighScore.Clone();
                newLocalScores[newHighScore.Gamer].Add(newScore);
                allLocalScores[newHighScore.Gamer].Add(newScore);
                aggregated_ = false;
            }

            if (!isNew && !updatedScore)
            {
                return ScoreAdded.NoScoreAdded;
            }

            return ScoreAdded.LocalScoreAdded;
        }

        /// <summary>
        /// Aggregates first when needed, but only if storageDoor is free at once; while a storage
        /// pass holds it, the current list is returned without pending scores. An unknown event
        /// throws KeyNotFoundException.
        /// </summary>
        public List<Highscore> GetGlobalHighscores(string eventName)
        {
            if (!aggregated_ && Monitor.TryEnter(storageDoor))
            {
                AggregateScores();
                Monitor.Exit(storageDoor);
            }
            return aggregateGlobalHighscores_[eventName];
        }

        public List<Highscore> GetLocalHighscores(string eventName)
        {
            if (!aggregated_ && Monitor.TryEnter(storageDoor))
            {
                AggregateScores();
                Monitor.Exit(storageDoor);
            }
            return aggregateLocalHighscores_[eventName];
        }

        /// <summary>
        /// Returns the lowest local score above minScore, or null when none is higher.
        /// </summary>
        public Highscore GetNextLocal(string eventName, long minScore)
        {
            List<Highscore> scores = GetLocalHighscores(eventName);
            return GetScoreAbove(scores, minScore);
        }

        /// <summary>
        /// Same as GetNextLocal over the global entries of the player's friends; null when no
        /// friends list could be built.
        /// </summary>
        public Highscore GetNextFriend(string eventName, long minScore, Nullable<PlayerIndex> friendsOfPlayer)
        {
            List<Highscore> scores = GetFriendsHighscores(eventName, friendsOfPlayer, false);
            return GetScoreAbove(scores, minScore);
        }

        public Highscore GetNextGlobal(string eventName, long minScore)
        {
            List<Highscore> scores = GetGlobalHighscores(eventName);
            return GetScoreAbove(scores, minScore);
        }

        /// <summary>
        /// Scans from the bottom of a list ordered highest first, so the first hit is the smallest
        /// score still above minScore. Example: for scores 900, 700, 500 and minScore 600, 500
        /// fails and 700 is returned. Returns null for a null list or when no score is higher.
        /// </summary>
        public Highscore GetScoreAbove(List<Highscore> scores, long minScore)
        {
            if (scores == null)
            {
                return null;
            }

            for (int i = scores.Count - 1; i >= 0; --i)
            {
                Highscore score = scores[i];
                if (score.Score > minScore)
                {
                    return score;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the highest medal threshold the score reaches, or -1 when it
        /// reaches none; the scan from the end assumes ascending thresholds. Example: thresholds
        /// 100, 200, 300 with score 250 give 1.
        /// </summary>
        public int GetCurrentMedal(string shortEventName, long score)
        {
            List<int> eventMedals = this.eventMedals[shortEventName];
            for (int i = eventMedals.Count - 1; i >= 0; --i)
            {
                if (score >= eventMedals[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the threshold of the medal after the current one, or -1 when the top medal is
        /// already held. Example with thresholds 100, 200, 300: score 250 gives 300, score 50
        /// (level -1) gives 100, and score 350 gives -1.
        /// </summary>
        public long GetScoreForNextMedal(string shortEventName, long score)
        {
            int currentLevel = GetCurrentMedal(shortEventName, score);
            if (currentLevel >= eventMedals[shortEventName].Count - 1)
            {
                return -1;
            }
            return eventMedals[shortEventName][currentLevel + 1];
        }

        /// <summary>
        /// Builds a new list, in global rank order, of the global entries of the player's Live
        /// friends, plus the player's own entry when includeSelf is true. Returns null when player
        /// has no value. The friends list comes from the first signed-in, non-guest Live gamer at
        /// that index.
        /// </summary>
        public List<Highscore> GetFriendsHighscores(string eventName, Nullable<PlayerIndex> player, bool includeSelf)
        {
            List<Highscore> returnList = null;

            if (!aggregated_ && Monitor.TryEnter(storageDoor))
            {
                AggregateScores();
                Monitor.Exit(storageDoor);
            }

            if (!player.HasValue)
            {
                return null;
            }

            FriendCollection friends = null;
            SignedInGamer tempGamer = null;
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[i];
                if (gamer.PlayerIndex == player.Value
                    && !gamer.IsGuest
                    && gamer.IsSignedInToLive)
                {
                    tempGamer = gamer;
                    friends = tempGamer.GetFriends();
                    break;
                }
            }

            List<Highscore> globalTypeList = aggregateGlobalHighscores_[eventName];

            // Without a friends collection, only the player's own entry can be returned, as a
            // one-element list, and only when includeSelf is set and the gamer was found.
            if (friends == null)
            {
                if (tempGamer != null && includeSelf)
                {
                    for (int j = 0; j < globalTypeList.Count; ++j)
                    {
                        if (tempGamer.Gamertag == globalTypeList[j].Gamer)
                        {
                            returnList = new List<Highscore>(1);
                            returnList.Add(globalTypeList[j]);

                            if (!allowGarbageCreation)
                            {
                                garbageScoreLists.Add(returnList);
                            }

                            return returnList;
                        }
                    }
                }

                return null;
            }

            returnList = new List<Highscore>(friends.Count);
            for (int i = 0; i < globalTypeList.Count; ++i)
            {
                // An entry is the player's own when the gamertag matches; friend matching is
                // skipped for it.
                bool isMe = tempGamer.Gamertag == globalTypeList[i].Gamer;
                bool isFriend = false;
                for (int j = 0; j < friends.Count && !isMe; ++j)
                {
                    FriendGamer friend = friends[j];
                    if (friend.Gamertag == globalTypeList[i].Gamer)
                    {
                        isFriend = true;
                        break;
                    }
                }
                if (isFriend
                    || (isMe && includeSelf != false
                    && !returnList.Contains(globalTypeList[i])))
                {
                    returnList.Add(globalTypeList[i]);
                    if (isMe)
                    {
                        // Clearing includeSelf after the first own entry keeps any later entry
                        // with the same gamertag out.
                        includeSelf = false;
                    }
                }
            }

            // The list is newly allocated on each call; with garbage creation off it is kept
            // referenced.
            if (!allowGarbageCreation)
            {
                garbageScoreLists.Add(returnList);
            }

            return returnList;
        }

        /// <summary>
        /// Looks up the player's current score (0 when the player has none) and returns the next
        /// higher entry in the chosen table, or null when the player already leads it.
        /// </summary>
        public Highscore GetCompetitorScore(Competitor who, string eventName, int playerNumber, Nullable<PlayerIndex> playerIndex)
        {
            Highscore myScore = GetPlayerScore(eventName, playerNumber);
            switch (who)
            {
                case Competitor.First_Competitor:
                    return GetNextGlobal(eventName, myScore.Score);
                case Competitor.Next_Local:
                    return GetNextLocal(eventName, myScore.Score);
                case Competitor.Next_Friend:
                    return GetNextFriend(eventName, myScore.Score, playerIndex);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Searches the global table first for players counted as global, then falls back to the
        /// local table. The entry returned is the stored object itself. With no entry, a new
        /// unranked score of 0 is returned.
        /// </summary>
        public Highscore GetPlayerScore(string eventName, int playerNumber)
        {
            if (!aggregated_ && Monitor.TryEnter(storageDoor))
            {
                AggregateScores();
                Monitor.Exit(storageDoor);
            }
            string gamer = GamerManager.Instance.NameFromPlayer(playerNumber);
            List<Highscore> scoreCheck = null;
            bool isGlobal = netSessionType == NetworkSessionType.PlayerMatch || GamerManager.Instance.IsPlayerSignedInToLive(playerNumber);
            if (isGlobal)
            {
                scoreCheck = aggregateGlobalHighscores_[eventName];
            }
            else
            {
                scoreCheck = aggregateLocalHighscores_[eventName];
            }

            for (int i = 0; i < scoreCheck.Count; ++i)
            {
                if (gamer == scoreCheck[i].Gamer)
                {
                    return scoreCheck[i];
                }
            }
            if (isGlobal)
            {
                scoreCheck = aggregateLocalHighscores_[eventName];
                for (int i = 0; i < scoreCheck.Count; ++i)
                {
                    if (gamer == scoreCheck[i].Gamer)
                    {
                        return scoreCheck[i];
                    }
                }
            }
            return new Highscore() { Rank = -1, Gamer = gamer, Score = 0, EventName = eventName, IsLocal = true, IsGlobal = isGlobal };
        }

        /// <summary>
        /// Cleans up the component when it is disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Ends any pending session operation and disposes the session before the base cleanup.
            StopImmediately();

            base.Dispose(disposing);
        }

        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender, args);

            // Disabling the component tears networking down at once, and UpdateNewSession starts
            // new operations only while Enabled.
            if (!Enabled)
            {
                StopImmediately();
            }
        }

        /// <summary>
        /// Forces garbage creation back on so storage can run, and tears networking down. It then
        /// runs storage passes until a save succeeds and clears saveSoon_, or until 500 passes have
        /// gone by, which is at least five seconds of 10 ms sleeps.
        /// </summary>
        public void GameExiting()
        {
            if (eventList != null)
            {
                AllowGarbageCreation = true;
                saveSoon_ = true;
                StopImmediately();
                for (int i = 0; saveSoon_ && i < 500; ++i)
                {
                    UpdateScoreStorage();
                    System.Threading.Thread.Sleep(SLEEP_FOR_STORAGE_MS);
                }
            }
        }

        /// <summary>
        /// Storage runs every frame, even in trial mode. Everything after it is network work,
        /// skipped in trial mode and during backoff. Dead sessions are cleaned and disconnect
        /// timers updated before new operations start, and session traffic runs last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateScoreStorage(gameTime);

            base.Update(gameTime);

            if (Guide.IsTrialMode)
            {
                return;
            }

            UpdateInDeadSession();
            UpdateTimeToDisconnect(gameTime);

            if (backoffTime_ > 0.0f)
            {
                backoffTime_ -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                return;
            }

            // Any error while starting or finishing a session operation drops both the operation
            // and the session reference, then backs off for DISCONNECT_AFTER_QUIET seconds.
            try
            {
                UpdateNewSession();

                UpdateAsyncOperations(gameTime);
            }
            catch (Exception e)
            {
                async_ = null;
                session_ = null;
                inDeadSession = false;
                Trace.Write("HighcoreComponent: Exception while updating new session and asynchronous operations : ");
                Trace.WriteLine(e.Message);
                backoffTime_ = DISCONNECT_AFTER_QUIET;
            }

            if (session_ != null
                && !inDeadSession)
            {
                try
                {
                    // session_.Update can raise SessionEnded, whose handler may null session_ or
                    // mark it dead, hence the re-check.
                    session_.Update();
                    if (session_ == null || inDeadSession)
                    {
                        return;
                    }
                    LocalNetworkGamer localGamer = session_.LocalGamers[0];
                    // Each frame either drains incoming data, sends when a send is due, or ends
                    // the session once it is marked for disconnect and both timers have passed.
                    if (localGamer.IsDataAvailable)
                    {
                        UpdateReceive(gameTime);
                    }
                    else
                    {
                        if (HasSendData()
                            && (float)gameTime.TotalGameTime.TotalSeconds > nextSendTime)
                        {
                            UpdateSend(gameTime);
                        }
                        else if (timeToDisconnect_
                            && (float)gameTime.TotalGameTime.TotalSeconds > nextReceiveTime
                            && (float)gameTime.TotalGameTime.TotalSeconds > nextSendTime)
                        {
                            Trace.WriteLine("HighcoreComponent: Ending session");
                            session__SessionEnded(null, null);
                        }
                    }
                }
                catch (InvalidOperationException e)
                {
                    Trace.Write("HighcoreComponent: Exception while updating session and receiving scores : ");
                    Trace.WriteLine(e.Message);
                    if (allowGarbageCreation)
                    {
                        CleanupSession();
                    }
                    else
                    {
                        inDeadSession = true;
                    }
                    backoffTime_ = DISCONNECT_AFTER_QUIET;
                }
                catch (Exception e)
                {
                    Trace.Write("HighcoreComponent: Exception while updating session and receiving scores : ");
                    Trace.WriteLine(e.Message);
                    if (allowGarbageCreation)
                    {
                        CleanupSession();
                    }
                    else
                    {
                        inDeadSession = true;
                    }
                    backoffTime_ = DISCONNECT_AFTER_QUIET;
                }
            }
        }

        /// <summary>
        /// Requests a save at the next storage pass, bypassing the timed-save interval.
        /// </summary>
        public void SaveSoon()
        {
            saveSoon_ = true;
        }

        /// <summary>
        /// Unaggregated changes trigger a save only after nextSaveTime has passed, and a successful
        /// save pushes the next timed save TimeBetweenSaves ahead. Example: with 120 s and a save
        /// completing at 500 s, the next timed save comes no earlier than 620 s.
        /// </summary>
        private void UpdateScoreStorage(GameTime gameTime)
        {
            if (!aggregated_ && (float)gameTime.TotalGameTime.TotalSeconds > nextSaveTime)
            {
                saveSoon_ = true;
            }
            bool savedScores = UpdateScoreStorage();
            if (savedScores)
            {
                nextSaveTime = (float)gameTime.TotalGameTime.TotalSeconds + TimeBetweenSaves;
            }
        }

        /// <summary>
        /// One non-blocking step of the load and save state machine; returns true only on the pass
        /// that consumes a successful save. Nothing happens while garbage creation is off, when no
        /// load or save is wanted, or while storageDoor is held elsewhere.
        /// </summary>
        protected virtual bool UpdateScoreStorage()
        {
            bool savedScores = false;

            if (allowGarbageCreation && (userWantsToLoad_ || saveSoon_))
            {
                if (Monitor.TryEnter(storageDoor))
                {
                    if (!waitingForLoad && !loadJustCompleted)
                    {
                        // A save requested before any load has completed first requests a load,
                        // and the save below waits until that load's callback has fired.
                        if (saveSoon_ && !hasReadFile_)
                        {
                            userWantsToLoad_ = true;
                        }

                        if (userWantsToLoad_)
                        {
                            // Load returns whether an asynchronous load started; if none started,
                            // userWantsToLoad_ stays set and the load is tried again on the next
                            // pass.
                            waitingForLoad = Load();
                        }
                    }

                    if (!waitingForLoad || loadJustCompleted)
                    {
                        // A save starts after a finished load, after any score change or on an
                        // explicit request, provided no save is pending or waiting to be consumed.
                        // Scores are aggregated first so the saved tables are current.
                        if (loadSuccess || !aggregated_ || (saveSoon_ && !waitingForSave && !saveJustCompleted))
                        {
                            if (!aggregated_)
                            {
                                AggregateScores();
                            }
                            if (!waitingForSave && !saveJustCompleted)
                            {
                                waitingForSave = Save();
                            }
                        }
                    }

                    // A completed load, successful or not, counts as having read the file and
                    // queues a save of the merged tables.
                    if (loadJustCompleted)
                    {
                        userWantsToLoad_ = false;
                        hasReadFile_ = true;
                        saveSoon_ = true;
                        loadSuccess = false;
                        loadJustCompleted = false;
                    }

                    // A failed save leaves saveSoon_ set, so it is retried on the next pass.
                    if (saveJustCompleted)
                    {
                        if (saveSuccess)
                        {
                            savedScores = true;
                            saveSoon_ = false;
                        }

                        saveSuccess = false;
                        saveJustCompleted = false;
                    }

                    Monitor.Exit(storageDoor);
                }
            }

            return savedScores;
        }

        /// <summary>
        /// Takes storageDoor before setting the flags because the callback may run while the game
        /// thread is inside a storage pass.
        /// </summary>
        protected virtual void FinishedLoadScores(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForLoad = false;
                loadJustCompleted = true;
                loadSuccess = success;
            }
        }

        /// <summary>
        /// Asks StorageManager to load, passing each stored score through AddNewScore and reporting
        /// completion to FinishedLoadScores.
        /// </summary>
        protected virtual bool Load()
        {
            return StorageManager.Instance.LoadScores(
                new AddScoreCallback(AddNewScore),
                new AsynchLoadCallback(FinishedLoadScores));
        }

        /// <summary>
        /// Save callback, locked the same way as FinishedLoadScores.
        /// </summary>
        protected virtual void FinishedSaveScores(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForSave = false;
                saveJustCompleted = true;
                saveSuccess = success;
            }
        }

        /// <summary>
        /// Passes the live aggregate dictionaries, not copies; AggregateScores waits for
        /// waitingForSave to clear before it changes them.
        /// </summary>
        protected virtual bool Save()
        {
            return StorageManager.Instance.SaveScores(aggregateGlobalHighscores_, aggregateLocalHighscores_,
                new AsynchSaveCallback(FinishedSaveScores));
        }

        /// <summary>
        /// Completes any pending find, join or create by calling its End method, keeping a
        /// resulting session only long enough to dispose it. It then clears all send queues and
        /// disconnect flags. Errors are logged and ignored. Unlike CleanupSession, it does not
        /// record the session's duration.
        /// </summary>
        protected virtual void StopImmediately()
        {
            if (async_ != null)
            {
                try
                {
                    if (isCreate_)
                    {
                        session_ = NetworkSession.EndCreate(async_);
                    }
                    else if (isJoin_)
                    {
                        session_ = NetworkSession.EndJoin(async_);
                    }
                    else
                    {
                        NetworkSession.EndFind(async_);
                    }
                }
                catch (Exception)
                {
                    Trace.WriteLine("HighcoreComponent: Exception while stopping immediately");
                }
                async_ = null;
                isJoin_ = false;
                isCreate_ = false;
            }

            if (session_ != null)
            {
                try
                {
                        session_.Dispose();
                }
                catch (Exception)
                {
                    Trace.WriteLine("HighcoreComponent: Exception while disposing of session");
                }
                session_ = null;
                inDeadSession = false;
            }

            toSend_.Clear();
            hashSumsToSendTo.Clear();
            disconnectWhenAllSent = false;

            timeToDisconnect_ = false;
        }

        /// <summary>
        /// Folds the session's duration into the average before disposing of it. Example: from the
        /// seeded 315 s over 1 session, a 60 s session gives 375 / 2 = 187.5 s, and the average
        /// never drops below 30 s. Send queues and the dead-session flag are reset even without a
        /// session, and a save is requested when scores are unaggregated.
        /// </summary>
        protected virtual void CleanupSession()
        {
            if (session_ != null)
            {
                ++numberOfSessions;
                totalSessionDuration += (float)sessionDuration_;
                averageSessionDuration = totalSessionDuration / numberOfSessions;
                averageSessionDuration = Math.Max(averageSessionDuration, MIN_SESSION_DURATION);
                sessionDuration_ = 0.0f;
                timeToDisconnect_ = false;
                try
                {
                    session_.Dispose();
                }
                catch (Exception)
                {
                }
                session_ = null;
            }
            toSend_.Clear();
            hashSumsToSendTo.Clear();
            if (inDeadSession)
            {
                Trace.WriteLine("HighcoreComponent: Dead session cleaned up");
            }
            inDeadSession = false;
            disconnectWhenAllSent = false;

            if (!aggregated_)
            {
                saveSoon_ = true;
            }
        }

        /// <summary>
        /// Runs the deferred teardown of a session that was marked dead while garbage creation was
        /// off.
        /// </summary>
        private void UpdateInDeadSession()
        {
            if (inDeadSession && allowGarbageCreation)
            {
                CleanupSession();
            }
        }

        /// <summary>
        /// Marks the session for ending only while garbage creation is on, after
        /// MIN_SESSION_DURATION seconds, and when nothing is queued to send. A client, or a host
        /// with no remote gamers, is marked after 15 s past both timers. A client told Finished is
        /// marked after 3 s. A host with remote gamers is never marked here, since
        /// disconnectWhenAllSent is only set on clients.
        /// </summary>
        private void UpdateTimeToDisconnect(GameTime gameTime)
        {
            if (session_ != null
                && !inDeadSession)
            {
                sessionDuration_ += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (allowGarbageCreation)
                {
                    if (sessionDuration_ > MIN_SESSION_DURATION
                    && !HasSendData())
                    {
                        if (!session_.IsHost || session_.RemoteGamers.Count <= 0)
                        {
                            if ((float)gameTime.TotalGameTime.TotalSeconds > nextSendTime + DISCONNECT_AFTER_QUIET
                                && (float)gameTime.TotalGameTime.TotalSeconds > nextReceiveTime + DISCONNECT_AFTER_QUIET)
                            {
                                timeToDisconnect_ = true;
                            }
                        }
                        if (disconnectWhenAllSent)
                        {
                            if ((float)gameTime.TotalGameTime.TotalSeconds > nextReceiveTime + DISCONNECT_AFTER_ALL_RECEIVED_AND_NO_SEND_DATA
                                && (float)gameTime.TotalGameTime.TotalSeconds > nextSendTime + DISCONNECT_AFTER_ALL_RECEIVED_AND_NO_SEND_DATA)
                            {
                                timeToDisconnect_ = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spaces out sends: a host counts as one peer, while a client multiplies the gap by its
        /// number of remote gamers. Example: with sendFirst false, a client with 3 remote gamers
        /// waits 0.134 × 3 = 0.402 s. With garbage creation on, nextReceiveTime is the current
        /// time; otherwise it is pushed slightly ahead.
        /// </summary>
        protected void UpdateSendReceiveTimes(bool sendFirst, float currentGameTime)
        {
            float numberOfRemotePeers = 1;
            if (!session_.IsHost)
            {
                numberOfRemotePeers = session_.RemoteGamers.Count;
            }
            if (sendFirst)
            {
                nextSendTime = currentGameTime + 0.08400001f * numberOfRemotePeers;
                if (allowGarbageCreation)
                {
                    nextReceiveTime = currentGameTime;
                }
                else
                {
                    nextReceiveTime = currentGameTime + TIME_BETWEEN_PACKETS;
                }
            }
            else
            {
                nextSendTime = currentGameTime + TIME_BETWEEN_PACKETS * numberOfRemotePeers;
                if (allowGarbageCreation)
                {
                    nextReceiveTime = currentGameTime;
                }
                else
                {
                    nextReceiveTime = currentGameTime + 0.08400001f;
                }
            }
        }

        /// <summary>
        /// With no session and no pending operation, starts one for the first signed-in gamer
        /// allowed online sessions (any gamer in PlayerMatch). Once more than 9 hosts are
        /// remembered, it creates a session for up to 31 gamers with no private slots; otherwise it
        /// searches. The backoff is set to 15 s and cleared only when an operation starts, so a
        /// console with no eligible gamer retries every 15 s.
        /// </summary>
        private void UpdateNewSession()
        {
            if (Enabled
                && session_ == null
                && async_ == null)
            {
                backoffTime_ = DISCONNECT_AFTER_QUIET;
                for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[i];
                    if (netSessionType == NetworkSessionType.PlayerMatch
                        || gamer.Privileges.AllowOnlineSessions)
                    {
                        onlyTheGamerWithOnlinePrivileges[0] = gamer;
                        if (previousHosts_.Count > 9)
                        {
                            Trace.WriteLine("HighcoreComponent: Beginning PlayerMatch creation.");
                            async_ = NetworkSession.BeginCreate(
                                netSessionType,
                                onlyTheGamerWithOnlinePrivileges,
                                31, 0, identifier_, null, null);
                            isCreate_ = true;
                        }
                        else
                        {
                            Trace.WriteLine("HighcoreComponent: Beginning PlayerMatch find.");
                            async_ = NetworkSession.BeginFind(
                                netSessionType,
                                onlyTheGamerWithOnlinePrivileges,
                                null, null, null);
                        }
                        backoffTime_ = 0.0f;
                        break;
                    }
                }
                if (async_ == null)
                {
                    Trace.WriteLine("HighcoreComponent: No signed in gamer is allowed online sessions.");
                }
            }
        }

        /// <summary>
        /// Finishes a completed find, join or create. A failed join forgets the host and backs off,
        /// and a successful join queues our hash sums for the host. A completed create hooks up the
        /// host event handlers. A completed find tries a preferred host first, then any other
        /// joinable session, and creates a session of its own when nothing was joined and it has
        /// global scores to offer.
        /// </summary>
        private void UpdateAsyncOperations(GameTime gameTime)
        {
            if (async_ != null
                && async_.IsCompleted)
            {
                if (inDeadSession)
                {
                    Trace.WriteLine("HighcoreComponent: Should not be in a dead session and looking for a new session");
                    return;
                }
                if (isJoin_)
                {
                    isJoin_ = false;
                    try
                    {
                        session_ = NetworkSession.EndJoin(async_);
                    }
                    catch (NetworkSessionJoinException e)
                    {
                        if (hostOfSessionToJoin != null)
                        {
                            previousHosts_.Remove(hostOfSessionToJoin);
                        }
                        session_ = null;
                        Trace.Write("HighcoreComponent: ");
                        Trace.WriteLine(e.Message);
                        backoffTime_ = DISCONNECT_AFTER_QUIET;
                    }

                    async_ = null;
                    if (session_ != null)
                    {
                        // The client sends its hash sums to the host first; the host replies with
                        // the scores of events whose sums differ.
                        if (!hashSumsToSendTo.Contains(session_.Host))
                        {
                            hashSumsToSendTo.Add(session_.Host);
                        }
                        session_.GamerJoined += client__session__GamerJoined;
                        session_.SessionEnded += session__SessionEnded;
                    }
                    // Both timers are reset so the first hash-sum send is not delayed.
                    nextSendTime = (float)gameTime.TotalGameTime.TotalSeconds;
                    nextReceiveTime = (float)gameTime.TotalGameTime.TotalSeconds;
                }
                else
                {
                    if (isCreate_)
                    {
                        isCreate_ = false;
                        session_ = NetworkSession.EndCreate(async_);
                        async_ = null;
                        nextSendTime = (float)gameTime.TotalGameTime.TotalSeconds;
                        nextReceiveTime = (float)gameTime.TotalGameTime.TotalSeconds;
                        if (session_ != null)
                        {
                            session_.GamerJoined += session__GamerJoined;
                            session_.GamerLeft += session__GamerLeft;
                            session_.SessionEnded += session__SessionEnded;
                        }
                    }
                    else
                    {
                        // This backoff stays unless a join or create starts below, since each of
                        // those resets it to 0.
                        backoffTime_ = DISCONNECT_AFTER_QUIET;
                        AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(async_);

                        async_ = null;
                        bool beginJoinWasCalled = false;
                        string preferredHost = preferredHosts[PseudoRandom.Next(0, preferredHosts.Length)];
                        // A preferred host is tried only when it is not remembered or its cooldown
                        // has expired.
                        if (!previousHosts_.ContainsKey(preferredHost)
                            || (float)gameTime.TotalGameTime.TotalSeconds >= previousHosts_[preferredHost])
                        {
                            foreach (AvailableNetworkSession ans in availableSessions)
                            {
                                if (ans.HostGamertag == preferredHost)
                                {
                                    if (TryBeginJoin(gameTime, ans, availableSessions.Count))
                                    {
                                        beginJoinWasCalled = true;
                                        // After joining a preferred host, every preferred host is
                                        // put on cooldown for the average session duration times
                                        // the number of sessions found. Example: an average of 315
                                        // s with 3 sessions found puts them off for 945 s.
                                        for (int i = 0; i < preferredHosts.Length; ++i)
                                        {
                                            if (previousHosts_.ContainsKey(preferredHosts[i]))
                                            {
                                                previousHosts_[preferredHosts[i]] = (float)gameTime.TotalGameTime.TotalSeconds + averageSessionDuration * availableSessions.Count;
                                            }
                                            else
                                            {
                                                previousHosts_.Add(preferredHosts[i], (float)gameTime.TotalGameTime.TotalSeconds + averageSessionDuration * availableSessions.Count);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        if (!beginJoinWasCalled)
                        {
                            foreach (AvailableNetworkSession ans in availableSessions)
                            {
                                if (TryBeginJoin(gameTime, ans, availableSessions.Count))
                                {
                                    break;
                                }
                            }
                        }

                        // When nothing was joined, this console becomes a host only if it has
                        // global scores to offer; otherwise it searches again after the backoff.
                        if (!isJoin_ && haveGlobalHighScores)
                        {
                            for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
                            {
                                SignedInGamer gamer = Gamer.SignedInGamers[i];
                                if (netSessionType == NetworkSessionType.PlayerMatch
                                    || gamer.Privileges.AllowOnlineSessions)
                                {
                                    onlyTheGamerWithOnlinePrivileges[0] = gamer;
                                    Trace.WriteLine("HighcoreComponent: Beginning PlayerMatch creation.");
                                    async_ = NetworkSession.BeginCreate(
                                        netSessionType,
                                        onlyTheGamerWithOnlinePrivileges,
                                        31, 0, identifier_, null, null);
                                    isCreate_ = true;
                                    backoffTime_ = 0.0f;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins only sessions of the same game (property 0 matches) whose global hash sum
        /// (property 1) differs from ours and whose host is not on cooldown. A remembered host
        /// whose time has passed is forgotten when garbage creation is allowed. On joining, the
        /// host is stored with the current time, which means no cooldown until a later step sets
        /// one. Returns whether a join began.
        /// </summary>
        private bool TryBeginJoin(GameTime gameTime, AvailableNetworkSession ans, int hostCount)
        {
            if (ans.SessionProperties.Count < 2
                || identifier_[0] != ans.SessionProperties[0])
            {
                return false;
            }

            // Equal sums are taken to mean the global tables match, so there is nothing to trade.
            if (ans.SessionProperties[1] == globalScoresHashSum
                && ans.SessionProperties[1] != null)
            {
                Trace.Write("Not joining session ");
                Trace.Write(ans.HostGamertag);
                Trace.WriteLine(" because we have the same scores");
                return false;
            }
            bool doJoin = !previousHosts_.ContainsKey(ans.HostGamertag);
            if (!doJoin)
            {
                if ((float)gameTime.TotalGameTime.TotalSeconds >= previousHosts_[ans.HostGamertag])
                {
                    doJoin = true;
                    if (allowGarbageCreation)
                    {
                        previousHosts_.Remove(ans.HostGamertag);
                    }
                }
            }
            if (doJoin)
            {
                isJoin_ = true;
                Trace.WriteLine("HighcoreComponent: Beginning PlayerMatch join.");
                if (previousHosts_.ContainsKey(ans.HostGamertag))
                {
                    previousHosts_[ans.HostGamertag] = (float)gameTime.TotalGameTime.TotalSeconds;
                }
                else
                {
                    previousHosts_.Add(ans.HostGamertag, (float)gameTime.TotalGameTime.TotalSeconds);
                }
                hostOfSessionToJoin = ans.HostGamertag;
                async_ = NetworkSession.BeginJoin(ans, null, null);

                backoffTime_ = 0.0f;
            }

            return doJoin;
        }

        /// <summary>
        /// Drains packets until none remain or 12 scores have been read this frame; hash-sum and
        /// Finished packets do not count toward the limit. For a packet with an unknown id, the
        /// host removes the sender's machine. A truncated packet gets the same treatment and also
        /// stops the drain.
        /// </summary>
        protected virtual void UpdateReceive(GameTime gameTime)
        {
            LocalNetworkGamer localGamer = session_.LocalGamers[0];
            NetworkGamer sender = null;
            int received = 0;
            while (localGamer.IsDataAvailable)
            {
                localGamer.ReceiveData(reader_, out sender);
                try
                {
                    PacketIdentifier pi = (PacketIdentifier)reader_.ReadByte();

                    switch (pi)
                    {
                        case PacketIdentifier.Finished:
                            {
                                ReceiveFinished(sender);
                                break;
                            }
                        case PacketIdentifier.HashSums:
                            {
                                ReceiveHashSums(sender);
                                break;
                            }
                        case PacketIdentifier.Score:
                            {
                                received += ReceiveScore();
                                break;
                            }
                        default:
                            {
                                Trace.Write("Unrecognized PacketIdentifier from ");
                                Trace.WriteLine(sender.Gamertag);
                                if (session_.IsHost)
                                {
                                    Trace.WriteLine("Removing sender");
                                    try
                                    {
                                        sender.Machine.RemoveFromSession();
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                    }
                                }
                                break;
                            }
                    }
                }
                catch (EndOfStreamException)
                {
                    Trace.Write("HighcoreComponent: End of stream exception while receiving data from : ");
                    Trace.WriteLine(sender.Gamertag);
                    if (session_.IsHost)
                    {
                        Trace.WriteLine("Removing sender");
                        try
                        {
                            sender.Machine.RemoveFromSession();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                    break;
                }
                if (received >= MAX_SCORES_RECEIVED_PER_PACKET)
                {
                    break;
                }
            }
            if (received > 0)
            {
                Trace.Write("HighcoreComponent: Received ");
                Trace.Write(StringManager.Instance.IntStrings[received]);
                Trace.WriteLine(" high scores");
            }
        }

        protected void ReceiveFinished(NetworkGamer sender)
        {
            Trace.Write("HighcoreComponent: Gamer finished sending us data :");
            Trace.WriteLine(sender.Gamertag);
            // Only a client may disconnect early here; a host keeps serving its other peers.
            // Either side saves what it received.
            disconnectWhenAllSent = !session_.IsHost;
            saveSoon_ = true;
        }

        /// <summary>
        /// Reads one Int32 per event in our eventList order, which assumes both peers list events
        /// in the same order. For each sum that differs, a copy of that event's whole global list
        /// is queued for the sender, appended to any scores already queued for it.
        /// </summary>
        protected void ReceiveHashSums(NetworkGamer sender)
        {
            for (int i = 0; i < eventGlobalScoresHashSums.Length; i++)
            {
                int hashSum = reader_.ReadInt32();
                if (hashSum != eventGlobalScoresHashSums[i]
                    && aggregateGlobalHighscores_[eventList[i]] != null)
                {
                    Trace.Write("Will send scores for event : ");
                    Trace.Write(eventList[i]);
                    Trace.Write(" to ");
                    Trace.WriteLine(sender.Gamertag);
                    List<Highscore> highscoreTypeList = new List<Highscore>();
                    // SendScores consumes this copy without touching the aggregate list.
                    highscoreTypeList.InsertRange(0, aggregateGlobalHighscores_[eventList[i]]);

                    if (toSend_.ContainsKey(sender))
                    {
                        toSend_[sender].AddRange(highscoreTypeList);
                    }
                    else
                    {
                        toSend_.Add(sender, highscoreTypeList);
                    }
                }
            }
        }

        /// <summary>
        /// Reads into the shared tempHighscore and adds it; when Read returns false, the score is
        /// dropped. Returns the count of scores taken, 1 or 0.
        /// </summary>
        protected int ReceiveScore()
        {
            if (tempHighscore.Read(reader_))
            {
                AddNewScore(tempHighscore);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Hash sums go out before any scores, to one peer per call.
        /// </summary>
        protected virtual void UpdateSend(GameTime gameTime)
        {
            if (hashSumsToSendTo.Count > 0)
            {
                SendHashSums(gameTime);
            }
            else
            {
                SendScores(gameTime);
            }
        }

        /// <summary>
        /// Sends our per-event sums to the first waiting peer, reliable and in order, then removes
        /// that peer from the hash queue.
        /// </summary>
        protected void SendHashSums(GameTime gameTime)
        {
            NetworkGamer sendTo = hashSumsToSendTo[0];
            writer_.Write((byte)PacketIdentifier.HashSums);
            for (int i = 0; i < eventGlobalScoresHashSums.Length; ++i)
            {
                writer_.Write(eventGlobalScoresHashSums[i]);
            }
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.ReliableInOrder, sendTo);
            UpdateSendReceiveTimes(false, (float)gameTime.TotalGameTime.TotalSeconds);
            RemoveGamerFromHashSend(sendTo);
        }

        /// <summary>
        /// Sends one score per packet, taking each gamer's list from the end so the lowest-ranked
        /// scores go first, until 12 have gone out in total. A score whose Write returns false is
        /// dropped unsent. A gamer found with an empty list gets a Finished packet and ends this
        /// call. Its removal waits until after the loop, because removing from toSend_ inside the
        /// foreach would invalidate the enumerator.
        /// </summary>
        protected void SendScores(GameTime gameTime)
        {
            NetworkGamer gamerToRemove = null;
            int sentScores = 0;
            foreach (KeyValuePair<NetworkGamer, List<Highscore>> kvp in toSend_)
            {
                int sentScoresToGamer = 0;
                do
                {
                    if (kvp.Value.Count == 0)
                    {
                        SendFinishScores(kvp.Key);
                        gamerToRemove = kvp.Key;
                        break;
                    }
                    writer_.Write((byte)PacketIdentifier.Score);
                    if (kvp.Value[kvp.Value.Count - 1].Write(writer_))
                    {
                        session_.LocalGamers[0].SendData(writer_, SendDataOptions.ReliableInOrder, kvp.Key);
                        ++sentScoresToGamer;
                        ++sentScores;
                    }
                    kvp.Value.RemoveAt(kvp.Value.Count - 1);
                }
                while (sentScores < MAX_SCORES_SENT_PER_PACKET);

                if (sentScoresToGamer > 0)
                {
                    Trace.Write("HighcoreComponent: Sent high scores to ");
                    Trace.WriteLine(kvp.Key.Gamertag);
                }
                if (sentScores >= MAX_SCORES_SENT_PER_PACKET || gamerToRemove != null)
                {
                    break;
                }
            }
            // The timers move only when scores were sent; a call that sent just a Finished packet
            // leaves them unchanged.
            if (sentScores > 0)
            {
                UpdateSendReceiveTimes(false, (float)gameTime.TotalGameTime.TotalSeconds);
            }
            if (gamerToRemove != null)
            {
                Trace.Write("HighcoreComponent: Removing ");
                Trace.Write(gamerToRemove.Gamertag);
                Trace.WriteLine(" from list of score send destinations because they have received all my high scores");
                RemoveGamerFromScoreSend(gamerToRemove);
            }
        }

        protected virtual void SendFinishScores(NetworkGamer toGamer)
        {
            Trace.Write("HighcoreComponent: Sending a finished message to ");
            Trace.WriteLine(toGamer.Gamertag);
            writer_.Write((byte)PacketIdentifier.Finished);
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.ReliableInOrder, toGamer);
        }

        /// <summary>
        /// True while any peer is queued for hash sums or scores; it holds off quiet-time
        /// disconnects.
        /// </summary>
        protected virtual bool HasSendData()
        {
            return toSend_.Count > 0 || hashSumsToSendTo.Count > 0;
        }

        protected virtual bool HasSendDataFor(NetworkGamer gamer)
        {
            return toSend_.ContainsKey(gamer) || hashSumsToSendTo.Contains(gamer);
        }

        /// <summary>
        /// Update also calls this directly to end a quiet session. It tears the session down, or
        /// only marks it dead while garbage creation is off, and backs off 15 s before searching
        /// again.
        /// </summary>
        void session__SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Trace.WriteLine("HighcoreComponent: SessionEnded");
            if (allowGarbageCreation)
            {
                CleanupSession();
            }
            else
            {
                Trace.WriteLine("HighcoreComponent: Now in a dead session!");
                inDeadSession = true;
            }
            backoffTime_ = DISCONNECT_AFTER_QUIET;
        }

        /// <summary>
        /// Host handler: drops the departed gamer's queued data and requests a save of whatever it
        /// sent.
        /// </summary>
        void session__GamerLeft(object sender, GamerLeftEventArgs e)
        {
            Trace.Write("HighcoreComponent: ");
            Trace.Write(e.Gamer.Gamertag);
            Trace.WriteLine(" left the session. Removing from send data.");
            RemoveGamerFromSendData(e.Gamer);
            saveSoon_ = true;
        }

        /// <summary>
        /// Client handler: turns off voice to each remote gamer that joins.
        /// </summary>
        void client__session__GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                foreach (LocalNetworkGamer localGamer in session_.LocalGamers)
                {
                    localGamer.EnableSendVoice(e.Gamer, false);
                }
            }
        }

        /// <summary>
        /// Host handler: also turns off voice, and queues our hash sums for each joining peer. The
        /// reference comparison skips the host's own local gamer.
        /// </summary>
        void session__GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                foreach (LocalNetworkGamer localGamer in session_.LocalGamers)
                {
                    localGamer.EnableSendVoice(e.Gamer, false);
                }
            }
            if ((object)e.Gamer == session_.LocalGamers[0])
            {
                return;
            }
            Trace.Write("HighcoreComponent: ");
            Trace.Write(e.Gamer.Gamertag);
            Trace.WriteLine(" joined the session");
            if (!hashSumsToSendTo.Contains(e.Gamer))
            {
                hashSumsToSendTo.Add(e.Gamer);
            }
        }

        /// <summary>
        /// Drops the gamer's score queue; while garbage creation is off, the list and gamer are
        /// kept referenced instead.
        /// </summary>
        private void RemoveGamerFromScoreSend(NetworkGamer toRemove)
        {
            if (toSend_.ContainsKey(toRemove))
            {
                if (!allowGarbageCreation)
                {
                    List<Highscore> garbageScoreList = null;
                    toSend_.TryGetValue(toRemove, out garbageScoreList);
                    if (garbageScoreList != null)
                    {
                        garbageScoreLists.Add(garbageScoreList);
                    }

                    if (!garbageGamers.Contains(toRemove))
                    {
                        garbageGamers.Add(toRemove);
                    }
                }
                toSend_.Remove(toRemove);
            }
        }

        private void RemoveGamerFromHashSend(NetworkGamer toRemove)
        {
            if (hashSumsToSendTo.Contains(toRemove))
            {
                if (!allowGarbageCreation && !garbageGamers.Contains(toRemove))
                {
                    garbageGamers.Add(toRemove);
                }
                hashSumsToSendTo.Remove(toRemove);
            }
        }

        /// <summary>
        /// Removes the gamer from both send queues.
        /// </summary>
        protected virtual void RemoveGamerFromSendData(NetworkGamer toRemove)
        {
            RemoveGamerFromScoreSend(toRemove);
            RemoveGamerFromHashSend(toRemove);
        }

        /// <summary>
        /// Callers must hold storageDoor: the wait releases it so FinishedSaveScores can clear
        /// waitingForSave, and Monitor.Exit throws SynchronizationLockException when the lock is
        /// not held. Pending scores are moved into the aggregate lists. Every list is sorted,
        /// ranked from 1 and trimmed to the cap, and the global lists are hash-summed.
        /// HighscoresChanged fires when anything was merged or an entry was edited in place.
        /// </summary>
        protected virtual void AggregateScores()
        {
            if (!allowGarbageCreation)
            {
                return;
            }
            while (waitingForSave)
            {
                Trace.WriteLine("HS: Spinning");
                Monitor.Exit(storageDoor);
                System.Threading.Thread.Sleep(SLEEP_FOR_STORAGE_MS);
                Monitor.Enter(storageDoor);
            }

            bool savedGlobalScores = forceHighScoresChanged;
            Trace.WriteLine("request tempHighscore");
            lock (tempHighscore)
            {
                Trace.WriteLine("locked tempHighscore");
                foreach (KeyValuePair<string, List<Highscore>> kvp in newGlobalScores)
                {
                    foreach (Highscore newGlobalScore in kvp.Value)
                    {
                        savedGlobalScores = true;
                        // The moved entries are the clones made by AddNewGlobalScore and
                        // AddNewLocalScore; both pending dictionaries are emptied afterwards.
                        aggregateGlobalHighscores_[newGlobalScore.EventName].Add(newGlobalScore);
                    }
                }
                newGlobalScores.Clear();

                foreach (KeyValuePair<string, List<Highscore>> kvp in newLocalScores)
                {
                    foreach (Highscore newLocalScore in kvp.Value)
                    {
                        savedGlobalScores = true;
                        aggregateLocalHighscores_[newLocalScore.EventName].Add(newLocalScore);
                    }
                }
                newLocalScores.Clear();
            }

            for (int i = 0; i < eventList.Length; i++)
            {
                List<Highscore> scoreTypeList = aggregateGlobalHighscores_[eventList[i]];

                // Sorts the global list on the first pass and the local list on the second, using
                // Highscore's own ordering.
                for (int j = 0; j < 2; ++j)
                {
                    if (scoreTypeList.Count > 0)
                    {
                        scoreTypeList.Sort();
                    }
                    scoreTypeList = aggregateLocalHighscores_[eventList[i]];
                }
            }
            haveGlobalHighScores = false;
            globalScoresHashSum = 0;
            for (int i = 0; i < eventList.Length; i++)
            {
                List<Highscore> globalEventHighScoreList = aggregateGlobalHighscores_[eventList[i]];
                // Ranks are set before trimming, so the entries kept hold ranks 1 to
                // MaxAggregateCountPerEvent.
                for (int k = 0; k < globalEventHighScoreList.Count; ++k)
                {
                    globalEventHighScoreList[k].Rank = k + 1;
                }
                haveGlobalHighScores |= globalEventHighScoreList.Count > 0;
                RemoveExcessGlobalHighScores(globalEventHighScoreList);
                CalculateEventGlobalScoresHashSums(i, globalEventHighScoreList);
                globalScoresHashSum += eventGlobalScoresHashSums[i];

                List<Highscore> localEventHighScoreList = aggregateLocalHighscores_[eventList[i]];
                for (int k = 0; k < localEventHighScoreList.Count; ++k)
                {
                    localEventHighScoreList[k].Rank = k + 1;
                }
                RemoveExcessLocalHighScores(localEventHighScoreList);
            }

            // Publishing the total as property 1 lets TryBeginJoin on other consoles skip this
            // session when their sum is equal; only a host can update the live session's
            // properties.
            identifier_[1] = globalScoresHashSum;
            if (session_ != null
                && session_.IsHost)
            {
                session_.SessionProperties[1] = globalScoresHashSum;
            }

            aggregated_ = true;
            if (HighscoresChanged != null)
            {
                if (savedGlobalScores)
                {
                    HighscoresChanged(this);
                }
            }
            forceHighScoresChanged = false;
        }

        /// <summary>
        /// Adds up the entries' cheap hash codes, so the sum does not depend on the order of the
        /// list.
        /// </summary>
        protected virtual void CalculateEventGlobalScoresHashSums(int eventIndex, List<Highscore> globalEventHighScoreList)
        {
            eventGlobalScoresHashSums[eventIndex] = 0;
            for (int k = 0; k < globalEventHighScoreList.Count; ++k)
            {
                eventGlobalScoresHashSums[eventIndex] += globalEventHighScoreList[k].GetCheapHashCode();
            }
        }

        /// <summary>
        /// Drops entries past the cap from the list and from the per-gamer index, and forgets
        /// gamers left with no entries. Example: with a cap of 100 and 103 entries, indices 100 to
        /// 102 are removed.
        /// </summary>
        protected virtual void RemoveExcessGlobalHighScores(List<Highscore> globalEventHighScoreList)
        {
            if (globalEventHighScoreList.Count > MaxAggregateCountPerEvent)
            {
                List<string> removableGamers = new List<string>();
                for (int j = MaxAggregateCountPerEvent; j < globalEventHighScoreList.Count; ++j)
                {
                    Highscore removableHighscore = globalEventHighScoreList[j];

                    if (allGlobalScores.ContainsKey(removableHighscore.Gamer))
                    {
                        allGlobalScores[removableHighscore.Gamer].Remove(removableHighscore);
                        if (allGlobalScores[removableHighscore.Gamer].Count <= 0)
                        {
                            removableGamers.Add(removableHighscore.Gamer);
                        }
                    }
                }
                foreach (string removable in removableGamers)
                {
                    allGlobalScores.Remove(removable);
                }
                globalEventHighScoreList.RemoveRange(MaxAggregateCountPerEvent, globalEventHighScoreList.Count - MaxAggregateCountPerEvent);
            }
        }

        /// <summary>
        /// Same as RemoveExcessGlobalHighScores, applied to the local tables.
        /// </summary>
        protected virtual void RemoveExcessLocalHighScores(List<Highscore> localEventHighScoreList)
        {
            if (localEventHighScoreList.Count > MaxAggregateCountPerEvent)
            {
                List<string> removableGamers = new List<string>();
                for (int j = MaxAggregateCountPerEvent; j < localEventHighScoreList.Count; ++j)
                {
                    Highscore removableHighscore = localEventHighScoreList[j];

                    if (allLocalScores.ContainsKey(removableHighscore.Gamer))
                    {
                        allLocalScores[removableHighscore.Gamer].Remove(removableHighscore);
                        if (allLocalScores[removableHighscore.Gamer].Count <= 0)
                        {
                            removableGamers.Add(removableHighscore.Gamer);
                        }
                    }
                }
                foreach (string removable in removableGamers)
                {
                    allLocalScores.Remove(removable);
                }
                localEventHighScoreList.RemoveRange(MaxAggregateCountPerEvent, localEventHighScoreList.Count - MaxAggregateCountPerEvent);
            }
        }
    }
}
