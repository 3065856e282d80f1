#region Using Statements


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Evnelio
{
  /// <summary>
  /// Time spell dash effect
  /// </summary>
  class TimeFX : ModelFX
  {
    #region Initialization

    /// <summary>
    /// Constructor
    /// </summary>
    public TimeFX()
    {
      // Index 3 with lerp 1 rests on the last step toward zero, so the effect starts dark.
      m_ambients = new Vector3[] { Vector3.Zero, new Vector3(1), 
        new Vector3(1), new Vector3(0.5f), Vector3.Zero };
      m_ambientTime = 0.5f;
      m_ambientLerp = 1f;
      m_ambientIndex = 3;

      m_scales = new float[] { 0.5f, 1f };
      m_scaleTime = 0.5f;
      m_scaleLerp = 1f;
      m_scaleIndex = 1;

      LoadModel(Global.ScreenManager.Game.Content.Load<Model>
        ("Models/Effects/fx_swordTimeSpellDash"));
      LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>
        ("Textures/Effects/tex_timeCircleFX"));
    }
    #endregion

    /// <summary>
    /// Draws the model effect
    /// </summary>
    public override void Draw()
    {
      // Disable depth testing
      DepthStencilState cache =
        Global.Game.ScreenManager.GraphicsDevice.DepthStencilState;
      // Depth testing is off so the dash effect draws over geometry. The previous state is
      // restored afterwards so later draws are unaffected.
      Global.Game.ScreenManager.GraphicsDevice.DepthStencilState =
        DepthStencilState.None;

      // Let base handle it
      base.Draw();

      // Restore depth stencil state
      Global.Game.ScreenManager.GraphicsDevice.DepthStencilState = cache;
    }
  }
}
