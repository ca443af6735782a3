using System;
using ZennoLix.Net;

namespace ZennoLix.Device
{
    /// <summary>
    /// Ok is 0, the default of an unset value.
    /// </summary>
    public enum ReturnCode { Ok, BadRequest, Unauthorized }

    /// <summary>
    /// What a job needs of a player, whatever protocol the player speaks.
    /// </summary>
    public interface IDeviceDriver
    {
        ReturnCode Login(string password);
        bool Logout();
        DeviceFile[] FindFile(DeviceFile target, bool recursive);
        bool Upload(string source, DeviceFile target, CheckAbortDelegate isAbort);
        bool DeleteFiles(DeviceFile[] files);
        bool Reboot();
        string[] GetSettings();
        Uri UpnpDescriptionUri();
    }
}
