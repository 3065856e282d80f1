/*
 * A menu element that draws an optional texture into a rectangle with a label on top, both faded
 * by the alpha the caller passes. The text is split on newlines when set. Each centred draw lays
 * the lines out again and stores their positions in a per-line array. The rectangle follows
 * m_position only when the constructor or NewPosition rebuilds it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    public class MenuItem
    {
        #region Public Variables
        #region Public Accessors
        public string Text { get { return m_text; } set { m_text = value; } }

        /// <summary>
        /// Setting Position moves only the text; the texture rectangle stays where it was until
        /// NewPosition rebuilds it.
        /// </summary>
        public Vector2 Position { get { return m_position; } set { m_position = value; } }
        #endregion

        public bool TextCentered = true;
        public bool TextCenteredOnImage = false;
        public bool Visible = true;
        public bool DrawAfterEntries = false;
        public bool FlipVertically = false;
        public bool Italic = false;
        public bool Bold = false;
        public bool ImageUseColor = false;
        public bool Arial = false;

        /// <summary>
        /// Added to each line's position only in the centred text layout.
        /// </summary>
        public Vector2 TextOffset = Vector2.Zero;
        #endregion

        #region Protected Variables
        protected Vector2 m_position;
        /// <summary>
        /// The origin is passed to both the texture and the text draws, so CenterOrigin shifts the
        /// label as well.
        /// </summary>
        protected Vector2 m_origin;

        protected int m_height;
        protected int m_width;

        protected float m_scale;
        protected float m_rotation;

        protected string m_text;

        protected Color m_color;

        protected Texture2D m_texture;
        protected Rectangle m_rectangle;

        protected string[] m_splitText;
        protected Vector2[] m_splitTextPos;
        #endregion

        #region Constructors
        public MenuItem(string _text, Texture2D _texture, int _height, int _width, float _scale, Color _color)
        {
            m_height = _height;
            m_width = _width;
            m_scale = _scale;
            m_color = _color;
            m_texture = _texture;
            // m_position is still zero here, so the rectangle starts at the top-left corner until
            // NewPosition is called.
            m_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_width, m_height);
            NewText(_text);
        }
        #endregion

        #region Methods
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
        }

        public virtual void Draw(MenuScreen screen, GameTime gameTime, float _alpha)
        {
            Draw(screen.ScreenManager, gameTime, _alpha);
        }
        public virtual void Draw(ScreenManager screenManager, GameTime gameTime, float _alpha)
        {
            if (Visible)
            {
                SpriteBatch spriteBatch = screenManager.SpriteBatch;
                SpriteFont font = Arial ? screenManager.FontArial : screenManager.Font;

                // Bold takes precedence over Italic, and either one replaces the Arial choice.
                if (Bold)
                    font = screenManager.FontBold;
                else if (Italic)
                    font = screenManager.FontItalic;

                // The texture is tinted with m_color only when ImageUseColor is set, while the
                // text always uses m_color.
                Color color = ImageUseColor ? m_color : Color.White;
                color *= _alpha;

                if (m_texture != null && !FlipVertically)
                    spriteBatch.Draw(m_texture, m_rectangle, null, color, m_rotation, m_origin, SpriteEffects.None, 0);
                else if(m_texture != null && FlipVertically)
                    spriteBatch.Draw(m_texture, m_rectangle, null, color, m_rotation, m_origin, SpriteEffects.FlipVertically, 0);

                if (m_text != "")
                {
                    if (TextCentered)
                    {
                        Vector2 textSize;
                        Vector2 textPos = m_position;

                        // Moves the block to the rectangle centre, then up by whole line heights.
                        // With 3 lines, (int)(1.5) is 1, so line tops fall at -h, 0 and +h from
                        // the centre.
                        if (TextCenteredOnImage)
                            textPos += new Vector2(m_rectangle.Width * 0.5f, m_rectangle.Height * 0.5f - font.MeasureString("A").Y * m_scale * (int)(m_splitText.Length * 0.5f));

                        for (int i = 0; i < m_splitText.Length; i++)
                        {
                            // Each line is centred horizontally on textPos and placed below the
                            // others by its own measured height times its index.
                            textSize = font.MeasureString(m_splitText[i]) * m_scale;
                            m_splitTextPos[i] = textPos + new Vector2(textSize.X * -0.5f, textSize.Y * i);

                            spriteBatch.DrawString(font, m_splitText[i], m_splitTextPos[i] + TextOffset, m_color * _alpha, 0, m_origin, m_scale, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        // Unsplit text is drawn from m_position with its embedded newlines, and
                        // TextOffset is ignored.
                        spriteBatch.DrawString(font, m_text, m_position, m_color * _alpha, 0, m_origin, m_scale, SpriteEffects.None, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Changing Width or Height does not resize the rectangle until NewPosition runs.
        /// </summary>
        public int Height { get { return m_height; } set { m_height = value; } }
        public int Width { get { return m_width; } set { m_width = value; } }
        public float Rotation { get { return m_rotation; } set { m_rotation = value; } }
        public Color Color { get { return m_color; } set { m_color = value; } }
        public Texture2D Texture { get { return m_texture; } set { m_texture = value; } }
        public Rectangle Rectangle { get { return m_rectangle; } }

        public virtual int GetHeight(MenuScreen screen)
        {
            return m_height;
        }
        public virtual int GetWidth(MenuScreen screen)
        {
            return m_width;
        }
        public virtual void NewPosition(Vector2 _position)
        {
            m_position = _position;
            m_rectangle = new Rectangle((int)m_position.X, (int)m_position.Y, m_width, m_height);
        }
        /// <summary>
        /// The text must be non-null. The position array is reallocated so its length always
        /// matches the line count that Draw walks.
        /// </summary>
        public void NewText(string _text)
        {
            m_text = _text;
            m_splitText = m_text.Split("\n".ToCharArray());
            m_splitTextPos = new Vector2[m_splitText.Length];
        }
        /// <summary>
        /// Requires a texture. With a half-size origin the image is drawn centred on the
        /// rectangle's position and rotates about it.
        /// </summary>
        public void CenterOrigin()
        {
            m_origin.X = m_texture.Width * 0.5f;
            m_origin.Y = m_texture.Height * 0.5f;
        }
        #endregion
    }
}
