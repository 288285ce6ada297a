/*
 * Adds per-event replay ghosts to the high-score component. A ghost is compressed byte data keyed
 * by event and gamer tag, kept in a global set and a local set. New ghosts go first into staging
 * dictionaries. AggregateScores merges them into the main dictionaries, where a higher or equal
 * score wins, and only then runs the base aggregation. Loading and saving chain the base score
 * storage with StorageManager ghost storage, and the base hears of completion only once both
 * halves are done. In a network session, peers swap scores, request missing ghosts event by event,
 * and stream each ghost as GhostStart, 512-byte Ghost chunks and GhostEnd, one packet per
 * UpdateSend call.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Fentato.Engine
{
    public class GhostHighscoreComponent : HighscoreComponent
    {
        /// <summary>
        /// Upper bound on the payload of one Ghost packet. SendGhostContinue never writes more than
        /// this many ghost bytes per call.
        /// </summary>
        public static readonly int COMPRESSED_GHOST_PACKET_SIZE = 512;
        public static readonly int MAX_COMPRESSED_GHOST_PACKETS = 96;
        /// <summary>
        /// 96 * 512 = 49152 bytes. Every receive buffer is allocated at this size, and a GhostStart
        /// length above it marks the buffer corrupted.
        /// </summary>
        public static readonly int MAX_COMPRESSED_GHOST_SIZE = MAX_COMPRESSED_GHOST_PACKETS * COMPRESSED_GHOST_PACKET_SIZE;
        
        /// <summary>
        /// Mutable and shared by all instances. It sets the initial dictionary capacity, how many
        /// top ranks per event are checked for missing ghosts, and the rank from which
        /// RemoveExcessGhosts starts trimming.
        /// </summary>
        public static int MaxGhostsPerEvent = 10;
        
        #region Ghosts
        
        // An array of dictionaries with 
        // key : nick of the gamer for the event
        // value : compressed ghost data
        // 
        // Array index corresponds to the array of events.
        Dictionary<string, Ghost>[] globalEventGamerGhosts;
        // Dictionary of gamers' ghosts per event.
        Dictionary<string, Dictionary<string, Ghost>> globalDictEventGamerGhosts;
        
        // Temporary dictionaries that are filled as the final ghosts
        // are either received (in which case they're identical to the
        // dictionaries above), or they are found locally (before being sent
        // or being compared to received identical ghosts).  They're all purged
        // at the end of a session.
        // 
        // Keyed by event name.
        Dictionary<string, Dictionary<string, Ghost>> globalNewEventGamerGhosts;

        // An array of dictionaries with 
        // key : nick of the gamer for the event
        // value : compressed ghost data
        // 
        // Array index corresponds to the array of events.
        Dictionary<string, Ghost>[] localEventGamerGhosts;
        // Dictionary of gamers' ghosts per event.
        Dictionary<string, Dictionary<string, Ghost>> localDictEventGamerGhosts;
        
        // Temporary dictionaries that are filled as the final ghosts
        // are either received (in which case they're identical to the
        // dictionaries above), or they are found locally (before being sent
        // or being compared to received identical ghosts).  They're all purged
        // at the end of a session.
        // 
        // Keyed by event name.
        Dictionary<string, Dictionary<string, Ghost>> localNewEventGamerGhosts;

        /// <summary>
        /// Each storage operation uses three flags: waiting means a request is in flight, completed
        /// means its callback has fired, and success holds the callback's result.
        /// UpdateStorageState pairs the scores flags with the ghosts flags and resets them after
        /// reporting.
        /// </summary>
        bool waitingForScoresLoad = false;
        bool loadScoresSuccess = false;
        bool loadScoresCompleted = false;
        
        bool waitingForGhostsLoad = false;
        bool loadGhostsSuccess = false;
        bool loadGhostsCompleted = false;
        
        bool waitingForScoresSave = false;
        bool saveScoresSuccess = false;
        bool saveScoresCompleted = false;
        
        bool waitingForGhostsSave = false;
        bool saveGhostsSuccess = false;
        bool saveGhostsCompleted = false;
        
        #endregion Ghosts
        
        #region 360 to 360 send/receive management

        /// <summary>
        /// Names a ghost by gamer tag and exact score. The peer that receives the request grants it
        /// only if it holds a global ghost with exactly that score.
        /// </summary>
        class GhostRequest
        {
            public string GamerTag;
            public long Score;

            public GhostRequest(string gamerTag, long score)
            {
                GamerTag = gamerTag;
                Score = score;
            }
        }
        
        /// <summary>
        /// Written as the first byte of every packet and read back by a direct cast, so the order
        /// of members fixes the wire value of each. Finished is 0 and GhostEnd is 8. Count (9)
        /// serves UpdateReceive as a "nothing read yet" value, and any byte at or above it falls to
        /// the default branch.
        /// </summary>
        enum PacketIdentifier : byte
        {
            Finished,
            HashSums,
            Score,
            FinishedScores,
            GhostsRequest,
            FinishedGhostsRequest,
            GhostStart,
            Ghost,
            GhostEnd,
            Count,
        }
        
        /// <summary>
        /// Per peer, then per event, the requests still to go out. SendGhostRequests removes one
        /// event per call and removes the peer once its inner dictionary is empty, so an empty
        /// inner dictionary is never left stored.
        /// </summary>
        Dictionary<NetworkGamer, Dictionary<string, List<GhostRequest>>> ghostRequestsToSend = new Dictionary<NetworkGamer, Dictionary<string, List<GhostRequest>>>(32);
                
        /// <summary>
        /// A ghost queued for one peer. BufferIndex is the offset of the next byte to send, and
        /// CompressedGhost refers to the same array held in the global ghost dictionaries.
        /// </summary>
        class SendGhost
        {
            public string Event;
            public string GamerTag;
            public long Score;
            
            public int BufferIndex;
            public byte[] CompressedGhost;

            public SendGhost(string eventName, string gamerTag, long score, byte[] compressedGhost)
            {
                Event = eventName;
                GamerTag = gamerTag;
                Score = score;
                CompressedGhost = compressedGhost;
                BufferIndex = 0;
            }
        }
        /// <summary>
        /// Queue of ghosts granted to each peer. Only one ghost, across all peers, is streamed at a
        /// time through currentlySendingGhost and currentlySendingGhostTo. While it is non-null,
        /// UpdateSend continues it before starting another.
        /// </summary>
        Dictionary<NetworkGamer, List<SendGhost>> ghostsToSend = new Dictionary<NetworkGamer, List<SendGhost>>(32);
        SendGhost currentlySendingGhost;
        NetworkGamer currentlySendingGhostTo;
                
        /// <summary>
        /// Reassembly buffer for the ghost a given peer is currently streaming. The array is always
        /// MAX_COMPRESSED_GHOST_SIZE long and is reused for later ghosts through Initialise.
        /// BufferLength is the length declared in GhostStart, not the array size.
        /// </summary>
        class ReceiveGhostBuffer
        {
            public string Event;
            public string GamerTag;
            public long Score;
            public byte[] CompressedGhost;
            
            int bufferIndex;
            
            int bufferLength;
            public int BufferLength { get { return bufferLength; } }
            bool corrupted;
            public bool Corrupted { get { return corrupted; } }

            /// <summary>
            /// Allocates the full-size array once; later ghosts from the same peer only call
            /// Initialise.
            /// </summary>
            public ReceiveGhostBuffer(string eventName, string gamerTag, long score, int bufferLength)
            {
                CompressedGhost = new byte[MAX_COMPRESSED_GHOST_SIZE];
                Initialise(eventName, gamerTag, score, bufferLength);
            }
            
            /// <summary>
            /// Resets the write position for a new ghost. A declared length below 0 or above 49152
            /// (for example -1 or 50000) sets corrupted and shrinks the length to 0.
            /// </summary>
            public void Initialise(string eventName, string gamerTag, long score, int bufferLength)
            {
                Event = eventName;
                GamerTag = gamerTag;
                Score = score;
                if (bufferLength < 0 || bufferLength > CompressedGhost.Length)
                {
                    corrupted = true;
                    bufferLength = 0;
                }
                this.bufferLength = bufferLength;
                bufferIndex = 0;
            }
            
            /// <summary>
            /// Appends a whole chunk only if it fits within the declared length. Otherwise it sets
            /// corrupted and moves the write position back to 0, dropping the chunk.
            /// </summary>
            public void AppendGhostData(byte[] ghostData)
            {
                if (bufferIndex + ghostData.Length <= bufferLength)
                {
                    Array.Copy(ghostData, 0, CompressedGhost, bufferIndex, ghostData.Length);
                    bufferIndex += ghostData.Length;
                }
                else
                {
                    corrupted = true;
                    bufferIndex = 0;
                }
            }
            
            /// <summary>
            /// Always reads exactly dataLength bytes from the stream, even on overflow. For
            /// example, with length 1000, index 768 and a 512-byte chunk, newIndex is 1280, which
            /// exceeds 1000; the buffer is marked corrupted, and the chunk is read into positions 0
            /// to 511. A negative dataLength reads nothing. A short stream makes ReadByte throw
            /// EndOfStreamException, which UpdateReceive handles.
            /// </summary>
            public void AppendGhostData(int dataLength, PacketReader readStream)
            {
                int newIndex = bufferIndex + dataLength;
                if (newIndex > bufferLength)
                {
                    corrupted = true;
                    bufferIndex = 0;
                    newIndex = dataLength;
                }
                while (bufferIndex < newIndex)
                {
                    byte value = readStream.ReadByte();
                    // After an overflow reset, a chunk longer than the array would run past its
                    // end. Those extra bytes are still read from the stream but thrown away.
                    if (bufferIndex < CompressedGhost.Length)
                    {
                        CompressedGhost[bufferIndex] = value;
                    }
                    bufferIndex++;
                }
            }
        }
        /// <summary>
        /// finishedGhostRequests lists peers still owed a FinishedGhostsRequest packet, which
        /// SendFinishedGhostRequests sends one per UpdateSend call.
        /// </summary>
        Dictionary<NetworkGamer, ReceiveGhostBuffer> receiveGhostBuffers = new Dictionary<NetworkGamer, ReceiveGhostBuffer>(32);
        List<NetworkGamer> finishedGhostRequests = new List<NetworkGamer>(32);
        
        /// <summary>
        /// sentFinishedTo ensures Finished goes to each peer at most once per session.
        /// waitingForGhostRequest holds peers that were sent hash sums and have not yet answered
        /// with FinishedGhostsRequest; while a peer is listed, HasSendDataFor holds back its
        /// Finished.
        /// </summary>
        List<NetworkGamer> sentFinishedTo = new List<NetworkGamer>(32);
        List<NetworkGamer> waitingForGhostRequest = new List<NetworkGamer>(32);
        
        #endregion 360 to 360 send/receive management
        
        #region Garbage
        
        /// <summary>
        /// The base setter assigns allowGarbageCreation. Once it reads true, every parked object in
        /// this class's garbage lists is released by clearing the lists.
        /// </summary>
        public override bool AllowGarbageCreation
        {
            get
            {
                return allowGarbageCreation;
            }
            set
            {
                base.AllowGarbageCreation = value;
                
                if (allowGarbageCreation)
                {
                    garbageCompressedGhosts.Clear();
                    garbageGhostRequests.Clear();
                    garbageGhostRequestDicts.Clear();
                    garbageSendGhosts.Clear();
                    garbageSendGhostLists.Clear();
                    garbageGhostReceiveBuffers.Clear();
                }
            }
        }
        
        /// <summary>
        /// While garbage creation is disallowed, discarded objects are added to these lists instead
        /// of being dropped, so they stay referenced until AllowGarbageCreation turns true.
        /// Capacities are preset to 256, or 32 for receive buffers.
        /// </summary>
        List<List<GhostRequest>> garbageGhostRequests = new List<List<GhostRequest>>(256);
        List<Dictionary<string, List<GhostRequest>>> garbageGhostRequestDicts = new List<Dictionary<string, List<GhostRequest>>>(256);
        
        List<SendGhost> garbageSendGhosts = new List<SendGhost>(256);
        List<List<SendGhost>> garbageSendGhostLists = new List<List<SendGhost>>(256);
        
        List<ReceiveGhostBuffer> garbageGhostReceiveBuffers = new List<ReceiveGhostBuffer>(32);
        
        /// <summary>
        /// Starts at 96 * 10 = 960 entries; SetEventList replaces it with a list sized for the
        /// number of events.
        /// </summary>
        List<byte[]> garbageCompressedGhosts = new List<byte[]>(MAX_COMPRESSED_GHOST_PACKETS * MaxGhostsPerEvent);
        
        #endregion Garbage
        
        #region Initialisation

        /// <summary>
        /// AddDefaultGhosts indexes globalNewEventGamerGhosts by event name, so the ghost
        /// dictionaries must already exist for each event named in defaultScores when it runs.
        /// </summary>
        public GhostHighscoreComponent(Game g, NetworkSessionType netSessionType, NetworkSessionProperties identifier, string[] eventList, Dictionary<string, List<int>> medalScores, List<Highscore> defaultScores, List<Ghost> defaultGhosts, long minScore, long maxScore) : base(g, netSessionType, identifier, eventList, medalScores, defaultScores, minScore, maxScore)
        {
            AddDefaultGhosts(defaultScores, defaultGhosts);
        }
        
        /// <summary>
        /// Rebuilds the event structures first, then stages the default ghosts into the new global
        /// dictionaries.
        /// </summary>
        public void SetEventList(string[] eventList, Dictionary<string, List<int>> medalScores, List<Highscore> defaultScores, List<Ghost> defaultGhosts)
        {
            SetEventList(eventList, medalScores, defaultScores);
            AddDefaultGhosts(defaultScores, defaultGhosts);
        }

        /// <summary>
        /// Blocks the calling thread, polling UpdateScoreStorage every 10 ms, until no ghost load
        /// or save is in flight, so the dictionaries are not replaced while storage callbacks may
        /// still use them.
        /// </summary>
        public override void SetEventList(string[] eventList, Dictionary<string, List<int>> medalScores, List<Highscore> defaultScores)
        {
            while (waitingForGhostsLoad || waitingForGhostsSave)
            {
                System.Threading.Thread.Sleep(10);
                UpdateScoreStorage();
            }
            
            // Old references are captured before the base call so that ghosts of events that stay
            // in the list can be carried into the new arrays.
            string[] oldEventList = this.eventList;
            Dictionary<string, Ghost>[] oldGlobalEventGamerGhosts = globalEventGamerGhosts;
            Dictionary<string, Ghost>[] oldLocalEventGamerGhosts = localEventGamerGhosts;
            Dictionary<string, Dictionary<string, Ghost>> oldGlobalNewEventGamerGhosts = globalNewEventGamerGhosts;
            Dictionary<string, Dictionary<string, Ghost>> oldLocalNewEventGamerGhosts = localNewEventGamerGhosts;
            
            
            base.SetEventList(eventList, medalScores, defaultScores);
            
            globalEventGamerGhosts = new Dictionary<string, Ghost>[eventList.Length];
            globalDictEventGamerGhosts = new Dictionary<string, Dictionary<string, Ghost>>(eventList.Length);
            globalNewEventGamerGhosts = new Dictionary<string, Dictionary<string, Ghost>>(eventList.Length);
            localEventGamerGhosts = new Dictionary<string, Ghost>[eventList.Length];
            localDictEventGamerGhosts = new Dictionary<string, Dictionary<string, Ghost>>(eventList.Length);
            localNewEventGamerGhosts = new Dictionary<string, Dictionary<string, Ghost>>(eventList.Length);
            
            // Matches each new event to an old one by name. For example, with old [A, B] and new
            // [B, C], B keeps both its main and staging dictionaries, C gets fresh empty ones, and
            // A's ghosts are dropped.
            for (int i = 0; i < eventList.Length; ++i)
            {
                if (oldGlobalEventGamerGhosts != null && oldEventList != null && oldGlobalNewEventGamerGhosts != null)
                {
                    for (int oldIndex = 0; oldIndex < oldEventList.Length; ++oldIndex)
                    {
                        if (eventList[i] == oldEventList[oldIndex])
                        {
                            globalEventGamerGhosts[i] = oldGlobalEventGamerGhosts[oldIndex];
                            // The old staging dictionary is looked up by the same name. Both
                            // dictionaries were created together for every old event, so the key
                            // is present.
                            globalNewEventGamerGhosts.Add(eventList[i], oldGlobalNewEventGamerGhosts[oldEventList[oldIndex]]);
                            break;
                        }
                    }
                }

                if (oldLocalEventGamerGhosts != null && oldEventList != null && oldLocalNewEventGamerGhosts != null)
                {
                    for (int oldIndex = 0; oldIndex < oldEventList.Length; ++oldIndex)
                    {
                        if (eventList[i] == oldEventList[oldIndex])
                        {
                            localEventGamerGhosts[i] = oldLocalEventGamerGhosts[oldIndex];
                            localNewEventGamerGhosts.Add(eventList[i], oldLocalNewEventGamerGhosts[oldEventList[oldIndex]]);
                            break;
                        }
                    }
                }

                // A fresh staging dictionary is made only alongside a fresh main dictionary, which
                // keeps the two collections in step per event.
                if (globalEventGamerGhosts[i] == null)
                {
                    globalEventGamerGhosts[i] = new Dictionary<string, Ghost>(MaxGhostsPerEvent);
                    globalNewEventGamerGhosts.Add(eventList[i], new Dictionary<string, Ghost>(MaxGhostsPerEvent));
                }
                if (localEventGamerGhosts[i] == null)
                {
                    localEventGamerGhosts[i] = new Dictionary<string, Ghost>(MaxGhostsPerEvent);
                    localNewEventGamerGhosts.Add(eventList[i], new Dictionary<string, Ghost>(MaxGhostsPerEvent));
                }
                
                // The name-keyed dictionaries share the same Dictionary instances as the
                // index-keyed arrays. A change made through either one is seen by both, so
                // CalculateEventGlobalScoresHashSums, which uses the array, sees merges made by
                // name.
                globalDictEventGamerGhosts.Add(eventList[i], globalEventGamerGhosts[i]);
                localDictEventGamerGhosts.Add(eventList[i], localEventGamerGhosts[i]);
            }
            
            
            // Resize Garbage
            List<byte[]> newGarbageCompressedGhosts = new List<byte[]>(MAX_COMPRESSED_GHOST_PACKETS * MaxGhostsPerEvent * eventList.Length);
            // The new capacity is 960 per event, for example 2880 for three events. Already parked
            // arrays are copied across so they stay referenced.
            newGarbageCompressedGhosts.AddRange(garbageCompressedGhosts);
            garbageCompressedGhosts = newGarbageCompressedGhosts;
        }
        
        /// <summary>
        /// Pairs defaultScores and defaultGhosts by index and stops at the shorter list. A ghost is
        /// staged only when its score equals the paired entry's score, and it reaches the main
        /// dictionary only at the next aggregation.
        /// </summary>
        void AddDefaultGhosts(List<Highscore> defaultScores, List<Ghost> defaultGhosts)
        {
            if (defaultGhosts == null || defaultScores == null)
                return;
            
            for (int i = 0; i < defaultScores.Count && i < defaultGhosts.Count; ++i)
            {
                Ghost ghost = defaultGhosts[i];
                Highscore highscore = defaultScores[i];
                // Only add the ghost if the associated score exists, the ghost data is known, and the ghost matches the score
                if (ghost != null && highscore != null && ghost.CompressedGhost != null && ghost.Score == highscore.Score)
                {
                    AddGlobalGhost(highscore.EventName, highscore.Gamer, ghost.CompressedGhost, highscore.Score);
                }
            }
        }

        #endregion Initialisation
        
        #region Data Management
        
        /// <summary>
        /// Takes tempHighscore, calls the base SetNewScore, and stages the ghost globally and/or
        /// locally according to the returned flags. Monitor locks are re-entrant, so the nested
        /// lock in AddGhostForEvent does not block. Any exception makes the result NoScoreAdded,
        /// even if the score had already been recorded.
        /// </summary>
        public HighscoreComponent.ScoreAdded SetNewScore(int playerNumber, long score, string eventName, byte[] ghost)
        {
            HighscoreComponent.ScoreAdded scoreAddedResult = HighscoreComponent.ScoreAdded.NoScoreAdded;
            try
            {
                Trace.WriteLine("request tempHighscore");
                lock(tempHighscore)
                {
                    Trace.WriteLine("locked tempHighscore");

                    // Add the new score
                    scoreAddedResult = SetNewScore(playerNumber, score, eventName);

                    // If it was a high score, then add its ghost data
                    if (((scoreAddedResult & HighscoreComponent.ScoreAdded.GlobalScoreAdded) == HighscoreComponent.ScoreAdded.GlobalScoreAdded) && ghost != null && ghost.Length > 0)
                    {
                        AddGlobalGhost(eventName, GamerManager.Instance.NameFromPlayer(playerNumber), ghost, score);
                    }
                    
                    if (((scoreAddedResult & HighscoreComponent.ScoreAdded.LocalScoreAdded) == HighscoreComponent.ScoreAdded.LocalScoreAdded) && ghost != null && ghost.Length > 0)
                    {
                        AddLocalGhost(eventName, GamerManager.Instance.NameFromPlayer(playerNumber), ghost, score);
                    }
                }
            }
            catch (Exception)
            {
                scoreAddedResult = HighscoreComponent.ScoreAdded.NoScoreAdded;
            }
            return scoreAddedResult;
        }
        
        /// <summary>
        /// Also serves as the per-ghost callback passed to StorageManager.LoadGhosts. It returns
        /// true only if every add requested by the flags succeeded, and false when neither flag is
        /// set. The local add still runs when the global one fails, because the call sits left of
        /// the &amp;&amp;.
        /// </summary>
        bool AddGhost(string eventName, string playerName, byte[] ghost, long score, bool isGlobal, bool isLocal)
        {
            bool scoreAdded = false;
            if (isGlobal)
                scoreAdded = AddGlobalGhost(eventName, playerName, ghost, score);
            if (isLocal)
            {
                if (isGlobal)
                    scoreAdded = (AddLocalGhost(eventName, playerName, ghost, score) && scoreAdded);
                else
                    scoreAdded = AddLocalGhost(eventName, playerName, ghost, score);
            }
            return scoreAdded;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an event name not in the current event list.
        /// </summary>
        bool AddGlobalGhost(string eventName, string playerName, byte[] ghost, long score)
        {
            Dictionary<string, Ghost> newEventGhosts = globalNewEventGamerGhosts[eventName];
            return AddGhostForEvent(newEventGhosts, playerName, ghost, score);
        }
        
        bool AddLocalGhost(string eventName, string playerName, byte[] ghost, long score)
        {
            Dictionary<string, Ghost> newEventGhosts = localNewEventGamerGhosts[eventName];
            return AddGhostForEvent(newEventGhosts, playerName, ghost, score);
        }
        
        /// <summary>
        /// A staged ghost is replaced when the new score is greater than or equal to it. For
        /// example, with 500 staged, a new 500 replaces it and a 499 returns false. Replacement
        /// changes the existing Ghost object in place and parks the old array, and any change
        /// clears aggregated_.
        /// </summary>
        bool AddGhostForEvent(Dictionary<string, Ghost> newEventGhosts, string playerName, byte[] ghost, long score)
        {
            bool scoreAdded = false;
            Trace.WriteLine("request tempHighscore");
            lock (tempHighscore)
            {
                Trace.WriteLine("locked tempHighscore");
                if (newEventGhosts.ContainsKey(playerName))
                {
                    if (score >= newEventGhosts[playerName].Score)
                    {
                        if (!allowGarbageCreation)
                        {
                            garbageCompressedGhosts.Add(newEventGhosts[playerName].CompressedGhost);
                        }
                        newEventGhosts[playerName].CompressedGhost = ghost;
                        newEventGhosts[playerName].Score = score;
                        aggregated_ = false;
                        scoreAdded = true;
                    }
                }
                else
                {
                    newEventGhosts.Add(playerName, new Ghost(ghost, score));
                    aggregated_ = false;
                    scoreAdded = true;
                }
            }
            return scoreAdded;
        }
        
        /// <summary>
        /// Removes from the main dictionaries only, both global and local; a ghost still in staging
        /// is left alone.
        /// </summary>
        public void RemoveGhost(string eventName, string playerName)
        {
            Dictionary<string, Ghost> ghosts = globalDictEventGamerGhosts[eventName];
            RemoveGhostFromEvent(ghosts, playerName);
            
            ghosts = localDictEventGamerGhosts[eventName];
            RemoveGhostFromEvent(ghosts, playerName);
        }
        
        /// <summary>
        /// Parks the outgoing array before removal when garbage creation is disallowed.
        /// </summary>
        void RemoveGhostFromEvent(Dictionary<string, Ghost> eventGhosts, string playerName)
        {
            if (eventGhosts.ContainsKey(playerName))
            {
                if (!allowGarbageCreation)
                {
                    garbageCompressedGhosts.Add(eventGhosts[playerName].CompressedGhost);
                }
                
                eventGhosts.Remove(playerName);
            }
        }
        
        /// <summary>
        /// Reads only the main dictionary, so a ghost still in staging before AggregateScores
        /// returns null here.
        /// </summary>
        public byte[] GetGlobalGhost(string eventName, string playerName)
        {
            Dictionary<string, Ghost> ghosts = globalDictEventGamerGhosts[eventName];
            return GetGhostForEvent(ghosts, playerName);
        }
        
        public byte[] GetLocalGhost(string eventName, string playerName)
        {
            Dictionary<string, Ghost> ghosts = localDictEventGamerGhosts[eventName];
            return GetGhostForEvent(ghosts, playerName);
        }
        
        /// <summary>
        /// Returns null when the gamer has no ghost for that event.
        /// </summary>
        public byte[] GetGhostForEvent(Dictionary<string, Ghost> eventGhosts, string playerName)
        {
            if (eventGhosts.ContainsKey(playerName))
            {
                return eventGhosts[playerName].CompressedGhost;
            }
            return null;
        }
        
        /// <summary>
        /// Needs an exact score match. It checks the main dictionary first without a lock, then
        /// staging under tempHighscore. It returns the Ghost object itself, so callers share its
        /// array.
        /// </summary>
        Ghost GetGlobalGhostWithScore(string eventName, string playerName, long score)
        {
            Dictionary<string, Ghost> oldEventGhosts = globalDictEventGamerGhosts[eventName];
            if (oldEventGhosts.ContainsKey(playerName) && oldEventGhosts[playerName].Score == score)
            {
                return oldEventGhosts[playerName];
            }
            else
            {
                Trace.WriteLine("request tempHighscore");
                lock (tempHighscore)
                {
                    Trace.WriteLine("locked tempHighscore");
                    Dictionary<string, Ghost> eventGhosts = globalNewEventGamerGhosts[eventName];
                    if (eventGhosts.ContainsKey(playerName) && eventGhosts[playerName].Score == score)
                    {
                        return eventGhosts[playerName];
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Runs the completion join before the base storage update, so a finished scores-and-ghosts
        /// pair is reported to the base during this same call.
        /// </summary>
        protected override bool UpdateScoreStorage()
        {
            UpdateStorageState();
            return base.UpdateScoreStorage();
        }
        
        /// <summary>
        /// The base learns of a load or save only once both the scores and ghosts halves have
        /// completed, and success requires both to succeed. The flags are then cleared so the next
        /// operation starts fresh.
        /// </summary>
        void UpdateStorageState()
        {
            lock (storageDoor)
            {
                if (loadScoresCompleted && loadGhostsCompleted)
                {
                    base.FinishedLoadScores(loadScoresSuccess && loadGhostsSuccess);
                    
                    loadScoresCompleted = false;
                    loadGhostsCompleted = false;
                    
                    loadScoresSuccess = false;
                    loadGhostsSuccess = false;
                }
                
                if (saveScoresCompleted && saveGhostsCompleted)
                {
                    base.FinishedSaveScores(saveScoresSuccess && saveGhostsSuccess);
                    
                    saveScoresCompleted = false;
                    saveGhostsCompleted = false;
                    
                    saveScoresSuccess = false;
                    saveGhostsSuccess = false;
                }
            }
        }
        
        /// <summary>
        /// Catches the base's scores-loaded callback instead of passing it on, then starts the
        /// ghost load. Ghosts are therefore always loaded after scores, and AddGhost receives each
        /// loaded ghost.
        /// </summary>
        protected override void FinishedLoadScores(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForScoresLoad = false;
                loadScoresCompleted = true;
                loadScoresSuccess = success;
                
                waitingForGhostsLoad = StorageManager.Instance.LoadGhosts(AddGhost, FinishedLoadGhosts);
            }
        }
        
        /// <summary>
        /// Records the ghost half of the load for UpdateStorageState to join.
        /// </summary>
        private void FinishedLoadGhosts(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForGhostsLoad = false;
                loadGhostsCompleted = true;
                loadGhostsSuccess = success;
            }
        }
        
        /// <summary>
        /// Stores whether the base started a load, which UpdateStorageState's counterpart flags
        /// then track.
        /// </summary>
        protected override bool Load()
        {
            Trace.WriteLine("GHS: Load");
            waitingForScoresLoad = base.Load();
            return waitingForScoresLoad;
        }
        
        /// <summary>
        /// Chains the ghost save after the score save. SaveGhosts is given the main dictionaries
        /// only, so ghosts still in staging are not saved until they are aggregated.
        /// </summary>
        protected override void FinishedSaveScores(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForScoresSave = false;
                saveScoresCompleted = true;
                saveScoresSuccess = success;
                
                waitingForGhostsSave = StorageManager.Instance.SaveGhosts(globalDictEventGamerGhosts, localDictEventGamerGhosts, FinishedSaveGhosts);
            }
        }
        
        private void FinishedSaveGhosts(bool success)
        {
            Trace.WriteLine("request storageDoor");
            lock (storageDoor)
            {
                Trace.WriteLine("locked storageDoor");
                waitingForGhostsSave = false;
                saveGhostsCompleted = true;
                saveGhostsSuccess = success;
            }
        }
        
        /// <summary>
        /// Stores whether the base started a save.
        /// </summary>
        protected override bool Save()
        {
            Trace.WriteLine("GHS: Save");
            waitingForScoresSave = base.Save();
            return waitingForScoresSave;
        }
        
        #endregion Data Management
        
        #region Session Management
        
        /// <summary>
        /// Drops all per-peer send and receive state without parking it. The ghost dictionaries
        /// themselves are kept.
        /// </summary>
        protected override void StopImmediately()
        {
            base.StopImmediately();
            
            // Clear send data
            ghostsToSend.Clear();      
            ghostRequestsToSend.Clear();
            // Clear receive data
            receiveGhostBuffers.Clear();
            
            currentlySendingGhost = null;
            currentlySendingGhostTo = null;
            waitingForGhostRequest.Clear();
            sentFinishedTo.Clear();
            finishedGhostRequests.Clear();
        }
        
        /// <summary>
        /// Clears the same per-peer transfer state as StopImmediately after the base cleanup; ghost
        /// dictionaries are not touched.
        /// </summary>
        protected override void CleanupSession()
        {
            base.CleanupSession();
            
            // Clear send data
            ghostsToSend.Clear();      
            ghostRequestsToSend.Clear();
            // Clear receive data
            receiveGhostBuffers.Clear();
            
            currentlySendingGhost = null;
            currentlySendingGhostTo = null;
            waitingForGhostRequest.Clear();
            sentFinishedTo.Clear();
            finishedGhostRequests.Clear();
        }
        
        #endregion Session Management
        
        #region 360 to 360 send/receive management
        /// <summary>
        /// Reads packets addressed to the first local gamer, one per loop, and dispatches on the
        /// first byte. The loop stops early once ReceiveScore totals reach 12, or after a
        /// FinishedScores, GhostsRequest or Ghost packet, leaving the rest for later frames. For
        /// example, with 15 single-score packets queued, the loop stops after the 12th.
        /// </summary>
        protected override void UpdateReceive(GameTime gameTime)
        {
            LocalNetworkGamer hostGamer = session_.LocalGamers[0];
            
            // Keep reading as long as incoming packets are available.
            NetworkGamer sender = null;
            
            int scoreCount = 0;
            bool ghostAvailable = false;

            while (hostGamer.IsDataAvailable)
            {
                hostGamer.ReceiveData(reader_, out sender);
                // Starts as Count so that, if ReadByte throws, the check at the bottom never
                // mistakes it for a real packet type.
                PacketIdentifier identifier = PacketIdentifier.Count;
                try
                {
                    identifier = (PacketIdentifier) reader_.ReadByte();
                    switch (identifier)
                    {
                        case PacketIdentifier.Finished:
                            ReceiveFinished(sender);
                            break;
                        case PacketIdentifier.HashSums:
                            ReceiveHashSums(sender);
                            break;
                        case PacketIdentifier.Score:
                            scoreCount += ReceiveScore();
                            break;
                        case PacketIdentifier.FinishedScores:
                            CreateGhostRequests(sender);
                            break;
                        case PacketIdentifier.GhostsRequest:
                            ReceiveGhostRequests(gameTime, sender);
                            break;
                        case PacketIdentifier.FinishedGhostsRequest:
                            Trace.Write("Received FinishedGhostsRequest from ");
                            Trace.WriteLine(sender.Gamertag);
                            RemoveGamerFromWaitingForGhostRequests(sender);
                            break;
                        case PacketIdentifier.GhostStart:
                            ReceiveGhostStart(gameTime, sender);
                            break;
                        case PacketIdentifier.Ghost:
                            ReceiveGhost(gameTime, sender);
                            break;
                        case PacketIdentifier.GhostEnd:
                            ReceiveGhostEnd(gameTime, sender);
                            break;
                        default:
                            Trace.Write("Unrecognized PacketIdentifier from ");
                            Trace.WriteLine(sender.Gamertag);
                            // Only the host can remove a machine from the session, so a client
                            // just skips an unrecognized packet.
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
                    // A truncated packet ends this frame's reading after the host removes the
                    // sender.
                    ghostAvailable = true;
                    break;
                }
                
                // Don't fetch too many at a time
                ghostAvailable = ((scoreCount >= 12) || (identifier == PacketIdentifier.FinishedScores) || (identifier == PacketIdentifier.GhostsRequest) || (identifier == PacketIdentifier.Ghost));
                if (ghostAvailable)
                    break;
            }
            

            // If we received any data, dump it to the debug output.
            if (scoreCount > 0)
            {
                Trace.Write("HighcoreComponent: Received ");
                Trace.Write(StringManager.Instance.IntStrings[scoreCount]);
                Trace.WriteLine(" high scores");
            }
        }

        /// <summary>
        /// True when the main or staging global dictionary holds a ghost for that gamer with a
        /// score at least as high as the entry's.
        /// </summary>
        bool HaveGlobalGhostWithBetterOrEqualScore(Highscore hs)
        {
            Dictionary<string, Ghost> oldEventGhosts = globalDictEventGamerGhosts[hs.EventName];
            if (oldEventGhosts.ContainsKey(hs.Gamer) && oldEventGhosts[hs.Gamer].Score >= hs.Score)
            {
                return true;
            }
            else
            {
                Trace.WriteLine("request tempHighscore");
                lock (tempHighscore)
                {
                    Trace.WriteLine("locked tempHighscore");
                    Dictionary<string, Ghost> eventGhosts = globalNewEventGamerGhosts[hs.EventName];
                    if (eventGhosts.ContainsKey(hs.Gamer) && eventGhosts[hs.Gamer].Score >= hs.Score)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Runs when a peer reports FinishedScores, and does nothing if requests for that peer are
        /// already pending. For each event it requests ghosts for the top MaxGhostsPerEvent
        /// aggregated entries that lack one. It then scans newGlobalScores for entries of that
        /// event scoring at least the lowest counted rank.
        /// </summary>
        void CreateGhostRequests(NetworkGamer forSender)
        {
            if (ghostRequestsToSend.ContainsKey(forSender))
                return;
            
            // From the global highscore list, create a lovely list of
            // requests to send to the calling gamer.
            Dictionary<string, List<GhostRequest>> eventRequests = null;
            for (int i = 0; i < eventList.Length; ++i)
            {
                string eventName = eventList[i];
                List<Highscore> eventHighscores = aggregateGlobalHighscores_[eventName];
                if (eventHighscores != null)
                {
                    List<GhostRequest> ghostRequests = null;
                    for (int rank = 0; rank < MaxGhostsPerEvent && rank < eventHighscores.Count; ++rank)
                    {
                        Highscore highscore = eventHighscores[rank];
                        if (!HaveGlobalGhostWithBetterOrEqualScore(highscore))
                        {
                            if (ghostRequests == null)
                            {
                                ghostRequests = new List<GhostRequest>();
                            }
                            ghostRequests.Add(new GhostRequest(highscore.Gamer, highscore.Score));
                        }
                    }
                    
                    // We still need to check new highscores, even if we already have enough highscores
                    
                    long eventMinimumGhostScore = long.MaxValue;
                    
                    // With 25 entries and MaxGhostsPerEvent 10, index 9 makes the 10th score the
                    // threshold. With 4 entries, the 4th score is the threshold. With none, the
                    // index is -1 and the threshold is 0.
                    int index = Math.Min(MaxGhostsPerEvent - 1, eventHighscores.Count - 1);
                    if (index < 0)
                    {
                        eventMinimumGhostScore = 0;
                    }
                    else
                    {
                        eventMinimumGhostScore = eventHighscores[index].Score;
                    }

                    Trace.WriteLine("request tempHighscore");
                    lock (tempHighscore)
                    {
                        Trace.WriteLine("locked tempHighscore");
                        foreach (KeyValuePair<string, List<Highscore>> oldPair in newGlobalScores)
                        {
                            foreach (Highscore highscore in oldPair.Value)
                            {
                                if (highscore.EventName == eventName)
                                {
                                    if (highscore.Score >= eventMinimumGhostScore && !HaveGlobalGhostWithBetterOrEqualScore(highscore))
                                    {
                                        if (ghostRequests == null)
                                        {
                                            ghostRequests = new List<GhostRequest>();
                                        }
                                        ghostRequests.Add(new GhostRequest(highscore.Gamer, highscore.Score));
                                    }
                                }
                            }
                        }
                    }

                    if (ghostRequests != null && ghostRequests.Count > 0)
                    {
                        if (eventRequests == null)
                        {
                            eventRequests = new Dictionary<string, List<GhostRequest>>(eventList.Length);
                        }
                        eventRequests.Add(eventName, ghostRequests);
                    }
                }
            }
            
            // If there were no requests, what did we give you this for?
            if (eventRequests == null)
            {
                if (!finishedGhostRequests.Contains(forSender))
                {
                    finishedGhostRequests.Add(forSender);
                }
            }
            else
            {
                // Requests go out one event per UpdateSend call. When the last event for this peer
                // is sent, the peer moves to finishedGhostRequests.
                ghostRequestsToSend.Add(forSender, eventRequests);
            }
        }
        
        /// <summary>
        /// Packet body: an int size hint, the event name, an int count, then count pairs of gamer
        /// tag and long score. Only requests matching a global ghost with the exact score are
        /// queued; the rest are dropped. New grants are appended to any queue already held for that
        /// peer.
        /// </summary>
        void ReceiveGhostRequests(GameTime gameTime, NetworkGamer fromSender)
        {
            int ghostRequestMessageSize = reader_.ReadInt32();
            string eventName = reader_.ReadString();
            int numGamers = reader_.ReadInt32();
            if (numGamers <= 0)
                return;

            Trace.Write("Receiving ghost requests for ");
            Trace.Write(eventName);
            Trace.Write(" from ");
            Trace.WriteLine(fromSender.Gamertag);

            List<SendGhost> sendGhosts = null;
            bool newSendGhosts = false;
            if (ghostsToSend.ContainsKey(fromSender))
            {
                sendGhosts = ghostsToSend[fromSender];
            }
            for (int i = 0; i < numGamers; ++i)
            {
                string gamerTag = reader_.ReadString();
                long score = reader_.ReadInt64();

                Trace.Write("    ");
                Trace.Write(gamerTag);
                Trace.Write(" with score ");
                Trace.Write(StringManager.Instance.IntStrings[score]);
                Trace.Write(" was requested.");

                Ghost ghost = GetGlobalGhostWithScore(eventName, gamerTag, score);
                if (ghost != null)
                {
                    SendGhost sendGhost = new SendGhost(eventName, gamerTag, score, ghost.CompressedGhost);

                    if (sendGhosts == null)
                    {
                        // Clamps the sender's hint to the range 0 to MaxGhostsPerEvent times the
                        // event count, for example at most 30 for three events with the default of
                        // 10.
                        int capacity = Math.Min(ghostRequestMessageSize, MaxGhostsPerEvent * eventList.Length);
                        sendGhosts = new List<SendGhost>(Math.Max(capacity, 0));
                        newSendGhosts = true;
                    }

                    sendGhosts.Add(sendGhost);
                    
                    Trace.Write("  Granted.");
                }
                Trace.WriteLine("");
            }
            
            if (newSendGhosts)
            {
                ghostsToSend.Add(fromSender, sendGhosts);
            }
        }
        
        /// <summary>
        /// Body: event, gamer tag, score, int length. The sender's single buffer is created or
        /// reused, so each peer streams one ghost at a time, and a new GhostStart restarts its
        /// buffer.
        /// </summary>
        void ReceiveGhostStart(GameTime gameTime, NetworkGamer fromSender)
        {
            string eventName = reader_.ReadString();
            string gamerTag = reader_.ReadString();
            long score = reader_.ReadInt64();
            int ghostLength = reader_.ReadInt32();
            
            Trace.Write("Start receive ghost of ");
            Trace.Write(gamerTag);
            Trace.Write(" with score ");
            Trace.Write(StringManager.Instance.IntStrings[score]);
            Trace.Write(" from ");
            Trace.Write(fromSender.Gamertag);

            if (receiveGhostBuffers.ContainsKey(fromSender))
            {
                receiveGhostBuffers[fromSender].Initialise(eventName, gamerTag, score, ghostLength);
            }
            else
            {
                receiveGhostBuffers.Add(fromSender, new ReceiveGhostBuffer(eventName, gamerTag, score, ghostLength));
            }
        }
        
        /// <summary>
        /// Body: an int length followed by that many bytes. With no buffer for the sender, up to
        /// min(length, remaining) bytes are read and discarded.
        /// </summary>
        void ReceiveGhost(GameTime gameTime, NetworkGamer fromSender)
        {
            int ghostDataLength = reader_.ReadInt32();
            
            if (!receiveGhostBuffers.ContainsKey(fromSender))
            {
                Trace.WriteLine("Unexpected ghost data");
                int remaining = (int)(reader_.Length - reader_.Position);
                if (ghostDataLength > 0 && remaining > 0)
                {
                    reader_.ReadBytes(Math.Min(ghostDataLength, remaining));
                }
                return;
            }
            ReceiveGhostBuffer recvBuffer = receiveGhostBuffers[fromSender];
            
            Trace.Write("    Receiving ");
            Trace.Write(StringManager.Instance.IntStrings[ghostDataLength]);
            Trace.Write(" bytes of ghost of ");
            Trace.WriteLine(recvBuffer.GamerTag);
            
            recvBuffer.AppendGhostData(ghostDataLength, reader_);
        }
        
        void ReceiveGhostEnd(GameTime gameTime, NetworkGamer fromSender)
        {
            // Rejects the ghost if no GhostStart arrived, the buffer was marked corrupted, or the
            // event is unknown locally. The buffer stays in place for the peer's next ghost.
            if (!receiveGhostBuffers.ContainsKey(fromSender) || receiveGhostBuffers[fromSender].Corrupted || !globalNewEventGamerGhosts.ContainsKey(receiveGhostBuffers[fromSender].Event))
            {
                Trace.WriteLine("Unexpected ghost end data or corrupted receive buffer");
                return;
            }
            ReceiveGhostBuffer recvBuffer = receiveGhostBuffers[fromSender];

            Trace.Write("Finished receiving ghost of ");
            Trace.Write(recvBuffer.GamerTag);
            Trace.Write(" from ");
            Trace.Write(fromSender.Gamertag);
            
            // Copies exactly the declared length into a new array, because the receive buffer is
            // reused for the next ghost.
            byte[] ghost = new byte[recvBuffer.BufferLength];
            Array.Copy(recvBuffer.CompressedGhost, ghost, recvBuffer.BufferLength);
            // Received ghosts go only to global staging, under the same higher-or-equal rule as
            // local ghosts.
            if (AddGhost(recvBuffer.Event, recvBuffer.GamerTag, ghost, recvBuffer.Score, true, false))
            {
                Trace.WriteLine(".  Accepted.");
            }
            else
            {
                Trace.WriteLine(".  Ignored.");
            }
            
        }
        
        /// <summary>
        /// Sends at most one kind of packet per call, in strict priority: hash sums, scores,
        /// FinishedGhostsRequest, ghost requests, the next chunk of the current ghost, then a new
        /// ghost. A peer that receives hash sums is marked as waiting until it answers with
        /// FinishedGhostsRequest.
        /// </summary>
        protected override void UpdateSend(GameTime gameTime)
        {
            // Always start with the hashes first.
            if (hashSumsToSendTo.Count > 0)
            {
                if (!waitingForGhostRequest.Contains(hashSumsToSendTo[0]))
                {
                    waitingForGhostRequest.Add(hashSumsToSendTo[0]);
                }
                SendHashSums(gameTime);
            }
            else if (toSend_.Count > 0)
            {
                SendScores(gameTime);
            }
            else if (finishedGhostRequests.Count > 0)
            {
                SendFinishedGhostRequests();
            }
            else if (ghostRequestsToSend.Count > 0)
            {
                SendGhostRequests(gameTime);
            }
            else if (currentlySendingGhost != null)
            {
                SendGhostContinue(gameTime);
            }
            else if (ghostsToSend.Count > 0)
            {
                SendGhostStart(gameTime);
            }
            
            // Always check if we should send a finished message to the new clients.
            SendFinishes();
        }
        
        /// <summary>
        /// len is the total number of requests across all peers and events, sent as the receiver's
        /// capacity hint. For example, peer A with E1:3 and E2:2 plus peer B with E1:4 gives 9.
        /// Only the first enumerated peer's first event is sent, and it is removed after the loops
        /// so no collection is changed during enumeration.
        /// </summary>
        void SendGhostRequests(GameTime gameTime)
        {
            string eventName = null;
            NetworkGamer sender = null;
            int len = 0;
            foreach (KeyValuePair<NetworkGamer, Dictionary<string, List<GhostRequest>>> pair in ghostRequestsToSend)
            {
                foreach (KeyValuePair<string, List<GhostRequest>> oldPair in pair.Value)
                {
                    len += oldPair.Value.Count;
                }
            }
            
            foreach (KeyValuePair<NetworkGamer, Dictionary<string, List<GhostRequest>>> pair in ghostRequestsToSend)
            {
                foreach (KeyValuePair<string, List<GhostRequest>> oldPair in pair.Value)
                {
                    eventName = oldPair.Key;
                    
                    Trace.Write("Sending ghost requests for ");
                    Trace.Write(eventName);
                    Trace.Write(" to ");
                    Trace.WriteLine(pair.Key);
                    
                    // Layout matches ReceiveGhostRequests: id byte, int hint, event string, int
                    // count, then tag and score pairs.
                    writer_.Write((byte)PacketIdentifier.GhostsRequest);
                    
                    writer_.Write(len);
                    writer_.Write(eventName);
                    writer_.Write(oldPair.Value.Count);
                    
                    foreach (GhostRequest request in oldPair.Value)
                    {
                        Trace.Write("    Requesting : ");
                        Trace.Write(request.GamerTag);
                        Trace.Write(" with score : ");
                        Trace.WriteLine(StringManager.Instance.IntStrings[request.Score]);
                        
                        writer_.Write(request.GamerTag);
                        writer_.Write(request.Score);
                    }
                    break;
                }
                if (eventName != null)
                {
                    sender = pair.Key;
                    break;
                }
            }
            if (!allowGarbageCreation)
            {
                garbageGhostRequests.Add(ghostRequestsToSend[sender][eventName]);
            }
            ghostRequestsToSend[sender].Remove(eventName);
            
            // Once a peer has no events left, it is dropped from the request queue and queued for
            // FinishedGhostsRequest, which outranks further requests in UpdateSend.
            if (ghostRequestsToSend[sender].Count <= 0)
            {
                RemoveGamerFromGhostRequestSend(sender);
                finishedGhostRequests.Add(sender);
            }
            
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, sender);
            
            UpdateSendReceiveTimes(false, (float)gameTime.TotalGameTime.TotalSeconds);
        }
        
        /// <summary>
        /// Tells the first listed peer that no more ghost requests are coming; the peer then
        /// removes this machine from its waitingForGhostRequest.
        /// </summary>
        void SendFinishedGhostRequests()
        {
            NetworkGamer sender = finishedGhostRequests[0];
            Trace.Write("Sending FinishedGhostRequests to ");
            Trace.WriteLine(sender.Gamertag);
            
            writer_.Write((byte)PacketIdentifier.FinishedGhostsRequest);
            
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, sender);
            
            RemoveGamerFromFinishedGhostRequests(sender);
        }
        
        /// <summary>
        /// Takes the first queued ghost of the first enumerated peer and sends its header with the
        /// total length. The peer's entry stays even if its list is now empty; SendGhostContinue
        /// removes it after GhostEnd.
        /// </summary>
        void SendGhostStart(GameTime gameTime)
        {
            foreach (KeyValuePair<NetworkGamer, List<SendGhost>> pair in ghostsToSend)
            {
                currentlySendingGhost = pair.Value[0];
                currentlySendingGhostTo = pair.Key;
                
                Trace.Write("Starting sending ghost of ");
                Trace.Write(currentlySendingGhost.GamerTag);
                Trace.Write(" at ");
                Trace.Write(currentlySendingGhost.Event);
                Trace.Write(" obtaining score ");
                Trace.Write(StringManager.Instance.IntStrings[currentlySendingGhost.Score]);
                Trace.Write(" to ");
                Trace.WriteLine(currentlySendingGhostTo);
                
                writer_.Write((byte)PacketIdentifier.GhostStart);
                writer_.Write(currentlySendingGhost.Event);
                writer_.Write(currentlySendingGhost.GamerTag);
                writer_.Write(currentlySendingGhost.Score);
                writer_.Write(currentlySendingGhost.CompressedGhost.Length);
                
                currentlySendingGhost.BufferIndex = 0;
                pair.Value.RemoveAt(0);
                break;
            }
            
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, currentlySendingGhostTo);
            
            UpdateSendReceiveTimes(false, (float)gameTime.TotalGameTime.TotalSeconds);
        }
        
        /// <summary>
        /// Sends up to 512 bytes per call, then GhostEnd on the call after the last chunk. A
        /// 1300-byte ghost goes as 512, 512 and 276 bytes, with GhostEnd on the fourth call, and an
        /// empty ghost gets GhostEnd at once. The recipient is captured in to because the
        /// current-ghost fields are cleared before sending.
        /// </summary>
        void SendGhostContinue(GameTime gameTime)
        {
            NetworkGamer to = currentlySendingGhostTo;
            if (currentlySendingGhost.BufferIndex >= currentlySendingGhost.CompressedGhost.Length)
            {
                Trace.Write("Finished sending ghost of ");
                Trace.Write(currentlySendingGhost.GamerTag);
                Trace.Write(" to ");
                Trace.WriteLine(currentlySendingGhostTo.Gamertag);
                
                writer_.Write((byte)PacketIdentifier.GhostEnd);
                
                if (ghostsToSend[currentlySendingGhostTo].Count <= 0)
                {
                    RemoveGamerFromGhostSend(currentlySendingGhostTo);
                }
                if (!allowGarbageCreation)
                {
                    garbageSendGhosts.Add(currentlySendingGhost);
                }
                currentlySendingGhost = null;
                currentlySendingGhostTo = null;
            }
            else
            {
                int bufferSize = Math.Min(COMPRESSED_GHOST_PACKET_SIZE, currentlySendingGhost.CompressedGhost.Length - currentlySendingGhost.BufferIndex);
                
                Trace.Write("    Continuing sending ghost of ");
                Trace.Write(currentlySendingGhost.GamerTag);
                Trace.Write(" to ");
                Trace.Write(currentlySendingGhostTo.Gamertag);
                Trace.Write(", sending ");
                Trace.Write(StringManager.Instance.IntStrings[bufferSize]);
                Trace.WriteLine(" bytes");
                
                writer_.Write((byte)PacketIdentifier.Ghost);
                writer_.Write(bufferSize);
                writer_.Write(currentlySendingGhost.CompressedGhost, currentlySendingGhost.BufferIndex, bufferSize);
                currentlySendingGhost.BufferIndex += bufferSize;
                
                UpdateSendReceiveTimes(false, (float)gameTime.TotalGameTime.TotalSeconds);
            }

            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, to);
        }
        
        /// <summary>
        /// Marks the end of the scores sent to a gamer. On receipt, the peer builds its ghost
        /// requests through CreateGhostRequests.
        /// </summary>
        protected override void SendFinishScores(NetworkGamer toGamer)
        {
            Trace.Write("HighcoreComponent: Sending a finished scores message to ");
            Trace.WriteLine(toGamer.Gamertag);
            writer_.Write((byte)PacketIdentifier.FinishedScores);
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, toGamer);
        }
        
        /// <summary>
        /// Runs on every UpdateSend. The host sends Finished to each remote gamer, and a client
        /// sends it to the host, but only once no data of any kind is pending for that gamer and at
        /// most once per session.
        /// </summary>
        void SendFinishes()
        {
            if (session_.IsHost)
            {
                foreach (NetworkGamer gamer in session_.RemoteGamers)
                {
                    if (!sentFinishedTo.Contains(gamer) && !HasSendDataFor(gamer))
                    {
                        SendFinished(gamer);
                    }
                }
            }
            else
            {
                if (!sentFinishedTo.Contains(session_.Host) && !HasSendDataFor(session_.Host))
                {
                    SendFinished(session_.Host);
                }
            }
        }
        
        void SendFinished(NetworkGamer toGamer)
        {
            Trace.Write("Sending Finished to ");
            Trace.WriteLine(toGamer.Gamertag);
            
            writer_.Write((byte)PacketIdentifier.Finished);
            
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.InOrder | SendDataOptions.Reliable, toGamer);
            sentFinishedTo.Add(toGamer);
        }
        #endregion 360 to 360 send/receive management
        
        #region SendData Management
        
        /// <summary>
        /// waitingForGhostRequest counts as pending even though nothing is queued, so sending is
        /// not reported done while peers are still requesting ghosts.
        /// </summary>
        protected override bool HasSendData()
        {
            return base.HasSendData() || (ghostsToSend.Count > 0) || (ghostRequestsToSend.Count > 0) || (currentlySendingGhost != null) || (waitingForGhostRequest.Count > 0) || (finishedGhostRequests.Count > 0);
        }
        
        /// <summary>
        /// Pending ghost work for a gamer, including waiting for its ghost requests, delays the
        /// Finished packet in SendFinishes.
        /// </summary>
        protected override bool HasSendDataFor(NetworkGamer gamer)
        {
            return base.HasSendDataFor(gamer) || ghostsToSend.ContainsKey(gamer) || ghostRequestsToSend.ContainsKey(gamer) || (currentlySendingGhostTo == gamer) || waitingForGhostRequest.Contains(gamer) || finishedGhostRequests.Contains(gamer);
        }
        
        /// <summary>
        /// The removed per-event request dictionary is parked when garbage creation is disallowed.
        /// </summary>
        void RemoveGamerFromGhostRequestSend(NetworkGamer toRemove)
        {
            if (ghostRequestsToSend.ContainsKey(toRemove))
            {
                if (!allowGarbageCreation)
                {
                    garbageGhostRequestDicts.Add(ghostRequestsToSend[toRemove]);
                }
                ghostRequestsToSend.Remove(toRemove);
            }
        }
        
        /// <summary>
        /// The peer's emptied or abandoned ghost queue is parked when garbage creation is
        /// disallowed.
        /// </summary>
        void RemoveGamerFromGhostSend(NetworkGamer toRemove)
        {
            if (ghostsToSend.ContainsKey(toRemove))
            {
                if (!allowGarbageCreation)
                {
                    garbageSendGhostLists.Add(ghostsToSend[toRemove]);
                }
                ghostsToSend.Remove(toRemove);
            }
        }
        
        /// <summary>
        /// The peer's reassembly buffer, with its 49152-byte array, is parked when garbage creation
        /// is disallowed.
        /// </summary>
        void RemoveGamerFromGhostReceiveBuffer(NetworkGamer toRemove)
        {
            if (receiveGhostBuffers.ContainsKey(toRemove))
            {
                if (!allowGarbageCreation)
                {
                    garbageGhostReceiveBuffers.Add(receiveGhostBuffers[toRemove]);
                }
                receiveGhostBuffers.Remove(toRemove);
            }
        }
        
        /// <summary>
        /// Abandons a ghost being streamed to this gamer without sending GhostEnd.
        /// </summary>
        void RemoveGamerAsCurrentlySendingGhostTo(NetworkGamer toRemove)
        {
            if (currentlySendingGhostTo == toRemove)
            {
                currentlySendingGhost = null;
                currentlySendingGhostTo = null;
            }
        }
        
        /// <summary>
        /// The gamer reference is added to garbageGamers once only, and only if it was actually
        /// listed.
        /// </summary>
        void RemoveGamerFromWaitingForGhostRequests(NetworkGamer toRemove)
        {
            if (waitingForGhostRequest.Remove(toRemove))
            {
                if (!allowGarbageCreation && !garbageGamers.Contains(toRemove))
                {
                    garbageGamers.Add(toRemove);
                }
            }
        }
        
        void RemoveGamerFromSentFinishedTo(NetworkGamer toRemove)
        {
            if (sentFinishedTo.Remove(toRemove))
            {
                if (!allowGarbageCreation && !garbageGamers.Contains(toRemove))
                {
                    garbageGamers.Add(toRemove);
                }
            }
        }
        
        void RemoveGamerFromFinishedGhostRequests(NetworkGamer toRemove)
        {
            if (finishedGhostRequests.Remove(toRemove))
            {
                if (!allowGarbageCreation && !garbageGamers.Contains(toRemove))
                {
                    garbageGamers.Add(toRemove);
                }
            }
        }
        
        /// <summary>
        /// Purges the gamer from every per-peer structure this class keeps, after the base purge.
        /// </summary>
        protected override void RemoveGamerFromSendData(NetworkGamer toRemove)
        {
            base.RemoveGamerFromSendData(toRemove);
            RemoveGamerFromGhostRequestSend(toRemove);
            RemoveGamerFromGhostSend(toRemove);
            RemoveGamerFromGhostReceiveBuffer(toRemove);
            RemoveGamerAsCurrentlySendingGhostTo(toRemove);
            RemoveGamerFromWaitingForGhostRequests(toRemove);
            RemoveGamerFromSentFinishedTo(toRemove);
            RemoveGamerFromFinishedGhostRequests(toRemove);
        }
        #endregion SendData Management
        
        #region Aggregation Processing
        /// <summary>
        /// Returns without merging or calling the base while garbage creation is disallowed. The
        /// spin loop releases storageDoor, so the caller must hold it, or Monitor.Exit throws
        /// SynchronizationLockException. This lets storage callbacks that lock storageDoor finish
        /// before the ghost dictionaries are merged. Ghosts are merged before the base aggregation
        /// runs.
        /// </summary>
        protected override void AggregateScores()
        {
            // Carry those ghosts over.
            Trace.WriteLine("");
            if (!allowGarbageCreation)
                return;
            while (waitingForScoresSave || waitingForGhostsSave)
            {
                Trace.WriteLine("GhostHS: Spinning");
                System.Threading.Monitor.Exit(storageDoor);
                System.Threading.Thread.Sleep(10);
                UpdateStorageState();
                System.Threading.Monitor.Enter(storageDoor);
            }
            Trace.WriteLine("request tempHighscore");
            lock (tempHighscore)
            {
                Trace.WriteLine("locked tempHighscore");
                foreach (string eventName in eventList)
                {
                    // Global
                    Dictionary<string, Ghost> oldNewEventGhosts = globalNewEventGamerGhosts[eventName];
                    Dictionary<string, Ghost> oldEventGhosts = globalDictEventGamerGhosts[eventName];
                    
                    AggregateGhosts(oldNewEventGhosts, oldEventGhosts);
                    
                    // Staging is emptied once merged, so a ghost passes through staging only once.
                    oldNewEventGhosts.Clear();
                    
                    // Local
                    oldNewEventGhosts = localNewEventGamerGhosts[eventName];
                    oldEventGhosts = localDictEventGamerGhosts[eventName];

                    AggregateGhosts(oldNewEventGhosts, oldEventGhosts);
                    
                    oldNewEventGhosts.Clear();
                }
            }
            base.AggregateScores();
            Trace.WriteLine("Done");
        }
        
        /// <summary>
        /// Same higher-or-equal rule as AddGhostForEvent. The Ghost object is moved by reference,
        /// not copied.
        /// </summary>
        void AggregateGhosts(Dictionary<string, Ghost> newGhosts, Dictionary<string, Ghost> currentGhosts)
        {
            foreach (KeyValuePair<string, Ghost> pair in newGhosts)
            {
                if (currentGhosts.ContainsKey(pair.Key))
                {
                    if (pair.Value.Score >= currentGhosts[pair.Key].Score)
                    {
                        currentGhosts[pair.Key] = pair.Value;
                    }
                }
                else
                {
                    currentGhosts.Add(pair.Key, pair.Value);
                }
            }
        }
        
        /// <summary>
        /// The event comes from the first entry, so every entry in the list must belong to one
        /// event. An empty list returns without calling the base. Ghosts are trimmed before the
        /// base trims the list.
        /// </summary>
        protected override void RemoveExcessGlobalHighScores(List<Highscore> globalEventHighScoreList)
        {
            if (globalEventHighScoreList.Count <= 0)
                return;
            string eventName = globalEventHighScoreList[0].EventName;
            Dictionary<string, Ghost> eventGhosts = globalDictEventGamerGhosts[eventName];

            RemoveExcessGhosts(globalEventHighScoreList, eventGhosts);
            
            base.RemoveExcessGlobalHighScores(globalEventHighScoreList);
        }
        
        /// <summary>
        /// Local counterpart of RemoveExcessGlobalHighScores, with the same single-event and
        /// empty-list rules.
        /// </summary>
        protected override void RemoveExcessLocalHighScores(List<Highscore> localEventHighScoreList)
        {
            if (localEventHighScoreList.Count <= 0)
                return;
            string eventName = localEventHighScoreList[0].EventName;
            Dictionary<string, Ghost> eventGhosts = localDictEventGamerGhosts[eventName];

            RemoveExcessGhosts(localEventHighScoreList, eventGhosts);
            
            base.RemoveExcessLocalHighScores(localEventHighScoreList);
        }
        
        /// <summary>
        /// Looks only at ranks from MaxGhostsPerEvent onward, for example ranks 10 and 11 of a
        /// 12-entry list. A gamer's ghost is removed only if its score equals that entry's score,
        /// so a ghost matching a higher rank is kept.
        /// </summary>
        void RemoveExcessGhosts(List<Highscore> eventHighScoreList, Dictionary<string, Ghost> eventGhosts)
        {
            for (int i = MaxGhostsPerEvent; i < eventHighScoreList.Count; ++i)
            {
                string playerGamerTag = eventHighScoreList[i].Gamer;
                if (eventGhosts.ContainsKey(playerGamerTag) && eventGhosts[playerGamerTag].Score == eventHighScoreList[i].Score)
                {
                    eventGhosts.Remove(playerGamerTag);
                }
            }
        }
        
        /// <summary>
        /// The sum is each entry's GetCheapHashCode, plus 1 for every entry that has a ghost with
        /// the same score. For example, three entries with two matching ghosts give the three
        /// hashes plus 2, so lists with equal scores but different ghost coverage sum differently.
        /// </summary>
        protected override void CalculateEventGlobalScoresHashSums(int eventIndex, List<Highscore> globalEventHighScoreList)
        {
            Dictionary<string, Ghost> eventGhosts = globalEventGamerGhosts[eventIndex];
            eventGlobalScoresHashSums[eventIndex]  = 0;
            for (int i = 0; i < globalEventHighScoreList.Count; ++i)
            {
                Highscore highScore = globalEventHighScoreList[i];
                eventGlobalScoresHashSums[eventIndex] += highScore.GetCheapHashCode();

                if (eventGhosts.ContainsKey(highScore.Gamer) && eventGhosts[highScore.Gamer].Score == highScore.Score)
                {
                    eventGlobalScoresHashSums[eventIndex] += 1;
                }
            }
        }
        #endregion Aggregation Processing
    }
}
