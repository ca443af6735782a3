/*
 * Defines the contract for writing device content to removable media. The caller sets the device,
 * media type, root, temporary folder and password, then calls the Get methods. Those methods fill
 * dictionaries the caller supplies, either with paths to delete or with source-to-destination
 * copies, and return a Boolean for success.
 */
using System.Collections.Generic;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    public abstract class LocalExport
    {
        public abstract ZennoLix.Panda.DeviceType Device { get; set; }

        public abstract ExportMedia MediaType { get; set; }

        public abstract string TemporaryFolder { get; set; }

        public abstract string MediaRoot { get; set; }
        public abstract string MediaPath { get; }

        public abstract string Password { get; set; }
        public abstract bool NullPassword { get; set; }

        public abstract bool GetDeleteList(Dictionary<string, FileType> DeleteList);

        public abstract bool GetExportList(ZennoLix.Panda.Task.Schedule ScheduleObject, Dictionary<string, string> CopyList);

        public abstract bool GetExportFirmwareList(string FilePath, Dictionary<string, string> CopyList);

        public abstract bool GetExportConfigList(DeviceConfiguration Config);

    }
}
