/*
 * Runs one playable level. It loads the level's props, collision, items and enemies from per-level
 * content paths, then updates, draws and tears them down, and it drives the HUD, the arena waves,
 * the quest prompts and the timed return to the village or menu. Loading runs synchronously on the
 * first Draw call through LoadThread. After that, m_doneLoading lets Update, HandleInput and the
 * full Draw run. The screen registers itself in Global.Game and exposes through it the delta time,
 * the shared collider list, the random source and callbacks such as ModDied, HitItem and
 * ObjectiveComplete. Leaving the level goes through ExitGamePlay, which destroys the loaded
 * objects and clears Global.Game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XMLGameLibrary;
using XNAnimation;
using Evnelio.Quests;
using Evnelio.Physics;
using Evnelio.PostProcess;

namespace Evnelio
{
    class GameplayScreen : GameScreen
    {
        protected const float TARGET_DELTA_TIME = 22.2223f;

        /// <summary>
        /// Each value is used as (int)gameLevel to index every per-level path array below, so each
        /// array needs one entry per level in this order; COUNT equals the number of real levels.
        /// </summary>
        public enum GameLevel : int
        {
            NECRO = 0,
            CASTLE,
            MINE,
            ARENA,
            COUNT,
        }

        /// <summary>
        /// Each value is the index of a HUD entry in m_menuItems, so LoadHud must add the entries
        /// in exactly this order. The three ADD_HEALTH values take three consecutive adds, and the
        /// 26 health segments start at HEALTH_START.
        /// </summary>
        protected enum Items : int
        {
            MAIN = 0,
            MAIN_OVER,
            GOLD_TEXT,
            GOLD,
            QUEST,
            OBJECTIVE_COMPLETE,
            MAX_HEALTH_INCREASE,
            DOOR_OPEN,
            DOOR_CLOSED,
            VILLAGE_TIME,

            ADD_HEALTH_1,
            ADD_HEALTH_2,
            ADD_HEALTH_3,
            ADD_HEALTH_GLOW,

            HEALTH_START,

            END,
        }
        
        public GameLevel gameLevel;
        /// <summary>
        /// Set only by the two-argument constructor; ToDeathScreen passes its negation to the
        /// DeathScreen.
        /// </summary>
        protected bool m_fromArmory;

        /// <summary>
        /// Indexed by (int)gameLevel. The arena entry reuses the castle props, just as TexturePaths
        /// reuses the castle texture folder.
        /// </summary>
        public string[] propsPaths = {
            "necro_props",
            "castle_props",
            "mine_props",
            "castle_props",
        };
        public string[] collisionPaths = {
            "Models/Levels/necro_LeveldesignCollision",
            "Models/Levels/castle_LeveldesignCollision",
            "Models/Levels/mine_LeveldesignCollision",
            "Models/Levels/arena_LeveldesignCollision"
        };
        public string[] AIXMLPaths =
        {
            "XML/AI/AINecro",
            "XML/AI/AICastle",
            "XML/AI/AIMine",
            "XML/AI/AIArena"
        };
        public string[] AIQuestXMLPaths =
        {
            "XML/AI/AINecroQuest",
            "XML/AI/AICastleQuest",
            "XML/AI/AIMineQuest",
            "XML/AI/AIArenaQuest"
        };
        public string[] XMLPaths =
        {
            "XML/Necro",
            "XML/Castle",
            "XML/Mine",
            "XML/Arena"
        };
        public string[] AnimXMLPaths =
        {
            "XML/NecroAnim",
            "XML/CastleAnim",
            "XML/MineAnim",
            "XML/ArenaAnim"
        };
        public string[] ItemXMLPaths =
        {
            "XML/NecroItems",
            "XML/CastleItems",
            "XML/MineItems",
            "XML/ArenaItems"
        };
        /// <summary>
        /// Every level reads the same base item table; LoadItems matches each placed item against
        /// it by ItemID.
        /// </summary>
        public string[] BaseItemXMLPaths =
        {
            "XML/ItemsBase",
            "XML/ItemsBase",
            "XML/ItemsBase",
            "XML/ItemsBase"
        };
        public string[] LeverDoorXMLPaths =
        {
            "XML/NecroLeverDoors",
            "XML/CastleLeverDoors",
            "XML/MineLeverDoors",
            "XML/ArenaLeverDoors"
        };
        public string[] TexturePaths =
        {
            "Textures/Necro/",
            "Textures/Castle/",
            "Textures/Mine/",
            "Textures/Castle/",
        };

        /// <summary>
        /// Created on first LoadContent and rooted at "Content", so UnloadContent releases only
        /// this screen's level assets; HUD textures come from the game's shared content manager
        /// instead.
        /// </summary>
        public ContentManager content;

        /// <summary>
        /// Created in LoadThread and exposed through SpriteBatch; DrawHUD uses the ScreenManager's
        /// batch, not this one.
        /// </summary>
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Seconds elapsed in the most recent loaded update; other code reads it through DeltaTime
        /// or Global.Game.deltaTime.
        /// </summary>
        private float deltaTime;
        Matrix world = Matrix.CreateTranslation(0, 0, 0);
        Matrix view = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 90.0f),
        Vector3.Zero, Vector3.Up);
        /// <summary>
        /// Built in LoadThread with a 45 degree field of view and the viewport aspect ratio; Update
        /// multiplies the camera view by it every frame to refresh viewProj and the frustum.
        /// </summary>
        Matrix projection;
        Matrix viewProj;
        BoundingFrustum m_frustum;
        Level m_level;
        Player m_player;
        int m_enemyCount;
        CameraSideScroller m_camera = new CameraSideScroller();
        /// <summary>
        /// Holds the level's base mobs first, then the mobs of the tracked quest; each enemy's ID
        /// is its list position plus one.
        /// </summary>
        List<Enemy> m_enemyList = new List<Enemy>();
        /// <summary>
        /// Each item is given its list position at construction, and HitItem indexes the list with
        /// that number.
        /// </summary>
        List<Item> m_itemList = new List<Item>();
        public Vector2 HalfPixel = Vector2.Zero;
        Random random = new Random();
        List<BasePostProcess> m_postProcesses = new List<BasePostProcess>();
        /// <summary>
        /// Ordered as the player at 0, each enemy i at i + 1, then the level polygons, then the
        /// activated items; enemy IDs and raycast PolygonIDs rely on this order.
        /// </summary>
        List<Physics.Polygon> m_colliderList;
        /// <summary>
        /// Index of the first level polygon in m_colliderList; SlowUpdate toggles only colliders
        /// from here on and leaves the player and enemy polygons alone.
        /// </summary>
        int m_levelFirstColliderID;
        float m_slowUpdateTimer;
        /// <summary>
        /// Distance toggling runs at most every 0.05 seconds, that is about 20 times per second;
        /// any overshoot of the timer is discarded.
        /// </summary>
        float m_slowUpdateTime = 0.05f;
        /// <summary>
        /// Tags passed to RayCast in GetEnemyIDsInRange, so a line of sight from an enemy stops at
        /// the player or at level geometry.
        /// </summary>
        protected string[] m_visionCastBlockers = { "Player", "Level" };
        protected bool m_returningToVillage = false;
        protected bool m_returningToMenu = false;
        protected float m_returnTimer = 0f;
        /// <summary>
        /// Length of the return countdown in seconds; Update exits when the countdown reaches 1, so
        /// about five seconds pass before the exit.
        /// </summary>
        protected float m_returnTime = 6f;

        float m_pauseAlpha;
        /// <summary>
        /// While true, the level, items, player, mobs, camera and fades stop updating; return
        /// timing and the life-extra flash keep running.
        /// </summary>
        bool m_isPaused;
        /// <summary>
        /// While a message box is open, HandleInput keeps the pause instead of clearing it.
        /// </summary>
        bool m_isMessageBox;
        protected List<MenuItem> m_menuItems = new List<MenuItem>();

        //arena variables
        private int m_arenaLevel = 0;
        /// <summary>
        /// Kills in the current arena wave; reset to zero each time a wave other than the last is
        /// cleared.
        /// </summary>
        private int m_arenaMobsKilled = 0;
        /// <summary>
        /// Kills needed to clear each of the ten arena waves, indexed by m_arenaLevel. For example,
        /// 14 kills clear wave 0 and open doors 0 and 1, and then wave 1 needs 7.
        /// </summary>
        private int[] m_arenaMobAmounts = { 14, 7, 6, 8, 7, 5, 3, 2, 9, 1 };

        /// <summary>
        /// Seconds of loaded updates counted up to 1, after which OneSecondAfterStart fires once.
        /// </summary>
        protected float m_afterStart;
        protected bool m_afterStarted = false;

        // animation skip
        bool m_skipAnimMob;

        //sounds
        protected SoundEffect m_sfxObjectiveComplete;

        //flash when getting an extra lvl
        protected int m_lifeExtraFlashState = 0;
        /// <summary>
        /// Rate of the life-extra glow in units per second; at 2 it takes 0.5 seconds to rise to
        /// full and 0.5 seconds to fall.
        /// </summary>
        protected float m_lifeExtraSpeed = 2f;
        /// <summary>
        /// Blend factor from transparent to white for the ADD_HEALTH_GLOW entry, driven by
        /// UpdateFlash.
        /// </summary>
        protected float m_lifeExtraLerp = 0f;

        protected MenuItem m_blackRectangle;
        protected bool m_blackRectangleFadingIn;
        /// <summary>
        /// Starts above 1 so the level opens fully dark; with fading-in off it drops by deltaTime
        /// each unpaused update and clears after 1.2 seconds.
        /// </summary>
        protected float m_blackRectangleAlpha = 1.2f;

        /// <summary>
        /// Count of enabled colliders in the whole list, refreshed by each SlowUpdate pass.
        /// </summary>
        protected int m_enabledColliders;

        /// <summary>
        /// Update resets these counters to zero each loaded frame; NumEnemiesFirstUpdated is reset
        /// only on unpaused frames.
        /// </summary>
        public int NumEnemiesUpdated;
        public int NumEnemiesFirstUpdated;
        public int NumLifeLeversActive;
        public int NumPropsDrawn;
        public int TestedCollisions;

        protected float m_limitFpsTimer = 1f;
        protected float m_limitFpsTime;
        protected float m_lastFrameTime;

        // Loading
        protected bool m_doneLoading = false;
        protected int m_loadingState;
        /// <summary>
        /// Bar created in LoadContent; its full width is stored in m_loadingBarWidth and scaled by
        /// SetLoadingBar.
        /// </summary>
        protected MenuItem m_loadingBar;
        protected float m_loadingBarWidth;

        // arena
        protected bool m_arenaCompletion = false;
        /// <summary>
        /// Makes ArenaEndPopup show its message box only once.
        /// </summary>
        protected bool m_arenaEndPopup = false;
        protected float m_arenaCompletionTimer = 0f;
        /// <summary>
        /// Length of the arena completion sequence in seconds; the fade to black starts after half
        /// of it.
        /// </summary>
        protected float m_arenaCompletionTime = 6f;

        /// <summary>
        /// Counts updates and wraps to 0 when it reaches the game's FPS value.
        /// </summary>
        protected int m_updateCount;

        /// <summary>
        /// Fade pairs for the HUD pop-ups. Update moves each alpha up while its Up flag is set,
        /// clears the flag once the peak is passed, and stops moving the alpha once it drops below
        /// zero.
        /// </summary>
        protected bool m_objCompleteAlphaUp;
        protected float m_objCompleteAlpha;
        protected bool m_maxHealthIncAlphaUp;
        protected float m_maxHealthIncAlpha;
        protected MenuItem m_objectiveCompleteGlow;
        protected float m_objectiveCompleteAlpha;
        protected bool m_objectiveCompleteAlphaUp;
        /// <summary>
        /// Number of doors open at once; the door clock flashes only while it is above zero.
        /// </summary>
        protected int m_doorOpenAmount;
        protected bool m_doorOpenFlashEnabled;
        protected bool m_doorOpenAlphaUp;
        protected float m_doorOpenAlpha;
        protected float m_doorCloseAlpha;
        protected bool m_doorCloseAlphaUp;
        /// <summary>
        /// Last pan and volume worked out by Play2DSound; Play2DInstance uses locals instead.
        /// </summary>
        protected float m_pan;
        protected float m_volume;

        /// <summary>
        /// Registers this screen as Global.Game and stores the level number globally straight away,
        /// before any loading runs.
        /// </summary>
        public GameplayScreen(GameLevel _level)
        {
            gameLevel = _level;
            Global.GameLevel = (int)gameLevel;
            Global.Game = this;
        }

        public GameplayScreen(GameLevel _level, bool _fromArmory)
        {
            gameLevel = _level;
            Global.GameLevel = (int)gameLevel;
            Global.Game = this;
            m_fromArmory = _fromArmory;
        }

        /// <summary>
        /// Prepares only the content manager and the loading bar; the level itself loads later,
        /// when Draw calls LoadThread.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            // The bar is sized from the viewport. At 1920x1080, h = 171 and w = 182, and the scale
            // is 1920 / 1920 * 0.7 = 0.7.
            int h = (int)(screenHeight * 0.159f);
            int w = (int)(screenWidth * 0.095f);
            float size = (float)screenWidth;
            size /= 1920f;
            Color color = new Color(255, 211, 0);
            size *= 0.7f;
            m_loadingBarWidth = w;
            m_loadingBar = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_healthBarSimple"),
                h, 0, size, color);
            m_loadingBar.NewPosition(new Vector2(screenWidth * 0.5f, screenHeight * 0.7f));
            // Starts the bar at 5% of its full width.
            SetLoadingBar(0.05f);

            //update the viewProj changed in level loading
            m_frustum = new BoundingFrustum(viewProj);

            // Hides the cursor for gameplay; Pause, the map and ExitGamePlay show it again.
            ScreenManager.ShowCursor = false;
        }

        /// <summary>
        /// Draw calls this while m_doneLoading is false. It builds the level, player, HUD,
        /// colliders and enemies in a fixed order and reports progress to Global.LoadingScreen. An
        /// existing Global.Player is reused and reinitialised rather than replaced.
        /// </summary>
        protected void LoadThread(int _state, GameTime gameTime)
        {
            m_level = new Level();
            if (Global.Player == null)
            {
                m_player = new Player();
            }
            else
            {
                m_player = Global.Player;
                m_player.Reinit();
            }

            // LoadHud must run after the player exists, because its final UpdateHealthBar call
            // reads the player's health.
            LoadHud();

            Global.LoadingScreen.SetLoadingBar(0.1f);

            m_colliderList = new List<Physics.Polygon>();

            m_level.Initialize();

            ScreenManager.Game.ResetElapsedTime();

            spriteBatch = new SpriteBatch(ScreenManager.GraphicsDevice);

            projection = Matrix.CreatePerspectiveFieldOfView(
            MathHelper.ToRadians(45.0f), ScreenManager.GraphicsDevice.Viewport.AspectRatio,
            0.5f, 2000.0f);

            Global.LoadingScreen.SetLoadingBar(0.2f);

            // Props model chosen by level index; for the arena this is the castle props.
            Model props = content.Load<Model>(propsPaths[(int)gameLevel]);

            m_level.LoadModel(props);

            Global.LoadingScreen.SetLoadingBar(0.45f);

            m_level.LoadCollider(content.Load<Model>(collisionPaths[(int)gameLevel]));

            Global.LoadingScreen.SetLoadingBar(0.55f);

            // Items load before mobs because LoadItems may clear the objectives' Display flags,
            // while LoadMobs only sets them; the reverse order would hide objectives that quest
            // mobs enabled.
            LoadItems();

            Global.LoadingScreen.SetLoadingBar(0.65f);

            LoadMobs();

            Global.LoadingScreen.SetLoadingBar(0.75f);

            Global.QuestManager.UpdateBounty(0);

            // Captured after the quest mobs are added; Draw and GetEnemyIDsInRange walk only the
            // first m_enemyCount enemies.
            m_enemyCount = m_enemyList.Count;

            // The player polygon goes first, so it sits at index 0 and each enemy i lands at i +
            // 1, matching its ID.
            m_colliderList.Add(m_player.Polygon);

            for (int i = 0; i < m_enemyList.Count; i++)
            {
                m_colliderList.Add(m_enemyList[i].Polygon);
            }
            // Marks where static colliders begin; everything from here on is subject to distance
            // toggling in SlowUpdate.
            m_levelFirstColliderID = m_colliderList.Count;
            for (int i = 0; i < m_level.Polygons.Count; i++)
            {
                m_colliderList.Add(m_level.Polygons[i]);
            }
            // Only items whose polygon tag is "ActivatedItem" become colliders; they are appended
            // in reverse list order.
            for (int i = m_itemList.Count - 1; i >= 0; --i)
            {
                if (m_itemList[i].Polygon.Tag == "ActivatedItem")
                {
                    m_colliderList.Add(m_itemList[i].Polygon);
                }
            }

            m_sfxObjectiveComplete = content.Load<SoundEffect>("Audio/Sounds/sfx_objective_complete");

            Global.LoadingScreen.SetLoadingBar(0.8f);

            // Runs one mob update with the draw call's game time before the level is marked
            // loaded.
            UpdateMobs(gameTime);

            Global.LoadingScreen.SetLoadingBar(0.9f);

            m_doneLoading = true;

            // Resets elapsed time again so the first real update does not take the whole load
            // duration as its frame time.
            ScreenManager.Game.ResetElapsedTime();

            Global.LoadingScreen.SetLoadingBar(1);
        }

        /// <summary>
        /// Releases every asset loaded through this screen's content manager.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Destroys the level, each item and each enemy, then disposes the objective sound;
        /// ExitGamePlay reaches this through Global.Game.
        /// </summary>
        public void Destroy()
        {
            m_level.Destroy();
            for (int i = m_itemList.Count - 1; i >= 0; --i)
            {
                m_itemList[i].Destroy();
            }
            for (int i = m_enemyList.Count - 1; i >= 0; --i)
            {
                m_enemyList[i].Destroy();
            }
            m_sfxObjectiveComplete.Dispose();
        }

        /// <summary>
        /// Builds the base enemies from the level's AI table, then appends the tracked quest's
        /// mobs. The base pass writes to m_enemyList[i], so the list must be empty on entry.
        /// </summary>
        public void LoadMobs()
        {
            XMLGameLibrary.AIInfo[] l_AISs = content.Load<XMLGameLibrary.AIInfo[]>(AIXMLPaths[(int)gameLevel]);
            for (int i = 0; i < l_AISs.Length; i++)
            {
                // An entry whose CopyOf is -1 defines its own data. Otherwise CopyOf names the
                // entry whose type, model and stats are used, while spawn point and waypoints
                // still come from this entry. For example, entry 5 with CopyOf 2 spawns as entry
                // 2's kind at entry 5's position.
                int l_copyOfID = i;
                if (l_AISs[i].CopyOf != -1)
                {
                    l_copyOfID = l_AISs[i].CopyOf;
                }
                // Type must be one of the four names below; the indexed writes that follow assume
                // exactly one enemy is added per entry.
                switch (l_AISs[l_copyOfID].Type)
                {
                    case "Troglodyte":
                        m_enemyList.Add(new Troglodyte());
                        break;
                    case "Chewter":
                        m_enemyList.Add(new Chewter());
                        break;
                    case "FluffyFly":
                        m_enemyList.Add(new FluffyFly());
                        break;
                    case "Manticore":
                        m_enemyList.Add(new Manticore());
                        break;
                }
                if (l_AISs[i].CopyOf == -1)
                {
                    // A first definition loads model and texture from content and stores the asset
                    // name on the texture, so later copies carry it along.
                    m_enemyList[i].LoadModel(content.Load<SkinnedModel>(l_AISs[l_copyOfID].Model));
                    m_enemyList[i].LoadTexture(content.Load<Texture2D>(l_AISs[l_copyOfID].Texture));
                    m_enemyList[i].Texture.Name = l_AISs[l_copyOfID].Texture;
                }
                else
                {
                    // Copies share the model and texture objects of enemy CopyOf, so that entry
                    // must come earlier in the table.
                    m_enemyList[i].LoadModel(m_enemyList[l_AISs[i].CopyOf].Model);
                    m_enemyList[i].LoadTexture(m_enemyList[l_AISs[i].CopyOf].Texture);
                    m_enemyList[i].Texture.Name = (m_enemyList[l_AISs[i].CopyOf].Texture.Name);
                }
                m_enemyList[i].LoadPath(l_AISs[i].SpawnPosition, l_AISs[i].Waypoints);
                m_enemyList[i].PolygonPoints = l_AISs[l_copyOfID].Collider;
                // IDs start at 1 so each one equals the enemy's slot in m_colliderList.
                m_enemyList[i].ID = i + 1;
                m_enemyList[i].Bounty = l_AISs[l_copyOfID].Bounty;
                m_enemyList[i].MobID = l_AISs[l_copyOfID].MobID;
                m_enemyList[i].Health = l_AISs[l_copyOfID].Health;
                m_enemyList[i].MoveSpeed = l_AISs[l_copyOfID].MoveSpeed;
                m_enemyList[i].Attacks = l_AISs[l_copyOfID].Attacks;
                m_enemyList[i].Dashes = l_AISs[l_copyOfID].Dashes;
                m_enemyList[i].Shots = l_AISs[l_copyOfID].Shots;
                m_enemyList[i].MoveByes = l_AISs[l_copyOfID].MoveBy;
                m_enemyList[i].Actions = l_AISs[l_copyOfID].Actions;
            }

            //Let's ADD mobs to the current level
            if (Global.QuestManager.TrackedQuestID != -Vector2.One)
            {
                // Quest mob table, loaded only when a quest is tracked; a TrackedQuestID of
                // -Vector2.One means none is tracked.
                AIInfoQuest[] l_AIQs = content.Load<AIInfoQuest[]>(AIQuestXMLPaths[(int)gameLevel]);
                Objective[] l_objectives = Global.QuestManager.TrackedQuest.Objectives;
                // Base index for the quest copies' CopyOf lookup below: the first quest mob's slot.
                int l_currentEnemyCount = m_enemyList.Count;
                int l_count = 0;
                for (int i = 0; i < l_AIQs.Length; i++)
                {
                    // Only entries whose QuestID matches the tracked quest are spawned; the rest
                    // are ignored.
                    if (l_AIQs[i].QuestID == Global.QuestManager.TrackedQuestID)
                    {
                        int l_copyOfID = i;
                        if (l_AIQs[i].CopyOf != -1)
                        {
                            l_copyOfID = l_AIQs[i].CopyOf;
                        }
                        // Any objective that lists this mob's MobID among its targets is flagged
                        // for display.
                        for (int j = 0; j < l_objectives.Length; j++)
                        {
                            for (int k = 0; k < l_objectives[j].TargetIDs.Length; k++)
                            {
                                if (l_AIQs[i].MobID == l_objectives[j].TargetIDs[k])
                                {
                                    l_objectives[j].Display = true;
                                }
                            }
                        }
                        switch (l_AIQs[l_copyOfID].Type)
                        {
                            case "Troglodyte":
                                m_enemyList.Add(new Troglodyte());
                                break;
                            case "Chewter":
                                m_enemyList.Add(new Chewter());
                                break;
                            case "FluffyFly":
                                m_enemyList.Add(new FluffyFly());
                                break;
                            case "Manticore":
                                m_enemyList.Add(new Manticore());
                                break;
                        }
                        // Slot of the enemy just added; the lines below fill it in.
                        l_count = m_enemyList.Count - 1;
                        if (l_AIQs[i].CopyOf == -1)
                        {
                            m_enemyList[l_count].LoadModel(content.Load<SkinnedModel>(l_AIQs[l_copyOfID].Model));
                            m_enemyList[l_count].LoadTexture(content.Load<Texture2D>(l_AIQs[l_copyOfID].Texture));
                        }
                        else
                        {
                            // A quest copy resolves CopyOf relative to the first quest enemy's
                            // slot, not to the start of the list.
                            m_enemyList[l_count].LoadModel(m_enemyList[l_currentEnemyCount + l_AIQs[i].CopyOf].Model);
                            m_enemyList[l_count].LoadTexture(m_enemyList[l_currentEnemyCount + l_AIQs[i].CopyOf].Texture);
                        }
                        m_enemyList[l_count].LoadPath(l_AIQs[i].SpawnPosition, l_AIQs[i].Waypoints);
                        m_enemyList[l_count].PolygonPoints = l_AIQs[l_copyOfID].Collider;
                        // The ID follows the list slot plus one, exactly as for base mobs.
                        m_enemyList[l_count].ID = l_count + 1;
                        m_enemyList[l_count].Bounty = l_AIQs[l_copyOfID].Bounty;
                        m_enemyList[l_count].MobID = l_AIQs[l_copyOfID].MobID;
                        m_enemyList[l_count].Health = l_AIQs[l_copyOfID].Health;
                        m_enemyList[l_count].MoveSpeed = l_AIQs[l_copyOfID].MoveSpeed;
                        m_enemyList[l_count].Attacks = l_AIQs[l_copyOfID].Attacks;
                        m_enemyList[l_count].Dashes = l_AIQs[l_copyOfID].Dashes;
                        m_enemyList[l_count].Shots = l_AIQs[l_copyOfID].Shots;
                        m_enemyList[l_count].MoveByes = l_AIQs[l_copyOfID].MoveBy;
                        m_enemyList[l_count].Actions = l_AIQs[l_copyOfID].Actions;
                        // Marks the enemy as belonging to the tracked quest.
                        m_enemyList[l_count].IsQuestMob = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only with a tracked quest. It flattens the objectives' target IDs into parallel
        /// arrays of target ID and objective index, then checks each placed item against its base
        /// definition. An objective target spawns in DURING state; otherwise, if the base allows
        /// it, the item spawns in BEFORE state; otherwise nothing is spawned.
        /// </summary>
        public void LoadItems()
        {
            int l_targetCount = 0;
            if (Global.QuestManager.TrackedQuestID != -Vector2.One)
            {
                Objective[] l_objectives = Global.QuestManager.TrackedQuest.Objectives;
                // For example, objectives with 2 and 1 targets give l_targetCount = 3, and the
                // arrays are filled starting from the last objective.
                for (int i = l_objectives.Length - 1; i >= 0; --i)
                {
                    l_targetCount += l_objectives[i].TargetIDs.Length;
                }
                int[] l_targetIDs = new int[l_targetCount];
                int[] l_objectiveIDs = new int[l_targetCount];
                int count = 0;
                for (int i = l_objectives.Length - 1; i >= 0; --i)
                {
                    for (int j = l_objectives[i].TargetIDs.Length - 1; j >= 0; --j)
                    {
                        l_targetIDs[count] = l_objectives[i].TargetIDs[j];
                        l_objectiveIDs[count] = i;
                        count++;
                    }
                    // When TrackedQuestID.X is not zero, every Display flag is cleared here;
                    // matches found below and in LoadMobs set them again.
                    if (Global.QuestManager.TrackedQuestID.X != 0)
                    {
                        l_objectives[i].Display = false;
                    }
                }

                XMLGameLibrary.XMLItemBase[] l_baseItems = content.Load<XMLGameLibrary.XMLItemBase[]>(BaseItemXMLPaths[(int)gameLevel]);
                XMLGameLibrary.XMLItem[] l_items = content.Load<XMLGameLibrary.XMLItem[]>(ItemXMLPaths[(int)gameLevel]);

                bool l_added = false;
                for (int i = l_items.Length - 1; i >= 0; --i)
                {
                    l_added = false;
                    for (int j = l_baseItems.Length - 1; j >= 0; --j)
                    {
                        if (l_items[i].ItemID == l_baseItems[j].ItemID)
                        {
                            for (int k = l_targetIDs.Length - 1; k >= 0; --k)
                            {
                                if (l_items[i].ItemID == l_targetIDs[k])
                                {
                                    // The last argument equals the new item's list position, which
                                    // HitItem later uses as its index.
                                    m_itemList.Add(new Item(l_baseItems[j], ItemPart.ItemPartState.DURING, l_items[i].Transform, m_itemList.Count));
                                    l_added = true;
                                    // The objective that owns the matched target is flagged for
                                    // display.
                                    l_objectives[l_objectiveIDs[k]].Display = true;
                                    // Setting k to 0 ends the target search after the first match,
                                    // so each placement spawns at most one item.
                                    k = 0;
                                }
                            }

                            if (!l_added && l_baseItems[j].EnabledBeforeQuest)
                            {
                                m_itemList.Add(new Item(l_baseItems[j], ItemPart.ItemPartState.BEFORE, l_items[i].Transform, m_itemList.Count));
                                l_added = true;
                            }
                            // Setting j to 0 stops the base search at the first base item with a
                            // matching ItemID.
                            j = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds HUD entries to m_menuItems in the order of the Items enum, placed as fractions of
        /// the viewport. The text scale is width / 1920 * 0.55; for example, at 1280 wide it is
        /// about 0.367.
        /// </summary>
        public void LoadHud()
        {
            int screenHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            int screenWidth = ScreenManager.GraphicsDevice.Viewport.Width;
            float size = (float)screenWidth;
            size /= 1920f;
            Color color = new Color(255, 211, 0);
            size *= 0.55f;

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_main"),
            (int)(screenHeight * 0.19f * 1), (int)(screenWidth * 0.44f * 1), 1, Color.Black));
            m_menuItems[(int)Items.MAIN].NewPosition(new Vector2(screenWidth * 0.036f, screenHeight * 0.759f));

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_mainOver"),
            (int)(screenHeight * 0.19f), (int)(screenWidth * 0.44f), 1, Color.Black));
            m_menuItems[(int)Items.MAIN_OVER].NewPosition(new Vector2(screenWidth * 0.043f, screenHeight * 0.768f));
            m_menuItems[(int)Items.MAIN_OVER].DrawAfterEntries = true;

            // Created with a localized label, but the text is cleared right away, so this entry
            // shows no text.
            m_menuItems.Add(new MenuItem(LanguageXML.Strings[100], null,
            (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size, color));
            m_menuItems[(int)Items.GOLD_TEXT].NewPosition(new Vector2(screenWidth * 0.112f, screenHeight * 0.864f));
            m_menuItems[(int)Items.GOLD_TEXT].NewText("");

            m_menuItems.Add(new MenuItem("9999", null,
            (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size, color));
            m_menuItems[(int)Items.GOLD].NewPosition(new Vector2(screenWidth * 0.157f, screenHeight * 0.864f));

            // The quest line shows the tracked quest outside the arena, with 1.3 times larger text
            // in low resolution; the arena gets an empty line so the QUEST index still lines up.
            if (gameLevel != GameLevel.ARENA)
            {
                if (!Global.IsLowRez)
                {
                    m_menuItems.Add(new MenuItem(Global.QuestManager.DisplayTracked(), null,
                    (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size, color));

                }
                else
                {
                    m_menuItems.Add(new MenuItem(Global.QuestManager.DisplayTracked(), null,
                    (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size * 1.3f, color));
                }

            }
            else
            {
                m_menuItems.Add(new MenuItem("", null,
                (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size, color));
            }
            m_menuItems[(int)Items.QUEST].NewPosition(new Vector2(screenWidth * 0.2f, screenHeight * 0.859f));

            // Language 0 takes the default texture; any other language takes the "Fra" variant.
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>(LanguageXML.LanguageID == 0 ? "Textures/Menus/ObjectiveComplete" : "Textures/Menus/ObjectiveCompleteFra"),
            (int)(screenHeight * 0.436f * 0.75f), (int)(screenWidth * 0.255f * 0.75f), size, Color.Transparent));
            m_menuItems[(int)Items.OBJECTIVE_COMPLETE].NewPosition(new Vector2(screenWidth * 0.5f, screenHeight * 0.85f));
            m_menuItems[(int)Items.OBJECTIVE_COMPLETE].CenterOrigin();
            m_menuItems[(int)Items.OBJECTIVE_COMPLETE].ImageUseColor = true;

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>(LanguageXML.LanguageID == 0 ? "Textures/Menus/HealthIncreased" : "Textures/Menus/HealthIncreasedFra"),
            (int)(screenHeight * 0.436f * 0.75f), (int)(screenWidth * 0.255f * 0.75f), size, Color.Transparent));
            m_menuItems[(int)Items.MAX_HEALTH_INCREASE].NewPosition(new Vector2(screenWidth * 0.5f, screenHeight * 0.17f));
            m_menuItems[(int)Items.MAX_HEALTH_INCREASE].CenterOrigin();
            m_menuItems[(int)Items.MAX_HEALTH_INCREASE].ImageUseColor = true;

            // The glow is kept outside m_menuItems, so the HUD loops skip it; DrawHUD draws it
            // separately with additive blending at m_objectiveCompleteAlpha.
            m_objectiveCompleteGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>(
                "Textures/Menus/ObjectiveCompleteGlow"),
                (int)(screenHeight * 0.436f * 0.75f * 1.2f), (int)(screenWidth * 0.255f * 0.75f * 1.2f), 1, Color.White);
            m_objectiveCompleteGlow.CenterOrigin();
            m_objectiveCompleteGlow.NewPosition(m_menuItems[(int)Items.OBJECTIVE_COMPLETE].Position);

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ClockOpen"),
            (int)(screenHeight * 0.341f * 0.5f), (int)(screenWidth * 0.156f * 0.5f), size, Color.Transparent));
            m_menuItems[(int)Items.DOOR_OPEN].NewPosition(new Vector2(screenWidth * 0.8f, screenHeight * 0.8f));
            m_menuItems[(int)Items.DOOR_OPEN].CenterOrigin();
            m_menuItems[(int)Items.DOOR_OPEN].ImageUseColor = true;

            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ClockClose"),
            (int)(screenHeight * 0.341f * 0.5f), (int)(screenWidth * 0.156f * 0.5f), size, Color.Transparent));
            m_menuItems[(int)Items.DOOR_CLOSED].NewPosition(new Vector2(screenWidth * 0.8f, screenHeight * 0.8f));
            m_menuItems[(int)Items.DOOR_CLOSED].CenterOrigin();
            m_menuItems[(int)Items.DOOR_CLOSED].ImageUseColor = true;

            m_menuItems.Add(new MenuItem("", null,
            (int)(screenHeight * 0.039f), (int)(screenWidth * 0.03f), size * 2.5f, color));
            m_menuItems[(int)Items.VILLAGE_TIME].NewPosition(new Vector2(screenWidth * 0.5f, screenHeight * 0.2f));

            // Extra HP
            int extraHpHeight = (int)(screenHeight * 0.033f * 0.9f);
            int extraHpWidth = (int)(screenWidth * 0.009f * 0.9f);
            Vector2 extraHpStart = new Vector2(screenWidth * 0.088f, screenHeight * 0.802f);
            // These three entries fill ADD_HEALTH_1 to ADD_HEALTH_3 and are twice as wide as a
            // health segment; they are positioned only after the segments exist.
            for (int i = 0; i < 3; i++)
            {
                m_menuItems.Add(new MenuItem("",
                    ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/HudExtra"),
                extraHpHeight, extraHpWidth * 2, size, color));
            }
            m_menuItems.Add(new MenuItem("",
                ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/HudExtraGlow"),
            (int)(screenHeight * 0.04f), (int)(screenWidth * 0.053f), size, color));
            m_menuItems[(int)Items.ADD_HEALTH_GLOW].ImageUseColor = true;

            // HP
            for (int i = 0; i < 26; i++)
            {
                // Each of the 26 health segments uses the same texture and size; UpdateHealthBar
                // decides which are visible.
                m_menuItems.Add(new MenuItem("",
                    ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/hud_healthBarSimple"),
                extraHpHeight, extraHpWidth, 1, Color.Black));
                // The first 20 segments step width * 0.00684 apart; from segment 20 on, an extra
                // width * 0.009 gap is added. At 1920 wide that is about 13.1 px per step and a
                // 17.3 px gap.
                if (i < 20)
                {
                    m_menuItems[(int)Items.HEALTH_START + i].NewPosition(extraHpStart + new Vector2(screenWidth * 0.0076f * 0.9f * i, 0));
                }
                else
                {
                    m_menuItems[(int)Items.HEALTH_START + i].NewPosition(
                        extraHpStart + new Vector2(screenWidth * 0.0076f * 0.9f * i + screenWidth * 0.009f, 0));
                }
            }

            // Each extra marker sits on the first of a two-segment group, at segments 20, 22 and
            // 24.
            m_menuItems[(int)Items.ADD_HEALTH_1].NewPosition(m_menuItems[(int)Items.HEALTH_START + 20].Position);
            m_menuItems[(int)Items.ADD_HEALTH_2].NewPosition(m_menuItems[(int)Items.HEALTH_START + 22].Position);
            m_menuItems[(int)Items.ADD_HEALTH_3].NewPosition(m_menuItems[(int)Items.HEALTH_START + 24].Position);
            m_menuItems[(int)Items.ADD_HEALTH_GLOW].NewPosition(new Vector2(screenWidth * 0.23f, screenHeight * 0.795f));


            int blackScreenHeight = screenHeight;
            int blackScreenWidth = screenWidth;
            // Full-screen overlay drawn over the HUD with m_blackRectangleAlpha for the fades.
            m_blackRectangle = new MenuItem("",
                ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ArmoryDarkness"),
            blackScreenHeight, blackScreenWidth, size, color);



            // Sets the initial segment visibility and gold text from the current player.
            UpdateHealthBar();
            UpdateBountyCounter();
        }

        /// <summary>
        /// Runs after loading. It closes the loading screen, forces a garbage collection, starts
        /// the music, zeroes the bounty in the arena and places the camera.
        /// </summary>
        protected override void LateInit()
        {
            if (Global.LoadingScreen != null)
            {
                Global.LoadingScreen.EndLoading();
            }
            GC.Collect();
            PlayLevelSong(gameLevel);
            if (gameLevel == GameLevel.ARENA)
            {
                Global.QuestManager.Bounty = 0;
                UpdateBountyCounter();
            }
            UpdateQuestText();
            m_camera.Position = new Vector3(0f, 2f, 20f);
        }

        /// <summary>
        /// Called once, one second into the loaded level, to open a tutorial or combo message box
        /// that pauses play until it is answered.
        /// </summary>
        protected void OneSecondAfterStart()
        {
            if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_COMMANDER)
            {
                m_isPaused = true;
                m_isMessageBox = true;
                MessageBoxScreen l_messageBox = new MessageBoxScreen(LanguageXML.Strings[(int)LanguageXML.StringNames.T_KILL_MOBS],
                    false, 2, "Textures/Menus/MessageBoxImages/tutorial2");
                l_messageBox.Accepted += MessageUnPause;
                l_messageBox.Cancelled += MessageUnPause;
                ScreenManager.AddScreen(l_messageBox, ControllingPlayer);
            }
            else if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_CONCLUSION)
            {
                m_isPaused = true;
                m_isMessageBox = true;
                MessageBoxScreen l_messageBox = new MessageBoxScreen(LanguageXML.Strings[(int)LanguageXML.StringNames.T_MAP_HELP],
                    true, 3, "Textures/Menus/MessageBoxImages/tutorial8");
                // Accepting opens the help screen and keeps the game paused; cancelling resumes
                // play.
                l_messageBox.Accepted += MessageOpenTips;
                l_messageBox.Cancelled += MessageUnPause;
                ScreenManager.AddScreen(l_messageBox, ControllingPlayer);
                // Moving progress to MID_GAME means the map help appears only on the first level
                // after the conclusion.
                Global.QuestManager.GameProg = QuestManager.GameProgress.MID_GAME;
            }
            else
            {
                // Opens one message box for each newly unlocked combo; its text index is
                // T_COMBO_NUKE plus the combo index.
                bool[] l_newCombos = m_player.CheckNewCombos();
                for (int i = 0; i < l_newCombos.Length; i++)
                {
                    if (l_newCombos[i])
                    {
                        m_isPaused = true;
                        m_isMessageBox = true;
                        MessageBoxScreen l_messageBox = new MessageBoxScreen(
                            LanguageXML.Strings[(int)LanguageXML.StringNames.T_COMBO_NUKE + i], false, 0, "");
                        l_messageBox.Accepted += MessageUnPause;
                        l_messageBox.Cancelled += MessageUnPause;
                        ScreenManager.AddScreen(l_messageBox, ControllingPlayer);
                    }
                }
            }
        }

        /// <summary>
        /// Once loading is done, updates timing, distance toggling and the camera matrices on every
        /// frame. The world and the fades advance only while unpaused, and the return countdown
        /// runs after them. Even during loading, the screen pauses when the game window loses
        /// activity.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            m_updateCount++;
            if (m_updateCount >= ((EvnelioGame)ScreenManager.Game).FPS)
            {
                m_updateCount = 0;
            }

            if (m_doneLoading)
            {
                deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                NumEnemiesUpdated = 0;
                NumPropsDrawn = 0;
                // Counts up to one second of loaded time and then fires OneSecondAfterStart
                // exactly once.
                if (m_afterStart < 1f)
                {
                    m_afterStart += deltaTime;
                }
                else if (!m_afterStarted)
                {
                    m_afterStarted = true;
                    OneSecondAfterStart();
                }
                m_skipAnimMob = false;

                TestedCollisions = 0;

                // The pause fade moves 1/32 per update, so it takes 32 updates to go fully in or
                // out.
                if (coveredByOtherScreen)
                    m_pauseAlpha = Math.Min(m_pauseAlpha + 1f / 32, 1);
                else
                    m_pauseAlpha = Math.Max(m_pauseAlpha - 1f / 32, 0);

                // Runs even while paused, so collider toggling stays current.
                SlowUpdate();

                // The frustum is updated in place each frame from the new view-projection.
                view = m_camera.GetView();
                viewProj = view * projection;
                m_frustum.Matrix = viewProj;

                // Global.Game is null after ExitGamePlay, which stops the world update once the
                // level has been torn down.
                if (!m_isPaused && Global.Game != null)
                {                    
                    m_level.Update(gameTime);

                    for (int i = m_itemList.Count - 1; i >= 0; --i)
                    {
                        m_itemList[i].Update(gameTime);
                    }

                    // The order is level, items, player, then mobs, and the camera follows last so
                    // it tracks this frame's player position.
                    m_player.Update(gameTime);

                    NumEnemiesFirstUpdated = 0;
                    UpdateMobs(gameTime);
                    
                    m_camera.Update(m_player.Position3d, m_player.FrontPosition3d);

                    // Rises at 3 per second to 15, which takes 5 seconds, then falls back and
                    // stops below 0. Color clamps channels to 1, so the image stays fully opaque
                    // for most of that time. From its zero start with the flag clear, it drops
                    // below 0 on the first frame and stays idle until ObjectiveComplete.
                    if (m_objCompleteAlpha >= 0f)
                    {
                        m_objCompleteAlpha += (m_objCompleteAlphaUp ? deltaTime : -deltaTime) * 3f;
                        m_menuItems[(int)Items.OBJECTIVE_COMPLETE].Color = new Color(new Vector4(m_objCompleteAlpha));
                    }
                    if (m_objCompleteAlpha >= 15f)
                    {
                        m_objCompleteAlphaUp = false;
                    }
                    // The glow rises to 1.2 in 0.4 seconds and falls back in another 0.4.
                    if (m_objectiveCompleteAlpha >= 0f)
                    {
                        m_objectiveCompleteAlpha += (m_objectiveCompleteAlphaUp ? deltaTime : -deltaTime) * 3f;
                    }
                    if (m_objectiveCompleteAlpha >= 1.2f)
                    {
                        m_objectiveCompleteAlphaUp = false;
                    }

                    // The health-increase banner rises at 1 per second to 3 and then fades back
                    // over another 3 seconds.
                    if (m_maxHealthIncAlpha >= 0f)
                    {
                        m_maxHealthIncAlpha += (m_maxHealthIncAlphaUp ? deltaTime : -deltaTime) * 1f;
                        m_menuItems[(int)Items.MAX_HEALTH_INCREASE].Color = new Color(new Vector4(m_maxHealthIncAlpha));
                    }
                    if (m_maxHealthIncAlpha >= 3f)
                    {
                        m_maxHealthIncAlphaUp = false;
                    }

                    // While any door is open, the open-door clock pulses between 0 and 1 at 1.3
                    // per second, about 0.77 seconds each way.
                    if (m_doorOpenFlashEnabled)
                    {
                        m_doorOpenAlpha += (m_doorOpenAlphaUp ? deltaTime : -deltaTime) * 1.3f;
                        if (m_doorOpenAlpha >= 1f)
                        {
                            m_doorOpenAlphaUp = false;
                        }
                        else if (m_doorOpenAlpha <= 0f)
                        {
                            m_doorOpenAlphaUp = true;
                        }

                        m_menuItems[(int)Items.DOOR_OPEN].Color = new Color(new Vector4(m_doorOpenAlpha));
                    }
                    // CloseDoorClock starts this at 0.01 rising; it peaks at 1.5 and then fades
                    // out. Setting it to 0 with the flag clear makes it go idle on the next frame.
                    if (m_doorCloseAlpha >= 0f)
                    {
                        m_doorCloseAlpha += (m_doorCloseAlphaUp ? deltaTime : -deltaTime) * 1f;
                        m_menuItems[(int)Items.DOOR_CLOSED].Color = new Color(new Vector4(m_doorCloseAlpha));
                        if (m_doorCloseAlpha >= 1.5f)
                        {
                            m_doorCloseAlphaUp = false;
                        }
                    }

                    // During arena completion the timer runs for 6 seconds, the fade starts after
                    // 3, and ArenaComplete is called once the timer is full.
                    if (m_arenaCompletion)
                    {
                        if (m_arenaCompletionTimer < m_arenaCompletionTime)
                        {
                            m_arenaCompletionTimer += Global.Game.deltaTime;
                            if (m_arenaCompletionTimer > m_arenaCompletionTime * 0.5f)
                            {
                                StartFadingOut();
                            }
                        }
                        else
                        {
                            ArenaComplete();
                        }
                    }

                    // Fading in raises the overlay alpha toward 1; otherwise it drops toward 0 at
                    // 1 per second.
                    if (m_blackRectangleFadingIn)
                    {
                        if (m_blackRectangleAlpha < 1f)
                        {
                            m_blackRectangleAlpha += deltaTime;
                        }
                    }
                    else
                    {
                        if (m_blackRectangleAlpha > 0f)
                        {
                            m_blackRectangleAlpha -= deltaTime;
                        }
                    }
                }

                // Runs outside the pause check, so the life-extra glow keeps animating while
                // paused.
                UpdateFlash();

                // The countdown runs outside the pause check, but Pause calls CancelReturn, so a
                // pause ends any pending return.
                if (m_returningToVillage || m_returningToMenu)
                {
                    m_returnTimer -= deltaTime;
                    // Shown truncated, so 5.7 seconds displays as "5".
                    m_menuItems[(int)Items.VILLAGE_TIME].NewText(((int)(m_returnTimer)).ToString());

                    // Starting from 6, the fade begins at 2 seconds left and the exit happens at
                    // 1, after about 5 seconds.
                    if (m_returnTimer <= 2f)
                    {
                        StartFadingOut();
                    }
                    if (m_returnTimer <= 1f)
                    {
                        ExitGamePlay();
                        if (m_returningToVillage)
                        {
                            // The village screen receives the level number plus 3; for example,
                            // MINE (2) passes 5.
                            LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                                new VillageScreen((Global.GameLevel + 3)));
                        }
                        else if (m_returningToMenu)
                        {
                            LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                                new MainMenuScreen());
                        }
                    }
                }
                else
                {
                    // Clears the countdown text only when it is not already empty.
                    if (m_menuItems[(int)Items.VILLAGE_TIME].Text != "")
                    {
                        m_menuItems[(int)Items.VILLAGE_TIME].NewText("");
                    }
                }

                // Passes false for coveredByOtherScreen so the base transition logic treats the
                // screen as uncovered.
                base.Update(gameTime, otherScreenHasFocus, false);
            }

            // Pauses when the game window is not active, even before loading has finished.
            if (!ScreenManager.Game.IsActive && !m_isPaused)
            {
                Pause();
            }
        }

        /// <summary>
        /// Clears every enemy polygon's collision bookkeeping before any enemy updates, so checks
        /// made during this pass start clean for all of them.
        /// </summary>
        protected void UpdateMobs(GameTime gameTime)
        {
            for (int i = m_enemyList.Count - 1; i >= 0; --i)
            {
                m_enemyList[i].Polygon.HasBeenChecked = false;
                m_enemyList[i].Polygon.CollidedListCurrent = 0;
            }
            for (int i = 0; i < m_enemyList.Count; i++)
            {
                m_enemyList[i].Update(gameTime);
            }
        }

        /// <summary>
        /// At most every m_slowUpdateTime seconds, enables or disables static colliders by their
        /// distance from the player, then recounts every enabled collider.
        /// </summary>
        protected void SlowUpdate()
        {
            m_slowUpdateTimer += deltaTime;
            if (m_slowUpdateTimer >= m_slowUpdateTime)
            {
                m_slowUpdateTimer = 0f;

                m_enabledColliders = 0;
                for (int i = m_colliderList.Count - 1; i >= m_levelFirstColliderID; --i)
                {
                    Vector2 l_playerPos = m_player.Position;
                    Vector2 l_center = m_colliderList[i].Center;
                    float l_distance;
                    Vector2.DistanceSquared(ref l_playerPos, ref l_center, out l_distance);
                    // The squared distance is compared with DetectDistance * 1.5 as it stands; for
                    // example, a DetectDistance of 100 keeps a collider active within about 12.2
                    // units.
                    bool l_isClose = l_distance < m_colliderList[i].DetectDistance * 1.5f;
                    // Only colliders marked DistanceToggleable change state; the others keep
                    // whatever Enabled value they have.
                    if (m_colliderList[i].Enabled && m_colliderList[i].DistanceToggleable && !l_isClose)
                    {
                        m_colliderList[i].Enabled = false;
                    }
                    else if (!m_colliderList[i].Enabled && m_colliderList[i].DistanceToggleable)
                    {
                        if (l_isClose)
                        {
                            m_colliderList[i].Enabled = true;
                        }
                    }
                }
                for (int i = m_colliderList.Count - 1; i >= 0; --i)
                {
                    if (m_colliderList[i].Enabled)
                    {
                        m_enabledColliders++;
                    }
                }
            }
        }

        /// <summary>
        /// Handles input only after loading. It feeds player input, pauses on the pause button or a
        /// lost gamepad, clears a pause when it is no longer requested, and opens the map.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (m_doneLoading)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                // Look up inputs for the active player profile.
                int playerIndex = (int)(ControllingPlayer.HasValue ?
                    ControllingPlayer.Value : 0);

                KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
                GamePadState gamepadState = input.CurrentGamePadStates[playerIndex];

                if (!m_isPaused && Global.Game != null)
                {
                    m_player.UpdateInput(input);
                }

                // The game pauses either if the user presses the pause button or if a game pad that
                // was connected is unplugged.
                if (input.IsPauseGame(ControllingPlayer) && !m_player.IsDying || !gamepadState.IsConnected && input.GamePadWasConnected[playerIndex])
                {
                    // Reached when pause is pressed while the player is not dying, or when a
                    // previously connected gamepad is gone; && binds tighter than ||, so a
                    // disconnect pauses even during death.
                    Pause();
                }
                else if (m_isPaused && !m_isMessageBox)
                {
                    // Clears the pause on any input pass where pause is not requested and no
                    // message box is open.
                    UnPause();
                }
                // The complete-quest input in the arena sets the wave to 3 and ends the arena; 3
                // is below the ten waves, so it ends without the gold result.
                if (input.IsCompleteQuest(ControllingPlayer) && gameLevel == GameLevel.ARENA)
                {
                    m_arenaLevel = 3;
                    ArenaComplete();
                }

                // Opening the map pauses the game; the next input pass with no message box clears
                // the pause again.
                if (input.IsMap(ControllingPlayer) && !m_player.IsDying)
                {
                    m_isPaused = true;
                    ScreenManager.AddScreen(new MapScreen(), ControllingPlayer);
                    ScreenManager.ShowCursor = true;
                }
            }
        }

        /// <summary>
        /// Runs the life-extra glow state machine: 0 is idle at lerp 0, 1 rises to 1 and switches
        /// to 2, and 2 falls to 0 and switches back to 0.
        /// </summary>
        protected void UpdateFlash()
        {
            if (m_lifeExtraFlashState == 0)
            {
                m_lifeExtraLerp = 0;
            }
            else if (m_lifeExtraFlashState == 1)
            {
                m_lifeExtraLerp += DeltaTime * m_lifeExtraSpeed;
                if (m_lifeExtraLerp >= 1f)
                {
                    m_lifeExtraLerp = 1f;
                    m_lifeExtraFlashState = 2;
                }
            }
            else if (m_lifeExtraFlashState == 2)
            {
                m_lifeExtraLerp -= DeltaTime * m_lifeExtraSpeed;
                if (m_lifeExtraLerp <= 0f)
                {
                    m_lifeExtraLerp = 0f;
                    m_lifeExtraFlashState = 0;
                }
            }

            // Applies the lerp as a blend from transparent to white on the glow entry.
            m_menuItems[(int)Items.ADD_HEALTH_GLOW].Color = Color.Lerp(
                Color.Transparent, Color.White,
                m_lifeExtraLerp);
        }

        /// <summary>
        /// Draws only when the level is loaded, Global.Game is set, no loading screen is active and
        /// the loading rotator is off. While loading is unfinished, it runs LoadThread instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_lateInit && m_doneLoading && m_lateInit && Global.Game != null && Global.LoadingScreen == null
                && !ScreenManager.isLoadingRotator)
            {
                ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

                // Darkens during transitions and pauses; a full pause fade gives alpha halfway
                // between the transition value and 1.
                if (TransitionPosition > 0 || m_pauseAlpha > 0)
                {
                    float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, m_pauseAlpha / 2);

                    ScreenManager.FadeBackBufferToBlack(alpha);
                }
                // Three passes follow: opaque with depth write, alpha-blended with depth read
                // only, and additive, so translucent layers land over solid geometry.
                ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
                ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                m_level.Draw(gameTime);
                for (int i = m_itemList.Count - 1; i >= 0; --i)
                {
                    // Items are drawn only within 25 units of the player or on their first frame.
                    if (Vector2.DistanceSquared(m_itemList[i].Polygon.Center, m_player.Position) < 25 * 25 || m_itemList[i].FirstFrame)
                    {
                        m_itemList[i].Draw();
                    }
                }

                m_player.Draw(gameTime);

                // Enemies are drawn within 28 units in the opaque pass but within 25 in the
                // additive pass, or on their first frame, or while they have live projectiles.
                for (int i = m_enemyCount - 1; i >= 0; --i)
                {
                    if (Vector2.DistanceSquared(m_enemyList[i].Position, m_player.Position) < 28 * 28 || m_enemyList[i].IsFirstFrame || m_enemyList[i].HasActiveProjectiles)
                    {
                        m_enemyList[i].Draw(gameTime);
                    }
                }

                ScreenManager.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                m_level.DrawAlpha();
                for (int i = m_itemList.Count - 1; i >= 0; --i)
                {
                    if (Vector2.DistanceSquared(m_itemList[i].Polygon.Center, m_player.Position) < 25 * 25 || m_itemList[i].FirstFrame)
                    {
                        m_itemList[i].DrawAlpha();
                    }
                }

                m_player.DrawAlpha(gameTime);

                ScreenManager.GraphicsDevice.BlendState = BlendState.Additive;
                m_level.DrawAdditive();
                for (int i = m_itemList.Count - 1; i >= 0; --i)
                {
                    if (Vector2.DistanceSquared(m_itemList[i].Polygon.Center, m_player.Position) < 25 * 25 || m_itemList[i].FirstFrame)
                    {
                        m_itemList[i].DrawAdditive(gameTime);
                    }
                }

                m_player.DrawAdditive(gameTime);

                for (int i = m_enemyCount - 1; i >= 0; --i)
                {
                    if (Vector2.DistanceSquared(m_enemyList[i].Position, m_player.Position) < 25 * 25 || m_enemyList[i].IsFirstFrame || m_enemyList[i].HasActiveProjectiles)
                    {
                        m_enemyList[i].DrawAdditive(gameTime);
                    }
                }

                DrawHUD(gameTime);
            }
            else if (!m_doneLoading)
            {
                LoadThread(0, gameTime);
            }
        }

        /// <summary>
        /// Draws the HUD entries, the black overlay and the objective glow with the ScreenManager's
        /// sprite batch while holding Global.SpritebatchLock.
        /// </summary>
        protected void DrawHUD(GameTime _gameTime)
        {
            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            bool lockSuccess = true;
            // A trial Begin and End pair: SpriteBatch throws if a batch is already open, and in
            // that case the HUD is skipped for this frame.
            try
            {
                spriteBatch.Begin();
                spriteBatch.End();
            }
            catch
            {
                lockSuccess = false;
            }
            if (lockSuccess)
            {
                lock (Global.SpritebatchLock)
                {
                    spriteBatch.Begin();
                    // Entries flagged DrawAfterEntries are drawn first and the rest after them, so
                    // in deferred order the rest appear on top.
                    for (int i = 0; i < m_menuItems.Count; i++)
                    {
                        if (m_menuItems[i].DrawAfterEntries)
                        {
                            m_menuItems[i].Draw(ScreenManager, _gameTime, 1f);
                        }
                    }
                    for (int i = 0; i < m_menuItems.Count; i++)
                    {
                        if (!m_menuItems[i].DrawAfterEntries)
                        {
                            m_menuItems[i].Draw(ScreenManager, _gameTime, 1f);
                        }
                    }

                    // The overlay is drawn after every HUD entry, so a fade covers the HUD too.
                    m_blackRectangle.Draw(ScreenManager, _gameTime, m_blackRectangleAlpha);
                    spriteBatch.End();
                    // The glow is drawn twice in an additive batch, which adds its light twice.
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                    m_objectiveCompleteGlow.Draw(ScreenManager, _gameTime, 1f * m_objectiveCompleteAlpha);
                    m_objectiveCompleteGlow.Draw(ScreenManager, _gameTime, 1f * m_objectiveCompleteAlpha);
                    spriteBatch.End();
                }
            }
        }

        protected void DrawPostProcess(GameTime gameTime)
        {
        }

        // General Helpers
        public float DeltaTime
        {
            get { return deltaTime; }
        }

        public Matrix World
        {
            get { return world; }
        }

        public Matrix View
        {
            get { return view; }
        }

        public Matrix Projection
        {
            get { return projection; }
        }

        public Matrix ViewProj
        {
            get { return viewProj; }
        }

        public BoundingFrustum Frustum
        {
            get { return m_frustum; }
        }

        public List<Physics.Polygon> ColliderList
        {
            get { return m_colliderList; }
        }

        public Player Player
        {
            get { return m_player; }
        }

        public Level Level
        {
            get { return m_level; }
        }

        public Random Random
        {
            get { return random; }
        }

        public bool Paused { get { return m_isPaused; } }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public CameraSideScroller Camera
        {
            get { return m_camera; }
        }

        /// <summary>
        /// True while a return to the village or the menu is counting down.
        /// </summary>
        public bool Returning
        {
            get { return (m_returningToMenu || m_returningToVillage); }
        }

        /// <summary>
        /// Opens the pause menu, with arena mode passed through, and cancels any pending return.
        /// </summary>
        public void Pause()
        {
            ScreenManager.ShowCursor = true;
            ScreenManager.AddScreen(new PauseMenuScreen(gameLevel == GameLevel.ARENA), ControllingPlayer);
            m_isPaused = true;

            CancelReturn();
        }

        /// <summary>
        /// Resets elapsed time so the first update after the pause does not count the paused span.
        /// </summary>
        public void UnPause()
        {
            ScreenManager.ShowCursor = false;
            m_isPaused = false;
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Indexes by list position, whereas an enemy's ID is its position plus one.
        /// </summary>
        public Enemy GetEnemy(int _ID)
        {
            return m_enemyList[_ID];
        }

        /// <summary>
        /// Activates the lever at that index in the level's lever list.
        /// </summary>
        public void HitLever(int _ID, bool _ground)
        {
            m_level.Levers[_ID].Activate(true);
        }

        /// <summary>
        /// The index is the item's list position, as given to the Item constructor in LoadItems.
        /// </summary>
        public void HitItem(int _ID)
        {
            m_itemList[_ID].Activate();
        }

        /// <summary>
        /// Plays at the camera's X, which gives pan 0 and volume Global.SoundVolume.
        /// </summary>
        public void Play2DSound(SoundEffect _sound, float _pitch)
        {
            Play2DSound(_sound, _pitch, new Vector2(m_camera.Position.X, 0));
        }

        public void Play2DSound(SoundEffect _sound, float _pitch, Vector2 _position)
        {
            // Null or disposed sounds are skipped, which covers calls after Destroy has disposed
            // the objective sound.
            if (_sound != null && !_sound.IsDisposed)
            {
                CalculateSoundDir(_position, out m_volume, out m_pan);
                _sound.Play(m_volume, _pitch, m_pan);
            }
        }

        /// <summary>
        /// Same placement math as Play2DSound, applied to a caller-owned instance that is then
        /// started.
        /// </summary>
        public void Play2DInstance(SoundEffectInstance _instance, float _pitch, Vector2 _position)
        {
            float volume;
            float pan;
            CalculateSoundDir(_position, out volume, out pan);
            _instance.Volume = volume;
            _instance.Pitch = _pitch;
            _instance.Pan = pan;
            _instance.Play();
        }

        /// <summary>
        /// NextDouble returns a value in [0, 1), so the result lies in [_min, _max).
        /// </summary>
        public float RandomFloat(float _min, float _max)
        {
            return MathHelper.Lerp(_min, _max, (float)random.NextDouble());
        }

        /// <summary>
        /// Update resets the flag each frame, so within a frame the first call returns true, the
        /// second false, and so on.
        /// </summary>
        public bool SkipMobAnimFrame()
        {
            m_skipAnimMob = !m_skipAnimMob;
            return m_skipAnimMob;
        }

        /// <summary>
        /// Plays the objective sound at a random pitch within ±0.2 if the player is alive and
        /// restarts both objective fades. In the tutorial stage it advances progress and shows a
        /// congratulation message.
        /// </summary>
        public void ObjectiveComplete()
        {
            if (m_player.Alive)
            {
                Play2DSound(m_sfxObjectiveComplete, Global.Game.RandomFloat(-0.2f, 0.2f));
            }
            m_objCompleteAlphaUp = true;
            m_objCompleteAlpha = 0f;

            m_objectiveCompleteAlphaUp = true;
            m_objectiveCompleteAlpha = 0f;

            if (Global.QuestManager.GameProg == QuestManager.GameProgress.AFTER_COMMANDER)
            {
                Global.QuestManager.GameProg = QuestManager.GameProgress.AFTER_KILLS;
                m_isPaused = true;
                m_isMessageBox = true;
                MessageBoxScreen l_messageBox = new MessageBoxScreen(LanguageXML.Strings[(int)LanguageXML.StringNames.T_CONGRATS],
                    false, 2, "Textures/Menus/MessageBoxImages/tutorial3");
                l_messageBox.Accepted += MessageUnPause;
                l_messageBox.Cancelled += MessageUnPause;
                ScreenManager.AddScreen(l_messageBox, ControllingPlayer);
            }
        }

        /// <summary>
        /// Shows one segment per health point and shows an extra marker only while max health has
        /// not passed its threshold.
        /// </summary>
        public void UpdateHealthBar()
        {
            // Updating HP
            for (int i = 0; i < 26; i++)
            {
                // For example, with Health 18, segments 0 to 17 are visible and 18 to 25 are
                // hidden.
                m_menuItems[(int)Items.HEALTH_START + i].Visible = (i + 1 <= m_player.Health);
                
            }

            // With MaxHealth 22, marker 1 is hidden while markers 2 and 3 stay visible.
            m_menuItems[(int)Items.ADD_HEALTH_1].Visible = (m_player.MaxHealth <= 20);
            m_menuItems[(int)Items.ADD_HEALTH_2].Visible = (m_player.MaxHealth <= 22);
            m_menuItems[(int)Items.ADD_HEALTH_3].Visible = (m_player.MaxHealth <= 24);
        }

        /// <summary>
        /// Sets the gold counter's text to an empty string.
        /// </summary>
        public void UpdateBountyCounter()
        {
            m_menuItems[(int)Items.GOLD].NewText("");
        }

        public void UpdateQuestText()
        {
            // Outside the arena the quest line shows the tracked quest; in the arena it is
            // cleared.
            if (gameLevel != GameLevel.ARENA)
            {
                m_menuItems[(int)Items.QUEST].NewText(Global.QuestManager.DisplayTracked());
            }
            else
            {
                m_menuItems[(int)Items.QUEST].NewText("");
            }
        }

        /// <summary>
        /// Returns the IDs, that is the list positions plus one, of living enemies strictly within
        /// _range of _pos. With _cast, an enemy counts only if a ray from it toward _pos first hits
        /// the polygon tagged "Player".
        /// </summary>
        public int[] GetEnemyIDsInRange(Vector2 _pos, float _range, bool _cast)
        {
            List<int> l_IDs = new List<int>();
            for (int i = 0; i < m_enemyCount; ++i)
            {
                // Compares squared distances, so a range of 10 admits enemies up to just under 10
                // units away.
                if (Vector2.DistanceSquared(_pos, m_enemyList[i].Polygon.Center) < _range * _range && m_enemyList[i].Alive)
                {
                    if (_cast)
                    {
                        // The ray runs from the enemy to the position, and only player and level
                        // polygons can block it.
                        RayCastResult l_res = CollisionDetection.RayCast(m_enemyList[i].Polygon.Center, _pos, Global.Game.ColliderList, m_visionCastBlockers);
                        if (l_res.Intersect && Global.Game.ColliderList[l_res.PolygonID].Tag == "Player")
                        {
                            l_IDs.Add(i + 1);
                        }
                    }
                    else
                    {
                        l_IDs.Add(i + 1);
                    }
                }
            }
            return l_IDs.ToArray();
        }

        /// <summary>
        /// Counts arena kills only. When the wave's quota is met, it opens that wave's two doors
        /// and starts the next wave, or starts completion after the last wave.
        /// </summary>
        public void ModDied(int _id)
        {
            if (gameLevel == GameLevel.ARENA)
            {
                m_arenaMobsKilled++;
                // For example, the fourth wave (index 3) needs 8 kills; the eighth kill opens
                // doors 6 and 7.
                if (m_arenaMobsKilled >= m_arenaMobAmounts[m_arenaLevel])
                {
                    if (m_arenaLevel < m_arenaMobAmounts.Length - 1)
                    {
                        m_level.OpenDoor(m_arenaLevel * 2);
                        m_level.OpenDoor((m_arenaLevel * 2) + 1);
                        m_arenaMobsKilled = 0;
                    }
                    else
                    {
                        StartArenaCompletion();
                    }
                    // After the last wave this reaches 10, the array length, which ArenaComplete
                    // and ArenaEndPopup treat as the full clear.
                    m_arenaLevel++;
                }
            }
        }

        /// <summary>
        /// Outside the arena, death always leads to the death screen. In the arena, dying after
        /// three or more waves are cleared ends the arena instead.
        /// </summary>
        public void PlayerDied()
        {
            if (gameLevel != GameLevel.ARENA)
            {
                ToDeathScreen();
            }
            else if (m_arenaLevel > 2)
            {
                ArenaComplete();
            }
            else
            {
                ToDeathScreen();
            }
        }

        public void StartFadingOut()
        {
            m_blackRectangleFadingIn = true;
        }

        public void StopFadingOut()
        {
            m_blackRectangleFadingIn = false;
        }

        /// <summary>
        /// Counts open doors; only the change from 0 to 1 starts the open flash and cuts the close
        /// fade.
        /// </summary>
        public void OpenDoorClock()
        {
            m_doorOpenAmount++;
            if (m_doorOpenAmount == 1)
            {
                m_doorOpenFlashEnabled = true;
                m_doorOpenAlpha = 0;
                m_doorCloseAlpha = 0;
                m_doorOpenAlphaUp = true;
                m_doorCloseAlphaUp = false;
                m_menuItems[(int)Items.DOOR_CLOSED].Color = new Color(new Vector4(m_doorCloseAlpha));
            }
        }

        /// <summary>
        /// Only the change back to 0 stops the open flash, hides the open clock and starts the
        /// close fade.
        /// </summary>
        public void CloseDoorClock()
        {
            m_doorOpenAmount--;
            if (m_doorOpenAmount == 0)
            {
                m_doorOpenFlashEnabled = false;
                m_doorOpenAlpha = 0;
                m_menuItems[(int)Items.DOOR_OPEN].Color = new Color(new Vector4(m_doorOpenAlpha));
                m_doorCloseAlpha = 0.01f;
                m_doorCloseAlphaUp = true;
            }
        }

        /// <summary>
        /// Rolls quest progress back before showing the death screen.
        /// </summary>
        public void ToDeathScreen()
        {
            // reset the quest manager
            ResetQuestManagerToLast();
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new DeathScreen(!m_fromArmory));
        }

        /// <summary>
        /// Raises max health on the player and starts both the glow and the health-increased
        /// banner.
        /// </summary>
        public void LifeContainerActivated()
        {
            m_player.LifeContainerActivated();
            m_lifeExtraFlashState = 1;
            m_maxHealthIncAlpha = 0;
            m_maxHealthIncAlphaUp = true;
        }

        /// <summary>
        /// Starts the 6-second countdown handled in Update and tells the player to play its return.
        /// </summary>
        public void ReturnToVillage()
        {
            m_returningToVillage = true;
            m_returnTimer = m_returnTime;
            m_player.Return();
        }

        public void ReturnToMenu()
        {
            // reset the quest manager
            ResetQuestManagerToLast();
            // As the other ways out of a level do, so that no stale Global.Game stays behind.
            ExitGamePlay();
            // Loads the main menu screen.
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
        }

        /// <summary>
        /// From AFTER_CONCLUSION onward, where a save exists, the saved quest data is reloaded.
        /// Before that, progress resets to the post-commander state with no bounty.
        /// </summary>
        protected void ResetQuestManagerToLast()
        {
            if (Global.QuestManager.GameProg >= QuestManager.GameProgress.AFTER_CONCLUSION)
            {
                Global.QuestManager.LoadData();
            }
            else
            {
                Global.QuestManager.Bounty = 0;
                Global.QuestManager.HardReset();
                Global.QuestManager.GameProg = QuestManager.GameProgress.AFTER_COMMANDER;
            }
        }

        /// <summary>
        /// Notifies the player only if a return was actually pending, then clears both return flags
        /// and stops the fade.
        /// </summary>
        public void CancelReturn()
        {
            if (m_returningToMenu || m_returningToVillage)
            {
                m_player.CancelReturn();
            }
            StopFadingOut();
            m_returningToVillage = false;
            m_returningToMenu = false;
        }

        /// <summary>
        /// Pauses and shows the cursor, then tears the level down through Global.Game only if it is
        /// still set, so a second call does not destroy twice. Uncompleted quest state is reset
        /// either way.
        /// </summary>
        public void ExitGamePlay()
        {
            m_isPaused = true;
            ScreenManager.ShowCursor = true;
            if (Global.Game != null)
            {
                Global.Game.Destroy();
                ExitScreen();
                Global.Game = null;
            }
            Global.QuestManager.ResetUncompleted();
        }

        /// <summary>
        /// Outside the arena, picks one of three songs with equal odds: the level's own theme or
        /// one of two shared level songs. The arena always plays its own song.
        /// </summary>
        protected void PlayLevelSong(GameLevel _level)
        {
            int l_songIndex = Random.Next(3);
            EvnelioGame.Music[] l_songs = new EvnelioGame.Music[3];

            if (_level != GameLevel.ARENA)
            {
                switch (_level)
                {
                    case GameLevel.NECRO:
                        l_songs[0] = EvnelioGame.Music.NECRO;
                        break;
                    case GameLevel.CASTLE:
                        l_songs[0] = EvnelioGame.Music.CASTLE;
                        break;
                    case GameLevel.MINE:
                        l_songs[0] = EvnelioGame.Music.MINE;
                        break;
                }
                l_songs[1] = EvnelioGame.Music.LEVEL1;
                l_songs[2] = EvnelioGame.Music.LEVEL2;
                ((EvnelioGame)ScreenManager.Game).PlaySong(l_songs[l_songIndex]);
            }
            else
            {
                ((EvnelioGame)ScreenManager.Game).PlaySong(EvnelioGame.Music.ARENA);
            }
        }

        protected void CalculateSoundDir(Vector2 _position, out float _volume, out float _pan)
        {
            // Pan grows with horizontal distance from the camera and reaches full at 40 units. For
            // example, a sound 20 units to the left gives pan -0.5 and volume Global.SoundVolume -
            // 0.25.
            _pan = MathHelper.Clamp(MathHelper.Distance(m_camera.Position.X, _position.X) / 40, 0, 1);
            _volume = Global.SoundVolume - _pan * 0.5f;
            // A volume at or below zero is raised to 0.1, so distant sounds stay faintly audible.
            _volume = _volume <= 0f ? 0.1f : _volume;

            if (_position.X < m_camera.Position.X)
            {
                _pan = _pan * -1;
            }
        }

        /// <summary>
        /// Closes the message box state but keeps the game paused while the help screen is open.
        /// </summary>
        protected void MessageOpenTips(object sender, PlayerIndexEventArgs e)
        {
            m_isMessageBox = false;
            m_isPaused = true;
            ScreenManager.AddScreen(new HelpScreen(), ControllingPlayer);
        }

        /// <summary>
        /// Resumes play and lets HandleInput manage the pause again.
        /// </summary>
        protected void MessageUnPause(object sender, PlayerIndexEventArgs e)
        {
            UnPause();
            m_isMessageBox = false;
        }

        /// <summary>
        /// Shows the arena end message once and pauses the game; the text depends on whether all
        /// waves were cleared.
        /// </summary>
        protected void ArenaEndPopup()
        {
            if (!m_arenaEndPopup)
            {
                m_arenaEndPopup = true;
                m_isPaused = true;
                m_isMessageBox = true;
                MessageBoxScreen l_messageBox = new MessageBoxScreen(
                    m_arenaLevel >= m_arenaMobAmounts.Length ? LanguageXML.Strings[(int)LanguageXML.StringNames.END_GOLD_MANT] : LanguageXML.Strings[(int)LanguageXML.StringNames.END_AT_LEAST_3],
                    false, 0, "");
                l_messageBox.Accepted += ArenaEndConfirmed;
                l_messageBox.Cancelled += ArenaEndConfirmed;
                ScreenManager.AddScreen(l_messageBox, ControllingPlayer);
            }
        }

        /// <summary>
        /// Clears the pause directly; m_isMessageBox is left as it is.
        /// </summary>
        protected void ArenaEndConfirmed(object sender, PlayerIndexEventArgs e)
        {
            m_isPaused = false;
        }

        protected void StartArenaCompletion()
        {
            m_arenaCompletion = true;
        }

        /// <summary>
        /// If every wave was cleared, records the gold result and saves options, returning to the
        /// start screen if saving throws. In both cases it loads the arena end screen with that
        /// result.
        /// </summary>
        protected void ArenaComplete()
        {
            if (m_arenaLevel >= m_arenaMobAmounts.Length)
            {
                try
                {
                    Global.QuestManager.DefeatedGoldManticore = true;
                    Global.QuestManager.SaveOptions();
                }
                catch
                {
                    ScreenManager.ReturnToStart();
                }
            }
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new ArenaEndScreen(
                (m_arenaLevel >= m_arenaMobAmounts.Length)));
        }

        /// <summary>
        /// Scales the bar from its full width; for example, 0.05 of 182 gives 9. Re-applying the
        /// position refreshes the item with the new width.
        /// </summary>
        protected void SetLoadingBar(float _multiplier)
        {
            m_loadingBar.Width = (int)(m_loadingBarWidth * _multiplier);
            m_loadingBar.NewPosition(m_loadingBar.Position);
        }
    }
}
