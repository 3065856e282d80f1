namespace Evnelio.Quests
{    
    /// <summary>
    /// Objective
    /// </summary>
    class Objective
    {
        protected string m_text = "--OBJECTIVE TEXT--";
        protected bool m_complete = false;
        protected int[] m_targetIDs; // What IDs will count toward completing this objective.
        protected int m_currentNumber = 0;
        protected int m_targetNumber = 1;
        public bool Display = true; // Can be set to false if you don't want to show this objective.

        /// <summary>
        /// Starts incomplete at zero progress; _IDs must not be null, since Update walks it on
        /// every call.
        /// </summary>
        public Objective(string _text, int[] _IDs, int _targetNum)
        {
            m_text = _text;
            m_targetIDs = _IDs;
            m_targetNumber = _targetNum;
        }

        public bool Update(int _ID)
        {
            // Counts one step past the current progress, so each matching ID adds one.
            return Update(_ID, m_currentNumber + 1);
        }

        /// <summary>
        /// _amount replaces the progress rather than adding to it. IDs not in the target list, and
        /// any call once complete, change nothing and return false.
        /// </summary>
        public bool Update(int _ID, int _amount)
        {
            // Make sure to only update idea that are actually tied to this objective.
            bool goodID = false;
            for (int i = 0; i < m_targetIDs.Length; i++)
            {
                if (_ID == m_targetIDs[i])
                {
                    goodID = true;
                    i = m_targetIDs.Length; // Break
                }
            }

            if (!m_complete)
            {
                if (goodID)
                {
                    m_currentNumber = _amount;

                    // Progress is capped at the target, so the display never reads past it, e.g. 7
                    // of 5 shows as 5/5.
                    if (m_currentNumber >= m_targetNumber)
                    {
                        m_currentNumber = m_targetNumber;
                        ObjectiveComplete();

                        return true; // The quest has been completed, returns true.
                    }
                }
            }
            return false;
        }

        public int[] TargetIDs
        {
            get { return m_targetIDs; }
        }

        public bool Completed
        {
            get { return m_complete; }
        }

        public int TargetNumber
        {
            get { return m_targetNumber; }
        }

        /// <summary>
        /// Conver to a string to show to player.
        /// </summary>
        public override string ToString()
        {
            return m_text + " " + m_currentNumber.ToString() + "/" + m_targetNumber.ToString();
        }

        /// <summary>
        /// Keeps the progress of a finished objective; HardReset also clears completion.
        /// </summary>
        public void Reset()
        {
            if (!m_complete)
            {
                m_currentNumber = 0;
            }
        }

        public void HardReset()
        {
            m_currentNumber = 0;
            m_complete = false;
        }

        public void CheatComplete()
        {
            m_currentNumber = m_targetNumber;
            ObjectiveComplete();
        }

        /// <summary>
        /// Global.Game can be null, so completion is recorded even when no game is running to be
        /// told.
        /// </summary>
        protected void ObjectiveComplete()
        {
            m_complete = true;
            if (Global.Game != null)
            {
                Global.Game.ObjectiveComplete();
            }
        }
    }
}
