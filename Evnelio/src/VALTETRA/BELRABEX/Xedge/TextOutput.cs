using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace VALTETRA.BELRABEX.Xedge
{
    /// <summary>
    /// Supports basic text output services.
    /// </summary>
    public class TextOutput : DrawableGameComponent
    {
        private ContentManager m_ContentManager;
        private Game m_game;

        private SpriteBatch m_SpriteBatch;
        private SpriteFont m_SpriteFont;

        private float m_FontRotation = 0;
        public float FontRotation
        {
            get { return m_FontRotation; }
            set { m_FontRotation = value; }
        }

        private Color m_FontColor = Color.AntiqueWhite;
        public Color FontColor
        {
            get { return m_FontColor; }
            set { m_FontColor = value; }
        }

        private bool m_Enabled = true;
        public bool Enable
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// One queued draw call; the rotation is captured when WriteAt is called, not when drawing.
        /// </summary>
        struct textNode
        {
            public int X;
            public int Y;
            public string Text;
            public Color FontColor;
            public float Rotation;
            public float Scale;
        };

        /// <summary>
        /// Cleared at every Draw, so text written while hidden is dropped rather than drawn at
        /// Show.
        /// </summary>
        private List<textNode> m_List = new List<textNode>();
        
        public TextOutput(Game game)
            : base(game)
        {
            m_game = game;
        }

        /// <summary>
        /// Write a string at a specific x/y location
        /// </summary>
        public void WriteAt(int x, int y, string s)
        {
            WriteAt(x, y, s, FontColor);
        }

        /// <summary>
        /// Write a string at a specific x/y location and font color
        /// </summary>
        public void WriteAt(int x, int y, string s, Color c)
        {
            WriteAt(x, y, s, c, 1.0f);
        }

        /// <summary>
        /// Write a string at a specific x/y location, font color, and scale
        /// </summary>
        public void WriteAt(int x, int y, string s, Color c, float sc)
        {
            textNode aNode = new textNode();
            aNode.X = x;
            aNode.Y = y;
            aNode.Text = s;
            aNode.FontColor = c;
            aNode.Rotation = m_FontRotation;
            aNode.Scale = sc;
            m_List.Add(aNode);
        }
        

        /// <summary>
        /// Enable text output display.
        /// </summary>
        public void Show()
        {
            m_Enabled = true;
        }

        /// <summary>
        /// Disable text output display.
        /// </summary>
        public void Hide()
        {
            m_Enabled = false;
        }

        /// <summary>
        /// Write a string at the current mouse location.
        /// </summary>
        public void writeAtMouse(string s)
        {
            writeAtMouse(s, m_FontColor);
        }

        /// <summary>
        /// Write a string at the current mouse location and font color
        /// </summary>
        public void writeAtMouse(string s, Color c)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (m_Enabled)
            {
                // Back-to-front sorting with every node on layer depth 0.5 leaves their order to
                // the sort; NonPremultiplied blending suits a non-premultiplied font color.
                m_SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);

                // Nodes are drawn with a zero origin, so rotation turns the text around its
                // top-left corner.
                foreach (textNode aNode in m_List)
                {
                    m_SpriteBatch.DrawString(m_SpriteFont, aNode.Text,
                                             new Vector2(aNode.X, aNode.Y), aNode.FontColor, aNode.Rotation,
                                             Vector2.Zero, aNode.Scale, SpriteEffects.None, 0.5f);
                }

                m_SpriteBatch.End();
            }
            m_List.Clear();
        }


        protected override void LoadContent()
        {
            base.LoadContent();

            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            // Uses its own content manager, so the font is loaded separately from the game's
            // shared Content.
            m_ContentManager = new ContentManager(m_game.Services);
            m_SpriteFont = m_ContentManager.Load<SpriteFont>("Content/Fonts/Arial");
        }
    }
}
