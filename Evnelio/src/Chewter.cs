#region File Description
//-----------------------------------------------------------------------------
// Chewter.cs
//
// Code for behavior of chewter chew ring monster
//-----------------------------------------------------------------------------
#endregion
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Evnelio.Physics;
using XNAnimation;

#endregion

namespace Evnelio
{
  /// <summary>
  /// Ground enemy that spits projectiles. It patrols, chases the player, stops at platform edges
  /// and picks ranged attacks by distance to the player.
  /// </summary>
  class Chewter : Enemy
  {
    #region Fields

    // The character's model
    protected Model m_projectileModel;

    // The character's texture
    protected Texture2D m_projectileTexture;

    // Custom sound effects
    protected SoundEffect m_sfxDeath, m_sfxTaunt, m_sfxGrunt, m_sfxSpit,
      m_sfxHit;

    /// <summary>
    /// These particle systems are shared by every projectile. Each projectile only gets its own
    /// emitter.
    /// </summary>
    protected Particles.ChewterFX m_chewFx;
    protected Particles.ChewterExplosionFX m_explFx;

    // Health
    protected int m_default_health = 15;

    // The vector used to check the end of a platform
    protected Vector2 m_endCheckVec = new Vector2(2f, 0f);

    // The vector used to check for block below end of platform
    protected Vector2 m_endCheckDownVec = new Vector2(0f, -2f);

    // Tags that block line of sight
    protected string[] m_endCheckBlockers = { "Level" };

    /// <summary>
    /// Squared average range of each action, index-aligned with m_actions. It is compared against
    /// m_distToPlayerSqr.
    /// </summary>
    protected float[] m_actionRanges;
    #endregion

    #region Initialization

    /// <summary>
    /// Constructor
    /// </summary>
    public Chewter()
    {
      // Set health
      m_health = m_default_health;

      // Set how fast the animation is played when running
      m_runAnimSpeedMultiplier = 0.167f;

      // Set the range the enemy can see the player
      m_sightRange = 20F;

      // Set the distance where enemy is at short range
      m_shortDistance = 25F;

      // Initialize projectile structs
      for (int c = 0; c < m_projectiles.Length; c++)
        m_projectiles[c] = new Projectile();
    }
    #endregion

    #region Loading methods

    /// <summary>
    /// Loads character's sound effects
    /// </summary>
    protected override void LoadSounds()
    {
      // Load character's sound effects
      m_sfxDeath = Global.ScreenManager.Game.Content.Load<SoundEffect>
      ("Audio/Sounds/sfx_chew_death");
      m_sfxTaunt = Global.ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_chew_taunt");
      m_sfxGrunt = Global.ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_chew_grunt");
      m_sfxSpit = Global.ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_chew_spit");
      m_sfxHit = Global.ScreenManager.Game.Content.Load<SoundEffect>
        ("Audio/Sounds/sfx_chew_hit");
    }

    /// <summary>
    /// Loads character's model
    /// </summary>
    public override void LoadModel(SkinnedModel _model)
    {
      base.LoadModel(_model);
      m_projectileModel = Global.ScreenManager.Game.Content.
        Load<Model>("Models/Effects/fx_chewterShot");
    }

    /// <summary>
    /// Loads character's texture
    /// </summary>
    public override void LoadTexture(Texture2D _texture)
    {
      base.LoadTexture(_texture);
      m_projectileTexture = Global.ScreenManager.Game.Content.
        Load<Texture2D>("Textures/Effects/tex_chewterShot");
    }

