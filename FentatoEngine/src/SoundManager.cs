/*
 * Plays XACT audio through one shared instance. LoadContent must run first: it opens the engine,
 * the wave and sound banks, and the Music, Default and NonPositional categories. Initialise3DAudio
 * then sizes the slot arrays for positional cues and ambient tracks. Listeners come from up to
 * four 3D cameras or a single 2D camera, and PlayCue returns a slot index that later calls use to
 * address that cue. Each frame, Update or Update2D moves the listeners, then InternalUpdate polls
 * callbacks, reattaches cues to their nearest listener, frees stopped slots and ticks the engine.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using DPSF.ParticleSystems;

namespace Fentato.Engine
{
    public sealed class SoundManager
    {
        public static SoundManager Instance
        {
            get { return instance; }
        }

        #region Fields

        /// <summary>
        /// Eagerly created singleton; with the constructor private, this is the only instance and
        /// every caller shares its slot arrays.
        /// </summary>
        private static readonly SoundManager instance = new SoundManager();

        /// <summary>
        /// Fixed size of the listener array; the camera loops and the closest-listener search all
        /// walk exactly this many entries and skip null ones.
        /// </summary>
        private const int NUMBER_OF_SPLIT_SCREEN_PLAYERS = 4;

        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        AudioCategory musicCategory;
        AudioCategory sfxCategory;
        AudioCategory nonPositionalCategory;

        /// <summary>
        /// Listener per split-screen player; entries stay null for players without a camera. The
        /// closest-listener search expects entry 0 to be non-null.
        /// </summary>
        AudioListener[] audioListeners;
        AudioEmitter[] soundEmitters;
        /// <summary>
        /// Parallel arrays indexed by 3D slot. A null entry in cues marks a free slot, and freeing
        /// a slot resets the matching callbacks, -1 listener index and -1 speed value.
        /// </summary>
        int[] listenerIndices;
        int max3DAudioEmitters;

        Cue[] cues;
        float[] cueSpeedVariableValues;
        GetSoundPositionCallback[] soundPositionCallbacks;
        GetSoundVelocityCallback[] soundVelocityCallbacks;
        /// <summary>
        /// Two music slots so a new track can start in one while the other is still stopping as
        /// authored.
        /// </summary>
        Cue[] musicCue = new Cue[2];

        /// <summary>
        /// Parallel arrays indexed by ambient track; a null cue marks an unused track, and stopped
        /// tracks are reset to null names and callbacks with a -1 value.
        /// </summary>
        Cue[] ambientCues;
        GetSoundVariableValueCallback[] ambientVariableCallbacks;
        string[] ambientVariableNames;
        float[] ambientVariableValues;
        int maxAmbientTracks;

        /// <summary>
        /// Gain table indexed by the integer value of a Volume; a Volume whose integer is outside 0
        /// to 5 throws IndexOutOfRangeException in the setters below.
        /// </summary>
        static float[] volumeToValue = new float[] { 0.0f, 0.3f, 0.6f, 0.9f, 1.8f, 3.294f };

        /// <summary>
        /// A cue variable is only pushed to the engine when the new value differs from the last one
        /// sent by more than these amounts, which avoids a SetVariable call every frame for tiny
        /// changes.
        /// </summary>
        public float ChangeSpeedVariableThreshold = 0.00001f;
        public float ChangeAmbientVariableThreshold = 0.00001f;

        /// <summary>
        /// Squared distance, so 90000 means a cue only switches listener when another is closer by
        /// 300 units of squared-distance margin.
        /// </summary>
        static float LISTENER_HYSTERISIS_DISTANCE_SQUARED = 90000.0f;

        /// <summary>
        /// Height of the single 2D listener above the plane; stored so Update2D can rebuild the
        /// listener position each frame.
        /// </summary>
        float verticalHeight2D;

        #endregion

        #region Constructor(s)

        private SoundManager()
        { }

        #endregion

        #region Initialise

        public void LoadContent(string contentRootDirectory)
        {
            // Uses a fixed global settings name under the Sound folder.
            LoadContent(contentRootDirectory, "AvaGlide");
        }

        public void LoadContent(string contentRootDirectory, string xgsName)
        {
            // The three files are opened from contentRootDirectory plus "/Sound/"; the wave and
            // sound banks must belong to this engine.
            this.audioEngine = new AudioEngine(contentRootDirectory + "/Sound/" + xgsName + ".xgs");
            this.waveBank = new WaveBank(this.audioEngine, contentRootDirectory + "/Sound/Wave Bank.xwb");
            this.soundBank = new SoundBank(this.audioEngine, contentRootDirectory + "/Sound/Sound Bank.xsb");

            // Only listener 0 is created here so positional playback has a listener before any
            // camera is registered.
            this.audioListeners = new AudioListener[NUMBER_OF_SPLIT_SCREEN_PLAYERS];
            this.audioListeners[0] = new AudioListener();
            for (int i = 0; i < 2; ++i)
                this.musicCue[i] = null;

            // These category names must exist in the loaded project; each starts at full volume
            // until SetSoundVolume or SetMusicVolume changes it.
            this.musicCategory = this.audioEngine.GetCategory("Music");
            this.sfxCategory = this.audioEngine.GetCategory("Default");
            this.nonPositionalCategory = this.audioEngine.GetCategory("NonPositional");

            this.musicCategory.SetVolume(1.0f);
            this.sfxCategory.SetVolume(1.0f);
            this.nonPositionalCategory.SetVolume(1.0f);
        }

        /// <summary>
        /// Must run before PlayAmbience, which indexes the ambient arrays directly. Until it runs,
        /// both counts are 0, so the 3D loops do nothing and PlayCue returns -1.
        /// </summary>
        public void Initialise3DAudio(int max3DAudioEmitters, int maxAmbientTracks)
        {
            this.max3DAudioEmitters = max3DAudioEmitters;
            this.maxAmbientTracks = maxAmbientTracks;

            // 3D
            this.soundEmitters = new AudioEmitter[max3DAudioEmitters];
            this.cueSpeedVariableValues = new float[max3DAudioEmitters];
            this.cues = new Cue[max3DAudioEmitters];
            this.soundPositionCallbacks = new GetSoundPositionCallback[max3DAudioEmitters];
            this.soundVelocityCallbacks = new GetSoundVelocityCallback[max3DAudioEmitters];
            this.listenerIndices = new int[max3DAudioEmitters];
            for (int i = 0; i < max3DAudioEmitters; ++i)
            {
                this.soundEmitters[i] = new AudioEmitter();
                // -1 is used as "nothing sent yet": any real speed is a length and so at least 0,
                // so the first update always passes the threshold test.
                this.cueSpeedVariableValues[i] = -1.0f;
                this.cues[i] = null;
                this.soundPositionCallbacks[i] = null;
                this.soundVelocityCallbacks[i] = null;
                this.listenerIndices[i] = -1;
            }

            // Ambient
            this.ambientCues = new Cue[maxAmbientTracks];
            this.ambientVariableCallbacks = new GetSoundVariableValueCallback[maxAmbientTracks];
            this.ambientVariableNames = new string[maxAmbientTracks];
            this.ambientVariableValues = new float[maxAmbientTracks];
            for (int i = 0; i < maxAmbientTracks; ++i)
            {
                this.ambientCues[i] = null;
                this.ambientVariableCallbacks[i] = null;
                this.ambientVariableNames[i] = null;
                this.ambientVariableValues[i] = -1.0f;
            }           
        }

        /// <summary>
        /// Stops every positional cue first, which clears their stored listener indices before the
        /// listener array is rebuilt under them. Slots past cameras.Length or with a null camera
        /// are left with a null listener.
        /// </summary>
        public void InitialiseListeners(BaseCamera[] cameras)
        {
            StopAllCuesNow();

            for (int i = 0; i < NUMBER_OF_SPLIT_SCREEN_PLAYERS; ++i)
            {
                this.audioListeners[i] = null;
                if ((i >= cameras.Length) || (cameras[i] == null)) continue;

                this.audioListeners[i] = new AudioListener();
                this.audioListeners[i].Position = cameras[i].Position;
                this.audioListeners[i].Up = cameras[i].Up;
                this.audioListeners[i].Forward = cameras[i].Forward;
                this.audioListeners[i].Velocity = cameras[i].Velocity;
            }
           
        }
        /// <summary>
        /// Replaces all listeners with one at the camera's world-space screen centre, raised by
        /// verticalHeight, facing -Z with +Y up. Later frames should use Update2D, which keeps that
        /// height.
        /// </summary>
        public void InitialiseListener(Camera2D camera2D, float verticalHeight)
        {
            StopAllCuesNow();


            // set up the listener
            for (int i = 0; i < NUMBER_OF_SPLIT_SCREEN_PLAYERS; ++i)
            {
                this.audioListeners[i] = null;
            }
            
            this.verticalHeight2D = verticalHeight;
            this.audioListeners[0] = new AudioListener();
            this.audioListeners[0].Position = new Vector3(camera2D.WorldSpaceScreen.Centre, verticalHeight);
            this.audioListeners[0].Up = new Vector3(0, 1, 0);
            this.audioListeners[0].Forward = new Vector3(0, 0, -1);
            this.audioListeners[0].Velocity = Vector3.Zero;

        }
        #endregion

        #region Public Update

        /// <summary>
        /// Only listener 0 is updated, so this pairs with InitialiseListener; the listener is
        /// rebuilt from the 2D position each frame and never has velocity.
        /// </summary>
        public void Update2D(GameTime gameTime, Vector2 listenerPosition)
        {
            AudioListener audioListener = this.audioListeners[0];
            audioListener.Position = new Vector3(listenerPosition, this.verticalHeight2D);
            audioListener.Up = new Vector3(0, 1, 0);
            audioListener.Forward = new Vector3(0, 0, -1);
            audioListener.Velocity = Vector3.Zero;

            InternalUpdate(gameTime);
        }
        public void Update(GameTime gameTime)
        {
            // Copies pose and velocity from the camera at the same index into each listener; a
            // pair is skipped when either side is null. It reads all four camera entries, so
            // CurrentCameras is expected to have at least four.
            BaseCamera[] cameras = CameraManager.Instance.CurrentCameras;

            // update the listener depending on camera
            for (int i = 0; i < NUMBER_OF_SPLIT_SCREEN_PLAYERS; ++i)
            {
                AudioListener audioListener = this.audioListeners[i];
                BaseCamera camera = cameras[i];
                if ((audioListener == null) || (camera == null)) continue;

                audioListener.Position = camera.Position;
                audioListener.Up = camera.Up;
                audioListener.Forward = camera.Forward;
                audioListener.Velocity = camera.Velocity;
            }

            InternalUpdate(gameTime);
        }

        /// <summary>
        /// Positional slots are processed before ambient tracks, and the engine is ticked last so
        /// every position and variable change made this frame is applied in the same update.
        /// </summary>
        private void InternalUpdate(GameTime gameTime)
        {
            int i, j;
            float value;
            AudioListener listener;

            #region Sound effects

            // use the callbacks to update the 3D sound effect positions
            for (i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Free slot; nothing to update.
                if (this.cues[i] == null) continue;

                if (this.cues[i].IsPlaying)
                {
                    // position callback
                    if (this.soundPositionCallbacks[i] != null)
                    {
                        // The emitter keeps its last position when no callback was given, so a cue
                        // played with a fixed position stays put.
                        this.soundEmitters[i].Position = this.soundPositionCallbacks[i].Invoke();
                    }

                    // velocity callback
                    if (this.soundVelocityCallbacks[i] != null)
                    {
                        this.soundEmitters[i].Velocity = this.soundVelocityCallbacks[i].Invoke();

                        // update based on value threshold
                        value = this.soundEmitters[i].Velocity.Length();
                        if (Math.Abs(this.cueSpeedVariableValues[i] - value) > ChangeSpeedVariableThreshold)
                        {
                            this.cues[i].SetVariable("Speed", value);
                            this.cueSpeedVariableValues[i] = value;
                        }
                    }

                    // update the 3D effects
                    listener = GetClosestListener(this.soundEmitters[i].Position, this.listenerIndices[i], SoundManager.LISTENER_HYSTERISIS_DISTANCE_SQUARED);
                    // Stores the chosen listener as an index so the next frame can compare against
                    // it.
                    this.listenerIndices[i] = Array.IndexOf(this.audioListeners, listener);
                    this.cues[i].Apply3D(listener, this.soundEmitters[i]);
                }
                else
                {
                    // the sound cue has stopped - clean up references
                    this.cues[i] = null;
                    this.cueSpeedVariableValues[i] = -1.0f;
                    this.soundPositionCallbacks[i] = null;
                    this.soundVelocityCallbacks[i] = null;
                    this.listenerIndices[i] = -1;
                }
            }

            #endregion

            #region Ambience

            // use the callbacks to update the ambience variables
            for (i = 0; i < this.maxAmbientTracks; ++i)
            {
                if (this.ambientCues[i] == null) continue;

                if (this.ambientCues[i].IsPlaying)
                {
                    // variable callback
                    if (this.ambientVariableCallbacks[i] != null)
                    {
                        // The callback is polled every frame, but SetVariable only runs when the
                        // value moved past the ambient threshold from the last value sent.
                        value = this.ambientVariableCallbacks[i].Invoke();
                        if (Math.Abs(this.ambientVariableValues[i] - value) > ChangeAmbientVariableThreshold)
                        {
                            this.ambientCues[i].SetVariable(this.ambientVariableNames[i], value);
                            this.ambientVariableValues[i] = value;
                        }
                    }
                }
                else
                {
                    // the ambient sound cue has stopped - clean up references
                    this.ambientCues[i] = null;
                    this.ambientVariableCallbacks[i] = null;
                    this.ambientVariableNames[i] = null;
                    this.ambientVariableValues[i] = -1.0f;
                }
            }

            #endregion

            this.audioEngine.Update();
        }

        /// <summary>
        /// Convenience overload for callers that only need the index, such as the first listener
        /// choice in PlayCue.
        /// </summary>
        private int GetClosestListener(Vector3 position)
        {
            float value;
            return GetClosestListener(position, out value);
        }

        /// <summary>
        /// Linear search that starts from listener 0 as the best candidate and replaces it with any
        /// non-null listener that is strictly nearer. On ties the lower index wins, so if two
        /// listeners are equally close, 0 is kept.
        /// </summary>
        private int GetClosestListener(Vector3 position, out float closestDistanceSquared)
        {
            closestDistanceSquared = Vector3.DistanceSquared(this.audioListeners[0].Position, position);

            int closestIndex = 0;
            AudioListener testListener;
            float testDistanceSquared;
            for (int i = 1; i < NUMBER_OF_SPLIT_SCREEN_PLAYERS; ++i)
            {
                testListener = this.audioListeners[i];
                if ((testListener == null)) continue;

                testDistanceSquared = Vector3.DistanceSquared(testListener.Position, position);
                if (testDistanceSquared < closestDistanceSquared)
                {
                   
                    closestDistanceSquared = testDistanceSquared;
                    closestIndex = i;
                }
            }

            return closestIndex;
        }
        /// <summary>
        /// Returns the nearest listener, except that a previous listener is kept unless the nearest
        /// is closer by more than hysterisisSquared in squared distance. For example, with the
        /// previous listener at 100000 and the nearest at 5000, 5000 &lt; 100000 - 90000 switches;
        /// with the nearest at 20000 the previous listener is kept.
        /// </summary>
        private AudioListener GetClosestListener(Vector3 position, int previousListener, float hysterisisSquared)
        {
            float closestDistanceSQ = float.MinValue;
            int newListener = GetClosestListener(position, out closestDistanceSQ);

            // if no previous listener then just return the closest
            if ((previousListener == -1) || (this.audioListeners[previousListener] == null))
            {
                return this.audioListeners[newListener];
            }

            // check the previous listener and keep it if within hysterisis
            AudioListener closestListener = this.audioListeners[previousListener];
            float distanceSquared = Vector3.DistanceSquared(closestListener.Position, position);
            if (closestDistanceSQ < distanceSquared - hysterisisSquared)
            {
                closestListener = this.audioListeners[newListener];
            }

            return closestListener;
        }

        #endregion

        #region Sound Cue Playback

        /// <summary>
        /// Fire-and-forget: the sound bank owns the cue, so it takes no slot and cannot be stopped
        /// or updated through this class.
        /// </summary>
        public void PlayCue(string cueName)
        {
            this.soundBank.PlayCue(cueName);
        }

        /// <summary>
        /// Also untracked. A missing cue name is silently ignored when GetCue returns null.
        /// </summary>
        public void PlayCueWithVariable(string cueName, string variableName, float value)
        {

            Cue cue = this.soundBank.GetCue(cueName);
            if (cue == null) return;

            cue.SetVariable(variableName, value);
            cue.Play();
        }


        /// <summary>
        /// Plays a 3D sound effect that updates to the closest listener
        /// </summary>
        /// <param name="cueName">Name of the sound cue</param>
        /// <param name="position">Position of the sound emmitter</param>
        /// <returns>Index of the cue slot that is playing, or -1 if the cue could not be played.</returns>
        public int PlayCue(string cueName, Vector3 position)
        {
            return PlayCue(cueName, position, Vector3.Zero);
        }
        public int PlayCue(string cueName, Vector3 position, Vector3 velocity)
        {
            return PlayCue(cueName, position, velocity, null, null);
        }
        public int PlayCue(string cueName, Vector3 position, Vector3 velocity, GetSoundPositionCallback positionCallback)
        {
            return PlayCue(cueName, position, velocity, positionCallback, null);
        }
        /// <summary>
        /// Takes the first free slot, sets the starting emitter, speed variable and nearest
        /// listener, then plays. Returns the slot index, or -1 when all slots are busy, the cue is
        /// not found, or the cue fails to start. On failure, the slot is reset so it stays free.
        /// </summary>
        public int PlayCue(string cueName, Vector3 position, Vector3 velocity, GetSoundPositionCallback positionCallback, GetSoundVelocityCallback velocityCallback)
        {
            // find an empty sound slot
            int index = -1;
            for (int i = 0; i < max3DAudioEmitters; ++i)
            {
                if (this.cues[i] == null)
                {
                    index = i;
                    break;
                }
            }

            // check there is a valid cue slot
            if (index == -1)
            {
                return -1;
            }

            // set up a new sound cue
            this.cues[index] = this.soundBank.GetCue(cueName);

            // if the cue doesn't exist, return -1
            if (this.cues[index] == null)
            {
                return -1;
            }

            this.soundPositionCallbacks[index] = positionCallback;
            this.soundVelocityCallbacks[index] = velocityCallback;

            this.soundEmitters[index].Position = position;
            this.soundEmitters[index].Velocity = velocity;
            // The initial speed is recorded so InternalUpdate only resends "Speed" once the
            // velocity callback reports a change past the threshold.
            float speedVariable = velocity.Length();
            this.cues[index].SetVariable("Speed", speedVariable);
            this.cueSpeedVariableValues[index] = speedVariable;

            // The first listener is the plain nearest one with no hysteresis, because there is no
            // previous listener to stick to.
            int closestListener = GetClosestListener(position);
            AudioListener listener = this.audioListeners[closestListener];
            this.listenerIndices[index] = closestListener;
            this.cues[index].Apply3D(listener, this.soundEmitters[index]);

            bool isValid = false;
            try
            {
                this.cues[index].Play();
                isValid = this.cues[index].IsPlaying;
            }
            catch (Exception)
            {// sound can't play if no sounds of the right description are available.  Just don't play sound.
                isValid = false;
            }
            // Undoes every slot field set above so the failed slot looks exactly like a free one.
            if (!isValid)
            {
                this.soundPositionCallbacks[index] = null;
                this.soundVelocityCallbacks[index] = null;
                this.cues[index] = null;
                this.listenerIndices[index] = -1;
                this.cueSpeedVariableValues[index] = -1.0f;
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Sets a variable on a playing cue
        /// </summary>
        /// <param name="cueIndex">Index of the cue that is playing</param>
        /// <param name="variableName">Name of the variable in the cue editor</param>
        /// <param name="value">Value of the cue variable</param>
        public void SetCueVariable(int cueIndex, string variableName, float value)
        {
            // Out-of-range indices and free slots are ignored, so a stale index returned earlier
            // is harmless once its cue is gone, though it may point at a newer cue that reused the
            // slot.
            if ((cueIndex < 0) || (cueIndex >= max3DAudioEmitters) || (this.cues[cueIndex] == null)) return;

            this.cues[cueIndex].SetVariable(variableName, value);
        }

        /// <summary>
        /// Sets the ambient track to a value that can be used to change the background mix (or other parameters)
        /// </summary>
        /// <param name="ambientIndex">Index of the ambient track</param>
        /// <param name="cueName">Name of the sound cue</param>
        /// <param name="variableName">Name of the variable in the cue</param>
        /// <param name="variableCallback">Delegate function used to get the variable value</param>
        /// <param name="variableStartValue">The start value of the variable</param>
        public void PlayAmbience(int ambientIndex, string cueName, string variableName, GetSoundVariableValueCallback variableCallback, float variableStartValue)
        {
            if (this.ambientCues[ambientIndex] != null)
                this.ambientCues[ambientIndex].Stop(AudioStopOptions.Immediate);
            this.ambientCues[ambientIndex] = this.soundBank.GetCue(cueName);
            this.ambientVariableCallbacks[ambientIndex] = variableCallback;
            this.ambientVariableNames[ambientIndex] = variableName;
            this.ambientVariableValues[ambientIndex] = variableStartValue;

            if (this.ambientVariableNames[ambientIndex] != null)
                this.ambientCues[ambientIndex].SetVariable(this.ambientVariableNames[ambientIndex], variableStartValue);
            this.ambientCues[ambientIndex].Play();
        }

        #endregion

        #region Cue Access

        /// <summary>
        /// Counts any occupied track, so a track that stopped is still reported until the next
        /// update frees it.
        /// </summary>
        public bool IsAmbiencePlaying()
        {
            for (int i = 0; i < this.maxAmbientTracks; ++i)
            {
                if (this.ambientCues[i] != null) return true;
            }
            return false;
        }

        public bool IsCuePlaying(string cueName)
        {
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Matches by cue name across all positional slots, and only counts cues that are
                // still playing.
                if ((this.cues[i] != null) && (this.cues[i].Name == cueName) && this.cues[i].IsPlaying)
                    return true;
            }

            return false;
        }

        public bool IsCuePlaying(int cueIndex)
        {
            if ((cueIndex < 0) || (cueIndex >= this.max3DAudioEmitters)) return false;

            if ((this.cues[cueIndex] != null) && this.cues[cueIndex].IsPlaying)
                return true;

            return false;

            

        }

        #endregion

        #region Stop / Pause / Resume Sound Cues

        public void PauseAllCues()
        {
            // 3D
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Only positional and ambient cues are paused here; music and fire-and-forget cues
                // are untouched, with PauseMusic handling music.
                if ((this.cues[i] != null) && this.cues[i].IsPlaying)
                {
                    this.cues[i].Pause();
                }
            }

            // ambient
            for (int i = 0; i < this.maxAmbientTracks; ++i)
            {
                if ((this.ambientCues[i] != null) && this.ambientCues[i].IsPlaying)
                {
                    this.ambientCues[i].Pause();
                }
            }
        }

        public void ResumeAllCues()
        {
            // 3D
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Only cues reporting both IsPlaying and IsPaused are resumed.
                if ((this.cues[i] != null) && this.cues[i].IsPlaying && this.cues[i].IsPaused)
                {
                    this.cues[i].Resume();
                }
            }

            // ambience
            for (int i = 0; i < this.maxAmbientTracks; ++i)
            {
                if ((this.ambientCues[i] != null) && this.ambientCues[i].IsPlaying && this.ambientCues[i].IsPaused)
                {
                    this.ambientCues[i].Resume();
                }
            }
        }

        /// <summary>
        /// Stops a playing cue
        /// </summary>
        /// <param name="index">The index of the cue</param>
        public void StopCue(int index)
        {
            if ((index < 0) || (index >= this.max3DAudioEmitters)) return;

            if (this.cues[index] != null)
            {
                // Stops with the authored release, so the slot stays occupied until InternalUpdate
                // sees IsPlaying false and frees it.
                this.cues[index].Stop(AudioStopOptions.AsAuthored);
            }
        }

        /// <summary>
        /// Stops all the cues with a particular name
        /// </summary>
        public void StopCue(string name)
        {
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Delegates to StopCue(int), so every matching slot fades as authored rather than
                // stopping at once.
                if ((this.cues[i] != null) && (this.cues[i].Name == name))
                    StopCue(i);
            }
        }

        /// <summary>
        /// Stops the playing cues with a particular name immediately without fading out
        /// </summary>
        /// <param name="name">The name of the cue</param>
        public void StopCueNow(string name)
        {
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                if ((this.cues[i] != null) && (this.cues[i].Name == name))
                {
                    // Unlike StopCue, this frees the slot immediately instead of waiting for the
                    // next update.
                    this.cues[i].Stop(AudioStopOptions.Immediate);
                    this.cues[i] = null;
                    this.soundPositionCallbacks[i] = null;
                    this.soundVelocityCallbacks[i] = null;
                    this.listenerIndices[i] = -1;
                }
            }
        }

        /// <summary>
        /// Stops all currently playing cues
        /// </summary>
        public void StopAllCuesNow()
        {
            // 3D
            for (int i = 0; i < this.max3DAudioEmitters; ++i)
            {
                // Only positional slots are cleared; ambient tracks need StopAmbience and music
                // needs StopMusic.
                if (this.cues[i] != null)
                {
                    this.cues[i].Stop(AudioStopOptions.Immediate);
                    this.cues[i] = null;
                    this.soundPositionCallbacks[i] = null;
                    this.soundVelocityCallbacks[i] = null;
                    this.listenerIndices[i] = -1;
                    this.cueSpeedVariableValues[i] = -1.0f;
                }
            }
        }

        public void StopAmbience()
        {
            for (int i = 0; i < this.maxAmbientTracks; ++i)
            {
                if (this.ambientCues[i] != null)
                {
                    this.ambientCues[i].Stop(AudioStopOptions.Immediate);
                    this.ambientCues[i] = null;
                    this.ambientVariableCallbacks[i] = null;
                    this.ambientVariableNames[i] = null;
                    this.ambientVariableValues[i] = -1.0f;
                }
            }
        }

        #endregion

        public void EmptyGarbage()
        { }


        #region Music

        /// <summary>
        /// Plays a music track by cueName
        /// </summary>
        /// <param name="cueName">The name of the cue</param>
        public void PlayMusic(string cueName)
        {
            // Any playing slot is stopped as authored, and the new cue goes into the last slot
            // found not playing, or slot 0 if both were playing. For example, with slot 0 playing
            // and slot 1 empty, slot 0 fades and the new track starts in slot 1.
            int index = 0;
            for (int i = 0; i < 2; ++i)
            {
                if ((this.musicCue[i] != null) && this.musicCue[i].IsPlaying)
                {
                    // Smooth the cut
                    this.musicCue[i].Stop(AudioStopOptions.AsAuthored);
                    
                   
                }
                else
                {
                    index = i;
                }
            }

            this.musicCue[index] = this.soundBank.GetCue(cueName);
            // An unknown cue name leaves a null slot and plays nothing, while any previous track
            // still fades out.
            if (this.musicCue[index] != null)
            {
                this.musicCue[index].Play();
            }
        }


        /// <summary>
        /// Stops the current music track as authored
        /// </summary>
        public void StopMusic()
        {
            for (int i = 0; i < 2; ++i)
            {
                if ((this.musicCue[i] != null) && this.musicCue[i].IsPlaying)
                {
                    this.musicCue[i].Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        public void SetGlobalVariable(string variableName, float value)
        {
            // Passes straight to the engine's global variable, which affects all cues that read it
            // rather than one slot.
            this.audioEngine.SetGlobalVariable(variableName, value);
        }

        /// <summary>
        /// Pauses the current music track
        /// </summary>
        public void PauseMusic()
        {
            // music
            for (int i = 0; i < 2; ++i)
            {
                if ((this.musicCue[i] != null) && this.musicCue[i].IsPlaying)
                {
                    this.musicCue[i].Pause();
                }
            }
        }

        /// <summary>
        /// Resumes the paused music track
        /// </summary>
        public void ResumeMusic()
        {
            // music
            for (int i = 0; i < 2; ++i)
            {
                if ((this.musicCue[i] != null) && this.musicCue[i].IsPlaying && this.musicCue[i].IsPaused)
                {
                    this.musicCue[i].Resume();
                }
            }
        }

        #endregion

        #region Sound Volume

        public void SetSoundVolume(Volume soundVolume)
        {
            // Sound volume drives both the Default and NonPositional categories together; music
            // has its own setter.
            this.sfxCategory.SetVolume(volumeToValue[(int)soundVolume]);
            this.nonPositionalCategory.SetVolume(volumeToValue[(int)soundVolume]);
        }



        #endregion

        #region Music Volume

        public void SetMusicVolume(Volume musicVolume)
        {
            // Only the Music category changes; sound effects keep their own level.
            this.musicCategory.SetVolume(volumeToValue[(int)musicVolume]);
        }

        #endregion
    }
}
