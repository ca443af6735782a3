/*
 * None and Unknown come first, so a default GpioMode is None and a default ProgramType is Unknown.
 */
namespace FenraRia.UI.ProgramSchedule
{
    #region GpioMode enum
    public enum GpioMode
    {
        None,
        OnceThenBack,
        OnceThenBackNonInterrupt,
        OnceThenBackTriggerWhenAudience,
        OnceThenBackNonInterruptTriggerWhenAudience,
        LoopAndBreak
    } 
    #endregion

    #region ProgramType enum
    public enum ProgramType
    {
        Unknown,
        Looping,
        Schedule
    }
    #endregion
}
