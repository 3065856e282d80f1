/*
 * Moves a level door between closed and open by interpolating either a position offset or a
 * rotation offset, and switches its collision polygon to match. Levers report through
 * LeverActivated, which counts them and calls Activate once enough have arrived. Activate drops
 * collision and starts the opening motion at half speed; Deactivate restores collision and
 * reverses the motion at full speed. Update advances the shared fraction each frame and, for timed
 * doors, ticks a sound and closes the door and its levers when time runs out. InitPolygon must run
 * before Draw, Activate or Deactivate, since each uses the polygon.
 */
#region Using Directives
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Evnelio
{
	// Controls a door in the level that can be opened
    class Door : StaticProp
    {
		/// <summary>
		/// Read by InitPolygon to pick a wide flat slab instead of a tall wall, so it must be set
		/// before that call.
		/// </summary>
		public bool TrapDoor;

		protected Physics.Polygon		m_polygon;
		/// <summary>
		/// Activations needed to open; with the default 0 the first activation opens the door.
		/// </summary>
		protected int					m_leversNeeded = 0;
		protected int					m_leversActivated = 0;
		protected Vector3				m_position;
		protected Quaternion			m_rotation;
		/// <summary>
		/// With m_startMove, the endpoints of the current interpolation: Vector3.Zero is closed and
		/// m_movementVector is open, and Activate and Deactivate swap them.
		/// </summary>
		protected Vector3				m_wantedMove;
		protected Vector3				m_posOffset = Vector3.Zero;
		protected Vector3				m_rotOffset = Vector3.Zero;
		/// <summary>
		/// The open offset: a translation, or yaw, pitch and roll angles when m_rotate is set.
		/// </summary>
		protected Vector3				m_movementVector;
		/// <summary>
		/// Fraction of the whole move covered per second, not a distance.
		/// </summary>
		protected float					m_movementSpeed;
		protected Vector3				m_startMove;
		protected float					m_moveLerp;
		/// <summary>
		/// Open duration in seconds for timed doors; 0 keeps the door open.
		/// </summary>
		protected int					m_time;
		protected float					m_timer;
		protected bool					m_rotate;
		protected bool					m_active;
		protected float					m_soundTime;
		protected float					m_soundTimer;
		protected SoundEffect			m_sfxTime;
		protected SoundEffect			m_sfxOpenDoor;
	
		//Door class constructor
        public Door(Matrix _transform, Vector3 _moveVector, float _moveSpeed) : base(_transform)
		{
			// Dividing by the vector length turns units per second into a fraction per second: a
			// length of 4 at speed 8 gives 2, so the move takes 0.5 s.
			m_movementVector = _moveVector;
			m_movementSpeed = _moveSpeed / m_movementVector.Length();
			m_wantedMove = Vector3.Zero;

			Vector3 scale;
			// Scale is discarded; only rotation and position are kept for drawing and for placing
			// the polygon.
			this.m_transform.Decompose(out scale, out m_rotation, out m_position);

			m_sfxTime = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_switch_timed");
			m_sfxOpenDoor = Global.ScreenManager.Game.Content.Load<SoundEffect>("Audio/Sounds/sfx_door");
			
			m_soundTime = (float)m_sfxTime.Duration.TotalSeconds;
			// Starting the timer full makes the tick play on the first timed Update; Activate
			// repeats this reset.
			m_soundTimer = m_soundTime;
		}
		//Initialize and position the polygon that represents the door
		public void InitPolygon()
		{
			// Corners are in local space: a 20-wide slab just below the origin for trap doors,
			// otherwise a 1.9-wide, 12-tall wall; edges are built before the offset to the door's
			// X and Y.
			m_polygon = new Physics.Polygon();
            m_polygon.Tag = "Level";
			if (TrapDoor)
			{
				m_polygon.Points.Add(new Vector2(-10f, -1f));
				m_polygon.Points.Add(new Vector2(10f, -0.1f));
				m_polygon.Points.Add(new Vector2(-10f, -0.1f));
				m_polygon.Points.Add(new Vector2(10f, -1f));
			}
			else
			{
				m_polygon.Points.Add(new Vector2(-1.9f, 0f));
				m_polygon.Points.Add(new Vector2(0f, 12));
				m_polygon.Points.Add(new Vector2(-1.9f, 12f));
				m_polygon.Points.Add(new Vector2(0f, 0));
			}

			m_polygon.BuildEdgesOrdered();		
			m_polygon.Offset(new Vector2(m_position.X, m_position.Y));
		}
		//Initialize and position the polygon that represents the door, and disable the polygon if required
		public void InitPolygon(bool _polygonEnabled)
		{
			InitPolygon();
			// Assigned after the build, so the caller's choice replaces whatever state the new
			// polygon starts in.
			m_polygon.Enabled = _polygonEnabled;
		}
		//Free memory and disable draw
		public void Destroy()
		{
        }
        /// <summary>
        /// Both branches advance the same fraction; m_rotate only chooses which offset it drives,
        /// so the other offset keeps its last value.
        /// </summary>
        public void Update()
        {
			if (!m_rotate)
			{
				m_moveLerp = m_moveLerp + Global.Game.DeltaTime * m_movementSpeed;
				m_moveLerp = MathHelper.Clamp(m_moveLerp, 0, 1);
				m_posOffset = Vector3.Lerp(m_startMove, m_wantedMove, m_moveLerp);
			}
			else
			{
				m_moveLerp = m_moveLerp + Global.Game.DeltaTime * m_movementSpeed;
				m_moveLerp = MathHelper.Clamp(m_moveLerp, 0, 1);
				m_rotOffset = Vector3.Lerp(m_startMove, m_wantedMove, m_moveLerp);
			}
			// With Time 5, the first frame at or past 5 s closes the door and asks the level to
			// reset its linked levers.
			if (m_time != 0 && m_active)
			{
				m_timer += Global.Game.DeltaTime;
				m_soundTimer += Global.Game.DeltaTime;
				if (m_timer >= m_time)
				{
					Deactivate();
					Global.Game.Level.DeactivateLevers(this);
				}
				if (m_soundTimer >= m_soundTime)
				{
					m_soundTimer = 0f;
					Global.Game.Play2DSound(m_sfxTime, 0);
				}
			}
        }
		public void Draw(bool _firstFrame)
		{
			// Draws on the first frame, always for timed doors, otherwise only within about 26.9
			// units of the player (squared distance 725).
			if (_firstFrame || m_time != 0 || Vector2.DistanceSquared(Global.Game.Player.Position, m_polygon.Center) < 725f)
			{
				m_effect.Parameters["WorldViewProj"].SetValue(Global.Game.World
					* Matrix.CreateFromQuaternion(m_rotation)
					* Matrix.CreateFromYawPitchRoll(m_rotOffset.X, m_rotOffset.Y, m_rotOffset.Z)
					* Matrix.CreateTranslation(m_position)
					* Matrix.CreateTranslation(m_posOffset)
					* Global.Game.ViewProj);
				m_effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
				m_mesh.Draw();
			}
		}

		public int Time
		{
			get { return m_time; }
			set { m_time = value; }
		}
		public bool Rotate
		{
			get { return m_rotate; }
			set { m_rotate = value; }
		}
		public int LeversNeeded
		{
			get { return m_leversNeeded; }
			set { m_leversNeeded = value; }
		}
		public Physics.Polygon Polygon
		{
			get { return m_polygon; }
			set { m_polygon = value; }
		}

		//Process the information when a lever is activated
		public void LeverActivated(bool _playSound)
		{
			// With LeversNeeded 2, the first call leaves the count at 1 and the second reaches 2
			// and opens the door.
			m_leversActivated ++;
			if (m_leversActivated >= m_leversNeeded)
			{
				Activate(_playSound);
			}
		}

		//Activate the door
		public void Activate(bool _playSound)
		{
			// Halving the speed here and doubling it in Deactivate makes opening take twice as
			// long as closing.
			if (m_active == false)
			{
				m_active = true;
				m_wantedMove = m_movementVector;
				m_startMove = Vector3.Zero;
				m_movementSpeed = m_movementSpeed * 0.5f;
				// Collision is dropped at once, so the way is clear while the door is still
				// moving.
				m_polygon.Enabled = false;
				m_timer = 0f;
				m_moveLerp = 0;
				m_soundTimer = m_soundTime;
				m_polygon.DistanceToggleable = false;
				if (m_time != 0)
				{
					Global.Game.OpenDoorClock();
				}
				// A door at the world origin plays no opening sound.
				if (m_position != Vector3.Zero)
				{
					if (_playSound)
					{
						Global.Game.Play2DSound(m_sfxOpenDoor, 0, new Vector2(m_position.X, m_position.Y));
					}
				}
			}
		}
	
		//Deactivate the door
		public void Deactivate()
		{
			m_active = false;
			m_wantedMove = Vector3.Zero;
			// Each call doubles the speed, undoing the halving in Activate, so calls are expected
			// to pair with Activate.
			m_movementSpeed = m_movementSpeed * 2f;
			m_startMove = m_movementVector;
			m_polygon.Enabled = true;
			// Cleared so that every needed lever must be triggered again to reopen.
			m_leversActivated = 0;
			m_moveLerp = 0;
			m_polygon.DistanceToggleable = true;
			if (m_time != 0)
			{
				Global.Game.CloseDoorClock();
			}
		}
    }
}
