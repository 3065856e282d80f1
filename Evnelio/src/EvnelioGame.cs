/*
 * Sets up the XNA game object and owns its music. The constructor creates the graphics device
 * manager, the screen manager and the quest manager, and registers components. Initialize picks a
 * back-buffer size from the adapter's aspect, and LoadContent warms the content cache with a fixed
 * asset list. Each frame, Update lets components run and, about once a second, checks whether the
 * media player has returned to game control; Draw clears the screen, measures frame rate into
 * Global.DeltaTime and draws components. Music is chosen through the Music enum, whose values
 * index three parallel arrays of paths, titles and authors, and PlaySong either loops one track or
 * starts a non-repeating playlist.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using Evnelio.Quests;

namespace Evnelio
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class EvnelioGame : Game
    {

        /// <summary>
        /// Values are cast straight to array indexes into m_musicPaths, m_musicTitles and
        /// m_musicAuthors, so their order must match those arrays; for example ARENA casts to 7,
        /// the last entry of each.
        /// </summary>
        public enum Music { MENU, VILLAGE, NECRO, CASTLE, MINE, LEVEL1, LEVEL2, ARENA };

        /// <summary>
        /// Loaded once in LoadContent so that later Content.Load calls for the same names, such as
        /// the Manticore's sound effects, are served from the content manager's cache instead of
        /// loading mid-game.
        /// </summary>
        static readonly string[] preloadAssets = 
        {
            "Models/Characters/Swords/obj_swords0",
            "Models/Characters/Swords/obj_swords1",
            "Models/Characters/Swords/obj_swords2",
            "Models/Characters/Swords/obj_swords3",
            "Models/Characters/Swords/obj_swords4",
            "Models/Characters/Swords/obj_swords5",
            "Models/Effects/fx_swordFire",
            
            "Textures/Characters/Swords/tex_sword0",
            "Textures/Characters/Swords/tex_sword1",
            "Textures/Characters/Swords/tex_sword2",
            "Textures/Characters/Swords/tex_sword3",
            "Textures/Characters/Swords/tex_sword4",
            "Textures/Characters/Swords/tex_sword5",
            
            "Textures/Effects/tex_particle_poison1",
            "Textures/Effects/tex_particle_poison2",
            "Textures/Effects/tex_particle_poison3",
            "Textures/Effects/tex_particle_Darkness1",
            "Textures/Effects/tex_particle_Darkness2",
            "Textures/Effects/tex_particle_Darkness3",
            "Textures/Effects/tex_SwordDarkness",
            "Textures/Effects/tex_lensFlareSparkle",
            "Textures/Effects/tex_SwordFire",
            "Textures/Effects/tex_SwordTimeSpell",
            "Textures/Effects/tex_Swordrune",
            
            "Textures/Characters/cha_hero",
            
            "Textures/Characters/cha_fly",
            "Textures/Characters/cha_flyLow",
            "Textures/Characters/cha_flyHigh",
            "Textures/Characters/cha_flyShadow",
            "Textures/Characters/cha_flyPlant",
            
            "Textures/Characters/cha_manticore",
            "Textures/Characters/cha_manticoreLow",
            "Textures/Characters/cha_manticoreHigh",
            "Textures/Characters/cha_manticoreShadow",
            "Textures/Characters/cha_manticorePlant",
            
            "Textures/Characters/cha_shooter",
            "Textures/Characters/cha_shooterLow",
            "Textures/Characters/cha_shooterHigh",
            "Textures/Characters/cha_shooterShadow",
            "Textures/Characters/cha_shooterPlant",
            
            "Textures/Characters/cha_Troglo",
            "Textures/Characters/cha_TrogloLow",
            "Textures/Characters/cha_TrogloHigh",
            "Textures/Characters/cha_TrogloShadow",
            "Textures/Characters/cha_TrogloPlant",
            
            "Textures/Menus/Base/Base",
            "Textures/Menus/Base/BaseArmory",
            "Textures/Menus/Base/BaseHelp",
            "Textures/Menus/Base/BaseHelpPlain",
            "Textures/Menus/Base/BaseLoading",
            "Textures/Menus/Base/BasePause",
            "Textures/Menus/Base/BasePauseSmall",
            "Textures/Menus/Base/BasePopUp",
            "Textures/Menus/Base/BasePowerLog",
            "Textures/Menus/Base/BaseQuestGiver",
            "Textures/Menus/Base/BaseTitle",
            "Textures/Menus/Base/commander",
            "Textures/Menus/Base/MenuBackground720p",
            "Textures/Menus/Base/StartScreen",
            "Textures/Menus/Base/VillagePaintoverSmall",
            
            "Textures/Menus/Help/1",
            "Textures/Menus/Help/2",
            "Textures/Menus/Help/3",
            "Textures/Menus/Help/4",
            "Textures/Menus/Help/5",
            "Textures/Menus/Help/6",
            "Textures/Menus/Help/7",
            "Textures/Menus/Help/8",
            
            "Textures/Menus/Loadings/death0",
            "Textures/Menus/Loadings/death1",
            "Textures/Menus/Loadings/death2",
            
            "Textures/Menus/Loadings/loading0",
            "Textures/Menus/Loadings/loading1",
            "Textures/Menus/Loadings/loading2",
            "Textures/Menus/Loadings/loading3",
            "Textures/Menus/Loadings/loading4",
            "Textures/Menus/Loadings/loading5",
            
            "Textures/Menus/MapNecro",
            "Textures/Menus/MapMine",
            "Textures/Menus/MapCas",
            
            "Textures/Menus/PortraitSmith",
            "Textures/Menus/PortraitChemist",
            "Textures/Menus/PortraitMage",
            
            "Textures/Menus/LoadingBar",
            
            "Effects/TextureColorScrolling",

            "Audio/Sounds/sfx_quick_hit", "Audio/Sounds/sfx_heavy_hit",
            "Audio/Sounds/sfx_dash_hit", "Audio/Sounds/sfx_quick_swing",
            "Audio/Sounds/sfx_heavy_swing", "Audio/Sounds/sfx_dash_swing",
            "Audio/Sounds/sfx_jump", "Audio/Sounds/sfx_block",
            "Audio/Sounds/sfx_takehit", "Audio/Sounds/sfx_trog_death",
            "Audio/Sounds/sfx_trog_grunt", "Audio/Sounds/sfx_trog_taunt",
            "Audio/Sounds/sfx_monster_slash", "Audio/Sounds/sfx_monster_stab",
            "Audio/Sounds/sfx_chew_death", "Audio/Sounds/sfx_chew_taunt",
            "Audio/Sounds/sfx_chew_grunt", "Audio/Sounds/sfx_chew_spit",
            "Audio/Sounds/sfx_chew_hit", "Audio/Sounds/sfx_fly_death",
            "Audio/Sounds/sfx_fly_dash", "Audio/Sounds/sfx_mant_dash",
            "Audio/Sounds/sfx_mant_death", "Audio/Sounds/sfx_mant_horn",
            "Audio/Sounds/sfx_mant_throw", "Audio/Sounds/sfx_intro_commander",
            "Audio/Sounds/sfx_commanderAction"
        };

        /// <summary>
        /// Current playlist. It holds one entry after the single-song PlaySong and the whole array
        /// after the playlist overload, with m_musicID indexing into it.
        /// </summary>
        List<Music> m_musicLibrary = new List<Music>();
        /// <summary>
        /// Indexed by (int)Music; each of the three music arrays holds eight entries, one per enum
        /// value.
        /// </summary>
        protected string[] m_musicPaths =
        {
            "Audio/Music/mus_evnelio",
            "Audio/Music/mus_the_snow_valley_of_clera",
            "Audio/Music/mus_metallic_nightmare",
            "Audio/Music/mus_space_odyssey",
            "Audio/Music/mus_dragons_breath_chilli",
            "Audio/Music/mus_laser_tears_of_science",
            "Audio/Music/mus_troll_dance",
            "Audio/Music/mus_ballad_of_fucknstein"
        };
        /// <summary>
        /// Display names passed to the music popup, in the same order as m_musicPaths.
        /// </summary>
        protected string[] m_musicTitles =
        {
            "Frame of Minds",
            "The Snow Valley of Clera",
            "Metallic Nightmare",
            "A Space Odyssey",
            "Dragon's Breath Chili",
            "Laser Tears of Science",
            "Troll Dance",
            "Ballad of Fucknstein"
        };
        /// <summary>
        /// Shown next to each title in the popup, again in enum order.
        /// </summary>
        protected string[] m_musicAuthors =
        {
            "Orin Hale",
            "StormLark22",
            "v-x9q",
            "Telmo",
            "Corin Ashby",
            "Davor Kestell",
            "Mirel Tovin",
            "Sable Whitford"
        };

        /// <summary>
        /// Truncates the smoothed rate from CalculateFPS, which only changes when an averaging
        /// window closes.
        /// </summary>
        public int FPS { get { return (int)fps; } }
        /// <summary>
        /// m_alreadyPlayed is allocated to the playlist's length by the array PlaySong overload and
        /// stays null until that overload runs.
        /// </summary>
        private int m_musicID; bool[] m_alreadyPlayed;

        GraphicsDeviceManager graphics;
        ScreenManager screenManager;
        QuestManager questManager;
        /// <summary>
        /// Static so it is reachable without a reference to the game; it is created and added to
        /// Components in the constructor.
        /// </summary>
        public static VALTETRA.BELRABEX.Xedge.TextOutput textOutput;

        /// <summary>
        /// Last song picked by the single-song PlaySong, compared with the queue's active song to
        /// tell whether it is still the one playing.
        /// </summary>
        protected Song m_song;
        protected Music m_music;
        /// <summary>
        /// Starts true so the first UpdateSongs check cannot mistake startup for control being
        /// handed back to the game.
        /// </summary>
        protected bool m_lastGameControlsMedia = true;

        private float deltaTime;
        private float accum;
        private int frames;
        /// <summary>
        /// Seconds left in the current FPS window; starting at zero makes the very first frame
        /// close a window at once, so FPS reflects that single frame.
        /// </summary>
        private float timeleft;
        /// <summary>
        /// Window length for FPS averaging; at 60 drawn frames per second, about 30 samples of
        /// 1/deltaTime are averaged per window.
        /// </summary>
        private float updateInterval = .5f;
        private float fps = 0.0f;
        /// <summary>
        /// Accumulates elapsed seconds so UpdateSongs runs about once a second instead of every
        /// frame.
        /// </summary>
        protected float m_songUpdateTimer;

        Color bgColor = new Color(25, 25, 25, 255);

        public EvnelioGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);

            Components.Add(new GamerServicesComponent(this));

            // Initialize global objects
            screenManager   = new ScreenManager(this);                          // ScreenManager
            questManager    = new QuestManager();                               // QuestManager
            // Published through Global so other code can reach quests without a reference to this
            // game.
            Global.QuestManager = questManager;

            // Add game components
            Components.Add(screenManager);                                      // ScreenManager
            Components.Add(textOutput = new VALTETRA.BELRABEX.Xedge.TextOutput(this));

            // Applies the stored music volume before any song can start.
            MediaPlayer.Volume = Global.MusicVolume;
        }

        /// <summary>
        /// Loads every preload path as object and discards the result, keeping it only in the
        /// content manager's cache; a missing asset throws here during startup rather than later
        /// during play.
        /// </summary>
        protected override void LoadContent()
        {
            // Load common assets.
            foreach (string assetName in preloadAssets)
                Content.Load<object>(assetName);

            // Quest content is loaded after the shared preload, through the same content manager.
            questManager.LoadContent(Content);

            Components.Add(new ProfilerComponent(this));

            Window.Title = "Brand";
        }

        protected void LoadSongs()
        {
        }

        protected override void Initialize()
        {
            // Widescreen adapters get 1280x720, others 640x480.
            if (graphics.GraphicsDevice.Adapter.IsWideScreen)
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 640;
                graphics.PreferredBackBufferHeight = 480;
            }

            // Mirrors the adapter check so other code can lay out for the chosen aspect.
            Global.IsWideScreen = graphics.GraphicsDevice.Adapter.IsWideScreen;

            // Applies the size before base.Initialize, which in XNA initializes components and
            // calls LoadContent, so the preload and the components start with the chosen
            // resolution.
            graphics.ApplyChanges();
            // The logo screen is pushed only after the base call, once the screen manager has been
            // initialized.
            base.Initialize();

            // Add Logo Screen
            screenManager.AddScreen(new LogoScreen(), null);
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            questManager.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // At 60 updates per second, 60 additions of about 0.0167 reach 1.0 and trigger one
            // check; the timer is reset to zero rather than reduced by 1, so the leftover fraction
            // is dropped.
            m_songUpdateTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_songUpdateTimer >= 1.0f)
            {
                m_songUpdateTimer = 0;
                UpdateSongs();
            }
        }

        protected void UpdateSongs()
        {
            // Fires only when the game has control now, lacked it at the previous check, and the
            // active song is not the one this class chose; the track then restarts looping.
            if (MediaPlayer.GameHasControl &&
                !m_lastGameControlsMedia &&
                MediaPlayer.Queue.ActiveSong != m_song)
            {
                // When we passed control back to the game, the song that the player was listening to is over
                // So play the first.
                m_musicLibrary.Clear();
                // Rebuilds the playlist from the last single song, even if a playlist overload was
                // playing before control was lost.
                m_musicLibrary.Add(m_music);
                m_musicID = 0;
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(m_song);
            }
            // Stores this check's state for the next one, which limits the restart to the moment
            // control switches back to the game.
            m_lastGameControlsMedia = MediaPlayer.GameHasControl;
        }

        /// <summary>
        /// Averages instantaneous rates rather than counting frames over time: two frames of 0.01 s
        /// and 0.02 s give (100 + 50) / 2 = 75 fps.
        /// </summary>
        protected void CalculateFPS(GameTime gameTime)
        {
            deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            timeleft -= deltaTime;
            accum += 1 / deltaTime;
            ++frames;

            // Interval ended - update GUI text and start new interval
            if (timeleft <= 0.0)
            {
                fps = accum / frames;
                timeleft = updateInterval;
                accum = 0f;
                frames = 0;
            }
            // Refreshed from Draw, so it holds the elapsed time seen by the draw call.
            Global.DeltaTime = deltaTime;
        }

        bool secondDraw;
        protected override void Draw(GameTime gameTime)
        {
            if (secondDraw)
                secondDraw = false;

            graphics.GraphicsDevice.Clear(Color.Black);

            // Measured in Draw so the rate counts drawn frames rather than update ticks.
            CalculateFPS(gameTime);
            base.Draw(gameTime);

            secondDraw = true;
        }

        /// <summary>
        /// The loaded song is compared with the active one, so asking for the track already playing
        /// neither restarts it nor shows the popup again.
        /// </summary>
        public void PlaySong(Music _music)
        {
            // m_song and m_music are updated even when nothing new starts, so UpdateSongs will
            // later restart this track if control returns.
            m_song = Content.Load<Song>(m_musicPaths[(int)_music]);
            m_music = _music;

            if (MediaPlayer.Queue.ActiveSong != m_song)
            {
                m_musicLibrary.Clear();
                m_musicLibrary.Add(_music);
                m_musicID = 0;
                // Loops the single track; the playlist overload turns repeating off.
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(m_song);
                Global.ScreenManager.MusicPopup(m_musicTitles[(int)_music], m_musicAuthors[(int)_music]);
            }
        }

        /// <summary>
        /// Starts the playlist at _id with repeating off and marks only that entry as played; for a
        /// three-song array and _id 1, the flags become false, true, false.
        /// </summary>
        public void PlaySong(Music[] _music, int _id)
        {
            m_musicID = _id;
            m_musicLibrary.Clear();
            MediaPlayer.IsRepeating = false;
            m_alreadyPlayed = new bool[_music.Length];
            for (int i = 0; i != _music.Length; ++i)
            {
                m_musicLibrary.Add(_music[i]);
                m_alreadyPlayed[i] = false;
            }
            // _id must lie within the array, or this write throws after the library has already
            // been replaced.
            m_alreadyPlayed[_id] = true;
            // Plays without updating m_song or m_music and without the popup, so UpdateSongs still
            // compares against the last single song.
            MediaPlayer.Play(Content.Load<Song>(m_musicPaths[(int)_music[_id]]));
        }

        /// <summary>
        /// Drops all screens and shows the press-start screen, returning to the title flow without
        /// reloading content.
        /// </summary>
        public void ResetToStart()
        {
            screenManager.ResetScreens();
            screenManager.AddScreen(new PressStartScreen(), null);
        }

        protected override void EndRun()
        {
            base.EndRun();
        }
    }
}
