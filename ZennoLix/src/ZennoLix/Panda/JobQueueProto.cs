/*
 * Declares online, job and machine-id states, plus JobType flags whose single bits combine, e.g.
 * Locate | Reboot = 0x11.
 */
using System;

namespace ZennoLix.Panda
{
    public enum OnlineState   { Online, Idle, InvalidPassword, Missing }
    public enum MachineIdType { Windows, CPU, MotherBoard, Unknown }
    public enum JobState      { None, Pending, Executing, Completed, Failed, Canceled }

    [Flags]
    public enum JobType
    {
        Locate    = 0x1,
        Export    = 0x2,
        Configure = 0x4,
        Upgrade   = 0x8,
        Reboot    = 0x10
    }
}
