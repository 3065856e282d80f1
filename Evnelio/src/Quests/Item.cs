/*
 * Models one quest item built from XML data. It holds its mesh parts and a small collision polygon
 * placed at the transform's translation. When spawned in the DURING state it also gets a particle
 * emitter and quest FX, and it can have hit and completion sounds. Update advances the parts and
 * effects; for proximity-activated items it also tests the player's polygon each frame and calls
 * Find on overlap, while other items complete through Activate. Either path runs Completed, which
 * moves every part to COMPLETION and bursts particles, and then reports the item ID to the quest
 * manager. Drawing is split into opaque, "tra_" and "add_" passes chosen by mesh name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Evnelio.Physics;
using Evnelio.Particles;

using XMLGameLibrary;

namespace Evnelio.Quests
{
    class Item
    {
        public bool FirstFrame = true; //To know if the FirstFrame to disable buggy animation blending:

        protected XMLItemBase m_xmlItemBase;
        protected ItemPart[] m_itemParts;
        protected Polygon m_polygon;
        protected Vector3 m_emitterPosition;
        protected ItemPart.ItemPartState m_state;

        protected ParticleEmitter m_particleEmitter;
        protected QuestItemFX m_questFX;

        protected int m_hitAmount;

        protected SoundEffect m_sfxHit;
        protected SoundEffect m_sfxComplete;
        
        //Constructor
        public Item(XMLItemBase _xmlItemBase, ItemPart.ItemPartState _state, Matrix _transform, int _polyID)
        {
            //Get xml data
            m_xmlItemBase = _xmlItemBase;
            //Set the state it will spawn in:
            m_state = _state;

            //Create final itemparts:
            m_itemParts = new ItemPart[m_xmlItemBase.ItemParts.Length];
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                m_itemParts[x] = new ItemPart(m_xmlItemBase.ItemParts[x], _state, _transform);
            }

            //Initiate some new classes for interactions:
            m_polygon = new Polygon();
            // Every item gets a 4x4 square centred on the origin, except item 201021, which gets a
            // 16x4 strip. The polygon is moved to the item's world position below.
            if (m_xmlItemBase.ItemID != 201021)
            {
                m_polygon.Points.Add(new Vector2(2, -2));
                m_polygon.Points.Add(new Vector2(2, 2));
                m_polygon.Points.Add(new Vector2(-2, 2));
                m_polygon.Points.Add(new Vector2(-2, -2));
            }
            else
            {
                m_polygon.Points.Add(new Vector2(8, -2));
                m_polygon.Points.Add(new Vector2(8, 2));
                m_polygon.Points.Add(new Vector2(-8, 2));
                m_polygon.Points.Add(new Vector2(-8, -2));
            }
            m_polygon.BuildEdgesOrdered();
            m_polygon.ID = _polyID;
            // Proximity-activated items are tagged "Item" and complete by overlap in
            // CheckCollisions. The others are tagged "ActivatedItem" and complete only when
            // Activate is called.
            m_polygon.Tag = m_xmlItemBase.ProximityActivated ? "Item" : "ActivatedItem";

            Vector3 scale, translation;
            Quaternion quat;
            _transform.Decompose(out scale, out quat, out translation);
            // Only the translation of _transform is used for the emitter and the polygon. The
            // emitter sits one unit further along Z.
            m_emitterPosition = translation + new Vector3(0, 0, 1);
            m_polygon.Offset(new Vector2(translation.X, translation.Y));

            // The FX and emitter exist only for items spawned in DURING. m_state can only move
            // from DURING to COMPLETION, so every path that reaches Completed finds the emitter
            // set.
            if (m_state == ItemPart.ItemPartState.DURING)
            {
                m_questFX = new QuestItemFX(Global.Game.ScreenManager.Game, Global.Game.content);
                m_questFX.DrawOrder = 100;
                m_questFX.Initialize();
                m_particleEmitter = new ParticleEmitter(m_questFX, 15, m_emitterPosition);
            }

            // An empty sound name leaves its SoundEffect null, and the play calls in Activate skip
            // it.
            if (m_xmlItemBase.HitSound != "")
            {
                m_sfxHit = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/" + m_xmlItemBase.HitSound);
            }

            if (m_xmlItemBase.CompleteSound != "")
            {
                m_sfxComplete = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/" + m_xmlItemBase.CompleteSound);
            }
            
        }

        public void Destroy()
        {
            if (m_questFX != null)
            {
                m_questFX.Dispose();
            }
        }

        public void Update(GameTime _gameTime)
        {
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                m_itemParts[x].Update();
            }

            if (m_questFX != null)
            {
                m_questFX.Update(_gameTime);
            }

            // Stops once the item is completed, since Completed moves m_state out of DURING.
            if (m_state == ItemPart.ItemPartState.DURING)
            {
                m_particleEmitter.Update(_gameTime, m_emitterPosition);
            }

            if (m_xmlItemBase.ProximityActivated && m_state == ItemPart.ItemPartState.DURING)
            {
                CheckCollisions();
            }
        }


        /// <summary>
        /// The player's polygon is copied to a local because a property cannot be passed by ref.
        /// Only WillIntersect is read, and dispV is not used after the call.
        /// </summary>
        protected void CheckCollisions()
        {
            PolygonCollisionResult r;
            Vector2 dispV = Vector2.Zero;
            Polygon pl = Global.Game.Player.Polygon;
            r.WillIntersect = false;
            r = CollisionDetection.PolygonCollision(ref m_polygon, ref pl, ref dispV);

            if (r.WillIntersect)
            {
                Find();
            }
        }

        public void Draw()
        {
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                // Parts whose mesh name contains "tra_" or "add_" are skipped here and drawn by
                // DrawAlpha or DrawAdditive. A name containing both is drawn in each of those two
                // passes.
                if (!m_itemParts[x].Mesh.Name.Contains("tra_") && !m_itemParts[x].Mesh.Name.Contains("add_"))
                {
                    m_itemParts[x].Draw();
                } //Transparent and Additive will draw with their loops
            }

            if (m_questFX != null)
            {
                // The FX gets the current camera here, while its own Draw runs in DrawAdditive.
                m_questFX.SetCamera(Global.Game.View, Global.Game.Projection);
            }

            //Set first frame to false
            FirstFrame = false;
        }

        public void DrawAlpha()
        {
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                if (m_itemParts[x].Mesh.Name.Contains("tra_"))
                {
                    m_itemParts[x].Draw();
                }
            }
        }

        public void DrawAdditive(GameTime _gameTime)
        {
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                if (m_itemParts[x].Mesh.Name.Contains("add_"))
                {
                    m_itemParts[x].Draw();
                }
            }

            if (m_questFX != null)
            {
                m_questFX.Draw(_gameTime);
            }
        }

        public Polygon Polygon
        {
            get
            {
                return m_polygon;
            }
        }

        public int ID
        {
            get
            {
                return m_xmlItemBase.ItemID;
            }
        }

        public void Activate()
        {
            if (m_state == ItemPart.ItemPartState.DURING)
            {
                bool complete = true;

                // Item 200008 needs 16 activations. Calls one to fifteen raise m_hitAmount from 0
                // to 15 without completing, and the sixteenth, finding 15, completes.
                if (m_xmlItemBase.ItemID == 200008) //Practice Target... Lol:
                {
                    if (m_hitAmount < 15)
                    {
                        complete = false;
                        m_hitAmount++;
                    }                    
                }

                // The hit sound plays on every accepted activation, including the one that
                // completes.
                if (m_sfxHit != null)
                {
                    Global.Game.Play2DSound(m_sfxHit, Global.Game.RandomFloat(-.5f, .5f), m_polygon.Center);
                }

                //Possibly check if its complete/has to do more before completing
                if (complete)
                {
                    Completed();
                    Global.QuestManager.UpdateTrackedQuest(m_xmlItemBase.ItemID, Quest.QuestType.ACTIVATE);

                    if (m_sfxComplete != null)
                    {
                        Global.Game.Play2DSound(m_sfxComplete, 0, m_polygon.Center);
                    }
                }
            }
        }

        public void Find()
        {
            if (m_state == ItemPart.ItemPartState.DURING)
            {
                Completed();
                // Does the same as a completing Activate, but reports the FIND quest type and
                // plays no sound.
                Global.QuestManager.UpdateTrackedQuest(m_xmlItemBase.ItemID, Quest.QuestType.FIND);
            }
        }

        /// <summary>
        /// Runs at most once per item, because its callers require DURING and it sets COMPLETION.
        /// The 50-particle burst is emitted before the emitter is disabled.
        /// </summary>
        protected void Completed()
        {
            for (int x = 0; x < m_itemParts.Length; x++)
            {
                m_itemParts[x].PartState = ItemPart.ItemPartState.COMPLETION;
            }
            m_state = ItemPart.ItemPartState.COMPLETION;
            m_particleEmitter.Emit(50);
            m_particleEmitter.Enabled = false;
        }
    }
}
