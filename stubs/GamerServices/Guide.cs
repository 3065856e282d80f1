// Stand-in for the Xbox system UI and billing (GamerServices Guide). Billing answers trial
// (unpaid); the marketplace buys nothing; the system keyboard gives back the default text at once.
using System;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system UI and the game's licence.
    /// </summary>
    public static class Guide
    {
        private static bool m_isTrialMode = true;

        /// <summary>
        /// True while the game is an unpaid trial. Always true in the game; the setter is for tests
        /// only (nothing in the game or its start-up sets it).
        /// </summary>
        public static bool IsTrialMode
        {
            get { return m_isTrialMode; }
            set { m_isTrialMode = value; }
        }

        /// <summary>
        /// True while system UI is on screen. The PC stand-ins show none.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// Opens the marketplace for the player. There is no store on a PC: nothing is bought and
        /// the game stays in trial mode.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex _player)
        {
        }

        /// <summary>
        /// Shows the system keyboard. There is none on a PC, so the entry completes at once with the
        /// default text, and the callback is called.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex _player, string _title, string _description,
            string _defaultText, AsyncCallback _callback, object _state)
        {
            KeyboardInputResult result = new KeyboardInputResult(_defaultText, _state);
            if (_callback != null)
            {
                _callback(result);
            }
            return result;
        }

        /// <summary>
        /// The text entered on the system keyboard.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult _result)
        {
            return ((KeyboardInputResult)_result).Text;
        }

        /// <summary>
        /// A finished keyboard entry.
        /// </summary>
        private class KeyboardInputResult : IAsyncResult
        {
            private readonly string m_text;
            private readonly object m_state;
            private readonly ManualResetEvent m_waitHandle = new ManualResetEvent(true);

            public KeyboardInputResult(string _text, object _state)
            {
                m_text = _text;
                m_state = _state;
            }

            public string Text { get { return m_text; } }
            public object AsyncState { get { return m_state; } }
            public WaitHandle AsyncWaitHandle { get { return m_waitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
