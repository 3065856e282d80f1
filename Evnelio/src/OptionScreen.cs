/*
 * Builds and runs the options menu: two sliders for music and sound volume, buttons for language,
 * song-info popups, avatar mode and controls, and background, slider-bar and label items.
 * LoadContent sizes and places everything as fractions of the viewport and seeds each control from
 * the Global settings. HandleInput moves a slider while one is selected and writes the result back
 * to Global.MusicVolume and MediaPlayer.Volume, or to Global.SoundVolume. The button handlers flip
 * Global flags and relabel their own buttons. OnCancel saves the options, then either loads a new
 * main menu when the language was switched or falls back to the base cancel handling.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Evnelio
{
    class OptionScreen : MenuScreen
    {
        // the items in the menu
        protected enum Entries
        {
            /// <summary>
            /// The order is relied on elsewhere. MUSIC and SOUND must stay the first two, since
            /// HandleInput casts any selected index up to SOUND to MenuSlider. The layout loop
            /// places every entry from LANGUAGE on as a button, and END sizes the entry array.
            /// </summary>
            MUSIC,
            SOUND,
            LANGUAGE,
            SONG_INFO,
            AVATAR,
            CONTROLS,
            END
        }

        /// <summary>
        /// Set only by LanguageSelected. It tells OnCancel to load a new main menu instead of using
        /// the base cancel.
        /// </summary>
        private bool m_toMain;
        /// <summary>
        /// Stays false with the parameterless constructor, which leaves the language button gray
        /// and its handler inert.
        /// </summary>
        private bool m_fromMain;

        public OptionScreen()
            : base("Option Screen")
        {
            m_hasBackButton = true;
        }

        public OptionScreen(bool _fromMain)
            : base("Option Screen")
        {
            m_hasBackButton = true;
            m_fromMain = _fromMain;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // The background switches to the manticore art once
            // Global.QuestManager.DefeatedGoldManticore is true.
            if (!Global.QuestManager.DefeatedGoldManticore)
            {
                m_bgTexture = ScreenManager.Game.Content.Load
                    <Texture2D>("Textures/Menus/Base/MenuBackground720p");
            }
            else
            {
                m_bgTexture = ScreenManager.Game.Content.Load
                    <Texture2D>("Textures/Menus/Base/StartScreenManticore");
            }

            Vector2 location = new Vector2();
            int baseScreenSize;
            int screenWidth;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            baseScreenSize = viewport.Height;
            screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;

            int sliderWidth = (int)(baseScreenSize * 0.074f);
            int sliderHeight = (int)(screenWidth * 0.031f);
            // Texture scale is the viewport width relative to a 1920-wide layout. A 1280-wide
            // screen gives about 0.667, and the title uses 0.9 of that.
            float sliderTextureScale = (float)screenWidth;
            sliderTextureScale /= 1920.0f;
            Vector2 startLocation = new Vector2(screenWidth * 0.413f,
                                                baseScreenSize * 0.241f);
            Vector2 endLocation = new Vector2(screenWidth * 0.74f,
                                              baseScreenSize * 0.241f);

            // Create our menu entries.
            Color color = new Color(255, 211, 00);

            // TitlePosition
            MenuTitle = LanguageXML.Strings[20];
            m_titlePosition = new Vector2(screenWidth * 0.5f, baseScreenSize * 0.153f);
            m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
            m_titleColor = color;
            m_titleScale = sliderTextureScale * 0.9f;

            Texture2D bgEntry = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/ButtonBrownWide");
            Texture2D bgHighlight = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/ButtonHighlightWide");

            Texture2D pointerTexture = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/Pointer");
            Texture2D pointHighlight = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/PointerHighLight");

            MenuSlider musicEntry = new MenuSlider("", pointerTexture, pointHighlight,
                sliderWidth, sliderHeight,
                sliderTextureScale, Color.White,
                startLocation, endLocation);
            // Music volume is stored as the slider value times 0.3, so dividing here makes the
            // default 0.3 show as slider value 1. HandleInput applies the inverse.
            musicEntry.SetValue(Global.MusicVolume / 0.3f);

            startLocation = new Vector2(screenWidth * 0.413f, baseScreenSize * 0.322f);
            endLocation = new Vector2(screenWidth * 0.74f, baseScreenSize * 0.322f);

            MenuSlider soundEntry = new MenuSlider("", pointerTexture, pointHighlight,
                sliderWidth, sliderHeight,
                sliderTextureScale, Color.White,
                startLocation, endLocation);
            soundEntry.SetValue(Global.SoundVolume);

            // From here the two size variables hold button dimensions, and the texture scale is
            // cut to 0.6 for the buttons. It is restored further down before the static items are
            // built.
            sliderWidth = (int)((baseScreenSize * 0.103f) * 0.65f);
            sliderHeight = (int)((screenWidth * 0.321f) * 0.65f);
            sliderTextureScale *= 0.6f;

            MenuEntry languageEntry;
            // Outside the main menu the button gets the gray texture and Color.DarkGray, and
            // LanguageSelected ignores presses.
            if (m_fromMain)
            {
                languageEntry = new MenuButton(LanguageXML.Strings[0],
                                                 bgEntry, bgHighlight,
                                                 sliderWidth, sliderHeight,
                                                 sliderTextureScale, color);
            }
            else
            {
                languageEntry = new MenuButton(LanguageXML.Strings[0],
                                                 ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/ButtonGrayWide"),
                                                 bgHighlight,
                                                 sliderWidth, sliderHeight,
                                                 sliderTextureScale, Color.DarkGray);
            }

            // Both toggles use string 3 when their flag is set and string 4 when it is cleared.
            // Their handlers reapply the same choice after each flip.
            MenuEntry songInfoEntry = new MenuButton(Global.MusicPopupOn ?
                                                    LanguageXML.Strings[3] :
                                                    LanguageXML.Strings[4], bgEntry, bgHighlight,
                                                    sliderWidth, sliderHeight,
                                                    sliderTextureScale, color);

            MenuEntry avatarEntry = new MenuButton(Global.AvatarMode ? 
                                                    LanguageXML.Strings[3] :
                                                    LanguageXML.Strings[4], bgEntry, bgHighlight,
                                                    sliderWidth, sliderHeight,
                                                    sliderTextureScale, color);

            MenuEntry controlsEntry = new MenuButton(LanguageXML.Strings[(int)LanguageXML.StringNames.O_CONTROLS],
                                                    bgEntry, bgHighlight,
                                                    sliderWidth, sliderHeight,
                                                    sliderTextureScale, color);

            languageEntry.Selected +=
                new EventHandler<PlayerIndexEventArgs>(LanguageSelected);
            songInfoEntry.Selected +=
                new EventHandler<PlayerIndexEventArgs>(SongInfoSelected);
            avatarEntry.Selected +=
                new EventHandler<PlayerIndexEventArgs>(AvatarSelected);
            controlsEntry.Selected +=
                new EventHandler<PlayerIndexEventArgs>(ControlsSelected);

            // Add entries to the menu.
            m_menuEntries = new MenuEntry[1, (int)Entries.END];
            m_menuEntries[0, (int)Entries.MUSIC] = musicEntry;
            m_menuEntries[0, (int)Entries.SOUND] = soundEntry;
            m_menuEntries[0, (int)Entries.LANGUAGE] = languageEntry;
            m_menuEntries[0, (int)Entries.SONG_INFO] = songInfoEntry;
            m_menuEntries[0, (int)Entries.AVATAR] = avatarEntry;
            m_menuEntries[0, (int)Entries.CONTROLS] = controlsEntry;

            // Only the buttons are placed here; the sliders already took their positions from
            // their start and end points. Rows step down by 0.082 of the height from 0.438. On a
            // 720-high screen, LANGUAGE, SONG_INFO, AVATAR and CONTROLS sit at y of about 315,
            // 374, 433 and 492.
            for (int i = (int)Entries.LANGUAGE; i < m_menuEntries.GetLength(1); i++)
            {
                location.Y = (baseScreenSize * 0.438f) + (baseScreenSize * 0.082f) * (i - (int)Entries.LANGUAGE);
                location.X = screenWidth * 0.501f;

                m_menuEntries[0, i].NewPosition(location);
            }

            // Undoes the 0.6 button factor, so the background and slider bars use the full
            // width-based scale.
            sliderTextureScale /= 0.6f;

            Texture2D background = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/Base/Base");
            Texture2D slider = ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/OptionSlider");

            sliderHeight = (int)(baseScreenSize * 0.8f);
            sliderWidth = (int)(screenWidth * 0.8f);

            MenuItem bgItem = new MenuItem("", background, sliderHeight, sliderWidth,
                                           sliderTextureScale, Color.White);
            
            // The bars sit 0.04 of the height below the y that each slider entry got from its
            // start and end points: 0.281 against 0.241, and 0.362 against 0.322.
            sliderHeight = (int) (baseScreenSize * 0.038f);
            sliderWidth = (int) (screenWidth * 0.354f);

            MenuItem musicSlider = new MenuItem("", slider, sliderHeight, sliderWidth,
                                                sliderTextureScale, Color.White);
            MenuItem soundSlider = new MenuItem("", slider, sliderHeight, sliderWidth,
                                                sliderTextureScale, Color.White);

            sliderHeight = (int)(baseScreenSize * 0.033f);
            sliderWidth = (int)(screenWidth * 0.177f);

            // Labels are scaled by 0.6 again, like the buttons. TextCentered is cleared for them
            // below, and they are placed at a quarter of the screen width.
            sliderTextureScale *= 0.6f;
            MenuItem musicLabel = new MenuItem(LanguageXML.Strings[21],
                                             null, sliderHeight, sliderWidth,
                                             sliderTextureScale, Color.Black);

            MenuItem soundLabel = new MenuItem(LanguageXML.Strings[22],
                                              null, sliderHeight, sliderWidth,
                                              sliderTextureScale, Color.Black);

            MenuItem languageLabel = new MenuItem(LanguageXML.Strings[23],
                                              null, sliderHeight, sliderWidth,
                                              sliderTextureScale, Color.Black);

            MenuItem songInfoLabel = new MenuItem(LanguageXML.Strings[24],
                                              null, sliderHeight, sliderWidth,
                                              sliderTextureScale, Color.Black);

            MenuItem avatarLabel = new MenuItem(LanguageXML.Strings[25],
                                              null, sliderHeight, sliderWidth,
                                              sliderTextureScale, Color.Black);

            musicLabel.TextCentered = false;
            soundLabel.TextCentered = false;
            languageLabel.TextCentered = false;
            songInfoLabel.TextCentered = false;
            avatarLabel.TextCentered = false;

            bgItem.NewPosition(new
                               Vector2(screenWidth * 0.102f,
                                       baseScreenSize * 0.102f));
            musicSlider.NewPosition(new
                               Vector2(screenWidth * 0.413f,
                                       baseScreenSize * 0.281f));
            soundSlider.NewPosition(new
                               Vector2(screenWidth * 0.413f, baseScreenSize * 0.362f));

            musicLabel.NewPosition(new Vector2(screenWidth * 0.25f,
                                             baseScreenSize * 0.281f));
            soundLabel.NewPosition(new Vector2(screenWidth * 0.25f,
                                              baseScreenSize * 0.362f));
            // Each button label sits 0.01 of the height below its button row: 0.448, 0.530 and
            // 0.612 against 0.438, 0.520 and 0.602. The controls button has no label.
            languageLabel.NewPosition(new Vector2(screenWidth * 0.25f,
                                              baseScreenSize * 0.448f));
            songInfoLabel.NewPosition(new Vector2(screenWidth * 0.25f,
                                              baseScreenSize * 0.530f));
            avatarLabel.NewPosition(new Vector2(screenWidth * 0.25f,
                                              baseScreenSize * 0.612f));

            m_menuItems.Add(bgItem);
            m_menuItems.Add(musicSlider);
            m_menuItems.Add(soundSlider);
            m_menuItems.Add(musicLabel);
            m_menuItems.Add(soundLabel);
            m_menuItems.Add(languageLabel);
            m_menuItems.Add(songInfoLabel);
            m_menuItems.Add(avatarLabel);
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Checked after the base input handling, and only while a slider row is selected, so
            // the MenuSlider casts below match the entries built in LoadContent.
            if (m_selectedEntry.Y <= (int)Entries.SOUND)
            {
                // A value of -1 marks that neither direction was held. If both are held, the
                // right-hand result overwrites the left.
                float value = -1;
                if (input.IsHoldMenuLeft(ControllingPlayer))
                {
                    value = ((MenuSlider)m_menuEntries
                        [0, (int)m_selectedEntry.Y]).
                        ChangeValue(-1, 0.017f);
                }

                if (input.IsHoldMenuRight(ControllingPlayer))
                {
                    value = ((MenuSlider)m_menuEntries
                        [0, (int)m_selectedEntry.Y]).
                        ChangeValue(1, 0.017f);
                }

                if (value != -1)
                {
                    if (m_selectedEntry.Y == (int)Entries.MUSIC)
                    {
                        // Inverse of the division in LoadContent: a slider value of 0.5 gives
                        // 0.15. The clamp keeps both the stored volume and the player volume
                        // between 0 and 1.
                        Global.MusicVolume = MathHelper.Clamp(value * 0.3f, 0.0f, 1.0f);
                        MediaPlayer.Volume = Global.MusicVolume;
                    }
                    else
                    {
                        // Sound volume takes the slider value directly, with no scaling or clamp
                        // here.
                        Global.SoundVolume = value;
                    }
                }
            }
        }

        private void LanguageSelected(object sender, PlayerIndexEventArgs e)
        {
            // Language can only be changed when this screen was opened with _fromMain set.
            if (m_fromMain)
            {
                // Works as a two-way toggle. French switches to English, and any other current
                // language switches to French. Either way the screen is marked to load the main
                // menu on exit.
                if (LanguageXML.LanguageID == (int)ScreenManager.AvailableLanguages.FRENCH)
                {
                    ScreenManager.LoadLanguage(ScreenManager.AvailableLanguages.ENGLISH);
                    m_toMain = true;
                }
                else
                {
                    ScreenManager.LoadLanguage(ScreenManager.AvailableLanguages.FRENCH);
                    m_toMain = true;
                }

                // Re-reads string 0 after LoadLanguage, so the caption follows the newly loaded
                // strings.
                m_menuEntries[0, (int)Entries.LANGUAGE].Text = LanguageXML.Strings[0];
            }
        }

        private void SongInfoSelected(object sender, PlayerIndexEventArgs e)
        {
            Global.MusicPopupOn = !Global.MusicPopupOn;
            m_menuEntries[0, (int)Entries.SONG_INFO].Text = Global.MusicPopupOn ?
                                                    LanguageXML.Strings[3] :
                                                    LanguageXML.Strings[4];
        }

        private void AvatarSelected(object sender, PlayerIndexEventArgs e)
        {
            Global.AvatarMode = !Global.AvatarMode;
            m_menuEntries[0, (int)Entries.AVATAR].Text = Global.AvatarMode ?
                                                    LanguageXML.Strings[3] :
                                                    LanguageXML.Strings[4];
        }

        private void ControlsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControlsScreen(), e.PlayerIndex);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // A failed save sends the game to ScreenManager.ReturnToStart, but the code below
            // still runs afterwards.
            try
            {
                Global.QuestManager.SaveOptions();
            }
            catch
            {
                ScreenManager.ReturnToStart();
            }

            if (m_toMain)
            {
                // After a language switch, the quest manager's content is reloaded first. Then a
                // new MainMenuScreen goes to LoadingScreen.Load, and the base cancel is not
                // called.
                Global.QuestManager.LoadContent(ScreenManager.Game.Content);

                LoadingScreen.Load(ScreenManager,
                                  false,
                                  ControllingPlayer,
                                  new MainMenuScreen());
            }
            else
            {
                base.OnCancel(playerIndex);
            }
        }
    }
}
