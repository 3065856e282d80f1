#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Evnelio
{
	//Handles a lever anchored in the level that opens its linked doors
	class Lever : StaticProp
	{
		/// <summary>
		/// Stored in the polygon's ID and passed to the quest manager when the lever opens.
		/// </summary>
		public int	LeverID;
		public bool	StrNeeded;
		public bool IsLife;
		
		/// <summary>
		/// Set on the first Update so that LateInit runs once.
		/// </summary>
		private bool								m_lateInit;
		protected Physics.Polygon					m_polygon;
		protected Vector3							m_position;
		protected Quaternion						m_rotation;
		protected Vector3							m_wantedMove;
		protected Vector3							m_movementVector;
		protected Vector3							m_rotOffset = Vector3.Zero;
		protected float								m_movementSpeed;
		protected Vector3							m_startMove;
		protected float								m_moveLerp;
		/// <summary>
		/// Entries may be null; Activate skips them, and the first entry decides whether the
		/// opening is saved.
		/// </summary>
		protected Door[]							m_doors;
		protected bool								m_active;
		protected bool								m_onGround;
		protected Color								m_color = Color.White;
		protected Color								m_startColor = Color.White;
		protected Color								m_wantedColor = Color.White;
        protected SoundEffect                       m_sfxActivate;
		protected LifeContainerCounter				m_counter;

		public bool Visible = true;

		//Class constructor
		public Lever(Matrix _transform, Vector3 _moveVector, float _moveSpeed, int _ID) : base(_transform)
		{
			//Lever movement initialization
			m_movementVector = _moveVector;
			// Turns units per second into a fraction of the rotation per second, as in Door.
			m_movementSpeed = _moveSpeed / m_movementVector.Length();
			m_wantedMove = Vector3.Zero;

			LeverID = _ID;
			
			//Initialize the polygon that represents it
			m_polygon = new Physics.Polygon();
			// A 4-wide, 2-tall box sitting on the origin, tagged "Lever" so ray casts and
			// collision code can tell it from level geometry.
			m_polygon.Points.Add(new Vector2(-2f, 0f));
			m_polygon.Points.Add(new Vector2(2f, 2f));
			m_polygon.Points.Add(new Vector2(-2f, 2f));
			m_polygon.Points.Add(new Vector2(2f, 0f));
			m_polygon.Tag = "Lever";
			m_polygon.BuildEdgesOrdered();
			m_polygon.ID = LeverID;
			Vector3 scale;
			this.m_transform.Decompose(out scale, out m_rotation, out m_position);
			m_polygon.Offset(new Vector2(m_position.X, m_position.Y));
		}

		/// <summary>
		/// StrNeeded and IsLife are public fields that can be assigned after construction, so
		/// reading them here picks up the assigned values.
		/// </summary>
		protected void LateInit()
		{
			m_lateInit = true;
			if (StrNeeded)
				m_sfxActivate = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_switch_heavy");
			else
				m_sfxActivate = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_switch_light");

			if (IsLife)
			{
				// Activate can create the counter first, so it is created only if still missing.
				if (m_counter == null)
				{
					m_counter = new LifeContainerCounter();
				}
			}
		}

		//Free memory and disable draw
		public void Destroy()
		{
        }

		//Updates the lever
		public void Update(GameTime _gameTime)
		{
			if (!m_lateInit) LateInit();

			// The same fraction drives both the rotation offset and the colour, so the fade ends
			// exactly when the motion does.
			m_moveLerp = m_moveLerp + Global.Game.DeltaTime * m_movementSpeed;
			m_moveLerp = MathHelper.Clamp(m_moveLerp, 0, 1);
			m_rotOffset = Vector3.Lerp(m_startMove, m_wantedMove, m_moveLerp);
			m_color = Color.Lerp(m_startColor, m_wantedColor, m_moveLerp);

			if (IsLife)
			{
				m_counter.Update(_gameTime);
			}
		}
		//Draws the lever on its current position
		public void Draw(GameTime _gameTime, bool _firstFrame)
		{
			if (Visible)
			{
                // Drawn only on the first frame or within 25 units of the player (squared distance
                // 625).
                if (_firstFrame || Vector2.DistanceSquared(Global.Game.Player.Position, m_polygon.Center) < 625f)
                {
                    m_effect.Parameters["WorldViewProj"].SetValue(Global.Game.World
                        * Matrix.CreateFromQuaternion(m_rotation)
                        * Matrix.CreateFromYawPitchRoll(m_rotOffset.X, m_rotOffset.Y, m_rotOffset.Z)
                        * Matrix.CreateTranslation(m_position)
                        * Global.Game.ViewProj);
                    m_effect.Parameters["DiffuseColor"].SetValue(m_color.ToVector4());
                    m_mesh.Draw();
                }
			}
			// The counter is drawn even when the lever itself is hidden.
			if (IsLife)
			{
				m_counter.Draw(_gameTime);
			}
		}
		
		public Door[] Doors
		{
			get { return m_doors; }
			set { m_doors = value; }
		}
		public Physics.Polygon Polygon
		{
			get { return m_polygon; }
			set { m_polygon = value; }
		}
		public bool OnGround
		{
			get { return m_onGround; }
			set { m_onGround = value; }
		}

		//Activate the lever and all its linked doors
		public void Activate(bool _playSound)
		{
			if (m_active == false)
			{
				if (StrNeeded && Global.QuestManager.GetQuestLineLevel(1) > 0 || !StrNeeded)
				{
					m_active = true;
					m_wantedMove = m_movementVector;
					m_startMove = Vector3.Zero;
					m_movementSpeed = m_movementSpeed * 0.5f;
					// Each door counts this activation; a door needing several levers opens only
					// on the last one.
					foreach (Door door in m_doors)
					{
						if (door != null)
						{
							door.LeverActivated(_playSound);
						}
					}
					m_moveLerp = 0;

                    // Only untimed doors are saved as opened with the quest manager, so timed
                    // doors return to closed. A lever with no door is saved as opened.
                    if (m_doors.Length == 0 || m_doors[0] == null || m_doors[0].Time == 0)
                        Global.QuestManager.OpenLever((int)(Global.Game.gameLevel), this.LeverID);

					m_startColor = Color.White;
					// The lever fades from white to 40% grey over the same interpolation as its
					// rotation.
					m_wantedColor = new Color(0.4f, 0.4f, 0.4f);
					if (IsLife)
					{
						if (m_counter == null)
						{
							m_counter = new LifeContainerCounter();
						}
						// The counter is launched from the lever's own position.
						m_counter.Launch(m_position);
					}
					// Levers at the world origin play no sound.
					if (m_position != Vector3.Zero)
					{
						if (_playSound)
						{
							Global.Game.Play2DSound(m_sfxActivate, 0, new Vector2(m_position.X, m_position.Y));
						}
					}
				}
			}
		}

		//Deactivate the lever
		public void Deactivate()
		{
			m_active = false;
			m_wantedMove = Vector3.Zero;
			// Doubling undoes the halving in Activate, so the return runs at full speed.
			m_movementSpeed = m_movementSpeed * 2f;
			m_startMove = m_movementVector;
			m_moveLerp = 0;
			m_wantedColor = Color.White;
			// Colour endpoints are swapped so the lever fades from grey back to white.
			m_startColor = new Color(0.4f, 0.4f, 0.4f);
		}
	}
}
