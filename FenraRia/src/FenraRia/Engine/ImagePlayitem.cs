/*
 * Describes an image entry of a playlist, extending the file-based playitem with a display
 * duration, a display mode and a transition. Duration starts at the -1 sentinel, meaning no
 * duration set, and maps any negative input back to it. The static helpers give the file-dialog
 * filter for a device type and report device support.
 */
namespace FenraRia.Engine
{
    public class ImagePlayitem : FilePlayitem
    {
        //----- Const values -----

        private const string c_OpenFileFilterCN = "*.bmp;*.jpg;*.jpeg";

        private const string c_OpenFileFilterHX = "*.bmp;*.jpg;*.jpeg;*.png";
        
        
        private const int c_NullDuration = -1;

        private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Fill;


        //----- Accessor -----

        public static int NullDuration
        {
            get { return c_NullDuration; }
        }

        public static DisplayMode DefaultDisplayMode
        {
            get { return c_DefaultDiaplayMode; }
        }


        //----- Properties -----

        public override PlayitemType Type
        {
            get { return PlayitemType.Image; }
        }

        public int Duration
        {
            get { return m_Duration; }
            // Any negative value, such as -5, is stored as -1, so -1 is the only negative a caller
            // can read back; zero and positive values pass through unchanged.
            set { m_Duration = (value < 0) ? c_NullDuration : value; }
        }

     	  public DisplayMode DisplayMode
     	  {
     		  get { return m_DisplayMode; }
     		  set { m_DisplayMode = value; }
     	  }

        public ImageTransition Transition
        {
            get { return m_Transition; }
        }


        //----- Fileds -----

        private int m_Duration = c_NullDuration;

        private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;

        /// <summary>
        /// Each item gets its own transition instance, and the property has no setter, so callers
        /// change the transition by editing this object in place.
        /// </summary>
        private ImageTransition m_Transition = new ImageTransition();


        //----- Methods -----

        public ImagePlayitem(Playlist owner) :
            base(owner)
        {
            return;
        }

        public static string OpenFileFilter(DeviceType DeviceType)
        {
            // XMP and HMP also accept PNG files; every other device type gets the filter with only
            // BMP and JPEG.
            if (DeviceType == DeviceType.XMP || DeviceType == FenraRia.DeviceType.HMP)
            {
                return c_OpenFileFilterHX;
            }
            else
            {
                return c_OpenFileFilterCN;
            }
        }

        public static bool DeviceSupported(FenraRia.DeviceType DeviceType)
        {
            return (true);
        }

    }

}
