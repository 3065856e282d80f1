/*
 * Groups the static and animated props of one chunk in two lists. Each setter swaps in the
 * caller's whole list instead of filling the existing one.
 */
using System.Collections.Generic;

namespace Evnelio
{
    class Chunk
    {
        protected List<StaticProp> m_props = new List<StaticProp>();
        protected List<AnimatedProp> m_animProps = new List<AnimatedProp>();

        /// <summary>
        /// Releases the effect of every static prop in the current list. Animated props are not
        /// touched, and both lists keep their entries.
        /// </summary>
        public void Dispose()
        {
            foreach (StaticProp current in m_props)
                current.Effect.Dispose();
        }

        public List<StaticProp> Props
        {
            get { return m_props; }
            set { m_props = value; }
        }
        public List<AnimatedProp> AnimProps
        {
            get { return m_animProps; }
            set { m_animProps = value; }
        }
     
    }
}
