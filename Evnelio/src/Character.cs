/*
 * Base class for animated skinned-model characters that move and collide on a 2D plane and are
 * drawn in 3D. Each Update runs LateInit once, then turns and moves the character, fades any hurt
 * flash, advances the push cooldown, handles animation clip settings and queued follow-up clips,
 * and ticks poison stacks that deal damage over time. CheckCollisions, Gravity and SlowDown are
 * not called from Update here. CheckCollisions sums push-out vectors from the shared
 * Global.Game.ColliderList, fires the NearEnemy, Land and TakeOff hooks, and adds the push-out to
 * the velocity that UpdatePosition applies. LoadModel must run before Update or Draw, because both
 * use the animation controller it creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Evnelio.Physics;
using XNAnimation;
using Evnelio.Particles;

namespace Evnelio
{
    class Character : DrawableGameComponent
    {
        /// <summary>
        /// About a quarter turn in radians. It is scaled by m_currentFacing, so facing 1 gives
        /// +1.5707, facing -1 gives -1.5707, and facing 0 partway through a turn gives 0.
        /// </summary>
        protected const float RIGHT_ROTATION = 1.5707f;
        protected const float DEFAULT_GRAVITY = 1f;
        /// <summary>
        /// How many CheckCollisions calls in a row must push the character upward before it counts
        /// as landed. It is also the cap for m_framesOnGround.
        /// </summary>
        protected const int FRAMES_ON_GROUND = 2;

        /// <summary>
        /// Compared with the collider index in CheckCollisions, so the character skips its own
        /// polygon. A value of 0 also turns off the enemy proximity check.
        /// </summary>
        public float ID;

        protected float m_frameSkip, m_frameSkipAmount;

        protected SkinnedModel m_model;
        protected Texture2D m_texture;
        
        protected XNAnimation.Controllers.AnimationController m_animationController;
        /// <summary>
        /// False after a cross-fade until the controller reports the new clip by name. Only then
        /// are speed, loop and direction applied.
        /// </summary>
        protected bool m_animSettingsApplied;
        protected string m_animName;
        protected float m_animSpeed;
        protected bool m_animLoop;
        protected bool m_animForward;
        /// <summary>
        /// Time since a queued follow-up clip was set. When it reaches m_animTime, the clip in
        /// m_nextAnimName starts.
        /// </summary>
        protected float m_animTimer;
        protected float m_animTime;
        protected string m_nextAnimName;

        protected Vector3 m_defaultAmbient;
        protected Vector3 m_defFlashAmbient;
        protected Vector3 m_flashAmbient;
        protected float m_flashSpeed;

        protected Vector3 m_effectDiffuse;
        protected Vector3 m_effectAmbient;

        /// <summary>
        /// Progress from 0 to 1 of the fade from m_flashAmbient back to m_defaultAmbient.
        /// </summary>
        protected float m_flashLerpValue;
        protected bool m_flashing;
        
        protected Polygon m_polygon;
        protected Vector2[] m_polygonPoints;
        protected List<string> m_disabledColliders;
        protected bool m_collideWithPlayer;
        protected Polygon m_weapPolygon;

        protected Vector2 m_position;
        protected Vector2 m_lastPosition;
        protected Vector3 m_position3d;
        protected Vector2 m_velocity;
        /// <summary>
        /// Sum of the minimum translation vectors from the latest CheckCollisions. It is added to
        /// m_velocity there, and half of it is taken back off in UpdatePosition.
        /// </summary>
        protected Vector2 m_collisionVelocity;
        protected float m_rotation;
        protected float m_rotationZ;
        protected float m_slowSpeed;
        protected float m_gravityForce;
        /// <summary>
        /// Counts up until it passes m_pushCooldown. Push only acts once it has reached the
        /// cooldown.
        /// </summary>
        protected float m_pushTimer;
        protected float m_pushCooldown;
        
        /// <summary>
        /// Set on the first Update so LateInit runs exactly once, after construction.
        /// </summary>
        protected bool m_lateInit;

        protected float m_distForNearEnemy;

        // Rotation
        protected enum Facing { LEFT = -1, RIGHT = 1 }
        protected Facing m_movementFacing;
        /// <summary>
        /// Blended facing between -1 (left) and 1 (right), driven by m_rotationLerp from
        /// m_startRotation to m_endRotation.
        /// </summary>
        protected float m_currentFacing;
        protected float m_rotationLerp;
        protected float m_rotationLerpSpeed;
        protected float m_startRotation, m_endRotation;
       
        protected int m_health, m_healthMax;
        protected bool m_alive;
        protected bool m_deathComplete;
        /// <summary>
        /// Counts consecutive collision checks with an upward push, up to FRAMES_ON_GROUND. Any
        /// check without one resets it to 0.
        /// </summary>
        protected int m_framesOnGround;
        protected bool m_onGround;
        /// <summary>
        /// True on any check with an upward push. m_onGround instead needs FRAMES_ON_GROUND checks
        /// in a row.
        /// </summary>
        protected bool m_touchingGround;

        protected ParticleEmitter m_poisonEmitter;
        protected PoisonedFX m_poisonedFX;

        protected List<PoisonStack> m_poisonStacks;

        /// <summary>
        /// A struct, so Update changes a copy and writes it back into the list. timer is elapsed
        /// seconds, hitTime is the elapsed time of the next hit, baseHitTime is the gap between
        /// hits, and time is the total lifetime.
        /// </summary>
        public struct PoisonStack
        {
            public int damage;
            public float timer, time, hitTime, baseHitTime;
        }

        /// <summary>
        /// Sets up the collision polygon, the poison stacks and their particles, and the defaults
        /// that subclasses may override: ambient 2 as in Player.Reinit, a red hurt flash fading in
        /// 0.25 s, a 0.1 s turn, full gravity, a 0.3 s push cooldown and a near-enemy gap of 3.
        /// Faces right and loads the sounds; LoadSounds runs before the derived constructor body.
        /// </summary>
        public Character()
            : base(Global.ScreenManager.Game)
        {
            m_polygon = new Polygon();
            m_disabledColliders = new List<string>();
            m_poisonStacks = new List<PoisonStack>();

            // m_effectAmbient is the colour actually drawn. m_defaultAmbient is the colour it
            // returns to once a flash ends.
            m_effectAmbient = m_defaultAmbient = new Vector3(2f);
            m_effectDiffuse = Vector3.One;
            m_defFlashAmbient = new Vector3(2f, 0.5f, 0.5f);
            m_flashSpeed = 4f;

            m_rotationLerpSpeed = 10f;
            m_gravityForce = DEFAULT_GRAVITY;
            m_pushCooldown = 0.3f;
            m_distForNearEnemy = 3f;
            m_alive = true;
            // m_currentFacing is still 0 here, so the turn starts side-on at 0 and blends to 1.
            ChangeDirection(Facing.RIGHT);

            m_poisonedFX = new PoisonedFX(Global.ScreenManager.Game, Global.ScreenManager.Game.Content);
            m_poisonedFX.Initialize();
            m_poisonEmitter = new ParticleEmitter(m_poisonedFX, 20, m_position3d);
            // Stays off until the first AddPoisonStack.
            m_poisonEmitter.Enabled = false;

            LoadSounds();
        }

        protected virtual void LoadSounds()
        {

        }

        public virtual void LoadModel(SkinnedModel _model)
        {
            m_model = _model;

            // Update and Draw both use this controller, so LoadModel must be called before either.
            m_animationController = new XNAnimation.Controllers.AnimationController(m_model.SkeletonBones);
        }

        public virtual void LoadTexture(Texture2D _texture)
        {
            m_texture = _texture;
        }

        /// <summary>
        /// Copies PolygonPoints in order, so they must be set first. Points are appended to any the
        /// polygon already holds. The "Enemy" tag is what CheckCollisions and DashCast test for.
        /// </summary>
        protected virtual void BuildCollision()
        {
            for (int c = 0; c < m_polygonPoints.Length; c++)
            {
                m_polygon.Points.Add(m_polygonPoints[c]);
            }
            m_polygon.BuildEdgesOrdered();

            m_polygon.Tag = "Enemy";
        }
        protected virtual void LateInit()
        {

        }
        /// <summary>
        /// After this, m_poisonedFX and the controller are null, and Update, Draw and DrawAdditive
        /// all use them.
        /// </summary>
        public virtual void Destroy()
        {
            m_poisonedFX.Dispose();
            m_animationController = null;
            m_poisonedFX = null;
        }
        public override void Update(GameTime gameTime)
        {
            if (!m_lateInit)
            {
                m_lateInit = true;
                LateInit();
            }

            m_poisonedFX.Update(gameTime);

            UpdateRotation();
            UpdatePosition();

            if (m_flashing)
            {
                // The lerp uses the value from before this frame's step, so the first frame after
                // Flash draws the pure flash colour. With m_flashSpeed 4 and a DeltaTime of 0.05,
                // the value goes 0, 0.2, 0.4 and so on. Once it reaches 1 flashing ends, and the
                // next frame snaps back to the default colour.
                Vector3.Lerp(ref m_flashAmbient, ref m_defaultAmbient, m_flashLerpValue, out m_effectAmbient);
                m_flashLerpValue += Global.Game.DeltaTime * m_flashSpeed;

                if (m_flashLerpValue >= 1)
                {
                    m_flashing = false;
                }
            }
            else
            {
                m_effectAmbient = m_defaultAmbient;
            }

            // The timer stops growing once it is past the cooldown, so it stays just above it and
            // never grows without bound.
            if (m_pushTimer <= m_pushCooldown)
            {
                m_pushTimer += Global.Game.DeltaTime;
            }

            if (!m_animSettingsApplied)
            {
                // After a cross-fade, the controller may not switch clips at once. Settings wait
                // until its current clip carries the requested name.
                if (m_animationController.AnimationClip != null && m_animationController.AnimationClip.Name == m_animName)
                {
                    ApplyAnimationSettings();
                }
            }

            if (m_animationController.AnimationClip != null)
            {
                if (!m_animationController.LoopEnabled)
                {
                    // A finished one-shot clip is restarted at once in Backward mode and still
                    // does not loop. Because PlayAnimation clears m_nextAnimName, any queued
                    // follow-up clip is dropped.
                    if (m_animationController.HasFinished)
                    {
                        PlayAnimation(m_animName, 0, m_animSpeed, false, false);
                    }
                }
            }

            if (m_nextAnimName != "")
            {
                m_animTimer += Global.Game.DeltaTime;
                if (m_animTimer >= m_animTime)
                {
                    // m_animTime is the first clip's length minus 0.2 s. With a 1.5 s clip the
                    // swap comes at 1.3 s, so this 0.2 s fade ends as the first clip does. The
                    // follow-up always loops forward at speed 1.
                    PlayAnimation(m_nextAnimName, 0.2f, 1, true, true);
                    m_nextAnimName = "";
                }
            }

            // Particles follow the collision polygon's centre, raised 1 unit in Y.
            m_poisonEmitter.Update(gameTime, new Vector3(m_polygon.Center.X, m_polygon.Center.Y + 1, 0));

            if (m_poisonStacks.Count > 0)
            {
                PoisonStack poisonStack;
                for (int c = 0; c < m_poisonStacks.Count; c++)
                {
                    poisonStack = m_poisonStacks[c];
                    poisonStack.timer += Global.Game.DeltaTime;

                    // At most one hit lands per frame. With hitTime 0.5, baseHitTime 1 and time 3,
                    // damage lands at 0.5, 1.5 and 2.5 s, and the stack is removed at 3 s.
                    if (poisonStack.timer >= poisonStack.hitTime)
                    {
                        Damage(poisonStack.damage);
                        poisonStack.hitTime += poisonStack.baseHitTime;
                    }

                    m_poisonStacks[c] = poisonStack;

                    // The next stack moves into this slot, so the index steps back to reach it.
                    if (poisonStack.timer >= poisonStack.time)
                    {
                        m_poisonStacks.RemoveAt(c);
                        c--;
                    }
                }
            }
            else
            {
                // The emitter only turns off once every stack has expired.
                m_poisonEmitter.Enabled = false;
            }

            base.Update(gameTime);
        }

        protected virtual void CheckCollisions()
        {
            m_polygon.HasBeenChecked = true;
            m_collisionVelocity = Vector2.Zero;

            Polygon comparePolygon;
            PolygonCollisionResult collisionResult = new PolygonCollisionResult();

            Vector2 compareCenter;
            Vector2 thisCenter = m_polygon.Center;

            float xDist, yDist;
            float enemyDistance = 0;
            bool useCollider;

            bool otherSprite = false;

            // o is a collider index, and it is compared with ID to skip this character's own
            // polygon.
            for (int o = Global.Game.ColliderList.Count - 1; o >= 0; o--)
            {
                otherSprite = false;

                comparePolygon = Global.Game.ColliderList[o];

                // Collision Check
                if (o != ID && comparePolygon != null && comparePolygon.Enabled && comparePolygon.Edges.Count > 0 && m_polygon.Edges.Count > 0)
                {
                    compareCenter = comparePolygon.Center;

                    // Check whether comparePolygon is an enemy, and if they're both in detection range
                    if (comparePolygon.Tag == "Enemy" && ID != 0)
                    {
                        Vector2.DistanceSquared(ref m_position, ref compareCenter, out enemyDistance);
                        
                        // Squared centre gap minus the square of each polygon's DetectXDistance. A
                        // gap of 3 with both extents 1 gives 9 - 1 - 1 = 7, which is under 3² = 9,
                        // so NearEnemy fires. A gap of 5 gives 23, so it does not. The gap is
                        // measured from m_position, not the polygon centre.
                        enemyDistance = enemyDistance - m_polygon.DetectXDistance * m_polygon.DetectXDistance - comparePolygon.DetectXDistance * comparePolygon.DetectXDistance;

                        // The enemy is fetched by the collider index less one.
                        if (enemyDistance < m_distForNearEnemy * m_distForNearEnemy && Global.Game.GetEnemy(o - 1).Alive)
                        {
                            NearEnemy(Global.Game.GetEnemy(o - 1));
                        }
                    }

                    // If comparePolygon isn't an enemy, or is an enemy and player is the one that that detected it
                    if (comparePolygon.Tag != "Enemy" || m_polygon.ID == 0)
                    {
                        // Broad phase: the absolute centre gap on each axis, less this polygon's
                        // detect extent plus a margin of 4, must be under the other polygon's
                        // extent. An x gap of 10 with an own extent of 2 leaves 4, which passes
                        // against an other extent of 5.
                        xDist = thisCenter.X > compareCenter.X ? thisCenter.X - compareCenter.X : compareCenter.X - thisCenter.X;
                        xDist -= m_polygon.DetectXDistance + 4;
                        yDist = thisCenter.Y > compareCenter.Y ? thisCenter.Y - compareCenter.Y : compareCenter.Y - thisCenter.Y;
                        yDist -= m_polygon.DetectYDistance + 4;

                        if (xDist < comparePolygon.DetectXDistance && yDist < comparePolygon.DetectYDistance)
                        {
                            useCollider = true;
                            collisionResult.WillIntersect = false;

                            // Will this polygon intersect our character polygon?
                            collisionResult = CollisionDetection.PolygonCollision(ref m_polygon, ref comparePolygon, ref m_velocity);

                            for (int d = 0; d < m_disabledColliders.Count; d++)
                            {
                                if (Global.Game.ColliderList[o].Tag == m_disabledColliders[d])
                                {
                                    useCollider = false;
                                    // Setting d to the count ends the search at the first matching
                                    // tag.
                                    d = m_disabledColliders.Count;
                                }
                            }

                            // Unless m_collideWithPlayer is set, collider 0 is never pushed
                            // against. Levers never push in either case.
                            if (!m_collideWithPlayer)
                            {
                                otherSprite = o != 0 && useCollider && comparePolygon.Tag != "Lever";
                            }
                            else
                            {
                                otherSprite = useCollider && comparePolygon.Tag != "Lever";
                            }

                            if (otherSprite && collisionResult.WillIntersect)
                            {
                                m_collisionVelocity += collisionResult.MinimumTranslationVector;

                                if (comparePolygon.Tag == "Enemy")
                                {
                                    m_polygon.CollidedList[m_polygon.CollidedListCurrent] = comparePolygon.ID;

                                    // The write index grows to at most 4, so once it reaches 4,
                                    // each later enemy overwrites that slot.
                                    if (m_polygon.CollidedListCurrent < 4)
                                    {
                                        m_polygon.CollidedListCurrent++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Update Ground Collision Details
            m_framesOnGround = m_collisionVelocity.Y > 0.005f ? m_framesOnGround < FRAMES_ON_GROUND ? m_framesOnGround + 1 : m_framesOnGround : 0;
            
            // Determine touching ground
            if (m_collisionVelocity.Y > 0.005f)
            {
                m_touchingGround = true;
            }
            else
            {
                m_touchingGround = false;
            }

            // On ground states
            if (m_framesOnGround >= FRAMES_ON_GROUND)
            {
                if (!m_onGround)
                {
                    m_onGround = true;
                    Land();
                }
            }
            else if (m_framesOnGround == 0)
            {
                if (m_onGround)
                {
                    m_onGround = false;
                    TakeOff();
                }
            }

            // Apply collision forces
            m_velocity += m_collisionVelocity;
        }

        protected virtual void Gravity()
        {
            // Scaled by DeltaTime, so the pull is per unit of time, not per frame.
            m_velocity.Y -= m_gravityForce * Global.Game.DeltaTime;
        }

        protected virtual void UpdateRotation()
        {
            m_rotationLerp += m_rotationLerpSpeed * Global.Game.DeltaTime;
            // The clamp holds the turn at its end facing once the blend completes.
            m_rotationLerp = MathHelper.Clamp(m_rotationLerp, 0, 1);

            m_currentFacing = MathHelper.Lerp(m_startRotation, m_endRotation, m_rotationLerp);

            m_rotation = RIGHT_ROTATION * m_currentFacing;
        }

        protected virtual void UpdatePosition()
        {
            m_lastPosition = m_position;
            m_position += m_velocity;
            // The polygon is moved by the same velocity so it stays aligned with m_position.
            m_polygon.Offset(m_velocity);

            // Half the push-out is removed after moving. If a (0, 0.1) push cancelled a (0, -0.1)
            // fall, the velocity is (0, -0.05) afterwards.
            m_velocity -= m_collisionVelocity * 0.5f;

            m_position3d.X = m_position.X;
            m_position3d.Y = m_position.Y;
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_model != null)
            {
                SkinnedModelMesh mesh = m_model.Meshes[0];

                {
                    mesh.Effect.View = Global.Game.View;
                    mesh.Effect.Projection = Global.Game.Projection;

                    // The model is pitched by a quarter turn and then rolled by m_rotation, so
                    // facing left or right spins it about that axis before it is placed at
                    // m_position3d.
                    mesh.Effect.World = Global.Game.World * Matrix.CreateFromYawPitchRoll(0, -1.5707f, m_rotation) * Matrix.CreateTranslation(m_position3d);

                    // Only the first mesh is drawn, skinned with the controller's current bone
                    // transforms.
                    mesh.Effect.Bones = m_animationController.SkinnedBoneTransforms;
                    mesh.Effect.Material.DiffuseColor = m_effectDiffuse;

                    mesh.Effect.AmbientLightColor = m_effectAmbient;
                    mesh.Effect.DiffuseMap = m_texture;

                    mesh.Draw();
                }
            }
        }

        public virtual void DrawAdditive(GameTime gameTime)
        {
            m_poisonedFX.SetCamera(Global.Game.View, Global.Game.Projection);
            m_poisonedFX.Draw(gameTime);
        }

        public Vector2 Position
        {
            get
            {
                return m_position;
            }
        }
        public Vector3 Position3d
        {
            get
            {
                return m_position3d;
            }
        }
        public Polygon Polygon
        {
            get
            {
                return m_polygon;
            }
        }
        public Vector2[] PolygonPoints
        {
            get
            {
                return m_polygonPoints;
            }
            set
            {
                m_polygonPoints = value;
            }
        }
        public int Health
        {
            get { return m_health; }
            set { m_health = value; }
        }
        public bool Alive
        {
            get { return m_alive; }
            set { m_alive = value; }
        }
        /// <summary>
        /// Sets the rest colour that the drawn ambient returns to after each flash.
        /// </summary>
        public Vector3 Ambient
        {
            set { m_defaultAmbient = value; }
            get { return m_defaultAmbient; }
        }
        public void Push(Vector2 _pushVector)
        {
            // Pushes that come inside the cooldown are dropped, not queued. With 0.3 s, at most
            // one push applies every 0.3 s.
            if (m_pushTimer >= m_pushCooldown)
            {
                m_velocity += _pushVector;
                m_pushTimer = 0;
            }
        }
        public virtual void Damage(int _damage)
        {
            // Hits on a dead character are ignored. Health can fall below 0, and Die is called on
            // the hit that takes it to 0 or less.
            if (m_alive)
            {
                m_health -= _damage;
                Flash();
                if (m_health <= 0)
                {
                    Die();
                }
            }
        }
        public void Flash()
        {
            Flash(m_defFlashAmbient);
        }
        /// <summary>
        /// Shows the colour at once and restarts the fade from the start, even if a flash is
        /// already running.
        /// </summary>
        public void Flash(Vector3 _color)
        {
            m_flashAmbient = _color;

            m_effectAmbient = m_flashAmbient;

            m_flashLerpValue = 0;
            m_flashing = true;
        }
        public virtual void Die()
        {
            // Only clears m_alive, which stops further Damage. m_deathComplete is not touched
            // here.
            m_alive = false;
        }
        public virtual void AddPoisonStack(int _damage, float _time, float _hitTime, float _baseHitTime)
        {
            m_poisonEmitter.Enabled = true;

            PoisonStack poisonStack = new PoisonStack();
            poisonStack.damage = _damage;
            poisonStack.timer = 0;
            poisonStack.time = _time;
            poisonStack.hitTime = _hitTime;
            poisonStack.baseHitTime = _baseHitTime;
            m_poisonStacks.Add(poisonStack);
            // Clears any queued follow-up clip.
            m_nextAnimName = "";
        }
        protected virtual void PlayAnimation(string _name, float _blend, float _speed, bool _loop, bool _forward)
        {
            m_animName = _name;
            m_animSettingsApplied = false;
            m_animSpeed = _speed;
            m_animLoop = _loop;
            m_animForward = _forward;

            // With a blend, settings wait for Update to see the new clip. Without one, they are
            // applied right away. The clip is looked up by name in the model's clip table.
            if (_blend > 0)
            {
                m_animationController.CrossFade(m_model.AnimationClips[_name], TimeSpan.FromSeconds(_blend));
            }
            else
            {
                m_animationController.PlayClip(m_model.AnimationClips[_name]);
                ApplyAnimationSettings();
            }
            m_nextAnimName = "";
        }
        protected virtual void PlayAnimation(string _name, float _blend, float _speed, bool _loop, bool _forward, string _nextAnim)
        {
            PlayAnimation(_name, _blend, _speed, _loop, _forward);
            // Set after the base call, because that call clears m_nextAnimName.
            m_nextAnimName = _nextAnim;
            m_animTime = (float)m_model.AnimationClips[_name].Duration.TotalSeconds - 0.2f;
            m_animTimer = 0;
        }
        protected virtual void ApplyAnimationSettings()
        {
                m_animationController.Speed = m_animSpeed;
                m_animationController.LoopEnabled = m_animLoop;
                m_animationController.PlaybackMode = m_animForward ? XNAnimation.Controllers.PlaybackMode.Forward : XNAnimation.Controllers.PlaybackMode.Backward ;
                m_animSettingsApplied = true;
        }
        protected virtual void SlowDown()
        {
            if (m_velocity.X > 0.1f || m_velocity.X < -0.1f)
            {
                // Eases the x speed toward 0 by DeltaTime times m_slowSpeed. A speed of 1 with a
                // factor of 0.5 becomes 0.5. Once within 0.1 of zero, it snaps to 0. m_slowSpeed
                // is never set in this class.
                m_velocity.X = MathHelper.Lerp(m_velocity.X, 0, Global.Game.DeltaTime * m_slowSpeed);
            }
            else
            {
                m_velocity.X = 0;
            }
        }
        protected virtual void ChangeDirection(Facing _facing)
        {
            m_movementFacing = _facing;

            m_rotationLerp = 0;
            // The turn starts from the current blended facing, so reversing mid-turn does not
            // jump.
            m_startRotation = m_currentFacing;
            m_endRotation = (int)m_movementFacing;
        }
        protected virtual void Land()
        {

        }
        protected virtual void TakeOff()
        {

        }
        protected virtual void NearEnemy(Enemy _enemy)
        {
            
        }

        /// <summary>
        /// intersect is true when a collider other than an enemy cut the segment short.
        /// intersectionPoint is then the nearest such hit; otherwise it is _point2.
        /// </summary>
        public struct DashCastResult
        {
            public bool intersect;
            public Vector2 intersectionPoint;
            public List<DashEnemy> intersectedEnemies;
        }
        public struct DashEnemy
        {
            /// <summary>
            /// Holds the collider index, not a polygon ID.
            /// </summary>
            public int ID;
            public float distanceToPlayer;
        }
        protected virtual DashCastResult DashCast(Vector2 _point1, Vector2 _point2, bool _includePlayer)
        {
            DashCastResult result = new DashCastResult();
            result.intersectedEnemies = new List<DashEnemy>();

            Vector2 finalPoint = _point2;
            Vector2 intersectionPoint = finalPoint;

            for (int c = 0; c < Global.Game.ColliderList.Count; c++)
            {
                if (Global.Game.ColliderList[c].Tag == "Level" || Global.Game.ColliderList[c].Tag == "Enemy" || (_includePlayer && Global.Game.ColliderList[c].Tag == "Player"))
                {
                    // A result equal to _point2 is treated as no hit.
                    intersectionPoint = CollisionDetection.Intersect(_point1, _point2, Global.Game.ColliderList[c]);

                    // Enemies are recorded with their distance but do not stop the cast. Enemies
                    // beyond a wall are still listed, in collider order.
                    if (Global.Game.ColliderList[c].Tag == "Enemy" && intersectionPoint != _point2)
                    {
                        DashEnemy dashEnemy = new DashEnemy();
                        dashEnemy.ID = c;
                        dashEnemy.distanceToPlayer = Vector2.Distance(_point1, intersectionPoint);
                        result.intersectedEnemies.Add(dashEnemy);
                    }
                    else if (Vector2.DistanceSquared(_point1, intersectionPoint) < Vector2.DistanceSquared(_point1, finalPoint))
                    {
                        finalPoint = intersectionPoint;
                    }

                }
            }

            result.intersect = finalPoint != _point2;
            result.intersectionPoint = finalPoint;

            return result;
        }
    }
}
