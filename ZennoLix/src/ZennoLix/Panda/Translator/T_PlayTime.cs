using System.Collections.Generic;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// The play intervals of one timeslot, per weekday (index 0 is SUN). m_aStartTimes[d][n] and
    /// m_aEndTimes[d][n] bound the n-th interval of day d; an interval whose start is not before its
    /// end is empty.
    /// </summary>
    class T_PlayTime
    {
        /// <summary>
        /// Position of the timeslot in the translator's timeslot list.
        /// </summary>
        public int m_iTimeSlotId;
        public bool[] m_bWeekDays;
        public List<T_Time>[] m_aStartTimes;
        public List<T_Time>[] m_aEndTimes;

        public T_PlayTime()
        {
            m_bWeekDays = new bool[7];
            m_aStartTimes = new List<T_Time>[7];
            m_aEndTimes = new List<T_Time>[7];
            for (int i = 0; i < 7; i++)
            {
                m_aStartTimes[i] = new List<T_Time>();
                m_aEndTimes[i] = new List<T_Time>();
            }
        }
    }
}
