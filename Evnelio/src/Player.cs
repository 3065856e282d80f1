/*
 * Drives the playable hero as a state machine over idle, run, jump, dash, quick, heavy, block,
 * hurt and dead. UpdateInput records the latest controller state and starts transitions through
 * the To* methods. Update then works in a fixed order each frame: it rebuilds velocity from eased
 * speed, applies gravity, resolves feet collisions, runs the current state's handler, clamps
 * velocity, and moves the feet polygon before the base update. After that it places the sword and
 * ticks every power and effect. Nine powers take their levels from quest lines, and the four
 * combos take the lower level of their two parents. Drawing and sword placement use either the
 * skinned model or an avatar renderer, depending on Global.AvatarMode.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
using System.Linq;

using XNAnimation;
using Evnelio.Physics;

using CustomAvatarAnimation;
#endregion

namespace Evnelio
{
    /// <summary>
    /// Builds on Character, which supplies the position, velocity, body polygon, ground flags and
    /// animation controller that this class drives through its own states.
    /// </summary>
    class Player : Character
    {

        /// <summary>
        /// Thin strip from y -0.2 to 0 under the player's origin; CheckCollisions tests it against
        /// enemies for stomps, and Update moves it by the final velocity each frame so it tracks
        /// the body polygon.
        /// </summary>
        protected Polygon m_feetPolygon = new Polygon();

        /// <summary>
        /// Three-dimensional copy of m_frontPosition; Update writes only X and Y after base.Update,
        /// so Z keeps its initial 0.
        /// </summary>
        protected Vector3 m_frontPosition3d = Vector3.Zero;

        /// <summary>
        /// Attack hit box rebuilt per attack: quick swings copy m_quickPolygon, and HeavyHit resets
        /// and refills it from m_heavyPolygonPoints every frame.
        /// </summary>
        protected Polygon m_hitPolygon = new Polygon();
        /// <summary>
        /// Scratch slot that holds each collider in turn so it can be passed by ref into
        /// PolygonCollision.
        /// </summary>
        protected Polygon m_checkPoly = new Polygon();

        /// <summary>
        /// Quick hit box kept at the origin; each swing copies it into m_hitPolygon and moves the
        /// copy by m_quickPolygonOffset.
        /// </summary>
        protected Polygon m_quickPolygon = new Polygon();
        /// <summary>
        /// With the base box 3 wide and 4 tall, this offset places it 0.25 to 3.25 units ahead of
        /// the player and 0 to 4 units up, e.g. facing right at x 10 it spans x 10.25 to 13.25.
        /// </summary>
        protected Vector2 m_quickPolygonOffset = new Vector2(1.75f, 2f);

        /// <summary>
        /// Order matters: each value indexes m_avatarAnimations, LoadAvatarAnimations builds asset
        /// names from these names, and PlayAnimation matches incoming clip names against them in
        /// avatar mode, so names here must equal the strings passed to PlayAnimation.
        /// </summary>
        public enum AnimationType
        {
            Idle = 0,
            Walk,
            Quick,
            Quick2,
            Quick3,
            AirQuick,
            AirQuick2,
            AirQuick3,
            HeavyStart,
            HeavyHit,
            HeavyEnd,
            JumpStart,
            JumpIdle,
            JumpEnd,
            Block,
            Dash,
            DashHit,
            DashEnd,
            TakeHit,
            Death,
            /// <summary>
            /// Not a clip; it sizes the animation array and bounds the name-lookup loops.
            /// </summary>
            COUNT
        }

        /// <summary>
        /// Top-level state that UpdateStates dispatches on each frame; UpdateInput also reads it to
        /// decide which inputs are accepted.
        /// </summary>
        protected enum CharState
        {
            IDLE,
            RUN,
            JUMP,
            DASH,
            QUICK,
            HEAVY,
            BLOCK,
            HURT,
            DEAD,
            /// <summary>
            /// Inert state set by Reinit before ToJump; UpdateStates does nothing for it.
            /// </summary>
            NONE
        };
        /// <summary>
        /// Sub-state of DASH: CHARGE holds the player still, and HIT moves along the dash or waits
        /// on the time spell.
        /// </summary>
        protected enum DashState
        {
            CHARGE,
            HIT
        };
        /// <summary>
        /// Sub-state of HEAVY: CHARGE winds up, HIT plunges with gravity suspended, and RELEASE
        /// recovers after landing.
        /// </summary>
        protected enum HeavyState
        {
            CHARGE,
            HIT,
            RELEASE
        };

        /// <summary>
        /// Keeps the quick sword trail to one start per swing; Quick and ToQuick clear it.
        /// </summary>
        protected bool m_quickTrailStarted;

        /// <summary>
        /// Inputs buffered while a quick swing plays; Quick consumes them when the swing ends, and
        /// ToQuick clears all three.
        /// </summary>
        protected bool m_nextQuick, m_nextHeavy, m_nextDash;

        /// <summary>
        /// Latest input passed to UpdateInput; it is null until the first call, which is why
        /// CheckDirection tests it.
        /// </summary>
        protected InputState m_input;

        protected Vector2[] m_feetPolygonPoints;

        /// <summary>
        /// Point ahead of the player that leads by current velocity, capped in length, or fixed
        /// ahead while a dash charges; exposed through FrontPosition3d.
        /// </summary>
        protected Vector2 m_frontPosition;

        /// <summary>
        /// Per-second speed that UpdateSpeed eases toward m_targetSpeed and adds to m_velocity
        /// scaled by DeltaTime.
        /// </summary>
        protected Vector2 m_speed;
        /// <summary>
        /// Lerp rate per second used by UpdateSpeed.
        /// </summary>
        protected float m_speedAccel = 9.395f;
        protected Vector2 m_targetSpeed = Vector2.Zero;
        /// <summary>
        /// Ground run target; Run mirrors X by facing, giving 12 or -12 per second.
        /// </summary>
        protected Vector2 m_runSpeed = new Vector2(12, 0);
        /// <summary>
        /// Air steering target; it is small, so in the air the player mostly keeps the velocity
        /// carried from take-off.
        /// </summary>
        protected Vector2 m_jumpMoveSpeed = new Vector2(1f, 0f);
        /// <summary>
        /// Target when Run detects stairs; Y is used as is going up and multiplied by -1.5 going
        /// down, giving -16.5.
        /// </summary>
        protected Vector2 m_runStairSpeed = new Vector2(10f, 11f);

        /// <summary>
        /// Horizontal offset of the stair ray origin ahead of the body centre, mirrored by facing
        /// in CheckStairs.
        /// </summary>
        protected Vector2 m_stairCheckVec = new Vector2(2.1f, 0f);
        /// <summary>
        /// The stair ray stops only on colliders tagged "Level", so enemies and levers never count
        /// as stairs.
        /// </summary>
        protected string[] m_stairCheckBlockers = {"Level"};
        /// <summary>
        /// Distance band, from 0.3 to 0.8, of the stair ray that means the ground rises ahead.
        /// </summary>
        protected Vector2 m_stairUp = new Vector2(0.3f, 0.8f);
        /// <summary>
        /// Distance band, from 4 to 5, of the stair ray that means the ground drops ahead; Y also
        /// sets the ray length in CheckStairs.
        /// </summary>
        protected Vector2 m_stairDown = new Vector2(4f, 5f);

        protected const float DEAD_ZONE = 0.2f;
        /// <summary>
        /// Playback speed passed to PlayAnimation; quick swings use SPEED - 0.1.
        /// </summary>
        protected const float SPEED = 1f;

        /// <summary>
        /// Used both as the gravity force while on the ground and as the small downward velocity
        /// UpdateSpeed sets each grounded frame.
        /// </summary>
        protected const float GROUND_GRAVITY = 0.05f;
        /// <summary>
        /// Per-second horizontal limit; Update multiplies it by DeltaTime, and doubles it while a
        /// push cools down.
        /// </summary>
        protected float m_maxVelocity = 12f;

        /// <summary>
        /// Base maximum health before life-quest bonuses.
        /// </summary>
        protected const int DEFAULT_HEALTH = 20;
        /// <summary>
        /// Default damage values; ApplyStrengthen replaces the live copies with these times a
        /// multiplier.
        /// </summary>
        protected const int DEF_QUICK_DAMAGE = 5;
        protected const int DEF_HEAVY_DAMAGE = 14;
        protected const int DEF_DASH_DAMAGE = 10;
        protected const float MAX_GROUND_VELOCITY = 12f;
        /// <summary>
        /// Per-second vertical limit; at 60 fps the per-frame clamp is 37.5 / 60 = 0.625.
        /// </summary>
        protected const float MAX_Y_VELOCITY = 37.5f;
        /// <summary>
        /// Seconds of horizontal travel the front point leads by, e.g. 12 per second of run speed
        /// times 0.406 puts it about 4.9 ahead.
        /// </summary>
        protected const float FRONT_MULTIPLIER_X = 0.406f;
        /// <summary>
        /// Vertical counterpart of the lead factor; it is much smaller, so the front point stays
        /// close to the player's height.
        /// </summary>
        protected const float FRONT_MULTIPLIER_Y = 0.102f;

        /// <summary>
        /// Current top-level state; To* methods set it and UpdateStates reads it.
        /// </summary>
        protected CharState m_currentState;

        /// <summary>
        /// Per-second take-off speed; ToJump multiplies it by DeltaTime, e.g. 12.5 / 60 is about
        /// 0.208 per frame at 60 fps.
        /// </summary>
        protected const float JUMP_LOW_SPEED = 12.5f;
        protected const float JUMP_HIGH_SPEED = 0.58f;
        /// <summary>
        /// Peak extra lift per second while jump is held; Jump fades it to zero as m_jumpLerpValue
        /// goes from 0.1 to 1.
        /// </summary>
        protected const float JUMP_HOLD_SPEED = 2.813f;
        protected const float JUMP_MOVE_SPEED = 0.6f;
        protected const float JUMP_LERP_TIME = 0.35f;
        protected const float JUMP_LERP_START = 0.1f;

        /// <summary>
        /// Progress of the held-jump lift; UpdateInput starts it at 0.1, Jump raises it, and any
        /// value of 1 or more stops the lift.
        /// </summary>
        protected float m_jumpLerpValue;
        protected float m_jumpSpeed;
        /// <summary>
        /// Set by UpdateInput only while in JUMP with jump held.
        /// </summary>
        protected bool m_holdingJump;

        /// <summary>
        /// Stomp push vectors: the player-on-heavy-enemy vertical push, the light push for the
        /// player, and the push given to a light enemy.
        /// </summary>
        protected Vector2 m_stepEnemyPushVector = new Vector2(0.3f, 0.15f);
        protected Vector2 m_stepEnemyPushVectorLight = new Vector2(0.1f, 0.1f);
        protected Vector2 m_stepEnemyPushVectorEnemy = new Vector2(0.2f, 0.05f);

        /// <summary>
        /// Collider indices already hit during the current dash, so DashHit damages each enemy
        /// once; DashCharge clears it.
        /// </summary>
        private List<int> m_intersectedEnemies = new List<int>();

        /// <summary>
        /// Base dash speed per second; DashHit adds DASH_LENGTH_SPEED times the range and divides
        /// by the dash length to get the lerp rate.
        /// </summary>
        const float DASH_SPEED = 35f;
        /// <summary>
        /// Doubles as the dash charge timer and the cooldown timer; starting at the reload time
        /// makes the first dash available at once.
        /// </summary>
        protected float m_dashTimer = DASH_RELOAD_TIME;
        /// <summary>
        /// Cooldown a dash needs; ApplySharpen lowers it from DASH_RELOAD_TIME.
        /// </summary>
        protected float m_dashCDTime = DASH_RELOAD_TIME;
        /// <summary>
        /// Seconds spent in DashState.CHARGE before the dash moves.
        /// </summary>
        protected float m_dashCharge = 0.3f;
        const float DASH_RANGE = 10f;
        protected float m_trailWidth = 4f;
        protected float m_trailLifeTime = 0.15f;
        const int DASH_ENEMY_NUM = 1;
        /// <summary>
        /// How many enemies a dash may pass through before stopping at the next one; ApplySharpen
        /// raises it.
        /// </summary>
        protected int m_dashEnemyNum = DASH_ENEMY_NUM;
        const float DASH_LENGTH_SPEED = 2f;
        const float DASH_RELOAD_TIME = 1f;
        protected int m_dashDamage = DEF_DASH_DAMAGE;
        /// <summary>
        /// Dash reach in units; ApplySharpen adds to DASH_RANGE.
        /// </summary>
        protected float m_dashRange = DASH_RANGE;
        /// <summary>
        /// Goal of the dash, first placed at full range and then pulled back by walls, enemies and
        /// overlap checks.
        /// </summary>
        protected Vector2 m_dashTarget;
        protected Vector2 m_dashStart;
        /// <summary>
        /// Length of the dash move, used as a divisor for the lerp rate in DashHit.
        /// </summary>
        protected float m_dashLength;
        /// <summary>
        /// 0 to 1 moves the player from m_dashStart to m_dashTarget; values up to 1.1 cover the
        /// finish in DashHit.
        /// </summary>
        protected float m_dashLerpValue;
        protected string[] m_dashBlockers = { "Enemy", "Level" };
        protected TrailRenderer m_dashTrail;
        /// <summary>
        /// ID of the long sword trail added when the dash starts, kept so it can be removed when
        /// the dash ends.
        /// </summary>
        protected int m_dashTrailID;
        protected DashState m_dashState;

        protected Vector2[] m_quickPolygonPoints;
        protected float m_quickTimer = 0;
        /// <summary>
        /// Seconds into a swing at which the single quick hit test runs.
        /// </summary>
        protected float m_quickHitTime = 0.08f;
        /// <summary>
        /// Full length of one quick swing before follow-ups or idle.
        /// </summary>
        protected float m_quickTime = 0.3f;
        protected bool m_quickHit;
        protected int m_quickDamage = DEF_QUICK_DAMAGE;
        /// <summary>
        /// Combo clip names; ToQuick prefixes "Air" when airborne and cycles through them with
        /// m_currentQuick.
        /// </summary>
        protected string[] m_quicks = { "Quick", "Quick2", "Quick3" };
        protected int m_currentQuick;
        /// <summary>
        /// Trail start and duration for quick swings; the constructor adds 0.02 to the start in
        /// avatar mode.
        /// </summary>
        protected float m_quickTrailStart = 0.06f;
        protected float m_quickTrailTime = 0.1f;

        /// <summary>
        /// Heavy hit box, 4 wide and 5 tall around the origin; HeavyHit stretches its top by the
        /// last frame's drop.
        /// </summary>
        protected Vector2[] m_heavyPolygonPoints;
        /// <summary>
        /// Places the heavy box 0.25 to 4.25 units ahead and -0.5 to 4.5 units up before the
        /// stretch.
        /// </summary>
        protected Vector2 m_heavyPolygonOffset = new Vector2(2.25f, 2f);
        /// <summary>
        /// Per-second plunge during HeavyState.HIT, about 0.583 per frame at 60 fps.
        /// </summary>
        protected Vector2 m_heavyVelocity = new Vector2(0f, -35f);
        protected float m_heavyTimer = 0f;
        /// <summary>
        /// Wind-up seconds; HeavyRelease reuses it as the recovery time.
        /// </summary>
        protected float m_heavyCharge = 0.49f;
        protected float m_heavyRelease = 0.5f;
        protected float m_heavyCooldown = 1f;
        /// <summary>
        /// Enemy indices already damaged during the current heavy attack.
        /// </summary>
        protected List<int> m_heavyEnemyIDs = new List<int>();
        protected int m_heavyDamage = DEF_HEAVY_DAMAGE;
        protected int m_heavyTrailID;
        /// <summary>
        /// Seconds into the charge at which the heavy trail and swoosh start.
        /// </summary>
        protected float m_heavyTrailStart = 0.367f;
        /// <summary>
        /// Position when the plunge began; the drop distance sizes the fire spell on landing.
        /// </summary>
        protected Vector2 m_heavyStartPos;
        protected bool m_heavyTrailStarted;
        /// <summary>
        /// Current phase of the heavy attack.
        /// </summary>
        protected HeavyState m_heavyState;

        protected float m_deathTimer = 0f;
        /// <summary>
        /// Death sequence length: fade-out starts at half of it, and PlayerDied fires once after it
        /// passes.
        /// </summary>
        protected float m_deathTime = 5f;
        /// <summary>
        /// Set by Die and cleared only by Reinit; it blocks input and turns landing into the death
        /// state.
        /// </summary>
        protected bool m_dead;
        /// <summary>
        /// Keeps Global.Game.PlayerDied to a single call per death.
        /// </summary>
        protected bool m_deathCalled = false;

        /// <summary>
        /// Flat damage taken off a successful block.
        /// </summary>
        protected int m_blockValue = 2;
        /// <summary>
        /// Largest angle in radians between facing and the attacker direction that an
        /// angle-blockable attack may have to be blocked.
        /// </summary>
        protected float m_blockAngle = 1.22f;
        /// <summary>
        /// Time since the guard was last raised; a block while it is under m_blockRTime reflects
        /// fully, and ToBlock restarts it only after m_blockRCDTime.
        /// </summary>
        protected float m_blockRTimer = 0;
        protected float m_blockRTime = 0.2f;
        protected float m_blockRCDTime = 1.2f;
        /// <summary>
        /// Reflect effect offset from the player, with X mirrored by facing; the rotation flips it
        /// when facing left.
        /// </summary>
        protected Vector3 m_blockRFXOffset = new Vector3(2, 2.5f, 0);
        protected Vector3 m_blockRFXRot = new Vector3(0, 0, 3.14f);

        /// <summary>
        /// Knockback on being hurt; ToHurt multiplies X by facing, so the push goes backwards.
        /// </summary>
        protected Vector2 m_hurtPush = new Vector2(-0.2f, 0.2f);
        protected float m_hurtTimer = 0;
        /// <summary>
        /// Seconds in HURT before dropping into the fall state.
        /// </summary>
        protected float m_hurtTime = 0.3f;
        protected bool m_invincible;
        protected float m_invincibleTimer;
        /// <summary>
        /// Invincibility after a hit; UpdateInvincibility clears the flag once the timer reaches
        /// this.
        /// </summary>
        protected float m_invincibleTime = 1f;

        protected Sword m_sword;
        /// <summary>
        /// Bind transform of the sword bone, taken once from its inverse bind pose and used by
        /// GetBoneWorld.
        /// </summary>
        protected Matrix m_bindPose;
        protected float m_swordRot = 0f;
        /// <summary>
        /// Skeleton index of the sword bone used in the non-avatar path of GetBoneWorld.
        /// </summary>
        protected int m_boneIndex;

        /// <summary>
        /// Whether the current heavy started in the air; passed to the fire spell on landing.
        /// </summary>
        protected bool m_fireFromJump;

        /// <summary>
        /// Refine sets the multiplier handed to the eight other base powers; the four combos below
        /// take their level from two parents.
        /// </summary>
        protected Refine m_refine;
        protected Sharpen m_sharpen;
        protected Strengthen m_strengthen;
        protected PoisonCoating m_poisonCoating;
        protected DemonBlood m_demonBlood;
        protected SunDust m_sunDust;
        protected FireSpell m_fireSpell;
        protected TimeSpell m_timeSpell;
        protected ShadowSpell m_shadowSpell;
        protected GhostSwordSpell m_ghostSwordSpell;
        protected Nuke m_nuke; //combo
        protected SolarSlashSpell m_solarSlash; //combo
        protected SoulSyphon m_soulSyphon; //combo

        protected TimeFX m_timeFXStart;
        protected TimeEndFX m_timeFXEnd;
        protected BlockFX m_blockFX;
        protected BlockRFX m_blockRFX;
        protected ReturnFX m_returnFX;
        protected ReturnCancelFX m_returnCancelFX;

        protected HealthPickup m_healthPickup;

        protected SoundEffect m_sfxHitQuick;
        protected SoundEffect m_sfxHitHeavy;
        protected SoundEffect m_sfxHitDash;
        protected SoundEffect m_sfxSwooshQuick;
        protected SoundEffect m_sfxSwooshHeavy;
        protected SoundEffect m_sfxSwooshDash;
        protected SoundEffect m_sfxJump;
        protected SoundEffect m_sfxBlock;
        protected SoundEffect m_sfxHurt;

        protected AvatarRenderer m_avatarRenderer;
        protected AvatarDescription m_avatarDescription;
        /// <summary>
        /// One loaded animation per AnimationType, indexed by the enum value.
        /// </summary>
        protected IAvatarAnimation[] m_avatarAnimations;
        /// <summary>
        /// Player used when m_useAnimationBlending is set; PlayAnimation hands it each new clip.
        /// </summary>
        protected AvatarBlendedAnimation m_blendedAnimation;
        /// <summary>
        /// Current clip for the non-blended path; PlayAnimation swaps it directly.
        /// </summary>
        protected IAvatarAnimation m_noBlendingAnimation;

        protected bool m_useAnimationBlending = true;

        /// <summary>
        /// World-space avatar bone matrices filled by BonesToWorldSpace; GetBoneWorld reads the
        /// sword bone from it in avatar mode.
        /// </summary>
        private List<Matrix> m_bonesWorldSpace;

        /// <summary>
        /// Sets up collision shapes, model, sword, dash trail, health, powers and avatar
        /// animations; point arrays are assigned before BuildCollision reads them, and the model is
        /// loaded before the sword bone is looked up.
        /// </summary>
        public Player()
            : base()
        {
            m_frameSkipAmount = 0f;

            // Body box 1.5 wide and 3.5 tall with its base at the player's origin, so the centre
            // sits 1.75 above the feet.
            m_polygonPoints = new Vector2[]{	new Vector2(-0.75f, 0f), new Vector2(-0.75f, 3.5f), 
														    new Vector2(0.75f, 3.5f), new Vector2(0.75f, 0f) };
            // Feet strip spans the body width less 0.05 on each side and reaches 0.2 below the
            // origin.
            m_feetPolygonPoints = new Vector2[]{ new Vector2(-0.7f, -0.2f), new Vector2(-0.7f, 0f), 
                                                 new Vector2(0.7f, 0f), new Vector2(0.7f, -0.2f) };
            m_quickPolygonPoints = new Vector2[]{ new Vector2(-1.5f, -2), new Vector2(-1.5f, 2), 
                                                 new Vector2(1.5f, 2), new Vector2(1.5f, -2) };
            m_heavyPolygonPoints = new Vector2[]{ new Vector2(-2f, -2.5f), new Vector2(-2f, 2.5f),
                                                 new Vector2(2f, 2.5f), new Vector2(2f, -2.5f) };

            // Must run after all point arrays above are set, because it copies them into the
            // polygons.
            BuildCollision();


            LoadModel(Global.ScreenManager.Game.Content.Load<SkinnedModel>("Models/Characters/Player/cha_Hero_Model"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/cha_hero"));

            // Looks the sword bone up by name; a model without this bone would fail here.
            m_boneIndex = m_model.SkeletonBones["cha_hero_sword"].Index;

            // Inverting the inverse bind pose gives the bone's own bind transform, which
            // GetBoneWorld multiplies before the animated transform.
            m_bindPose = Matrix.Invert(m_model.SkeletonBones[m_boneIndex].InverseBindPoseTransform);

            m_sword = new Sword();
            m_sword.LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Characters/Swords/obj_swords0"));
            m_sword.LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/Swords/tex_sword4"));

            // The dash trail gets its own BasicEffect on the shared graphics device.
            m_dashTrail = new TrailRenderer(new BasicEffect(Global.ScreenManager.GraphicsDevice));
            m_dashTrail.LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Effects/tex_Dash"));

            // Dash trail segments live 0.15 seconds.
            m_dashTrail.LifeTime = m_trailLifeTime;

            m_flashAmbient = new Vector3(2, 0.5f, 0.5f);

            // Each completed life quest adds 2, so maximum health ranges from 20 to 26.
            int lifePlus = 0;
            lifePlus += Global.QuestManager.LifeNecro ? 2 : 0;
            lifePlus += Global.QuestManager.LifeCastle ? 2 : 0;
            lifePlus += Global.QuestManager.LifeMine ? 2 : 0;

            // Current health starts full.
            m_healthMax = DEFAULT_HEALTH + lifePlus;
            m_health = m_healthMax;

            m_healthPickup = new HealthPickup();

            // Powers are built before avatar animations; both must exist before LateInit plays the
            // first clip.
            InitPowers();
            LoadAvatarAnimations();
            // Avatar mode moves the quick trail start from 0.06 to 0.08 seconds into the swing.
            if (Global.AvatarMode)
                m_quickTrailStart += 0.02f;
        }

        /// <summary>
        /// Loads each sound once; the hit, swing, jump, block and hurt sounds are played through
        /// Global.Game.Play2DSound with a random pitch range.
        /// </summary>
        protected override void LoadSounds()
        {
            m_sfxHitQuick = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_quick_hit");
            m_sfxHitHeavy = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_heavy_hit");
            m_sfxHitDash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_dash_hit");
            m_sfxSwooshQuick = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_quick_swing");
            m_sfxSwooshHeavy = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_heavy_swing");
            m_sfxSwooshDash = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_dash_swing");
            m_sfxJump = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_jump");
            m_sfxBlock = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_block");
            m_sfxHurt = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_takehit");

        }

        /// <summary>
        /// Extends the base body build with the feet and quick polygons; both are built from their
        /// point arrays with ordered edges so collision tests can use them.
        /// </summary>
        protected override void BuildCollision()
        {
            base.BuildCollision();

            for (int i = 0; i < m_feetPolygonPoints.Length; i++)
            {
                m_feetPolygon.Points.Add(m_feetPolygonPoints[i]);
            }

            // The "Player" tag makes CheckCollisions skip this polygon in ColliderList.
            m_polygon.Tag = "Player";


            m_feetPolygon.BuildEdgesOrdered();

            for (int i = 0; i < m_quickPolygonPoints.Length; i++)
            {
                m_quickPolygon.Points.Add(m_quickPolygonPoints[i]);
            }

            // Quick polygon stays at the origin; every swing works on an offset copy.
            m_quickPolygon.BuildEdgesOrdered();
        }

        protected void InitPowers()
        {
            m_refine = new Refine(Global.QuestManager.GetQuestLineLevel(0));
            m_strengthen = new Strengthen(Global.QuestManager.GetQuestLineLevel(1), m_refine.GetMultiplier());
            m_sharpen = new Sharpen(Global.QuestManager.GetQuestLineLevel(2), m_refine.GetMultiplier());
            m_poisonCoating = new PoisonCoating(Global.QuestManager.GetQuestLineLevel(3), m_refine.GetMultiplier());
            m_demonBlood = new DemonBlood(Global.QuestManager.GetQuestLineLevel(4), m_refine.GetMultiplier());
            m_sunDust = new SunDust(Global.QuestManager.GetQuestLineLevel(5), m_refine.GetMultiplier());
            m_fireSpell = new FireSpell(Global.QuestManager.GetQuestLineLevel(6), m_refine.GetMultiplier());
            m_timeSpell = new TimeSpell(Global.QuestManager.GetQuestLineLevel(7), m_refine.GetMultiplier());
            m_shadowSpell = new ShadowSpell(Global.QuestManager.GetQuestLineLevel(8), m_refine.GetMultiplier());
            // Each combo's level is the lower of its two parent powers, e.g. time 3 and shadow 1
            // gives level 1.
            m_ghostSwordSpell = new GhostSwordSpell(m_timeSpell.Level > m_shadowSpell.Level ? m_shadowSpell.Level : m_timeSpell.Level);
            // Strengthen and fire feed the nuke, sharpen and sun dust feed solar slash, and poison
            // and demon blood feed soul syphon; each takes the lower level.
            m_nuke = new Nuke(m_strengthen.Level > m_fireSpell.Level ? m_fireSpell.Level : m_strengthen.Level);
            m_solarSlash = new SolarSlashSpell(m_sharpen.Level > m_sunDust.Level ? m_sunDust.Level : m_sharpen.Level);
            m_soulSyphon = new SoulSyphon(m_poisonCoating.Level > m_demonBlood.Level ? m_demonBlood.Level : m_poisonCoating.Level);

            m_timeFXStart = new TimeFX();
            m_timeFXEnd = new TimeEndFX();
            m_blockFX = new BlockFX();
            m_blockRFX = new BlockRFX();
            m_returnFX = new ReturnFX();
            m_returnCancelFX = new ReturnCancelFX();

            // Reapplies the refine multiplier to the eight powers after construction.
            RefinePowers();
        }

        /// <summary>
        /// Pushes the refine multiplier into the eight base powers; combos and refine itself are
        /// not touched.
        /// </summary>
        protected void RefinePowers()
        {
            m_sharpen.RefineMultiplier = m_refine.GetMultiplier();
            m_strengthen.RefineMultiplier = m_refine.GetMultiplier();
            m_poisonCoating.RefineMultiplier = m_refine.GetMultiplier();
            m_demonBlood.RefineMultiplier = m_refine.GetMultiplier();
            m_sunDust.RefineMultiplier = m_refine.GetMultiplier();
            m_fireSpell.RefineMultiplier = m_refine.GetMultiplier();
            m_shadowSpell.RefineMultiplier = m_refine.GetMultiplier();
            m_timeSpell.RefineMultiplier = m_refine.GetMultiplier();
        }

        /// <summary>
        /// Starts in idle and then jumps upward, so Jump hands over to idle once ground is found.
        /// </summary>
        protected override void LateInit()
        {
            base.PlayAnimation("Idle", 0.1f, SPEED, true, true);
            ToJump(true);
        }

        /// <summary>
        /// Resets position, physics, collision, death and health for a fresh start at the origin,
        /// reloads the model and avatar, then refreshes powers from the quest state.
        /// </summary>
        public void Reinit()
        {
            // Polygon is shifted back by the old position so it lands at the origin with the
            // player.
            m_lateInit = false;
            Vector2 reset = Vector2.Zero - m_position;
            m_position = Vector2.Zero;
            m_position3d = Vector3.Zero;
            m_velocity = Vector2.Zero;
            m_frontPosition = Vector2.Zero;
            m_frontPosition3d = Vector3.Zero;
            // Feet polygon is rebuilt at the origin instead of being shifted like the body
            // polygon.
            m_feetPolygon = new Polygon();
            m_feetPolygonPoints = new Vector2[]{ new Vector2(-0.7f, -0.2f), new Vector2(-0.7f, 0f), 
                                                 new Vector2(0.7f, 0f), new Vector2(0.7f, -0.2f) };
            // Sets both the current and default ambient colour to 2 in every channel.
            m_effectAmbient = m_defaultAmbient = new Vector3(2f);
            for (int i = 0; i < m_feetPolygonPoints.Length; i++)
            {
                m_feetPolygon.Points.Add(m_feetPolygonPoints[i]);
            }

            m_polygon.Tag = "Player";


            m_feetPolygon.BuildEdgesOrdered();

            m_polygon.Offset(reset);
            m_framesOnGround = 0;

            m_onGround = false;
            m_touchingGround = false;

            // NONE makes UpdateStates inert until ToJump below sets JUMP.
            m_currentState = CharState.NONE;

            // Drops the player into a fall rather than a jump.
            ToJump(false);

            ChangeDirection(Facing.RIGHT);

            m_dead = false;
            m_deathTimer = 0f;
            m_deathCalled = false;

            LoadModel(Global.ScreenManager.Game.Content.Load<SkinnedModel>("Models/Characters/Player/cha_Hero_Model"));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/cha_hero"));

            m_flashAmbient = new Vector3(2, 0.5f, 0.5f);

            int lifePlus = 0;
            lifePlus += Global.QuestManager.LifeNecro ? 2 : 0;
            lifePlus += Global.QuestManager.LifeCastle ? 2 : 0;
            lifePlus += Global.QuestManager.LifeMine ? 2 : 0;

            m_alive = true;
            m_healthMax = DEFAULT_HEALTH + lifePlus;
            m_health = m_healthMax;

            // With a signed-in gamer the avatar loads asynchronously; otherwise a random avatar is
            // made at once.
            if (Global.CurrentGamer != null)
            {
                LoadAvatar(Global.CurrentGamer);
            }
            else
            {
                LoadRandomAvatar();
            }

            ReinitPowers();
        }

        /// <summary>
        /// Sets the existing power objects to the current quest levels rather than creating new
        /// ones, so they stay the same instances.
        /// </summary>
        public void ReinitPowers()
        {
            // Refine is set with multiplier 0, and the other base powers read its new multiplier
            // right after.
            m_refine.SetLevel(Global.QuestManager.GetQuestLineLevel(0), 0);
            m_strengthen.SetLevel(Global.QuestManager.GetQuestLineLevel(1), m_refine.GetMultiplier());
            m_sharpen.SetLevel(Global.QuestManager.GetQuestLineLevel(2), m_refine.GetMultiplier());
            m_poisonCoating.SetLevel(Global.QuestManager.GetQuestLineLevel(3), m_refine.GetMultiplier());
            m_demonBlood.SetLevel(Global.QuestManager.GetQuestLineLevel(4), m_refine.GetMultiplier());
            m_sunDust.SetLevel(Global.QuestManager.GetQuestLineLevel(5), m_refine.GetMultiplier());
            m_fireSpell.SetLevel(Global.QuestManager.GetQuestLineLevel(6), m_refine.GetMultiplier());
            m_timeSpell.SetLevel(Global.QuestManager.GetQuestLineLevel(7), m_refine.GetMultiplier());
            m_shadowSpell.SetLevel(Global.QuestManager.GetQuestLineLevel(8), m_refine.GetMultiplier());
            // Combos keep their current refine multiplier and only take a new level from the lower
            // of their parents.
            m_ghostSwordSpell.SetLevel(m_timeSpell.Level > m_shadowSpell.Level ? m_shadowSpell.Level : m_timeSpell.Level, m_ghostSwordSpell.RefineMultiplier);
            m_nuke.SetLevel(m_strengthen.Level > m_fireSpell.Level ? m_fireSpell.Level : m_strengthen.Level, m_nuke.RefineMultiplier);
            m_solarSlash.SetLevel(m_sharpen.Level > m_sunDust.Level ? m_sunDust.Level : m_sharpen.Level, m_solarSlash.RefineMultiplier);
            m_soulSyphon.SetLevel(m_poisonCoating.Level > m_demonBlood.Level ? m_demonBlood.Level : m_poisonCoating.Level, m_soulSyphon.RefineMultiplier);

            m_timeFXStart = new TimeFX();
            m_timeFXEnd = new TimeEndFX();
            m_blockFX = new BlockFX();
            m_blockRFX = new BlockRFX();
            m_returnFX = new ReturnFX();
            m_returnCancelFX = new ReturnCancelFX();

            RefinePowers();
        }

        /// <summary>
        /// Releases every power, effect, the sword, the texture, the health pickup and the avatar
        /// renderer after the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            m_refine.Destroy();
            m_sharpen.Destroy();
            m_strengthen.Destroy();
            m_poisonCoating.Destroy();
            m_demonBlood.Destroy();
            m_sunDust.Destroy();
            m_fireSpell.Destroy();
            m_shadowSpell.Destroy();
            m_timeSpell.Destroy();
            m_ghostSwordSpell.Destroy();
            m_nuke.Destroy();
            m_solarSlash.Destroy();
            m_soulSyphon.Destroy();
            m_timeFXStart.Destroy();
            m_timeFXEnd.Destroy();
            m_blockFX.Destroy();
            m_blockRFX.Destroy();
            m_returnFX.Destroy();
            m_returnCancelFX.Destroy();
            m_sword.Destroy();

            m_texture.Dispose();

            m_healthPickup.Destroy();

            UnloadAvatar();
        }

        /// <summary>
        /// Loads one asset per AnimationType, named from the enum, so every enum value up to COUNT
        /// must have a matching asset.
        /// </summary>
        private void LoadAvatarAnimations()
        {
            int animCount = (int)AnimationType.COUNT;
            m_avatarAnimations = new IAvatarAnimation[animCount];

            for (int i = 0; i < animCount; i++)
            {
                string name = "Models/Characters/Avatar/cha_ Avatar_" + ((AnimationType)i).ToString();
                CustomAvatarAnimationData data = Global.ScreenManager.Game.Content.Load<CustomAvatarAnimationData>(name);

                // Wraps the keyframes and expression keyframes in a player the avatar renderer can
                // draw.
                m_avatarAnimations[i] = new CustomAvatarAnimationPlayer(data.Name, data.Length,
                    data.Keyframes, data.ExpressionKeyframes);
            }

            // List is filled with identities so BonesToWorldSpace can assign by index.
            m_bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                m_bonesWorldSpace.Add(Matrix.Identity);

            // Both the blended and unblended paths start on index 0, Idle.
            m_blendedAnimation = new AvatarBlendedAnimation(m_avatarAnimations[0]);
            m_noBlendingAnimation = m_avatarAnimations[0];
        }

        /// <summary>
        /// Disposes any current renderer first; m_avatarRenderer stays null until
        /// LoadAvatarDescription runs, and Draw and UpdateSword check for that.
        /// </summary>
        private void LoadAvatar(Gamer gamer)
        {
            UnloadAvatar();

            // Build an AvatarDescription from the asynchronous gamer property.
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }


        /// <summary>
        /// Callback for BeginGetFromGamer; an invalid description falls back to a random avatar, so
        /// a renderer is always created.
        /// </summary>
        private void LoadAvatarDescription(IAsyncResult result)
        {
            // Get the description from the finished async operation.
            m_avatarDescription = AvatarDescription.EndGetFromGamer(result);

            if (m_avatarDescription.IsValid)
            {
                // If the description is valid, create a matching renderer.
                m_avatarRenderer = new AvatarRenderer(m_avatarDescription);
                // Uses the game's current projection; Draw refreshes it each frame anyway.
                m_avatarRenderer.Projection = Global.Game.Projection;
            }
            else
            {
                LoadRandomAvatar();
            }
        }
        /// <summary>
        /// Makes a random avatar and its renderer at once, replacing any current renderer.
        /// </summary>
        private void LoadRandomAvatar()
        {
            // Unload any existing avatar renderer.
            UnloadAvatar();

            // Get a random avatar description.
            m_avatarDescription = AvatarDescription.CreateRandom();

            // Create a matching renderer.
            m_avatarRenderer = new AvatarRenderer(m_avatarDescription);
            m_avatarRenderer.Projection = Global.Game.Projection;
        }

        /// <summary>
        /// Disposes and nulls the renderer; safe to call repeatedly because of the null test.
        /// </summary>
        private void UnloadAvatar()
        {
            if (m_avatarRenderer != null)
            {
                m_avatarRenderer.Dispose();
                m_avatarRenderer = null;
            }
        }

        /// <summary>
        /// Runs one frame of player logic only while a game is active; the order of speed, gravity,
        /// collisions, state handler, clamp and feet offset matters because each step reads what
        /// the previous one wrote.
        /// </summary>
        public override void Update(GameTime gameTime)
        {


            if (Global.Game != null)
            {
                // Speed and invincibility update before any state logic so the handlers see this
                // frame's velocity.
                UpdateSpeed();
                UpdateInvincibility();

                if (Global.Game.DeltaTime != 0f)
                {
                    // The velocity-led front point is used except while a dash is charging, when
                    // velocity is zero.
                    if (m_currentState != CharState.DASH || m_dashState != DashState.CHARGE)
                    {
                        // Front point leads the player by velocity converted back to per-second
                        // speed; DeltaTime is checked non-zero above so this division cannot blow
                        // up on a paused frame.
                        m_frontPosition = m_position + new Vector2(((m_velocity.X / Global.Game.DeltaTime) * FRONT_MULTIPLIER_X), (m_velocity.Y / Global.Game.DeltaTime) * FRONT_MULTIPLIER_Y);
                        // For example, a velocity of 0.2 per frame at 60 fps is 12 per second,
                        // giving a lead of about 4.87 and a lengthSqr of about 23.7, under the
                        // cap.
                        Vector2 change = m_frontPosition - m_position;

                        float lengthSqr = change.LengthSquared();

                        // Caps the lead distance: change is scaled by 30/lengthSqr, so a lead of
                        // length 10 (lengthSqr 100) shrinks to 3, and any lead over about 5.48
                        // units ends up shorter than that.
                        if (lengthSqr > 30)
                        {
                            change *= 30f / lengthSqr;
                            m_frontPosition = m_position + change;
                        }

                    }
                    else
                    {   
                        // While charging a dash the front point is fixed at 70% of the dash range
                        // ahead, e.g. range 10 facing left puts it 7 units left of the player.
                        m_frontPosition = m_position + new Vector2(m_dashRange * (int)m_movementFacing * 0.7f, 0);
                    }
                }

                // The health pickup updates whether or not one has been launched.
                m_healthPickup.Update(gameTime);


                // Advances the skinned animation by the real frame time with an identity root.
                m_animationController.Update(gameTime.ElapsedGameTime, Matrix.Identity);

                // Gravity is suspended for the charge and hit phases of a heavy attack; HeavyHit
                // drives the fall itself with m_heavyVelocity.
                if (m_currentState != CharState.HEAVY || m_heavyState == HeavyState.RELEASE)
                {
                    Gravity();
                }


                // Ground collision is skipped while dashing because DashHit moves the polygons
                // directly by lerping between start and target.
                if (m_currentState != CharState.DASH)
                {
                    // CheckCollisions also runs the base ground collision, which is how m_onGround
                    // is refreshed for the state handlers below.
                    CheckCollisions();
                }

                // State handlers run after collisions so landing and stomps are seen in the same
                // frame.
                UpdateStates();

                // The reflect timer counts up to its cooldown while the effect follows the player,
                // with X mirrored by facing.
                if (m_blockRTimer < m_blockRCDTime)
                {
                    m_blockRTimer += Global.Game.DeltaTime;

                    Vector3 offset = m_blockRFXOffset;

                    offset.X *= (int)m_movementFacing;


                    m_blockRFX.Position = m_position3d + offset;
                }

                if (m_currentState == CharState.RUN)
                {
                    // Run animation speed follows how close current speed is to the target speed;
                    // the floor below keeps it from stalling near zero.
                    m_animationController.Speed = m_speed.Length() / m_targetSpeed.Length();

                    if (m_animationController.Speed < 0.6f)
                        m_animationController.Speed = 0.6f;
                }

                // The dash timer is frozen during a dash, since DashCharge uses it as the charge
                // timer.
                if (m_dashTimer < m_dashCDTime && m_currentState != CharState.DASH)
                {
                    m_dashTimer += Global.Game.DeltaTime;
                }

                // Horizontal velocity limit doubles while a push is still cooling down, so
                // knockbacks can exceed normal run speed.
                m_velocity.X = MathHelper.Clamp(m_velocity.X, -m_maxVelocity * Global.Game.DeltaTime * (m_pushTimer >= m_pushCooldown ? 1 : 2), m_maxVelocity * Global.Game.DeltaTime * (m_pushTimer >= m_pushCooldown ? 1 : 2));
                // Vertical speed is capped both ways, with no push-based doubling.
                m_velocity.Y = MathHelper.Clamp(m_velocity.Y, -MAX_Y_VELOCITY * Global.Game.DeltaTime, MAX_Y_VELOCITY * Global.Game.DeltaTime);



                // Feet polygon is moved by the final clamped velocity before base.Update, keeping
                // it in step with the body polygon.
                m_feetPolygon.Offset(m_velocity);

                // Base update runs only after velocity is final and the feet polygon has moved.
                base.Update(gameTime);

                // Front position is mirrored into 3D after the base update.
                m_frontPosition3d.X = m_frontPosition.X;
                m_frontPosition3d.Y = m_frontPosition.Y;


                // Sword placement follows the base update so it uses this frame's position and
                // animation.
                UpdateSword(gameTime);

                m_dashTrail.Update();
                m_refine.Update(gameTime);
                m_sharpen.Update(gameTime);
                m_strengthen.Update(gameTime);
                m_poisonCoating.Update(gameTime);
                // Demon blood is the only power that is told whether the player is blocking.
                m_demonBlood.Update(gameTime, m_currentState == CharState.BLOCK);
                m_sunDust.Update(gameTime);
                m_fireSpell.Update(gameTime);
                m_shadowSpell.Update(gameTime);
                m_timeSpell.Update(gameTime);
                m_ghostSwordSpell.Update(gameTime);
                m_nuke.Update(gameTime);
                m_solarSlash.Update(gameTime);
                m_soulSyphon.Update(gameTime);

                // Effects advance after powers; the return effect is then repinned 1 unit back in
                // Z from the body centre.
                m_timeFXStart.Update();
                m_timeFXEnd.Update();
                m_blockFX.Update();
                m_blockRFX.Update();
                m_returnFX.Update();
                m_returnCancelFX.Update();


                m_returnFX.Position = m_polygon.Center3d - new Vector3(0, 0, 1);
            }
        }

        /// <summary>
        /// Calls the handler for the current state; NONE and any unknown value do nothing.
        /// </summary>
        protected void UpdateStates()
        {
            switch (m_currentState)
            {
                case CharState.NONE:
                    break;
                case CharState.IDLE:
                    Idle();
                    break;
                case CharState.RUN:
                    Run();
                    break;
                case CharState.JUMP:
                    Jump();
                    break;
                case CharState.DASH:
                    Dash();
                    break;
                case CharState.QUICK:
                    Quick();
                    break;
                case CharState.HEAVY:
                    Heavy();
                    break;
                case CharState.BLOCK:
                    Block();
                    break;
                case CharState.HURT:
                    Hurt();
                    break;
                case CharState.DEAD:
                    Dead();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Stores the input and turns it into state changes; buffered follow-ups are recorded
        /// during quicks, new actions start only from idle, run, jump or none, and movement is
        /// handled for idle, run and jump.
        /// </summary>
        public void UpdateInput(InputState _input)
        {
            m_input = _input;

            if (!m_dead)
            {
                // A quick, heavy or dash press during a swing is buffered, and Quick acts on it
                // when the swing ends.
                if (m_currentState == CharState.QUICK && m_input.IsQuick(Global.Game.ControllingPlayer))
                {
                    m_nextQuick = true;
                }
                if (m_currentState == CharState.QUICK && m_input.IsHeavy(Global.Game.ControllingPlayer))
                {
                    m_nextHeavy = true;
                }

                if (m_currentState == CharState.QUICK && m_input.IsDash(Global.Game.ControllingPlayer))
                {
                    m_nextDash = true;
                }

                if (m_currentState != CharState.DASH && m_currentState != CharState.QUICK &&
                    m_currentState != CharState.HEAVY && m_currentState != CharState.BLOCK && m_currentState != CharState.HURT)
                {
                    // A grounded jump press also resets the held-jump lift to its start value.
                    if (m_onGround && m_input.IsJump(Global.Game.ControllingPlayer))
                    {
                        ToJump(true);
                        m_jumpLerpValue = JUMP_LERP_START;
                    }

                    // The check sees a jump started on this same frame, so holding from take-off
                    // counts.
                    if (m_currentState == CharState.JUMP && m_input.IsJumpHold(Global.Game.ControllingPlayer))
                    {
                        m_holdingJump = true;
                    }
                    else
                    {
                        m_holdingJump = false;
                    }

                    // Priority order is dash when off cooldown, then quick, ghost-sword hold,
                    // heavy, and block only when not airborne.
                    if (m_input.IsDash(Global.Game.ControllingPlayer) && m_dashTimer >= m_dashCDTime)
                    {
                        ToDash();
                    }
                    else if (m_input.IsQuick(Global.Game.ControllingPlayer))
                    {
                        ToQuick();
                    }
                    else if (m_input.IsHoldQuick(Global.Game.ControllingPlayer))
                    {
                        m_ghostSwordSpell.Holding();
                    }
                    else if (m_input.IsHeavy(Global.Game.ControllingPlayer))
                    {
                        ToHeavy();
                    }
                    else if (m_currentState != CharState.JUMP && m_input.IsHoldBlock(Global.Game.ControllingPlayer))
                    {
                        ToBlock();
                    }
                }

                // Releasing block returns to idle from any block frame.
                if (m_currentState == CharState.BLOCK && !m_input.IsHoldBlock(Global.Game.ControllingPlayer))
                {
                    ToIdle(true);
                }

                if (m_currentState == CharState.RUN || m_currentState == CharState.JUMP || m_currentState == CharState.IDLE)
                {

                    if (m_currentState != CharState.DASH)
                    {
                        if (m_currentState == CharState.JUMP)
                        {
                            // In the air, left or right sets a small steering target of 1 per
                            // second.
                            if (m_input.IsHoldLeft(Global.Game.ControllingPlayer))
                            {
                                m_targetSpeed = m_jumpMoveSpeed;
                                m_targetSpeed.X *= -1;
                            }
                            else if (m_input.IsHoldRight(Global.Game.ControllingPlayer))
                            {
                                m_targetSpeed = m_jumpMoveSpeed;
                            }
                            else
                            {
                                m_targetSpeed = Vector2.Zero;
                                // With no steering input, horizontal velocity loses 2.5 times
                                // DeltaTime of itself per frame, about 4% at 60 fps.
                                m_velocity.X -= m_velocity.X * 2.5f * Global.Game.DeltaTime;
                            }
                        }
                        else
                        {


                            if (m_input.IsHoldLeft(Global.Game.ControllingPlayer))
                            {
                                // A new run starts only when the player is not already running the
                                // same way.
                                if (m_currentState != CharState.RUN || m_movementFacing != Facing.LEFT)
                                {
                                    // While still moving right faster than 0.1 per frame, pressing
                                    // left goes to idle to brake first; the run starts on a later
                                    // frame once velocity drops.
                                    if (m_velocity.X < 0.1f)
                                    {
                                        ChangeDirection(Facing.LEFT);
                                        ToRun();
                                    }
                                    else
                                    {
                                        if (m_currentState != CharState.IDLE)
                                            ToIdle(true);
                                    }
                                }
                            }
                            else if (m_input.IsHoldRight(Global.Game.ControllingPlayer))
                            {
                                if (m_currentState != CharState.RUN || m_movementFacing != Facing.RIGHT)
                                {
                                    if (m_velocity.X > -0.1f)
                                    {
                                        ChangeDirection(Facing.RIGHT);
                                        ToRun();
                                    }
                                    else
                                    {
                                        if (m_currentState != CharState.IDLE)
                                            ToIdle(true);
                                    }
                                }
                            }
                            else if (m_currentState == CharState.RUN)
                            {
                                // Releasing both directions while running stops to idle, where
                                // SlowDown brakes.
                                ToIdle(true);
                            }
                        }

                    }
                }
            }

            // Debug keys are read every call, even while dead.
            UpdateCheats(m_input);






        }

        /// <summary>
        /// Tests the feet polygon against every non-player collider that has edges, handles
        /// stomping on live enemies, then leaves ground and other collisions to the base class.
        /// </summary>
        protected override void CheckCollisions()
        {


            for (int i = 0; i < Global.Game.ColliderList.Count; i++)
            {
                if (Global.Game.ColliderList[i].Tag != "Player" && Global.Game.ColliderList[i].Edges.Count != 0)
                {

                    // Velocity is copied, so the ref argument cannot change m_velocity.
                    Vector2 velocity = new Vector2(m_velocity.X, m_velocity.Y);
                    Polygon collider = Global.Game.ColliderList[i];
                    PolygonCollisionResult r = new PolygonCollisionResult();
                    r.WillIntersect = false;

                    r = CollisionDetection.PolygonCollision(ref m_feetPolygon, ref collider, ref velocity);

                    if (r.WillIntersect)
                    {
                        if (Global.Game.ColliderList[i].Tag != "Lever")
                        {
                            if (Global.Game.ColliderList[i].Tag == "Enemy")
                            {
                                // No stomp during the heavy charge and plunge phases, only once
                                // the attack is releasing.
                                if (m_currentState != CharState.HEAVY || m_heavyState == HeavyState.RELEASE)
                                {
                                    // Enemy collider indices are one ahead of GetEnemy indices, so
                                    // collider i maps to enemy i - 1; the same offset is used in
                                    // every hit loop below.
                                    if (m_position.Y > Global.Game.ColliderList[i].Center.Y && Global.Game.GetEnemy(i - 1).Alive && m_velocity.Y <= 0)
                                    {
                                        // For example, an enemy at x 4 and the player at x 5 gives
                                        // mult 1: a light enemy is pushed by (-0.2, 0.025) and the
                                        // player by (0.1, 0.1).
                                        int mult = -1;

                                        // mult is +1 when the enemy is to the left, so the player
                                        // is pushed away from it and the enemy the opposite way.
                                        if (Global.Game.ColliderList[i].Center.X < m_position.X)
                                            mult = 1;

                                        bool heavy = Global.Game.GetEnemy(i - 1).IsHeavy;

                                        // Light enemies are shoved and the player drops into a
                                        // fall; heavy enemies don't move and the player bounces
                                        // with a full jump instead.
                                        if (!heavy)
                                        {
                                            ToJump(false);
                                            Global.Game.GetEnemy(i - 1).Push(new Vector2(m_stepEnemyPushVectorEnemy.X * -mult, m_stepEnemyPushVectorEnemy.Y * 0.5f));
                                            Push(new Vector2(m_stepEnemyPushVectorLight.X * mult, m_stepEnemyPushVectorLight.Y));
                                        }
                                        else
                                        {
                                            // The jump starts before the push, so the push adds to
                                            // the fresh jump velocity.
                                            ToJump(true);
                                            Push(new Vector2(m_stepEnemyPushVectorLight.X * mult, m_stepEnemyPushVector.Y));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }

            base.CheckCollisions();
        }


        /// <summary>
        /// Switches the gravity force between the small ground value and the base default before
        /// the base applies it.
        /// </summary>
        protected override void Gravity()
        {


            if (m_onGround)
            {
                m_gravityForce = GROUND_GRAVITY;
            }
            else
            {
                m_gravityForce = DEFAULT_GRAVITY;
            }

            base.Gravity();
        }

        /// <summary>
        /// Places the sword on the hand bone each frame: in avatar mode it first refreshes the
        /// avatar bones when the renderer is ready, then takes the bone world matrix and splits it
        /// into position and rotation for the sword.
        /// </summary>
        protected virtual void UpdateSword(GameTime gameTime)
        {
            if (Global.AvatarMode)
            {
                if (m_avatarRenderer != null && m_avatarRenderer.State == AvatarRendererState.Ready)
                {
                    if (m_useAnimationBlending)
                    {
                        m_blendedAnimation.Update(gameTime.ElapsedGameTime, true);

                        // Update all bone matrices based on the current animation (two blended animations).
                        BonesToWorldSpace(m_avatarRenderer, m_blendedAnimation, m_bonesWorldSpace);
                    }
                    else
                    {
                        m_noBlendingAnimation.Update(gameTime.ElapsedGameTime, true);

                        // Update all bone matrices based on the current animation.
                        BonesToWorldSpace(m_avatarRenderer, m_noBlendingAnimation, m_bonesWorldSpace);
                    }
                }
            }

            // Receivers for Decompose; scale is not used afterwards.
            Vector3 scale;
            Quaternion quat;
            Vector3 translation;

            Vector2 newPosition = Vector2.Zero;

            // In avatar mode this is the bone matrix from the last update when the renderer is
            // ready, or identity from initial setup.
            Matrix world = GetBoneWorld(m_boneIndex);

            world.Decompose(out scale, out quat, out translation);

            if (Global.AvatarMode)
            {
                // In avatar mode the bone's right and up axes nudge the decomposed translation by
                // 0.05 each and the player position is added below.
                translation += (world.Right * 0.05f) + (world.Up * 0.05f);
            }

            m_swordRot += Global.Game.DeltaTime;

            // Avatar bones are built with the renderer's translation removed, so the player
            // position is added here; the skinned path already includes it in GetBoneWorld.
            if (Global.AvatarMode)
            {
                translation += m_position3d;
            }

            newPosition.X = translation.X;
            newPosition.Y = translation.Y;

            // The sword keeps both its 2D and 3D positions taken from the bone translation.
            m_sword.Position = newPosition;
            m_sword.Position3d = translation;

            // Rotation is the raw bone rotation, and ProcessedRotation below is the adjusted one.
            m_sword.Rotation = quat;

            if (Global.AvatarMode)
            {
                // The avatar bone is rotated a quarter turn about its own right axis to align the
                // sword; only the processed rotation uses this result.
                world *= Matrix.CreateFromAxisAngle(world.Right, MathHelper.PiOver2);
                world.Decompose(out scale, out quat, out translation);
            }

            m_sword.ProcessedRotation = quat;
            m_sword.Update(gameTime);



        }

        /// <summary>
        /// Debug key handlers that raise powers, refill health, or finish the tracked quest; each
        /// power is recreated rather than updated, so its state restarts.
        /// </summary>
        protected void UpdateCheats(InputState _input)
        {
            // Refine changes only its own level here; the other powers keep the multiplier they
            // were made with.
            if (_input.IsRefine(Global.Game.ControllingPlayer))
            {
                // Each debug key cycles a power one level up and wraps to 0 after Global.maxLevel;
                // the matching combo is rebuilt from the lower of its two parent levels.
                m_refine = new Refine(m_refine.Level != Global.maxLevel ? m_refine.Level + 1 : 0);
            }

            if (_input.IsStrengthen(Global.Game.ControllingPlayer))
            {
                m_strengthen = new Strengthen(m_strengthen.Level != Global.maxLevel ? m_strengthen.Level + 1 : 0, m_refine.GetMultiplier());
                m_nuke = new Nuke(m_strengthen.Level > m_fireSpell.Level ? m_fireSpell.Level : m_strengthen.Level);
            }
            if (_input.IsSharpen(Global.Game.ControllingPlayer))
            {
                m_sharpen = new Sharpen(m_sharpen.Level != Global.maxLevel ? m_sharpen.Level + 1 : 0, m_refine.GetMultiplier());
                m_solarSlash = new SolarSlashSpell(m_sharpen.Level > m_sunDust.Level ? m_sunDust.Level : m_sharpen.Level);
            }
            if (_input.IsPoison(Global.Game.ControllingPlayer))
            {
                m_poisonCoating = new PoisonCoating(m_poisonCoating.Level != Global.maxLevel ? m_poisonCoating.Level + 1 : 0, m_refine.GetMultiplier());
                m_soulSyphon = new SoulSyphon(m_poisonCoating.Level > m_demonBlood.Level ? m_demonBlood.Level : m_poisonCoating.Level);
            }
            if (_input.IsDemon(Global.Game.ControllingPlayer))
            {
                m_demonBlood = new DemonBlood(m_demonBlood.Level != Global.maxLevel ? m_demonBlood.Level + 1 : 0, m_refine.GetMultiplier());
                m_soulSyphon = new SoulSyphon(m_poisonCoating.Level > m_demonBlood.Level ? m_demonBlood.Level : m_poisonCoating.Level);
            }
            if (_input.IsSun(Global.Game.ControllingPlayer))
            {
                m_sunDust = new SunDust(m_sunDust.Level != Global.maxLevel ? m_sunDust.Level + 1 : 0, m_refine.GetMultiplier());
                m_solarSlash = new SolarSlashSpell(m_sharpen.Level > m_sunDust.Level ? m_sunDust.Level : m_sharpen.Level);
            }
            if (_input.IsFire(Global.Game.ControllingPlayer))
            {
                m_fireSpell = new FireSpell(m_fireSpell.Level != Global.maxLevel ? m_fireSpell.Level + 1 : 0, m_refine.GetMultiplier());
                m_nuke = new Nuke(m_strengthen.Level > m_fireSpell.Level ? m_fireSpell.Level : m_strengthen.Level);
            }
            if (_input.IsTime(Global.Game.ControllingPlayer))
            {
                m_timeSpell = new TimeSpell(m_timeSpell.Level != Global.maxLevel ? m_timeSpell.Level + 1 : 0, m_refine.GetMultiplier());
                m_ghostSwordSpell = new GhostSwordSpell(m_timeSpell.Level > m_shadowSpell.Level ? m_shadowSpell.Level : m_timeSpell.Level);
            }
            if (_input.IsShadow(Global.Game.ControllingPlayer))
            {
                m_shadowSpell = new ShadowSpell(m_shadowSpell.Level != Global.maxLevel ? m_shadowSpell.Level + 1 : 0, m_refine.GetMultiplier());
                m_ghostSwordSpell = new GhostSwordSpell(m_timeSpell.Level > m_shadowSpell.Level ? m_shadowSpell.Level : m_timeSpell.Level);
            }
            if (_input.IsRez(Global.Game.ControllingPlayer))
            {
                // Refills health, marks the player alive and drops into a fall.
                m_health = m_healthMax;
                Global.Game.UpdateHealthBar();
                m_alive = true;
                ToJump(false);
            }
            // -Vector2.One means no quest is tracked (as in the arena after the last claim).
            if (_input.IsCompleteQuest(Global.Game.ControllingPlayer) && Global.QuestManager.TrackedQuestID != -Vector2.One)
            {
                Global.QuestManager.TrackedQuest.CheatComplete();
            }
        }

        /// <summary>
        /// Turns per-second speed into per-frame velocity and eases speed toward the target; on the
        /// ground velocity is rebuilt from scratch, while in the air speed adds onto the carried
        /// velocity.
        /// </summary>
        protected void UpdateSpeed()
        {
            if (m_onGround)
            {
                // On the ground velocity is rebuilt each frame from speed with a small downward
                // bias so ground contact is kept.
                m_velocity = Vector2.Zero;
                m_velocity.Y = -GROUND_GRAVITY;
            }
            // For example, a speed of 12 at 60 fps adds 0.2 per frame, and on the ground this
            // gives a velocity of (0.2, -0.05).
            m_velocity += m_speed * Global.Game.DeltaTime;
            // Speed eases toward target speed at 9.395 per second times DeltaTime; at 60 fps that
            // is about 16% of the gap per frame.
            m_speed = Vector2.Lerp(m_speed, m_targetSpeed, m_speedAccel * Global.Game.DeltaTime);

        }


        /// <summary>
        /// Counts up after a hit and clears the flag once m_invincibleTime passes; DashHit sets the
        /// flag every frame, so during a dash it holds only until this runs with the timer already
        /// past its limit.
        /// </summary>
        protected void UpdateInvincibility()
        {
            if (m_invincibleTimer < m_invincibleTime)
                m_invincibleTimer += Global.Game.DeltaTime;
            else
                m_invincible = false;
        }

        /// <summary>
        /// Walks the avatar skeleton in index order so each parent's world matrix is already
        /// computed before its children; the renderer's world translation is dropped so bones stay
        /// relative to the avatar.
        /// </summary>
        private static void BonesToWorldSpace(AvatarRenderer renderer, IAvatarAnimation animation,
            List<Matrix> bonesToUpdate)
        {
            IList<Matrix> bindPose = renderer.BindPose;
            Matrix world = renderer.World;
            world.Translation = Vector3.Zero;
            IList<Matrix> boneTransforms = animation.BoneTransforms;
            IList<int> parentBones = renderer.ParentBones;

            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                Matrix parent = parentBones[i] == -1 ?
                    world : bonesToUpdate[parentBones[i]];

                // Each bone's world matrix is its animated local transform, then its bind pose,
                // then its parent's world matrix; roots use the translation-free renderer world.
                bonesToUpdate[i] = boneTransforms[i] * bindPose[i] * parent;
            }
        }

        /// <summary>
        /// In the air it plays the falling clip through ToJump, otherwise Idle with a 0.2 blend;
        /// either way the state ends as IDLE.
        /// </summary>
        protected void ToIdle(bool _playAnim)
        {
            if (m_alive)
            {
                if (!m_onGround)
                {
                    ToJump(false);
                }
                else
                {
                    PlayAnimation("Idle", 0.2f, SPEED, true, true);
                }
                m_currentState = CharState.IDLE;
            }
        }
        /// <summary>
        /// Idle only brakes; UpdateSpeed does the actual easing toward zero.
        /// </summary>
        protected void Idle()
        {

            SlowDown();
        }

        /// <summary>
        /// Starting a run cancels any return in progress.
        /// </summary>
        protected void ToRun()
        {
            if (m_alive)
            {
                PlayAnimation("Walk", 0.1f, SPEED, true, true);
                m_currentState = CharState.RUN;
                Global.Game.CancelReturn();
            }
        }
        /// <summary>
        /// Chooses the run target from the stair ray each frame; for example, flat ground ahead
        /// sits about 1.75 below the body centre, which falls in neither band, giving the plain run
        /// speed.
        /// </summary>
        protected void Run()
        {
            float stairCheck = CheckStairs();
            // Ray distance picks the slope: 0.3 to 0.8 units below means ground rising ahead, 4 to
            // 5 means ground falling ahead; the downward speed is 1.5 times the stair Y.
            if (stairCheck > m_stairUp.X && stairCheck < m_stairUp.Y)
            {
                m_targetSpeed = m_runStairSpeed;
            }
            else if (stairCheck > m_stairDown.X && stairCheck < m_stairDown.Y)
            {
                m_targetSpeed = m_runStairSpeed;
                m_targetSpeed.Y *= -1.5f;
            }
            else
            {
                m_targetSpeed = m_runSpeed;
            }
            // Facing is -1 or 1 as an int, so this mirrors the target speed for left.
            m_targetSpeed.X *= (int)m_movementFacing;
        }

        /// <summary>
        /// Enters JUMP, clears ground contact, and updates facing from held input; with _jump it
        /// launches upward, and without it it only plays the falling clip and drops horizontal
        /// speed.
        /// </summary>
        protected void ToJump(bool _jump)
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.JUMP;
                m_onGround = false;
                m_framesOnGround = 0;
                CheckDirection();
                if (_jump)
                {
                    PlayAnimation("JumpStart",
                        0.01f, SPEED, true, true, "JumpIdle");
                    // Jump speed is per-frame velocity, so it is scaled by DeltaTime like the
                    // other velocities.
                    m_jumpSpeed = JUMP_LOW_SPEED * Global.Game.DeltaTime;
                    m_velocity.Y = m_jumpSpeed;
                    // Speed and target are cleared so horizontal motion after take-off comes from
                    // carried velocity plus air steering.
                    m_speed = Vector2.Zero;
                    m_targetSpeed = Vector2.Zero;
                    // Carried horizontal velocity against the facing is dropped so a jump never
                    // starts moving backwards.
                    if (m_movementFacing == Facing.LEFT && m_velocity.X > 0)
                    {
                        m_velocity.X = 0;
                    }
                    else if (m_movementFacing == Facing.RIGHT && m_velocity.X < 0)
                    {
                        m_velocity.X = 0;
                    }
                }
                else
                {
                    PlayAnimation("JumpIdle", 0.3f, SPEED, true, true);
                    m_speed = Vector2.Zero;
                }
            }


        }
        /// <summary>
        /// Handles landing, stops the fire trail each airborne frame, and adds the held-jump lift.
        /// </summary>
        protected void Jump()
        {


            if (m_onGround)
            {
                if (!m_dead)
                {
                    // JumpEnd plays before ToIdle, whose Idle clip then follows with a 0.2 blend.
                    PlayAnimation("JumpEnd", 0.5f, SPEED, true, true, "Idle");
                    ToIdle(false);
                    // Air steering leaves speed near 1 per second, so on landing this becomes
                    // about 5, keeping some momentum into the run.
                    m_speed *= 5f;
                }
                else
                {
                    // A dead player who lands goes to the death state; this is how Die's airborne
                    // path finishes.
                    ToDead();
                }

            }
            if (m_fireSpell.TrailEnabled)
            {
                m_fireSpell.StopTrail();
            }

            if (m_holdingJump)
            {
                // Holding jump adds extra lift that fades linearly to zero; at 2.85 per second
                // from 0.1 it lasts about 0.32 seconds.
                m_jumpLerpValue += Global.Game.DeltaTime * 2.85f;
                if (m_jumpLerpValue < 1f)
                {
                    // At the start, Lerp(2.813, 0, 0.1) is about 2.53 per second, or about 0.042
                    // added per frame at 60 fps.
                    m_velocity.Y += MathHelper.Lerp(JUMP_HOLD_SPEED, 0f, m_jumpLerpValue) * Global.Game.DeltaTime;
                }
            }
            else
            {
                // Releasing jump ends the extra lift for the rest of this jump.
                m_jumpLerpValue = 1f;
            }

        }

        /// <summary>
        /// Starts the charge phase with the dash timer reset to 0, since that timer now counts the
        /// charge; facing comes from held input.
        /// </summary>
        protected void ToDash()
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.DASH;
                m_dashTimer = 0f;
                m_dashState = DashState.CHARGE;
                PlayAnimation("Dash", 0.1f, SPEED, true, true);
                CheckDirection();

                if (m_timeSpell.Level != 0)
                {
                    // With the time spell the dash timer starts at 0.25 here, so the charge phase
                    // is shorter.
                    m_dashTimer = 1f / 4f;

                    // The time-start effect is placed at the body centre when the time spell is
                    // active.
                    m_timeFXStart.Start();
                    m_timeFXStart.Position = m_polygon.Center3d;
                }
            }
        }
        /// <summary>
        /// Charge always runs first; the hit phase splits between the normal move and the
        /// time-spell hold.
        /// </summary>
        protected void Dash()
        {
            switch (m_dashState)
            {
                case DashState.CHARGE:
                    DashCharge();
                    break;


                case DashState.HIT:
                    if (m_timeSpell.Level == 0)
                    {
                        DashHit();
                    }
                    else
                    {
                        DashHitTimeSpell();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Holds the player still for m_dashCharge seconds, then finds the dash target by ray casts
        /// and overlap checks, and sets up the move, trail and time-spell launch.
        /// </summary>
        protected void DashCharge()
        {
            m_dashTimer += Global.Game.DeltaTime;
            m_velocity = Vector2.Zero;
            // Starting from 0 the charge lasts 0.3 s; starting from the time spell's 0.25 it lasts
            // 0.05 s.
            if (m_dashTimer >= m_dashCharge)
            {

                m_dashState = DashState.HIT;
                m_dashTimer = 0f;

                PlayAnimation("DashHit", 0.1f, SPEED, true, true);
                // A long-lived trail is removed explicitly when the dash ends.
                m_dashTrailID = m_sword.AddTrail(999f);

                // The body polygon is disabled while the dash moves the player directly.
                m_polygon.Enabled = false;

                Vector2 target = new Vector2(99999, 99999);
                m_dashLength = m_dashRange;
                m_velocity.X = 0;
                m_velocity.Y = 0;
                m_dashLerpValue = 0f;
                m_dashStart = m_position;
                // For example, at x 20 facing left with range 10, the target is at x 10.
                m_dashTarget = m_position + new Vector2(1, 0) * (int)m_movementFacing * m_dashRange;


                target = m_dashTarget;

                float distanceCheck = m_dashRange * m_dashRange;

                m_dashTrail.Reset();

                List<DashEnemy> intersectedEnemies = new List<DashEnemy>();

                // Five rays spaced 0.78 units apart from 0.1 up to about 3.2 cover the player's
                // height; the nearest hit shortens the dash and enemies are merged by ID.
                for (int i = 0; i < 5; i++)
                {
                    Vector2 targetF = new Vector2(target.X, target.Y + 0.78f * i + 0.1f);
                    Vector2 posF = new Vector2(m_position.X, m_position.Y + 0.78f * i + 0.1f);
                    DashCastResult result = DashCast(posF, targetF, false);

                    // For example, a wall hit 6 units away at that height beats the full-range 100
                    // squared limit, so the target becomes the hit point and later rays must be
                    // nearer than 36.
                    if (Vector2.DistanceSquared(posF, result.intersectionPoint) < distanceCheck)
                    {
                        target = result.intersectionPoint;
                        distanceCheck = Vector2.DistanceSquared(posF, result.intersectionPoint);
                    }

                    for (int j = 0; j < result.intersectedEnemies.Count; j++)
                    {
                        bool contains = false;
                        for (int k = 0; k < intersectedEnemies.Count; k++)
                        {
                            if (intersectedEnemies[k].ID == result.intersectedEnemies[j].ID)
                                contains = true;
                        }

                        if(!contains)
                            intersectedEnemies.Add(result.intersectedEnemies[j]);
                    }
                }

                // When more enemies are in the path than the dash may pass through, the dash stops
                // at the first enemy beyond that count.
                if (intersectedEnemies.Count > m_dashEnemyNum)
                {
                    // The enemy ID indexes ColliderList directly.
                    Polygon enemyPoly = Global.Game.ColliderList[intersectedEnemies[m_dashEnemyNum].ID];

                    if (m_timeSpell.Level == 0)
                    {
                        // Without the time spell, the target X becomes where the line between
                        // centres meets the blocking enemy's polygon.
                        target.X = CollisionDetection.Intersect(m_polygon.Center, enemyPoly.Center, enemyPoly).X;
                    }
                }

                // The Y value is restored so the dash stays on the starting horizontal line.
                target.Y = m_dashTarget.Y;

                Vector2 change = target - m_position;
                // Target is pulled back one unit toward the player (0.05 times 20) so the body
                // does not end inside whatever it reached.
                target += Vector2.Normalize(-change) * 0.05f * 20;

                change = target - m_position;

                bool intersected = true;
                Polygon movedPolygon = new Polygon();

                // Repeats until no enemy or level collider nearer than the target overlaps the
                // player's polygon moved to the target; each overlap pulls the target back to that
                // collider's edge.
                while (intersected)
                {
                    intersected = false;

                    // The test polygon is rebuilt from the body each pass and moved by the full
                    // planned change.
                    movedPolygon.Copy(m_polygon);
                    movedPolygon.Offset(change);
                    // The test shape is lifted 0.05 above the planned spot before the overlap
                    // test.
                    movedPolygon.Offset(new Vector2(0, 0.05f));

                    for (int i = 0; i < Global.Game.ColliderList.Count; i++)
                    {
                        m_checkPoly = Global.Game.ColliderList[i];


                        if (Global.Game.ColliderList[i].Tag == "Enemy" || Global.Game.ColliderList[i].Tag == "Level")
                        {
                            PolygonCollisionResult r = new PolygonCollisionResult();
                            r.WillIntersect = false;

                            r = CollisionDetection.PolygonCollision(ref movedPolygon, ref m_checkPoly, ref m_velocity);

                            if (r.WillIntersect)
                            {

                                // Only colliders nearer than the current target can pull it back,
                                // and each pull starts another pass.
                                if (Vector2.Distance(m_polygon.Center, m_checkPoly.Center) < Vector2.Distance(m_polygon.Center, target))
                                {
                                    target = CollisionDetection.Intersect(m_polygon.Center, Global.Game.ColliderList[i].Center, Global.Game.ColliderList[i]);
                                    intersected = true;
                                }
                            }
                        }

                    }

                }

                

                target.Y = m_dashTarget.Y;

                


                // Dash length uses the move found before the overlap loop; it sets the lerp rate
                // in DashHit.
                m_dashLength = change.Length();

                m_dashTarget = target;

                // Launches the shadow spell 2 units above the player in the facing direction.
                m_shadowSpell.Launch(m_position3d + new Vector3(0, 2, 0), (int)m_movementFacing);
                if (m_timeSpell.Level != 0)
                {
                    DashChargeEndTimeSpell(intersectedEnemies);
                }

                // Cleared after the casts so each dash hits every enemy in its path at most once.
                m_intersectedEnemies.Clear();

                // Swoosh pitch is randomised between -0.5 and -0.3.
                Global.Game.Play2DSound(m_sfxSwooshDash, Global.Game.RandomFloat(-0.5f, -0.3f), m_position);
            }
        }

        /// <summary>
        /// Each frame of the normal dash moves the player along the lerp, sweeps a quad for
        /// enemies, and finishes once the lerp passes 1.1.
        /// </summary>
        protected void DashHit()
        {
            // Invincibility is re-set every dash frame.
            m_invincible = true;

            Vector2 oldPosition = m_position;

            // The trail is centred half its width above the player's feet.
            m_dashTrail.Position = m_position3d + Vector3.Up * m_trailWidth * 0.5f;

            m_dashTrail.Width = m_trailWidth;

            // Lerp passes 1 and then runs on in real seconds, so the finish comes about 0.1 s
            // after arrival; DashEnd plays from 0.8 and the trail is hidden from 0.9.
            if (m_dashLerpValue >= 1.1f)
            {
                // Finishing re-enables collision, zeroes velocity and the dash timer so cooldown
                // counts from here, drops into a fall, and removes the sword trail.
                m_polygon.Enabled = true;
                m_dashLerpValue = 1f;
                m_dashTimer = 0f;
                m_velocity.X = 0;
                m_velocity.Y = 0;
                ToJump(false);
                m_sword.RemoveTrail(m_dashTrailID);
                m_invincible = false;
            }
            else if (m_dashLerpValue >= 0.8f && m_animationController.AnimationClip != null
                && m_animationController.AnimationClip.Name != "DashEnd")
            {
                PlayAnimation("DashEnd", 0.1f, SPEED, true, true);
            }
            else if (m_dashLerpValue >= 0.9f)
            {
                m_dashTrail.enabled = false;
            }


            if (m_dashLerpValue < 1f)
            {

                // Position is set straight from the lerp, and both polygons are moved by the same
                // step because collision is off.
                m_position = Vector2.Lerp(m_dashStart, m_dashTarget, m_dashLerpValue);

                Vector2 change = m_position - oldPosition;
                m_polygon.Offset(change);
                m_feetPolygon.Offset(change);

                // A quad from the previous position to the current one, reaching 2.5 units ahead
                // and 4 up, catches enemies passed over within this frame.
                Polygon intersect = new Polygon();
                float offset = 2.5f * (int)m_movementFacing;
                intersect.Points.Add(m_position + new Vector2(offset, 0));
                intersect.Points.Add(m_position + new Vector2(offset, 4));
                intersect.Points.Add(oldPosition + new Vector2(0, 4));
                intersect.Points.Add(oldPosition);
                intersect.BuildEdgesOrdered();

                Polygon checker;

                PolygonCollisionResult r = new PolygonCollisionResult();

                Vector2 velocity = Vector2.Zero;

                for (int i = 0; i < Global.Game.ColliderList.Count; i++)
                {
                    checker = Global.Game.ColliderList[i];

                    if (Global.Game.ColliderList[i].Tag == "Enemy")
                    {
                        r.WillIntersect = false;

                        r = CollisionDetection.PolygonCollision(ref intersect, ref checker, ref velocity);

                        // Only live enemies not yet hit in this dash take damage, through
                        // m_sunDust.Launch with the dash damage and the enemy index.
                        if (r.WillIntersect && !m_intersectedEnemies.Contains(i) && Global.Game.GetEnemy(i - 1).Alive)
                        {
                            m_intersectedEnemies.Add(i);
                            m_sunDust.Launch(m_dashDamage, i - 1);



                            // Hurt effect at the enemy's centre, rotated a quarter turn about X.
                            Global.Game.GetEnemy(i - 1).LaunchHurtFX(Global.Game.GetEnemy(i - 1).Polygon.Center3d, new Vector3(MathHelper.PiOver2, 0, 0));

                            // The hit sound uses a random pitch between -0.2 and 0.2 at the
                            // enemy's position.
                            Global.Game.Play2DSound(m_sfxHitDash, Global.Game.RandomFloat(-0.2f, 0.2f), Global.Game.GetEnemy(i - 1).Position);
                        }
                    }
                }
            }
            else
            {
                m_velocity.X = 0;
                m_velocity.Y = 0;
            }
            if (m_dashLerpValue < 1f)
                m_dashLerpValue += Global.Game.DeltaTime * ((DASH_SPEED + (DASH_LENGTH_SPEED * m_dashRange)) * (1f / m_dashLength));
            else
                m_dashLerpValue += Global.Game.DeltaTime;
        }
        /// <summary>
        /// With the time spell the player is held at the target each frame until DashTimeSpellEnd
        /// ends the dash.
        /// </summary>
        protected void DashHitTimeSpell()
        {
            m_polygon.Enabled = true;
            m_position = m_dashTarget;
            m_velocity = Vector2.Zero;
        }
        /// <summary>
        /// Teleports the player to the dash target, reorders the enemies passed, and hands up to
        /// m_dashEnemyNum IDs to the time spell.
        /// </summary>
        protected void DashChargeEndTimeSpell(List<DashEnemy> _intersectedEnemies)
        {
            m_position = m_dashTarget;

            // Centre minus 1.75 is the bottom centre of the 3.5-tall body, so the offset puts the
            // feet on the target; for example, a centre of (4, 1.75) and a target of (10, 0) move
            // both polygons by (6, -1.75).
            Vector2 change = m_polygon.Center;
            change.Y -= 1.75f;

            m_polygon.Offset(m_position - change);
            m_feetPolygon.Offset(m_position - change);

            m_velocity = Vector2.Zero;

            // Unused slots stay 0.
            int[] enemyIDS = new int[10];

            // Intersected enemies are reordered by distance, farthest first, before the first
            // m_dashEnemyNum IDs are handed to the time spell.
            IEnumerable<DashEnemy> order = from enemy in _intersectedEnemies orderby -enemy.distanceToPlayer select enemy;

            int j = 0;

            foreach (DashEnemy enemy in order)
            {
                // The sorted order is written back into the caller's list in place.
                _intersectedEnemies[j] = enemy;
                j++;
            }

            // Only the first m_dashEnemyNum entries are handed on, bounded by the list size.
            for (int i = 0; i < m_dashEnemyNum; i++)
            {
                if (i < _intersectedEnemies.Count)
                {
                    enemyIDS[i] = _intersectedEnemies[i].ID;
                }
            }

            m_timeSpell.Launch(enemyIDS);
            m_timeFXEnd.Start();
            m_timeFXEnd.Position = m_polygon.Center3d;


        }

        /// <summary>
        /// Ends a time-spell dash from outside: it removes the trail, drops into a fall, and turns
        /// collision back on.
        /// </summary>
        public void DashTimeSpellEnd()
        {
            m_dashLerpValue = 1;
            // Negative timer makes the dash cooldown last 1.5 s longer than usual after a
            // time-spell dash.
            m_dashTimer = -1.5f;
            m_velocity.X = 0f;
            m_velocity.Y = 0;
            m_sword.RemoveTrail(m_dashTrailID);
            ToJump(false);
            m_polygon.Enabled = true;
        }

        /// <summary>
        /// Starts one swing: it clears buffered inputs, picks the ground or air clip, advances the
        /// combo index, resets swing timers, plays the swoosh, and launches the shadow and
        /// solar-slash spells.
        /// </summary>
        protected void ToQuick()
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.QUICK;
                m_nextQuick = m_nextHeavy = m_nextDash = false;
                // Airborne quicks use the "Air" variants; the combo index cycles through three
                // swings and wraps to the first.
                PlayAnimation((m_onGround ? "" : "Air") + m_quicks[m_currentQuick], 0.01f, (SPEED - 0.1f), true, true);
                m_currentQuick++;
                if (m_currentQuick >= m_quicks.Length)
                    m_currentQuick = 0;
                m_quickTimer = 0f;

                m_quickHit = false;
                m_quickTrailStarted = false;
                Global.Game.Play2DSound(m_sfxSwooshQuick, Global.Game.RandomFloat(-0.7f, -0.3f), m_position);
                CheckDirection();

                m_shadowSpell.Launch(m_position3d + new Vector3(0, 2, 0), (int)m_movementFacing);

                // m_currentQuick has already advanced, so solar slash gets the next combo index,
                // e.g. 1 after the first swing.
                m_solarSlash.Launch((int)m_movementFacing, m_currentQuick);
            }

        }
        /// <summary>
        /// Advances the swing timer; it runs one hit test at m_quickHitTime, starts the trail
        /// later, and picks the follow-up or a return to idle or falling when the swing ends.
        /// </summary>
        protected void Quick()
        {
            // Ground swings brake, while air swings keep their momentum.
            if (m_onGround)
            {
                SlowDown();
            }

            m_quickTimer += Global.Game.DeltaTime;

            // A swing lasts m_quickTime; inputs buffered during it choose the follow-up, quick
            // first, then heavy, then dash.
            if (m_quickTimer >= m_quickTime)
            {
                m_quickTimer = 0;
                m_quickHit = false;
                m_quickTrailStarted = false;
                if (m_nextQuick)
                {
                    ToQuick();
                }
                else if (m_nextHeavy)
                {
                    ToHeavy();
                }
                else if (m_nextDash)
                {
                    ToDash();
                }
                else
                {
                    if (m_onGround)
                    {
                        ToIdle(true);
                    }
                    else
                    {
                        ToJump(false);
                    }
                }
                    
            }
            else
            {

                // The hit test runs once per swing at m_quickHitTime; the trail branch is an else,
                // so it starts only on a later frame.
                if (m_quickTimer >= m_quickHitTime && !m_quickHit)
                {
                        m_quickHit = true;
                        // The hit box is a fresh copy of the quick polygon, so AddQuickRange
                        // widths apply.
                        m_hitPolygon = new Polygon(m_quickPolygon);
                        m_hitPolygon.Offset(new Vector2(m_quickPolygonOffset.X * (int)m_movementFacing, m_quickPolygonOffset.Y) + m_position);
                        PolygonCollisionResult r;
                        bool facing = false;

                        // Enemies, levers and activated items are all tested against the same hit
                        // box.
                        for (int i = 0; i < Global.Game.ColliderList.Count; i++)
                        {
                            m_checkPoly = Global.Game.ColliderList[i];

                            if (m_checkPoly.Tag == "Enemy" || m_checkPoly.Tag == "Lever" || m_checkPoly.Tag == "ActivatedItem")
                            {
                                r = CollisionDetection.PolygonCollision(ref m_hitPolygon, ref m_checkPoly, ref m_velocity);
                                if (r.WillIntersect)
                                {
                                    if (m_checkPoly.Tag == "Enemy" && Global.Game.GetEnemy(i - 1).Alive)
                                    {
                                        // Enemies behind the player are not damaged even when the
                                        // hit box overlaps them.
                                        facing = m_movementFacing == Facing.RIGHT ? Global.Game.GetEnemy(i - 1).Position.X > m_position.X : Global.Game.GetEnemy(i - 1).Position.X < m_position.X;

                                        if (facing)
                                        {
                                            m_sunDust.Launch(m_quickDamage, i - 1);
                                            Global.Game.Play2DSound(m_sfxHitQuick, Global.Game.RandomFloat(-0.7f, -0.3f), Global.Game.GetEnemy(i - 1).Position);
                                            m_poisonCoating.Launch(i);

                                            m_sword.LaunchQuickFX((int)m_movementFacing, i - 1);
                                        }

                                    }
                                    else if (Global.Game.ColliderList[i].Tag == "Lever")
                                    {

                                        // A quick swing passes false to HitLever; a heavy passes
                                        // true.
                                        Global.Game.HitLever(m_checkPoly.ID, false);
                                    }
                                    else if (Global.Game.ColliderList[i].Tag == "ActivatedItem")
                                    {
                                        Global.Game.HitItem(m_checkPoly.ID);
                                    }

                                }
                            }
                        }

                 

                }
                else if (m_quickTimer >= m_quickTrailStart && !m_quickTrailStarted)
                {
                    m_sword.AddTrail(m_quickTrailTime);
                    m_quickTrailStarted = true;
                }
            }
        }

        /// <summary>
        /// Starts the heavy charge: it empties the list of enemies hit, starts the fire trail, and
        /// records whether the attack began airborne.
        /// </summary>
        protected void ToHeavy()
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.HEAVY;
                m_heavyState = HeavyState.CHARGE;
                PlayAnimation("HeavyStart", 0.01f, SPEED, true, true);
                m_heavyEnemyIDs.RemoveRange(0, m_heavyEnemyIDs.Count);
                m_heavyTimer = 0;

                m_fireSpell.StartTrail();

                m_fireFromJump = !m_onGround;

                CheckDirection();

                // A tiny downward velocity starts the heavy move without leaving it at rest.
                m_velocity = new Vector2(0f, -0.001f);
            }
        }
        /// <summary>
        /// Speed is zeroed every heavy frame, so input easing does not move the player.
        /// </summary>
        protected void Heavy()
        {
            m_speed = Vector2.Zero;
            switch (m_heavyState)
            {
                case HeavyState.CHARGE:
                    HeavyCharge();
                    break;


                case HeavyState.HIT:
                    HeavyHit();
                    break;
                case HeavyState.RELEASE:
                    HeavyRelease();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Counts the wind-up; the trail and swoosh start at 0.367 s, and at 0.49 s it switches to
        /// the plunge, records the start position, and fires two shadow spells.
        /// </summary>
        protected void HeavyCharge()
        {
            m_heavyTimer += Global.Game.DeltaTime;

            if (m_heavyTimer >= m_heavyCharge)
            {
                PlayAnimation("HeavyHit", 0.01f, SPEED, true, true);

                m_heavyState = HeavyState.HIT;

                m_heavyStartPos = m_position;

                for (int i = 0; i < 2; i++)
                {
                    m_shadowSpell.Launch(m_position3d + new Vector3(0, 2, 0), (int)m_movementFacing);
                }

            }
            else
            {
                if (m_heavyTimer >= m_heavyTrailStart && !m_heavyTrailStarted)
                {
                    m_heavyTrailID = m_sword.AddTrail(999f);
                    m_heavyTrailStarted = true;

                    Global.Game.Play2DSound(m_sfxSwooshHeavy, Global.Game.RandomFloat(-0.5f, -0.2f), m_position);
                }
            }
        }
        /// <summary>
        /// Each plunge frame rebuilds the hit box, damages enemies not yet hit and touches levers
        /// and items, then either lands into release or keeps falling at the fixed plunge speed.
        /// </summary>
        protected void HeavyHit()
        {
            // The hit box top is stretched by how far the player moved since last frame, so a fast
            // plunge can't skip enemies.
            float change = m_lastPosition.Y - m_position.Y;
            // Points are copied first, so the stretch never changes the base array.
            Vector2[] hitPoints = { m_heavyPolygonPoints[0], m_heavyPolygonPoints[1], 
                                m_heavyPolygonPoints[2], m_heavyPolygonPoints[3] };

            m_hitPolygon.Reset();
            // Points 1 and 2 are the top corners, at y 2.5.
            hitPoints[1].Y += change;
            hitPoints[2].Y += change;

            for (int i = 0; i < hitPoints.Length; i++)
            {
                m_hitPolygon.Points.Add(hitPoints[i]);
            }

            m_hitPolygon.BuildEdgesOrdered();

            //prepare the hit polygon with the points given
            m_hitPolygon.Offset(new Vector2(m_heavyPolygonOffset.X * (int)m_movementFacing, m_heavyPolygonOffset.Y) + m_position);
            for (int i = 0; i < Global.Game.ColliderList.Count; i++)
            {
                m_checkPoly = Global.Game.ColliderList[i];

                if (m_checkPoly.Tag == "Enemy" || m_checkPoly.Tag == "Lever" || m_checkPoly.Tag == "ActivatedItem")
                {
                    PolygonCollisionResult r;
                    r = CollisionDetection.PolygonCollision(ref m_hitPolygon, ref m_checkPoly, ref m_velocity);
                    if (r.WillIntersect)
                    {
                        // Each enemy is hit at most once per heavy attack via m_heavyEnemyIDs,
                        // which ToHeavy empties.
                        if (m_checkPoly.Tag == "Enemy" && !m_heavyEnemyIDs.Contains(i - 1) && Global.Game.GetEnemy(i - 1).Alive)
                        {
                            m_sword.LaunchHeavyFX((int)m_movementFacing, i - 1);

                            m_sunDust.Launch(m_heavyDamage, i - 1);

                            Global.Game.Play2DSound(m_sfxHitHeavy, Global.Game.RandomFloat(-0.5f, -0.2f), Global.Game.GetEnemy(i - 1).Position);


                            m_heavyEnemyIDs.Add(i - 1);

                           

                        }

                        else if (m_checkPoly.Tag == "Lever")
                        {
                            Global.Game.HitLever(m_checkPoly.ID, true);
                        }
                        else if (Global.Game.ColliderList[i].Tag == "ActivatedItem")
                        {
                            Global.Game.HitItem(m_checkPoly.ID);
                        }
                    }
                }
            }

            // Landing is taken from either the ground flag or a non-zero frames-on-ground count.
            if (m_onGround || m_framesOnGround > 0)
            {
                m_heavyState = HeavyState.RELEASE;

                // Fire spell size is the distance plunged plus 2, held in 4 to 13; a 5-unit drop
                // gives 7.
                int inRange = (int)Vector2.Distance(m_position, m_heavyStartPos) + 2;

                inRange = MathHelper.Clamp(inRange, 4, 13);

                m_fireSpell.Launch(m_position, inRange, (int)m_movementFacing, m_fireFromJump);

                // The nuke launches on every landing; its own level decides what happens.
                m_nuke.Launch();

                PlayAnimation("HeavyEnd", 0.1f, SPEED, true, true);
                m_sword.RemoveTrail(m_heavyTrailID);
                m_heavyTimer = 0;
                m_velocity = Vector2.Zero;
            }
            else
            {
                // For example, 35 per second at 60 fps gives -0.583 per frame; gravity is off in
                // this phase, so this is the whole fall.
                m_velocity = m_heavyVelocity * Global.Game.DeltaTime;
            }
        }
        /// <summary>
        /// Waits out recovery, clears the trail flag for the next heavy, and returns to idle.
        /// </summary>
        protected void HeavyRelease()
        {
            m_heavyTimer += Global.Game.DeltaTime;
            m_heavyTrailStarted = false;
            // Recovery after landing reuses the charge time, 0.49 s.
            if (m_heavyTimer >= m_heavyCharge)
            {
                // Plays Idle with a 0.1 blend, and ToIdle then replays it with 0.2.
                PlayAnimation("Idle", 0.1f, SPEED, true, true);
                ToIdle(true);
            }
        }

        /// <summary>
        /// Enters BLOCK, faces the held direction, and may reopen the reflect window.
        /// </summary>
        protected void ToBlock()
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.BLOCK;

                PlayAnimation("Block", 0.1f, SPEED, true, true);
                
                CheckDirection();

                // The reflect window only restarts once its cooldown has run; blocking again
                // sooner gives a normal block.
                if (m_blockRTimer >= m_blockRCDTime)
                {
                    m_blockRTimer = 0;
                }
            }
        }
        /// <summary>
        /// Blocking brakes on the ground and cancels any return in progress.
        /// </summary>
        protected void Block()
        {
            if (m_onGround)
            {
                SlowDown();
            }

            if (Global.Game.Returning)
            {
                Global.Game.CancelReturn();
            }
        }

        /// <summary>
        /// Enters HURT with 1 s of invincibility, clears speed, removes the heavy trail and fire
        /// trail, and pushes the player backwards.
        /// </summary>
        protected void ToHurt()
        {
            if (m_alive)
            {
                Global.Game.CancelReturn();
                m_currentState = CharState.HURT;

                PlayAnimation("TakeHit", 0.1f, SPEED, true, true);
                m_onGround = false;

                m_hurtTimer = 0;
                m_invincible = true;
                m_invincibleTimer = 0;

                m_speed = Vector2.Zero;
                m_targetSpeed = Vector2.Zero;

                Vector2 hurtP = m_hurtPush;

                // Facing right gives a push of (-0.2, 0.2), away from the way the player faces.
                hurtP.X *= (int)m_movementFacing;

                m_sword.RemoveTrail(m_heavyTrailID);
                m_fireSpell.StopTrail();

                Push(hurtP);
            }
        }
        /// <summary>
        /// After 0.3 s the player falls, so a grounded hurt lands through Jump.
        /// </summary>
        protected void Hurt()
        {
            m_hurtTimer += Global.Game.DeltaTime;
            if (m_hurtTimer >= m_hurtTime)
            {
                ToJump(false);
            }
        }

        /// <summary>
        /// Enters the death state and plays the Death clip with a 0.2 blend.
        /// </summary>
        protected void ToDead()
        {
            Global.Game.CancelReturn();
            m_currentState = CharState.DEAD;

            PlayAnimation("Death", 0.2f, SPEED, true, true);
        }
        /// <summary>
        /// Holds the last pose, brakes, fades out from half the death time, and signals the game
        /// once the time runs out.
        /// </summary>
        protected void Dead()
        {
            if (m_animationController.AnimationClip != null)
            {
                // Near the end of the death clip it is replayed at speed 0 without looping so the
                // body holds its last pose.
                if (m_animationController.Time.TotalMilliseconds >= m_animationController.AnimationClip.Duration.TotalMilliseconds - 50
                    && m_animationController.AnimationClip.Name == "Death")
                {
                    PlayAnimation("Death", 0f, 0f, true, false);
                }
            }

            SlowDown();

            if (m_deathTimer <= m_deathTime)
            {
                m_deathTimer += Global.Game.DeltaTime;

                // Fade out begins halfway through the death time; PlayerDied fires once after the
                // full time passes.
                if (m_deathTimer >= m_deathTime * 0.5f)
                {
                    // This call repeats every frame from 2.5 s until 5 s.
                    Global.Game.StartFadingOut();
                }

            }
            else
            {
                if (!m_deathCalled)
                {
                    m_deathCalled = true;
                    Global.Game.PlayerDied();
                }

            }

        }

        /// <summary>
        /// Draws either the skinned model through the base class or the avatar once its renderer
        /// exists, then the sword, nuke, soul syphon and health pickup.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Global.AvatarMode)
            {
                base.Draw(gameTime);
            }
            else
            {
                if (m_avatarRenderer != null)
                {
                    // Update the matrix based on the current player position and facing.
                    m_avatarRenderer.Projection = Global.Game.Projection;
                    m_avatarRenderer.View = Global.Game.View;
                    // Avatar is scaled 2.2 and turned by the negative model rotation to match the
                    // player's facing.
                    m_avatarRenderer.World = Global.Game.World * Matrix.CreateScale(2.2f) * Matrix.CreateRotationY(-m_rotation) * Matrix.CreateTranslation(m_position3d);

                    // Draw using the current animation (or two blended animations).
                    if (m_useAnimationBlending)
                        m_avatarRenderer.Draw(m_blendedAnimation);
                    else
                        m_avatarRenderer.Draw(m_noBlendingAnimation);

                }
            }

            m_sword.Draw(gameTime);
            m_nuke.Draw(gameTime);
            m_soulSyphon.Draw(gameTime);

            m_healthPickup.Draw(gameTime);

            
        }

        /// <summary>
        /// Alpha pass draws only the sword and demon blood.
        /// </summary>
        public virtual void DrawAlpha(GameTime gameTime)
        {
            m_sword.DrawAlpha(gameTime);
            m_demonBlood.DrawAlpha(gameTime);
        }

        /// <summary>
        /// Additive pass draws the sword, trail, spell effects and FX, then the base additive pass
        /// last.
        /// </summary>
        public override void DrawAdditive(GameTime gameTime)
        {
            m_sword.DrawAdditive(gameTime);
            m_dashTrail.Draw(gameTime);
            m_poisonCoating.DrawAdditive(gameTime);
            m_sunDust.DrawAdditive(gameTime);
            m_fireSpell.DrawAdditive(gameTime);
            m_shadowSpell.DrawAdditive(gameTime);
            m_timeSpell.DrawAdditive(gameTime);
            m_ghostSwordSpell.DrawAdditive(gameTime);
            m_nuke.DrawAdditive(gameTime);
            m_solarSlash.DrawAdditive(gameTime);

            m_timeFXStart.Draw();
            m_timeFXEnd.Draw();
            m_blockFX.Draw();
            m_blockRFX.Draw();
            m_returnFX.Draw();
            m_returnCancelFX.Draw();
            base.DrawAdditive(gameTime);
        }

        //set and get
        public int MaxHealth
        {
            get { return m_healthMax; }
        }

        public Vector3 FrontPosition3d
        {
            get { return m_frontPosition3d; }
        }

        public Sword Sword
        {
            get { return m_sword; }
        }

        public PoisonCoating Poison
        {
            get { return m_poisonCoating; }
        }

        /// <summary>
        /// Facing as an int: -1 for left and 1 for right, as the multiplications throughout this
        /// class assume.
        /// </summary>
        public int GetFacing()
        {
            return (int)m_movementFacing;
        }


        public static int CompareDashEnemies(DashEnemy x, DashEnemy y)
        {
            // Returns 0 or 1, never a negative value, so it does not give a full ordering.
            return x.distanceToPlayer > y.distanceToPlayer ? 0 : 1;
        }

        /// <summary>
        /// Builds the world matrix as scale, then rotation, then translation.
        /// </summary>
        public Matrix CreateWorldMatrix(Vector3 Translation, Matrix Rotation, Vector3 Scale)
        {
            return Matrix.CreateScale(Scale) * Rotation * Matrix.CreateTranslation(Translation);
        }

        /// <summary>
        /// In the skinned path the bone goes from bind pose through its animated transform, is
        /// turned -1.5707 rad about X, turned by the player's Y rotation, and then moved to the
        /// player position.
        /// </summary>
        public Matrix GetBoneWorld(int _index)
        {
            Matrix result;

            if (!Global.AvatarMode)
            {
                result = m_bindPose * m_animationController.SkinnedBoneTransforms[_index] *
                    Matrix.CreateScale(Vector3.One) * Matrix.CreateRotationX(-1.5707f) *
                    Matrix.CreateRotationY(m_rotation) * Matrix.CreateTranslation(m_position3d);
            }
            else
            {
                // Avatar sword is attached to bone 49 of the world-space avatar bones.
                result = m_bonesWorldSpace[49];
            }

            return result;
        }

        /// <summary>
        /// Refreshes the health bar after the base applies damage.
        /// </summary>
        public override void Damage(int _damage)
        {
            base.Damage(_damage);
            Global.Game.UpdateHealthBar();
        }

        /// <summary>
        /// Applies a possible hit: it tries to block when in BLOCK and facing the attacker, plays
        /// sounds and effects, and if damage remains and the player is not invincible, deals it and
        /// enters HURT.
        /// </summary>
        public bool DamageBlock(int _damage, Vector2 _attackPosition, Vector3 _fxPosition, bool _blockable, bool _angleBlockable)
        {
            int outputDamage = _damage;
            bool facingAttacker = false;

            if (m_movementFacing == Facing.RIGHT)
            {
                facingAttacker = _attackPosition.X > m_position.X;
            }
            else
            {
                facingAttacker = _attackPosition.X < m_position.X;
            }
            // Blocking only applies to blockable attacks arriving from the side the player faces.
            if (_blockable && m_currentState == CharState.BLOCK)
            {
                if (facingAttacker)
                {

                    bool blocked = false;

                    if (!_angleBlockable)
                    {
                        // For example, 3 damage blocked without angle gives 1, and 1 damage clamps
                        // at 0.
                        outputDamage -= m_blockValue;

                        if (outputDamage < 0)
                        {
                            outputDamage = 0;
                        }
                        blocked = true;

                    }
                    else
                    {
                        // Direction from the player to the attack source, compared with the facing
                        // axis.
                        Vector2 line = _attackPosition - m_position;
                        Vector2 facingLine = new Vector2((int)m_movementFacing, 0);

                        // Angle between facing and the attacker direction, either side and wrapped
                        // to at most pi; a result under 1.22 rad (about 70°) counts as blocked.
                        float angle = Math.Abs(MathHelper.WrapAngle((float)(Math.Atan2(facingLine.Y, facingLine.X) - Math.Atan2(line.Y, line.X))));

                        if (angle < m_blockAngle)
                        {
                            // Angle-blocked damage is reduced here without a floor; the later
                            // greater-than-zero test stops negative values from counting as
                            // damage.
                            outputDamage -= m_blockValue;

                            blocked = true;
                        }
                    }

                    if (blocked)
                    {
                        Global.Game.Play2DSound(m_sfxBlock, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
                        // A block within 0.2 s of raising the guard cancels all damage and shows
                        // the reflect effect.
                        if (m_blockRTimer < m_blockRTime)
                        {
                            outputDamage = 0;

                            Vector3 offset = m_blockRFXOffset;

                            offset.X *= (int)m_movementFacing;

                            if (m_movementFacing == Facing.RIGHT)
                            {
                                m_blockRFX.Rotation = Vector3.Zero;
                            }
                            else
                            {
                                m_blockRFX.Rotation = m_blockRFXRot;
                            }

                            m_blockRFX.Position = m_position3d + offset;
                            m_blockRFX.Start();
                        }
                        else
                        {

                            // Blade sample point 0.3 along the sword used for the spark.
                            Vector3 bladePos = m_sword.GetPositionAt(0.3f);
                            // Block spark sits 20% of the way from a point on the blade toward the
                            // hit position.
                            m_blockFX.Position = bladePos + (_fxPosition - bladePos) * 0.2f;
                            m_blockFX.Start();
                        }
                        
                    }
                }
                
            }

            // For example, 5 damage angle-blocked leaves 3, which is dealt if the player is not
            // invincible; a reflected hit leaves 0 and returns true.
            if (outputDamage > 0 && !m_invincible)
            {
                if (m_alive)
                {
                    // In avatar mode the quick hit sound replaces the hurt sound.
                    if (!Global.AvatarMode)
                    {
                        Global.Game.Play2DSound(m_sfxHurt, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
                    }
                    else
                    {
                        Global.Game.Play2DSound(m_sfxHitQuick, Global.Game.RandomFloat(-0.2f, 0.2f), m_position);
                    }
                }

                Damage(outputDamage);
                if (!facingAttacker && m_alive)
                {
                    // Hits from behind turn the player to face the attacker before the hurt push.
                    ChangeDirection((Facing)(m_movementFacing == Facing.RIGHT ? -1 : 1));
                }
                ToHurt();

                if (m_currentState == CharState.HEAVY)
                {
                    m_sword.RemoveTrail(m_heavyTrailID);
                }

                // Returns true when no damage got through: fully blocked, zero damage, or
                // invincible.
                return false;
            }
            else
                return true;

        }
        /// <summary>
        /// Heals and clamps to the maximum, e.g. 18 + 5 with a maximum of 20 gives 20.
        /// </summary>
        public void Heal(int _hp)
        {
            m_health += _hp;
            m_health = MathHelper.Clamp(m_health, 0, m_healthMax);
            Global.Game.UpdateHealthBar();
        }


        /// <summary>
        /// On the ground death starts now; in the air the player falls and Jump calls ToDead on
        /// landing because m_dead is set.
        /// </summary>
        public override void Die()
        {
            if (m_onGround)
            {
                ToDead();
            }
            else
            {
                ToJump(false);
            }

            base.Die();

            m_dead = true;


        }
        /// <summary>
        /// Zeroes the target so UpdateSpeed eases speed down, and snaps speed X and velocity values
        /// within 0.1 of zero to exactly zero to end drift.
        /// </summary>
        protected override void SlowDown()
        {

            m_targetSpeed = Vector2.Zero;

            if (m_speed.X < 0.1f && m_speed.X > -0.1f)
                m_speed.X = 0;

            if (m_velocity.Y < 0.1f && m_velocity.Y > -0.1f)
                m_velocity.Y = 0;

            if (m_velocity.X < 0.1f && m_velocity.X > -0.1f)
                m_velocity.X = 0;
        }

        /// <summary>
        /// Casts a ray straight down from a point ahead of the body centre against level colliders
        /// and returns the distance to the hit; Run compares it with the stair bands.
        /// </summary>
        protected virtual float CheckStairs()
        {


            Vector2 orig = m_stairCheckVec;
            orig.X *= (int)m_movementFacing;
            orig += m_polygon.Center;
            // Ray starts 2.1 units ahead of the body centre and reaches 6 units down, just past
            // the stair-down band.
            Vector2 target = orig + new Vector2(0, -m_stairDown.Y - 1);

            // For example, a step top 1 unit above the feet is about 0.75 below the centre, inside
            // the up band.
            return Vector2.Distance(CollisionDetection.RayCast(orig, target, Global.Game.ColliderList, m_stairCheckBlockers).IntersectPoint, orig);
        }

        /// <summary>
        /// Walking off an edge drops into the falling state before the base take-off logic.
        /// </summary>
        protected override void TakeOff()
        {
            ToJump(false);
            base.TakeOff();

        }

        /// <summary>
        /// Turns to the held direction; with no input stored or neither direction held, facing is
        /// kept.
        /// </summary>
        protected void CheckDirection()
        {
            if (m_input != null)
            {

                if (m_input.IsHoldLeft(Global.Game.ControllingPlayer))
                {
                    ChangeDirection(Facing.LEFT);
                }
                else if (m_input.IsHoldRight(Global.Game.ControllingPlayer))
                {
                    ChangeDirection(Facing.RIGHT);
                }
            }
        }

        /// <summary>
        /// Rolls a random number against the bounty, and a roll below it launches the health pickup
        /// at the given position.
        /// </summary>
        public void CheckHealthPickup(int _bountyValue, Vector3 _position)
        {
            int roll;

            if (Global.QuestManager.Difficulty == 0)
            {
                // Drop chance is bounty out of 425, or out of 850 on other difficulties; bounty 85
                // gives 20% or 10%.
                roll = Global.Game.Random.Next(425);
            }
            else
            {
                roll = Global.Game.Random.Next(850);
            }

            if (roll < _bountyValue)
            {
                m_healthPickup.Launch(_position, 5);
            }
            
        }

        /// <summary>
        /// Sets dash range, pass-through count and cooldown from their base constants, so repeated
        /// calls replace rather than add; e.g. range add 5 gives 15.
        /// </summary>
        public void ApplySharpen(int _dashRangeAdd, int _numEnemiesAdd, float _dashCDMinus)
        {
            m_dashRange = DASH_RANGE + _dashRangeAdd;
            m_dashEnemyNum = DASH_ENEMY_NUM + _numEnemiesAdd;
            m_dashCDTime = DASH_RELOAD_TIME - _dashCDMinus;
        }

        /// <summary>
        /// For example, a multiplier of 1.3 gives quick 6.5 + 0.01, rounded to 7, heavy 18, and
        /// dash 13.
        /// </summary>
        public void ApplyStrengthen(float _multiplier)
        {
            m_quickDamage = (int)(Math.Round((DEF_QUICK_DAMAGE * _multiplier) + 0.01f));
            m_heavyDamage = (int)(Math.Round((DEF_HEAVY_DAMAGE * _multiplier) + 0.01f));
            // The +0.01 pushes exact halves upward before rounding.
            m_dashDamage = (int)(Math.Round((DEF_DASH_DAMAGE * _multiplier) + 0.01f));
            m_timeSpell.NewDamage((int)(Math.Round(m_timeSpell.DefDamage * _multiplier + 0.01f)));
        }

        /// <summary>
        /// Grid row r and column c hold quest line r * 3 + c, matching the order InitPowers reads
        /// them.
        /// </summary>
        public int[,] PowerLevels()
        {
            int[,] levels = new int[3,3];
            levels[0, 0] = m_refine.Level;
            levels[0, 1] = m_strengthen.Level;
            levels[0, 2] = m_sharpen.Level;
            levels[1, 0] = m_poisonCoating.Level;
            levels[1, 1] = m_demonBlood.Level;
            levels[1, 2] = m_sunDust.Level;
            levels[2, 0] = m_fireSpell.Level;
            levels[2, 1] = m_timeSpell.Level;
            levels[2, 2] = m_shadowSpell.Level;

            return levels;
        }

        /// <summary>
        /// For example, a range of 0.5 makes the box 4 wide instead of 3, still centred on its
        /// offset.
        /// </summary>
        public void AddQuickRange(float _range)
        {
            Vector2 add = new Vector2(_range, 0f);

            // Widens the quick hit box on both sides from the base points, so repeated calls don't
            // add up.
            m_quickPolygon.Points[0] = m_quickPolygonPoints[0] - add;
            m_quickPolygon.Points[1] = m_quickPolygonPoints[1] - add;
            m_quickPolygon.Points[2] = m_quickPolygonPoints[2] + add;
            m_quickPolygon.Points[3] = m_quickPolygonPoints[3] + add;
        }

        /// <summary>
        /// Forwards the launch position to the soul syphon combo.
        /// </summary>
        public void LaunchSoulSyphon(Vector3 _position)
        {
            m_soulSyphon.Launch(_position);
        }

        public void LifeContainerActivated()
        {
            int lifePlus = 0;
            lifePlus += Global.QuestManager.LifeNecro ? 2 : 0;
            lifePlus += Global.QuestManager.LifeCastle ? 2 : 0;
            lifePlus += Global.QuestManager.LifeMine ? 2 : 0;

            // Only the maximum changes; current health is left as is.
            m_healthMax = DEFAULT_HEALTH + lifePlus;
        }

        /// <summary>
        /// True when any of the four combos has a non-zero level.
        /// </summary>
        public bool HasCombo()
        {
            return m_nuke.Level != 0 || m_solarSlash.Level != 0 || m_soulSyphon.Level != 0 || m_ghostSwordSpell.Level != 0;
        }

        public bool[] CheckNewCombos()
        {
            bool[] newCombos = new bool[4] { false, false, false, false };

            // A combo is new when it has a level and its popup was not yet shown; flags are set so
            // each shows once.
            newCombos[0] = (Global.QuestManager.ComboPopupPassedNuke ? false : m_nuke.Level == 0 ? false : true);
            newCombos[1] = (Global.QuestManager.ComboPopupPassedSolar ? false : m_solarSlash.Level == 0 ? false : true);
            newCombos[2] = (Global.QuestManager.ComboPopupPassedSoul ? false : m_soulSyphon.Level == 0 ? false : true);
            newCombos[3] = (Global.QuestManager.ComboPopupPassedGhost ? false : m_ghostSwordSpell.Level == 0 ? false : true);

            if(newCombos[0])
                Global.QuestManager.ComboPopupPassedNuke = true;
            if (newCombos[1])
                Global.QuestManager.ComboPopupPassedSolar = true;
            if (newCombos[2])
                Global.QuestManager.ComboPopupPassedSoul = true;
            if (newCombos[3])
                Global.QuestManager.ComboPopupPassedGhost = true;
            return newCombos;
        }

        /// <summary>
        /// True from Die until Reinit.
        /// </summary>
        public bool IsDying
        {
            get { return m_dead; }
        }

        /// <summary>
        /// Starts the return effect at the body centre, 1 unit back in Z.
        /// </summary>
        public void Return()
        {
            m_returnFX.Position = m_polygon.Center3d - new Vector3(0, 0, 1);
            m_returnFX.Start();
        }

        /// <summary>
        /// Shows the cancel effect at the same spot and stops the return effect.
        /// </summary>
        public void CancelReturn()
        {
            m_returnCancelFX.Position = m_polygon.Center3d - new Vector3(0, 0, 1);
            m_returnCancelFX.Start();

            m_returnFX.Stop();
        }

        /// <summary>
        /// Lets other code play the quick hit sound at any position with the usual pitch range.
        /// </summary>
        public void PlayQuickHitSound(Vector2 _position)
        {
            Global.Game.Play2DSound(m_sfxHitQuick, Global.Game.RandomFloat(-0.7f, -0.3f), _position);
        }


        /// <summary>
        /// Skinned mode defers to the base; avatar mode maps the name to an enum index, switches
        /// both animation holders to it, and ignores blend, speed, loop and direction.
        /// </summary>
        protected override void PlayAnimation(string _name, float _blend, float _speed, bool _loop, bool _forward)
        {
            if (!Global.AvatarMode)
            {
                base.PlayAnimation(_name, _blend, _speed, _loop, _forward);
            }
            else
            {
                int index = 0;

                // Name lookup against the enum; unknown names fall back to index 0 (Idle). Setting
                // i to COUNT ends the loop early.
                for (int i = 0; i < (int)AnimationType.COUNT; i++)
                {
                    if (_name == ((AnimationType)i).ToString())
                    {
                        index = i;
                        i = (int)AnimationType.COUNT;
                    }

                }

                // The blended player starts the new clip, so the previous clip can blend into it.
                m_blendedAnimation.Play(m_avatarAnimations[index]);
                m_noBlendingAnimation = m_avatarAnimations[index];
                // Queued follow-up animations are cleared in avatar mode.
                m_nextAnimName = "";
            }
        }
    }
}
