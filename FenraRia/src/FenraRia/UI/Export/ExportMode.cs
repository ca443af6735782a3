namespace FenraRia.UI.Export
{
    /// <summary>
    /// Used to mark the export file
    /// </summary>
    public enum ExportMode
    {
        /// <summary>
        /// The values are implicit and follow declaration order: LAN 0, USB 1, CF 2.
        /// </summary>
        LAN,
        USB,
        CF
    }
}
