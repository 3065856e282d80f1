/*
 * Builds a popup map screen from menu items whose list indices matter. Index 0 is the backdrop, 1
 * the player marker, 2 the level map, 3 the tracked quest title, 4 the legend image, 5 and 6 the
 * legend labels, and any later items are hot-zone rectangles. When there is no map, two empty
 * placeholders keep the later indices fixed. InitHotZone appends the zones, scaled from 1920x1080
 * coordinates. Pressing the map input again closes the screen through OnCancel.
 */
namespace Evnelio {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;


    internal class MapScreen : MenuScreen {

        #region Fields
        protected GameplayScreen.GameLevel m_currentLevel;
        #endregion


        #region Constructors
        public MapScreen() : base("") {
            IsPopup = true;

            // Without a running game, COUNT stands for no level, which skips the map, the marker
            // and the hot zones.
            if (Global.Game != null) {
                m_currentLevel = Global.Game.gameLevel;
            }
            else {
                m_currentLevel = GameplayScreen.GameLevel.COUNT;
            }

            m_hasBackButton = true;
        }
        #endregion




        public override void LoadContent() {
            base.LoadContent();
            
            Viewport view = ScreenManager.GraphicsDevice.Viewport;
            int screenHeight = view.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            
            int height = (int)(screenHeight * 0.159f);
            int width = (int)(screenWidth * 0.095f);
            
            // Font scale follows screen width against 1920: a width of 1280 gives 1280/1920*0.6 =
            // 0.4.
            float fontScale = screenWidth;
            fontScale /= 1920.0f;
            Color fontColour = new Color(255,211,0);
            fontScale *= 0.6f;

            //background box
            Texture2D backBox = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Base/Base");
            // The backdrop covers 80% of each dimension; MenuItem takes height before width.
            height = (int)(screenHeight * 0.8f);
            width = (int)(screenWidth * 0.8f);
            MenuItem back = new MenuItem("", backBox, height, width, fontScale, Color.White);

            // An offset of 10.2% on each axis roughly centres the 80% backdrop.
            back.NewPosition(new Vector2(screenWidth * 0.102f, screenHeight * 0.102f));
            m_menuItems.Add(back);

            // Arena and the no-level case get no map or marker.
            if ((m_currentLevel != GameplayScreen.GameLevel.COUNT) && (m_currentLevel != GameplayScreen.GameLevel.ARENA)) {
                
                //load the appropriate map
                MenuItem mapItem;
                if (m_currentLevel == GameplayScreen.GameLevel.NECRO) {
                    height = (int)(screenHeight * 0.391f);
                    width = (int)(screenWidth * 0.357f);
                    Texture2D map = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/MapNecro");
                    mapItem = new MenuItem("", map, height, width, fontScale, Color.White);
                    mapItem.DrawAfterEntries = true;
                    mapItem.NewPosition(new Vector2(screenWidth * 0.180f, screenHeight * 0.311f));
                }
                else if (m_currentLevel == GameplayScreen.GameLevel.CASTLE) {
                    height = (int)(screenHeight * 0.365f);
                    width = (int)(screenWidth * 0.289f);
                    Texture2D map = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/MapCas");
                    mapItem = new MenuItem("", map, height, width, fontScale, Color.White);
                    mapItem.DrawAfterEntries = true;
                    mapItem.NewPosition(new Vector2(screenWidth * 0.194f, screenHeight * 0.313f));
                }
                else {
                    // Any level other than Necro and Castle uses the Mine map.
                    height = (int)(screenHeight * 0.594f);
                    width = (int)(screenWidth * 0.341f);
                    Texture2D map = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/MapMine");
                    mapItem = new MenuItem("", map, height, width, fontScale, Color.White);
                    mapItem.DrawAfterEntries = true;
                    mapItem.NewPosition(new Vector2(screenWidth * 0.196f, screenHeight * 0.201f));
                }


                //create player pulse
                Texture2D pulse = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/MapPlayer");
                // The marker is added before the map, so it takes index 1 and the map later takes
                // index 2.
                m_menuItems.Add(new MenuItem("", pulse, (int)(screenHeight * 0.0245f), (int)(screenWidth * 0.0135f), 1.0f, Color.Black));
                int[] chunks = Global.Game.Level.PlayerChunk;

                
                // The marker starts at the map's top-left plus a small per-level correction given
                // in screen fractions.
                Vector2 newPos = mapItem.Position;

                if (Global.IsWideScreen) {
                    if (m_currentLevel == GameplayScreen.GameLevel.NECRO) {
                        newPos += new Vector2(screenWidth * -0.005f, screenHeight * -0.002f);
                    }
                    else if (m_currentLevel == GameplayScreen.GameLevel.CASTLE) {
                        newPos += new Vector2(screenWidth * -0.004f, screenHeight * -0.003f);
                    }
                    else if (m_currentLevel == GameplayScreen.GameLevel.MINE) {
                        newPos += new Vector2(screenWidth * -0.007f, screenHeight * -0.015f);
                    }
                    
                    // Here the horizontal step uses screen height and the vertical step uses
                    // width: 1920x1080 gives 27 px across and 26.88 px down per chunk.
                    m_menuItems[1].NewPosition(newPos + new Vector2(screenHeight * 0.025f * chunks[0], screenWidth * 0.014f * chunks[1]));
                }
                else {
                    if (m_currentLevel == GameplayScreen.GameLevel.NECRO) {
                        newPos += new Vector2(screenWidth * -0.002f, screenHeight * -0.002f);
                    }
                    else if (m_currentLevel == GameplayScreen.GameLevel.CASTLE) {
                        newPos += new Vector2(screenWidth * -0.004f, screenHeight * -0.003f);
                    }
                    else if (m_currentLevel == GameplayScreen.GameLevel.MINE) {
                        newPos += new Vector2(screenWidth * -0.007f, screenHeight * -0.015f);
                    }
                    
                    // Here x steps by 1.4% of width and y by 2.5% of height: 640x480 gives 8.96 px
                    // and 12 px per chunk.
                    m_menuItems[1].NewPosition(newPos + new Vector2(screenWidth * 0.014f * chunks[0], screenHeight * 0.025f * chunks[1]));
                }
                
                m_menuItems[1].DrawAfterEntries = true;
                // The map is added last, so it takes index 2, which the hot-zone call below reads.
                m_menuItems.Add(mapItem);
            }
            else {
                // Two empty items stand in for the marker and the map, so the items below still
                // land at indices 3 to 6.
                m_menuItems.Add(new MenuItem("", null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), fontScale, Color.Black));//Void
                m_menuItems.Add(new MenuItem("", null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), fontScale, Color.Black));//Void
            }


