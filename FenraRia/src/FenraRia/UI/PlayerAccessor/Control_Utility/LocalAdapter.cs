/*
 * Builds copy lists that map local source paths to destination paths on removable media, for
 * exporting content and for upgrading firmware, and lists or checks leftover files in a target
 * folder. The device's API and hardware family decide which config file is written, in what
 * format, and which subfolder content goes to. Any config file is written to a temporary file
 * whose path then becomes a copy source. Because each list is a dictionary, a source path that
 * appears twice throws from Add. IsFolderClean and GetDeleteFiles use the same per-API file lists,
 * so a folder counts as unclean when that list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using ZennoLix.Adapi;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Utility;
using ZennoLix.Utilities;


namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
	class LocalAdapter
	{

		/// <summary>
		/// Export keys are the local source paths, and each value supplies the relative path on the
		/// media. The result holds every export entry under an API-chosen subfolder, plus one
		/// config file for SMP862X or Adapi20 players.
		/// </summary>
		public static Dictionary<string, string> GetExportCopyList(DeviceType player, bool isCF, Dictionary<string, DeviceFile> ExportList, string usbMessStoragePath, string password, string hmpAspectRatio)
		{
			Dictionary<string, string> CopyList = new Dictionary<string, string>();

			// Family is tested before API, so an SMP862X player gets only HMP.conf and never
			// config.xml, whatever its API.
			if (player.FamilyOfType() == DeviceHardwareFamily.SMP862X)
			{
				TemporaryFile ConfigFile = ManagerService.RecycleBin.AutoCreateTempFile("hmp.export.conf");

				// The using blocks close the writer and the file before the path is queued for
				// copying.
				using (FileStream stream = System.IO.File.Create(ConfigFile.FullName))
				{
					using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.ASCII))
					{
						writer.WriteLine("admin_password='" + password + "'");
						writer.WriteLine("aspect_ratio='" + hmpAspectRatio + "'");
					}
				}
				// This entry is added before usbMessStoragePath gets its subfolder below, so the
				// config lands at the media root, for example E:\HMP.conf or E:\config.xml.
				CopyList.Add(ConfigFile.FullName, Path.Combine(usbMessStoragePath, "HMP.conf"));
			}
			else if (player.ApiOfType() == DeviceApi.Adapi20)
			{
				TemporaryFile ConfigXmlFile = ManagerService.RecycleBin.AutoCreateTempFile("export.config.xml");
				ConfigXml xml = new ConfigXml();
				xml.Security.Password = password;
				Xml.SerializeToXml(xml, ConfigXmlFile.FullName);
				CopyList.Add(ConfigXmlFile.FullName, Path.Combine(usbMessStoragePath, "config.xml"));
			}

			//Sync
			switch (player.ApiOfType())
			{
				case DeviceApi.LanModeApi:
					// An ES6425 writing to CF keeps the root, and every other LanModeApi case goes
					// to Sync. For root E:\ and relative path media\a.mp4, a CF ES6425 gives
					// E:\media\a.mp4; otherwise the result is E:\Sync\media\a.mp4.
					if (!((player.FamilyOfType() == DeviceHardwareFamily.ES6425) && isCF))
					{
						usbMessStoragePath = Path.Combine(usbMessStoragePath, "Sync");
					}
					break;

				case DeviceApi.Adapi20:
				case DeviceApi.Adapi10:
					// Adapi players put content under SMIL, for example E:\SMIL\media\a.mp4.
					usbMessStoragePath = Path.Combine(usbMessStoragePath, "SMIL");
					break;

				// Mace, and any API not listed here, leaves the path at the root.
				case DeviceApi.Mace:
					break;
			}

			foreach (KeyValuePair<string, DeviceFile> File in ExportList)
			{
				CopyList.Add(File.Key, Path.Combine(usbMessStoragePath, File.Value.RelativePath));
			}
			return CopyList;
		}

		/// <param name="UpgradeParameters">[0]password ,[1]DestinationPath ,[2]FirmwarePath</param>
		public static Dictionary<string, string> GetUpgradeCopyList(DeviceType type, AccessMode mode, string[] UpgradeParameters)
		{
			// UpgradeParameters must hold at least three entries, in the order given in the param
			// doc.
			string Password = UpgradeParameters[0];
			string DestinationPath = UpgradeParameters[1];
			string FirmwarePath = UpgradeParameters[2];

			// CF mode is handled only for ES6425. CF with any other family, and any mode other
			// than CF or USB, falls through to an empty list.
			if (mode == AccessMode.CF && type.FamilyOfType() == DeviceHardwareFamily.ES6425)
			{
				return CF_Upgrade(DestinationPath, FirmwarePath);
			}

			else if (mode == AccessMode.USB)
			{
				return USB_Upgrade(type, Password, DestinationPath, FirmwarePath);
			}

			return new Dictionary<string, string>();
		}

		private static Dictionary<string, string> CF_Upgrade(string DestinationPath, string FirmwarePath)
		{
			Dictionary<string, string> CopyList = new Dictionary<string, string>();

			// The firmware folder is deleted and recreated on each call, so files from an earlier
			// package are never copied with this one. This also means a list returned by an
			// earlier call loses its source files.
			DirectoryInfo TempUpdateDirectory = new DirectoryInfo(Path.Combine(ManagerService.Settings.TempDir, "firmware"));
			if (TempUpdateDirectory.Exists) { TempUpdateDirectory.Delete(true); }
			TempUpdateDirectory.Create();

			string FileName = Path.GetFileName(FirmwarePath);
			// A failed unzip and a missing required file both throw the same message.
			if (!FileSystem.Unzip(FirmwarePath, TempUpdateDirectory.FullName))
			{
				throw new Exception(FileName + "  Doesn't contain all files for update. plaese select a proper firmware package and try again.");
			}

			// GetFiles without a search option looks only at the top level, so the five required
			// files must sit directly in the extracted folder. Every top-level file is then
			// copied, required or not, and subfolders are skipped.
			if (TempUpdateDirectory.GetFiles("bank30.rom.generic.eng").GetLength(0) > 0 &&
				TempUpdateDirectory.GetFiles("checksum.s").GetLength(0) > 0 &&
				TempUpdateDirectory.GetFiles("maintenance.sh").GetLength(0) > 0 &&
				TempUpdateDirectory.GetFiles("updater.sign").GetLength(0) > 0 &&
				TempUpdateDirectory.GetFiles("rootfs.jffs2.pad").GetLength(0) > 0)
			{
				foreach (FileInfo file in TempUpdateDirectory.GetFiles())
				{
					CopyList.Add(file.FullName, Path.Combine(DestinationPath, file.Name));
				}
			}
			else
			{
				throw new Exception(FileName + "  Doesn't contain all files for update. plaese select a proper firmware package and try again.");
			}
			return CopyList;
		}

		private static Dictionary<string, string> USB_Upgrade(DeviceType type, string passwd, string DestinationPath, string FirmwarePath)
		{
			Dictionary<string, string> CopyList = new Dictionary<string, string>();

			switch (type.ApiOfType())
			{
				case DeviceApi.Adapi20:
				case DeviceApi.Adapi10:
					// Adapi players need only the firmware file, copied under its own name.
					CopyList.Add(FirmwarePath, Path.Combine(DestinationPath, Path.GetFileName(FirmwarePath)));
					break;

				default:
					switch (type.FamilyOfType())
					{
						// An ES6425 outside the Adapi APIs gets nothing in its list.
						case DeviceHardwareFamily.ES6425:
							//XPD use XENV auto executor not write config file
							break;

						case DeviceHardwareFamily.SMP862X:
							TemporaryFile ConfigFile = ManagerService.RecycleBin.AutoCreateTempFile("hmp.upgrade.conf");

							using (FileStream stream = System.IO.File.Create(ConfigFile.FullName))
							{
								using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.ASCII))
								{
									writer.WriteLine("admin_password='" + passwd + "'");
									writer.WriteLine("firmware_upgrade='" + Path.GetFileName(FirmwarePath) + "'");
								}
							}
							// HMP.conf names the firmware by file name only, so the firmware must
							// sit next to it in DestinationPath, which the next entry ensures.
							CopyList.Add(ConfigFile.FullName, Path.Combine(DestinationPath, "HMP.conf"));
							CopyList.Add(FirmwarePath, Path.Combine(DestinationPath, Path.GetFileName(FirmwarePath)));
							break;
					}
					break;
			}
			return CopyList;
		}


		/// <summary>
		/// APIs without a list, such as Mace, get an empty array, so nothing is deleted.
		/// </summary>
		public static String[] GetDeleteFiles(DeviceApi api, String TargetFolder)
		{
			switch (api)
			{
				case DeviceApi.Adapi20:
				case DeviceApi.Adapi10:
					return Get_XMP_Deletefiles(TargetFolder).ToArray();

				case DeviceApi.LanModeApi:
					return Get_Common_Deletefiles(TargetFolder).ToArray();

				default:
					return new List<String>().ToArray();
			}
		}

		/// <summary>
		/// check available files is in target media folder.
		/// API device will also check "folder:SMIL" is exist.
		/// Panda device will also check "folder:Sync/media" is exist.
		/// </summary>
		public static Boolean IsFolderClean(DeviceType type, String TargetFolder)
		{
			// Mace and other unlisted APIs skip both checks and count as clean.
			switch (type.ApiOfType())
			{
				case DeviceApi.Adapi20:
				case DeviceApi.Adapi10:
					if ((Directory.Exists(Path.Combine(TargetFolder, "SMIL"))) ||
						(Get_XMP_Deletefiles(TargetFolder).Count > 0)) { return false; }
					break;

				case DeviceApi.LanModeApi:
					if ((Directory.Exists(Path.Combine(TargetFolder, "Sync/media"))) ||
						(Get_Common_Deletefiles(TargetFolder).Count > 0)) { return false; }
					break;
			}
			return true;
		}

		/// <summary>
		/// The folder itself is searched without an existence check, so it must exist or
		/// Directory.GetFiles throws; Sync, Sync\media and media are checked first. Root-level
		/// names match what CF upgrades and HMP.conf writes leave there, plus any name containing
		/// -UPGRADE-. Only files are returned, never folders.
		/// </summary>
		private static List<String> Get_Common_Deletefiles(String folder)
		{
			List<String> Files = new List<String>();

			Files.AddRange(Directory.GetFiles(folder, "password.txt"));
			Files.AddRange(Directory.GetFiles(folder, "HMP.conf"));
			Files.AddRange(Directory.GetFiles(folder, "bank30.rom.generic.eng"));
			Files.AddRange(Directory.GetFiles(folder, "checksum.s"));
			Files.AddRange(Directory.GetFiles(folder, "maintenance.sh"));
			Files.AddRange(Directory.GetFiles(folder, "rootfs.jffs2.pad"));
			Files.AddRange(Directory.GetFiles(folder, "updater.sign"));
			Files.AddRange(Directory.GetFiles(folder, "*-UPGRADE-*"));

			Files.AddRange(Directory.GetFiles(folder, "PLAYLIST"));

			String Sync = Path.Combine(folder, "Sync");
			String SyncMedia = Path.Combine(Sync, "media");
			String RootMedia = Path.Combine(folder, "media");

			if (Directory.Exists(Sync))
			{
				Files.AddRange(Directory.GetFiles(Sync, "PLAYLIST.*"));
			}

			if (Directory.Exists(SyncMedia))
			{
				Files.AddRange(Directory.GetFiles(SyncMedia));
			}

			if (Directory.Exists(RootMedia))
			{
				Files.AddRange(Directory.GetFiles(RootMedia));
			}
			return Files;
		}

		/// <summary>
		/// Covers the *.smil files in SMIL, everything in SMIL\media, and config.xml at the root.
		/// The SMIL folders are checked for existence, but the folder itself must exist.
		/// </summary>
		private static List<String> Get_XMP_Deletefiles(String folder)
		{
			List<String> Files = new List<String>();

			String SMIL = Path.Combine(folder, "SMIL");
			String SMILMedia = Path.Combine(SMIL, "media");

			if (Directory.Exists(SMIL))
			{
				Files.AddRange(Directory.GetFiles(SMIL, "*.smil"));
			}

			if (Directory.Exists(SMILMedia))
			{
				Files.AddRange(Directory.GetFiles(SMILMedia));
			}

			Files.AddRange(Directory.GetFiles(folder, "config.xml"));
			return Files;
		}
	}
}
