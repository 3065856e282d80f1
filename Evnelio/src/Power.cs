using Microsoft.Xna.Framework;

namespace Evnelio
{
    /// <summary>
    /// Base class for a power
    /// </summary>
    class Power
    {
        protected bool m_lateInit; // Whether lateinit has been executed or not
        // Level of the power
        protected int m_level;

        // Multiply the damage you receive or deal using refine stat
        protected float m_refineMultiplier = 1.0f;
        /// <summary>
        /// Constructor
        /// </summary>
        public Power()
        {
            // LoadSounds is virtual and runs from the base constructor, so an override executes
            // before the derived constructor body; fields it uses must not depend on that body.
            LoadSounds();
        }

        /// <summary>
        /// Load sounds of the power
        /// </summary>
        protected virtual void LoadSounds()
        {

        }

        /// <summary>
        /// Initialization
        /// </summary>
        protected virtual void LateInit()
        {

        }

        /// <summary>
        /// Destroy cuz xna bullshit...
        /// </summary>
        public virtual void Destroy()
        {

        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            // LateInit runs once, on the first Update after construction or after SetLevel clears
            // the flag.
            if (!m_lateInit)
            {
                m_lateInit = true;
                LateInit();
            }
        }


        public int Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        public float RefineMultiplier
        {
            get { return m_refineMultiplier;}
            set { m_refineMultiplier = value; }
        }

        /// <summary>
        /// Set new power level
        /// </summary>
        /// <param name="_level"></param>
        /// <param name="_refine"></param>
        public virtual void SetLevel(int _level, float _refine)
        {
            m_level = _level;
            // Clearing the flag makes the next Update run LateInit again for the new level.
            m_lateInit = false;
            m_refineMultiplier = _refine;
        }
    }
}
