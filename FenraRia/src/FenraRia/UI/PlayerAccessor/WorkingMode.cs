/*
 * Chooses which _WorkingInfos AccessInfos.GetWorkingInfo returns; Export, being first, is the
 * default.
 */
namespace FenraRia.UI.PlayerAccessor
{
    #region WorkingMode enum

    public enum WorkingMode
    {
        Export,
        Config,
        Upgrade,
        Unknown,
    }
    #endregion
}
