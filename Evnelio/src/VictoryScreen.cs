/*
 * Runs the end-of-game screen: it shows a background, starts the village song and a victory sound,
 * and once its timer passes 5 seconds acts once. If QuestManager.ArmoryArena is set, it loads the
 * main menu. Otherwise it starts a chain of popups: a message box, then the Guide keyboard to name
 * a sword, polled from HandleInput while m_waitingForKeyboard is set. A non-empty name shows a
 * confirmation with the name put in, and closing that marks the game as ended, saves with the
 * name, loads the main menu and adds the credits screen.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Evnelio.Quests;
#endregion

namespace Evnelio
{
    class VictoryScreen : MenuScreen
    {
        /// <summary>
        /// Matches the default text offered in the keyboard prompt.
        /// </summary>
        protected string m_swordName = "Brand";
        protected float m_overTimer;
        protected float m_overTime = 5f;
        protected bool m_gold;
        protected bool m_startedPopups;
        protected IAsyncResult m_keyboardResult;
        protected bool m_waitingForKeyboard;
        protected SoundEffect m_sfxVictory;

        public VictoryScreen(bool _gold) : base("")
        {
            m_gold = _gold;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Loadings/victory");

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            int viewportHeight = viewport.Height;
            int viewportWidth = ScreenManager.GraphicsDevice.Viewport.Width;

            float scale = viewportWidth;
            // Scale relative to a 1920-wide layout: a 1280-wide viewport gives about 0.667.
            scale /= 1920f;
            // On 1280×720 the two size arguments come to (int)21.6 = 21 and (int)38.4 = 38.
            m_menuItems.Add(new MenuItem("", null, (int)(viewportHeight * .03f), (int)(viewportWidth * .03f), scale, Color.White));
            // At 1280×720 this puts the first item at (896, 540).
            m_menuItems[0].NewPosition(new Vector2(viewportWidth * 0.7f, viewportHeight * 0.75f));
            m_menuItems[0].TextCentered = false;

            m_menuItems.Add(new MenuItem("", null, (int)(viewportHeight * .03f), (int)(viewportWidth * .03f), scale, Color.White));
            m_menuItems[1].NewPosition(new Vector2(viewportWidth * 0.6f, viewportHeight * 0.75f));
            ((EvnelioGame)ScreenManager.Game).PlaySong(EvnelioGame.Music.VILLAGE);

            m_sfxVictory = ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_ending");
            // Plays at the global sound volume with pitch 0 and pan 0.
            m_sfxVictory.Play(Global.SoundVolume, 0, 0);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The timer stops rising once it passes 5 seconds, and m_startedPopups makes the
            // branch below run only once.
            if (m_overTimer <= m_overTime)
                m_overTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
            {
                if (!m_startedPopups)
                {
                    m_startedPopups = true;

                    if (!Global.QuestManager.ArmoryArena)
                        ArenaComplete();
                    else LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
                }
            }
        }
        public override void HandleInput(InputState input)
        {
            if (m_waitingForKeyboard)
            {
                // Polled every frame. Null means the keyboard is still open or not yet reopened.
                // Empty means it was cancelled or left blank, which reopens the prompt.
                m_swordName = CheckXBoxKeyboard();
                if (m_swordName != null && m_swordName != "")
                    SwordNamed();
                else NamingConfirmed();
            }
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }

        // POPUPS
        protected void ArenaComplete()
        {
            MessageBoxScreen messageBox = new MessageBoxScreen(LanguageXML.Strings[146], false, 0, "");

            // Both accepting and cancelling lead to naming, so the player cannot skip it.
            messageBox.Accepted += NamingConfirmed;
            messageBox.Cancelled += NamingConfirmed;

            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }
        protected void NamingConfirmed()
        {
            // No prompt starts while the Guide is showing.
            if (!Guide.IsVisible)
            {
                string title = "Sword Name";
                string desc = "Name your sword";
                string defaultName = "Brand";
                // ControllingPlayer must have a value here; .Value on an empty nullable throws.
                m_keyboardResult = Guide.BeginShowKeyboardInput
                    (ControllingPlayer.Value,
                    title,
                    desc,
                    defaultName,
                    null,
                    null);
                // Set after the prompt starts, so HandleInput only polls once a result is pending.
                m_waitingForKeyboard = true;
            }
        }
        // EVENTS
        protected void NamingConfirmed(object sender, PlayerIndexEventArgs e)
        {
            NamingConfirmed();
        }
        // XBOX KEYBOARD
        protected string CheckXBoxKeyboard()
        {
            if (m_keyboardResult != null && m_keyboardResult.IsCompleted)
            {
                string text = Guide.EndShowKeyboardInput(m_keyboardResult);
                // The ended result is dropped. A cancelled or blank entry returns "" with the wait
                // still set, so HandleInput reopens the prompt, on a later frame if the Guide is
                // still visible; the wait ends in SwordNamed.
                m_keyboardResult = null;
                if (text != null)
                {
                    // Characters the screen font cannot draw become '*', so "Ünbar" with a missing
                    // Ü turns into "*nbar"; Replace swaps every copy of the character and keeps
                    // the length, so the indices stay valid.
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (!ScreenManager.Font.Characters.Contains(text[i]))
                            text = text.Replace(text[i], '*');
                    }
                }
                else text = "";
                return text;
            }
            else return null;
        }

        protected void HandlePCKeyboard(InputState _input, ref string _text)
        {
            // Only the first keyboard state is read, and a key counts only on the frame it goes
            // down, because it must have been up in the last state.
            Keys[] keyState = _input.CurrentKeyboardStates[0].GetPressedKeys();
            char nextChar;
            bool isSelecting = false;

            foreach (Keys key in keyState)
            {
                if (_input.LastKeyboardStates[0].IsKeyUp(key))
                {
                    if (key == Keys.Back && _text.Length > 0)
                    {
                        // Handle backspace
                        _text = _text.Remove(_text.Length - 1, 1);
                    }
                    else if (key == Keys.Space)
                    {
                        // Handle space
                        _text += " ";
                    }
                    else if (key.ToString().Length < 2)
                    {
                        // Shift counts wherever it sits among the pressed keys.
                        foreach (Keys testKey in keyState)
                        {
                            if (testKey == Keys.LeftShift || testKey == Keys.RightShift)
                            {
                                isSelecting = true;
                            }
                        }

                        nextChar = key.ToString()[0];

                        if (Char.IsLetter(nextChar))
                        {
                            if (!isSelecting)
                            {
                                // Letters are lowercase unless a Shift key is held down in the
                                // same state.
                                nextChar = Char.ToLower(nextChar);
                            }
                            _text += nextChar;
                        }
                    }
                }
            }
        }

        protected void SwordNamed()
        {
            // A name clears both menu texts, ends the keyboard wait and puts the name in place of
            // "XXXX" in the message text; an empty name goes back to the first popup.
            if (m_swordName != "" && m_swordName != null)
            {
                m_menuItems[1].NewText("");
                m_waitingForKeyboard = false;
                m_menuItems[0].NewText("");
                string s = LanguageXML.Strings[147];
                s = s.Replace("XXXX", m_swordName);

                MessageBoxScreen messageBox = new MessageBoxScreen(s, false, 0, "");

                // Accept and cancel both finish the game.
                messageBox.Accepted += ToKingConfirmed;
                messageBox.Cancelled += ToKingConfirmed;

                ScreenManager.AddScreen(messageBox, ControllingPlayer);
            }
            else ArenaComplete();
        }
        protected void ToKingConfirmed(object sender, PlayerIndexEventArgs e)
        {
            // Progress is set to END_GAME before CloseSave is called with the sword name.
            Global.QuestManager.GameProg = QuestManager.GameProgress.END_GAME;
            Global.QuestManager.CloseSave(m_swordName);
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
            // The credits screen is added for the player who closed the box, after the main menu
            // load has been requested.
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }
    }
}
