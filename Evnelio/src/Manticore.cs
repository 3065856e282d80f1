/*
 * Defines a heavy enemy that picks an attack from its distance to the player and to the segment
 * between its first two waypoints. The constructor sets health, the distance thresholds and blank
 * projectiles. LateInit reads the waypoints and fills each projectile with a mesh, a collision
 * square, a trail and an explosion emitter; all emitters share one particle system, which Update
 * advances. Sight callbacks switch between pursuing and idling unless the enemy is dead, stunned
 * or mid-action. Swoosh callbacks play sounds chosen by the running animation clip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using XNAnimation;
using Evnelio.Physics;

namespace Evnelio
{
    class Manticore : Enemy
    {
        /// <summary>
        /// Extra distance, beyond half the path length, that the player may be from the path's
        /// middle before Pursuing forces a dash; with waypoints 10 apart the limit is 5 + 8.5 =
        /// 13.5.
        /// </summary>
        protected const float DASH_MAX_DIST_FROM_PATH = 8.5f;

        protected Model m_projectileModel;
        protected Texture2D m_projectileTexture;

        /// <summary>
        /// Midpoint and half length of the segment between waypoints 0 and 1, set in LateInit.
        /// </summary>
        protected Vector2 m_pathMid;
        protected float m_pathHalfLength;

        protected SoundEffect m_sfxDash, m_sfxDeath, m_sfxHorn, m_sfxThrow, m_sfxSlash;

        protected Particles.ManticoreExplosionFX m_explFx;

        /// <summary>
        /// Starting health, copied into m_health by the constructor.
        /// </summary>
        protected int m_default_health = 15;

        /// <summary>
        /// Ground probe for CheckGroundIrregularity: it starts 3.5 units to the side of the polygon
        /// centre and is cast 2 units down, with m_endCheckBlockers passed as the ray cast's tag
        /// list.
        /// </summary>
        protected Vector2 m_endCheckVec      = new Vector2(3.5f, 0);
        protected Vector2 m_endCheckDownVec  = new Vector2(0.0f, -2);
        protected string[] m_endCheckBlockers = new string[] { "Level" };

        /// <summary>
        /// Indexes of the manticore's actions in its XML data, in this order.
        /// </summary>
        protected new enum Actions
        {
            DASH,
            THROW,
            HEAVY_SLASH,
            QUICK_SLASH_2
        }




        public Manticore()
            : base()
        {
            m_health = m_default_health;
            m_runAnimSpeedMultiplier = 0.167f;
            
            // Pursuing compares the player's horizontal distance against these in descending
            // order: above 8 it throws or dashes, above 6 it uses the heavy slash, above 2.8 the
            // quick slash, otherwise close-range handling; beyond 15 in full distance it always
            // dashes.
            m_sightRange = 20.0f;
            m_veryShortDistance = 2.8f;
            m_shortDistance = 6.0f;
            m_mediumDistance = 8.0f;
            m_longDistance = 15.0f;
            m_distForNearEnemy = 4f;

            // Projectiles get blank objects here; their mesh, texture and collision are set in
            // LateInit once the model and textures are loaded.
            for (int i = 0; i != m_projectiles.Length; ++i)
                m_projectiles[i] = new Projectile();

            IsHeavy = true;
        }

        protected override void LoadSounds()
        {
            // Each of these names is in the game's preload list, so the loads come from the
            // content cache.
            m_sfxDash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_mant_dash");
            m_sfxDeath = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_mant_death");
            m_sfxHorn = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_mant_horn");
            m_sfxThrow = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_mant_throw");
            m_sfxSlash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_monster_slash");
        }

        public override void LoadModel(SkinnedModel _model)
        {
            base.LoadModel(_model);

            // Spike model whose first mesh LateInit gives to every projectile.
            m_projectileModel = Global.ScreenManager.Game.Content.Load<Model>("Models/Effects/fx_manticoreSpike");
        }
        public override void LoadTexture(Texture2D _texture)
        {
            base.LoadTexture(_texture);

            // Trail texture handed to each projectile's TrailRenderer in LateInit.
            m_projectileTexture = Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_trailManticore");
        }

        protected override void LateInit()
        {
            base.LateInit();

            // Waypoints at (0,0) and (10,0) give midpoint (5,0) and half length 5; at least two
            // waypoints must exist.
            m_pathMid = (m_waypoints[0] + m_waypoints[1]) * 0.5f;
            m_pathHalfLength = Vector2.Distance(m_waypoints[0], m_waypoints[1]) * 0.5f;

            // Init projectile
            Physics.Polygon polygon = new Physics.Polygon();
            // A one-unit square around the origin, used as a template: each projectile receives
            // its own copy built from it.
            polygon.Tag = "Projectile";
            polygon.Points.Add(new Vector2(-0.5f, -0.5f));
            polygon.Points.Add(new Vector2(-0.5f,  0.5f));
            polygon.Points.Add(new Vector2( 0.5f,  0.5f));
            polygon.Points.Add(new Vector2( 0.5f, -0.5f));
            polygon.BuildEdgesOrdered();
            // The TrailRenderer's basic effect
            BasicEffect basicEffect = new BasicEffect(Global.Game.ScreenManager.GraphicsDevice);

            // One explosion system serves all projectiles; each projectile has its own emitter,
            // created disabled at the manticore's position at this moment.
            m_explFx = new Particles.ManticoreExplosionFX(Global.Game.ScreenManager.Game, Global.Game.content);
            m_explFx.Initialize();
            for (int i = 0; i != m_projectiles.Length; ++i)
            {
                m_projectiles[i].Mesh = m_projectileModel.Meshes[0];
                // Projectiles reuse the manticore's own texture, while the loaded trail texture
                // goes only to the trail renderers, which all share one BasicEffect.
                m_projectiles[i].Texture = m_texture;
                m_projectiles[i].Polygon = new Physics.Polygon(polygon);
                m_projectiles[i].TrailRenderer = new TrailRenderer(basicEffect);
                m_projectiles[i].TrailRenderer.LoadTexture(m_projectileTexture);
                m_projectiles[i].TrailRenderer.LifeTime = 0.4f;
                m_projectiles[i].TrailRenderer.MinDist = 1.5f;
                m_projectiles[i].TrailRenderer.Width = 1f;
                m_projectiles[i].ExplosionSystem = m_explFx;
                m_projectiles[i].ExplosionEmitter = new Particles.ParticleEmitter(m_explFx, 100f, m_position3d);
                m_projectiles[i].ExplosionEmitter.Enabled = false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The shared explosion system is advanced once per manticore update, not once per
            // projectile.
            m_explFx.Update(gameTime);
        }

        public override void DrawAdditive(GameTime gameTime)
        {
            base.DrawAdditive(gameTime);
        }






        protected override void ToDead()
        {
            base.ToDead();

            // Every sound in this class passes a random value between -0.2 and 0.2 together with
            // the manticore's position.
            Global.Game.Play2DSound
            (
                m_sfxDeath,
                Global.Game.RandomFloat(-0.2f, 0.2f),
                m_position
            );
        }

        protected override void ToPursuing()
        {
            base.ToPursuing();

            ToIdle();
        }

        protected override void Pursuing()
        {
            base.Pursuing();

            // Dashes first if the player is beyond long range or outside the path zone: with
            // midpoint (5,0) and half length 5, a player at (20,0) is 15 away, which is over 13.5.
            if (m_vecToPlayer.Length() > m_longDistance ||
                Vector2.Distance(Global.Game.Player.Position, m_pathMid) > m_pathHalfLength + DASH_MAX_DIST_FROM_PATH)
            {
                ToAction((int)Actions.DASH);
                return;
            }

            if (m_distToPlayerX > m_mediumDistance)
            {
                // Aims 3 units short of the player on the manticore's side, then asks
                // CheckDashIntersect where a dash toward that point would stop; only X still
                // matters after Y is overwritten with the target's.
                Vector2 target = Global.Game.Player.Position + Vector2.Normalize(m_position - Global.Game.Player.Position) * 3;
                Vector2 reached = CheckDashIntersect(target);
                reached.Y = target.Y;
                // A stopping point within 0.1 units of the target (squared distance under 0.01)
                // chooses THROW; a shortened result chooses DASH.
                if (Vector2.DistanceSquared(reached, target) < 0.010000001f)
                    ToAction((int)Actions.THROW);
                else
                    ToAction((int)Actions.DASH);
            }
            else if (m_distToPlayerX > m_shortDistance)
                ToAction((int)Actions.HEAVY_SLASH);
            else if (m_distToPlayerX > m_veryShortDistance)
                ToAction((int)Actions.QUICK_SLASH_2);
            else
            {
                // Very close with the player's offset Y above 2, a dash is chosen instead of
                // standing still.
                if (m_distToPlayerX < m_veryShortDistance && m_vecToPlayer.Y > 2f)
                {
                    ToAction((int)Actions.DASH);
                }
                else if (m_aiState != AIState.ACTION)
                {
                    // Outside actions, a ground hit 1.4 to 1.6 units below the probe start counts
                    // as even ground; any other distance makes it face the player and go idle,
                    // unless it is taunting.
                    float dist = CheckGroundIrregularity();
                    if (dist > 1.6f || dist < 1.4f)
                    {
                        if (m_currentState != CharState.TAUNT)
                        {
                            UpdateFacing(Global.Game.Player.Position);
                            ToIdle();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the player is in sight, waiting is replaced by pursuit.
        /// </summary>
        protected override void ToWaiting(float _time)
        {
            if (!m_playerInSight)
                base.ToWaiting(_time);
            else
                ToPursuing();
        }
        public override void PlayerInSight()
        {
            base.PlayerInSight();

            // Waiting also blocks pursuit here, whereas PlayerOutOfSight has no waiting check and
            // can send a waiting manticore to idling.
            if (m_currentState != CharState.DEAD &&
                m_aiState != AIState.WAITING &&
                m_aiState != AIState.AISTUNNED &&
                m_aiState != AIState.ACTION)
                ToPursuing();
        }
        public override void PlayerOutOfSight()
        {
            base.PlayerOutOfSight();

            if (m_currentState != CharState.DEAD &&
                m_aiState != AIState.AISTUNNED &&
                m_aiState != AIState.ACTION)
                ToIdling();
        }

        protected virtual float CheckGroundIrregularity()
        {
            // Multiplying by the int value of m_movementFacing puts the probe on the facing side;
            // the result is the distance from the probe start to the hit point.
            Vector2 start = m_polygon.Center + m_endCheckVec * (int)m_movementFacing;
            Vector2 end = start + m_endCheckDownVec;
            RayCastResult res = CollisionDetection.RayCast(start, end, Global.Game.ColliderList, m_endCheckBlockers);
            return Vector2.Distance(start, res.IntersectPoint);
        }

        protected override void AttackSwoosh()
        {
            base.AttackSwoosh();

            // The slash sound plays for the Quick and Heavy clips and the horn for Quick2; any
            // other clip plays nothing here.
            string clipName = m_animationController.AnimationClip.Name;
            if (clipName == "Quick" || clipName == "Heavy")
            {
                Global.Game.Play2DSound
                (
                    m_sfxSlash,
                    Global.Game.RandomFloat(-0.2f, 0.2f),
                    m_position
                );
            }
            else if (clipName == "Quick2")
            {
                Global.Game.Play2DSound
                (
                    m_sfxHorn,
                    Global.Game.RandomFloat(-0.2f, 0.2f),
                    m_position
                );
            }
        }
        protected override void ShootSwoosh()
        {
            base.ShootSwoosh();

            // Every shoot swoosh also plays the throw sound.
            Global.Game.Play2DSound
            (
                m_sfxThrow,
                Global.Game.RandomFloat(-0.2f, 0.2f),
                m_position
            );
        }
    }
}
