// Stand-in for office.dll (namespace Microsoft.Office.Core) of the Office interop: only what
// ZennoLix.Panda.Translator.PowerpointTranscoder uses. See README, "Stand-ins".
namespace Microsoft.Office.Core
{
    /// <summary>
    /// Office's three-state boolean, with the values of the real enum.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
