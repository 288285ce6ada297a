using System;
using System.Collections.Generic;
using System.Linq;
using XNAColor = Microsoft.Xna.Framework.Color;
using Fentato.Engine;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Jitter.LinearMath;
using SynapseGaming.LightingSystem.Rendering;
using AvaGlide.HUD;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace AvaGlide.Gameplay
{
    /// <summary>
    /// Base class for a challenge in AvaGlide. Contains all rendering, hud, and underlying challenge rules implementations for any challenge.
    /// </summary>
    internal class Challenge
    {
        protected delegate void OnEnterState();
        protected delegate void OnExitState();

        protected const float PREGAME_PAUSE_DURATION = 2.5f;
        protected const float POSTGAME_PAUSE_DURATION = 5.0f;

        protected const float TIME_PER_MESSAGE = 0.625f;

        protected const float TIMEOUT_SOUND_DURATION = 0.2f;

        protected static readonly string[] spawnMessages = { "3", "2", "1", "Fly!" };
        protected static readonly string[] spawnSounds = { "Three", "Two", "One", "Fly" };
        protected static readonly string[] countDownSounds = { "CountOut1", "CountOut2", "CountOut3", "CountOut4", "CountOut5" };
        /// <summary>
        /// Each time sits 0.15 seconds above a whole second, so the 5-to-1 countdown cues line up
        /// with whole-second remaining times.
        /// </summary>
        protected static readonly float[] COUNTDOWN_TIMES = { 5.15f, 4.15f, 3.15f, 2.15f, 1.15f };

        protected const float TIME_BANKED_PER_SECOND = 20.0f;

        /// <summary>
        /// The post-challenge results HUD
        /// </summary>
        protected HUDPostGame hudPostGame;

        /// <summary>
        /// The Gameplay Singleton
        /// </summary>
        protected ChallengeManager challengeManager;

        protected ChallengeState currentState = ChallengeState.PreGame;
        protected ChallengeState previousState = ChallengeState.PreGame;

        protected SceneObject challengeSceneObject = null;

        protected float elapsedTime;

        /// <summary>
        /// Indexed by the ChallengeState value, so ChallengeState must have exactly four values
        /// numbered 0 to 3.
        /// </summary>
        protected OnExitState[] OnExitStates = new OnExitState[4];
        protected OnEnterState[] OnEnterStates = new OnEnterState[4];

        protected string challengeName = string.Empty;
        protected string worldName = string.Empty;

        protected ChallengeTypesPlayedFlags eventBits = ChallengeTypesPlayedFlags.NONE;

        public ChallengeTypesPlayedFlags EventBits
        {
            get { return eventBits; }
        }


        public string ChallengeName
        {
            get
            {
                return this.challengeName;
            }
        }

        public ChallengeState CurrentState
        {
            get
            {
                return currentState;
            }

            protected set
            {
                // Store the current state, and move to the next one. 
                previousState = currentState;
                // Assigning the same state again still runs its exit and then enter handlers,
                // which is how PreGame is forced in LoadHUDContent and Reset.
                currentState = value;

                // Order is significant: First, do any teardown / cleanup / prep that should be done at the end of the state
                OnExitStates[(int)previousState]();

                // Second, do any work that should be done at the beginning of the state, but after everything in all cases
                OnEnterStates[(int)currentState]();
            }
        }

        protected ChallengeState PreviousState
        {
            get
            {
                return previousState;
            }
        }

        public Challenge(ChallengeManager challengeManager, string name, string worldName)
        {
            this.challengeManager = challengeManager;
            challengeName = name;
            this.worldName = worldName;

            // Registered in the constructor, so the handlers are the overrides of the most-derived
            // class.
            OnEnterStates[(int)ChallengeState.PreGame] += OnEnterPreGame;
            OnExitStates[(int)ChallengeState.PreGame] += OnExitPreGame;

            OnEnterStates[(int)ChallengeState.InProgress] += OnEnterInProgress;
            OnExitStates[(int)ChallengeState.InProgress] += OnExitInProgress;

            OnEnterStates[(int)ChallengeState.Failed] += OnEnterFailed;
            OnExitStates[(int)ChallengeState.Failed] += OnExitFailed;

            OnEnterStates[(int)ChallengeState.Completed] += OnEnterCompleted;
            OnExitStates[(int)ChallengeState.Completed] += OnExitCompleted;
        }

        public virtual void LoadRenderContent(ContentManager content)
        {
        }

        /// <summary>
        /// Load logical challenge data, AI data, textures, etc. Not rendering specific data like shaders, deferred lighting, sceneobjects, etc.
        /// </summary>
        public virtual void LoadContent(ContentManager content)
        {
        }

        /// <summary>
        /// This is done separately since network play involves a fase of the game before hud load. 
        /// In single player, we'll just need to call it directly after content load.
        /// </summary>
        public virtual void LoadHUDContent()
        {
            // Must run before any state change: the Failed and Completed handlers add and remove
            // this HUD.
            hudPostGame = new HUDPostGame();
            
            // Force the initialization of the pregame state
            CurrentState = ChallengeState.PreGame;
        }

        /// <summary>
        /// Quote from http://msdn.microsoft.com/en-us/library/system.idisposable.aspx : "Implement IDisposable only when you are directly managing unmanaged resources. 
        /// Do not make any assumptions that the garbage collector will automatically release any resources associated with your object when it is reclaimed. 
        /// Do not try to release managed resources, because you cannot control when the GC releases managed resources."
        /// </summary>
        public virtual void Unload()
        {
            // Clears the scene object before dropping the HUD; after this, Reset or any state
            // change would hit a null hudPostGame.
            ClearFromRender();

            // Get rid of the post-challenge HUD
            HUDManager.Instance.RemoveElement(hudPostGame);
            hudPostGame = null;
        }

        /// <summary>
        /// OPTIONAL: It's possible that a challenge could have a method of flying that wasn't flying, and doesn't use the flying HUD, for some reason.
        /// This allow it to override that decision in a subclass.
        /// </summary>
        protected virtual void ShowFlyingHUD(bool show)
        {

        }


        /// <summary>
        /// Reset the challenge state for playing the same challenge again.
        /// </summary>
        public virtual void Reset(bool quickReset)
        {
            elapsedTime = 0;

            CurrentState = ChallengeState.PreGame;

            // Only player one's reset touches the shared post-game HUD.
            if (GamerManager.Instance.CurrentPlayer == 0)
            {
                hudPostGame.Reset();
            }
        }

        /// <summary>
        /// For some challenges, you save up score as you fly around to get it at the end
        /// </summary>
        public virtual void AddScoreToBank(long score)
        {
        }

        /// <summary>
        /// For some challenges, you save time to give you more time at the end
        /// </summary>
        public virtual void AddTimeToBank(float time)
        {
        }

        public virtual void FlashCompass()
        {
        }

        /// <summary>
        /// Enter the pregame state.
        /// </summary>
        protected virtual void OnEnterPreGame()
        {

        }

        /// <summary>
        /// Exit the pregame state.
        /// </summary>
        protected virtual void OnExitPreGame()
        {

        }

        /// <summary>
        /// OPTIONAL: Enter the race 
        /// </summary>
        protected virtual void OnEnterInProgress()
        {

        }

        /// <summary>
        /// OPTIONAL: Exit the race.
        /// </summary>
        protected virtual void OnExitInProgress()
        {

        }

        /// <summary>
        /// OPTIONAL: Enter the failure state.
        /// </summary>
        protected virtual void OnEnterFailed()
        {
            HUDManager.Instance.AddElement(hudPostGame);
        }

        /// <summary>
        /// OPTIONAL: Exit the failure state.
        /// </summary>
        protected virtual void OnExitFailed()
        {
            HUDManager.Instance.RemoveElement(hudPostGame);

            StopEndOfChallengeSounds();
        }

        /// <summary>
        /// OPTIONAL: Enter the success state.
        /// </summary>
        protected virtual void OnEnterCompleted()
        {
            HUDManager.Instance.AddElement(hudPostGame);
        }

        /// <summary>
        /// OPTIONAL: Exit the success state.
        /// </summary>
        protected virtual void OnExitCompleted()
        {
            HUDManager.Instance.RemoveElement(hudPostGame);

            StopEndOfChallengeSounds();
        }

        /// <summary>
        /// Stops the sounds played at the end of a challenge.
        /// </summary>
        private void StopEndOfChallengeSounds()
        {
            SoundManager.Instance.StopCueNow("Bronze");
            SoundManager.Instance.StopCueNow("Silver");
            SoundManager.Instance.StopCueNow("Gold");
            SoundManager.Instance.StopCueNow("Platinum");

            SoundManager.Instance.StopCueNow("WaterCrash");
            SoundManager.Instance.StopCueNow("Crash");
        }

        public virtual float GetMaxDuration()
        {
            // -1 means no time limit unless a subclass overrides this.
            return -1;
        }

        /// <summary>
        /// Helper function for loading the nearest compass point target HUD.
        /// </summary>
        public static void UpdateNearestCompassTarget(HUDUpdateInfo info, Vector3 targetPosition, int target, BaseCamera camera)
        {
            info.targetAvailable[target] = true;

            Vector2 convertedPosition = Vector2.Zero;
            // WorldToScreen also writes the target's angle straight into the info array through
            // the out argument.
            bool closer = camera.WorldToScreen(targetPosition, out convertedPosition, out info.nearestTargetAngle[target]);

            // Only show the target inside the compass when close (on front half of yourself)
            info.showNearestTargetInsideCompass[target] = false;

            if (closer == true)
            {
                Vector2 centerOfScreen = new Vector2(camera.Viewport.X + camera.Viewport.Width * 0.5f, camera.Viewport.Y + camera.Viewport.Height * 0.5f);
                float distFromCenter = (centerOfScreen - convertedPosition).Length();

                // The target shows inside the compass when its on-screen point is within a fifth
                // of the viewport width of the centre, e.g. 256 pixels on a 1280-wide view.
                float moveSpot = camera.Viewport.Width / 5;

                if (distFromCenter <= moveSpot)
                {
                    info.showNearestTargetInsideCompass[target] = true;
                }
            }

            info.nearestTargetDistance[target] = (camera.Position - targetPosition).Length();
            info.nearestTargetScreenPosition[target] = convertedPosition;
        }

        /// <summary>
        /// General helper function for using physics or glider movement that has to redirect the glider's movement due to intersections.
        /// Does not take into account world rotation, only suitable for flat and horizontal world as initial approach.
        /// </summary>
        public static void AdjustGliderPositionsForIntersections(ref Vector3 correctedGliderPosition, ref Vector3 previousGliderPosition, Vector3 gliderUp)
        {
            // Adjust world movement so you don't slide into walls
            Vector3 moveDirection = correctedGliderPosition - previousGliderPosition;

            // A zero-length move has no direction, so it is not normalized.
            if (moveDirection.LengthSquared() > float.Epsilon)
            {
                moveDirection.Normalize();

                // Avoid intersections by moving the destination one unit further along
                correctedGliderPosition = correctedGliderPosition + moveDirection;
            }

            // Adjust world movement so you don't get snagged on triangle lips
            previousGliderPosition = previousGliderPosition + gliderUp * 4.0f * 0.4f;
            correctedGliderPosition = correctedGliderPosition + gliderUp * 4.0f * 0.4f;
        }

        /// <summary>
        /// Submits the static challenge environment for drawing.
        /// </summary>
        public virtual void SubmitToRender()
        {
            if (challengeSceneObject != null)
            {
                RenderManager.Instance.Submit(challengeSceneObject);
            }
        }

        /// <summary>
        /// Removes the static challenge environment from drawing.
        /// </summary>
        public virtual void ClearFromRender()
        {
            if (challengeSceneObject != null)
            {
                RenderManager.Instance.Remove(challengeSceneObject);
                // The object is cleared and released here, so SubmitToRender does nothing until a
                // subclass assigns a new one.
                challengeSceneObject.Clear();
                challengeSceneObject = null;
            }
        }

        public void UpdatePlayedEvents(PlayerIndex player)
        {
            try
            {
                //check to see if either event hasn't been played, or hasn't
                //been played on either side.
                if ((StorageManager.Instance.PlayerSettings[(int)player].playedMoreThanOnce == 0) ||
                    ((StorageManager.Instance.PlayerSettings[(int)player].eventsPlayedBitField & (int)eventBits) == 0))
                {
                    StorageManager.Instance.PlayerSettings[(int)player].playedMoreThanOnce = 1;
                    StorageManager.Instance.PlayerSettings[(int)player].eventsPlayedBitField |= (int)eventBits;

                    for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                    {
                        SignedInGamer gamer = Gamer.SignedInGamers[i];
                        if (gamer.PlayerIndex == player)
                        {
                            // Stop looking at the first gamer matching this index; only a
                            // signed-in non-guest with a valid device gets player settings saved.
                            if (StorageManager.Instance.HasValidPlayerStorageDevice(player) == false)
                            {
                                break;
                            }

                            //before trying device, make sure the player isn't a guest.
                            //guests can't save or load (?)
                            if (gamer.IsGuest)
                            {
                                break;
                            }

                            StorageManager.Instance.SavePlayerSettings(player);
                            break;
                        }
                    }

                    // Shared settings are saved whether or not the player's own save happened.
                    if (StorageManager.Instance.HasValidStorageDevice == true)
                    {
                        StorageManager.Instance.SaveSettings();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
