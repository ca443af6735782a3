/*
 * Internal enums for export status and error results; Success takes value zero.
 */
namespace FenraRia.UI.Export
{
    internal enum ExportStatus
    {
        Upload,
        Warning,
        Finding
    };

    internal enum ExportError
    {
        Success,
        Lan_DeviceNotFound,
        Lan_UploadFailed
    }
}
