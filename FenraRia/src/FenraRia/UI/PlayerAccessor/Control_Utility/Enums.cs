/*
 * default(AccessMode) is Unknown, being first, and default(ExportMedia) is USB, since Unknown
 * comes last there.
 */
namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    #region AccessMode enum
    public enum AccessMode
    {
        Unknown,
        Network,
        USB,
        CF,
    }
    #endregion

    #region ExportMedia enum
    public enum ExportMedia
    {
        USB,
        CompactFlash,
        Unknown,
    }
    #endregion
}
