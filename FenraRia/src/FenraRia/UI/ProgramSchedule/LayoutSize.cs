/*
 * Declares layout size choices; values are implicit, so ratio4_3 is zero.
 */
using System.Xml.Serialization;

namespace FenraRia.UI.ProgramSchedule
{
    public enum LayoutSize { ratio4_3, ratio16_9_H, ratio16_9_X };
}
