/*
 * Converts PowerPoint presentations in a schedule into per-slide image files and replaces each PPT
 * playitem with image playitems, using one shared PowerPoint instance driven over COM.
 * IsPowerpointInstalled must succeed first, because it creates that instance for _output_to_image
 * and IsSupportExtensionPPTX. _output_to_image records each slide's duration, reuses existing
 * images when they are complete and newer than the presentation, and otherwise re-exports and
 * resizes them. ScheduleTranslator calls it for each presentation and rebuilds every playlist from
 * the recorded durations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows;

namespace ZennoLix.Panda.Translator
{
    class PowerpointIsNotInstalledException : Exception
    {
        public PowerpointIsNotInstalledException() { }
        public PowerpointIsNotInstalledException(string message) : base(message) { }
    }

    public class PowerpointTranscoder : ITranslator
    {
        /// <summary>
        /// Created by IsPowerpointInstalled and reused for every later export; it stays null when
        /// PowerPoint could not be started.
        /// </summary>
        private static ApplicationClass m_PowerpointInstanse = null;

        /// <summary>
        /// Probes once and caches the answer in c_IsPowerpointInstalled: it starts PowerPoint, adds
        /// a presentation without a window and closes it. Any exception marks PowerPoint as
        /// unavailable for every later call.
        /// </summary>
        public static bool IsPowerpointInstalled
        {
            get
            {
                if (c_IsPowerpointInstalled == null)
                {
                    try
                    {
                        m_PowerpointInstanse = new ApplicationClass();
                        var pptQ = m_PowerpointInstanse.Presentations.Add(Microsoft.Office.Core.MsoTriState.msoFalse);
                        pptQ.Close();

                        c_IsPowerpointInstalled = true;
                    }
                    catch
                    {
                        c_IsPowerpointInstalled = false;
                        m_PowerpointInstanse = null;
                    }
                }

                return c_IsPowerpointInstalled == true;
            }
        }

        /// <summary>
        /// Reads the version string of the shared instance; only 12.0 through 15.0 return true, and
        /// every other string, including 11.0, returns false.
        /// </summary>
        public static bool IsSupportExtensionPPTX
        {
            get
            {
                if (!IsPowerpointInstalled) return false;

                switch (m_PowerpointInstanse.Version)
                {
                    case "11.0":
                        return false;
                    case "12.0":
                    case "13.0":
                    case "14.0":
                    case "15.0":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static ImageFormat OutputImageFormat
        {
            get
            {
                return PowerpointTranscoder.c_OutputImageFormat;
            }
            // Reading OutputExtensionWithoutDot checks the new format and throws ArgumentException
            // for anything other than Jpeg, Bmp or Png, after the field has already been assigned.
            set
            {
                PowerpointTranscoder.c_OutputImageFormat = value;
                var output_ext_without_dot = PowerpointTranscoder.OutputExtensionWithoutDot;
            }
        }

        private static ImageFormat c_OutputImageFormat = ImageFormat.Jpeg;

        private static string OutputExtensionWithoutDot
        {
            get
            {
                string output_extension;
                if (PowerpointTranscoder.c_OutputImageFormat == ImageFormat.Jpeg)
                    output_extension = "jpg";
                else if (PowerpointTranscoder.c_OutputImageFormat == ImageFormat.Bmp)
                    output_extension = "bmp";
                else if (PowerpointTranscoder.c_OutputImageFormat == ImageFormat.Png)
                    output_extension = "png";
                else
                    throw new ArgumentException("PowerPoint transcoder: Invalid output format \"" + PowerpointTranscoder.c_OutputImageFormat.ToString() + "\"");
                return output_extension;
            }
        }

        public static int DefaultSlideDurationInSecond
        {
            get
            {
                return c_DefaultSlideDuration;
            }
            set
            {
                c_DefaultSlideDuration = value;
            }
        }

        private static int c_DefaultSlideDuration = 7;
        private static bool? c_IsPowerpointInstalled = null;

        /// <summary>
        /// Negative markers stored in place of a duration in seconds in the per-slide duration
        /// dictionaries.
        /// </summary>
        enum SlideDurationType
        {
            Hide = -1,
            AdvanceOnClick = -2
        }

        void ITranslator.Transtate(Task.Schedule orig, out Task.Schedule trans, TranslationArgu e)
        {
            trans = ScheduleTranslator(orig, Path.Combine(e.OutputDirectory.FullName, "ppt"));
        }

        public static List<int> OutputToImage(string pptPath, string outputFolder)
        {
            return _output_to_image(pptPath, outputFolder, new Dictionary<int, int>(), 720);
        }

        /// <summary>
        /// Fills duration_of_slides, keyed by 1-based slide index, then replaces each
        /// AdvanceOnClick marker with DefaultSlideDurationInSecond, while hidden slides keep -1.
        /// The loop reads keys 1..Count, which all exist when the dictionary is passed in empty.
        /// </summary>
        public static List<int> OutputToImage(string pptPath, string outputFolder, Dictionary<int, int> duration_of_slides)
        {
            List<int> hidden_slides = _output_to_image(pptPath, outputFolder, duration_of_slides, 720);
            for (int i = 1; i <= duration_of_slides.Count; i++)
            {
                if (duration_of_slides[i] == (int)SlideDurationType.AdvanceOnClick)
                    duration_of_slides[i] = PowerpointTranscoder.c_DefaultSlideDuration;
            }

            return hidden_slides;
        }

        /// <summary>
        /// Returns a rebuilt clone and only reads source; without PowerPoint it returns
        /// source.Clone() with no playitems changed.
        /// </summary>
        public static Task.Schedule ScheduleTranslator(Task.Schedule source, string temp_folder)
        {
            if (!IsPowerpointInstalled) return source.Clone();
            // Deleting the per-content subfolders forces every presentation found below to be
            // exported again rather than reused.
            if (Directory.Exists(temp_folder)) foreach (var sub_dir in new DirectoryInfo(temp_folder).GetDirectories())
                    sub_dir.Delete(true);

            Task.Schedule output = source.Clone();

            var ppt2slides = new Dictionary<string, Dictionary<int, int>>();

            foreach (var content in output.ContentInfo.GetAllContents())
            {
                var duration_of_slides = new Dictionary<int, int>();
                var ppt_path = content.Value.FilePath;
                // Any extension containing ppt qualifies, such as .ppt and .pptx. Images are
                // rendered into a folder named by the content key at the first layout's height,
                // and durations are stored by file name, so two contents with the same FileName
                // make Add throw.
                if (Path.GetExtension(ppt_path).ToLower().Contains("ppt"))
                {
                    PowerpointTranscoder._output_to_image(ppt_path, Path.Combine(temp_folder, content.Key), duration_of_slides, output.LayoutPool.Layouts[0].Size.Height);
                    ppt2slides.Add(content.Value.FileName, duration_of_slides);
                }
            }

            var playlists = output.PlaylistPool.PlaylistsCopy;

            // For each playlist, the current items are parked in a throwaway playlist and the
            // playlist is emptied. It is then refilled from the same-UUID playlist of source, and
            // the throwaway playlist is removed at the end.
            for (int i = 0; i < playlists.Count; i++)
            {
                var origPlaylist = playlists[i];
                var transPlaylist = source.PlaylistPool.SelectPlaylist(origPlaylist.UUID);
                var _tmp_playlist = output.PlaylistPool.NewPlaylist();
                foreach (var item in origPlaylist.PlayitemsCopy) _tmp_playlist.AddPlayitem(item);

                origPlaylist.RemoveAllPlayitem();

                // PPT playitems expand into one image playitem per slide that is not hidden; other
                // items are re-added as they are. Example: durations {1: 5, 2: -1, 3: -2} show
                // slide 1 for 5 seconds, skip slide 2, and give slide 3 the playitem's
                // SlideClickDuration.
                foreach (var origPlayitem in transPlaylist.PlayitemsCopy)
                {
                    if (origPlayitem.Type == PlayitemType.PPT)
                    {
                        Task.PPTPlayitem ppt_playitem = (Task.PPTPlayitem)origPlayitem;
                        var duration_of_slides = ppt2slides[ppt_playitem.Content.FileName];
                        foreach (var duration in duration_of_slides)
                        {
                            var slide_index = duration.Key;
                            var duration_in_second = duration.Value;
  
                            // slide has been hidden
                            if (duration_in_second == -1) continue;
                            string slide_image_filename = _get_slide_image_filename(ppt_playitem.Content.FilePath, slide_index, PowerpointTranscoder.c_OutputImageFormat);
                            string slide_image_path = Path.Combine(Path.Combine(temp_folder, ppt_playitem.Content.FileName), slide_image_filename);
                            Task.ImagePlayitem imagePlayitem = (Task.ImagePlayitem)origPlaylist.AddPlayitem(slide_image_path);
                            imagePlayitem.DisplayMode = ppt_playitem.DisplayMode;
                            // Zero counts as a timed duration, because only the negative markers
                            // are excluded.
                            if (duration_in_second > -1) imagePlayitem.Duration = duration_in_second;
                            else if (duration_in_second == (int)SlideDurationType.AdvanceOnClick) imagePlayitem.Duration = ppt_playitem.SlideClickDuration;
                        }
                    }
                    else origPlaylist.AddPlayitem(origPlayitem);
                }
                output.PlaylistPool.RemovePlaylist(_tmp_playlist);
            }
            return output;
        }

        public static string GetSlideImageFilename(string ppt_path, int slide_index)
        {
            return _get_slide_image_filename(ppt_path, slide_index, PowerpointTranscoder.c_OutputImageFormat);
        }

        /// <summary>
        /// Joins the presentation's file name, ".S", the slide index padded to five digits and the
        /// current output extension; for example, deck.pptx, slide 12 and Jpeg give
        /// deck.pptx.S00012.jpg.
        /// </summary>
        private static string _get_slide_image_filename(string ppt_path, int slide_index, ImageFormat format)
        {
            string ppt_filename = Path.GetFileName(ppt_path);
            return ppt_filename + ".S" + String.Format("{0:00000}", slide_index) + "." + PowerpointTranscoder.OutputExtensionWithoutDot;
        }

        /// <summary>
        /// Returns the indices of slides left without a fresh image, meaning hidden slides and
        /// slides whose export failed; when existing images are reused, nothing is rendered and the
        /// list is empty. duration_of_slides is filled on every call, so it must not already hold
        /// these slide indices.
        /// </summary>
        private static List<int> _output_to_image(string pptPath, string outputFolder, Dictionary<int, int> duration_of_slides, int height)
        {
            bool recreate = false;

            // check the Powerpoint is installed or not
            if (!PowerpointTranscoder.IsPowerpointInstalled)
                throw new PowerpointIsNotInstalledException();

            // check the existance of source ppt file
            if (!File.Exists(pptPath))
                throw new FileNotFoundException();

            // create output directory
            if (!Directory.Exists(outputFolder))
            {
                try
                {
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                {
                    throw;
                }

                // A newly created folder holds no images, so rendering is forced.
                recreate = true;
            }

            List<int> hidden_slides = new List<int>();
            Presentation ppt = null;
            try
            {
                // Opens the file read-only, not as untitled, and without a window; COM failures
                // surface as FileLoadException carrying the COM message.
                ppt = m_PowerpointInstanse.Presentations.Open(pptPath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new FileLoadException(ex.Message);
            }

            // intial slides' duration
            foreach (Slide slide in ppt.Slides)
            {
                // hidden_slides receives the slides whose Hidden flag is false, that is, the shown
                // ones. Each gets AdvanceTime truncated to whole seconds when it advances on time
                // (2.7 becomes 2), or else the AdvanceOnClick marker; hidden slides get the Hide
                // marker.
                int duration = -1;
                if (slide.SlideShowTransition.Hidden == Microsoft.Office.Core.MsoTriState.msoFalse)
                {
                    hidden_slides.Add(slide.SlideIndex);

                    if (slide.SlideShowTransition.AdvanceOnTime == Microsoft.Office.Core.MsoTriState.msoTrue)
                        duration = (int)slide.SlideShowTransition.AdvanceTime;
                    else
                        duration = (int)SlideDurationType.AdvanceOnClick;
                }
                else
                {
                    duration = (int)SlideDurationType.Hide;
                }

                duration_of_slides.Add(slide.SlideIndex, duration);
            }

            // Existing images are reused only if every shown slide already has its file; one
            // missing file forces a full re-render.
            if (!recreate)
            {
                foreach (int slide_index in hidden_slides)
                {
                    string slide_image_filename = _get_slide_image_filename(pptPath, slide_index, PowerpointTranscoder.c_OutputImageFormat);
                    string slide_image_filepath = Path.Combine(outputFolder, slide_image_filename);
                    if (!File.Exists(slide_image_filepath))
                    {
                        // not exist, so need to recreate
                        recreate = true;
                        break;
                    }
                }
            }

            // Adding or deleting images updates the folder's write time, so a presentation saved
            // after the last render is newer than the folder and forces a re-render.
            if (!recreate && File.GetLastWriteTimeUtc(pptPath) > Directory.GetLastWriteTimeUtc(outputFolder))
            {
                // ppt file is modified after images was generated, so need to recreate images
                recreate = true;
            }

            List<int> bad_slides = new List<int>();

            if (recreate == true)
            {
                // remove old images
                try
                {
                    // Clearing the folder drops images left from earlier renders, including those
                    // of slides since removed or hidden.
                    if (Directory.GetFiles(outputFolder).Length > 0)
                    {
                        Directory.Delete(outputFolder, true);
                        Directory.CreateDirectory(outputFolder);
                    }

                    // render slides
                    foreach (Slide slide in ppt.Slides)
                    {
                        // skip hidden slides
                        if (slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoFalse)
                        {
                            // Hidden slides get no image and are reported in the returned list.
                            bad_slides.Add(slide.SlideIndex);
                            continue;
                        }

                        // A failure on one slide is recorded in bad_slides, and the loop moves on
                        // to the next slide.
                        try
                        {
                            string slideImageFilepath = Path.Combine(outputFolder, _get_slide_image_filename(pptPath, slide.SlideIndex, PowerpointTranscoder.c_OutputImageFormat));

                            // Exports each slide at 1620 pixels tall, keeping the slide's aspect,
                            // then scales it down to the requested height. Example: a
                            // 960x540-point slide with height 720 gives zoomRate 3, an export of
                            // 2880x1620, ratio 0.444 and a final 1280x720 image. Heights of 1620
                            // or more skip resizing, and zero or negative heights fall back to
                            // 720.
                            int preview_width = 1620;
                            if (height <= 0) height = 720;

                            double zoomRate = (double)preview_width / ppt.PageSetup.SlideHeight;
                            // image_height / image_width
                            double ratio = (double)height / preview_width;
                            slide.Export(slideImageFilepath, PowerpointTranscoder.OutputExtensionWithoutDot,
                                (int)(ppt.PageSetup.SlideWidth * zoomRate), (int)(ppt.PageSetup.SlideHeight * zoomRate));

                            if (preview_width > height)
                            {
                                // create resized image
                                Image srcImage = Image.FromFile(slideImageFilepath);
                                using (Bitmap dstImage = new Bitmap((int)(srcImage.Width * ratio), (int)(srcImage.Height * ratio)))
                                {
                                    using (Graphics dstGraphics = Graphics.FromImage(dstImage))
                                    {
                                        dstGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                        dstGraphics.DrawImage(srcImage, 0, 0, dstImage.Width, dstImage.Height);
                                        // The source must be disposed before Save, because
                                        // Image.FromFile keeps the file open and saving over the
                                        // same path would otherwise fail.
                                        srcImage.Dispose(); // release file handle
                                    }

                                    // save resized image
                                    dstImage.Save(slideImageFilepath, PowerpointTranscoder.c_OutputImageFormat);
                                }
                            }

                        }
                        catch
                        {
                            bad_slides.Add(slide.SlideIndex);
                        }
                    }
                }
                catch
                {
                    // Errors outside the per-slide catch, such as failing to clear the folder,
                    // close the presentation before propagating.
                    ppt.Close();
                    throw;
                }
            }

            ppt.Close();

            return bad_slides;
        }
    }
}
