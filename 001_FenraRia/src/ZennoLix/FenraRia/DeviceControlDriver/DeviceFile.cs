using System;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceFile {
		public string FileName = "";
		public long Size;
		/// <summary>
		/// Defaults to the time of construction, not to any file time.
		/// </summary>
		public DateTime MTime = DateTime.Now;
		public FileType Type;
		public string Directory = "";
	}
}