    /// <summary>
    /// Runs after base init, so m_projectileModel, m_projectileTexture, m_shots and m_actions must
    /// already be loaded.
    /// </summary>
    protected override void LateInit()
    {
      base.LateInit();

      // Unit square hitbox as a template. Each projectile gets its own copy below, so they don't
      // share one polygon.
      Polygon poly = new Polygon();
      poly.Tag = "Projectile";
      poly.Points.Add(new Vector2(-0.5f, -0.5f));
      poly.Points.Add(new Vector2(-0.5f, 0.5f));
      poly.Points.Add(new Vector2(0.5f, 0.5f));
      poly.Points.Add(new Vector2(0.5f, -0.5f));
      poly.BuildEdgesOrdered();

      m_chewFx = new Particles.ChewterFX(Global.Game.ScreenManager.Game, Global.Game.content);
      m_chewFx.Initialize();

      m_explFx = new Particles.ChewterExplosionFX(Global.Game.ScreenManager.Game, Global.Game.content);
      m_explFx.Initialize();

      // Initialize projectile structs
      for (int c = 0; c < m_projectiles.Length; c++)
      {
        // Throws if the projectile model has no meshes. Only the first mesh is used.
        m_projectiles[c].Mesh = m_projectileModel.Meshes[0];
        m_projectiles[c].Texture = m_projectileTexture;
        m_projectiles[c].Polygon = new Polygon(poly);
        m_projectiles[c].Scale = 1.5f;

        m_projectiles[c].ParticleSystem = m_chewFx;
        m_projectiles[c].ParticleEmitter =
          new Particles.ParticleEmitter(m_chewFx, 35, m_position3d);
        // Emitters start off and are only switched on while a shot or explosion is active.
        m_projectiles[c].ParticleEmitter.Enabled = false;

        m_projectiles[c].ExplosionSystem = m_explFx;
        m_projectiles[c].ExplosionEmitter =
          new Particles.ParticleEmitter(m_explFx, 100, m_position3d);
        m_projectiles[c].ExplosionEmitter.Enabled = false;
      }

      // Long distance is the largest MaxRange of any shot, squared below. For example, max ranges
      // 6 and 9 give 81.
      m_longDistance = 0f;
      foreach (var shot in m_shots)
      {
        if (shot.MaxRange > m_longDistance)
          m_longDistance = shot.MaxRange;
      }

      // Squared so it can be compared directly with m_distToPlayerSqr without a square root.
      m_longDistance = m_longDistance * m_longDistance;

      m_actionRanges = new float[m_actions.Length];
      float actionRange = 0f;

      for (int c = 0; c < m_actions.Length; c++)
      {
        // Attacks[i].Y is an index into m_shots. The range is the mean MaxRange of the action's
        // attacks, then squared. For example, ranges 4 and 8 give 6, stored as 36. An action with
        // no attacks divides 0 by 0 and stores NaN.
        actionRange = 0f;
        for (int i = 0; i < m_actions[c].Attacks.Length; i++)
        {
          actionRange += m_shots[(int)m_actions[c].Attacks[i].Y].MaxRange;
        }
        actionRange = actionRange / m_actions[c].Attacks.Length;
        m_actionRanges[c] = actionRange * actionRange;
      }
    }

    public override void Destroy()
    {
      // Let base handle it
      base.Destroy();
    }
    #endregion

    #region Update methods

    /// <summary>
    /// Updates the enemy and its particle effects
    /// </summary>
    public override void Update(GameTime gameTime)
    {
      // Let base handle it
      base.Update(gameTime);

      // Particle systems are per enemy, so they advance here even when no projectile is live.
      m_chewFx.Update(gameTime);
      m_explFx.Update(gameTime);
    }

