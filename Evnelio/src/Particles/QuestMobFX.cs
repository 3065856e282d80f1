/*
 * Supplies the settings for a particle effect drawn with the monster quest texture, by overriding
 * InitializeSettings to fill in the settings object handed over by the ParticleSystem base class.
 */
namespace Evnelio.Particles
{
  #region Using Statements

  using System;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Content;
  
  #endregion

  class QuestMobFX : ParticleSystem
  {
    #region Initialization

    /// <summary>
    /// Constructor
    /// </summary>
    public QuestMobFX(Game game, ContentManager content)
      : base(game, content)
    {
    }

    /// <summary>
    /// For particle settings
    /// </summary>
    protected override void InitializeSettings(ParticleSettings settings)
    {
      settings.TextureName = "Textures/Effects/tex_monsterQuest";

      // At most 25 particles exist at once, and each one lives for the 1.5 second duration.
      settings.MaxParticles = 25;

      settings.Duration = TimeSpan.FromSeconds(1.5f);

      settings.MinHorizontalVelocity = -2;
      settings.MaxHorizontalVelocity = 2;

      settings.MinVerticalVelocity = -1;
      // The vertical range from -1 to 5 is skewed upward, so most particles rise while drifting up
      // to 2 units to either side.
      settings.MaxVerticalVelocity = 5;

      // Zero sensitivity keeps the emitter's own movement from adding to particle velocity.
      settings.EmitterVelocitySensitivity = 0f;
      settings.EndVelocity = 0.3f;

      settings.MinRotateSpeed = -3;
      settings.MaxRotateSpeed = 3;

      settings.MinStartSize = 0.7f;
      settings.MaxStartSize = 0.9f;

      // The end size range equals the start size range, so particles stay about the same size as
      // they fade.
      settings.MinEndSize = 0.7f;
      settings.MaxEndSize = 0.9f;


      // Set the total particle color of effect (Controls Opacity)
      settings.BlendState = BlendState.Additive;

      // Only red and green vary, giving a tint between light blue and white; with additive
      // blending, darker colors also look more transparent.
      settings.MinColor = new Color(0.8f, 0.8f, 1f);
      settings.MaxColor = new Color(1f, 1f, 1f);
    }
    #endregion
  }
}
