/*
 * Holds an image transition choice: a transition type that defaults to None and an integer
 * parameter that defaults to -1, meaning unset. Unlike the playitem durations, ParamInt stores any
 * value exactly as given, negative values included.
 */
namespace ZennoLix.Panda.Task
{
    public class ImageTransition
    {
        //----- Const values -----

        private const TransitionType c_DefaultType =
            TransitionType.None;

        private const int c_NullParamInt = -1;


        //----- Accessor -----

        public static TransitionType DefaultType
        {
            get { return c_DefaultType; }
        }

        public static int NullParamInt
        {
            get { return c_NullParamInt; }
        }


        //----- Properties -----

        public TransitionType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public int ParamInt
        {
            get { return m_ParamInt; }
            set { m_ParamInt = value; }
        }


        //----- Fields -----

        private TransitionType m_Type = c_DefaultType;

        /// <summary>
        /// Matches NullParamInt, so callers can compare against that accessor to tell whether the
        /// parameter was set.
        /// </summary>
        private int m_ParamInt = c_NullParamInt;


        //----- Methods -----

        public ImageTransition()
        {
            return;
        }
    }

}
