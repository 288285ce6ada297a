/*
 * Persists game data through EasyStorage save devices: global settings, per-player settings,
 * per-player awards, high scores and ghost replays. One shared device serves the main player and
 * all scores and ghosts, and each other player gets a lazily created PlayerSaveDevice. Each public
 * load or save puts its data or target player in a field (awards, scores or ghost dictionaries,
 * readingPlayer, writingPlayer) and then calls the device's Load or Save with a FileAction; the
 * Read* or Write* method fills or empties that field from the Stream. Device events only raise
 * flags, and Update on the main thread turns each flag into a worker thread that loads settings.
 * The expected order is CreateInstance, Initialise with the container name, PromptForDevice, then
 * Update every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using EasyStorage;

namespace Fentato.Engine
{
    /// <summary>
    /// Singleton with a private constructor: obtain it through CreateInstance and then Instance.
    /// The lock objects are saveDevice for shared-device I/O and playerSaveDevices for per-player
    /// I/O. Where both are taken, saveDevice is taken first.
    /// </summary>
    public class StorageManager
    {
        // for every user's settings
        private readonly XmlSerializer settingsSerializer =
            new XmlSerializer(typeof(SavedSettings));
        /// <summary>
        /// One serializer serves all four player slots. The slot being read or written is chosen by
        /// readingPlayer or writingPlayer, not by the serializer.
        /// </summary>
        private readonly XmlSerializer playerSettingsSerializer =
            new XmlSerializer(typeof(PlayerSavedSettings));
        /// <summary>
        /// Awards are stored as a plain list of strings. ReadPlayerAwards leaves the result in the
        /// awards field rather than returning it.
        /// </summary>
        private readonly XmlSerializer awardsSerializer =
            new XmlSerializer(typeof(List<string>));

        // filenames used to store settings and awards stuff
        private static readonly string settingsFile = "settings.xml";
        private static readonly string awardsFile = "player_awards.xml";
        /// <summary>
        /// The same name is used on every device: the main player's copy sits on the shared device
        /// next to settings.xml, and other players' copies sit on their own devices.
        /// </summary>
        private static readonly string playerSettingsFile = "player_settings.xml";

        // filenames used to store scores, ghosts, and replay files
        private static readonly string globalScoresFile = "global_scores.dat";
        /// <summary>
        /// The score and ghost files exist only on the shared device. Each kind is split into a
        /// local file and a global file, and the split becomes the IsLocal/IsGlobal flags on load.
        /// </summary>
        private static readonly string localScoresFile = "local_scores.dat";
        private static readonly string globalGhostsFile = "global_ghosts.dat";
        private static readonly string localGhostsFile = "local_ghosts.dat";

        // which core I put the storage threads on (helps on XBox)
        public static readonly int[] storageCore = { 5 };

        /// <summary>
        /// Starts as defaults, so Settings is usable before any device is chosen. ReadSettings
        /// replaces it as a whole, and failed or impossible loads reset it to defaults.
        /// </summary>
        private SavedSettings settings = SavedSettings.Defaults();
        public SavedSettings Settings
        {
            get { return settings; }
        }
        public PlayerSavedSettings[] PlayerSettings
        {
            get { return playerSettings; }
        }
        /// <summary>
        /// Indexed by (int)PlayerIndex with four slots. A slot is reset to defaults when its gamer
        /// signs out or its load fails.
        /// </summary>
        private PlayerSavedSettings[] playerSettings = 
            PlayerSavedSettings.AllDefaults();

        /// <summary>
        /// Assigned once, in the constructor, to a SharedSaveDevice, which is why
        /// HasValidStorageDevice and PromptForDevice can cast it. It is also the lock object for
        /// every use of the shared device.
        /// </summary>
        private ISaveDevice saveDevice;
        /// <summary>
        /// Slots stay null until PromptForPlayerDevice creates a device, and return to null on
        /// sign-out. The array is the lock that guards per-player I/O and the readingPlayer and
        /// writingPlayer fields.
        /// </summary>
        private PlayerSaveDevice[] playerSaveDevices = new PlayerSaveDevice[4];

        /// <summary>
        /// Set by Initialise. Every FileExists, Load and Save call passes it, so Initialise must
        /// run before any load or save.
        /// </summary>
        private string storageContainer;

        /// <summary>
        /// Kept in fields because ReadScores and ReadGhosts run as FileActions that receive only a
        /// Stream. They deliver each record through these.
        /// </summary>
        private AddScoreCallback addScoreCallback;
        private AddGhostCallback addGhostCallback;
        /// <summary>
        /// Set just before each Load in DoLoadScores or DoLoadGhosts, so the shared reader knows
        /// which file it is parsing.
        /// </summary>
        private bool readingLocalScores;
        private bool readingLocalGhosts;
        /// <summary>
        /// Held by reference from SaveScores or SaveGhosts until the Write* actions enumerate them.
        /// The outer keys are not persisted.
        /// </summary>
        private Dictionary<string, List<Highscore>> globalScores;
        private Dictionary<string, List<Highscore>> localScores;
        private Dictionary<string, Dictionary<string, Ghost>>
            globalDictEventGamerGhosts;
        private Dictionary<string, Dictionary<string, Ghost>>
            localDictEventGamerGhosts;

        /// <summary>
        /// Non-null only while a threaded load or save of that kind is running. The public methods
        /// treat it as a busy flag and refuse a second request.
        /// </summary>
        private AsynchLoadCallback loadScoresCallback;
        private AsynchSaveCallback saveScoresCallback;
        private AsynchLoadCallback loadGhostsCallback;
        private AsynchSaveCallback saveGhostsCallback;

        /// <summary>
        /// Raised by the shared device's DeviceSelected handler and cleared by Update when it
        /// starts the load thread.
        /// </summary>
        private bool loadSettingsASAP = false;
        /// <summary>
        /// One flag per player slot, raised by LoadPlayerSettingsASAP and consumed by Update.
        /// </summary>
        private bool[] loadPlayerSettingsASAP = new bool[4];
        /// <summary>
        /// Scratch buffer for awards. ReadPlayerAwards fills it and LoadPlayerAwards copies it out,
        /// while SavePlayerAwards fills it with a copy that WritePlayerAwards serializes.
        /// </summary>
        private List<string> awards;

        /// <summary>
        /// Set by PromptForDevice; until then it holds the enum default, PlayerIndex.One. Every
        /// per-player method routes this index to the shared device instead of playerSaveDevices.
        /// </summary>
        private PlayerIndex mainPlayer;
        /// <summary>
        /// Set under a lock just before a Load or Save, because the player-settings FileActions
        /// read these fields to pick the playerSettings slot.
        /// </summary>
        private PlayerIndex readingPlayer;
        private PlayerIndex writingPlayer;

        /// <summary>
        /// Shared-device state for the main player. It becomes true when the selector is cancelled
        /// and false when a device is selected.
        /// </summary>
        private bool deviceRejected = false;
        private bool[] playerDeviceRejected = new bool[4];
        public bool DeviceRejected { get { return deviceRejected; } }
        /// <summary>
        /// The main player's data lives on the shared device, so that player's answer comes from
        /// deviceRejected. The per-slot flag is used only for other players.
        /// </summary>
        public bool PlayerDeviceRejected(PlayerIndex player)
        {
            if (player == mainPlayer)
                return deviceRejected;
            else
                return playerDeviceRejected[(int)player];
        }

        /// <summary>
        /// Null until CreateInstance runs. Calling CreateInstance again replaces the instance and
        /// adds another SharedSaveDevice component.
        /// </summary>
        private static StorageManager instance = null;
        public static StorageManager Instance { get { return instance; } }
        public static void CreateInstance(GameComponentCollection components)
        {
            instance = new StorageManager(components);
        }

        /// <summary>
        /// EasyStorage devices are game components. This collection is where they are added on
        /// creation and removed on sign-out or re-creation.
        /// </summary>
        GameComponentCollection components;

        // hack - for some reason, storage device keeps giving me files at 0 length
        // if I allow garbage collection between open/close =\
        public bool AllowGarbageCreation
        {
            get
            {
                // Falls back to false only when no device exists. The constructor always assigns
                // one, so after construction both accessors pass through to the shared device.
                if (saveDevice != null)
                    return saveDevice.AllowGarbageCreation;
                return false;
            }
            set
            {
                if (saveDevice != null)
                    saveDevice.AllowGarbageCreation = value;
            }
        }

        /// <summary>
        /// Builds the shared device and wires its events. No file access happens here; loading
        /// waits for DeviceSelected and then the next Update.
        /// </summary>
        private StorageManager(GameComponentCollection components)
        {
            this.components = components;

            // Tell EasyStorage that we want available languages to be English only. This will improve
            // performance by preventing EasyStorage from checking for the existence of storage containers
            // in languages we aren't using.
            EasyStorage.EasyStorageSettings.SetSupportedLanguages(Language.English);

            // create the suggested SaveDevice
            SharedSaveDevice device = new SharedSaveDevice();

            // Add the component to the Components collection so ... *something* can
            // let the saveDevice give us call backs... or something
            components.Add(device);

            // preload the game settings
            // this is done in the savedevice selected event, and the device
            // rejected event (seems weird, but that's the point - sometimes
            // we want them preloaded, and sometimes not - if the device is
            // rejected, we use the settings at the moment, which may differ from the
            // settings defaults)
            device.DeviceSelected += delegate
            {
                // Only raises a flag, because the handler runs on the game thread. The file read
                // happens later on a worker thread started by Update.
                LoadSettingsASAP();
                deviceRejected = false;
            };
            // Cancelling the selector asks EasyStorage to prompt rather than give up silently, and
            // records the rejection that DeviceRejected reports.
            device.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Prompt;
                deviceRejected = true;
            };
            // A disconnect also answers Prompt but leaves deviceRejected unchanged.
            device.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
            {
                e.Response = SaveDeviceEventResponse.Prompt;
            };

            // Set the saveDevice reference
            saveDevice = device;
        }

        // Initialise the SaveDevices.
        // Note - can't call this from the constructor, because SignedInGamer doesn't
        // work unless you create a custom game environment (screws Fentato up)
        public void Initialise(string storageContainer)
        {
            // Every later load and save uses this container name.
            this.storageContainer = storageContainer;
            // Subscribing here means calling Initialise twice would attach the sign-out handler
            // twice.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
        }

        // Sets that the settings should be loaded asap
        // (that is, as soon as possible after next time a storage device
        //  is found and not prompted for, etc.)
        private void LoadSettingsASAP() { loadSettingsASAP = true; }

        // Perform any updating a StorageManager should do on the
        // main thread.  
        public void Update()
        {
            // Polled on the main thread. The flag is cleared before the thread starts, so one
            // raised flag starts exactly one load thread.
            if (loadSettingsASAP)
            {
                Trace.WriteLine("loadSettingsASAP - thread");
                loadSettingsASAP = false;
                System.Threading.Thread thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(AsynchLoadSettings));
                thread.Start();
                Trace.WriteLine("loadSettingsASAP - Done");
            }
            // Walks all four slots. The slot number is passed to the thread as a boxed
            // PlayerIndex, which AsynchLoadPlayerSettings unboxes.
            for (int i = 0; i < 4; i++)
            {
                if (loadPlayerSettingsASAP[i])
                {
                    loadPlayerSettingsASAP[i] = false;
                    System.Threading.Thread thread = new System.Threading.Thread(
                        new System.Threading.ParameterizedThreadStart(AsynchLoadPlayerSettings));
                    thread.Start((PlayerIndex)i);
                }
            }
        }

        /* Loads the settings. Should not be called from the main thread. */
        private void AsynchLoadSettings()
        {
            Trace.WriteLine("");
            // Each storage thread pins itself to the hardware thread listed in storageCore before
            // touching a device.
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);

            // With no ready device the global settings go back to defaults, and the main player's
            // slot keeps whatever it held.
            if (!HasValidStorageDevice)
            {
                settings = SavedSettings.Defaults();
                Trace.WriteLine("!HasValidStorageDevice");
                return;
            }

            // Main settings
            try
            {
                Trace.WriteLine("request saveDevice");
                // Taken so this read cannot interleave with other shared-device loads and saves on
                // other threads.
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // On success ReadSettings also pushes the stored volumes into SoundManager.
                    if (saveDevice.FileExists(storageContainer, settingsFile))
                        saveDevice.Load(storageContainer, settingsFile,
                            new FileAction(ReadSettings));
                    else
                    {
                        settings = SavedSettings.Defaults();
                        Trace.WriteLine("!FileExists");
                        // Returning here, and in the catch below, also skips loading the main
                        // player's settings, which keep their previous values.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                settings = SavedSettings.Defaults();
                Trace.WriteLine("System.Exception");
                return;
            }

            // main player settings (on the xbox, anyway, since only guys can be avatars)
            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // note - this requires saveDevice to be the main player's at this point
                    if (saveDevice.FileExists(storageContainer, playerSettingsFile))
                    {
                        // Nested lock in the saveDevice-then-playerSaveDevices order used
                        // elsewhere. It guards readingPlayer, which ReadPlayerSettings reads to
                        // choose a slot.
                        lock (playerSaveDevices)
                        {
                            // Makes ReadPlayerSettings write into the main player's slot, since
                            // that player's file lives on the shared device.
                            readingPlayer = mainPlayer;
                            saveDevice.Load(storageContainer, playerSettingsFile,
                                new FileAction(ReadPlayerSettings));
                        }
                    }
                    else
                        playerSettings[(int)mainPlayer] = PlayerSavedSettings.Defaults();
                }
            }
            catch (Exception e)
            {
                // Any exception while loading the main player's settings resets only that slot;
                // the global settings already loaded remain.
                playerSettings[(int)mainPlayer] = PlayerSavedSettings.Defaults();
            }

            Trace.WriteLine("Done");
        }

        // saves the game settings
        public void SaveSettings()
        {
            Trace.WriteLine("");
            if (!HasValidStorageDevice)
                return;

            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    saveDevice.Save(storageContainer, settingsFile,
                        new FileAction(WriteSettings));
                    // Set before the second Save so WritePlayerSettings serializes the main
                    // player's slot.
                    writingPlayer = mainPlayer;
                    saveDevice.Save(storageContainer, playerSettingsFile,
                        new FileAction(WritePlayerSettings));
                }
            }
            catch (Exception e) { }
            Trace.WriteLine("Done");
        }

        // Loads the awards for a player.  Outputs result.
        public List<string> LoadPlayerAwards(PlayerIndex player)
        {
            // Synchronous. It returns a new list in every case, empty when there is no device, no
            // file or an exception, so the caller never holds the shared awards buffer.
            Trace.WriteLine("");
            if (!HasValidPlayerStorageDevice(player))
                return new List<string>();
            try
            {
                Trace.WriteLine("request playerSaveDevices");
                // Both locks are needed: the main player's awards go through the shared device,
                // and the awards field is shared by every player.
                lock (saveDevice)
                lock (playerSaveDevices)
                {
                    Trace.WriteLine("locked playerSaveDevices");
                    ISaveDevice device = player == mainPlayer ? saveDevice : playerSaveDevices[(int)player];
                    if (device.FileExists(
                        storageContainer, awardsFile))
                    {
                        readingPlayer = player;
                        device.
                            Load(storageContainer, awardsFile, new FileAction(ReadPlayerAwards));
                        // The copy is made inside the locks so a later load or save cannot change
                        // what this caller received.
                        return new List<string>(awards);
                    }
                    else
                        return new List<string>();
                }
            }
            catch (Exception e)
            {
                return new List<string>();
            }
        }

        // Saves the awards for a player.
        public void SavePlayerAwards(PlayerIndex player, List<string> awards)
        {
            // Silently does nothing without a ready device for the player, and swallows exceptions
            // from the save.
            if (!HasValidPlayerStorageDevice(player))
                return;
            try
            {
                Trace.WriteLine("request playerSaveDevices");
                lock (saveDevice)
                lock (playerSaveDevices)
                {
                    Trace.WriteLine("locked playerSaveDevices");
                    writingPlayer = player;
                    // A snapshot of the caller's list is placed in the shared buffer that
                    // WritePlayerAwards serializes during the Save below.
                    this.awards = new List<string>(awards);
                    ISaveDevice device = player == mainPlayer ? saveDevice : playerSaveDevices[(int)player];
                    device.
                        Save(storageContainer, awardsFile, new FileAction(WritePlayerAwards));
                }
            }
            catch (Exception e) { }
        }

        // Reads the awards data from the file
        private void ReadPlayerAwards(Stream stream)
        {
            // Replaces the awards field with a new deserialized list; the caller copies it while
            // still holding the locks.
            awards = (List<string>)awardsSerializer.Deserialize(stream);
            stream.Close();
        }

        // Writes the awards data to the file
        private void WritePlayerAwards(Stream stream)
        {
            awardsSerializer.Serialize(stream, awards);
            stream.Close();
        }

        // Reads the settings data from the file
        public void ReadPlayerSettings(Stream stream)
        {
            // The slot comes from readingPlayer, so every caller sets that field under the
            // playerSaveDevices lock before calling Load.
            playerSettings[(int)readingPlayer] =
                (PlayerSavedSettings)playerSettingsSerializer.Deserialize(stream);
            stream.Close();
        }

        // Writes the settings data to the file
        public void WritePlayerSettings(Stream stream)
        {
            // Serializes the slot named by writingPlayer, which the caller sets under a lock
            // before Save.
            playerSettingsSerializer.Serialize(stream,
                playerSettings[(int)writingPlayer]);
            stream.Close();
        }

        // Reads the settings data from the file
        public void ReadSettings(Stream stream)
        {
            // Deserializing replaces the settings object as a whole. The volume calls apply the
            // loaded values at once and need SoundManager.Instance to exist.
            settings = (SavedSettings)settingsSerializer.Deserialize(stream);
            stream.Close();
            SoundManager.Instance.SetMusicVolume(settings.musicVolume);
            SoundManager.Instance.SetSoundVolume(settings.sfxVolume);
        }

        // Writes the settings data to the file
        public void WriteSettings(Stream stream)
        {
            settingsSerializer.Serialize(stream, settings);
            stream.Close();
        }

        // reads the global/local scores, according to 
        // the readingLocalScores bool --> this is so
        // we can keep the dictionary of Lists format.
        public void ReadScores(Stream stream)
        {
            // Reads one Highscore per line. Lines that Decode rejects are skipped without error,
            // and each accepted score is handed to addScoreCallback, so merging and grouping are
            // left to the caller.
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Highscore score = new Highscore();
                    if (score.Decode(line))
                    {
                        // The two flags are always opposite and come from which file DoLoadScores
                        // opened.
                        score.IsLocal = readingLocalScores;
                        score.IsGlobal = !readingLocalScores;
                        addScoreCallback(score);
                    }
                }
            }
        }

        // writes the global scores
        public void WriteGlobalScores(Stream stream)
        {
            // Only each score's Encode() text is written, in dictionary order; the keys are not
            // stored, so on load the grouping is rebuilt by addScoreCallback.
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (KeyValuePair<string, List<Highscore>> pair in globalScores)
                {
                    foreach (Highscore score in pair.Value)
                    {
                        writer.Write(score.Encode());
                    }
                }
            }
        }

        // reads the ghosts, according to readingLocalGhosts field
        public void ReadGhosts(Stream stream)
        {
            // Each record is: event name, gamer tag (both length-prefixed BinaryWriter strings),
            // Int64 score, Int32 byte count, then the ghost bytes. For event "Lap1", tag "P1",
            // score 1200 and a 3-byte ghost, that is 5 + 3 + 8 + 4 + 3 = 23 bytes. The loop stops
            // when PeekChar reports end of stream.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                while (reader.PeekChar() != -1)
                {
                    string eventName = reader.ReadString();
                    string gamerTag = reader.ReadString();
                    long score = reader.ReadInt64();
                    int compressedGhostLength = reader.ReadInt32();
                    byte[] compressedGhost = reader.ReadBytes(compressedGhostLength);
                    // The argument order here, global flag before local flag, follows the
                    // AddGhostCallback signature; the two flags are always opposite.
                    addGhostCallback(eventName, gamerTag, compressedGhost,
                        score, !readingLocalGhosts, readingLocalGhosts);
                }
            }
        }

        // writes the global ghost data
        public void WriteGlobalGhosts(Stream stream)
        {
            // Writes one record per event and gamer pair in exactly the field order ReadGhosts
            // reads back. The outer key is the event name and the inner key is the gamer tag.
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (KeyValuePair<string, Dictionary<string, Ghost>>
                    kvpPathDict in globalDictEventGamerGhosts)
                {
                    foreach (KeyValuePair<string, Ghost> kvpGamerGhost in
                        kvpPathDict.Value)
                    {
                        writer.Write(kvpPathDict.Key);
                        writer.Write(kvpGamerGhost.Key);
                        writer.Write(kvpGamerGhost.Value.Score);
                        writer.Write(kvpGamerGhost.Value.CompressedGhost.Length);
                        writer.Write(kvpGamerGhost.Value.CompressedGhost);
                    }
                }
            }
        }

        // writes the local ghost data
        public void WriteLocalGhosts(Stream stream)
        {
            // Same layout as WriteGlobalGhosts, taken from the local dictionary, and read back by
            // ReadGhosts with the local flag set.
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (KeyValuePair<string, Dictionary<string, Ghost>>
                    kvpPathDict in localDictEventGamerGhosts)
                {
                    foreach (KeyValuePair<string, Ghost> kvpGamerGhost in
                        kvpPathDict.Value)
                    {
                        writer.Write(kvpPathDict.Key);
                        writer.Write(kvpGamerGhost.Key);
                        writer.Write(kvpGamerGhost.Value.Score);
                        writer.Write(kvpGamerGhost.Value.CompressedGhost.Length);
                        writer.Write(kvpGamerGhost.Value.CompressedGhost);
                    }
                }
            }
        }

        // writes the local scores
        public void WriteLocalScores(Stream stream)
        {
            // Same format as WriteGlobalScores, for the local dictionary.
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (KeyValuePair<string, List<Highscore>> pair in localScores)
                {
                    foreach (Highscore score in pair.Value)
                    {
                        writer.Write(score.Encode());
                    }
                }
            }
        }

        // Loads the scores. Outputs success. (NOT SYNCHRONIZED)
        public bool LoadScores(AddScoreCallback addScoreCallback,
            AsynchLoadCallback loadCallback)
        {
            // should have been checked before calling...
            if (!HasValidStorageDevice)
                return false;

            // Only the threaded path sets this field, so a synchronous call is refused while a
            // threaded load runs, but synchronous calls never block each other here.
            if (loadScoresCallback != null)
            {
                // already loading
                return false;
            }

            // Stored before either branch, because ReadScores calls it during Load on whichever
            // thread performs the read.
            this.addScoreCallback = addScoreCallback;

            // A null callback means load now on the caller's thread under the device lock. Any
            // exception becomes a false result.
            if (loadCallback == null)
            {
                try
                {
                    Trace.WriteLine("request saveDevice");
                    lock (saveDevice)
                    {
                        Trace.WriteLine("locked saveDevice");
                        return DoLoadScores();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                // start a thread and call DoLoadScores
                loadScoresCallback = loadCallback;
                System.Threading.Thread thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(AsynchDoLoadScores));
                thread.Start();
                return true;
            }
        }

        /// <summary>
        /// The completion callback runs on the worker thread while the shared device is still
        /// locked. The busy field is cleared only after it returns, so a new load can start only
        /// after that. An exception in DoLoadScores or in the callback itself leads to a second
        /// call with false.
        /// </summary>
        private void AsynchDoLoadScores()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);
            Trace.WriteLine("");
            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // call DoLoadScores and output the result
                    loadScoresCallback(DoLoadScores());
                }
            }
            catch (Exception e)
            {
                loadScoresCallback(false);
            }
            loadScoresCallback = null;
            Trace.WriteLine("Done");
        }

        /// <summary>
        /// Reads the local file first, then the global one. Missing files are skipped and the
        /// result is true even when neither exists; I/O exceptions reach the caller's catch.
        /// </summary>
        private bool DoLoadScores()
        {
            // Must be set before each Load, since ReadScores reads it for every line.
            readingLocalScores = true;
            if (saveDevice.FileExists(storageContainer, localScoresFile))
            {
                saveDevice.Load(storageContainer,
                    localScoresFile, new FileAction(ReadScores));
            }

            readingLocalScores = false;
            if (saveDevice.FileExists(storageContainer, globalScoresFile))
            {
                saveDevice.Load(storageContainer,
                    globalScoresFile, new FileAction(ReadScores));
            }

            return true;
        }

        // Saves the scores. Outputs success. (NOT SYNCHRONIZED)
        public bool SaveScores(
            Dictionary<string, List<Highscore>> globalScores,
            Dictionary<string, List<Highscore>> localScores,
            AsynchSaveCallback saveCallback)
        {
            // should have been checked before calling...
            if (!HasValidStorageDevice)
                return false;

            // Same busy rule as LoadScores: only the threaded path marks a save as running.
            if (saveScoresCallback != null)
            {
                // already saving
                return false;
            }

            // Kept by reference and enumerated later by the Write* actions. On the threaded path
            // that happens after this method returns, so the dictionaries are read while the
            // caller may still hold them.
            this.globalScores = globalScores;
            this.localScores = localScores;

            if (saveCallback == null)
            {
                try
                {
                    Trace.WriteLine("request saveDevice");
                    lock (saveDevice)
                    {
                        Trace.WriteLine("locked saveDevice");
                        return DoSaveScores();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                // start a thread and call DoSaveScores
                saveScoresCallback = saveCallback;
                System.Threading.Thread thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(AsynchDoSaveScores));
                thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Same pattern as AsynchDoLoadScores: callback inside the lock on the worker thread, false
        /// on any exception, busy field cleared last.
        /// </summary>
        private void AsynchDoSaveScores()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);
            Trace.WriteLine("");
            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // call DoSaveScores and output the result
                    saveScoresCallback(DoSaveScores());
                }
            }
            catch (Exception e)
            {
                saveScoresCallback(false);
            }
            saveScoresCallback = null;
            Trace.WriteLine("Done");
        }

        /// <summary>
        /// Writes the global file, then the local one, through the Write* actions. An exception on
        /// the first Save skips the second and reaches the caller's catch.
        /// </summary>
        private bool DoSaveScores()
        {
            saveDevice.Save(storageContainer, globalScoresFile,
                new FileAction(WriteGlobalScores));
            saveDevice.Save(storageContainer, localScoresFile,
                new FileAction(WriteLocalScores));
            return true;
        }

        // Loads the ghosts. Outputs success. (NOT SYNCHRONIZED)
        // (callback only gets the highscore, ignore the rest by passing
        //  in a dummy function)
        public bool LoadGhosts(AddGhostCallback addGhostCallback,
            AsynchLoadCallback loadCallback)
        {
            // should have been checked before calling...
            if (!HasValidStorageDevice)
                return false;
            // A threaded ghost load in progress makes any new ghost load return false.
            if (loadGhostsCallback != null)
            {
                // already loading
                return false;
            }

            // Stored for ReadGhosts, which calls it once per record during Load.
            this.addGhostCallback = addGhostCallback;

            if (loadCallback == null)
            {
                try
                {
                    Trace.WriteLine("request saveDevice");
                    lock (saveDevice)
                    {
                        Trace.WriteLine("locked saveDevice");
                        return DoLoadGhosts();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                // start a thread and call DoLoadGhosts
                loadGhostsCallback = loadCallback;
                System.Threading.Thread thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(AsynchDoLoadGhosts));
                thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Threaded counterpart of the synchronous branch in LoadGhosts, using the same callback
        /// and cleanup pattern as the score threads.
        /// </summary>
        private void AsynchDoLoadGhosts()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);
            Trace.WriteLine("");
            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // call DoLoadGhosts and output the result
                    loadGhostsCallback(DoLoadGhosts());
                }
            }
            catch (Exception e)
            {
                loadGhostsCallback(false);
            }
            loadGhostsCallback = null;
            Trace.WriteLine("Done"); 
        }

        /// <summary>
        /// Local ghosts are read before global ones. A missing file is skipped and the result is
        /// still true.
        /// </summary>
        private bool DoLoadGhosts()
        {
            readingLocalGhosts = true;
            if (saveDevice.FileExists(storageContainer, localGhostsFile))
            {
                saveDevice.Load(storageContainer,
                    localGhostsFile, new FileAction(ReadGhosts));
            }

            readingLocalGhosts = false;
            if (saveDevice.FileExists(storageContainer, globalGhostsFile))
            {
                saveDevice.Load(storageContainer,
                    globalGhostsFile, new FileAction(ReadGhosts));
            }
            return true;
        }

        // Saves the ghost. Outputs success. (NOT SYNCHRONIZED)
        public bool SaveGhosts(
            Dictionary<string, Dictionary<string, Ghost>> globalDictEventGamerGhosts,
            Dictionary<string, Dictionary<string, Ghost>> localDictEventGamerGhosts,
            AsynchSaveCallback saveCallback)
        {
            // should have been checked before calling...
            if (!HasValidStorageDevice)
                return false;

            // Refuses a second request while a threaded ghost save is running.
            if (saveGhostsCallback != null)
            {
                // already saving
                return false;
            }

            // Kept by reference until WriteGlobalGhosts and WriteLocalGhosts enumerate them.
            this.globalDictEventGamerGhosts = globalDictEventGamerGhosts;
            this.localDictEventGamerGhosts = localDictEventGamerGhosts;

            if (saveCallback == null)
            {
                try
                {
                    Trace.WriteLine("request saveDevice");
                    lock (saveDevice)
                    {
                        Trace.WriteLine("locked saveDevice");
                        return DoSaveGhosts();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                // start a thread and call DoSaveGhosts
                saveGhostsCallback = saveCallback;
                System.Threading.Thread thread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(AsynchDoSaveGhosts));
                thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Runs DoSaveGhosts under the shared-device lock, reports through saveGhostsCallback and
        /// then clears it so later saves are accepted.
        /// </summary>
        private void AsynchDoSaveGhosts()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);
            Trace.WriteLine("");
            try
            {
                Trace.WriteLine("request saveDevice");
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    // call DoSaveGhosts and output the result
                    saveGhostsCallback(DoSaveGhosts());
                }
            }
            catch (Exception e)
            {
                saveGhostsCallback(false);
            }
            saveGhostsCallback = null;
            Trace.WriteLine("Done");
        }

        /// <summary>
        /// Global ghosts are written first, then local ones, each replacing the whole file.
        /// </summary>
        private bool DoSaveGhosts()
        {
            saveDevice.Save(storageContainer, globalGhostsFile,
                new FileAction(WriteGlobalGhosts));
            saveDevice.Save(storageContainer, localGhostsFile,
                new FileAction(WriteLocalGhosts));
            return true;
        }

        /// <summary>
        /// Only raises the slot's flag; Update starts the actual load thread on its next call.
        /// </summary>
        private void LoadPlayerSettingsASAP(PlayerIndex player)
        {
            // to be able to do this on a thread and
            // still confirm the automatic prompting.
            // looks kinda odd as is...
            loadPlayerSettingsASAP[(int)player] = true;
        }

        /// <summary>
        /// Removing the component and nulling the slot makes the next PromptForPlayerDevice build a
        /// fresh device for whoever signs in. The rejection flag and settings for that slot are
        /// also reset.
        /// </summary>
        private void SignedInGamer_SignedOut(object sender,
            SignedOutEventArgs e)
        {
            // if the player signs out, let the device be removed
            // so the device can be inserted again when the player
            // signs in
            if (playerSaveDevices[(int)e.Gamer.PlayerIndex] != null)
            {
                components.Remove(
                    playerSaveDevices[(int)e.Gamer.PlayerIndex]);
                playerSaveDevices[(int)e.Gamer.PlayerIndex] = null;
            }
            playerDeviceRejected[(int)e.Gamer.PlayerIndex] = false;
            playerSettings[(int)e.Gamer.PlayerIndex] = PlayerSavedSettings.Defaults();
        }

        /// <summary>
        /// Thread body started by Update. The main player's settings live on the shared device, so
        /// that case reuses AsynchLoadSettings, which also reloads the global settings.
        /// </summary>
        private void AsynchLoadPlayerSettings(object playerData)
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(storageCore);
            Trace.WriteLine("");
            PlayerIndex player = (PlayerIndex)playerData;
            if (player == mainPlayer)
            {
                Trace.WriteLine("request saveDevice");
                // Monitor locks are re-entrant, so the inner lock(saveDevice) in
                // AsynchLoadSettings does not block this thread.
                lock (saveDevice)
                {
                    Trace.WriteLine("locked saveDevice");
                    AsynchLoadSettings();
                }
                return;
            }
            // Without a ready device the slot is reset to defaults rather than kept.
            if (!HasValidPlayerStorageDevice(player))
            {
                playerSettings[(int)player] = PlayerSavedSettings.Defaults();
                return;
            }

            try
            {
                Trace.WriteLine("request playerSaveDevices");
                // Only the per-player lock is taken, because this path never touches the shared
                // device. The lock still guards readingPlayer against other loads.
                lock (playerSaveDevices)
                {
                    Trace.WriteLine("locked playerSaveDevices");
                    if (playerSaveDevices[(int)player].FileExists(storageContainer, playerSettingsFile))
                    {
                        // Directs ReadPlayerSettings to this player's slot.
                        readingPlayer = player;
                        playerSaveDevices[(int)player].Load(storageContainer, playerSettingsFile,
                            new FileAction(ReadPlayerSettings));
                    }
                    else
                        playerSettings[(int)player] = PlayerSavedSettings.Defaults();
                }
            }
            catch (Exception e)
            {
                playerSettings[(int)player] = PlayerSavedSettings.Defaults();
            }
        }

        /// <summary>
        /// Main-player settings are saved by SaveSettings to the shared device, so this method only
        /// handles the other players. Exceptions are swallowed.
        /// </summary>
        public void SavePlayerSettings(PlayerIndex player)
        {
            if (player == mainPlayer || !HasValidPlayerStorageDevice(player))
                return;

            try
            {
                Trace.WriteLine("request playerSaveDevices");
                lock (playerSaveDevices)
                {
                    Trace.WriteLine("locked playerSaveDevices");
                    writingPlayer = player;
                    playerSaveDevices[(int)player].
                        Save(storageContainer, playerSettingsFile, new FileAction(WritePlayerSettings));
                }
            }
            catch (Exception e) { }
        }

        public bool HasValidStorageDevice
        {
            get
            {
                // The cast holds because the constructor always assigns a SharedSaveDevice.
                return ((SharedSaveDevice)saveDevice).IsReady;
            }
        }

        /// <summary>
        /// Also records which player owns the shared device. That index then routes every
        /// per-player method to the shared device.
        /// </summary>
        public void PromptForDevice(PlayerIndex mainPlayer)
        {
            this.mainPlayer = mainPlayer;
            Trace.WriteLine("request saveDevice");
            lock (saveDevice)
            {
                Trace.WriteLine("locked saveDevice");
                ((SharedSaveDevice)saveDevice).PromptForDevice();
            }
        }

        /// <summary>
        /// Any existing component in the slot is removed before the new device is added, so at most
        /// one device per player stays registered.
        /// </summary>
        private void CreatePlayerDevice(PlayerIndex player, bool addCallbacks)
        {
            if (playerSaveDevices[(int)player] != null)
            {
                components.Remove(playerSaveDevices[(int)player]);
            }

            // create a device for the player
            PlayerSaveDevice device = new PlayerSaveDevice(player);

            // Add the component to the Components collection so ... *something* can
            // let the saveDevice give us call backs... or something
            components.Add(device);

            if (addCallbacks)
            {
                // The handler captures player, so it flags the slot this device was created for
                // rather than reading it from the event.
                device.DeviceSelected += delegate
                {
                    // Note - assuming it includes the signed out player.  since the first player is always
                    // the one signed into the dashboard, as long as we stop all storagemanager stuff
                    // when faking one of the controllers being connected (in BaseGame), we should be fine.
                    LoadPlayerSettingsASAP(player);
                    playerDeviceRejected[(int)player] = false;
                };
                // The rejection is recorded under e.PlayerToPrompt, falling back to slot 0
                // (PlayerIndex.One) when it is null.
                device.DeviceSelectorCanceled += delegate(object s, SaveDeviceEventArgs e)
                {
                    // prevents the storage device selector from poping up during boot up
                    e.Response = SaveDeviceEventResponse.Nothing;
                    playerDeviceRejected[(int)e.PlayerToPrompt.GetValueOrDefault()] = true;
                };
                // A disconnect clears the rejected flag for the prompted player and shows no
                // selector.
                device.DeviceDisconnected += delegate(object s, SaveDeviceEventArgs e)
                {
                    // prevents the storage device selector from poping up during boot up
                    e.Response = SaveDeviceEventResponse.Nothing;
                    playerDeviceRejected[(int)e.PlayerToPrompt.GetValueOrDefault()] = false;
                };
            }

            // Set the saveDevice reference
            playerSaveDevices[(int)player] = device;
        }

        /// <summary>
        /// Ignores the main player, whose device is the shared one. An existing device is reused;
        /// otherwise one is created with its event handlers before prompting.
        /// </summary>
        public void PromptForPlayerDevice(PlayerIndex player)
        {
            if (player == mainPlayer)
                return;

            if (playerSaveDevices[(int)player] == null)
                CreatePlayerDevice(player, true);

            playerSaveDevices[(int)player].PromptForDevice();
        }

        /// <summary>
        /// True only when that player's device exists and EasyStorage reports it ready; for the
        /// main player the shared device's readiness is used.
        /// </summary>
        public bool HasValidPlayerStorageDevice(PlayerIndex player)
        {
            if (player == mainPlayer)
                return HasValidStorageDevice;

            // Note, system doesn't "create our device" until SignedInChanged is called, which
            // substitutes for the machine's saveDevice never being selected/rejected.
            if (playerSaveDevices[(int)player] == null)
                return false;

            return playerSaveDevices[(int)player].IsReady;
        }
    }
}
