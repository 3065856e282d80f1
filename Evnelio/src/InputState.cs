/*
 * Tracks keyboard and gamepad state for up to four players and answers per-frame questions such as
 * "was jump just pressed" or "is block held". Update must run once per frame, before any query: it
 * moves each player's current state into the Last arrays and reads fresh ones, and every "new
 * press" or "release" check compares those two snapshots. Action queries look up the live bindings
 * in KeyControls and DIButtonControls, indexed by the Controls enum, and OR a keyboard check with
 * a gamepad check. The live bindings are copied from the default tables by DefaultControls, which
 * the constructor calls once both tables are filled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Evnelio {
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game". Please note this is agnostic of what is actually attached to these controls,
    /// it simply checks the respective button/key.
    /// </summary>
    public class InputState{
        #region Declarations

        /// <summary>
        /// Sized to the four PlayerIndex values. Loops cast 0..3 straight to PlayerIndex, so this
        /// must not exceed four.
        /// </summary>
        public const int MaxInputs = 4;
        /// <summary>
        /// Stick deflection that must be exceeded before IsThumbstickHeld reports a direction.
        /// Other thumbstick-direction queries go through GamePadState's virtual buttons and do not
        /// read this value.
        /// </summary>
        public const float DEAD_ZONE = 0.2f;

        /// <summary>
        /// Snapshots taken by the latest Update, indexed by (int)PlayerIndex. Before the first
        /// Update they hold default structs, so no key or button reads as down.
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;
        public readonly GamePadState[] CurrentDIGamePadStates;

        /// <summary>
        /// Snapshots from the Update before the latest. Comparing these with the Current arrays is
        /// what makes a press or release count for exactly one frame.
        /// </summary>
        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;
        public readonly GamePadState[] LastDIGamePadStates;

        public MouseState CurrentMouseState;
        public MouseState LastMouseState;

        /// <summary>
        /// Set once a pad is seen connected and never cleared here, so comparing it with the
        /// current IsConnected shows a pad that has since been unplugged.
        /// </summary>
        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// Returned by the "any new press" queries when nothing qualifies, so callers compare
        /// against these fields to mean "no input".
        /// </summary>
        public Keys ANY_DEFAULT_KEY = Keys.Sleep;
        public Buttons ANY_DEFAULT_BUTTON = Buttons.BigButton;

        //KEYBOARD ASSIGNMENTS
        public Keys[] KeyControls = new Keys[(int)Controls.COUNT];
        /// <summary>
        /// Factory keyboard bindings, one slot per Controls value. KeyControls holds the live
        /// bindings that the queries actually read, and DefaultControls copies this table into it.
        /// </summary>
        public Keys[] KeyDefaults = new Keys[(int)Controls.COUNT];


        //DirectInput ASSIGNMENTS
        public Buttons[] DIButtonControls = new Buttons[(int)Controls.COUNT];
        /// <summary>
        /// Factory gamepad bindings, parallel to KeyDefaults; DIButtonControls is the live copy
        /// that the queries read.
        /// </summary>
        public Buttons[] DIButtonDefaults = new Buttons[(int)Controls.COUNT];
        /// <summary>
        /// Display names matched to AssignableButtons by position: both arrays have fifteen
        /// entries, and GetPCPadName returns the name at the index where the button is found.
        /// Reordering one array without the other mislabels every button after the change.
        /// </summary>
        public string[] DIButtonNames = new string[] { "Button 1", "Button 2", "Button 7", "Button 11", "DPadDown", "DPadLeft", "DPadRight", "DPadUp", "Button 5", "Button 9", "Button 6", "Button 10", "Button 8", "Button 3", "Button 4"};

        // all the buttons we allow at the moment
        public Buttons[] AssignableButtons = new Buttons[] { 
            Buttons.A, 
            Buttons.B,
            Buttons.Back, 
            Buttons.BigButton, 
    
            Buttons.DPadDown,
            Buttons.DPadLeft,
            Buttons.DPadRight,
            Buttons.DPadUp,

            Buttons.LeftShoulder,
            Buttons.LeftStick,
            Buttons.RightShoulder,
            Buttons.RightStick,

            Buttons.Start,
            Buttons.X,
            Buttons.Y
        };

        /// <summary>
        /// Each value indexes the binding arrays above. BLOCK and the other members are used only
        /// as slot numbers here; the query methods decide whether a slot is read as a fresh press,
        /// a hold or a release.
        /// </summary>
        public enum Controls {
	        LEFT,
            RIGHT,
            MENU_UP,
            MENU_DOWN,
            QUICK,
            HEAVY,
            DASH,
            JUMP,
            BLOCK, 
            PAUSE,
            MAP,
            MENU_ACCEPT,
            MENU_CANCEL,
            /// <summary>
            /// Not a control: its value is the number of real controls and sizes all four binding
            /// arrays. A new control must go before it and needs a default set in the constructor,
            /// or its slot stays at the enum's zero value.
            /// </summary>
            COUNT
        }
        #endregion

	    /// <summary>
	    /// Read only by IsMenuStart; when false, that query always returns false.
	    /// </summary>
	    public bool XBoxController = true;

        /// <summary>
        /// Allocates one state slot per player, fills both default binding tables, and only then
        /// copies them into the live tables.
        /// </summary>
        public InputState() {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];
	        CurrentDIGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
	        LastDIGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];

			// keyboard controls 
            KeyDefaults[(int)Controls.LEFT] = Keys.Left;
            KeyDefaults[(int)Controls.RIGHT] = Keys.Right;
            KeyDefaults[(int)Controls.MENU_UP] = Keys.Up;
            KeyDefaults[(int)Controls.MENU_DOWN] = Keys.Down;
            KeyDefaults[(int)Controls.QUICK] = Keys.A;
            KeyDefaults[(int)Controls.HEAVY] = Keys.S;
            KeyDefaults[(int)Controls.DASH] = Keys.D;
            KeyDefaults[(int)Controls.JUMP] = Keys.Space;
            // Down is also the MENU_DOWN default, so with the defaults one press of Down satisfies
            // both IsMenuDown and the block queries; context decides which one applies.
            KeyDefaults[(int)Controls.BLOCK] = Keys.Down;
            KeyDefaults[(int)Controls.PAUSE] = Keys.Escape;
            KeyDefaults[(int)Controls.MAP] = Keys.Tab;
            KeyDefaults[(int)Controls.MENU_ACCEPT] = Keys.Enter;
            // Escape is bound to both PAUSE and MENU_CANCEL, so IsPauseGame and IsMenuCancel fire
            // on the same press with the defaults.
            KeyDefaults[(int)Controls.MENU_CANCEL] = Keys.Escape;

            // Direct Input controls
            DIButtonDefaults[(int)Controls.LEFT] = Buttons.DPadLeft;
            DIButtonDefaults[(int)Controls.RIGHT] = Buttons.DPadRight;
            DIButtonDefaults[(int)Controls.MENU_UP] = Buttons.DPadUp;
            DIButtonDefaults[(int)Controls.MENU_DOWN] = Buttons.DPadDown;
            DIButtonDefaults[(int)Controls.QUICK] = Buttons.X;
            DIButtonDefaults[(int)Controls.HEAVY] = Buttons.Y;
            DIButtonDefaults[(int)Controls.DASH] = Buttons.B;
            DIButtonDefaults[(int)Controls.JUMP] = Buttons.A;
            // RightTrigger is not in AssignableButtons, so GetPCPadName finds no name for this
            // default and IsAnyNewButtonPress can never report it.
            DIButtonDefaults[(int)Controls.BLOCK] = Buttons.RightTrigger;
            DIButtonDefaults[(int)Controls.PAUSE] = Buttons.Start;
            DIButtonDefaults[(int)Controls.MAP] = Buttons.Back;
            // A is also the JUMP default, and B below is also DASH, so one gamepad press answers
            // both the gameplay and the menu query.
            DIButtonDefaults[(int)Controls.MENU_ACCEPT] = Buttons.A;
            DIButtonDefaults[(int)Controls.MENU_CANCEL] = Buttons.B;
        
            // Must come after both default tables are filled; called earlier, it would copy zero
            // values into the live bindings.
            DefaultControls();
        }

        /// <summary>
        /// Call exactly once per frame. A second call in the same frame makes Last equal Current,
        /// so every new-press and release check returns false until input changes again.
        /// </summary>
        public void Update() {
            for (int i = 0; i < MaxInputs; i++) {
                // The previous snapshot has to be saved before the fresh read overwrites the
                // Current entry; reversing these steps would lose the old state.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                // Keep track of whether a gamepad has ever been
                // connected, so we can detect if it is unplugged.
                if (CurrentGamePadStates[i].IsConnected) {
                    GamePadWasConnected[i] = true;
                }
            }
        }

        public bool IsMouseButtonClicked(int button) {
            return false;
        }

        public bool IsMouseButtonHeld(int button) {
            return false;
        }

        /// <summary>
        /// Returns a key that went down this frame for the given player, or ANY_DEFAULT_KEY when
        /// none did. If several keys went down together, the loop keeps overwriting the result, so
        /// the last one in GetPressedKeys order wins.
        /// </summary>
        public Keys IsAnyNewKeyPress(PlayerIndex? controllingPlayer, out PlayerIndex _playerIndex) {
            Keys keyReturn = ANY_DEFAULT_KEY;

            if (controllingPlayer != null) {
                _playerIndex = (PlayerIndex)controllingPlayer;

                int i = (int)_playerIndex;
                Keys[] keysPressed = CurrentKeyboardStates[i].GetPressedKeys();
                // Only keys that are down now and were up in the last snapshot count; keys held
                // from earlier frames are skipped.
                for (int k = 0; k < keysPressed.Length; k++) {
                    if (LastKeyboardStates[i].IsKeyUp(keysPressed[k])) {
                        keyReturn = keysPressed[k];
                    }
                }
            }
            else {
                // A null player is not spread over all four players the way the other queries do
                // it: only player One is read, and playerIndex comes back as One.
                keyReturn = IsAnyNewKeyPress(PlayerIndex.One, out _playerIndex);
            }

            return keyReturn;
        }

        /// <summary>
        /// Same as the overload above, but the player that produced the key is thrown away.
        /// </summary>
        public Keys IsAnyNewKeyPress(PlayerIndex? controllingPlayer) {
            PlayerIndex _playerIndex;
            return IsAnyNewKeyPress(controllingPlayer, out _playerIndex);
        }

        /// <summary>
        /// Scans AssignableButtons in order and returns the first one newly pressed, together with
        /// its position in _index, which lines up with DIButtonNames. With no press, the outs stay
        /// One, 0 and true, and the result is ANY_DEFAULT_BUTTON.
        /// </summary>
        public Buttons IsAnyNewButtonPress(PlayerIndex? _controllingPlayer, out bool _wasXbox, out PlayerIndex _playerIndex, out int _index) {
            Buttons buttonReturn = ANY_DEFAULT_BUTTON;
            _wasXbox = true;
            _playerIndex = PlayerIndex.One;
            _index = 0;

            // The scan runs only for a non-null player. With null nothing is read and the sentinel
            // is returned.
            if (_controllingPlayer != null) {
                for (int k = 0; k < AssignableButtons.Length; k++) {

                    if (IsNewButtonPress(AssignableButtons[k], _controllingPlayer, out _playerIndex, out _wasXbox)) {
                        buttonReturn = AssignableButtons[k];
                        _index = k;
                        // Setting k past the end stops the loop, so the earliest entry in
                        // AssignableButtons wins; for example, with A and X pressed in the same
                        // frame, A is returned with _index 0.
                        k = AssignableButtons.Length;//ends the loop
                    }
                }
            }

            return buttonReturn;
        }

        /// <summary>
        /// Convenience form that keeps only the button and the player.
        /// </summary>
        public Buttons IsAnyNewButtonPress(PlayerIndex? _controllingPlayer, out PlayerIndex _playerIndex) {
            bool dummyXBool;
            int dummyInt;
            return IsAnyNewButtonPress(_controllingPlayer, out dummyXBool, out _playerIndex, out dummyInt);
        }

        /// <summary>
        /// True only in the frame a key goes from up to down. With a null player, players One to
        /// Four are tried in order and the check stops at the first hit, so playerIndex names that
        /// player, or Four when no one pressed the key.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                // Both halves are needed: the current snapshot alone would also report a key that
                // has been held for many frames.
                return (CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key));
            } else {
                // Accept input from any player.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Level check on the current snapshot: true on every frame the key is down. With a null
        /// player, playerIndex follows the same first-match-or-Four rule as IsNewKeyPress.
        /// </summary>
        public bool IsKeyPressed(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return CurrentKeyboardStates[i].IsKeyDown(key);
            } else {
                // Accept input from any player.
                return (IsKeyPressed(key, PlayerIndex.One, out playerIndex) ||
                        IsKeyPressed(key, PlayerIndex.Two, out playerIndex) ||
                        IsKeyPressed(key, PlayerIndex.Three, out playerIndex) ||
                        IsKeyPressed(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// True only in the frame a key goes from down to up, which is the mirror of IsNewKeyPress
        /// and follows the same rule for a null player.
        /// </summary>
        public bool IsNewKeyRelease(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return (LastKeyboardStates[i].IsKeyDown(key) && CurrentKeyboardStates[i].IsKeyUp(key));
            } else {
                // Accept input from any player.
                return (IsNewKeyRelease(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Gamepad counterpart of IsNewKeyPress, also used for thumbstick directions through
        /// GamePadState's virtual buttons, so a stick push counts once until it returns. wasXbox is
        /// always true, whichever pad answers.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, out bool wasXbox) {
            bool returnButton = false;
            // No path here sets it to false, so callers that branch on it always take the true
            // branch.
            wasXbox = true;

            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                returnButton = (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button));
            } else {
                // Accept input from any player.
                returnButton = (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }

            return returnButton;
        }

        /// <summary>
        /// Drops the wasXbox result; the null-player branch above goes through this overload for
        /// each player.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            bool dummyBool;
            return IsNewButtonPress(button, controllingPlayer, out playerIndex, out dummyBool);
        }

        /// <summary>
        /// Level check on the current gamepad snapshot: true on every frame the button or virtual
        /// stick direction is down.
        /// </summary>
        public bool IsButtonPressed(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return CurrentGamePadStates[i].IsButtonDown(button);
            } else {
                // Accept input from any player.
                return (IsButtonPressed(button, PlayerIndex.One, out playerIndex) ||
                        IsButtonPressed(button, PlayerIndex.Two, out playerIndex) ||
                        IsButtonPressed(button, PlayerIndex.Three, out playerIndex) ||
                        IsButtonPressed(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// True in the frame a button goes from down to up, for example when a held block button is
        /// let go.
        /// </summary>
        public bool IsNewButtonRelease(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;
                return (LastGamePadStates[i].IsButtonDown(button) && CurrentGamePadStates[i].IsButtonUp(button));
            } else {
                // Accept input from any player.
                return (IsNewButtonRelease(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonRelease(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonRelease(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonRelease(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Reads the analog stick against DEAD_ZONE rather than the pad's own button threshold. For
        /// example, Left.X = -0.3 gives true for LeftThumbstickLeft, -0.15 gives false, and a
        /// positive Y means up. Buttons that are not one of the eight stick directions return
        /// false.
        /// </summary>
        public bool IsThumbstickHeld(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, out bool wasXbox) {
            wasXbox = true;

            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                bool result;
                int i = (int)playerIndex;

                if (button == Buttons.LeftThumbstickLeft) {
                    result = CurrentGamePadStates[i].ThumbSticks.Left.X < -DEAD_ZONE;
                } else if (button == Buttons.LeftThumbstickRight) {
                    result = CurrentGamePadStates[i].ThumbSticks.Left.X > DEAD_ZONE;
                } else if (button == Buttons.LeftThumbstickUp) {
                    result = CurrentGamePadStates[i].ThumbSticks.Left.Y > DEAD_ZONE;
                } else if (button == Buttons.LeftThumbstickDown) {
                    result = CurrentGamePadStates[i].ThumbSticks.Left.Y < -DEAD_ZONE;
                } else if (button == Buttons.RightThumbstickLeft) {
                    result = CurrentGamePadStates[i].ThumbSticks.Right.X < -DEAD_ZONE;
                } else if (button == Buttons.RightThumbstickRight) {
                    result = CurrentGamePadStates[i].ThumbSticks.Right.X > DEAD_ZONE;
                } else if (button == Buttons.RightThumbstickUp) {
                    result = CurrentGamePadStates[i].ThumbSticks.Right.Y > DEAD_ZONE;
                } else if (button == Buttons.RightThumbstickDown) {
                    result = CurrentGamePadStates[i].ThumbSticks.Right.Y < -DEAD_ZONE;
                } else {
                    result = false;
                }

                // With a null player, the same first-match rule over One to Four applies, and
                // wasXbox stays true.
                return result;
            } else {
                // Accept input from any player.
                return (IsThumbstickHeld(button, PlayerIndex.One, out playerIndex, out wasXbox) ||
                        IsThumbstickHeld(button, PlayerIndex.Two, out playerIndex, out wasXbox) ||
                        IsThumbstickHeld(button, PlayerIndex.Three, out playerIndex, out wasXbox) ||
                        IsThumbstickHeld(button, PlayerIndex.Four, out playerIndex, out wasXbox));
            }
        }

        public Buttons GetThumbstickValue(Buttons stick, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            playerIndex = PlayerIndex.One;
            if (controllingPlayer.HasValue) {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                if (stick == Buttons.LeftStick) {
                    
                }
            } else {
                // Accept input from any player.
                Buttons button = Buttons.BigButton; // Use big button as default value
                for (int i = 1; i <= 4; i++) {
                    if (button == Buttons.BigButton)
                        button = GetThumbstickValue(stick, (PlayerIndex)(i - 1), out playerIndex);
                    else
                        i = 5; // End loop
                }
                return button;
            }
            return Buttons.BigButton;
        }

        /// <summary>
        /// Gamepad Start only, as a fresh press; the keyboard and the remappable bindings are not
        /// consulted.
        /// </summary>
        public bool IsMenuStart(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            bool returnButton = false;
            playerIndex = PlayerIndex.One;

            if (!returnButton && XBoxController) {
                returnButton = IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
            }

            return returnButton;
        }

        /// <summary>
        /// Checks, in order, a fresh press of the MENU_ACCEPT key, then a left mouse click when
        /// useMouse is true, then a fresh press of the MENU_ACCEPT pad button. The first hit wins,
        /// so playerIndex comes from the keyboard check unless the gamepad branch is reached and
        /// overwrites it.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, bool useMouse) {
            if (!IsNewKeyPress(KeyControls[(int)Controls.MENU_ACCEPT], controllingPlayer, out playerIndex)) {
                if (!useMouse || !IsMouseButtonClicked(MouseButtons.LEFT_BUTTON)) {
                    return IsNewButtonPress(DIButtonControls[(int)Controls.MENU_ACCEPT], controllingPlayer, out playerIndex);
                }
            }
            return true;
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            return IsMenuSelect(controllingPlayer, out playerIndex, true);
        }

        /// <summary>
        /// Held-state variant of IsMenuSelect: the keyboard and gamepad checks use IsKeyPressed and
        /// IsButtonPressed, so it stays true for as long as the accept input is held.
        /// </summary>
        public bool IsMenuSelected(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, bool useMouse) {
            if (!IsKeyPressed(KeyControls[(int)Controls.MENU_ACCEPT], controllingPlayer, out playerIndex)) {
                if (!useMouse || !IsMouseButtonClicked(MouseButtons.LEFT_BUTTON)) {
                    return IsButtonPressed(DIButtonControls[(int)Controls.MENU_ACCEPT], controllingPlayer, out playerIndex);
                }
            }
            return true;
        }

        /// <summary>
        /// Same order as IsMenuSelect, but reads the MENU_CANCEL bindings and mouse button 1.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, bool useMouse) {
            if (!IsNewKeyPress(KeyControls[(int)Controls.MENU_CANCEL], controllingPlayer, out playerIndex)) {
                // 1 is the right button, following the numbering described on MouseButtons.
                if (!useMouse || !IsMouseButtonClicked(1)) {
                    return IsNewButtonPress(DIButtonControls[(int)Controls.MENU_CANCEL], controllingPlayer, out playerIndex);
                }
            }
            return true;
        }
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
            return IsMenuCancel(controllingPlayer, out playerIndex, true);
        }

        /// <summary>
        /// One step per press: the bound key or pad button, or either stick pushed up, counted as a
        /// fresh virtual-button press so that holding the stick does not repeat.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(KeyControls[(int)Controls.MENU_UP], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.MENU_UP], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickUp, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Mirror of IsMenuUp using MENU_DOWN and the downward stick directions.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(KeyControls[(int)Controls.MENU_DOWN], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.MENU_DOWN], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickDown, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Reads the gameplay LEFT binding, so remapping movement also changes menu navigation. The
        /// result is identical to IsLeft.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(KeyControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex));
        }
        public bool IsMenuRight(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return (IsNewKeyPress(KeyControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex));
        }
        /// <summary>
        /// Held version of IsMenuLeft: true on every frame the key, pad button or either stick is
        /// held left.
        /// </summary>
        public bool IsHoldMenuLeft(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;
            return (IsKeyPressed(KeyControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex));
        }
        public bool IsHoldMenuRight(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Fixed to Keys.A and Buttons.X rather than a binding. These are also the QUICK defaults,
        /// so the same press satisfies IsQuick while the bindings are unchanged.
        /// </summary>
        public bool IsDeleteSave(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;
            return (IsNewKeyPress(Keys.A, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex)
                );
        }

        /// <summary>
        /// A fresh press of the PAUSE binding on either device; a held key does not pause again on
        /// later frames.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.PAUSE], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.PAUSE], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Fresh press of the MAP binding on the keyboard or the gamepad.
        /// </summary>
        public bool IsMap(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.MAP], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.MAP], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// This and the three queries below read fixed keyboard keys (I, K, O, L) with
        /// IsKeyPressed, so they report true on every frame the key is held.
        /// </summary>
        public bool IsDOFDistanceUp(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(Keys.I, controllingPlayer, out playerIndex);
        }

        public bool IsDOFDistanceDown(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(Keys.K, controllingPlayer, out playerIndex);
        }

        public bool IsDOFRangeUp(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(Keys.O, controllingPlayer, out playerIndex);
        }

        public bool IsDOFRangeDown(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(Keys.L, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Fresh press of LEFT from the key, the bound pad button or either stick, each counted
        /// only in the frame it starts.
        /// </summary>
        public bool IsLeft(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;
            return IsNewKeyPress(KeyControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// True on every frame any of the LEFT inputs is down, suited to continuous movement.
        /// </summary>
        public bool IsHoldLeft(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// True in the frame any one of the LEFT inputs is let go, even if another LEFT input is
        /// still held.
        /// </summary>
        public bool IsLeftReleased(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyRelease(KeyControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(DIButtonControls[(int)Controls.LEFT], controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(Buttons.RightThumbstickLeft, controllingPlayer, out playerIndex);
        }
        public bool IsRight(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex);
        }
        public bool IsHoldRight(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
                IsButtonPressed(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex);
        }
        public bool IsRightReleased(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyRelease(KeyControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(DIButtonControls[(int)Controls.RIGHT], controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(Buttons.RightThumbstickRight, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Fresh press only, so a held jump input fires once; IsJumpHold gives the held state.
        /// </summary>
        public bool IsJump(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.JUMP], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.JUMP], controllingPlayer, out playerIndex);
        }
        /// <summary>
        /// Level check on the JUMP binding for either device.
        /// </summary>
        public bool IsJumpHold(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.JUMP], controllingPlayer, out playerIndex) || IsButtonPressed(DIButtonControls[(int)Controls.JUMP], controllingPlayer, out playerIndex);
        }

        public bool IsQuick(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.QUICK], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.QUICK], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Held form of IsQuick, reading the same QUICK bindings through the level checks.
        /// </summary>
        public bool IsHoldQuick(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.QUICK], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.QUICK], controllingPlayer, out playerIndex);
        }

        public bool IsHeavy(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.HEAVY], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.HEAVY], controllingPlayer, out playerIndex);
        }
        public bool IsDash(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(KeyControls[(int)Controls.DASH], controllingPlayer, out playerIndex) ||
                IsNewButtonPress(DIButtonControls[(int)Controls.DASH], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Level check on the BLOCK binding. With the defaults this is the Down key or the right
        /// trigger virtual button.
        /// </summary>
        public bool IsHoldBlock(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsKeyPressed(KeyControls[(int)Controls.BLOCK], controllingPlayer, out playerIndex) ||
                IsButtonPressed(DIButtonControls[(int)Controls.BLOCK], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// True in the frame the BLOCK key or pad button is let go.
        /// </summary>
        public bool IsBlockReleased(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyRelease(KeyControls[(int)Controls.BLOCK], controllingPlayer, out playerIndex) ||
                IsNewButtonRelease(DIButtonControls[(int)Controls.BLOCK], controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// This group reads fixed number-pad keys as fresh presses, on the keyboard only; none of
        /// them goes through the remappable bindings.
        /// </summary>
        public bool IsRefine(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad7, controllingPlayer, out playerIndex);
        }
        public bool IsStrengthen(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad4, controllingPlayer, out playerIndex);
        }
        public bool IsSharpen(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad1, controllingPlayer, out playerIndex);
        }
        public bool IsPoison(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad8, controllingPlayer, out playerIndex);
        }
        public bool IsDemon(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad5, controllingPlayer, out playerIndex);
        }
        public bool IsSun(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad2, controllingPlayer, out playerIndex);
        }
        public bool IsFire(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad9, controllingPlayer, out playerIndex);
        }
        public bool IsTime(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad6, controllingPlayer, out playerIndex);
        }
        public bool IsShadow(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad3, controllingPlayer, out playerIndex);
        }
        public bool IsRez(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.NumPad0, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Fresh press of the keypad Add key, keyboard only.
        /// </summary>
        public bool IsCompleteQuest(PlayerIndex? controllingPlayer) {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Add, controllingPlayer, out playerIndex);
        }

		/// <summary>
		/// Overwrites every live binding with its default, which both the constructor and any reset
		/// of remapped controls rely on.
		/// </summary>
		public void DefaultControls ()
		{
			// KeyDefaults and DIButtonDefaults are both sized by Controls.COUNT, so one length
			// covers both arrays.
			int maxControls = KeyDefaults.Length;
			for (int i = 0; i < maxControls; i++) {
				KeyControls [i] = KeyDefaults [i];
				DIButtonControls [i] = DIButtonDefaults [i];
			}
		}

        public Vector2 MousePosition() {
            return Vector2.Zero;
        }

        public Vector2 LastMousePosition() {
            return Vector2.Zero;
        }

        /// <summary>
        /// Linear search of AssignableButtons that returns the matching display name from
        /// DIButtonNames at the same index. A button outside that list, such as the RightTrigger
        /// default for BLOCK, returns an empty string.
        /// </summary>
        public string GetPCPadName(Buttons _button) {

            for (int k = 0; k < AssignableButtons.Length; k++) {
 
                if (_button == AssignableButtons[k]) {
                    return DIButtonNames[k];
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Button numbers for InputState.IsMouseButtonClicked: 0 is the left button (1 the right, as
    /// the menus pass them), then the wheel steps.
    /// </summary>
    public static class MouseButtons {
        public const int LEFT_BUTTON = 0, WHEEL_DOWN = 2, WHEEL_UP = 3;
    }

}
