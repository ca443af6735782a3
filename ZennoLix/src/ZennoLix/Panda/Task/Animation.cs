namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Movement of an image item in its region: Attribute moves from FromPosition to ToPosition
    /// (pixels), starting StartTime seconds into the item and lasting Duration seconds. A new
    /// instance is None, which does not move.
    /// </summary>
    public class Animation
    {
        //----- Properties -----

        public AnimationAttribute Attribute
        {
            get { return m_Attribute; }
            set { m_Attribute = value; }
        }

        public int FromPosition
        {
            get { return m_FromPosition; }
            set { m_FromPosition = value; }
        }

        public int ToPosition
        {
            get { return m_ToPosition; }
            set { m_ToPosition = value; }
        }

        public int StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        public int Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }


        //----- Fields -----

        private AnimationAttribute m_Attribute = AnimationAttribute.None;

        private int m_FromPosition;

        private int m_ToPosition;

        private int m_StartTime;

        private int m_Duration;
    }
}
