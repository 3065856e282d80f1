/*
 * Draws a menu entry as a textured rectangle with its scaled label centered inside. Init stores
 * the texture, size, scale and label color, and builds the drawn rectangle from the base entry's
 * position. NewPosition rebuilds that rectangle whenever the entry moves. Without a hover texture
 * Draw dims unselected buttons to light gray; with one, it overlays the hover texture on the
 * selected button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class MenuButton : MenuEntry
    {
        protected Texture2D m_texture;
        protected Texture2D m_hoverTex;
        protected int m_height;
        protected int m_width;
        protected float m_scale;
        protected Color m_color;

        public MenuButton(string _text, Texture2D _texture, int _height, int _width, float _scale, Color _color)
            : base(_text)
        {
            Init(_text, _texture, _height, _width, _scale, _color);
        }

        public MenuButton(string _text, Texture2D _texture, Texture2D _hover, int _height, int _width, float _scale, Color _color)
            : base(_text)
        {
            Init(_text, _texture, _height, _width, _scale, _color);
            // Set after Init, so everything else matches the plain constructor.
            m_hoverTex = _hover;
        }

        /// <summary>
        /// Inits 
        /// </summary>
        protected void Init(string _text, Texture2D _texture, int _height, int _width, float _scale, Color _color)
        {
            BlinkFade = true;
            m_texture = _texture;
            m_height = _height;
            m_width = _width;
            m_scale = _scale;
            m_color = _color;

            // The rectangle is only as current as m_position at this moment; NewPosition refreshes
            // it.
            m_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_width, m_height);
        }

        public override void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Update(screen, isSelected, gameTime);
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime, float _alpha )
        {
            Color color = Color.White;
            if (m_hoverTex == null)
            {
                // With a hover texture the base stays white in both states, since the overlay
                // shows selection instead.
                color = isSelected ? Color.White : Color.LightGray;
            }

            color *= _alpha;

            ScreenManager sm = screen.ScreenManager;
            SpriteBatch spriteBatch = sm.SpriteBatch;
            SpriteFont font = sm.Font;

            Vector2 origin = Vector2.Zero;
            Vector2 size = font.MeasureString(m_text)*m_scale;
            // Centers the scaled text: on a 200 by 50 button, text measuring 100 by 20 after
            // scaling is drawn at offset (50, 15).
            Vector2 renderPosition = m_position + (new Vector2(m_width - size.X, m_height - size.Y) * 0.5f);

            spriteBatch.Draw(m_texture, m_rectangle, color);
            if (isSelected && m_hoverTex != null)
            {
                // The overlay pulses with the base entry's blink fade alpha, on top of the already
                // faded color.
                spriteBatch.Draw(m_hoverTex, m_rectangle, color * m_blinkFadeAlpha);
            }
            spriteBatch.DrawString(font, m_text, renderPosition, m_color * _alpha, 0, origin, m_scale, SpriteEffects.None, 0);
        }

        public int Height
        {
            get { return m_height; }
            // Changing Height or Width alters text centering and the reported size at once, but
            // the drawn rectangle only on the next NewPosition.
            set { m_height = value; }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public override int GetHeight(MenuScreen screen)
        {
            return m_height;
        }

        public override int GetWidth(MenuScreen screen)
        {
            return m_width;
        }

        public override void NewPosition(Vector2 _position)
        {
            base.NewPosition(_position);
            m_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_width, m_height);
        }
    }
}
