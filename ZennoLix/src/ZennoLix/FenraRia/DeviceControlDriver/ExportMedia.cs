/*
 * Export media kinds with fixed values; Unknown is two, after CompactFlash.
 */
namespace ZennoLix.FenraRia.DeviceControlDriver
{
    public enum ExportMedia
    {
        USB = 0,
        CompactFlash = 1,
        Unknown = 2,
    }
}
