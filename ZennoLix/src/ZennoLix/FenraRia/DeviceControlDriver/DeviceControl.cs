/*
 * Declares the abstract contract for a driver of one media player device. It covers connecting,
 * disconnecting and pinging; reading information, configuration and status; storage access with
 * upload and delete; and playback and reboot, including waiting for a reboot. It also covers clock
 * sync, password and firmware changes, and working out a schedule's upload and delete lists. Every
 * operation is left to subclasses, and only ToString has a body here.
 */
using System;
using System.Collections.Generic;

using ZennoLix.Panda.Task;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver
{
    public abstract class DeviceControl
    {
        // Determine how to control this media player.
        public abstract DeviceInformation Information { get; }

        // Refresh the staff of status from media player
        public abstract DeviceStatus Status { get; }

        public abstract DeviceConfiguration Configuration { get; }

        public abstract DeviceVersion RequiredConfigurableVersion { get; }

        public abstract bool FetchInformation();

        public abstract bool Connect();

        public abstract bool FetchConfig();

        public abstract bool SubmitConfig(DeviceConfiguration Config);

        public abstract bool FetchStatus(StatusType Type);

        public abstract bool BeginAccessStorage();

        public abstract bool Upload(string SourceFilePath, DeviceFile DestinationFile, bool Resumable);

        public abstract bool DeleteFiles(List<DeviceFile> Files);

        public abstract bool PostAccessStorage();

        public abstract bool Play();

        public abstract bool Reboot();

        public abstract bool WaitReboot(int MaxSeconds);

        public abstract bool SyncTimeUtc();

        public abstract bool ChangePassword(string NewPassword);

        public abstract bool FirmwareUpgrade(string Firmware);

        public abstract bool Disconnect();

        public abstract bool GetUploadList(Schedule ScheduleObject, string TemporaryFolder, Dictionary<string, DeviceFile> UploadFiles);

        public abstract bool GetDeleteList(Schedule ScheduleObject, List<DeviceFile> DeleteFiles);

        public abstract DeviceFile FindFile(string SourceFilePath, DeviceFile FileInfo);

        public abstract bool Ping();
        
        /// <summary>
        /// The text is built from Information on each call, as Type, a space, Host, a colon and
        /// Port, so it depends on the subclass supplying Information.
        /// </summary>
        public override string ToString()
        {
            return Information.Type + " " + Information.Host + ":" + Information.Port;
        }
    }
}
