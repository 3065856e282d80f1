/*
 * Tracks one quest's completion by counting objectives that report success and marking the quest
 * complete once that count equals the required number given to the constructor. Callers pass
 * events to Update along with a quest type; events of any other type are ignored, and bounty
 * events go only to the first objective. Confirm records that the completion was acknowledged and,
 * for bounty quests, also clears the quest manager's bounty. Reset, HardReset and CheckComplete
 * rebuild state from the objectives to different depths.
 */
using Microsoft.Xna.Framework;

namespace Evnelio.Quests
{
    class Quest
    {
        public enum QuestType
        {
            KILL,
            ACTIVATE,
            FIND,
            BOUNTY,
            NONE,
        }
        protected bool m_complete;
        protected bool m_available;
        protected bool m_confirmed;
        protected int m_completedObjectives;
        /// <summary>
        /// Starts as NONE, so Update matches no event until Type is set to a real quest type.
        /// </summary>
        protected QuestType m_type = QuestType.NONE;
        protected string m_name = "--QUEST NAME--";
        protected string m_text = "--QUEST TEXT--";
        protected Objective[] m_objectives;
        protected int m_necessaryObjectives = -1;
        public int NPC;
        public int PowerNum;
        public Vector4[] HotZoneNec;
        public Vector4[] HotZoneCas;
        public Vector4[] HotZoneMin;

        /// <summary>
        /// _necessary is how many objectives must succeed. The count is compared only after it is
        /// incremented, so a value of 0 or less is never reached through Update or CheckComplete.
        /// </summary>
        public Quest(Objective[] _objectives, int _necessary)
        {
            m_objectives = _objectives;
            m_necessaryObjectives = _necessary;
        }

        /// <summary>
        /// Every objective sees the event, and each one whose Update returns true adds one to the
        /// count. The method returns true only on the call where the count first equals the
        /// requirement, and it skips the remaining objectives at that point.
        /// </summary>
        public bool Update(int _ID, QuestType _type)
        {
            if (m_type == _type)
            {
                for (int i = 0; i < m_objectives.Length; i++)
                {
                    if (m_objectives[i].Update(_ID))
                    {
                        m_completedObjectives++;
                        if (m_completedObjectives == m_necessaryObjectives)
                        {
                            m_complete = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only objective 0 receives bounty events, so the objectives array must be non-empty here.
        /// </summary>
        public bool Update(int _ID, QuestType _type, int _bounty)
        {
            if (m_type == _type)
            {
                if (m_objectives[0].Update(_ID, _bounty))
                {
                    m_completedObjectives++;
                    if (m_completedObjectives == m_necessaryObjectives)
                    {
                        m_complete = true;
                        return true;
                    }
                }
            }
            return false;
        }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string Text { get { return m_text; } set { m_text = value; } }
        public bool Completed { get { return m_complete; } set { m_complete = value; } }
        public bool Confirmed { get { return m_confirmed; } set { m_confirmed = value; } }
        public QuestType Type { get { return m_type; } set { m_type = value; } }
        public Objective[] Objectives { get { return m_objectives; } }


        /// <summary>
        /// Leaves the completed count and the complete and confirmed flags unchanged; HardReset
        /// clears those as well.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_objectives.Length; i++)
            {
                m_objectives[i].Reset();
            }
        }
        public void HardReset()
        {
            for (int i = 0; i < m_objectives.Length; i++)
            {
                m_objectives[i].HardReset();
            }
            m_completedObjectives = 0;
            m_complete = false;
            m_confirmed = false;
        }
        public void Confirm()
        {
            m_confirmed = true;
            if (m_type == QuestType.BOUNTY)
            {
                Global.QuestManager.Bounty = 0;
            }
        }

        /// <summary>
        /// Sets the complete flag directly without updating the completed count; a later
        /// CheckComplete recounts from the objectives.
        /// </summary>
        public void CheatComplete()
        {
            for (int i = 0; i < m_objectives.Length; i++)
            {
                m_objectives[i].CheatComplete();
            }
            QuestComplete();
        }

        public bool InProgress()
        {
            bool yup = false;
            if (!m_complete)
            {
                for (int i = 0; i < m_objectives.Length; i++)
                {
                    if (m_objectives[i].Completed)
                    {
                        yup = true;
                    }
                    break;
                }
            }
            return yup;
        }

        /// <summary>
        /// Recounts from zero, so the result reflects the objectives' current Completed flags. It
        /// never clears m_complete when the count falls short.
        /// </summary>
        public bool CheckComplete()
        {
            m_completedObjectives = 0;
            for (int i = 0; i < m_objectives.Length; i++)
            {
                if (m_objectives[i].Completed)
                {
                    m_completedObjectives++;
                    if (m_completedObjectives == m_necessaryObjectives)
                    {
                        m_complete = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the quest as complete/done.
        /// </summary>
        protected void QuestComplete()
        {
            m_complete = true;
        }
    }
}
