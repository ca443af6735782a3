/*
 * Models the items a playlist can hold. An abstract base gives each item an owning playlist, an
 * identity, a duration and free-form string metadata, and each subclass adds settings for one kind
 * of item and a file-dialog filter for picking its source files. File-backed items store only the
 * GUID of their content and look the content object up on each access, in a content store reached
 * through the owner chain. Most filter strings are built once, during type initialisation, by the
 * shared GetOpenFileFilter helper.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Panda.Task
{
	/// <summary>
	/// Subclasses must report their kind through Type and say through IsFilePlayitem whether they
	/// carry file content.
	/// </summary>
	public abstract class Playitem
	{
		/// <summary>
		/// Gives callers the -1 sentinel, so they can test for "no duration" without knowing the
		/// constant.
		/// </summary>
		public static int NullDuration { get { return c_NullDuration; } }
		public Playlist Owner { get { return m_Owner; } }
		public Guid UUID {get{return m_UUID;}}

		public abstract PlayitemType Type {get;}
		/// <summary>
		/// Zero is stored as given, so a duration of 0 stays distinct from the null value -1.
		/// </summary>
		public int Duration
		{
			get {return m_Duration;}
			// Any negative value is stored as the null duration of -1, so -5 becomes -1.
			set {m_Duration = value < 0 ? c_NullDuration : value;}
		}
		public abstract bool IsFilePlayitem {get;}

		private const int c_NullDuration = -1;

		private Playlist m_Owner;
		private Guid m_UUID = Guid.Empty;
		/// <summary>
		/// Uses the default string comparer, so metadata names are case-sensitive: "Title" and
		/// "title" are separate entries.
		/// </summary>
		private Dictionary<string, string> m_Meta = new Dictionary<string, string>();
		private int m_Duration = c_NullDuration;

		public Playitem(Playlist owner)
		{
			m_Owner = owner;
			// Items without an owning playlist keep an empty UUID.
			if(m_Owner != null)
				m_UUID = Guid.NewGuid();
		}

		/// <summary>
		/// Setting a name that already exists replaces its value instead of adding a second entry.
		/// </summary>
		public void SetMetaValue(string name, string value)
		{
			// The indexer setter adds missing keys itself, so the catch only runs when the name is
			// null, and Add then throws again.
			try
			{
				m_Meta[name] = value;
			}
			catch
			{
				m_Meta.Add(name, value);
			}
		}

		public string GetMetaValue(string name)
		{
			// A missing or null name yields an empty string rather than an exception.
			try
			{
				return m_Meta[name];
			}
			catch
			{
				return string.Empty;
			}
		}

		public Dictionary<string, string> GetMetas()
		{
			// Returns the live dictionary, so callers' changes alter this item's metadata.
			return m_Meta;
		}

		/// <summary>
		/// Joins extensions into a file dialog pattern, e.g. {"mp3","wav"} gives "*.mp3;*.wav"; an
		/// empty array gives "".
		/// </summary>
		public static string GetOpenFileFilter(string[] extensions)
		{
			string open_file_filter = string.Empty;

			// Passing a null array throws when the loop starts; an empty array returns the empty
			// string.
			foreach(string extension in extensions)
			{
				// Puts a separator before every entry except the first, so the result never starts
				// or ends with ";".
				if(open_file_filter.Length != 0)
					open_file_filter += @";";
				open_file_filter += @"*." + extension;
			}
			return open_file_filter;
		}
	}

	/// <summary>
	/// Keeps only the content's GUID, so every read of Content makes a fresh lookup in the store.
	/// </summary>
	public abstract class FilePlayitem : Playitem
	{
		public FilePlayitem(Playlist owner) : base(owner) {}

		public Content Content
		{
			// Looked up through three owner levels by UUID; throws if any owner is null.
			get { return this.Owner.Owner.Owner.ContentInfo.GetContent(m_ContentUUID.ToString()); }
			set
			{
				// Setting content removes the previous content from the content store before
				// linking the new one, unless the same content is set again.
				Content old_content = this.Content;

				// The id is cleared before the new value is checked, so setting null leaves the
				// item with no content.
				m_ContentUUID = Guid.Empty;

				// For example, replacing content A with B removes A from the store; setting A
				// again keeps it; setting null removes A.
				if(old_content != null && (value == null || old_content.UUID != value.UUID))
					this.Owner.Owner.Owner.ContentInfo.RemoveContent(old_content);

				if(value != null)
					m_ContentUUID = new Guid(value.UUID);
			}
		}

		private Guid m_ContentUUID = Guid.Empty;
		/// <summary>
		/// Every file-backed kind reports true here except TextPlayitem, which overrides it.
		/// </summary>
		public override bool IsFilePlayitem {get{return true;}}
	}

	public class TextPlayitem : FilePlayitem
	{
		/// <summary>
		/// Evaluates to "*.txt" once, when the type is first initialised.
		/// </summary>
		private static readonly string c_OpenFileFilter = GetOpenFileFilter(new string[]{"txt"});
		private static readonly System.Drawing.Color c_DefaultForeground = System.Drawing.Color.White;
		private static readonly System.Drawing.Color c_DefaultBackground = System.Drawing.Color.FromArgb(0x0, 0x4C, 0x82);
		private const TextEffect c_DefaultEffect = TextEffect.None;
		private const TextSpeed c_DefaultSpeed = TextSpeed.Normal;

		private string m_Text = string.Empty;
		/// <summary>
		/// New text items start with the generic sans-serif family, the same value that DefaultFont
		/// returns.
		/// </summary>
		private System.Drawing.FontFamily m_FontFamily = DefaultFont;
		private System.Drawing.Color m_Foreground = c_DefaultForeground;
		private System.Drawing.Color m_Background = c_DefaultBackground;
		private TextEffect m_Effect = c_DefaultEffect;
		private TextSpeed m_Speed = c_DefaultSpeed;
		
		public static System.Drawing.FontFamily DefaultFont {get {return System.Drawing.FontFamily.GenericSansSerif;}}
		public static TextEffect DefaultEffect {get{return c_DefaultEffect;}}
		public static TextSpeed DefaultSpeed {get{return c_DefaultSpeed;}}
		public static System.Drawing.Color DefaultForeground {get{return c_DefaultForeground;}}
		public static System.Drawing.Color DefaultBackground {get{return c_DefaultBackground;}}
		public static string OpenFileFilter {get {return c_OpenFileFilter;}}

		public override PlayitemType Type { get { return PlayitemType.Text; } }
		/// <summary>
		/// A text item counts as a file item only while it has content attached.
		/// </summary>
		public override bool IsFilePlayitem {get{return this.Content != null;}}

		/// <summary>
		/// Setting text detaches and removes any content, so text and file content never coexist.
		/// </summary>
		public string Text { get { return m_Text; } set{m_Text = value;this.Content = null;} }
		public System.Drawing.FontFamily FontFamily { get { return m_FontFamily; } set { m_FontFamily = value; } }
		public System.Drawing.Color Foreground { get { return m_Foreground; } set { m_Foreground = value; } }
		public System.Drawing.Color Background { get { return m_Background; } set { m_Background = value; } }
		public TextEffect Effect { get { return m_Effect; } set { m_Effect = value; } }
		public TextSpeed Speed { get { return m_Speed; } set { m_Speed = value; } }

		public TextPlayitem(Playlist owner) : base(owner) {}
	}

	public class VideoPlayitem : FilePlayitem
	{
		/// <summary>
		/// Adds 3gp, tp and ts to the list, which are formats the upload mime table has no entry
		/// for.
		/// </summary>
		private static readonly string c_OpenFileFilter = GetOpenFileFilter(new string[]{"mpg", "mpeg", "avi", "wmv", "divx", "mov", "mp4", "3gp", "tp", "ts"});
		/// <summary>
		/// Video and video-input items default to Meet, while image and PowerPoint items default to
		/// Fill.
		/// </summary>
		private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Meet;

		private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;

		public static DisplayMode DefaultDisplayMode {get{return c_DefaultDiaplayMode;}}
		public static string OpenFileFilter {get {return c_OpenFileFilter;}}

		public override PlayitemType Type { get { return PlayitemType.Video; } }
		public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }

		public VideoPlayitem(Playlist owner) : base(owner) {}
	}

	/// <summary>
	/// Derives straight from Playitem, so it has no content link and never counts as a file item.
	/// </summary>
	public class VideoInputPlayitem : Playitem
	{
		private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Meet;

		private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;

		public static DisplayMode DefaultDisplayMode {get{return c_DefaultDiaplayMode;}}

		public override PlayitemType Type { get { return PlayitemType.VideoInput; } }
		public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }
		public override bool IsFilePlayitem {get{return false;}}

		public VideoInputPlayitem(Playlist owner) : base(owner) {}
	}

	public class ImagePlayitem : FilePlayitem, IAnimation
	{
		private static readonly string c_OpenFileFilter = GetOpenFileFilter(new string[]{"bmp", "jpg", "jpeg", "jpe", "jfif", "tif", "tiff", "png"});
		private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Fill;

		private DisplayMode m_DisplayMode = DisplayMode.Fill;
		/// <summary>
		/// The transition and animation objects are created once for each item and exposed without
		/// setters, so callers change them in place.
		/// </summary>
		private ImageTransition m_Transition = new ImageTransition();
		private Animation m_Animation = new Animation();

		public static DisplayMode DefaultDisplayMode {get {return c_DefaultDiaplayMode;}}
		public static string OpenFileFilter {get {return c_OpenFileFilter;}}

		public override PlayitemType Type { get { return PlayitemType.Image; } }
		public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }
		public ImageTransition Transition { get { return m_Transition; } }

		/// <summary>
		/// Reachable only through an IAnimation reference, not through an ImagePlayitem variable.
		/// </summary>
		Animation IAnimation.Animation { get { return m_Animation; } }

		public ImagePlayitem(Playlist owner) : base(owner) {}
	}

	public class PPTPlayitem : FilePlayitem
	{
		/// <summary>
		/// The PowerPoint filters are fixed strings and are chosen at call time, not built with
		/// GetOpenFileFilter.
		/// </summary>
		private const string c_OpenFileFilter2003 = @"*.ppt";
		private const string c_OpenFileFilter2007 = @"*.ppt;*.pptx";
		private const int c_NullSlideClickDuration = -1;
		private const DisplayMode c_DefaultDiaplayMode = DisplayMode.Fill;

		/// <summary>
		/// New items start with the null slide-click value of -1.
		/// </summary>
		private int m_SlideClickDuration = c_NullSlideClickDuration;
		private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;

		public static int NullSlideClickDuration {get{return c_NullSlideClickDuration;}}

		public override PlayitemType Type { get { return PlayitemType.PPT; } }
		/// <summary>
		/// Negative values are stored as -1, the null slide click duration.
		/// </summary>
		public int SlideClickDuration { get { return m_SlideClickDuration; } set { m_SlideClickDuration = value < 0 ? c_NullSlideClickDuration : value; } }
		public DisplayMode DisplayMode { get { return m_DisplayMode; } set { m_DisplayMode = value; } }

		public PPTPlayitem(Playlist owner) : base(owner) {}
		public static string OpenFileFilter(bool IsPowerPoint2007Installed)
		{
			// Without PowerPoint 2007 only .ppt files are offered.
			if(IsPowerPoint2007Installed == false)
				return c_OpenFileFilter2003;
			else
				return c_OpenFileFilter2007;
		}
	}

	public class InternalPlayitem : Playitem
	{
		/// <summary>
		/// Returns true for every device type.
		/// </summary>
		public static bool DeviceSupported(DeviceType DeviceType)
		{
			return true;
		}

		private InternalPlayitemType m_InternalPlayitemType;
		/// <summary>
		/// Stays Guid.Empty until a caller assigns a type id.
		/// </summary>
		private Guid m_TypeId = Guid.Empty;

		public override PlayitemType Type { get { return PlayitemType.Internal; } }
		public override bool IsFilePlayitem { get { return false; } }

		public InternalPlayitemType InternalPlayitemType { get { return m_InternalPlayitemType; } set { m_InternalPlayitemType = value; } }
		public Guid TypeId { get { return m_TypeId; } set { m_TypeId = value; } }

		public InternalPlayitem(Playlist owner) : base(owner)
		{
			// Every new internal item starts as VideOff until a caller changes its type.
			m_InternalPlayitemType = InternalPlayitemType.VideOff;
		}
	}

	public class AudioPlayitem : FilePlayitem
	{
		/// <summary>
		/// Evaluates to "*.mp3;*.wma;*.wav".
		/// </summary>
		private static readonly string c_OpenFileFilter = GetOpenFileFilter(new string[]{"mp3", "wma", "wav"});
		public static string OpenFileFilter {get {return c_OpenFileFilter;}}

		public override PlayitemType Type { get { return PlayitemType.Audio; } }

		public AudioPlayitem(Playlist owner) : base(owner) {}
	}

	public class WidgetPlayitem : FilePlayitem
	{
		/// <summary>
		/// Evaluates to "*.wgt", the only extension offered for widgets.
		/// </summary>
		private static readonly string c_OpenFileFilter = GetOpenFileFilter(new string[]{"wgt"});
		public static string OpenFileFilter {get {return c_OpenFileFilter;}}

		public override PlayitemType Type { get { return PlayitemType.Widget; } }

		public WidgetPlayitem(Playlist owner) : base(owner) {}
	}
}
