/*
 * Delegate types for program-schedule events. The first three carry typed argument objects, while
 * RefreshLoopingTabEventHandler and FileMissingEventHandler take a plain EventArgs, so those
 * events carry nothing beyond the sender.
 */
using System;

namespace FenraRia.UI.ProgramSchedule
{
    #region ProgramScheduleEventHandler
    public delegate void ProgramScheduleEventHandler(object sender, ProgramScheduleEventArgs e);
    #endregion

    #region RecentListEventHandler
    public delegate void RecentListEventHandler(object sender, RecentListEventArgs e);
    #endregion

    #region RegionSelectorRoutedEventHandler
    public delegate void RegionSelectorRoutedEventHandler(object sender, RegionSelectorRoutedEventArgs e);
    #endregion

    #region RefreshLoopingTabEventHandler
    public delegate void RefreshLoopingTabEventHandler(object sender, EventArgs e);
    #endregion

    #region FileMissingEventHandler
    public delegate void FileMissingEventHandler(object sender, EventArgs e);
    #endregion
}
