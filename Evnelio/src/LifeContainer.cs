/*
 * Places a collectible at a world position with a box collider, a spinning mesh, a particle effect
 * and sounds. Update spins the mesh, advances the effect and its emitter, and while Visible tests
 * the player's polygon against the item's polygon. On contact Activate fires a particle burst,
 * hides the item, records the pickup for the current level in the quest state, notifies the game,
 * heals the player and plays a sound. Draw shows the mesh only while the item is visible but
 * always draws the effect, so the burst stays on screen after pickup.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Evnelio.Physics;
using Evnelio.Particles;

#endregion

namespace Evnelio
{
    class LifeContainer
    {
        bool m_lateInit;
        protected Polygon m_polygon;
        protected Vector3 m_position;
        protected Vector3 m_rotation;
        protected Vector3 m_rotOffset = Vector3.Zero;

        protected ModelMesh m_mesh;
        protected Effect m_effect;

        protected SoundEffect m_sfxActivate;

        protected ParticleEmitter m_particleEmitter;
        protected LifeContainerFX m_lifeFX;

        public bool Visible = true;

        protected SoundEffect m_sfxPickup;

        public LifeContainer(Vector3 _position)
        {
            m_position = _position;
            // Collision
            m_polygon = new Polygon();
            // The four corners span a box 4 wide and 2 high, resting on the local origin and
            // centred on it in X.
            m_polygon.Points.Add(new Vector2(-2, 0));
            m_polygon.Points.Add(new Vector2(2, 2));
            m_polygon.Points.Add(new Vector2(-2, 2));
            m_polygon.Points.Add(new Vector2(2, 0));
            m_polygon.Tag = "Lever";
            m_polygon.BuildEdgesOrdered();
            // Only X and Y are used, and the polygon is never moved again, so the collider stays
            // where the item was created.
            m_polygon.Offset(new Vector2(m_position.X, m_position.Y));

            // Pitch in Draw's yaw-pitch-roll order; roll (Z) is the value that grows in Update.
            m_rotation.Y = 1.57f;

            // Mesh
            m_mesh = Global.ScreenManager.Game.Content.Load<Model>("Models/Items/quest_lifecontainer").Meshes[0];
            m_effect = m_mesh.Effects[0];

            // Sound
            m_sfxActivate = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_switch_light");

            // FX
            m_lifeFX = new LifeContainerFX(Global.Game.ScreenManager.Game, Global.Game.content);
            m_lifeFX.DrawOrder = 100;
            m_lifeFX.Initialize();

            m_particleEmitter = new ParticleEmitter(m_lifeFX, 1, m_position);

            m_sfxPickup = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_objective_complete");
        }
        protected void LateInit()
        {
            m_lateInit = true;
        }

        public void Destroy() { }

        // Update
        public void Update(GameTime _gameTime)
        {
            if (!m_lateInit)
                LateInit();

            // Roll grows by the frame delta each update, so the mesh spins at one radian per unit
            // of DeltaTime.
            m_rotation.Z += Global.Game.DeltaTime;

            m_lifeFX.Update(_gameTime);
            m_particleEmitter.Update(_gameTime, m_position);

            // Check collisions
            if (Visible)
                CheckCollisions();
        }
        protected void CheckCollisions()
        {
            PolygonCollisionResult r;
            Vector2 velocity = Vector2.Zero;
            Polygon p = Global.Game.Player.Polygon;
            r.WillIntersect = false;
            // A zero velocity makes this a test of current overlap only, with no look-ahead.
            r = CollisionDetection.PolygonCollision(ref m_polygon, ref p, ref velocity);
            if (r.WillIntersect)
            {
                // Activate clears Visible, and this check only runs while Visible is set, so the
                // pickup fires once.
                Activate();
            }
        }
        // Draw
        public void Draw(GameTime _gameTime)
        {
            if (Visible && m_effect != null)
            {
                // Camera
                m_effect.Parameters["WorldViewProj"].SetValue(Global.Game.World * Matrix.CreateFromYawPitchRoll(m_rotation.X, m_rotation.Y, m_rotation.Z) * Matrix.CreateTranslation(m_position) * Global.Game.ViewProj);

                // Draw
                m_effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
                m_mesh.Draw();
            }

            // FX
            m_lifeFX.SetCamera(Global.Game.View, Global.Game.Projection);
            // Runs even when hidden, so the burst from Activate is still drawn and updated.
            m_lifeFX.Draw(_gameTime);
        }
        public void Activate()
        {
            // These ranges change the settings that the particle system itself holds, and they are
            // set before Emit so the 25-particle burst uses them; they stay in effect for later
            // particles from this system.
            m_particleEmitter.ParticleSystem.Settings.MinHorizontalVelocity = -4;
            m_particleEmitter.ParticleSystem.Settings.MaxHorizontalVelocity = 4;
            m_particleEmitter.ParticleSystem.Settings.MinVerticalVelocity = -3;
            m_particleEmitter.ParticleSystem.Settings.MaxVerticalVelocity = 4;

            m_particleEmitter.ParticleSystem.Settings.MinStartSize = 1.2f;
            m_particleEmitter.ParticleSystem.Settings.MaxStartSize = 1.6f;
            m_particleEmitter.Emit(25);
            m_particleEmitter.SetParticlePerSecond(0);
            Visible = false;
            // Levels other than these three record nothing in the quest state, but the game
            // notice, the heal and the sound below still happen.
            if (Global.Game.gameLevel == GameplayScreen.GameLevel.NECRO)
            {
                Global.QuestManager.LifeNecro = true;
            }
            else if (Global.Game.gameLevel == GameplayScreen.GameLevel.CASTLE)
            {
                Global.QuestManager.LifeCastle = true;
            }
            else if (Global.Game.gameLevel == GameplayScreen.GameLevel.MINE)
            {
                Global.QuestManager.LifeMine = true;
            }
            Global.Game.LifeContainerActivated();
            Global.Game.Player.Heal(2);

            Global.Game.Play2DSound(m_sfxPickup, 0);
        }
    }
}
