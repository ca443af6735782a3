/*
 * Locates and identifies firmware upgrade files for the NMP, HMP and XMP player types. The
 * explicit cast from a path checks that the file exists and is not empty, then takes the type and
 * version from its name. Find picks the newest matching file in a "firmware" subfolder and casts
 * it. GetExtensionFilter builds a file dialog filter from the same name patterns. Failures return
 * null or an empty string rather than throwing.
 */
using System;

using System.Text.RegularExpressions;
using System.IO;

using ZennoLix.Panda;
using ZennoLix.Device;

namespace ZennoLix.FenraRia.DeviceControlDriver {
	public class DeviceFirmware {
		static readonly string pattern_nmp = "*.generic.eng.lan";
		static readonly string pattern_nmpcf = "*.generic.eng.maintenance.zip";
		static readonly string pattern_hmp = "HMP-*-UPGRADE-*.pkg";
		static readonly string pattern_xmp = "SMP863X-ADAPI-UPGRADE-*.pkg";
		static readonly string regex_nmp = @"^(.*)\.generic.eng.maintenance.zip$";
		static readonly string regex_nmpcf = @"^(.*)\.generic.eng.lan$";
		static readonly string regex_hmp = @"^HMP.*-UPGRADE-(.*)\.pkg$";
		static readonly string regex_xmp = @"^SMP863X-ADAPI-UPGRADE-(.*)\.pkg$";

		#region Properties 
		private FileInfo m_File;
		public FileInfo File {
			get { return m_File; }
			set { m_File = value; }
		}
		private DeviceVersion m_Ver = new DeviceVersion("");
		public DeviceVersion Version {
			get { return m_Ver; }
		}
		private DeviceType m_Type = DeviceType.Unknown;
		public DeviceType Type {
			get { return m_Type; }
		}
		#endregion

		public static explicit operator DeviceFirmware(String File) {
			DeviceFirmware inst = new DeviceFirmware();
			try {
				// The two arrays run in parallel and are tried in order, with the first match
				// winning; both NMP expressions map to NMP. For example, "HMP-X-UPGRADE-1.2.3.pkg"
				// fails both NMP expressions, matches the HMP one and yields type HMP with version
				// "1.2.3".
				string[] checkRegex = new string[] { regex_nmp, regex_nmpcf, regex_hmp, regex_xmp };
				DeviceType[] checkType = new DeviceType[] { DeviceType.NMP, DeviceType.NMP, DeviceType.HMP, DeviceType.XMP };
				FileInfo fi = new FileInfo(File);
				if (!fi.Exists) {
					throw new Exception();
				}
				if (fi.Length == 0) {
					throw new Exception();
				}
				for (int i = 0; i < checkRegex.Length; i++) {
					Match m = Regex.Match(fi.Name, checkRegex[i]);
					if (m.Success) {
						inst.m_Ver = new DeviceVersion(m.Groups[1].Value);
						inst.m_File = fi;
						inst.m_Type = checkType[i];
						return inst;
					}
				}
				throw new Exception();
			} catch {
				return null;
			}
		}

		public static string GetExtensionFilter(DeviceType Type, ExportMedia Media) {
			string pattern = "";
			if (Type == DeviceType.NMP) {
				if (Media == ExportMedia.CompactFlash) {
					// Path.GetExtension keeps only the last extension, so these patterns give
					// ".zip", ".lan" and ".pkg", and the result reads like "*.lan|*.lan".
					pattern = Path.GetExtension(pattern_nmpcf);
				} else {
					pattern = Path.GetExtension(pattern_nmp);
				}
			} else if (Type == DeviceType.HMP) {
				pattern = Path.GetExtension(pattern_hmp);
			} else if (Type == DeviceType.XMP) {
				pattern = Path.GetExtension(pattern_xmp);
			} else {
				pattern = "";
			}
			if (pattern != String.Empty) {
				return "*" + pattern + "|*" + pattern;
			} else {
				return "";
			}
			
		}

		public static DeviceFirmware Find(String Directory, DeviceType Type, ExportMedia Media) {
			try {
				DeviceFirmware Result = null;
				string Pattern = "";
				if (Type == DeviceType.NMP) {
					if (Media == ExportMedia.CompactFlash) {
						Pattern = pattern_nmpcf;
					} else {
						Pattern = pattern_nmp;
					}
				} else if (Type == DeviceType.HMP) {
					Pattern = pattern_hmp;
				} else if (Type == DeviceType.XMP) {
					Pattern = pattern_xmp;
				} else {
					throw new Exception();
				}
				// Firmware is looked for only in the "firmware" subfolder of the given directory;
				// a missing folder or no matching file gives null.
				DirectoryInfo di = new DirectoryInfo(Path.Combine(Directory, "firmware"));
				if (!di.Exists) {
					throw new Exception();
				}
				FileInfo[] files = di.GetFiles(Pattern);
				if (files.Length == 0) {
					throw new Exception();
				}
				FileInfo f = files[0];
				// The newest file by write time wins; on a tie, the one earlier in the listing is
				// kept.
				foreach (FileInfo i in files) {
					if (i.LastWriteTimeUtc > f.LastWriteTimeUtc) {
						f = i;
					}
				}
				Result = (DeviceFirmware)(f.FullName);
				if (Result == null) {
					throw new Exception();
				}
				// A file whose name resolves to a different type than the one requested is
				// rejected as well.
				if (Result.m_Type != Type) {
					throw new Exception();
				}
				return Result;
			} catch {
				return null;
			}
		}
	}
}
