/*
 * Draws one spinning 3D sword and the six effect views attached to it. SetLevels chooses the model
 * and texture by level number and passes the other levels to the effect views; a model must be set
 * this way or through LoadModel before Draw runs. Update advances the spin and the effect views,
 * and Draw rebuilds the rotation matrix and renders the first mesh with this view's own effect.
 * DrawAlpha and DrawAdditive draw the effect views in their blend passes. The effect-view updates
 * and all three draw methods are skipped while Global.SwordViewer or its SwordView is null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Evnelio.SwordViewer
{
    class SwordView
    {
        protected const float FLASH_TIME = 0.5f;

        protected Model m_model;
        protected Texture2D m_texture;
        protected Effect m_effect;
        /// <summary>
        /// Screen-plane position, copied into X and Y of m_position3d on each Update. Z keeps
        /// whatever was set through Position3d.
        /// </summary>
        protected Vector2 m_position;
        protected Vector3 m_position3d = Vector3.Zero;
        protected Quaternion m_rotation;
        protected Matrix m_rotationMatrix;

        /// <summary>
        /// Y holds the spin angle that Update advances and Z holds the fixed tilt; X is not read by
        /// the shown code.
        /// </summary>
        protected Vector3 m_rotVec = Vector3.Zero;

        protected PoisonCoatingView m_poisonCoating;
        protected DemonBloodView m_demonBlood;
        protected SunDustView m_sunDust;
        protected FireSpellView m_fireSpell;
        protected TimeSpellView m_timeSpell;
        protected ShadowSpellView m_shadowSpell;
        
        /// <summary>
        /// Loads its own copy of the effect and sets a fixed tilt of 0.2 rad on Z; Y is the spin
        /// axis that Update advances.
        /// </summary>
        public SwordView()
        {
            m_effect = Global.ScreenManager.Game.Content.Load<Effect>("Effects/TextureColor2").Clone();

            m_rotVec.Z = 0.2f;

            m_position.Y = -1;

            InitPowers();
        }

        public void LoadModel(Model _model)
        {
            m_model = _model;
        }

        public void LoadTexture(Texture2D _texture)
        {
            m_texture = _texture;
        }

        public void InitPowers()
        {
            m_poisonCoating = new PoisonCoatingView(Global.QuestManager.GetQuestLineLevel(3), 0);
            m_demonBlood = new DemonBloodView(Global.QuestManager.GetQuestLineLevel(4), 0);
            m_sunDust = new SunDustView(Global.QuestManager.GetQuestLineLevel(5), 0);
            m_fireSpell = new FireSpellView(Global.QuestManager.GetQuestLineLevel(6), 0);
            m_timeSpell = new TimeSpellView(Global.QuestManager.GetQuestLineLevel(7), 0);
            m_shadowSpell = new ShadowSpellView(Global.QuestManager.GetQuestLineLevel(8), 0);
        }

        /// <summary>
        /// Only the effect is disposed here; the model and texture belong to the content manager.
        /// The effect views are all created together, so one null check covers all six.
        /// </summary>
        public void Destroy()
        {
            if (m_effect != null) m_effect.Dispose();

            if (m_poisonCoating != null)
            {
                m_poisonCoating.Destroy();
                m_demonBlood.Destroy();
                m_sunDust.Destroy();
                m_fireSpell.Destroy();
                m_timeSpell.Destroy();
                m_shadowSpell.Destroy();
            }
        }

        /// <summary>
        /// The spin grows by 1 rad per second of game time, about 6.28 s per turn. A new Position
        /// only reaches the 3D position on the next Update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            m_position3d.X = m_position.X;
            m_position3d.Y = m_position.Y;

            m_rotVec.Y += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (Global.SwordViewer != null && Global.SwordViewer.SwordView != null)
            {
                m_poisonCoating.Update(gameTime);
                m_demonBlood.Update(gameTime, false);
                m_sunDust.Update(gameTime);
                m_fireSpell.Update(gameTime);
                m_timeSpell.Update(gameTime);
                m_shadowSpell.Update(gameTime);
                
            }
        }

        public void Draw(GameTime gameTime)
        {
            if (Global.SwordViewer != null && Global.SwordViewer.SwordView != null)
            {
                // Only the first mesh and its first part are drawn.
                ModelMesh mesh = m_model.Meshes[0];
                
                // The identity matrix times Z then Y gives the 0.2 rad tilt first and the spin
                // second. Decompose keeps the resulting rotation for the Rotation property.
                m_rotationMatrix = Matrix.CreateFromYawPitchRoll(0, 0, 0);
                m_rotationMatrix *= Matrix.CreateRotationZ(m_rotVec.Z) * Matrix.CreateRotationY(m_rotVec.Y);
                                
                Vector3 scale;
                Vector3 translation;

                this.m_rotationMatrix.Decompose(out scale, out m_rotation, out translation);

                m_effect.Parameters["view"].SetValue(Global.SwordViewer.View);
                m_effect.Parameters["projection"].SetValue(Global.SwordViewer.Projection);
                // Order matters: rotate, then a quarter turn (−π/2) about the rotated Right axis,
                // then move to the 3D position.
                m_effect.Parameters["world"].SetValue(Matrix.CreateScale(1)
                                            * m_rotationMatrix
                                            * Matrix.CreateFromAxisAngle(m_rotationMatrix.Right, -1.5707964f)
                                            * Matrix.CreateTranslation(m_position3d));
                m_effect.Parameters["ambientColor"].SetValue(new Vector4(1));
                m_effect.Parameters["modelTexture"].SetValue(m_texture);

                // The model's own effect is replaced with this view's one on every draw.
                mesh.MeshParts[0].Effect = m_effect;
                mesh.Draw();
            }
        }

        public virtual void DrawAlpha(GameTime gameTime)
        {
            if (Global.SwordViewer != null && Global.SwordViewer.SwordView != null)
            {
                // Demon blood is the only view drawn in the alpha pass; the other five are drawn
                // in DrawAdditive.
                m_demonBlood.DrawAlpha(gameTime);
            }
        }

        public virtual void DrawAdditive(GameTime gameTime)
        {
            if (Global.SwordViewer != null && Global.SwordViewer.SwordView != null)
            {
                m_poisonCoating.DrawAdditive(gameTime);
                m_sunDust.DrawAdditive(gameTime);
                m_fireSpell.DrawAdditive(gameTime);
                m_timeSpell.DrawAdditive(gameTime);
                m_shadowSpell.DrawAdditive(gameTime);
            }
        }

        /// <summary>
        /// A point along the matrix's Up axis, 2.9 units per unit of _at: 0 gives the position
        /// itself and 0.5 gives 1.45 units out. It uses the matrix from the last Draw, and that
        /// matrix leaves out the quarter turn applied only in the world matrix.
        /// </summary>
        public Vector3 GetPositionAt(float _at)
        {
            return m_position3d + m_rotationMatrix.Up * 2.9f * _at;
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector3 Position3d
        {
            get { return m_position3d; }
            set { m_position3d = value; }
        }

        public Quaternion Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        public Matrix RotationMatrix
        {
            get { return m_rotationMatrix; }
            set { m_rotationMatrix = value; }
        }

        /// <summary>
        /// Reads row _id of an N×9 table. Column 0 picks the texture and column 1 the model,
        /// columns 3 to 8 go to the six views, and column 2 is not read here. A row starting {2, 1,
        /// …} loads obj_swords1 and tex_sword2.
        /// </summary>
        public void SetLevels(int[,] _levels, int _id)
        {
            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Characters/Swords/obj_swords" + _levels[_id, 1]));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/Swords/tex_sword" + _levels[_id, 0]));

            m_poisonCoating.NewLevel(_levels[_id, 3]);
            m_demonBlood.NewLevel(_levels[_id, 4]);
            m_sunDust.NewLevel(_levels[_id, 5]);
            m_fireSpell.NewLevel(_levels[_id, 6]);
            m_timeSpell.NewLevel(_levels[_id, 7]);
            m_shadowSpell.NewLevel(_levels[_id, 8]);
        }

        /// <summary>
        /// Takes the same nine values as a 3×3 grid. Row 0 holds texture then model, and rows 1 and
        /// 2 go to the six views; [0, 2] is not read.
        /// </summary>
        public void SetLevels(int[,] _levels)
        {
            LoadModel(Global.ScreenManager.Game.Content.Load<Model>("Models/Characters/Swords/obj_swords" + _levels[0, 1]));
            LoadTexture(Global.ScreenManager.Game.Content.Load<Texture2D>("Textures/Characters/Swords/tex_sword" + _levels[0, 0]));

            m_poisonCoating.NewLevel(_levels[1, 0]);
            m_demonBlood.NewLevel(_levels[1, 1]);
            m_sunDust.NewLevel(_levels[1, 2]);
            m_fireSpell.NewLevel(_levels[2, 0]);
            m_timeSpell.NewLevel(_levels[2, 1]);
            m_shadowSpell.NewLevel(_levels[2, 2]);
        }
    }
}
