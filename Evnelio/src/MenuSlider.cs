/*
 * Draws a slider entry as a vertically flipped texture, plus a blinking hover overlay when
 * selected. The entry sits at a position interpolated between a start and an end point. The
 * slider's value is m_posLerp, kept in 0 to 1. ChangeValue steps it over time, DragValue derives
 * it from a pointer X coordinate, and SetValue assigns it directly. Each of them clamps the value
 * and moves the entry through NewPosition, which rebuilds the drawn rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    class MenuSlider : MenuEntry
    {
        protected Texture2D m_texture;
		protected Texture2D m_hoverTex;
        protected int m_height;
        protected int m_width;
        protected float m_scale;
        protected Vector2 m_startPos;
        protected Vector2 m_endPos;
        protected float m_posLerp;
        protected Color m_color;
        /// <summary>
        /// Fraction of the track covered per unit of time when ChangeValue is called with a
        /// multiplier of 1.
        /// </summary>
        protected float m_speed = 0.5f;

        public MenuSlider(string _text, Texture2D _texture, Texture2D _hover, int _height, int _width, float _scale, Color _color, Vector2 _start, Vector2 _end)
            : base(_text)
        {
            BlinkFade = true;
            m_texture = _texture;
            m_height = _height;
            m_width = _width;
            m_scale = _scale;
            m_color = _color;
            m_startPos = _start;
            m_endPos = _end;
			m_hoverTex = _hover;

            m_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_width, m_height);
        }

        public override void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Update(screen, isSelected, gameTime);
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime, float _alpha)
        {
            Color color = Color.White;
            if (m_hoverTex == null)
            {
                // Without a hover texture the unselected slider is dimmed to light gray; with one,
                // selection shows through the overlay.
                color = isSelected ? Color.White : Color.LightGray;
            }

            color *= _alpha;

            ScreenManager sm = screen.ScreenManager;
            SpriteBatch spriteBatch = sm.SpriteBatch;
            SpriteFont font = sm.Font;

            Vector2 origin = Vector2.Zero;
            Vector2 size = font.MeasureString(m_text) * m_scale;

            spriteBatch.Draw(m_texture, m_rectangle, null, color, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);

            if (isSelected && m_hoverTex != null)
            {
                spriteBatch.Draw(m_hoverTex, m_rectangle, null, color * m_blinkFadeAlpha, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
            }
        }

        public int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public float Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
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

        /// <summary>
        /// Changes the slider value (positive value)
        /// </summary>
        public float ChangeValue(int _multiplier, float _gameTime)
        {
            // The multiplier gives direction and rate: speed 0.5, multiplier -1 and a time of 0.1
            // move the value down by 0.05.
            m_posLerp += m_speed * (float)_multiplier * _gameTime;
            m_posLerp = MathHelper.Clamp(m_posLerp, 0, 1);
            NewPosition(Vector2.Lerp(m_startPos, m_endPos, m_posLerp));

            return m_posLerp;
        }

        /// <summary>
        /// Drag the slider position manually (positive value)
        /// </summary>
        public float DragValue(float _value)
        {
            float dif = m_endPos.X - m_startPos.X;
            // Only X is used, shifted left by 5% of the track width before clamping: with start X
            // 100, end X 300 and input 260, the value becomes 250, a fraction of 0.75.
            float value = MathHelper.Clamp(_value - dif * 0.05f, m_startPos.X, m_endPos.X);
            // Start and end must differ in X; otherwise this divides zero by zero and the fraction
            // is NaN.
            m_posLerp = (value - m_startPos.X) / dif;
            // The lerp uses both coordinates, so Y moves along with X between the two endpoints.
            NewPosition(Vector2.Lerp(m_startPos, m_endPos, m_posLerp));

            return m_posLerp;
        }

        /// <summary>
        /// Sets the slider value
        /// </summary>
        public void SetValue(float _value)
        {
            m_posLerp = _value;
            m_posLerp = MathHelper.Clamp(m_posLerp, 0, 1);
            NewPosition(Vector2.Lerp(m_startPos, m_endPos, m_posLerp));
        }
    }
}
