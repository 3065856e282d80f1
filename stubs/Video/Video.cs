// Stand-in for the video type (MonoGame DesktopGL declares Video but cannot play it). Compiled
// into the game assembly, so it is used in place of MonoGame's. Holds what the placeholder video
// content gives: length, frame size and frame rate; no pictures.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// A video loaded from content.
    /// </summary>
    public sealed class Video
    {
        private readonly TimeSpan m_duration;
        private readonly int m_width;
        private readonly int m_height;
        private readonly float m_framesPerSecond;
        private readonly GraphicsDevice m_graphicsDevice;

        internal Video(GraphicsDevice _graphicsDevice, TimeSpan _duration, int _width, int _height, float _framesPerSecond)
        {
            m_graphicsDevice = _graphicsDevice;
            m_duration = _duration;
            m_width = _width;
            m_height = _height;
            m_framesPerSecond = _framesPerSecond;
        }

        public TimeSpan Duration { get { return m_duration; } }
        public int Width { get { return m_width; } }
        public int Height { get { return m_height; } }
        public float FramesPerSecond { get { return m_framesPerSecond; } }

        /// <summary>
        /// The device the video's frames are made on.
        /// </summary>
        internal GraphicsDevice GraphicsDevice { get { return m_graphicsDevice; } }
    }
}
