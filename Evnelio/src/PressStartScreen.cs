/*
 * Title screen that waits for a start press, asks for a save device, and moves on to the main menu
 * through the loading screen only after both have happened. HandleInput takes the first press and
 * records which controller made it. PromptMe then adds a shared save device component and wires
 * its events. The DeviceSelected handler stores the device and the matching signed-in gamer
 * globally, and sets the flag that Update polls.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;
#endregion

namespace Evnelio
{
    class PressStartScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Set by PromptMe to the shared save device it creates.
        /// </summary>
        IAsyncSaveDevice saveDevice;
        /// <summary>
        /// Both flags must be true before Update leaves the screen. m_startPressed also keeps
        /// HandleInput from prompting a second time.
        /// </summary>
        protected bool m_startPressed;
        protected bool m_deviceSelected;

        #endregion

        #region Initialization

        public PressStartScreen()
            : base("")
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();

            this.ScreenManager.ShowCursor = true;

            m_bgTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/StartScreen");

            int height = this.ScreenManager.GraphicsDevice.Viewport.Height;
            int width = this.ScreenManager.GraphicsDevice.Viewport.Width;
            // Scale is the viewport width relative to a 1920-wide layout. A 1280-wide viewport
            // gives about 0.667.
            float scale = width;
            scale /= 1920;
            Color color = new Color(255, 211, 0);
            scale *= 1;
            string text = "Press Start";

            // The two size arguments are 3.9% of the viewport height and 3% of its width. At
            // 1920×1080 they truncate to 42 and 57.
            m_menuItems.Add(new MenuItem(text, null, (int)(height * 0.039f), (int)(width*0.03f), scale, color));
            // The prompt sits 65% across and 85.5% down.
            m_menuItems[0].NewPosition(new Vector2(width * 0.65f, height * 0.855f));

            ((EvnelioGame)ScreenManager.Game).PlaySong(EvnelioGame.Music.MENU);
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (m_startPressed && m_deviceSelected)
            {
                //Main menu loading coming from "Press Start"
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                            new MainMenuScreen());
                // Clearing the flag stops the next Update from queuing a second load while the
                // loading screen takes over.
                m_startPressed = false;
            }
        }

        #region Handle Input

        /// <summary>
        /// testPlayerIndex receives the pad that pressed start when IsMenuStart succeeds. The
        /// !m_startPressed guard means only the first press is taken.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex testPlayerIndex = PlayerIndex.One;
            bool playerHasPressedStart = false;

            // ok we are taking input.
            playerHasPressedStart = (!m_startPressed && input.IsMenuStart(ControllingPlayer, out testPlayerIndex));

            if (playerHasPressedStart)
            {
                // PromptMe runs before ControllingPlayer is assigned. This works because the
                // DeviceSelected handler reads ControllingPlayer when it fires, not when it is
                // attached.
                PromptMe();
                ControllingPlayer = testPlayerIndex;
                m_startPressed = true;
            }
        }

        private void PromptMe()
        {
            // Restricts the languages the storage prompts may use to French and English.
            EasyStorageSettings.SetSupportedLanguages(Language.French, Language.English);

            SharedSaveDevice saveDevice = new SharedSaveDevice();

            // Add an instance of the SaveDevice component to the game
            ScreenManager.Game.Components.Add(saveDevice);

            this.saveDevice = saveDevice;

            saveDevice.DeviceSelectorCanceled += (s, e) =>
            {
                // Both the cancel and the disconnect handlers reply with Force, the EasyStorage
                // response that insists on a device being chosen rather than continuing without
                // one.
                e.Response = SaveDeviceEventResponse.Force;
                return;
            };

            saveDevice.DeviceDisconnected += (s, e) =>
            {
                e.Response = SaveDeviceEventResponse.Force;
                return;
            };

            // DeviceSelected is subscribed after the prompt has been requested.
            saveDevice.PromptForDevice();

            saveDevice.DeviceSelected += (object s, EventArgs e) =>
            {
                Global.SaveDevice = (SaveDevice)s;
                m_deviceSelected = true;

                // Searches the signed-in gamers for the one on ControllingPlayer. Setting the
                // index to Count ends the loop at the first match. If no gamer matches,
                // Global.CurrentGamer keeps its previous value.
                for (int a = 0; a < Gamer.SignedInGamers.Count; a++)
                {
                    if (Gamer.SignedInGamers[a].PlayerIndex == ControllingPlayer)
                    {
                        Global.CurrentGamer = Gamer.SignedInGamers[a];
                        a = Gamer.SignedInGamers.Count;
                    }
                }
            };
        }

        #endregion
        #endregion
    }
}
