using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    public class MenuEntry
    {
        /// <summary>
        /// Whether the entry blinks by fading
        /// </summary>
        public bool BlinkFade;
        protected string m_text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        protected float m_selectionFade;
        /// <summary>
        /// The blink alpha starts fully opaque and swings between m_blinkFadeMin and 1 at 0.5 per
        /// second.
        /// </summary>
        protected float m_blinkFadeAlpha = 1;
        protected float m_blinkFadeSpeed = 0.5f;
        protected float m_blinkFadeMin = 0.5f;

        /// <summary>
        /// position
        /// </summary>
        protected Vector2 m_position;

        /// <summary>
        /// Blink fading
        /// </summary>
        protected bool m_blinkFadingIn;

        /// <summary>
        /// Rectangle
        /// </summary>
        protected Rectangle m_rectangle;

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Gets or sets the position at which to draw this menu entry.
        /// </summary>
        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Gets or sets the rectangle of this menu entry.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return m_rectangle; }
            set { m_rectangle = value; }
        }

        //
        // Summary:
        //     Event raised when the menu entry is selected.
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Checking for null skips raising the event when no handler is attached.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            m_text = text;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // update the selection fade, if this is the selected entry, it's
            // still transitioning onto the screen, otherwise we're transitioning
            // off
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                m_selectionFade = Math.Min(m_selectionFade + fadeSpeed, 1);
            else
                m_selectionFade = Math.Max(m_selectionFade - fadeSpeed, 0);

            // The blink alpha is not clamped, so it can overshoot 1 or m_blinkFadeMin by one
            // frame's step before the direction flips.
            if (BlinkFade)
            {
                // m_blinkFadingIn starts false, so the first swing fades down from 1.
                m_blinkFadeAlpha += (float)gameTime.ElapsedGameTime.TotalSeconds * (m_blinkFadingIn ? m_blinkFadeSpeed : -m_blinkFadeSpeed);

                if (m_blinkFadeAlpha >= 1)
                {
                    m_blinkFadingIn = false;
                }
                else if (m_blinkFadeAlpha <= m_blinkFadeMin)
                {
                    m_blinkFadingIn = true;
                }
            }

            
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, bool isSelected,
                                 GameTime gameTime, float _alpha)
        {
            // The selection fade and blink alpha are not applied here; only _alpha scales the
            // colour.
            Color color = isSelected ? Color.Yellow : Color.White;

            // Draw text, centered on the middle of each line.
            float pulsate = 1;
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            // The origin is half the line spacing, so m_position marks the vertical centre of the
            // text line.
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

            spriteBatch.DrawString(font, m_text, m_position, color * _alpha, 0, origin, pulsate, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            return screen.ScreenManager.Font.LineSpacing;
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetWidth(MenuScreen screen)
        {
            // Width is measured with the current Text, so changing the text changes the width.
            return (int)screen.ScreenManager.Font.MeasureString(Text).X;
        }

        /// <summary>
        /// Sets a new position for this menu entry.
        /// </summary>
        public virtual void NewPosition(Vector2 _position)
        {
            m_position = _position;
        }
    }
}
