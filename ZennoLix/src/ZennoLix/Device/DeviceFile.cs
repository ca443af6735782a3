using System;

namespace ZennoLix.Device {
	/// <summary>
	/// The file type 
	/// </summary>
	public enum FileType
	{
		File,
		Directory
	};

	/// <summary>
	/// A file on a player: Directory is the player's folder ("/" for the root, "/media" for
	/// contents) and FileName its name there. Id is the player's handle of the file once it is
	/// known, and TransferedSize how much of it the player already holds.
	/// </summary>
	public class DeviceFile {
		public string FileName = "";
		public long Size;
		/// <summary>
		/// Defaults to the time of construction, not to any file time.
		/// </summary>
		public DateTime MTime = DateTime.Now;
		public FileType Type;
		public string Directory = "";
		public long TransferedSize;
		public string Id = "";

		public DeviceFile() {
		}

		public DeviceFile(string directory, string fileName) {
			Directory = directory;
			FileName = fileName;
		}

		public DeviceFile(string directory, string fileName, FileType type, long size, long transferedSize, DateTime modifiedTime, string id) {
			Directory = directory;
			FileName = fileName;
			Type = type;
			Size = size;
			TransferedSize = transferedSize;
			MTime = modifiedTime;
			Id = id;
		}

		public string Name {
			get { return FileName; }
		}

		public DateTime ModifiedTime {
			get { return MTime; }
		}

		public FileType FileType {
			get { return Type; }
		}

		/// <summary>
		/// The path below the player's content root, without a leading slash: "/media" and
		/// "a.jpg" give "media/a.jpg", "/" and "PLAYLIST" give "PLAYLIST".
		/// </summary>
		public string RelativePath {
			get {
				string dir = Directory.Replace('\\', '/').Trim('/');
				return dir.Length == 0 ? FileName : dir + "/" + FileName;
			}
		}

		/// <summary>
		/// Called once the player has made the file: it is new there, so nothing of it is held yet.
		/// </summary>
		public void setUpload(string id) {
			Id = id;
			TransferedSize = 0;
		}

		public Uri ResolveBaseUri(Uri baseUri) {
			return new Uri(baseUri, RelativePath);
		}
	}
}
