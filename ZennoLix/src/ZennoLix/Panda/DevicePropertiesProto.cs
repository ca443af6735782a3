using System;
using System.Management;

namespace ZennoLix.Panda
{
    /// <summary>
    /// Each model is a single bit, so a set of models combines with bitwise OR; Unknown is 0x0001
    /// rather than zero, so a test with HasFlag(Unknown) is not true for every value. The bits
    /// outrun an int, so the values are long.
    /// </summary>
    [Flags]
    public enum DeviceType : long
    {
        Unknown  = 0x0001,

        CMP      = 0x0002,
        NMP      = 0x0004,
        HMP      = 0x0008,
        XMP      = 0x0010,
        XDS101   = 0x0020,
        XMP120   = 0x0040,
        NMP210   = 0x0080,
        EP1020r  = 0x0100,
        XMP320   = 0x0200,
        XDS151   = 0x0400,
        XDS195   = 0x0800,
        XDS245   = 0x1000,
        XDK081   = 0x2000,
        Cosmos   = 0x4000,
        XMP2200  = 0x8000,
        XDS1062  = 0x10000,
        XDS1068  = 0x20000,
        XDK0760  = 0x40000,
        XDK1140  = 0x80000,
        XDS_2062      = 0x100000,
        NMP_300       = 0x200000,
        NMP_1000      = 0x400000,
        MR_1900       = 0x800000,
        Cabby         = 0x1000000,
        Adpack080     = 0x2000000,
        BRITEDEX      = 0x4000000,
        BritedexFHD   = 0x8000000,
        BL200U        = 0x10000000,
        AD310         = 0x20000000,
        TORSAZO_SM500 = 0x40000000,
        MPB200        = 0x80000000,
        XPR_100       = 0x100000000,
    }

    /// <summary>
    /// Families are single bits and may be OR-ed into a set; Unknown takes a bit of its own rather
    /// than zero.
    /// </summary>
    [Flags]
    public enum DeviceHardwareFamily
    {
        Unknown   = 0x0001,

        ES6425    = 0x0002,
        SMP862X   = 0x0004,
        SMP863X   = 0x0008,
        SK8855    = 0x0010,
        SMP864X   = 0x0020,
        AML8726M3 = 0x0040,
        Android   = 0x0080,
        BL200W    = 0x0100,
        SNAIL1    = 0x0200,
        SNAP1     = 0x0400,
    }

    /// <summary>
    /// Values are powers of two but there is no Flags attribute, so a combined value prints as a
    /// number rather than a list of names.
    /// </summary>
    public enum DeviceApi
    {
        Unknown    = 0x0001,

        LanModeApi = 0x0002,
        Adapi10    = 0x0004,
        Adapi20    = 0x0008,
        Mace       = 0x0010,
    }
}
