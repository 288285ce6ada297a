/*
 * Keeps one shared snapshot of keyboard, gamepad and mouse input for up to four players, and
 * drives gamepad rumble. Update must run once per frame before any query: it moves each current
 * state into the matching Last array, polls new states, then decays motor levels and plays any
 * requested heartbeat. The press helpers report a press only when a key or button is down now but
 * was up in the previous snapshot; a null player means players One to Four are tried in order. The
 * Pulse, Vibrate, heartbeat and Stop methods write per-pad motor arrays that VibrateGamepad sends
 * to connected pads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace Fentato.Engine
{
    public sealed class InputManager
    {
        /// <summary>
        /// Size of every per-player array. Indices are PlayerIndex values cast to int, so One to
        /// Four map to 0 to 3.
        /// </summary>
        public const int MaxInputs = 4;

        /// <summary>
        /// Created once by the static initializer. The private constructor prevents a second copy,
        /// so all callers share the same input snapshots and motor state.
        /// </summary>
        private static readonly InputManager instance = new InputManager();

        #region XBOX

        /// <summary>
        /// Heartbeat shape: the two strengths are motor levels for the first and second beat, and
        /// the durations are in seconds, compared against accumulated ElapsedGameTime.
        /// SetHeartBeatCharacteristics replaces them for all pads at once.
        /// </summary>
        private float heartStrengthA = 0.4f;
        private float heartStrengthB = 0.13333f;
        private float heartDurationA = .06667f;
        private float heartPauseDuration = .03333f;
        private float heartDurationB = .06667f;

        /// <summary>
        /// Per-pad rumble state indexed by player: the requested heartbeat rate, the time into the
        /// current beat cycle, and each motor's current level with the factor it is multiplied by
        /// on every Update.
        /// </summary>
        private float[] heartBeatBPM = new float[MaxInputs];
        private float[] heartTimer = new float[MaxInputs];
        private float[] leftMotorVibration = new float[MaxInputs];
        private float[] leftMotorVibrationFalloff = new float[MaxInputs];

        private float[] rightMotorVibration = new float[MaxInputs];
        private float[] rightMotorVibrationFalloff = new float[MaxInputs];
        /// <summary>
        /// Levels that decay below this are snapped to zero, which ends the decay and lets the pad
        /// be told to stop.
        /// </summary>
        private const float minVibration = 0.001f;

        #endregion

        /// <summary>
        /// Holds all the current input states
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;
        public MouseState CurrentMouseState;

        /// <summary>
        /// Holds the input states from the previous frame
        /// </summary>
        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;
        public MouseState LastMouseState;

        /// <summary>
        /// Holds if each gamepad was connected to the console
        /// </summary>
        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// This is a singleton, and you shouldn't construct it. Please!
        /// </summary>
        public static InputManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Our instance is completely inert when we are constructed, as there may not be any
        /// window to draw to yet.
        /// </summary>
        private InputManager()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];
            CurrentMouseState = new MouseState();

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
            LastMouseState = new MouseState();

            // Latches true once a pad has been seen connected; Update sets entries but never
            // clears them.
            GamePadWasConnected = new bool[MaxInputs];
        }

        /// <summary>
        /// Accepts a pad only if it is connected in the latest snapshot and its reported type is
        /// neither Guitar nor AlternateGuitar. Because it reads CurrentGamePadStates, it reflects
        /// the last Update.
        /// </summary>
        public bool IsAcceptablePad (PlayerIndex index)
        {
            GamePadCapabilities pC;
            if (CurrentGamePadStates[(int)index].IsConnected)
            {
                pC = GamePad.GetCapabilities( index);
                if (pC.GamePadType != GamePadType.Guitar &&
                    GamePad.GetCapabilities(index).GamePadType !=
                      GamePadType.AlternateGuitar)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update (GameTime gameTime)
        {
            // Current moves to Last before polling, so after this call the two snapshots differ by
            // exactly one frame. Calling Update twice in one frame would make a held key look
            // already held, and press tests would see no new press.
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                // Keyboard state is read per PlayerIndex, so keyboard queries are per player just
                // like gamepad queries.
                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                //Check if this controller was connected
                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }
            }

            for (int i = 0; i < MaxInputs; i++)
            {
                // Pads with no motor level and no heartbeat request are skipped, so no
                // SetVibration call is made for them. The call that zeroes a decaying motor still
                // happens in the frame it reaches zero.
                if (leftMotorVibration[i] != 0 || rightMotorVibration[i] != 0 ||
                    heartBeatBPM[i] != 0)
                {
                    if (leftMotorVibration[i] > 0)
                    {
                        // Decay is multiplicative. With the default start 0.95 and falloff 0.94,
                        // the level after n Updates is 0.95 × 0.94^n, which falls under
                        // minVibration after about 111 Updates. A falloff of 0 drops the level to
                        // zero on the next Update.
                        leftMotorVibration[i] *= leftMotorVibrationFalloff[i];
                        leftMotorVibration[i] =
                            MathHelper.Clamp(leftMotorVibration[i], 0f, 0.999f);

                        if (leftMotorVibration[i] < minVibration)
                        {
                            leftMotorVibration[i] = 0f;
                            // Resetting the falloff lets the next Pulse or Vibrate call set any
                            // falloff, since those calls keep the larger of the old and new
                            // values.
                            leftMotorVibrationFalloff[i] = 0f;
                        }
                    }

                    if (rightMotorVibration[i] > 0)
                    {
                        rightMotorVibration[i] *= rightMotorVibrationFalloff[i];
                        rightMotorVibration[i] =
                            MathHelper.Clamp(rightMotorVibration[i], 0f, 0.999f);

                        if (rightMotorVibration[i] < minVibration)
                        {
                            rightMotorVibration[i] = 0f;
                            rightMotorVibrationFalloff[i] = 0f;
                        }
                    }

                    if (heartBeatBPM[i] > 0)
                    {
                        // The timer advances only on frames where a BPM was set, so a paused
                        // heartbeat resumes from where it stopped.
                        heartTimer[i] = heartTimer[i] + (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // One cycle is a wait of 60 / bpm seconds followed by the two beats. At 60
                        // bpm with default shape: wait 1 s, first beat ramps 0.4 to 0 over about
                        // 0.067 s, rest about 0.033 s, second beat ramps 0.133 to 0 over about
                        // 0.067 s, then the timer resets. Before the wait ends no branch matches,
                        // and the motor keeps its decaying level.
                        float timeBetweenHeartBeats = 60.0f / heartBeatBPM[i];

                        //first heart beat
                        if (heartTimer[i] > timeBetweenHeartBeats && heartTimer[i] <
                                                  timeBetweenHeartBeats + heartDurationA)
                        {
                            var height = 1.0f - ((heartTimer[i] - timeBetweenHeartBeats) / heartDurationA);
                            leftMotorVibration[i] = heartStrengthA * height;
                        }
                        //pause
                        else if (heartTimer[i] >= timeBetweenHeartBeats + heartDurationA &&
                                 heartTimer[i] < timeBetweenHeartBeats + heartDurationA + heartPauseDuration)
                        {
                            leftMotorVibration[i] = 0.0f;
                        }
                        //second beat
                        else if (heartTimer[i] >= timeBetweenHeartBeats + heartDurationA + heartPauseDuration &&
                                 heartTimer[i] < timeBetweenHeartBeats + heartDurationA + heartPauseDuration + heartDurationB)
                        {
                            var startSecondTimer = timeBetweenHeartBeats + heartDurationA + heartPauseDuration;
                            var height = 1.0f - ((heartTimer[i] - startSecondTimer) / heartDurationB);
                            leftMotorVibration[i] = heartStrengthB * height;
                        }
                        else if (heartTimer[i] >= timeBetweenHeartBeats + heartDurationA + heartPauseDuration + heartDurationB)
                        {
                            heartTimer[i] = 0.0f;
                            leftMotorVibration[i] = 0.0f;
                        }

                        // Both motors carry the heartbeat level, overriding any separate
                        // right-motor level while a heartbeat runs.
                        rightMotorVibration[i] = leftMotorVibration[i];
                    }

                    VibrateGamepad(i);
                    //hold off on the heart beat until the next Update call
                    if (heartBeatBPM[i] > 0)
                    {
                        heartBeatBPM[i] = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the stored levels to pad i only if it is connected in the latest snapshot, and
        /// only to the motors its capabilities report. A pad with only one motor gets 0 for the
        /// other.
        /// </summary>
        private void VibrateGamepad (int i)
        {
            if (CurrentGamePadStates[i].IsConnected)
            {
                if (GamePad.GetCapabilities((PlayerIndex)i).HasLeftVibrationMotor &&
                  GamePad.GetCapabilities((PlayerIndex)i).HasRightVibrationMotor)
                {
                    GamePad.SetVibration((PlayerIndex)i, leftMotorVibration[i], rightMotorVibration[i]);
                }
                else if (GamePad.GetCapabilities((PlayerIndex)i).HasLeftVibrationMotor)
                {
                    GamePad.SetVibration((PlayerIndex)i, leftMotorVibration[i], 0.0f);
                }
                else if (GamePad.GetCapabilities((PlayerIndex)i).HasRightVibrationMotor)
                {
                    GamePad.SetVibration((PlayerIndex)i, 0.0f, rightMotorVibration[i]);
                }
            }
        }


        /// <summary>
        /// Helper for checking if a key was newly pressed during this frame. The controllingPlayer
        /// parameter specifies which player to read input for. If this is null, it will accept
        /// input from any player. When a keypress is detected, the output playerIndex reports
        /// which player pressed it.
        /// </summary>
        public bool IsNewKeyPress (Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With a player given, only that player's keyboard is compared between snapshots.
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Players are tried in order and the || stops at the first hit, so playerIndex
                // names the lowest-numbered player who pressed the key. When no player did, it is
                // left as Four from the last call.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Helper for checking if a button was newly pressed during this frame. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// </summary>
        public bool IsNewButtonPress (Buttons button, PlayerIndex controllingPlayer)
        {
            // Same down-now, up-before test as the key helper, for one fixed pad.
            return (CurrentGamePadStates[(int)controllingPlayer].IsButtonDown(button) &&
                    LastGamePadStates[(int)controllingPlayer].IsButtonUp(button));
        }


        /// <summary>
        /// Helper for checking if a button was newly pressed during this frame. The
        /// controllingPlayer parameter specifies which player to read input for. If this is null,
        /// it will accept input from any player. When a button press is detected, the output
        /// playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewButtonPress (Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button));
            }
            else
            {
                // Same ordered scan as IsNewKeyPress: the first pad with a new press wins, and
                // playerIndex is Four when no pad has one.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Checks for a "start game" input action. The controllingPlayer parameter specifies which player to read input for. If this is pressed play the game!
        /// </summary>
        public bool IsStartPress (PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;

                // playerIndex is reassigned by each check; Space, Enter and the Start button all
                // count as start.
                return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                        IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
            }
            else
            {
                // Each player is checked for all three inputs before the next player is tried, so
                // with a null player the lowest-numbered player pressing any start input is
                // reported.
                return (IsStartPress(PlayerIndex.One, out playerIndex) ||
                        IsStartPress(PlayerIndex.Two, out playerIndex) ||
                        IsStartPress(PlayerIndex.Three, out playerIndex) ||
                        IsStartPress(PlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// IsMenuSelect
        /// </summary>
        public bool IsMenuSelect (PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With a null player, each input kind scans all players before the next kind is
            // checked. So playerIndex reflects the first input kind that matched, not necessarily
            // the lowest player: if player Two presses Enter while player One presses A, Two is
            // reported.
            return (IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// IsExtendedAction
        /// </summary>
        public bool IsExtendedAction (PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return (IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// IsMenuCancel
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Escape and Back keys, or the B and Back buttons, all cancel. Escape is also tested
            // by IsPauseGame, so one press can satisfy both.
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Back, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// IsMenuScrollUp
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Thumbstick directions count as buttons here, so they fire only on the frame the
            // stick enters that direction, not while it is held.
            return (IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex));
        }
        /// <summary>
        /// IsMenuScrollUp
        /// </summary>
        public bool IsMenuUp (PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            // Convenience overload that discards which player pressed.
            return (IsMenuUp(controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// IsMenuScrollDown
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex));
        }
        public bool IsMenuDown (PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return (IsMenuDown(controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// IsChangeLeft
        /// </summary>
        public bool IsChangeLeft(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// IsChangeRight
        /// </summary>
        public bool IsChangeRight(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex));
        }




        /// <summary>
        /// IsPauseGame
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Checks if the left mouse button is held down.
        /// </summary>
        public bool IsLeftMouseDown ()
        {
            // Mouse state is shared, not per player. These checks read only the latest snapshot
            // and stay true while the button is held.
            return (CurrentMouseState.LeftButton == ButtonState.Pressed);
        }

        public bool IsMiddleMouseDown ()
        {
            return (CurrentMouseState.MiddleButton == ButtonState.Pressed);
        }

        public bool IsRightMouseDown ()
        {
            return (CurrentMouseState.RightButton == ButtonState.Pressed);
        }

        public bool WasLeftMousePressedThisFrame ()
        {
            // True only on the frame the button goes from released to pressed, which depends on
            // the previous snapshot kept by Update.
            return (CurrentMouseState.LeftButton == ButtonState.Pressed &&
                    LastMouseState.LeftButton == ButtonState.Released);
        }

        public bool WasMiddleMousePressedThisFrame ()
        {
            return (CurrentMouseState.MiddleButton == ButtonState.Pressed &&
                    LastMouseState.MiddleButton == ButtonState.Released);
        }

        public bool WasRightMousePressedThisFrame ()
        {
            return (CurrentMouseState.RightButton == ButtonState.Pressed &&
                    LastMouseState.RightButton == ButtonState.Released);
        }

        public Vector2 MousePosition
        {
            get
            {
                // Position as reported by Mouse.GetState at the last Update, not polled now.
                return new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
            }
        }

        /// <summary>
        /// Pulse calls drive the left motor and Vibrate calls drive the right; both levels decay in
        /// Update.
        /// </summary>
        public void PulseController (PlayerIndex controller)
        {
            PulseController(controller, 0.95f, .94f);
        }

        public void PulseController (PlayerIndex controller, float startPulseVibration, float pulseVibrationFalloff)
        {
            PulseController(controller, startPulseVibration, pulseVibrationFalloff, true);
        }

        public void PulseController (PlayerIndex controller, float startPulseVibration, float pulseVibrationFalloff, bool accumulate)
        {
            if (accumulate)
            {
                // With accumulate, the new strength adds to the current level and is capped at
                // 1.0. For example, a current 0.5 plus 0.95 gives 1.0.
                startPulseVibration += leftMotorVibration[(int)controller];
            }
            leftMotorVibration[(int)controller] = Math.Min(1.0f, startPulseVibration);
            // The slower falloff of the old and new requests is kept, so a long pulse isn't
            // shortened by a quicker one.
            leftMotorVibrationFalloff[(int)controller] = Math.Max(leftMotorVibrationFalloff[(int)controller],
                                                                  pulseVibrationFalloff);
            // The new level is sent to the pad at once rather than waiting for the next Update.
            VibrateGamepad((int)controller);
        }

        public void VibrateController (PlayerIndex controller)
        {
            VibrateController(controller, .95f, 0.94f);
        }

        public void VibrateController(PlayerIndex controller, float startVibration, float vibrationFalloff)
        {
            VibrateController(controller, startVibration, vibrationFalloff, true);
        }

        public void VibrateController(PlayerIndex controller, float startVibration, float vibrationFalloff, bool accumulate)
        {
            if (accumulate)
            {
                startVibration += rightMotorVibration[(int)controller];
            }
            rightMotorVibration[(int)controller] = Math.Min(1.0f, startVibration);
            // Mirrors PulseController's accumulate, cap and falloff rules for the right motor.
            rightMotorVibrationFalloff[(int)controller] = Math.Max(rightMotorVibrationFalloff[(int)controller], vibrationFalloff);

            VibrateGamepad((int)controller);
        }


        /// <summary>
        /// Sets up the heart beat shape
        /// </summary>
        public void SetHeartBeatCharacteristics (float heartStrengthA, float heartStrengthB,
            float heartDurationA, float heartPauseDuration, float heartDurationB)
        {
            // These shape values are shared by all four pads and take effect the next time Update
            // plays a heartbeat.
            this.heartStrengthA = heartStrengthA;
            this.heartStrengthB = heartStrengthB;
            this.heartDurationA = heartDurationA;
            this.heartPauseDuration = heartPauseDuration;
            this.heartDurationB = heartDurationB;
        }
        public void SetHeartBeatBPM (PlayerIndex controller, float bpm)
        {
            // Lasts only until the next Update clears it.
            heartBeatBPM[(int)controller] = bpm;
        }

        public void StopVibrations ()
        {
            // Loops over all four players; each call clears that player's state and sends zeros to
            // the pad.
            for (int i = 0; i < 4; i++)
            {
                StopVibrations((PlayerIndex)i);
            }
        }

        public void StopVibrations(PlayerIndex forPlayer)
        {
            // Also clears the heartbeat timer and both falloffs, so the next pulse or heartbeat
            // starts fresh. The zero levels are then sent at once.
            int idx = (int)forPlayer;
            heartBeatBPM[idx] = 0;
            heartTimer[idx] = 0f;
            leftMotorVibration[idx] = 0f;
            leftMotorVibrationFalloff[idx] = 0f;
            rightMotorVibration[idx] = 0f;
            rightMotorVibrationFalloff[idx] = 0f;

            VibrateGamepad(idx);
        }
    }
}
