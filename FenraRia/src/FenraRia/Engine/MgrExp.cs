/*
 * Defines engine enums and a translator that turns the text playitems of a schedule into rendered
 * PNG image playitems. ScheduleTranslator copies the source schedule by saving it to a temporary
 * file and loading it into a new Schedule. It then rebuilds each playlist of the copy in source
 * order: non-text items are copied as they are, and each text item is read from its file, cleaned
 * by _text_pre_proess and drawn by _string_to_image. The drawn images go into the temp folder and
 * are added as image playitems, with transitions chosen by effect and speed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

#region FenraRia.Engine

namespace FenraRia.Engine
{
	public enum PlayitemType
	{
		Text,
		Video,
		Image,
		PPT,
		Internal,
		/// <summary>
		/// Internal is implicitly 4, so the explicit 5 keeps Unknown directly after it.
		/// </summary>
		Unknown = 5
	}

	public enum InternalPlayitemType
	{
		VideOff	// pos 0
	}

	public enum DisplayMode
	{
		Meet,	// pos 0
		Slice,	// pos 1
		Fill	// pos 2
	}
}

namespace FenraRia
{
	public enum DeviceType
	{
		CMP,
		NMP,
		HMP,
		XMP,
		Unknown
	}
}

#endregion

#region FenraRia.Translator

namespace FenraRia.Translator
{
	using System.Drawing;

	public class TextToImage
	{
		/// <summary>
		/// Returns the translated copy, or null if the temp folder is not writable or any later
		/// step throws; the source schedule is only read.
		/// </summary>
		public static Engine.Schedule ScheduleTranslator(Engine.Schedule source, DirectoryInfo temp)
		{
			if (!temp.Exists)
				temp.Create();
			if (!ZennoLix.Utility.File.IsWritableDir(temp))
				return null;				

			// Saving and reloading produces an independent Schedule, so later edits never touch
			// source.
			string tmp = System.IO.Path.GetTempFileName();
			source.SaveFile(tmp, -1);
			Engine.Schedule schedule = new Engine.Schedule();
			schedule.LoadFile(tmp);
			File.Delete(tmp);

			try
			{
                // Each child whose first playitem is text gets its region's backcolor set as
                // #AARRGGBB, for example opaque red gives "#FFFF0000".
                foreach (Engine.TimeSlot timeslot in schedule.TimeslotPool.TimeslotList)
                    foreach (Engine.TimeslotChild child in timeslot.ChildsCopy)
                        if (child.Playlist.PlayitemsCopy.Count > 0 && child.Playlist.PlayitemsCopy[0].Type == Engine.PlayitemType.Text)
                        {
                            Color color = ((Engine.TextPlayitem)child.Playlist.PlayitemsCopy[0]).Background;
                            schedule.TimeslotPool.SelectTimeslot(timeslot.UUID).SelectChild(child.UUID).Region.SetMetaValue("backcolor", "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"));
                        }

				foreach (Engine.Playlist playlist in source.PlaylistPool.PlaylistsCopy)
				{
					// A scratch playlist receives the source items and is removed again at the end
					// of each iteration.
					Engine.Playlist newplaylist = schedule.PlaylistPool.NewPlaylist();
					foreach (Engine.Playitem playitem in playlist.PlayitemsCopy)
						newplaylist.AddPlayitem(playitem);
					// The copy's playlist with the same UUID is emptied and then refilled one item
					// at a time, keeping the source order.
					Engine.Playlist current = schedule.PlaylistPool.SelectPlaylist(playlist.UUID);
					current.RemoveAllPlayitem();

					foreach (Engine.Playitem playitem in playlist.PlayitemsCopy)
					{
						if (playitem.Type == Engine.PlayitemType.Text)
						{
							// search for a proper region by height for text
							Engine.Region text_height_region = null;
							// Picks the tallest region among every child, in any timeslot, that
							// plays this playlist; on equal heights the first one found wins.
							foreach (Engine.TimeSlot ts in source.TimeslotPool.TimeslotList)
								foreach (Engine.TimeslotChild tc in ts.ChildsCopy)
									if (playlist.UUID == tc.Playlist.UUID)
									{
										if (text_height_region == null)
											text_height_region = tc.Region;
										else
											if (text_height_region.Size.Height < tc.Region.Size.Height)
											text_height_region = tc.Region;
									}

							Engine.TextPlayitem textplayitem = (Engine.TextPlayitem)playitem;
							// A text item with no content or no region is skipped; because current
							// was emptied, it disappears from the copy.
							if (textplayitem.Content == null || text_height_region == null)
								continue;
							List<List<string>> image_pathes = new List<List<string>>();
							// With Crawl, the whole file becomes one joined line, so the text is
							// drawn as one horizontal strip.
							string[] input = _text_pre_proess(textplayitem.Content.FilePath, textplayitem.Effect == Engine.TextEffect.Crawl);
							int seq = 1;
							foreach (string i in input)
							{
								List<string> s_pathes = new List<string>();
								Bitmap[] bitmaps = _string_to_image(i, textplayitem.FontFamily,
									textplayitem.Foreground, textplayitem.Background, new System.Drawing.Rectangle(Point.Empty, text_height_region.Size), textplayitem.Effect == Engine.TextEffect.Crawl);
								foreach (Bitmap bitmap in bitmaps)
								{
									// seq keeps counting across lines, so "notice.txt" with UUID
									// starting "ab12" yields "notice.txt.ab12P00001.png", then
									// P00002, and so on.
									string path = System.IO.Path.Combine(temp.FullName, textplayitem.Content.FileName + "." + textplayitem.UUID.ToString().Substring(0, 4) + 
                                        (bitmaps.Length > 0 ? "P" + seq.ToString("00000") : string.Empty) + ".png");
									bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
									bitmap.Dispose();
									s_pathes.Add(path);
									seq++;
								}
								image_pathes.Add(s_pathes);
							}

							// Crawl pushes images in from the left, Scroll from the top, and any
							// other effect adds plain images with no transition set.
							switch (textplayitem.Effect)
							{
								case FenraRia.Engine.TextEffect.Crawl:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
											image.Transition.Type = Engine.TransitionType.PushLeft;
											// Speed maps to ParamInt: Fast 100, Slow 40, anything
											// else 70.
											switch (textplayitem.Speed)
											{
												case FenraRia.Engine.TextSpeed.Fast:
													image.Transition.ParamInt = 100;
													break;
												case FenraRia.Engine.TextSpeed.Slow:
													image.Transition.ParamInt = 40;
													break;
												case FenraRia.Engine.TextSpeed.Normal:
												default:
													image.Transition.ParamInt = 70;
													break;
											}
                                            // Duration is copied only when the text item has one,
                                            // otherwise the image keeps its default.
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
								case FenraRia.Engine.TextEffect.Scroll:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
											image.Transition.Type = Engine.TransitionType.PushTop;
											switch (textplayitem.Speed)
											{
												case FenraRia.Engine.TextSpeed.Fast:
													image.Transition.ParamInt = 100;
													break;
												case FenraRia.Engine.TextSpeed.Slow:
													image.Transition.ParamInt = 40;
													break;
												case FenraRia.Engine.TextSpeed.Normal:
												default:
													image.Transition.ParamInt = 70;
													break;
											}
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
								case FenraRia.Engine.TextEffect.None:
								default:
									foreach (List<string> pathes in image_pathes)
									{
										foreach (string path in pathes)
										{
											Engine.ImagePlayitem image = (Engine.ImagePlayitem)current.AddPlayitem(path);
                                            if (textplayitem.Duration != Engine.TextPlayitem.NullDuration)
                                                image.Duration = textplayitem.Duration;
										}
									}
									break;
							}
						}
						else
							current.AddPlayitem(playitem);
					}
					schedule.PlaylistPool.RemovePlaylist(newplaylist);
				}
				
				return schedule;
			}
			catch
			{
				// Images already written to temp stay on disk when this path is taken.
				return null;
			}
		}

		/// <summary>
		/// Trims line ends, keeps leading indentation and collapses inner runs of spaces, so "  a
		/// b  " becomes "  a b"; an empty file gives an empty array.
		/// </summary>
		private static string[] _text_pre_proess(string path, bool single_line)
		{
			List<string> result = new List<string>();
			using (StreamReader sr = new StreamReader(path))
			{
				String line;
				// Read lines from the file until the end of 
				// the file is reached.
				while ((line = sr.ReadLine()) != null)
				{
                    line = line.TrimEnd();
					int i = 0;
					for ( ; i < line.Length && line[i] == ' '; ++i);
					line = line.Substring(0, i) + Regex.Replace(line.Substring(i), " +", " ");
					// In single-line mode, indentation is dropped too and every line is appended
					// to element 0 with a space between.
					if (single_line)
					{
                        line = line.TrimStart();
						if (result.Count == 0)
							result.Add(line);
						else
							result[0] = result[0] + " " + line;
					}
					else
						result.Add(line);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Splits input into as many bitmaps as needed, each holding the text that fits rec; on any
		/// failure, all bitmaps created so far are disposed and an empty array is returned.
		/// </summary>
		private static Bitmap[] _string_to_image(string input, FontFamily fontFamily, Color foreColor, Color backColor, Rectangle rec, bool trim_rec)
		{
			List<Bitmap> bm = new List<Bitmap>();
			try
			{
				while (input.Length > 0)
				{
					int _charactersFitted, _linesFilled;
					// Font size is two thirds of the region height, for example 60 pixels gives a
					// 40-point font.
					Font font = new Font(fontFamily, (float)(rec.Size.Height / 1.5));
					StringFormat format = new StringFormat();
					format.LineAlignment = StringAlignment.Center;
					string output = input;

					Size size = Size.Empty;
					using (Bitmap btmp = new Bitmap(rec.Width, rec.Height))
					using (Graphics gpc = Graphics.FromImage(btmp))
					{
						size = Size.Ceiling(gpc.MeasureString(output, font, rec.Size, format, out _charactersFitted, out _linesFilled));
						// If not even one character fits, the exception reaches the catch, which
						// disposes the bitmaps and returns an empty array.
						if (_charactersFitted == 0)
							throw new Exception();	// give up
						// A cut that lands on a space is kept as is; otherwise the cut falls back
						// to the last space, but only when the cut text ends in a Latin letter and
						// has a space after position 0.
						if (_charactersFitted < output.Length && output[_charactersFitted] == ' ')
							output = output.Substring(0, _charactersFitted);
						else if (_charactersFitted < output.Length)
						{
							// break one word
							output = output.Substring(0, _charactersFitted);
							if (output.LastIndexOf(' ') > 0 && Regex.IsMatch(output, @"^.*[a-zA-Z]$"))
								output = output.Substring(0, output.LastIndexOf(' '));
							size = Size.Ceiling(gpc.MeasureString(output, font));
						}
					}

					// With trim_rec, used for Crawl, the bitmap is sized to the measured text;
					// otherwise it fills the whole region.
					Bitmap bmp = new Bitmap(trim_rec ? size.Width : rec.Size.Width, trim_rec ? size.Height : rec.Size.Height);
					using (Graphics gp = Graphics.FromImage(bmp))
					{
						gp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
						gp.Clear(backColor);
						gp.DrawString(output, font, new SolidBrush(foreColor), trim_rec ? new Rectangle(Point.Empty, size) : rec, format);
						gp.Flush();
						// Only the drawn characters are removed, so a space at the cut point
						// becomes the first character of the next chunk.
						input = input.Substring(output.Length);
					}
					bm.Add(bmp);
				}
				return bm.ToArray();
			}
			catch
			{
				foreach (Bitmap bitmap in bm)
					bitmap.Dispose();
				return new List<Bitmap>().ToArray();
			}
		}
	}
}
#endregion
