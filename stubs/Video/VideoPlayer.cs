// Stand-in for the video player (MonoGame DesktopGL declares VideoPlayer but cannot play). Compiled
// into the game assembly, so it is used in place of MonoGame's. It keeps a player's state and
// clock (Stopped once the video's Duration has run, unless looped); no decoder: every frame is black.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// Plays one video at a time.
    /// </summary>
    public sealed class VideoPlayer
    {
        private readonly Stopwatch m_clock = new Stopwatch();
        private Video m_video;
        private MediaState m_state = MediaState.Stopped;
        private Texture2D m_frame;
        private Video m_frameVideo;

        /// <summary>
        /// Volume from 0 to 1. The frames carry no sound, so it is only kept.
        /// </summary>
        public float Volume { get; set; }

        public bool IsLooped { get; set; }

        /// <summary>
        /// Playing, Paused, or Stopped once the video has played to its end without looping.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (m_state == MediaState.Playing && !IsLooped && m_clock.Elapsed >= m_video.Duration)
                {
                    m_clock.Reset();
                    m_state = MediaState.Stopped;
                }
                return m_state;
            }
        }

        /// <summary>
        /// Plays the video from its start.
        /// </summary>
        public void Play(Video _video)
        {
            m_video = _video;
            m_clock.Restart();
            m_state = MediaState.Playing;
        }

        /// <summary>
        /// Pauses a playing video; the clock stops.
        /// </summary>
        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                m_clock.Stop();
                m_state = MediaState.Paused;
            }
        }

        /// <summary>
        /// The current frame: a black texture of the video's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (m_video == null)
            {
                throw new InvalidOperationException("No video has been played.");
            }
            if (m_frameVideo != m_video)
            {
                m_frame = new Texture2D(m_video.GraphicsDevice, m_video.Width, m_video.Height, false, SurfaceFormat.Color);
                Color[] black = new Color[m_video.Width * m_video.Height];
                for (int i = 0; i < black.Length; i++)
                {
                    black[i] = Color.Black;
                }
                m_frame.SetData(black);
                m_frameVideo = m_video;
            }
            return m_frame;
        }
    }
}
