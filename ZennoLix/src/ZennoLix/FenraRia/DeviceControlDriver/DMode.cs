namespace ZennoLix.FenraRia.DeviceControlDriver
{
    public enum DiskFormat
    {
        /// <summary>
        /// Unknown is 0, so a DiskFormat left unset reads as Unknown.
        /// </summary>
        Unknown  =  0,
        FAT32    =  1,
        EXT2     =  2,
        EXT3     =  3
    }
    /// <summary>
    /// Enumeration for Config Name
    /// </summary>
    public enum GeneralConfigNames
    {
        /// <summary>
        /// The explicit values run 0 to 10 with no gaps, ending at tzcode.
        /// </summary>
        nickname = 0,
        dhcp = 1,
        dhcp_class = 2,
        static_ip = 3,
        netmask = 4,
        gateway = 5,
        domain = 6,
        dns = 7,
        video_format = 8,
        timezone = 9,
        tzcode = 10
    }

    /// <summary>
    /// The state of device
    /// </summary>
    public enum State
    {
        /// <summary>
        /// NotAvailable is 0, so a State left at its default reads as not available.
        /// </summary>
        NotAvailable = 0,
        Available = 1
    };
    /// <summary>
    /// The status type of device
    /// </summary>
    public enum StatusType
    {
        AllStatus       = 0,
        Storage         = 1,
        Common          = 2,
    };
}
