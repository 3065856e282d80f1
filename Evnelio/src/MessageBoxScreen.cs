/*
 * Shows a modal popup that darkens the screens below it and draws a framed message with an
 * optional picture, a turning gear, and accept and cancel button icons, then raises Accepted or
 * Cancelled before exiting. LoadContent has to run before Update, HandleInput or Draw, because it
 * builds the gear item, the two button glows and the split message that those methods index into.
 * Update advances an activation timer that HandleInput waits on, and it animates the gear and the
 * glow fades. Draw places the glow items over the button icons each frame, and HandleInput
 * hit-tests the mouse against those positions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio
{
    /// <summary>
    /// The type value picks the layout in Draw: 0 is text only, 1 puts the picture above the text,
    /// and 2 or more puts the picture to the right. Type 3 also swaps the accept label in
    /// LoadContent.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        /// <summary>
        /// Seconds that must pass before HandleInput reacts; Update also reuses this value as the
        /// gear's turning speed.
        /// </summary>
        const float TIME_TO_ACTIVE = 0.4f;
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        /// <summary>
        /// Indices into m_menuItems. Only GEAR_1 is ever added, in LoadContent, so GEAR_2 and END
        /// have no matching entry.
        /// </summary>
        protected enum Items
        {
            GEAR_1,
            GEAR_2,
            END,
        };
        protected List<MenuItem> m_menuItems = new List<MenuItem>();
        string message;
        string texname;
        Texture2D gradientTexture;
        Texture2D imageTexture;
        Texture2D darkBgTexture;
        Rectangle bgRec;
        Texture2D ATexture;
        Texture2D BTexture;
        protected string m_buttonAText = "";
        protected string m_buttonBText = "";
        string AString;
        string BString;
        protected bool m_includeUsageText;
        protected bool m_darkBgEnabled;
        float timerToActive = 0;
        int type;
        protected MenuItem m_buttonAGlow;
        protected MenuItem m_buttonBGlow;
        /// <summary>
        /// Glow alphas move between 0 and 1. A starts rising and B starts falling, so B first dips
        /// below zero for one step and then turns upward.
        /// </summary>
        protected float m_buttonAGlowAlpha = 0;
        protected bool m_buttonAGlowAlphaUp = true;
        protected float m_buttonBGlowAlpha = 0;
        protected bool m_buttonBGlowAlphaUp = false;
        /// <summary>
        /// Stays null unless the message contains '§'; otherwise it holds one array per text line,
        /// each with the pieces between '§' marks.
        /// </summary>
        protected string[][] m_messagePieces;

        /// <summary>
        /// Defaults: usage text shown, layout type 0, no picture, dark background on.
        /// </summary>
        public MessageBoxScreen(string message) : this(message, true, 0, "") { }

        public MessageBoxScreen(string message, bool includeUsageText) : this(message, includeUsageText, 0, "") { }

        public MessageBoxScreen(string message, bool includeUsageText, int _type, string _tex) : this(message, includeUsageText, _type, _tex, true) { }
        /// <summary>
        /// Only stores settings; textures, menu items and the message split are created later in
        /// LoadContent, which reads ScreenManager.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText, int _type, string _tex, bool _darkBg)
        {
            m_darkBgEnabled = _darkBg;
            this.message = message;
            m_includeUsageText = includeUsageText;
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            texname = _tex;
            type = _type;
        }
        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            ScreenManager.ShowCursor = true;
            gradientTexture = content.Load<Texture2D>("Textures/Menus/Base/BasePopUp");
            ATexture = content.Load<Texture2D>("Textures/Menus/ButtonA");
            BTexture = content.Load<Texture2D>("Textures/Menus/ButtonB");

            // Layout type 3 takes its accept label from string 14 instead of 6, while the cancel
            // label is string 7 for every type.
            if (type != 3)
            {
                AString = LanguageXML.Strings[6];//Enter
            }
            else
            {
                AString = LanguageXML.Strings[14];//Y
            }

            BString = LanguageXML.Strings[7];//Escape
            // An empty name leaves imageTexture null, and Draw checks for that before drawing the
            // picture.
            if (texname != "")
            {
                imageTexture = content.Load<Texture2D>(texname);
            }
            darkBgTexture = content.Load<Texture2D>("Textures/Menus/GraySquare");
            int height = ScreenManager.GraphicsDevice.Viewport.Height;
            int width = ScreenManager.GraphicsDevice.Viewport.Width;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            height = viewport.Height;
            width = ScreenManager.GraphicsDevice.Viewport.Width;
            int picHeight = (int)(height * 0.044f);
            int picWidth = (int)(width * 0.196f);
            float scaleC = width;
            scaleC /= 1920;
            // Computed once, from the viewport size at load time; Draw reuses it for the
            // full-screen gray overlay.
            bgRec = new Rectangle(0, 0, width, height);

            //ITEMS
            picHeight = (int)(height * 0.26f);
            // The gear is square, with each side 26% of the viewport height; at 1920x1080 that is
            // 280x280, centered at (499.2, 356.4).
            picWidth = (int)(height * 0.26f);
            // This must be the first item added, because it is reached through Items.GEAR_1, which
            // is 0.
            m_menuItems.Add(new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/Cog3"), picHeight, picWidth, 1, Color.Black));
            m_menuItems[(int)Items.GEAR_1].CenterOrigin();
            if (Global.IsWideScreen) { m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2(width * 0.26f, height * 0.33f)); }
            else { m_menuItems[(int)Items.GEAR_1].NewPosition(new Vector2(width * 0.26f, height * 0.33f)); }

            // Button glows are squares whose side is 6.5% of the viewport width, 124 pixels at
            // 1920 wide, the same size as the icon rectangles in Draw.
            picHeight = (int)(width * 0.065f);
            picWidth = (int)(width * 0.065f);

            //ITEMS
            m_buttonAGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonA"), picHeight, picWidth, 1, Color.White);
            m_buttonBGlow = new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>("Textures/Menus/ButtonB"), picHeight, picWidth, 1, Color.White);

            // The message is split first on newlines, then on '§'. For example, "Find the §gem§
            // now" becomes "Find the ", "gem" and " now", and Draw colours alternate pieces, so
            // "gem" is shown in cyan.
            if (message.Contains("§"))
            {
                string[] messages = message.Split(("\n").ToCharArray());
                m_messagePieces = new string[messages.Length][];
                for (int i = 0; i < messages.Length; i++)
                {
                    m_messagePieces[i] = messages[i].Split("§".ToCharArray());
                }
            }
        }


        #region Update and Draw


        /// <summary>
        /// Advances the activation timer and animates the gear and button glow.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Stops growing once it reaches TIME_TO_ACTIVE, since it only gates input.
            if (timerToActive < TIME_TO_ACTIVE) { timerToActive += (float)gameTime.ElapsedGameTime.TotalSeconds; }
            // Reuses TIME_TO_ACTIVE as a speed: Rotation drops by 0.4 for each second of game
            // time.
            m_menuItems[(int)Items.GEAR_1].Rotation -= (float)gameTime.ElapsedGameTime.TotalSeconds * TIME_TO_ACTIVE;
            // Each glow alpha moves 0.5 per second in the direction of its flag, so a full rise
            // from 0 to 1 takes 2 seconds. It can pass 1 or 0 by one frame's step before the flag
            // flips.
            m_buttonAGlowAlpha += (m_buttonAGlowAlphaUp ? 1 : -1) * (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;
            if (m_buttonAGlowAlpha >= 1)
            {
                m_buttonAGlowAlphaUp = false;
            }
            else if (m_buttonAGlowAlpha <= 0)
            {
                m_buttonAGlowAlphaUp = true;
            }
            // The cancel glow fades the same way, along its own direction flag.
            m_buttonBGlowAlpha += (m_buttonBGlowAlphaUp ? 1 : -1) * (float)gameTime.ElapsedGameTime.TotalSeconds * 0.5f;
            if (m_buttonBGlowAlpha >= 1)
            {
                m_buttonBGlowAlphaUp = false;
            }
            else if (m_buttonBGlowAlpha <= 0)
            {
                m_buttonBGlowAlphaUp = true;
            }
        }
        /// <summary>
        /// Handles user input. In this case, we check for menu cancel=Escape key,
        /// and menu select=Enter.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // The timer stops growing once it reaches the threshold, so reaching it is enough.
            if (timerToActive >= TIME_TO_ACTIVE)
            {
                PlayerIndex playerIndex;

                // We pass in our ControllingPlayer, which may either be null (to
                // accept input from any player) or a specific index. If we pass a null
                // controlling player, the InputState helper returns to us which player
                // actually provided the input. We pass that through to our Accepted and
                // Cancelled events, so they can tell which player triggered them.
                if (input.IsMenuSelect(ControllingPlayer, out playerIndex, false))
                {
                    // Raise the accepted event, then exit the message box.
                    if (Accepted != null) { Accepted(this, new PlayerIndexEventArgs(playerIndex)); }
                    ExitScreen();
                }
                else if (input.IsMenuCancel(ControllingPlayer, out playerIndex, false))
                {
                    // Raise the cancelled event, then exit the message box.
                    if (Cancelled != null) { Cancelled(this, new PlayerIndexEventArgs(playerIndex)); }

                    ExitScreen();
                }

                // Mouse checks run after the key checks and use the glow rectangles placed by the
                // most recent Draw.
                Vector2 mousePos = ScreenManager.input.MousePosition();
                if (Global.PointInRectangle(mousePos, m_buttonAGlow.Rectangle))
                {
                    if (input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON))
                    {
                        if (Accepted != null) { Accepted(this, new PlayerIndexEventArgs(playerIndex)); }
                        ExitScreen();
                    }
                    // Hover only steers the fade directions; each glow's alpha set in Update still
                    // decides brightness.
                    m_buttonAGlowAlphaUp = true;
                    m_buttonBGlowAlphaUp = false;
                }
                else if (Global.PointInRectangle(mousePos, m_buttonBGlow.Rectangle))
                {
                    if (input.IsMouseButtonClicked(MouseButtons.LEFT_BUTTON))
                    {
                        if (Cancelled != null) { Cancelled(this, new PlayerIndexEventArgs(playerIndex)); }
                        ExitScreen();
                    }
                    m_buttonAGlowAlphaUp = false;
                    m_buttonBGlowAlphaUp = true;
                }
                else
                {
                    // With neither button hovered both flags are false, so both glows fade out.
                    m_buttonAGlowAlphaUp = false;
                    m_buttonBGlowAlphaUp = false;
                }
            }
        }
        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3f);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // The panel size is fixed at 38.8% by 37% of the viewport instead of being measured
            // from the text. At 1920x1080 that is 744.96x399.6, centered at (587.52, 340.2).
            Vector2 textSize = new Vector2(viewport.Width * 0.388f * 1, viewport.Height * 0.37f * 1);

            Vector2 textPosition = (viewportSize - textSize) / 2;
            Rectangle imageR = Rectangle.Empty;

            // Text scale is 0.7 at 1920 pixels wide and shrinks in proportion on narrower screens,
            // for example to about 0.47 at 1280.
            float scaleC = this.ScreenManager.GraphicsDevice.Viewport.Width;
            scaleC /= 1920;
            scaleC *= 0.7f;

            // The background includes a border somewhat larger than the text itself.
            int hPad = (int)(viewport.Width * 0.08f * 1);
            int vPad = (int)(viewport.Height * 0.08f * 1);

            // At 1920x1080 the padding is 153 by 86, so the panel rectangle is (434, 254, 1050,
            // 571).
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);

            Vector2 textLengthVector = this.ScreenManager.Font.MeasureString(message);
            textLengthVector = textLengthVector * 0.5f;
            textLengthVector *= 0.6f;
            // The layout type now replaces the centered text position. A negative type matches no
            // branch, so it keeps the centered position and an empty picture rectangle.
            if (type == 0)//X ok
            {
                textPosition.X = viewport.Width * 0.28f;
                textPosition.Y = viewport.Height * 0.31f;
            }

            else if (type == 1)//Character
            {
                textPosition.X = viewport.Width * 0.28f;
                textPosition.Y = viewport.Height * 0.595f;
                imageR = new Rectangle((int)(viewport.Width * 0.21f), (int)(viewport.Height * 0.25f), (int)(viewport.Width * 0.58f), (int)(viewport.Height * 0.453f));
            }
            else if (type >= 2)//Quest
            {
                // On low resolution the text starts at 26% instead of 28% of the width, and the
                // picture at 65% instead of 59%. In both cases the picture is 75% of a 20.8% by
                // 46.3% box.
                if (Global.IsLowRez)
                {
                    textPosition.X = viewport.Width * 0.26f;
                    imageR = new Rectangle((int)(viewport.Width * 0.65f), (int)(viewport.Height * 0.33f), (int)(viewport.Width * 0.208f * 0.75f), (int)(viewport.Height * 0.463f * 0.75f));
                }
                else
                {
                    textPosition.X = viewport.Width * 0.28f;
                    imageR = new Rectangle((int)(viewport.Width * 0.59f), (int)(viewport.Height * 0.33f), (int)(viewport.Width * 0.208f * 0.75f), (int)(viewport.Height * 0.463f * 0.75f));
                }

                textPosition.Y = viewport.Height * 0.31f;
            }




            Color color = Color.White * TransitionAlpha;



            // Order inside this batch decides layering: overlay, then gear items, then panel,
            // picture, button icons and text, each drawn over the previous.
            spriteBatch.Begin();

            spriteBatch.Draw(darkBgTexture, bgRec, Color.Gray * 0.6f * TransitionAlpha);

            // Items with DrawAfterEntries set are drawn in this first pass and the others in the
            // second, so the others end up on top.
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (m_menuItems[i].DrawAfterEntries)
                {
                    m_menuItems[i].Draw(ScreenManager, gameTime, TransitionAlpha);
                }
            }

            for (int i = 0; i < m_menuItems.Count; i++)
            {
                if (!m_menuItems[i].DrawAfterEntries)
                {
                    m_menuItems[i].Draw(ScreenManager, gameTime, TransitionAlpha);
                }
            }

            spriteBatch.Draw(gradientTexture, backgroundRectangle, color);

            if (imageTexture != null)
            {
                spriteBatch.Draw(imageTexture, imageR, color);
            }
            // Labels and message text use a gold colour scaled by TransitionAlpha.
            color = new Color(255, 211, 0) * TransitionAlpha;

            // The icon rectangle sits 45% across and 65% down, a square with side 6.5% of the
            // width. Each label is offset from its icon's corner by 5% of the width and 3.5% of
            // the height.
            Rectangle startPos = new Rectangle((int)(viewport.Width * 0.45f), (int)(viewport.Height * 0.65f), (int)(viewport.Width * 0.065f), (int)(viewport.Width * 0.065f));
            Vector2 textOffset = new Vector2(0.05f, 0.035f);

            if (m_includeUsageText)
            {
                spriteBatch.Draw(ATexture, startPos, Color.White * TransitionAlpha);
                spriteBatch.DrawString(font, AString, new Vector2(startPos.X + viewport.Width * textOffset.X, startPos.Y + viewport.Height * textOffset.Y), color, 0, Vector2.Zero, scaleC * 0.9f, SpriteEffects.None, 0);
                // Glow positions are set only here, so the mouse hit areas in HandleInput follow
                // the layout of the last Draw.
                m_buttonAGlow.NewPosition(new Vector2((float)startPos.X, (float)startPos.Y));
                startPos.X = startPos.X + (int)(viewport.Width * 0.15f);
                spriteBatch.Draw(BTexture, startPos, Color.White * TransitionAlpha);
                spriteBatch.DrawString(font, BString, new Vector2(startPos.X + viewport.Width * textOffset.X, startPos.Y + viewport.Height * textOffset.Y), color, 0, Vector2.Zero, scaleC * 0.9f, SpriteEffects.None, 0);
                m_buttonBGlow.NewPosition(new Vector2((float)startPos.X, (float)startPos.Y));
            }
            else
            {
                // Without usage text only the accept icon is shown, moved 10% of the width to the
                // right, and the cancel glow is placed at (-100, -100).
                startPos.X = startPos.X + (int)(viewport.Width * 0.1f);
                spriteBatch.Draw(ATexture, startPos, Color.White);
                m_buttonAGlow.NewPosition(new Vector2((float)startPos.X, (float)startPos.Y));
                m_buttonBGlow.NewPosition(new Vector2(-100, -100));
            }
            // Plain messages are drawn in one call at the layout position; split messages are laid
            // out piece by piece.
            if (m_messagePieces == null)
            {
                spriteBatch.DrawString(font, message, textPosition, color, 0, Vector2.Zero, scaleC, SpriteEffects.None, 0);
            }
            else
            {
                bool alt = false;
                Color altColor = new Color(0, 220, 255) * TransitionAlpha;
                Vector2 offset = Vector2.Zero;
                // Line spacing is 80% of the scaled height of "W". Each line starts back at the
                // left edge in gold, and each piece's scaled width moves the next piece along, so
                // the pieces join without gaps.
                float yDist = font.MeasureString("W").Y * scaleC * 0.8f;
                for (int i = 0; i < m_messagePieces.Length; i++)
                {
                    offset.X = 0;
                    offset.Y = i * yDist;
                    alt = false;
                    for (int j = 0; j < m_messagePieces[i].Length; j++)
                    {
                        spriteBatch.DrawString(font, m_messagePieces[i][j], textPosition + offset, alt ? altColor : color, 0, Vector2.Zero, scaleC, SpriteEffects.None, 0);
                        offset.X += font.MeasureString(m_messagePieces[i][j]).X * scaleC;
                        alt = !alt;
                    }
                }
            }
            spriteBatch.End();

            // The glows go in a separate additive batch after End, so they brighten the icons
            // beneath them. Each glow is faded by both TransitionAlpha and its own pulsing alpha.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            m_buttonAGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_buttonAGlowAlpha);
            m_buttonBGlow.Draw(ScreenManager, gameTime, TransitionAlpha * m_buttonBGlowAlpha);
            spriteBatch.End();
        }


        #endregion
    }
}
