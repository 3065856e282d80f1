using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evnelio;
using Evnelio.ControllerLauncher;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnelio.Tests
{
    /// <summary>
    /// Runs the real game with its built content and the controller stand-in, and plays a script
    /// on it frame by frame: keys go in as SDL key events, as a player's keys do, and F1 holds the
    /// controller's Start. The script steps once a drawn frame, so that each step sees the events
    /// of one pass of the game loop even when a slow machine runs several updates in it.
    /// </summary>
    public class GameDriver : DrawableGameComponent
    {
        [StructLayout(LayoutKind.Sequential)]
        struct KeyboardEvent
        {
            public uint Type;
            public uint Timestamp;
            public uint WindowId;
            public byte State;
            public byte Repeat;
            public byte Padding2;
            public byte Padding3;
            public int Scancode;
            public int Sym;
            public ushort Mod;
            public uint Unused;
            public long Pad0, Pad1, Pad2, Pad3, Pad4;
        }

        delegate int PushEvent(ref KeyboardEvent e);
        static PushEvent s_pushEvent;

        readonly Stack<IEnumerator> m_script = new Stack<IEnumerator>();
        Exception m_failure;
        int m_frames;
        bool m_exitExpected;

        public ScreenManager Screens { get { return Global.ScreenManager; } }

        GameDriver(EvnelioGame game)
            : base(game)
        {
        }

        /// <summary>
        /// Plays the named script (a static method taking a GameDriver and returning IEnumerable)
        /// on a fresh game in a process of its own, on the given save folder (a new empty one when
        /// null), and returns that folder. MonoGame's SDL and OpenGL do not start twice in one
        /// process, and the game keeps its state in statics, so each game gets a new process.
        /// </summary>
        public static string Play(Type scripts, string script, string saveDir = null)
        {
            if (saveDir == null)
            {
                saveDir = Path.Combine(Path.GetTempPath(), "evnelio-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(saveDir);
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(GameDriver).Assembly.Location);
            start.ArgumentList.Add(scripts.FullName);
            start.ArgumentList.Add(script);
            start.Environment["EVNELIO_SAVE_DIR"] = saveDir;
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(900000))
                {
                    process.Kill(true);
                    throw new TimeoutException(script + " did not end");
                }
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, script + " failed (exit code " + process.ExitCode + "):\n"
                    + output.Result + errors.Result);
            }
            return saveDir;
        }

        /// <summary>The child process: plays one script on the real game.</summary>
        public static int Main(string[] args)
        {
            MethodInfo method = Type.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            EvnelioGame game = new EvnelioGame();
            game.Components.Add(new VirtualController(game));
            GameDriver driver = new GameDriver(game);
            driver.m_script.Push(((IEnumerable)method.Invoke(null, new object[] { driver })).GetEnumerator());
            game.Components.Add(driver);
            game.Run();
            if (driver.m_failure != null)
            {
                Console.Error.WriteLine("Script failed at frame " + driver.m_frames + " on screens " + driver.ScreenNames());
                Console.Error.WriteLine(driver.m_failure);
                return 1;
            }
            if (driver.m_script.Count > 0 && !driver.m_exitExpected)
            {
                Console.Error.WriteLine("The game exited before the script ended; frame " + driver.m_frames);
                return 1;
            }
            game.Dispose();
            return 0;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            m_frames++;
            try
            {
                while (m_script.Count > 0)
                {
                    IEnumerator step = m_script.Peek();
                    if (!step.MoveNext())
                    {
                        m_script.Pop();
                        continue;
                    }
                    if (step.Current is IEnumerable nested)
                    {
                        m_script.Push(nested.GetEnumerator());
                        continue;
                    }
                    break; // anything else waits one frame
                }
            }
            catch (Exception e)
            {
                m_failure = e;
                m_script.Clear();
            }
            if (m_script.Count == 0)
                Game.Exit();
        }

        #region Script steps
        /// <summary>Waits the given number of frames.</summary>
        public IEnumerable Frames(int count)
        {
            for (int i = 0; i < count; i++)
                yield return null;
        }

        /// <summary>Waits until the condition holds, failing after the given seconds of frames.</summary>
        public IEnumerable Until(Func<bool> condition, string what, float seconds = 30)
        {
            int limit = (int)(seconds * 60);
            for (int i = 0; !condition(); i++)
            {
                if (i > limit)
                    throw new TimeoutException("Waited in vain for " + what + "; screens: " + ScreenNames());
                yield return null;
            }
        }

        /// <summary>Waits until the topmost screen that is not exiting is of the given type.</summary>
        public IEnumerable UntilScreen<T>(float seconds = 30) where T : GameScreen
        {
            return Until(() => Top() is T && Top().ScreenState == ScreenState.Active, typeof(T).Name, seconds);
        }

        /// <summary>Says that the game is to exit by itself; wait for it with UntilExit.</summary>
        public void ExpectExit()
        {
            m_exitExpected = true;
        }

        public IEnumerable UntilExit(float seconds = 10)
        {
            return Until(() => false, "the game to exit", seconds);
        }

        /// <summary>
        /// Presses and releases a key, each held for a few frames once the game has seen it (a game
        /// that runs behind makes several frames before it reads the next events).
        /// </summary>
        public IEnumerable Press(Keys key, int holdFrames = 3)
        {
            SendKey(key, true);
            yield return Until(() => Keyboard.GetState().IsKeyDown(key), key + " down");
            yield return Frames(holdFrames);
            SendKey(key, false);
            yield return Until(() => Keyboard.GetState().IsKeyUp(key), key + " up");
            yield return Frames(3);
        }

        /// <summary>Holds a key down until Release.</summary>
        public void Hold(Keys key) { SendKey(key, true); }
        public void Release(Keys key) { SendKey(key, false); }

        /// <summary>The controller's Start button (F1 on the controller stand-in).</summary>
        public IEnumerable PressStart() { return Press(Keys.F1, 6); }
        #endregion

        public GameScreen Top()
        {
            GameScreen[] screens = Screens.GetScreens();
            return screens.LastOrDefault(s => !s.IsExiting);
        }

        public T Screen<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault(s => !s.IsExiting);
        }

        public string ScreenNames()
        {
            return string.Join(", ", Screens.GetScreens().Select(s => s.GetType().Name + (s.IsExiting ? "(exiting)" : "")));
        }

        /// <summary>From the start to the main menu: logo, Press Start, the save device.</summary>
        public IEnumerable ToMainMenu()
        {
            yield return UntilScreen<PressStartScreen>();
            yield return PressStart();
            yield return UntilScreen<MainMenuScreen>();
        }

        /// <summary>
        /// A new game to the village: Play, the first (empty) slot, Normal, the commander, the
        /// village's welcome message.
        /// </summary>
        public IEnumerable ToVillage()
        {
            yield return ToMainMenu();
            yield return Press(Keys.Enter);
            yield return UntilScreen<SaveSelectScreen>();
            yield return Press(Keys.Enter);
            yield return UntilScreen<DifficultyScreen>();
            yield return Press(Keys.Enter);
            yield return UntilScreen<CommanderScreen>();
            // The commander listens once his intro is over.
            for (int i = 0; i < 60 && Global.QuestManager.GameProg != Quests.QuestManager.GameProgress.AFTER_COMMANDER; i++)
                yield return Press(Keys.Enter, 10);
            // A message box takes input a short time after it opens.
            yield return UntilScreen<MessageBoxScreen>(60);
            yield return Frames(30);
            yield return Press(Keys.Enter);
            yield return UntilScreen<VillageScreen>();
        }

        static void SendKey(Keys key, bool down)
        {
            if (s_pushEvent == null)
            {
                IntPtr sdl = VirtualController.LoadSdl();
                s_pushEvent = Marshal.GetDelegateForFunctionPointer<PushEvent>(NativeLibrary.GetExport(sdl, "SDL_PushEvent"));
            }
            KeyboardEvent e = new KeyboardEvent();
            e.Type = down ? 0x300u : 0x301u;
            e.State = (byte)(down ? 1 : 0);
            e.Sym = SdlKey(key);
            s_pushEvent(ref e);
        }

        /// <summary>The SDL key code that MonoGame turns into the given key.</summary>
        static int SdlKey(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return 'a' + (key - Keys.A);
            if (key >= Keys.D0 && key <= Keys.D9)
                return '0' + (key - Keys.D0);
            if (key >= Keys.NumPad1 && key <= Keys.NumPad9)
                return 0x40000059 + (key - Keys.NumPad1);
            switch (key)
            {
                case Keys.NumPad0: return 0x40000062;
                case Keys.Add: return 0x40000057;
                case Keys.Enter: return 13;
                case Keys.Escape: return 27;
                case Keys.Space: return 32;
                case Keys.Tab: return 9;
                case Keys.Back: return 8;
                case Keys.Right: return 0x4000004F;
                case Keys.Left: return 0x40000050;
                case Keys.Down: return 0x40000051;
                case Keys.Up: return 0x40000052;
                case Keys.F1: return 0x4000003A;
                default: throw new ArgumentException("No SDL key for " + key);
            }
        }
    }
}
