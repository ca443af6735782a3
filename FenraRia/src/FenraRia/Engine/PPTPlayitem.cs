/*
 * Describes a presentation entry of a playlist on top of the file-based playitem, holding a slide
 * click duration and a display mode. SlideClickDuration starts at the -1 sentinel and maps
 * negative input back to it, and OpenFileFilter picks the dialog filter from a bool flag supplied
 * by the caller.
 */
namespace FenraRia.Engine
{
    public class PPTPlayitem
        : FilePlayitem
    {
        //----- Const values -----

        private const string c_OpenFileFilter2003 =
            "*.ppt";

        private const string c_OpenFileFilter2007 =
            "*.ppt;*.pptx";
        
        private const int c_NullSlideClickDuration = -1;

        private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Fill;


        //----- Accessor -----

        public static int NullSlideClickDuration
        {
            get { return c_NullSlideClickDuration; }
        }


        //----- Properties -----

        public override PlayitemType Type
        {
            get { return PlayitemType.PPT; }
        }

        public int SlideClickDuration
        {
            get { return m_SlideClickDuration; }

            // For example, -3 is stored as -1, so NullSlideClickDuration is the only negative
            // value that can be read back.
            set { m_SlideClickDuration = (value < 0) ?
                c_NullSlideClickDuration : value; }
        }

        public DisplayMode DisplayMode
        {
            get { return m_DisplayMode; }
            set { m_DisplayMode = value; }
        }


        //----- Fields -----

        private int m_SlideClickDuration = c_NullSlideClickDuration;

        private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;


        //----- Methods -----

        public PPTPlayitem(Playlist owner) :
            base(owner)
        {
            return;
        }

        public static string OpenFileFilter(bool IsPowerPoint2007Installed)
        {
            // When the flag is false only .ppt files are offered; otherwise .pptx is added to the
            // filter.
            if (IsPowerPoint2007Installed == false)
            {
                return (c_OpenFileFilter2003);
            }
            return (c_OpenFileFilter2007);
        }
    }

}
