/*
 * Translates a schedule into a copy whose image playitems are resized to the region they play in,
 * optionally converting them to an allowed format. Transtate picks the format filter and a temp
 * folder under the output directory, then hands off to ScheduleTranslator. ScheduleTranslator
 * clones the schedule, rebuilds each timeslot child's playlist from the source schedule, and calls
 * _shrink_image for every image item. Shrunk files are written to the temp folder and replace the
 * original items; items that need no change, or cannot be processed, are kept as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZennoLix.Panda.Task;
using System.Drawing.Imaging;
using System.Globalization;

namespace ZennoLix.Panda.Translator
{
    public class ImageShrink : ITranslator
    {
        void ITranslator.Transtate(Task.Schedule orig, out Task.Schedule trans, TranslationArgu e)
        {
            // Defaults to JPEG output; a string first argument replaces it with a
            // semicolon-separated filter such as "*.png;*.jpg".
            string final_ext = "*.jpeg";
            if (e.Arguments.Length > 0 && e.Arguments[0] is string)
            {
                final_ext = e.Arguments[0] as string;
            }
            trans = ScheduleTranslator(orig, System.IO.Path.Combine(e.OutputDirectory.FullName, "s"), final_ext);
        }

        public static Schedule ScheduleTranslator(Schedule source, string temp_folder, string format_extension_filter)
        {
            Dictionary<ImageFormat, string> format_map = new Dictionary<ImageFormat, string>();
            // Only "*.jpg", "*.jpeg" and "*.png" are recognised, case-insensitively, and other
            // entries are ignored. The first JPEG entry fixes the extension used for JPEG output,
            // so "*.jpeg;*.jpg" maps JPEG to ".jpeg". An empty map means no format conversion.
            string[] exts = format_extension_filter.ToLowerInvariant().Split(';');
            foreach (string ext in exts)
            {
                switch (ext)
                {
                    case "*.jpg":
                    case "*.jpeg":
                        {
                            ImageFormat fmt = ImageFormat.Jpeg;
                            if (!format_map.ContainsKey(fmt))
                            {
                                format_map.Add(fmt, ext.TrimStart('*'));
                            }
                            break;
                        }
                    case "*.png":
                        {
                            ImageFormat fmt = ImageFormat.Png;
                            if (!format_map.ContainsKey(fmt))
                            {
                                format_map.Add(fmt, ext.TrimStart('*'));
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // Only the subdirectories of an existing temp folder are removed; files directly in it
            // stay and may be overwritten later.
            if (System.IO.Directory.Exists(temp_folder))
            {
                foreach (System.IO.DirectoryInfo child in new System.IO.DirectoryInfo(temp_folder).GetDirectories())
                {
                    child.Delete(true);
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(temp_folder);
            }

            // Work is done on a clone, so the source schedule stays untouched and remains the
            // reference the items are rebuilt from.
            Schedule trans = source.Clone();
            {
                List<string> known = new List<string>();
                foreach (TimeSlot ts in trans.TimeslotPool.TimeslotList)
                {
                    foreach (TimeslotChild tc in ts.ChildsCopy)
                    {
                        //1. get a temp playlist for editting.
                        Playlist dest_playlist = trans.PlaylistPool.NewPlaylist();
                        // The child's current items are copied into a fresh pool playlist before
                        // the child's playlist is cleared, and that holding playlist is removed
                        // from the pool at the end of each child.
                        foreach (Playitem pi in tc.Playlist.PlayitemsCopy)//from child
                        {
                            dest_playlist.AddPlayitem(pi);
                        }
                        tc.Playlist.RemoveAllPlayitem();

                        //2. build playlist from source and shrinking images
                        foreach (Playitem item in source.PlaylistPool.SelectPlaylist(tc.Playlist.UUID).PlayitemsCopy)//from source
                        {
                            // Items come from the source schedule's playlist with the same UUID,
                            // and anything other than an ImagePlayitem is re-added unchanged.
                            ImagePlayitem saved_item = item as ImagePlayitem;
                            if (null == saved_item)
                            {
                                tc.Playlist.AddPlayitem(item);
                                continue;
                            }

                            // The shrunk name inserts the region size before the extension, so
                            // "photo.jpg" in a 1920x1080 region becomes "photo.1920x1080.jpg" in
                            // the temp folder.
                            string shrunk_image_file = System.IO.Path.Combine(temp_folder, System.IO.Path.GetFileNameWithoutExtension(saved_item.Content.FileName) + "." + tc.Region.Size.Width.ToString(CultureInfo.InvariantCulture) + "x" + tc.Region.Size.Height.ToString(CultureInfo.InvariantCulture) + System.IO.Path.GetExtension(saved_item.Content.FileName));

                            // _shrink_image may rename the path through ref by adding a mode
                            // marker or a new extension. known records the final name, so the item
                            // added below refers to the file actually written.
                            if (!known.Contains(shrunk_image_file) && _shrink_image(saved_item.Content.FilePath, ref shrunk_image_file, tc.Region.Size, saved_item.DisplayMode, format_map))
                            {
                                known.Add(shrunk_image_file);
                            }

                            // When shrinking was not needed or did not produce a file, the
                            // original item is kept.
                            if (!known.Contains(shrunk_image_file))
                            {
                                tc.Playlist.AddPlayitem(item);
                                continue;
                            }

                            // The new item copies display mode, duration and transition from the
                            // original, so only the file changes.
                            ImagePlayitem playitem = tc.Playlist.AddPlayitem(shrunk_image_file) as ImagePlayitem;
                            playitem.DisplayMode = saved_item.DisplayMode;
                            playitem.Duration = saved_item.Duration;
                            playitem.Transition.Type = saved_item.Transition.Type;
                            playitem.Transition.ParamInt = saved_item.Transition.ParamInt;
                        }
                        trans.PlaylistPool.RemovePlaylist(dest_playlist);
                    }
                }

                return trans;
            }
        }

        /// <summary>
        /// Returns true only after writing a new file to dest. It returns false when the source is
        /// missing, when the region size is empty, or when the image already has an allowed format
        /// and is small enough for its display mode.
        /// </summary>
        private static bool _shrink_image(string src, ref string dest, System.Drawing.Size size, Task.DisplayMode mode, Dictionary<ImageFormat, string> format_map)
        {
            if (!System.IO.File.Exists(src))
            {
                return false;
            }

            if (size.IsEmpty)
            {
                return false;
            }

            using (System.Drawing.Image img = System.Drawing.Image.FromFile(src))
            {
                // A format change is needed when the image's raw format matches none of the
                // allowed formats; with an empty map, every image counts as needing one.
                bool format_change = true;
                foreach (ImageFormat fmt in format_map.Keys)
                {
                    if (img.RawFormat.Guid == fmt.Guid)
                    {
                        format_change = false;
                        break;
                    }
                }

                bool file_changed = false;
                // A ratio above 1 means the image is larger than the region in that dimension, and
                // each mode below tolerates about ten percent extra before resizing.
                double ratio_width = (double)img.Width / (double)size.Width;
                double ratio_height = (double)img.Height / (double)size.Height;
                System.Drawing.Rectangle recSrc = new System.Drawing.Rectangle(0, 0, img.Width, img.Height);
                System.Drawing.Rectangle recDst = new System.Drawing.Rectangle(0, 0, size.Width, size.Height);

                switch (mode)
                {
                    case Task.DisplayMode.Fill:
                        // Fill stretches the whole image to the region and is triggered when the
                        // two ratios sum above 2.1. A 3840x2160 image in a 1920x1080 region gives
                        // 2 + 2 = 4, so the file gets a ".F" marker.
                        if (!(ratio_width + ratio_height <= 2.1))
                        {
                            file_changed = true;
                            dest = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dest), System.IO.Path.GetFileNameWithoutExtension(dest) + ".F" + System.IO.Path.GetExtension(dest));
                        }
                        break;
                    case Task.DisplayMode.Meet:
                        // Meet fits the whole image inside the region and centres it along the
                        // slack axis. For 4000x2000 in 1920x1080, ratio_width 2.083 exceeds
                        // ratio_height 1.852, so the drawn height is 2000 / 2.083 = 960 at y =
                        // (1080 - 960) / 2 = 60.
                        if (!(ratio_width <= 1.1 && ratio_height <= 1.1))
                        {
                            file_changed = true;
                            dest = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dest), System.IO.Path.GetFileNameWithoutExtension(dest) + ".M" + System.IO.Path.GetExtension(dest));

                            if (ratio_width > ratio_height)
                            {
                                recDst = new System.Drawing.Rectangle(0, (int)((size.Height - img.Height / ratio_width) / 2), size.Width, (int)(img.Height / ratio_width));
                            }
                            else
                            {
                                recDst = new System.Drawing.Rectangle((int)((size.Width - img.Width / ratio_height) / 2), 0, (int)(img.Width / ratio_height), size.Height);
                            }
                        }
                        break;
                    case DisplayMode.Slice:
                        // Slice fills the region and crops the centre of the source; it is
                        // triggered when the pixel area exceeds the region's by more than ten
                        // percent. For 4000x2000 in 1920x1080, the kept source width is 1920 x
                        // 1.852 ≈ 3555, starting at x ≈ 222.
                        if (!((double)img.Width * (double)img.Height / size.Width / size.Height <= 1.1))
                        {
                            file_changed = true;
                            dest = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dest), System.IO.Path.GetFileNameWithoutExtension(dest) + ".S" + System.IO.Path.GetExtension(dest));

                            if (ratio_width > ratio_height)
                            {
                                recSrc = new System.Drawing.Rectangle((int)((img.Width - size.Width * ratio_height) / 2), 0, (int)(size.Width * ratio_height), img.Height);
                            }
                            else
                            {
                                recSrc = new System.Drawing.Rectangle(0, (int)((img.Height - size.Height * ratio_width) / 2), img.Width, (int)(size.Height * ratio_width));
                            }
                        }
                        break;
                }

                // Other modes leave file_changed false, so for them only a format change can cause
                // a write.
                if (!format_change && !file_changed)
                {
                    return false;
                }
                // Any earlier file at the marked name is removed before saving.
                System.IO.File.Delete(dest);

                ImageFormat new_format = img.RawFormat;
                // The target format is the first entry the map enumerates, and dest takes that
                // entry's extension in place of its own.
                if (format_change && format_map.Count > 0)
                {
                    foreach (KeyValuePair<ImageFormat, string> pair in format_map)
                    {
                        new_format = pair.Key;
                        dest = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dest), System.IO.Path.GetFileNameWithoutExtension(dest) + pair.Value);
                        break;
                    }
                }

                // The output bitmap always has the full region size, so even a format-only change
                // rescales the image to the region. With Meet, pixels outside recDst keep the
                // bitmap's initial contents.
                using (System.Drawing.Bitmap new_image = new System.Drawing.Bitmap(size.Width, size.Height))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(new_image))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, recDst, recSrc, System.Drawing.GraphicsUnit.Pixel);
                    }
                    new_image.Save(dest, new_format);
                }

                return true;
            }
        }
    }
}
