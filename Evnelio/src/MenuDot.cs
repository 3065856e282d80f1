/*
 * Draws a column of copies of one menu texture, stacked vertically, with the count set by the
 * public DotAmount field and the spacing by the y increase passed to the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
  class MenuDot : MenuItem
  {
    /// <summary>
    /// Zero or a negative value draws nothing, since the drawing loop never runs.
    /// </summary>
    public int DotAmount = 0;

    protected float m_yIncrease = 2f;

    /// <summary>
    /// Constructor
    /// </summary>
    public MenuDot(string _text, Texture2D _texture, int _height, int _width,
      float _scale, Color _color, float _yIncrease)
      : base(_text, _texture, _height, _width, _scale, _color)
    {
      m_yIncrease = _yIncrease;
    }

    public override void Draw(MenuScreen screen, GameTime gameTime, float _alpha)
    {
      if (Visible == true)
      {
        ScreenManager screenManager = screen.ScreenManager;
        SpriteBatch spriteBatch = screenManager.SpriteBatch;

        Vector2 position = m_position;
        Rectangle rec = m_rectangle;

        for (int c = 0; c < DotAmount; c++)
        {
          // Each copy is tinted white scaled by the given alpha, so an alpha of 0 leaves every
          // copy fully transparent.
          spriteBatch.Draw(m_texture, rec, Color.White * _alpha);

          position.Y += m_yIncrease;
          // The step is truncated to whole pixels on every copy, so an increase of 2.5 moves each
          // copy down by 2.
          rec.Y += (int)m_yIncrease;
        }
      }
    }
  }
}
