namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// A time of day in hours, minutes and seconds; hour 24 stands for the end of the day. It is a
    /// class, so a field set through a list indexer changes the time held in the list. The
    /// comparison operators compare the times, not the instances.
    /// </summary>
    class T_Time
    {
        public int m_iHours;
        public int m_iMins;
        public int m_iSecs;

        public T_Time(int iHours, int iMins, int iSecs)
        {
            m_iHours = iHours;
            m_iMins = iMins;
            m_iSecs = iSecs;
        }

        /// <summary>
        /// Seconds from the start of the day, e.g. 24:00:00 gives 86400.
        /// </summary>
        private int total_seconds()
        {
            return m_iHours * 3600 + m_iMins * 60 + m_iSecs;
        }

        public static bool operator <(T_Time oLeft, T_Time oRight)
        {
            return oLeft.total_seconds() < oRight.total_seconds();
        }

        public static bool operator >(T_Time oLeft, T_Time oRight)
        {
            return oLeft.total_seconds() > oRight.total_seconds();
        }

        public static bool operator <=(T_Time oLeft, T_Time oRight)
        {
            return oLeft.total_seconds() <= oRight.total_seconds();
        }

        public static bool operator >=(T_Time oLeft, T_Time oRight)
        {
            return oLeft.total_seconds() >= oRight.total_seconds();
        }

        public static bool operator ==(T_Time oLeft, T_Time oRight)
        {
            if (ReferenceEquals(oLeft, null) || ReferenceEquals(oRight, null))
            {
                return ReferenceEquals(oLeft, oRight);
            }
            return oLeft.total_seconds() == oRight.total_seconds();
        }

        public static bool operator !=(T_Time oLeft, T_Time oRight)
        {
            return !(oLeft == oRight);
        }

        /// <summary>
        /// The length in seconds from oStart to oEnd, e.g. 24:00:00 - 08:00:00 gives 57600.
        /// </summary>
        public static int operator -(T_Time oEnd, T_Time oStart)
        {
            return oEnd.total_seconds() - oStart.total_seconds();
        }

        public override bool Equals(object obj)
        {
            return this == obj as T_Time;
        }

        public override int GetHashCode()
        {
            return total_seconds();
        }
    }
}
