/*
 * Maps a DeviceType to the hardware family it runs on and, through that family, to the device API
 * it speaks, and parses a string into a DeviceType. ApiOfType calls FamilyOfType, so a type gets
 * an API only if it has a family. For example, XMP120 maps to SK8855 and then to Adapi10. Both
 * mappings and Parse return the Unknown value instead of throwing.
 */
using System;

namespace ZennoLix.Panda
{
    
    public static class DeviceTypeUtility
    {

        /// <summary>
        /// Extension method, so it can be called as type.FamilyOfType(); any type not listed,
        /// including Unknown, gives DeviceHardwareFamily.Unknown.
        /// </summary>
        public static DeviceHardwareFamily FamilyOfType(this DeviceType type)
        {
            switch (type)
            {
                // ES6425

                case DeviceType.CMP:
                case DeviceType.NMP:
                    return DeviceHardwareFamily.ES6425;

                // SMP862x

                case DeviceType.HMP:
                    return DeviceHardwareFamily.SMP862X;

                // SMP863X

                case DeviceType.XMP:
                    return DeviceHardwareFamily.SMP863X;

                // SK8855

                case DeviceType.XDS101:
                case DeviceType.XDS151:
                case DeviceType.XMP120:
                case DeviceType.NMP210:
                case DeviceType.EP1020r:
                case DeviceType.XDK081:
                    return DeviceHardwareFamily.SK8855;

                // SMP864X

                case DeviceType.XMP320:              
                case DeviceType.XDS195:
                case DeviceType.XDS245:
                case DeviceType.Cosmos:
                    return DeviceHardwareFamily.SMP864X;

                // Amlogic M3

                case DeviceType.XMP2200:
                case DeviceType.XDS1062:
                case DeviceType.XDS1068:
                case DeviceType.XDK0760:
                case DeviceType.XDK1140:
                    return DeviceHardwareFamily.AML8726M3;

                default: return DeviceHardwareFamily.Unknown;
            }
        }

        public static DeviceApi ApiOfType(this DeviceType type)
        {
            // Every listed family has an API case below, so only unmapped types reach
            // DeviceApi.Unknown.
            var family = FamilyOfType(type);
            switch (family)
            {
                case DeviceHardwareFamily.ES6425:
                case DeviceHardwareFamily.SMP862X:
                    return DeviceApi.LanModeApi;

                case DeviceHardwareFamily.SMP863X:
                case DeviceHardwareFamily.SK8855:
                case DeviceHardwareFamily.SMP864X:
                    return DeviceApi.Adapi10;
                
                case DeviceHardwareFamily.AML8726M3:
                    return DeviceApi.Adapi20;

                default: return DeviceApi.Unknown;
            }
        }

        public static DeviceType Parse(string str)
        {
            try
            {
                // Matching ignores case, so "xmp" gives XMP. A numeric string such as "5" also
                // parses, even when no member has that value.
                return (DeviceType) Enum.Parse(typeof(DeviceType), str, true);
            }
            catch (ArgumentException)
            {
                // Null, empty or unrecognized text all raise ArgumentException or a subclass of
                // it, so each becomes Unknown.
                return DeviceType.Unknown;
            }
        }
    }

}
