// Stand-in for an Xbox controller, for machines that have none. The game reads Press Start from a
// game pad only, so this launcher starts the real EvnelioGame and attaches an SDL virtual game
// controller in the SDL library that MonoGame loaded; holding F1 holds the pad's Start button.
// Every other control is on the keyboard that the game already reads.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Evnelio.ControllerLauncher
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (EvnelioGame game = new EvnelioGame())
            {
                game.Components.Add(new VirtualController(game));
                game.Run();
            }
        }
    }

    /// <summary>
    /// Attaches the virtual controller once SDL is up, and mirrors F1 onto its Start button.
    /// </summary>
    public class VirtualController : GameComponent
    {
        const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;
        const int SDL_CONTROLLER_BUTTON_START = 6;

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort Version;
            public ushort Type;
            public ushort AxisCount;
            public ushort ButtonCount;
            public ushort HatCount;
            public ushort VendorId;
            public ushort ProductId;
            public ushort Padding;
            public uint ButtonMask;
            public uint AxisMask;
            public IntPtr Name;
            public IntPtr UserData;
            public IntPtr Update;
            public IntPtr SetPlayerIndex;
            public IntPtr Rumble;
            public IntPtr RumbleTriggers;
            public IntPtr SetLED;
            public IntPtr SendEffect;
        }

        delegate int AttachVirtualEx(ref VirtualJoystickDesc desc);
        delegate IntPtr JoystickOpen(int deviceIndex);
        delegate int SetVirtualButton(IntPtr joystick, int button, byte value);

        IntPtr m_joystick;
        SetVirtualButton m_setButton;
        bool m_startHeld;

        public VirtualController(Game game)
            : base(game)
        {
            IntPtr sdl = LoadSdl();
            AttachVirtualEx attach = Marshal.GetDelegateForFunctionPointer<AttachVirtualEx>(
                NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtualEx"));
            JoystickOpen open = Marshal.GetDelegateForFunctionPointer<JoystickOpen>(
                NativeLibrary.GetExport(sdl, "SDL_JoystickOpen"));
            m_setButton = Marshal.GetDelegateForFunctionPointer<SetVirtualButton>(
                NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton"));

            VirtualJoystickDesc desc = new VirtualJoystickDesc();
            desc.Version = 1;
            desc.Type = SDL_JOYSTICK_TYPE_GAMECONTROLLER;
            desc.AxisCount = 6;
            desc.ButtonCount = 15;
            desc.ButtonMask = 0x7fff;
            desc.AxisMask = 0x3f;
            desc.Name = Marshal.StringToHGlobalAnsi("Virtual controller");
            int deviceIndex = attach(ref desc);
            if (deviceIndex < 0)
                throw new InvalidOperationException("SDL refused the virtual controller.");
            m_joystick = open(deviceIndex);
        }

        /// <summary>
        /// The SDL library that MonoGame loaded: its own copy where the package ships one for this
        /// machine, else the system's.
        /// </summary>
        public static IntPtr LoadSdl()
        {
            string own = Path.Combine(AppContext.BaseDirectory, "runtimes",
                "linux-" + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(), "native", "libSDL2-2.0.so.0");
            IntPtr handle;
            if (File.Exists(own) && NativeLibrary.TryLoad(own, out handle))
                return handle;
            return NativeLibrary.Load("libSDL2-2.0.so.0");
        }

        public override void Update(GameTime gameTime)
        {
            bool held = Keyboard.GetState().IsKeyDown(Keys.F1);
            if (held != m_startHeld)
            {
                m_setButton(m_joystick, SDL_CONTROLLER_BUTTON_START, (byte)(held ? 1 : 0));
                m_startHeld = held;
            }
            base.Update(gameTime);
        }
    }
}
