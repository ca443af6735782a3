/*
 * Declares enumerations for the SMIL, task, configuration, translator, time and player-setting
 * code, spread over several namespaces in one file. Members marked with XmlEnumAttribute take the
 * quoted name when XmlSerializer writes or reads them, so the XML carries strings such as "fade"
 * or "leftToRight". Members without that attribute use their own names. Most of these enums have
 * no explicit values, so their first member is 0 and is what an unset field of that type holds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ZennoLix.Panda.PlayerSetting;
using Newtonsoft.Json;
using ZennoLix.Panda.Task;
using System.Xml;
using System.Management;
using W3C.Smil;
using System.Xml.Serialization;
using ZennoLix.Panda.Translator;
using ZennoLix.Time;
using ZennoLix.Panda.Configuration;

namespace W3C.Smil {
    public enum PositionType  { None, Absolute, Relative }
    /// <summary>
    /// Backed by short rather than int, so each value takes 16 bits; Hidden is 0 and is the
    /// default.
    /// </summary>
    public enum FitType       : short { Hidden, Fill, Meet, MeetBest, Slice }
    public enum MediaAlignType: short { None, Center }

    /// <summary>
    /// Left is written as "left" and Top as "top". Renaming a C# member keeps the XML form, but
    /// changing a quoted string changes what is read and written.
    /// </summary>
    public enum Attribute {

        [System.Xml.Serialization.XmlEnumAttribute("left")]
        Left,

        [System.Xml.Serialization.XmlEnumAttribute("top")]
        Top,
    }

    /// <summary>
    /// This type has the same name as ZennoLix.Panda.Task.TransitionType, and more_proto.cs imports
    /// both namespaces, so the two must be qualified there.
    /// </summary>
    public enum TransitionType {

        [System.Xml.Serialization.XmlEnumAttribute("fade")]
        Fade,

        [System.Xml.Serialization.XmlEnumAttribute("barWipe")]
        BarWipe,
    }

    /// <summary>
    /// Only the quoted names are accepted when reading XML; a string that matches none of them
    /// makes XmlSerializer fail to deserialize.
    /// </summary>
    public enum TransitionSubType {

        [System.Xml.Serialization.XmlEnumAttribute("crossfade")]
        Crossfade,

        [System.Xml.Serialization.XmlEnumAttribute("leftToRight")]
        LeftToRight,

        [System.Xml.Serialization.XmlEnumAttribute("topToBottom")]
        TopToBottom,
    }

    public enum TransitionDirection {

        [System.Xml.Serialization.XmlEnumAttribute("forward")]
        Forward,

        [System.Xml.Serialization.XmlEnumAttribute("reverse")]
        Reverse,
    }
}
namespace ZennoLix.Panda.Configuration
{
    public enum ContentOption { Duration, Fit, TextEffect, Transition, TextToWidget }
}
namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Loop is 0, so an unset TimeSlotMode reads as Loop.
    /// </summary>
    public enum TimeSlotMode
    {
        Loop,
        GpioOnceNoneInterruptible,
        GpioOnceInterruptible,
        GpioOnceNoneInterruptibleTriggerWhenAudience,
        GpioOnceInterruptibleTriggerWhenAudience,
        GpioLoop,
        GpioOnceUndefine,
        AudienceLoop,
        Single,
        Interactive,
    }
}
namespace ZennoLix.Panda
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed even if members are reordered; Unknown is 0,
    /// so an unset PlayitemType reads as Unknown.
    /// </summary>
    public enum PlayitemType
    {
        Unknown  = 0,

        Text     = 1,
        Video    = 2,
        Image    = 3,
        PPT      = 4,
        Internal = 5,
        Audio    = 6,
        VideoInput  = 7,
        Widget   = 8,
    }
}
namespace ZennoLix.Panda
{
    /// <summary>
    /// What starts a playlist of a timeslot: Auto plays it in the loop; an ExternalGpio or Hgpio
    /// bit names the button, Audience the audience sensor. Each is a bit of its own.
    /// </summary>
    [Flags]
    public enum ChannelBeginType
    {
        /// <summary>
        /// Auto is 0, so it is no bit at all. HasFlag(Auto) is true for every value, and only an
        /// equality test tells Auto apart. A playlist started by the first button or the audience
        /// sensor is ExternalGpio1 | Audience = 0x040001.
        /// </summary>
        Auto           = 0x000000,

        ExternalGpio1  = 0x000001,
        ExternalGpio2  = 0x000002,
        ExternalGpio3  = 0x000004,
        ExternalGpio4  = 0x000008,
        ExternalGpio5  = 0x000010,
        ExternalGpio6  = 0x000020,
        ExternalGpio7  = 0x000040,
        ExternalGpio8  = 0x000080,
        ExternalGpio9  = 0x000100,
        ExternalGpio10 = 0x000200,
        ExternalGpio11 = 0x000400,
        ExternalGpio12 = 0x000800,
        /// <summary>
        /// The Hgpio bits start at 0x1000, just above ExternalGpio12 at 0x800, so no Hgpio bit
        /// collides with an ExternalGpio bit.
        /// </summary>
        Hgpio1         = 0x001000,
        Hgpio2         = 0x002000,
        Hgpio3         = 0x004000,
        Hgpio4         = 0x008000,
        Hgpio5         = 0x010000,
        Hgpio6         = 0x020000,
        Audience       = 0x040000,
    }
}
namespace ZennoLix.Panda.Task
{
    public enum InternalPlayitemType
    {
        VideOff,

        Widget
    }
}
namespace ZennoLix.Panda.Task
{
    public enum TextEffect {

        None,

        Crawl,

        Scroll,
    }
}
namespace W3C.Smil
{
    public enum RestartType {

        Default,

        Always,

        WhenNotActive,

        Never,
    }
}
namespace W3C.Smil
{
    public enum PriorityClassHigherAction {

        Pause,

        Stop,
    }
}
namespace W3C.Smil
{
    public enum PriorityClassLowerAction {

        Defer,

        Never,
    }
}
namespace W3C.Smil
{
    public enum PriorityClassPeersAction {

        Stop,

        Pause,

        Defer,

        Never,
    }
}
namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Implemented by types that expose an Animation; being internal, it is visible only within its
    /// own assembly.
    /// </summary>
    internal interface IAnimation
    {
        Animation Animation { get; }
    }

    public enum AnimationAttribute { None, Top, Left }
}
namespace W3C.Smil
{
    public enum FillType {

        Auto,

        Remove,

        Freeze,

        Hold,

        Transition,
    }
}
namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Unlike W3C.Smil.TransitionType, these members carry no XmlEnumAttribute, so XmlSerializer
    /// uses the member names themselves.
    /// </summary>
    public enum TransitionType {

        PushLeft,

        PushRight,

        PushTop,

        PushBottom,

        None,

        FadeIn,

        BarWipeLeftToRight,

        BarWipeTopToButtom,

        BarWipeRightToLeft,

        BarWipeBottomToTop,
    }
}
namespace ZennoLix.Panda.Task
{
    public enum TextSpeed {

        Slow,

        Normal,

        Fast,
    }
}
namespace ZennoLix.Panda.Task
{
    public enum NeonLightingMode {

        Blink,

        AlwaysOn,
    }
}
namespace ZennoLix.Panda.Task
{
    public enum DisplayMode {

        Meet,

        Slice,

        Fill,
    }
}
namespace W3C.Smil
{
    public enum SmilTimingEventType {

        Begin,

        End,
    }
}
namespace ZennoLix.Panda.Translator
{
    public enum TextConvent { Image, Widget }

    /// <summary>
    /// With no access modifier this enum is internal to its assembly.
    /// </summary>
    enum convert_size_type { original, by_w, by_h, crop_w, crop_h }
}
namespace ZennoLix.Time
{
    /// <summary>Indicates temporal relation of a time slot.</summary>
    public enum WeekTimeSlotRelation
    {
        /// <summary>A time slot is less than another enum WeekTimeSlotRelation.</summary>
        Less,

        /// <summary>A time slot overlaps another enum WeekTimeSlotRelation.</summary>
        Overlap,

        /// <summary>A time slot is greater than another enum WeekTimeSlotRelation.</summary>
        Greater,
    }
}
namespace ZennoLix.Panda.PlayerSetting
{
    /// <summary>
    /// Unknown is 0, so an unset IpAddress reads as Unknown rather than DHCP or Static.
    /// </summary>
    public enum IpAddress { Unknown, DHCP, Static }
}
