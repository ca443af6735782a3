/*
 * Extracts a zip archive into an existing folder with SharpZipLib, returning true on success and
 * false on any exception. Failures include a missing target folder, a file that already exists,
 * and an entry whose path would resolve outside the folder. Files written before a failure are
 * left in place. Each entry's directories are created first, then its data is streamed out in
 * 2048-byte chunks.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace ZennoLix.Utilities
{
	public class FileSystem
	{
		private FileSystem()
		{ }

		public static bool Unzip(string ZipFile, string UnzipDir)
		{
			try
			{
				// The target folder must already exist. Throwing here sends control to the catch
				// block, so the result is false.
				if (!Directory.Exists(UnzipDir))
					throw new Exception();

				using (FileStream fs = File.OpenRead(ZipFile))
				using (ZipInputStream stream = new ZipInputStream(fs))
				{
					ZipEntry entry = null;
					while ((entry = stream.GetNextEntry()) != null)
					{
						string dir = Path.GetDirectoryName(entry.Name);
						string file = Path.GetFileName(entry.Name);
						if (dir != string.Empty) Directory.CreateDirectory(GetEntryPath(UnzipDir, dir));

						if (file != string.Empty)
						{
							// CreateNew throws when the file already exists, which ends the whole
							// extraction with false.
							using (FileStream file_stream = new FileStream(GetEntryPath(UnzipDir, entry.Name), FileMode.CreateNew))
							{
								byte[] data = new byte[2048];
								int count = 0;
								do
								{
									count = stream.Read(data, 0, data.Length);
									if (count > 0) file_stream.Write(data, 0, count);
								} while (count > 0);
							}
						}
					}
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Resolves an entry name under the base folder and throws if the result lies outside it.
		/// With base "C:\out", "a\b.txt" gives "C:\out\a\b.txt", but "..\b.txt" resolves to
		/// "C:\b.txt", which fails the prefix test. The separator is added to both sides so that
		/// "C:\outer" does not pass as inside "C:\out", while a path equal to the folder itself
		/// still passes.
		/// </summary>
		private static string GetEntryPath(string baseDir, string entryName)
		{
			string sep = Path.DirectorySeparatorChar.ToString();
			string root = Path.GetFullPath(baseDir);
			if (!root.EndsWith(sep)) root += sep;

			string full = Path.GetFullPath(Path.Combine(root, entryName));
			if (!(full + sep).StartsWith(root, StringComparison.OrdinalIgnoreCase))
				throw new Exception();

			return full;
		}
	}
}
