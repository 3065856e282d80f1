/*
 * Draws a menu button as a save slot: its background texture, a title line and, below it, the
 * button's own text. When the slot is selected, the hover texture is drawn over the background
 * with its alpha multiplied by m_blinkFadeAlpha, which produces the blinking highlight. The
 * constructor sets BlinkFade, so this behaviour is on for every slot.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Evnelio
{
    class MenuSaveSlot : MenuButton
    {
        #region Fields
        protected string m_title;

        #endregion

        #region Methods
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public MenuSaveSlot(string _text, string _title, Texture2D _texture, Texture2D _hoverTexture, int _height, int _width,
                float _scale, Color _color)
            : base(_text, _texture, _hoverTexture, _height, _width, _scale, _color)
        {
            m_title = _title;
            BlinkFade = true;
        }

        /// <summary>
        /// Every colour is multiplied by _alpha, so the whole slot fades in and out together with
        /// its screen.
        /// </summary>
        public override void Draw(MenuScreen _screen, bool _isSelected, GameTime _gameTime, float _alpha)
        {
            Color drawColor = Color.White * _alpha;
            ScreenManager screenManager = _screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;
            Vector2 origin = Vector2.Zero;

            // The title is inset 10% of the slot's width from the left and 15% of its height from
            // the top. For a 400×100 slot that is (40, 15) from m_position.
            Vector2 titlePosition = m_position + new Vector2(m_width * 0.1f, m_height * 0.15f);

            // The background is drawn before the overlay and the text so that they sit on top of
            // it.
            spriteBatch.Draw(this.m_texture, this.m_rectangle, drawColor);

            if (_isSelected && this.m_hoverTex != null)
            {
                spriteBatch.Draw(this.m_hoverTex, this.m_rectangle, drawColor * m_blinkFadeAlpha);
            }

            // The title is drawn at 1.2 times the button's scale, so it appears larger than the
            // text line below it.
            spriteBatch.DrawString(font, m_title, titlePosition, m_color * _alpha, 0,
                origin, m_scale * 1.2f, SpriteEffects.None, 0.0f);

            // The same variable is reused for the second line, which is placed 40% of the height
            // down. For a 100-high slot that is 40 units.
            titlePosition = m_position + new Vector2(m_width * 0.1f, m_height * 0.4f);

            spriteBatch.DrawString(font, m_text, titlePosition, m_color * _alpha, 0,
                origin, m_scale, SpriteEffects.None, 0.0f);

        }

        #endregion
    }
}