            //quest title
            m_menuItems.Add(new MenuItem((Global.QuestManager.TrackedQuestID != -Vector2.One) ? Global.QuestManager.TrackedQuest.Name : "",
                                         null,
                                         (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), fontScale * 1.2f, Color.Black));

            // A TrackedQuestID of -Vector2.One means no tracked quest, which gives an empty title.
            m_menuItems[3].NewPosition(new Vector2(screenWidth * 0.540f, screenHeight * 0.296f));
            m_menuItems[3].TextCentered = false;

            if (m_currentLevel == GameplayScreen.GameLevel.ARENA) {
                // Arena shows no quest title even when a quest is tracked.
                m_menuItems[3].NewText("");
            }


            //legend
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/MapMenuLegend"), (int)(screenHeight * 0.215f), (int)(screenWidth * 0.048f), fontScale, Color.Black));
            m_menuItems[4].NewPosition(new Vector2(screenWidth * 0.577f, screenHeight * 0.538f));


            // Localised strings 98 and 99 sit beside the legend, at indices 5 and 6.
            m_menuItems.Add(new MenuItem(LanguageXML.Strings[98], null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), fontScale, Color.Black));
            m_menuItems[5].NewPosition(new Vector2(screenWidth * 0.639f, screenHeight * 0.559f));
            m_menuItems[5].TextCentered = false;


            m_menuItems.Add(new MenuItem(LanguageXML.Strings[99], null, (int)(screenHeight * 0.03f), (int)(screenWidth * 0.03f), fontScale, Color.Black));
            m_menuItems[6].NewPosition(new Vector2(screenWidth * 0.639f, screenHeight * 0.695f));
            m_menuItems[6].TextCentered = false;



            // With no quest tracked there are no hot zones to show.
            if ((m_currentLevel != GameplayScreen.GameLevel.COUNT) && (m_currentLevel != GameplayScreen.GameLevel.ARENA)
                && (Global.QuestManager.TrackedQuestID != -Vector2.One)) {
                // Index 2 is the map, so the zones are placed relative to its top-left.
                InitHotZone(m_menuItems[2].Position, width, height);
            }
            
        }


        /// <summary>
        /// Each Vector4 is a zone in 1920x1080 pixels: X and Y are the offset from _pos, Z is the
        /// width and W the height, all scaled to the real screen and truncated. On 1280x720, a zone
        /// (100, 50, 40, 20) becomes a 26 by 13 rectangle at _pos plus (66, 33).
        /// </summary>
        protected void InitHotZone(Vector2 _pos, int _width, int _height) {
            
            Viewport view = ScreenManager.GraphicsDevice.Viewport;
            int screenHeight = view.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;

            Texture2D pixelTexture = ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/RedSquare");



            // Needs a tracked quest; the Necropolis zones are the default for any level other than
            // Castle or Mine.
            Vector4[] hotZones = Global.QuestManager.TrackedQuest.HotZoneNec;

            if (m_currentLevel == GameplayScreen.GameLevel.CASTLE) {
                hotZones = Global.QuestManager.TrackedQuest.HotZoneCas;
            }
            else if (m_currentLevel == GameplayScreen.GameLevel.MINE) {
                hotZones = Global.QuestManager.TrackedQuest.HotZoneMin;
            }

            // Zones are appended from index 7 on, after the fixed items.
            for (int i = 0; i < hotZones.Length; i++) {
                m_menuItems.Add(new MenuItem("", pixelTexture, (int)(screenHeight * (hotZones[i].W / 1080.0f)), (int)(screenWidth * (hotZones[i].Z / 1920.0f)), 1.0f, Color.Black));
                m_menuItems[m_menuItems.Count - 1].NewPosition(new Vector2((int)(screenWidth * (hotZones[i].X / 1920.0f)) + _pos.X, (int)(screenHeight * (hotZones[i].Y / 1080.0f)) + _pos.Y));
            }
        }



        public override void HandleInput(InputState input) {
            base.HandleInput(input);

            if (input.IsMap(ControllingPlayer)) {
                // Uses player one when no player controls the screen.
                OnCancel(ControllingPlayer.HasValue ? ControllingPlayer.Value : PlayerIndex.One);
            }
        }



        #region Items
        /// <summary>
        /// Names the item indices in the order LoadContent adds them; HOTZONE_START is the index of
        /// the first zone.
        /// </summary>
        protected enum Items {
            WINDOW,
            CURSOR,
            MAP,
            QUEST,
            ICONS,
            CURSOR_TEXT,
            HOTZONE_TEXT,
            HOTZONE_START,
            END
        }
        #endregion
    }
}
