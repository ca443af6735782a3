/*
 * Orders Device objects for sorting by the field that the CompareType string names, passing each
 * comparison to a helper for that field. An unmatched or null CompareType falls back to IP order.
 */
using System;
using System.Collections.Generic;

namespace FenraRia.UI.UPnP
{
    public class DeviceComparer : IComparer<Device>
    {
        public string CompareType { get; set; }
        public int Compare(Device x, Device y)
        {
                switch (CompareType)
                {
                    case "IP": return IP_Compare(x, y);
                    case "MAC": return MAC_Compare(x, y);
                    case "STATUS": return STATUS_Compare(x, y);
                    case "MODEL": return string.Compare(x.MODEL, y.MODEL);
                    case "DeviceName": return DeviceName_Compare(x, y);
                    case "FIRMWARE": return FIRMWARE_Compare(x, y);
                    default: return IP_Compare(x, y);
                }
        }
        /// <summary>
        /// Null MACs sort before any non-null one. Two non-null MACs are ordered first by length,
        /// shorter first, and then by string comparison.
        /// </summary>
        private static int MAC_Compare(Device x, Device y)
        {
            if (x.MAC == null)
            {
                if (y.MAC == null)
                    return 0;
                else return -1;
            }
            else
            {
                if (y.MAC == null)
                    return 1;
                else
                {
                    int retval = x.MAC.Length.CompareTo(y.MAC.Length);
                    if (retval != 0)
                        return retval;
                    else return x.MAC.CompareTo(y.MAC);
                }
            }
        }
        private static int STATUS_Compare(Device x, Device y)
        {
                return x.STATUS.CompareTo(y.STATUS);
           
        }
        private static int DeviceName_Compare(Device x, Device y)
        {

                return string.Compare(x.DeviceName, y.DeviceName);
        }
        private static int FIRMWARE_Compare(Device x, Device y)
        {

                return x.FIRMWARE.CompareTo(y.FIRMWARE);
            
        }
        private static int IP_Compare(Device x, Device y)
        {
            string[] ipx = x.IP.Split('.');
            string[] ipy = y.IP.Split('.');
            for (int i = 0; i < 4; i++)
            {
                if (Convert.ToInt32(ipx[i]) != Convert.ToInt32(ipy[i]))
                {
                    if (Convert.ToInt32(ipx[i]) > Convert.ToInt32(ipy[i]))
                        return 1;
                    else return -1;
                }
            }
            // Reached only when all four parts are equal.
            return 0;
        }
    }
}
