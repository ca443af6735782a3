/*
 * Plain record of a player's connection details and identity, filled by DeviceFinder from the
 * description document; Port is kept as text.
 */
using System;

using ZennoLix.Panda;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceInformation {
		public string Host;
		public string Port;
		public string Account;
		public string Password;
		public DeviceType Type;
		public Guid UUID = Guid.Empty;
		public string MAC;
		public string FriendlyName;
		public string ModelName;
		public DeviceVersion FirmwareVersion = new DeviceVersion("");
		public DeviceFirmware Firmware;
	}
}
