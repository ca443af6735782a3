/*
 * Models playlist entries and their presentation settings. The base class gives each entry an
 * owner, an identifier that is generated only when there is an owner, and a string-to-string
 * metadata map. A file-backed subclass stores only a content identifier and resolves the content
 * object through the owner chain on every read. Text and video entries add display settings and
 * per-device open-file filters. Their durations use -1 as the unset value, and any negative
 * assignment collapses to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FenraRia.Engine {
  public abstract class Playitem {
    private Playlist m_Owner;
    public Playlist Owner {
      get { return this.m_Owner; }
    }
    /// <summary>
    /// Stays Guid.Empty unless the constructor receives a non-null owner, so an unowned item has no
    /// identifier of its own.
    /// </summary>
    private System.Guid m_UUID = System.Guid.Empty;
    public System.Guid UUID {
      get { return this.m_UUID; }
    }
    private Dictionary<string, string> m_Meta = new Dictionary<string, string>();

    public abstract PlayitemType Type { get; }
    public abstract bool IsFilePlayitem { get; }

    public Playitem(Playlist owner) {
      m_Owner = owner;
      if (m_Owner != null) {
        m_UUID = System.Guid.NewGuid();
      }      
    }

    /// <summary>
    /// The indexer setter both adds and replaces, so a new name and an existing name take the same
    /// path. A null name throws from the setter and then again from Add.
    /// </summary>
    public void SetMetaValue(string name, string value) {
      try {
        this.m_Meta[name] = value;
      } catch {
        this.m_Meta.Add(name, value);
      }
    }

    /// <summary>
    /// Unknown names return string.Empty instead of throwing, so a caller cannot tell a missing
    /// entry from a stored empty value.
    /// </summary>
    public string GetMetaValue(string name) {
      try {
        return (this.m_Meta[name]);
      } catch {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so any change the caller makes alters this item's
    /// metadata.
    /// </summary>
    public Dictionary<string, string> GetMetas() {
      return this.m_Meta;
    }
  }

  public abstract class FilePlayitem : Playitem {
    /// <summary>
    /// Only the identifier is kept here; the Content object itself is looked up again on each read.
    /// </summary>
    private System.Guid m_ContentUUID = System.Guid.Empty;

    /// <summary>
    /// Resolved on every read through the owner chain to ContentInfo, so the full chain must be
    /// set. Assigning removes the previous content from ContentInfo before linking the new one,
    /// unless the same content is set again; assigning null only unlinks and removes.
    /// </summary>
    public Content Content {
      get {
        // Owner.Owner.Owner walks up from the playlist to the object holding ContentInfo; a null
        // anywhere in that chain throws NullReferenceException.
        return this.Owner.Owner.Owner.ContentInfo.GetContent(m_ContentUUID.ToString());
      }
      set {
        // The old content is read before the identifier is cleared, because the getter depends on
        // that identifier.
        Content orgContent = this.Content;
        this.m_ContentUUID = System.Guid.Empty;
        // Example: with content A linked, setting A again keeps A in ContentInfo, while setting B
        // or null removes A first.
        if (orgContent != null && (value == null || orgContent.UUID != value.UUID)) {
          this.Owner.Owner.Owner.ContentInfo.RemoveContent(orgContent);
        }
        if (value != null) {
          // The new content's UUID is converted to a Guid, which the getter later turns back into
          // a string for the lookup.
          this.m_ContentUUID = new System.Guid(value.UUID);
        }
      }
    }
    public override bool IsFilePlayitem {
      get { return true; }
    }

    public FilePlayitem(Playlist owner): base(owner) {
    }
  }

  public class TextPlayitem : FilePlayitem {
    private const string c_OpenFileFilterHX = @"*.txt";
    private const TextEffect c_DefaultEffect = TextEffect.None;
    private const TextSpeed c_DefaultSpeed = TextSpeed.Normal;
    public static System.Drawing.FontFamily DefaultFont {
      get { return System.Drawing.FontFamily.GenericSansSerif; }
    }
    private static readonly System.Drawing.Color c_DefaultForeground = System.Drawing.Color.White;
    private static readonly System.Drawing.Color c_DefaultBackground = System.Drawing.Color.FromArgb(0, 76, 130);
    public static TextEffect DefaultEffect {
      get { return c_DefaultEffect; }
    }
    public static TextSpeed DefaultSpeed {
      get { return c_DefaultSpeed; }
    }
    public static Color DefaultForeground {
      get { return c_DefaultForeground; }
    }
    public static Color DefaultBackground {
      get { return c_DefaultBackground; }
    }

    public override PlayitemType Type {
      get { return PlayitemType.Text; }
    }

    /// <summary>
    /// Replaces the base value of true: a text entry counts as file-backed only while it has linked
    /// content.
    /// </summary>
    public override bool IsFilePlayitem {
      get { return (this.Content != null); }
    }

    private string m_Text = string.Empty;
    public string Text {
      get { return this.m_Text; }
      set { 
        this.m_Text = value;
        // Typed text replaces file content, so going through the Content setter unlinks the file
        // and removes it from ContentInfo.
        this.Content = null;        
      }
    }    
    private FontFamily m_FontFamily = DefaultFont;
    public FontFamily FontFamily {
      get { return this.m_FontFamily; }
      set { this.m_FontFamily = value; }
    }
    private Color m_Foreground = c_DefaultForeground;
    public Color Foreground {
      get { return this.m_Foreground; }
      set { this.m_Foreground = value; }
    }
    private Color m_Background = c_DefaultBackground;
    public Color Background {
      get { return this.m_Background; }
      set { this.m_Background = value; }
    }
    private TextEffect m_Effect = TextEffect.None;
    public TextEffect Effect {
      get { return this.m_Effect; }
      set { this.m_Effect = value; }
    }
    private TextSpeed m_Speed = TextSpeed.Normal;
    public TextSpeed Speed {
      get { return this.m_Speed; }
      set { this.m_Speed = value; }
    }
    private const int c_NullDuration = -1;
    private int m_Duration = c_NullDuration;
    public static int NullDuration {
      get { return c_NullDuration; }
    }
    public int Duration {
      get { return this.m_Duration; }
      // Any negative value, for example -30, is stored as -1, the unset marker that NullDuration
      // exposes.
      set { this.m_Duration = (value < 0) ? c_NullDuration : value; }
    }

    public TextPlayitem(Playlist owner) : base(owner) {
    }

    /// <summary>
    /// Only XMP and HMP devices get a text file filter; every other device gets an empty string,
    /// matching DeviceSupported returning false for them.
    /// </summary>
    public static string OpenFileFilter(DeviceType DeviceType) {
        if (DeviceType == FenraRia.DeviceType.XMP || DeviceType == FenraRia.DeviceType.HMP) {
          return c_OpenFileFilterHX;
      }
      return string.Empty;
    }
    public static bool DeviceSupported(DeviceType DeviceType) {
        return DeviceType == FenraRia.DeviceType.XMP || DeviceType == FenraRia.DeviceType.HMP;
    }
  }

  public class VideoPlayitem : FilePlayitem {
    private const string c_OpenFileFilterCN = @"*.mpg;*.mpeg;*.avi";
    private const string c_OpenFileFilterH = @"*.mpg;*.mpeg;*.avi;*.wmv;*.divx;";
    private const string c_OpenFileFilterX = @"*.mpg;*.mpeg;*.avi;*.wmv;*.divx;;*.mov;*.mp4";
    private const DisplayMode c_DefaultDiaplayMode = FenraRia.Engine.DisplayMode.Meet;
    public static DisplayMode DefaultDisplayMode {
      get { return c_DefaultDiaplayMode; }
    }
    private const int c_NullDuration = -1;
    public static int NullDuration {
      get { return c_NullDuration; }
    }

    public override PlayitemType Type {
      get { return PlayitemType.Video; }
    }

    private int m_Duration = c_NullDuration;
    public int Duration {
      get { return this.m_Duration; }
      // Same rule as the text duration: negative input becomes -1.
      set { this.m_Duration = (value < 0) ? c_NullDuration : value; }
    }
    private DisplayMode m_DisplayMode = c_DefaultDiaplayMode;
    public DisplayMode DisplayMode {
      get { return this.m_DisplayMode; }
      set { this.m_DisplayMode = value; }
    }

    public VideoPlayitem(Playlist owner)
      : base(owner) {
    }

    /// <summary>
    /// The filter widens by device. XMP accepts the most formats, HMP adds wmv and divx, and every
    /// other device falls back to mpg, mpeg and avi.
    /// </summary>
    public static string OpenFileFilter(DeviceType DeviceType) {
      if (DeviceType == FenraRia.DeviceType.XMP) {
          return c_OpenFileFilterX;
      } else if (DeviceType == FenraRia.DeviceType.HMP) {
          return c_OpenFileFilterH;
      }
      return c_OpenFileFilterCN;                  
    }
    /// <summary>
    /// Video is offered for every device; the parameter is not consulted.
    /// </summary>
    public static bool DeviceSupported(DeviceType DeviceType) {     
      return true;
    }
  }
}
