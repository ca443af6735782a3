/*
 * Holds a snapshot of a player's state: four availability flags, a time, and its storage figures
 * with a file list. Reset returns the flags to NotAvailable and the time to MinValue and empties
 * the file list. It leaves TotalSize, FreeSize and Format as they were.
 */
using System;
using System.Collections.Generic;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceStorage {
		public long TotalSize;
		public long FreeSize;
		public DiskFormat Format;
		public List<DeviceFile> FileList = new List<DeviceFile>();

		public override string ToString() {
			string msg = "";
			foreach (var f in this.FileList) {
				// Each file adds a block that starts with a newline and shows its time in the
				// sortable "u" form; an empty list gives "".
				msg += Environment.NewLine + f.FileName + Environment.NewLine
					 + "  " + f.Type + Environment.NewLine
					 + "  " + f.Directory + Environment.NewLine
					 + "  " + f.Size + Environment.NewLine
					 + "  " + f.MTime.ToString("u") + Environment.NewLine;
			}
			return msg;
		}
	}
	public class DeviceStatus {
		public State Connected;
		public State StorageAccessible;
		public State UploadResumable;
		public State Configurable;
		public DeviceStorage Storage = new DeviceStorage();
		public DateTime Time = DateTime.MinValue;
		public void Reset() {
			this.Storage.FileList.Clear();
			this.Time = DateTime.MinValue;
			this.Connected = State.NotAvailable;
			this.StorageAccessible = State.NotAvailable;
			this.UploadResumable = State.NotAvailable;
			this.Configurable = State.NotAvailable;
		}
	}
}
