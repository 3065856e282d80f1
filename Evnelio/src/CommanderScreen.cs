namespace Evnelio
{
  #region Using Statements

  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Audio;

  #endregion

  /// <summary>
  /// Commander Introduction which is played once the player gets his sword.
  /// After this the commander helps guide the player.
  /// </summary>
  class CommanderScreen : MenuScreen
  {
    /// <summary>
    /// The overlayed A button on the screen that fades in and out.
    /// </summary>
    protected MenuItem m_buttonAGlow;
    /// <summary>
    /// Alphas are in 0 to 1 and are multiplied into each overlay's draw colour.
    /// </summary>
    protected float m_buttonAGlowAlpha;

    /// <summary>
    /// The overlayed commander on the screen that fades in and out.
    /// </summary>
    protected MenuItem m_commanderGlow;
    protected float m_commanderGlowAlpha;

    /// <summary>
    /// Overlay of glow beams.
    /// </summary>
    protected MenuItem m_godRayGlow;
    protected float m_godRayGlowAlpha;

    /// <summary>
    /// Overlayed commander's body over the background.
    /// </summary>
    protected MenuItem m_darkenImage;
    protected float m_darkenImageAlpha;

    /// <summary>
    /// Black Rectangle when the commander introduction starts.
    /// </summary>
    protected MenuItem m_blackRectangle;
    /// <summary>
    /// Starts fully black. It fades out before the intro starts and fades back in before exit.
    /// </summary>
    protected float m_blackRectangleAlpha = 1f;

    /// <summary>
    /// Time for delta calculations
    /// </summary>
    protected float m_deltaTime;

    /// <summary>
    /// Whether the A button and the Commander's glow is fading in (TRUE) 
    /// or fading out (FALSE).
    /// </summary>
    protected bool m_buttonAGlowAlphaUp = true, m_commanderGlowAlphaUp = true;

    /// <summary>
    /// Text LERP values
    /// </summary>
    protected Vector3 m_textColor = Vector3.One;
    /// <summary>
    /// Title colour cycles from yellow to black once A is pressed.
    /// </summary>
    protected Vector3[] m_textColors;
    /// <summary>
    /// Starts at 1 so the first lerp runs from element 0 to element 1.
    /// </summary>
    protected int m_textColorIndex = 1;
    protected float m_textColorTime = 0.5f;
    protected float m_textColorLerp = 0f;

    /// <summary>
    /// If the music has started playing yet.
    /// </summary>
    protected bool m_started;

    /// <summary>
    /// If the player has pressed A.
    /// </summary>
    protected bool m_confirm;

    /// <summary>
    /// Timer used when player has pressed A and the commander is gone.
    /// </summary>
    protected float m_confirmedTimer = 0f;

    /// <summary>
    /// The sound of the commander's entrance
    /// </summary>
    protected SoundEffect m_sfxArrival;

    /// <summary>
    /// The sound when the player presses A and the commander goes away.
    /// </summary>
    protected SoundEffect m_sfxConfirm;

    /// <summary>
    /// Constructor
    /// </summary>
    public CommanderScreen()
      : base("")
    { }

    /// <summary>
    /// Load graphics content for the menu.
    /// </summary>
    public override void LoadContent()
    {
      base.LoadContent();
      m_bgTexture =
        ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/Base/commander");

      // Title name
      MenuTitle = LanguageXML.Strings[130];

      Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

      int viewportHeight = viewport.Height;
      int viewportWidth = viewport.Width;
      // These first sizes are never used. Height and width are reassigned before any item is
      // created.
      int height = (int)(viewportHeight * 0.159f);
      int width = (int)(viewportWidth * 0.095f);

      // Scale is relative to a 1920-pixel-wide layout. For example, a 1280 width gives about
      // 0.667.
      float scaleText = (float)viewportWidth;
      scaleText /= 1920f;

      Color titleColor = new Color(255, 211, 0);

      m_textColors = new Vector3[] { new Vector3(1f, 0.82f, 0f),
        new Vector3(0f)};

      m_titlePosition =
        new Vector2(viewportWidth * 0.329f, viewportHeight * 0.116f);

      m_titleOrigin = ScreenManager.Font.MeasureString(m_menuTitle) * 0.5f;
      // Horizontally centred title. The top edge stays at the position.
      m_titleOrigin.Y = 0f;

      m_titleColor = titleColor;
      m_titleScale = scaleText * 1.1f;

      height = (int)(viewportWidth * 0.065f);
      width = (int)(viewportWidth * 0.065f);

      // Create our menu entries.
      MenuItem buttonA =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/ButtonA"),
        height, width, scaleText, titleColor);

      m_buttonAGlow =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/ButtonA"),
        height, width, scaleText, titleColor);

      // Full-screen overlays use 60 percent of the text scale.
      scaleText *= 0.6f;

      height = viewportHeight;
      width = viewportWidth;

      m_commanderGlow =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/Base/commanderGlow"),
        height, width, scaleText, titleColor);

      m_darkenImage =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/Base/commanderDark"),
        height, width, scaleText, titleColor);

      m_godRayGlow =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/Base/commanderDarkGlow"),
        height, width, scaleText, titleColor);

      m_blackRectangle =
        new MenuItem("", ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Menus/ArmoryDarkness"),
        height, width, scaleText, titleColor);

      buttonA.NewPosition
        (new Vector2(viewportWidth * 0.85f, viewportHeight * 0.85f));

      // The glow sits exactly on the A button so the additive pass brightens it.
      m_buttonAGlow.NewPosition(buttonA.Position);

      m_menuItems.Add(buttonA);

      m_sfxArrival =
        ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_intro_commander");
      m_sfxConfirm =
        ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_commanderAction");
      // The arrival sound plays as soon as content loads, at the start of the black screen.
      m_sfxArrival.Play(Global.SoundVolume, 0, 0);
    }

    /// <summary>
    /// Unloads the graphics content for this screen.
    /// </summary>
    public override void UnloadContent()
    {
      // Let it die.
      base.UnloadContent();
    }

    /// <summary>
    /// Updates the screen if it is active.
    /// </summary>
    public override void Update
      (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

      m_deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

      // Glows pulse only after the intro starts. Once confirmed they stop rising after reaching 0,
      // so they fade out and stay out.
      if (m_started)
      {
        m_commanderGlowAlpha +=
          (m_commanderGlowAlphaUp ? m_deltaTime : -m_deltaTime) * 0.6f;
        m_commanderGlowAlpha = MathHelper.Clamp(m_commanderGlowAlpha, 0f, 1f);

        m_buttonAGlowAlpha +=
          (m_buttonAGlowAlphaUp ? m_deltaTime : -m_deltaTime) * 1.5f;

        if (m_buttonAGlowAlpha >= 1f)
          m_buttonAGlowAlphaUp = false;
        else if (m_buttonAGlowAlpha <= 0f && !m_confirm)
          m_buttonAGlowAlphaUp = true;

        if (m_commanderGlowAlpha >= 1f)
          m_commanderGlowAlphaUp = false;
        else if (m_commanderGlowAlpha <= 0f && !m_confirm)
          m_commanderGlowAlphaUp = true;
      }
      else
      {
        // Before the start, the black screen holds for 2 s, then fades over the next 2 s at 0.5
        // per second. At 4 s it is forced clear.
        m_confirmedTimer += m_deltaTime;
        if (m_confirmedTimer >= 4f)
        {
          m_blackRectangleAlpha = 0f;
          m_started = true;
          m_confirmedTimer = 0f;
        }
        else if (m_confirmedTimer >= 2f)
        {
          m_blackRectangleAlpha -= m_deltaTime * 0.5f;
        }
      }

      if (m_confirm)
      {
        LerpVector3Value(ref m_textColor, m_textColors,
          ref m_textColorIndex, ref m_textColorLerp, m_textColorTime);
        m_titleColor = new Color(m_textColor);

        m_darkenImageAlpha += m_deltaTime * 0.5f;
        m_godRayGlowAlpha += m_deltaTime * 0.3f;
        // The timer restarts at 0 on start, so this counts from confirmation. Black fades in from
        // 5 s and the screen exits at 7 s.
        m_confirmedTimer += m_deltaTime;
        if (m_confirmedTimer >= 5f)
        {
          m_blackRectangleAlpha += m_deltaTime * 0.6f;
        }
        // IsExiting keeps ExitScreen from being called every frame during the transition.
        if (m_confirmedTimer >= 7f && !IsExiting)
        {
          ExitScreen();
        }
      }
    }

    /// <summary>
    /// Handles user input. Responds to pressing A or if any key is pressed.
    /// </summary>
    public override void HandleInput(InputState input)
    {
      PlayerIndex playerIndex;

      // The "A" button is used for confirming destination or confirming 
      // continuing.
      if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
      {
        // Input is ignored until the black intro has finished.
        if (m_started)
        {
          // The sound plays only on the first press. Further presses just reapply the state.
          if (!m_confirm)
          {
            m_sfxConfirm.Play(Global.SoundVolume, 0, 0);
          }
          m_confirm = true;

          // Since we will be drawing over top of the village,
          // change the current quest to after talking with the commander.
          Global.QuestManager.GameProg =
            Quests.QuestManager.GameProgress.AFTER_COMMANDER;
        }
      }
    }

    /// <summary>
    /// Lerp the Vector3 Values.
    /// </summary>
    public virtual void LerpVector3Value(ref Vector3 _value,
      Vector3[] _rollValues, ref int _index, ref float _lerp, float _time)
    {
      // Each step lasts _time divided by the number of values. With 0.5 s and 2 colours, each step
      // takes 0.25 s.
      _lerp += m_deltaTime / (_time / _rollValues.Length);
      _lerp = MathHelper.Clamp(_lerp, 0f, 1f);

      if (_index != 0)
      {
        _value = Vector3.Lerp(_rollValues[_index - 1], _rollValues[_index],
          _lerp);
      }
      else
      {
        _value = Vector3.Lerp(_rollValues[_rollValues.Length - 1],
          _rollValues[_index], _lerp);
      }

      // Stops at the last value rather than wrapping. Index 0 would lerp from the last value.
      if (_lerp == 1f && _index < _rollValues.Length - 1)
      {
        _lerp = 0f;
        _index++;
      }
    }

    /// <summary>
    /// Draws the gameplay screen. Draw BG, Rays, Text, Animations, etc.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      base.Draw(gameTime);

      SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
      SpriteFont font = ScreenManager.Font;

      spriteBatch.Begin();

      m_darkenImage.Draw(this.ScreenManager, gameTime,
        TransitionAlpha * m_darkenImageAlpha);

      // The glows are drawn additively in a separate batch. The opaque overlays come before and
      // after them.
      spriteBatch.End();
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

      m_commanderGlow.Draw(this.ScreenManager, gameTime,
        TransitionAlpha * m_commanderGlowAlpha);
      m_buttonAGlow.Draw(this.ScreenManager, gameTime,
        TransitionAlpha * m_buttonAGlowAlpha);
      // God rays ignore TransitionAlpha, so they stay visible during the screen's exit fade.
      m_godRayGlow.Draw(this.ScreenManager, gameTime,
        m_godRayGlowAlpha);

      spriteBatch.End();
      spriteBatch.Begin();

      m_blackRectangle.Draw(this.ScreenManager, gameTime,
        m_blackRectangleAlpha);

      // Draw the title text until the introduction has started.
      if (!m_started)
      {
        spriteBatch.DrawString(font, m_menuTitle, m_titlePosition,
          m_titleColor * TransitionAlpha, 0, m_titleOrigin, m_titleScale,
          SpriteEffects.None, 0);
      }

      spriteBatch.End();
    }

    /// <summary>
    /// When the user cancels the main menu chooses next screen from menu 
    /// storyline.
    /// </summary>
    protected override void  OnCancel(PlayerIndex playerIndex)
    {
      ScreenManager.Accepted();
      this.ExitScreen();
    }

    /// <summary>
    /// Remove the screen and move onto the next one.
    /// </summary>
    protected override void RemovingScreen()
    {
      base.RemovingScreen();
      // Leaving always continues to the village, whether through confirm or cancel.
      LoadingScreen.Load(ScreenManager, false,
        ControllingPlayer ?? PlayerIndex.One,
        new VillageScreen());
    }
  }
}