    /// <summary>
    /// Called when the enemy dies
    /// </summary>
    protected override void ToDead()
    {
      base.ToDead();

      // Play sound
      Global.Game.Play2DSound(m_sfxDeath, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
    }

    protected override void ToTaunt()
    {
      // Let base handle it
      base.ToTaunt();

      // Reset so the taunt sound can play again at the start of the new animation.
      m_tauntSoundPlayed = false;
    }

    protected override void Taunt()
    {
      // Let base handle it
      base.Taunt();

      // The sound plays once within the first 50 ms of the clip. The flag clears in the last 50
      // ms, so a looping taunt replays it each cycle.
      if (!m_tauntSoundPlayed && m_animationController.Time.TotalMilliseconds <= 50.0)
      {
        Global.Game.Play2DSound(m_sfxTaunt, Global.Game.RandomFloat(-0.3f, 0.3f), m_position);
        m_tauntSoundPlayed = true;
      }
      else if (m_tauntSoundPlayed && 
        m_animationController.Time.TotalMilliseconds >= 
        m_animationController.AnimationClip.Duration.TotalMilliseconds - 50.0)
      {
        m_tauntSoundPlayed = false;
      }
    }

    /// <summary>
    /// Called when enemy starts pursuing the player
    /// </summary>
    protected override void ToPursuing()
    {
      base.ToPursuing();

      // Let idle handle it
      ToIdle();
    }

    /// <summary>
    /// Called when the entity is pursuing
    /// </summary>
    protected override void Pursuing()
    {
      // Let base handle it
      base.Pursuing();

      // Line of sight for jump
      bool jumpEndCheck = false;
      // Each check is true when that side is an edge, a drop or a step, or is blocked by a nearby
      // enemy.
      bool backEndCheck = false;

      // Get distance from end point
      float distFromGround = CheckGroundIrregularity(m_endCheckVec);
      // The ground distance is squared. Anything outside 0.95 to 1.45 units below the probe counts
      // as irregular. A return of 0 means the side is walled or has no ground hit.
      if (distFromGround > 1.45f * 1.45f || 
        distFromGround < 0.95f * 0.95f ||
        m_nearEnemy && m_nearEnemyInfront)
      {
        jumpEndCheck = true;
      }

      distFromGround = CheckGroundIrregularity(-m_endCheckVec);
      if (distFromGround > 1.45f * 1.45f ||
        distFromGround < 0.95f * 0.95f ||
        m_nearEnemy && m_nearEnemyInback)
      {
        backEndCheck = true;
      }

      bool shootCheck = false;

      // Player beyond the longest shot range: close in, or taunt if the way ahead is an edge. No
      // action is chosen this frame.
      if (m_distToPlayerSqr > m_longDistance)
      {
        if (!jumpEndCheck && m_currentState != Enemy.CharState.RUN)
        {
          UpdateFacing(Global.Game.Player.Position);
          ToRun();
        }
        else if (jumpEndCheck && m_currentState != Enemy.CharState.TAUNT)
        {
          UpdateFacing(Global.Game.Player.Position);
          ToTaunt();
        }
        shootCheck = true;
      }
      else if (m_distToPlayerSqr < m_shortDistance)
      {
        bool turnAroundCheck = false;

        // The player vector points opposite the movement facing, so the player is behind.
        if ((m_movementFacing == Facing.RIGHT && m_vecToPlayer.X > 0) ||
          (m_movementFacing == Facing.LEFT && m_vecToPlayer.X < 0))
        {
          turnAroundCheck = true;
        }

        if (turnAroundCheck && !backEndCheck)
        { 
          // If player is behind and isn't near the end of the platform, turn around
          UpdateFacing(m_position - m_vecToPlayer);
          if (m_currentState != Enemy.CharState.RUN)
            ToRun();
          shootCheck = true;
        }
        else if (!turnAroundCheck && !jumpEndCheck)
        { 
          // If player is in front and chewter isn't near the end of the platform, 
          // run at the player
          if (m_currentState != Enemy.CharState.RUN)
            ToRun();
          shootCheck = true;
        }
        else
        {
          // Near the end of the platform we stop
          UpdateFacing(Global.Game.Player.Position);
          if (m_currentState != Enemy.CharState.IDLE)
            ToIdle();
        }
      }

      // The 1-unit margins keep an action from being picked right on the short or long boundary.
      // An edge behind also forces an action.
      if (!shootCheck && m_aiState != Enemy.AIState.ACTION)
      {
        if (m_distToPlayerSqr < m_longDistance - 1 && 
          m_distToPlayerSqr > m_shortDistance + 1 ||
          backEndCheck)
        {
          // Choose action
          UpdateFacing(Global.Game.Player.Position);
          // Picks the first action whose range is shorter than the player's distance, otherwise
          // the last one. Then it rolls uniformly among actions 0 to that index, so m_actions is
          // expected to be ordered from longest range to shortest.
          int range = m_actionRanges.Length - 1;
          for (int c = 0; c < m_actionRanges.Length; c++)
          {
            if (m_actionRanges[c] < m_distToPlayerSqr)
            {
              range = c;
              // Setting c past the end acts as a break.
              c = m_actionRanges.Length;
            }
          }

          int action = Global.Game.Random.Next(range + 1);

          // Perform action
          ToAction(action);
        }
      }
    }

    public override void PlayerInSight()
    {
      // Let base handle it
      base.PlayerInSight();

      // Won't interrupt waiting, stunned or mid-action states.
      if (m_currentState != CharState.DEAD && 
        m_aiState != AIState.WAITING &&
        m_aiState != AIState.AISTUNNED &&
        m_aiState != AIState.ACTION)
        ToPursuing();
    }

    public override void PlayerOutOfSight()
    {
      // Let base handle it
      base.PlayerOutOfSight();

      if (m_currentState != CharState.DEAD && 
        m_aiState != AIState.AISTUNNED &&
        m_aiState != AIState.ACTION)
      {
        ToIdling();
      }
    }

    public override void Damage(int _damage)
    {
      // Mob 301004 ignores all damage.
      if (MobID != 301004)
        base.Damage(_damage);
    }
    #endregion

    #region Movement methods

    /// <summary>
    /// Casts forward along the facing by _checkVec, then down by m_endCheckDownVec. It returns the
    /// squared distance to the ground hit, or 0 if the forward path is blocked by level geometry.
    /// </summary>
    protected virtual float CheckGroundIrregularity(Vector2 _checkVec)
    {
      float distFromGround = 0f;

      // The facing enum value is used as a sign, so -m_endCheckVec probes behind.
      Vector2 rayCastAhead = m_polygon.Center +
        _checkVec * (int)m_movementFacing;

      Vector2 rayCastDown = rayCastAhead + m_endCheckDownVec;

      RayCastResult result =
        CollisionDetection.RayCast(rayCastAhead, rayCastDown,
        Global.Game.ColliderList, m_endCheckBlockers);

      if (!CollisionDetection.RayCast(m_polygon.Center, rayCastAhead,
        Global.Game.ColliderList, m_endCheckBlockers).Intersect)
      {
        // Find distance to the new ground
        distFromGround = Vector2.
          DistanceSquared(rayCastAhead, result.IntersectPoint);
      }

      return distFromGround;
    }
    #endregion

    #region Collision methods

    protected override void NearEnemy(Enemy _enemy)
    {
      // Flags are set here and read by Pursuing to treat a neighbour as a platform end.
      m_nearEnemy = true;

      // Check direction first
      bool infront = false;
      if (m_movementFacing == Facing.LEFT)
      {
        if (_enemy.Position.X < m_position.X)
          infront = true;
      }
      else
      {
        if (_enemy.Position.X > m_position.X)
          infront = true;
      }

      // Enemy moves away
      if (infront)
      {
        // If chasing a far away player, wait
        if (m_aiState == AIState.PURSUING && m_distToPlayerSqr > m_longDistance)
        {
          // Only waits if the player is far. Otherwise the chewter keeps engaging despite the
          // blockage.
          ToWaiting(2f);
        }
        else if (m_aiState == AIState.PATROLLING)
        {
          ToIdling();
        }
        m_nearEnemyInfront = true;
      }
      else
      {
        m_nearEnemyInback = true;
      }
    }
    #endregion

    #region Animation Event methods

    /// <summary>
    /// Called when chewter boss starts shooting
    /// </summary>
    protected override void ShootStart()
    {
      // Let base handle it
      base.ShootStart();

      // Play sound
      Global.Game.Play2DSound(m_sfxGrunt, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
    }

    /// <summary>
    /// Called when chewter boss is shooting (missile fires)
    /// </summary>
    protected override void ShootSwoosh()
    {
      // Let base handle it
      base.ShootSwoosh();

      // Play sound
      Global.Game.Play2DSound(m_sfxSpit, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
    }
    #endregion
  }
}
