/*
 * Turns the text items of a schedule into items a player device can show. Each text item becomes
 * either one widget item that carries the text and ticker settings, or a series of PNG frames
 * rendered from the text file. Ticker motion is expressed as frame transitions or as position
 * animations, depending on the device family. Transtate reads the mode and widget id from its
 * arguments and hands off to ScheduleTranslator, which rebuilds every playlist in order and
 * renders frames through _strings_to_image. Drawing happens at g_Ratio times the region size, and
 * _downscale_bmp shrinks each frame before TextImageList writes it as a numbered file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using ZennoLix.Panda.Task;
using ZennoLix.Panda.Configuration;
using ZennoLix.Utility;

namespace ZennoLix.Panda.Translator
{
  /// <summary>
  /// Translator whose static helpers share no state across calls; the frame cache and the
  /// carried-over canvas live only inside a single call.
  /// </summary>
  public class TextToImage : ITranslator
  {
    /// <summary>
    /// Supersampling factor: frames are drawn at twice the region size and shrunk by the same
    /// factor before saving, so region sizes of 100x50 are drawn at 200x100.
    /// </summary>
    const int g_Ratio = 2;
    /// <summary>
    /// Visible characters per unit of region width-to-height ratio, used to estimate how much text
    /// fits across a widget crawl.
    /// </summary>
    const double g_RatioWordCount = 5;
    const double g_FastCrawlCharactersPerSecond = 8;
    const double g_NormalCrawlCharactersPerSecond = 6;
    const double g_SlowCrawlCharactersPerSecond = 4;
    /// <summary>
    /// Serves both as the widget "interval" value for flipping and scrolling, and as the fallback
    /// duration of a still frame that has no duration of its own.
    /// </summary>
    const int g_TickerFlipInterval = 7;

    #region ITranslator> <subscriber notification>
    /// <summary>
    /// Leaves trans as a plain clone unless the arguments hold both a TextConvent and a
    /// WidgetProfile; the search stops at the first point where both have been seen. The translated
    /// result can be null if ScheduleTranslator fails, and frames go under a "txt" folder of the
    /// output directory.
    /// </summary>
    void ITranslator.Transtate(Schedule orig, out Schedule trans, TranslationArgu e)
    {
      trans = orig.Clone();
      TextConvent? convent = null;
      Guid? widgetID = null;
      foreach (var arg in e.Arguments)
      {
        // Exact type comparison, so subclasses of WidgetProfile are not picked up.
        if (arg.GetType() == typeof(TextConvent))
          convent = (TextConvent)arg;
        else if (arg.GetType() == typeof(WidgetProfile))
          widgetID = ((WidgetProfile)arg).Ticker.Id;
        if (convent.HasValue && widgetID.HasValue)
        {
          trans = ScheduleTranslator(orig, e.Family, new DirectoryInfo(
            System.IO.Path.Combine(e.OutputDirectory.FullName, "txt")), widgetID.Value, convent.Value);
          return;
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns a translated clone of source, or null when temp cannot be written or any step
    /// throws. The kvt cache maps a rendering key to its frame files, so identical text items
    /// render only once per call.
    /// </summary>
    public static Schedule ScheduleTranslator(
      Schedule source, DeviceHardwareFamily family, DirectoryInfo temp, Guid id, TextConvent convent)
    {
      if (!temp.Exists)
        temp.Create();
      if (!ZennoLix.Utility.File.IsWritableDir(temp))
        return null;
      var target = source.Clone();
      var kvt = new Dictionary<string, string[]>();
      try
      {
        #region pass background color
        // A region only gets "backcolor" when its playlist's first item is text, and the colour is
        // taken from that first item alone, written as #AARRGGBB; for example, opaque red becomes
        // #FFFF0000.
        foreach (var ts in target.TimeslotPool.TimeslotList)
          foreach (var ch in ts.ChildsCopy)
            if (ch.Playlist.PlayitemsCopy.Count > 0 && 
              ch.Playlist.PlayitemsCopy[0].Type == PlayitemType.Text)
            {
              var color = ((TextPlayitem)ch.Playlist.PlayitemsCopy[0]).Background;
              target.TimeslotPool.SelectTimeslot(ts.UUID).SelectChild(ch.UUID).Region.SetMetaValue(
              "backcolor", "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"));
            }
        #endregion
        foreach (var old_pl in source.PlaylistPool.PlaylistsCopy)
        {
          #region exchange old and new playlist
          // The old items are parked in a new temporary playlist while the matching target
          // playlist is emptied and refilled; that temporary playlist is removed again once this
          // playlist is done.
          var new_pl = target.PlaylistPool.NewPlaylist();
          foreach (var old_pi in old_pl.PlayitemsCopy)
            new_pl.AddPlayitem(old_pi);
          var pl = target.PlaylistPool.SelectPlaylist(old_pl.UUID);
          pl.RemoveAllPlayitem();
          #endregion

          // Iterates the source's items so the rebuilt playlist keeps the original order, with
          // each text item replaced in place by its output.
          foreach (Playitem pi0 in old_pl.PlayitemsCopy)
          {
            if (pi0.Type != PlayitemType.Text)
            {
              pl.AddPlayitem(pi0);
              continue;
            }
            ZennoLix.Panda.Task.Region region = null;
            #region (a) <select largest region pointed by the playlist, widget>
            // When several regions play this playlist, the tallest wins and ties keep the first
            // found; text is sized to that region, so shorter regions show the same frames.
            foreach (var ts in source.TimeslotPool.TimeslotList)
              foreach (var ch in ts.ChildsCopy)
                if (old_pl.UUID == ch.Playlist.UUID)
                  if (region == null)
                    region = ch.Region;
                  else if (region.Size.Height < ch.Region.Size.Height)
                    region = ch.Region;
            #endregion
            var pi = (TextPlayitem)pi0;
            var data = pi.Content;
            // A playlist that no region plays has no size to render at, and its text is dropped.
            if (data == null || region == null)
              continue;
            // Crawl text is joined into a single line and other effects keep one entry per file
            // line, including empty ones.
            var lines = _text_pre_proess(data.FilePath, pi.Effect == TextEffect.Crawl);
            #region widget
            if (convent == TextConvent.Widget)
            {
              // Widget mode joins the lines with "\n" into the "lines" value and renders no
              // images.
              var sb = new StringBuilder();
              foreach (var line in lines)
              {
                if (sb.Length > 0)
                  sb.Append("\n");
                sb.Append(line);
              }
              var wgt_pi = pl.AddPlayitem(PlayitemType.Internal);
              ((InternalPlayitem)wgt_pi).InternalPlayitemType = InternalPlayitemType.Widget;
              ((InternalPlayitem)wgt_pi).TypeId = id;
              wgt_pi.Duration = pi.Duration;
              wgt_pi.SetMetaValue("lines", sb.ToString());
              switch (pi.Effect)
              {
                case TextEffect.None:
                  wgt_pi.SetMetaValue("interval", g_TickerFlipInterval.ToString());
                  wgt_pi.SetMetaValue("direction", "caption");
                  break;
                case TextEffect.Crawl:
                  #region (a) <crawling speed>
                  double characters_of_second;
                  switch (pi.Speed)
                  {
                    default:
                    case TextSpeed.Normal: characters_of_second = g_NormalCrawlCharactersPerSecond; break;
                    case TextSpeed.Fast: characters_of_second = g_FastCrawlCharactersPerSecond; break;
                    case TextSpeed.Slow: characters_of_second = g_SlowCrawlCharactersPerSecond; break;
                  }
                  #endregion
                  #region (b) <total crawling length>
                  // The scroll time covers the text plus roughly one screen of it. For a 800x100
                  // region the ratio is 8, giving 40 visible characters; a 200-character line
                  // gives a total of 240, so at normal speed the interval is 240 / 6 = 40. An
                  // empty text file leaves lines without entries, so lines[0] throws and the whole
                  // translation returns null.
                  var ratio = (double)region.Size.Width / region.Size.Height;
                  var display_count = ratio * g_RatioWordCount;
                  var total = lines[0].Length + display_count;
                  int interval = (int)(total / characters_of_second);
                  wgt_pi.SetMetaValue("interval", interval.ToString());
                  #endregion
                  wgt_pi.SetMetaValue("direction", "scrollleft");
                  break;
                case TextEffect.Scroll:
                  wgt_pi.SetMetaValue("direction", "up");
                  wgt_pi.SetMetaValue("interval", g_TickerFlipInterval.ToString());
                  break;
              }
              wgt_pi.SetMetaValue("color", ColorTranslator.ToHtml(pi.Background));
              wgt_pi.SetMetaValue("foreColor", ColorTranslator.ToHtml(pi.Foreground));
              continue;
            }
            #endregion
            #region image (a) <key to determine which is a different image>
            // Items that share content, font, colours, region size and effect reuse the same
            // rendered frames instead of rendering them again. Every render after the first puts
            // its number in the file names, so the same file in other fonts or colours keeps its own.
            var key = data.UUID.ToString() + pi.FontFamily.ToString() + pi.Foreground.ToArgb() +
              pi.Background.ToArgb() + region.Size.Width.ToString() + region.Size.Height.ToString() + pi.Effect;
            // The file-name suffix is the cache size before insertion. The first render of a file
            // gets a name such as "news.txt.800x100.C.", and the third distinct render of it gets
            // "news.txt.800x100.C.2.".
            if (!kvt.ContainsKey(key))
                kvt.Add(key, _strings_to_image(lines, pi.FontFamily, pi.Foreground, pi.Background, new Rectangle(Point.Empty, region.Size), pi.Effect, family, 
                  System.IO.Path.Combine(temp.FullName, data.FileName + "." + region.Size.Width.ToString() + "x" + region.Size.Height.ToString() + "." + _get_effect_abbr(pi.Effect) + "." + (kvt.Count > 0 ? kvt.Count.ToString() + "." : ""))));
            // A frame list left empty after a failed render adds no items, and the text item then
            // simply disappears.
            var files = new List<string>(kvt[key]);
            #endregion
            // Devices of this family move through frames with push transitions, so each frame
            // becomes its own image item, with ParamInt set from the speed.
            if (family == DeviceHardwareFamily.SMP862X)
            #region SMP862X
            #region implement and command Ticker as an image animation
            switch (pi.Effect)
            {
              case TextEffect.Crawl:
                foreach (var f in files)
                {
                  var npi = (ImagePlayitem)pl.AddPlayitem(f);
                  npi.Transition.Type = TransitionType.PushLeft;
                  switch (pi.Speed)
                  {
                    case TextSpeed.Fast: npi.Transition.ParamInt = 100; break;
                    default:
                    case TextSpeed.Normal: npi.Transition.ParamInt = 70; break;
                    case TextSpeed.Slow: npi.Transition.ParamInt = 40; break;
                  }
                  if (pi.Duration != Playitem.NullDuration)
                    npi.Duration = pi.Duration;
                }
                break;
              case TextEffect.Scroll:
                foreach (var f in files)
                {
                  var npi = (ImagePlayitem)pl.AddPlayitem(f);
                  npi.Transition.Type = TransitionType.PushTop;
                  switch (pi.Speed)
                  {
                    case TextSpeed.Fast: npi.Transition.ParamInt = 100; break;
                    default:
                    case TextSpeed.Normal: npi.Transition.ParamInt = 70; break;
                    case TextSpeed.Slow: npi.Transition.ParamInt = 40; break;
                  }
                  if (pi.Duration != Playitem.NullDuration)
                    npi.Duration = pi.Duration;
                }
                break;
              default:
                foreach (var f in files)
                {
                  var npi = (ImagePlayitem)pl.AddPlayitem(f);
                  if (pi.Duration != Playitem.NullDuration)
                    npi.Duration = pi.Duration;
                }
                break;
            }
            #endregion
            #endregion
            else if (family == DeviceHardwareFamily.SMP863X || family == DeviceHardwareFamily.SMP864X
              || family == DeviceHardwareFamily.AML8726M3)
            #region implement and command Ticker as an image animation
            {
              #region acquire animation speed
              // Here interval is the number of pixels moved per duration unit, and it is used only
              // for Crawl and Scroll; None never reaches the division below, so 0 is harmless
              // there.
              int interval = 0;
              if (pi.Effect == TextEffect.Crawl)
                switch (pi.Speed)
                {
                  default:
                  case TextSpeed.Normal: interval = 80; break;
                  case TextSpeed.Fast: interval = 110; break;
                  case TextSpeed.Slow: interval = 50; break;
                }
              else if (pi.Effect == TextEffect.Scroll)
                switch (pi.Speed)
                {
                  default:
                  case TextSpeed.Normal: interval = 35; break;
                  case TextSpeed.Fast: interval = 50; break;
                  case TextSpeed.Slow: interval = 20; break;
                }
              #endregion
              foreach (var f in files)
              {
                var npi = pl.AddPlayitem(f) as ImagePlayitem;
                // A failed cast stops adding the rest of this item's frames instead of skipping
                // only the current one.
                if (npi == null)
                  break;
                var anipi = npi as IAnimation;
                if (anipi == null)
                  break;
                using (var img = Image.FromFile(f))
                  switch (pi.Effect)
                  {
                    case TextEffect.Crawl:
                    case TextEffect.Scroll:
                      // Crawl frames are downscaled to twice the region width, so a 400-wide
                      // region at normal speed gives len = (800 - 400) / 80 = 5. Moving Left from
                      // 0 to -400 slides the right half of the frame into view, and the next frame
                      // starts with that same content on its left.
                      var len = 0;
                      if (pi.Effect == TextEffect.Crawl)
                        len = (img.Width - region.Size.Width) / interval;
                      else if (pi.Effect == TextEffect.Scroll)
                        len = (img.Height - region.Size.Height) / interval;
                      // The item's own duration only wins when it is longer than the animation, so
                      // the slide is never cut short.
                      var hasDuration = pi.Duration != Playitem.NullDuration && pi.Duration > len;
                      npi.Duration = hasDuration ? pi.Duration : len;
                      if (pi.Effect == TextEffect.Crawl)
                        anipi.Animation.Attribute = AnimationAttribute.Left;
                      else if (pi.Effect == TextEffect.Scroll)
                        anipi.Animation.Attribute = AnimationAttribute.Top;
                      anipi.Animation.FromPosition = 0;
                      if (pi.Effect == TextEffect.Crawl)
                        anipi.Animation.ToPosition = region.Size.Width - img.Width;
                      else if (pi.Effect == TextEffect.Scroll)
                        anipi.Animation.ToPosition = region.Size.Height - img.Height;
                      anipi.Animation.StartTime = 0;
                      anipi.Animation.Duration = len;
                      break;
                    case TextEffect.None:
                      // Still frames use the item's duration, or g_TickerFlipInterval when it has
                      // none.
                      npi.Duration = pi.Duration == Playitem.NullDuration ? g_TickerFlipInterval : pi.Duration;
                      break;
                  }
              }
            }
            #endregion
          }
          // Drops the temporary playlist that held the original items during the rebuild.
          target.PlaylistPool.RemovePlaylist(new_pl);
        }

        return target;
      }
      catch
      {
        return null;
      }
    }
    /// <summary>
    /// Draws the lines into frames at g_Ratio times rec, saves each downscaled frame as a PNG named
    /// from saveName, and returns the paths in order. Any exception, including a line where no
    /// character fits, gives an empty array. bmp carries a two-page canvas from one frame to the
    /// next.
    /// </summary>
    static string[] _strings_to_image(
      string[] lines, FontFamily fontFamily, Color foreColor, Color backColor, Rectangle rec, 
      TextEffect effect, DeviceHardwareFamily family, string saveName)
    {
      var rectangle = rec;
      rectangle = new Rectangle(rec.X * g_Ratio, rec.Y * g_Ratio, rec.Width * g_Ratio, rec.Height * g_Ratio);

      try
      {
        var list = new TextImageList(saveName);
        // Font size is chosen so that text fills the doubled height; the format centres text
        // vertically and aligns it to the left.
        var font = new Font(fontFamily, _determine_font_size(fontFamily, rectangle.Size.Height));
        var format = new StringFormat();
        format.LineAlignment = StringAlignment.Center;
        format.Alignment = StringAlignment.Near;
        Bitmap bmp = null;
        foreach (var full_line in lines)
        {
          var line = full_line;
          switch (effect)
          {
            case TextEffect.Crawl:
              // The measured pixel width of the whole line sets how many slices are made, each at
              // most one rectangle wide.
              var width = rectangle.Size.Width;
              using (var img = new Bitmap(1, 1))
              using (var gfx = Graphics.FromImage(img))
                width = (int)Math.Ceiling(gfx.MeasureString(line, font).Width);
              for (int i = 0; i < width; )
              {
                // Drawing the full line at x = -i places the part starting at pixel i at the
                // slice's left edge. For example, a 1900-wide line in an 800-wide rectangle gives
                // slices of 800, 800 and 300.
                using (var slice = new Bitmap(width - i > rectangle.Width ? rectangle.Width : width - i, rectangle.Height))
                {
                  using (var gfx = Graphics.FromImage(slice))
                  {
                    gfx.TextRenderingHint = TextRenderingHint.AntiAlias;
                    gfx.Clear(backColor);
                    gfx.DrawString(line, font, new SolidBrush(foreColor),
                      new Rectangle(-i, 0, width, slice.Height), format);
                    gfx.Flush();
                  }
                  i += slice.Width;
                  switch (family)
                  {
                    case DeviceHardwareFamily.SMP862X:
                      list.SaveBitmap(_downscale_bmp(slice));

                      // After the last slice, g_Ratio - 1 blank frames are appended, so the push
                      // transition ends on an empty screen.
                      if (i >= width)
                        for (int j = 0; j < g_Ratio - 1; j++)
                          using (var tmp = new Bitmap(rectangle.Width, rectangle.Height))
                          {
                            using (var gfx = Graphics.FromImage(tmp))
                              gfx.Clear(backColor);
                            list.SaveBitmap(_downscale_bmp(tmp));
                          }
                      break;
                    case DeviceHardwareFamily.SMP863X:
                    case DeviceHardwareFamily.SMP864X:
                    case DeviceHardwareFamily.AML8726M3:
                      // A line shorter than the screen becomes one frame: a blank screen, the
                      // text, then another blank screen, so its animation moves the text in from
                      // the right and out again.
                      if (width < rectangle.Width)
                        using (var tmp = new Bitmap(rectangle.Width * 2 + slice.Width, rectangle.Height))
                        {
                          using (var gfx = Graphics.FromImage(tmp))
                          {
                            gfx.Clear(backColor);
                            gfx.DrawImage(slice, rectangle.Width, 0, new Rectangle(0, 0, slice.Width, slice.Height),
                              GraphicsUnit.Pixel);
                          }
                          list.SaveBitmap(_downscale_bmp(tmp));
                        }
                      else
                      {
                        // Longer lines use bmp as a two-screen canvas: the previous slice on the
                        // left and the current slice on the right. Each saved frame therefore
                        // begins where the one before it ended, and the first frame starts blank
                        // on the left.
                        if (bmp == null)
                        {
                          bmp = new Bitmap(rectangle.Width * 2, rectangle.Height);
                          using (var gfx = Graphics.FromImage(bmp))
                            gfx.Clear(backColor);
                        }
                        if (i >= width)
                        {
                          // The last frame holds the previous slice, then the last slice, followed
                          // by one blank screen width, so the text leaves fully.
                          using (var tmp = new Bitmap(rectangle.Width * 2 + slice.Width, slice.Height))
                          {
                            using (var gfx = Graphics.FromImage(tmp))
                            {
                              gfx.Clear(backColor);
                              gfx.DrawImageUnscaled(bmp, 0, 0);
                              bmp.Dispose();
                              bmp = null;
                              gfx.DrawImageUnscaled(slice, rectangle.Width, 0);
                            }
                            list.SaveBitmap(_downscale_bmp(tmp));
                          }
                        }
                        else
                        {
                          using (var gfx = Graphics.FromImage(bmp))
                            gfx.DrawImageUnscaled(slice, rectangle.Width, 0);
                          list.SaveBitmap(_downscale_bmp(bmp));
                          bmp.Dispose();
                          // Restarts the canvas with the current slice on its left half, ready to
                          // be paired with the next slice.
                          bmp = new Bitmap(rectangle.Width * 2, rectangle.Height);
                          using (var gfx = Graphics.FromImage(bmp))
                          {
                            gfx.Clear(backColor);
                            gfx.DrawImageUnscaled(slice, 0, 0);
                          }
                        }
                      }
                      break;
                  }
                }
              }
              break;
            case TextEffect.None:
            case TextEffect.Scroll:
              // Splits the line into screen-sized pages. An empty line makes no page at all.
              while (line.Length > 0)
              {
                var text = line;
                int p, l;
                var chars_can_fit_on_screen = rectangle.Size;
                using (var img = new Bitmap(rectangle.Width, rectangle.Height))
                using (var gfx = Graphics.FromImage(img))
                {
                  // p receives the number of characters that fit in the rectangle; zero fits means
                  // the text can never advance, so an exception leads to the empty result.
                  chars_can_fit_on_screen = Size.Ceiling(gfx.MeasureString(text, font, rectangle.Size, format, out p, out l));
                  if (p == 0)
                    throw new Exception();
                  if (p < text.Length)
                    if (text[p] == ' ')
                      text = text.Substring(0, p);
                    else
                    {
                      text = text.Substring(0, p);
                      // Only when the cut ends in a Latin letter and a space exists after the
                      // first character is the page shortened to its last space; a space at index
                      // 0 is not used, so each page keeps at least one character.
                      if (text.LastIndexOf(' ') > 0 && Regex.IsMatch(text, "^.*[a-zA-Z]$"))
                        text = text.Substring(0, text.LastIndexOf(' '));//keep words intact
                      var chars_so_many = Size.Ceiling(gfx.MeasureString(text, font));
                    }
                }
                using (var img = new Bitmap(rectangle.Size.Width, rectangle.Size.Height))
                {
                  using (var gfx = Graphics.FromImage(img))
                  {
                    gfx.TextRenderingHint = TextRenderingHint.AntiAlias;
                    gfx.Clear(backColor);

                    gfx.DrawString(text, font, new SolidBrush(foreColor), rectangle, format);
                    gfx.Flush();
                    // The rest of the line starts right after the page's text, so a space at the
                    // cut begins the next page.
                    line = line.Substring(text.Length);
                  }

                  switch (family)
                  {
                    case DeviceHardwareFamily.SMP862X:
                      list.SaveBitmap(_downscale_bmp(img));
                      break;
                    case DeviceHardwareFamily.SMP863X:
                    case DeviceHardwareFamily.SMP864X:
                    case DeviceHardwareFamily.AML8726M3:
                      switch (effect)
                      {
                        case TextEffect.None:
                          list.SaveBitmap(_downscale_bmp(img));
                          break;
                        case TextEffect.Scroll:
                          // Scroll frames stack two pages vertically: the previous page on top and
                          // the current page below, with a blank top on the first frame. The
                          // device animation slides each frame up by one page.
                          if (bmp == null)
                          {
                            bmp = new Bitmap(rectangle.Width, rectangle.Height * 2);
                            using (var gfx = Graphics.FromImage(bmp))
                              gfx.Clear(backColor);
                          }
                          using (var gfx = Graphics.FromImage(bmp))
                            gfx.DrawImageUnscaled(img, 0, rectangle.Height);
                          list.SaveBitmap(_downscale_bmp(bmp));
                          bmp.Dispose();
                          bmp = new Bitmap(rectangle.Width, rectangle.Height * 2);
                          using (var gfx = Graphics.FromImage(bmp))
                          {
                            gfx.Clear(backColor);
                            gfx.DrawImageUnscaled(img, 0, 0);
                          }
                          break;
                      }
                      break;
                  }
                }
              }
              break;
          }
        }
        // Once every line is done, the canvas still holds the last page on top and blank below;
        // saving it lets that page scroll off.
        if (effect == TextEffect.Scroll)
          switch (family)
          {
            case DeviceHardwareFamily.SMP863X:
            case DeviceHardwareFamily.SMP864X:
            case DeviceHardwareFamily.AML8726M3:
              list.SaveBitmap(_downscale_bmp(bmp));
              bmp.Dispose();
              bmp = null;
              break;
          }
        return list.List;
      }
      catch
      {
        return new List<string>().ToArray();
      }
    }
    /// <summary>
    /// Reads the file with encoding detection and trims trailing whitespace. With single_line set,
    /// every line plus a trailing space goes into one entry, so "a" and "b" become "a b "; an empty
    /// file gives an empty array.
    /// </summary>
    static string[] _text_pre_proess(string path, bool single_line)
    {
      var slices = new List<string>();
      var fri = new FileInfo(path);
      using (var fs = fri.OpenRead())
      using (var sr = TextFile.StreamReaderWithEncodingDetection(fs))
      {
        string line;
        while ((line = sr.ReadLine()) != null)
        {
          line = line.TrimEnd();
          if (single_line)
            if (slices.Count <= 0)
              slices.Add(line + " ");
            else
              slices[slices.Count - 1] = slices[slices.Count - 1] + line + " ";
          else
            slices.Add(line);
        }
      }
      return slices.ToArray();
    }
    /// <summary>
    /// Tries divisors of the height starting at 1.5 and rising by 0.1 below 2.5, keeping the first
    /// size whose "fy" sample is no taller than height. For a height of 200, the first try is about
    /// 133.3. If no size fits, the size from the last divisor is kept.
    /// </summary>
    static float _determine_font_size(FontFamily family, int height)
    {
      var fontSize = 10.0f;
      for (var i = 1.5d; i < 2.5d; i += 0.1)
      {
        fontSize = (float)(height / i);
        using (var img = new Bitmap(height * 2, height))
        using (var gfx = Graphics.FromImage(img))
          if (gfx.MeasureString("fy", new Font(family, fontSize)).Height <= height)
            break;
      }
      return fontSize;
    }
    /// <summary>
    /// Returns a new bitmap at 1/g_Ratio size drawn with high-quality bicubic filtering; the copy
    /// is made before the intermediate bitmap is disposed, and the input is left as it was.
    /// </summary>
    static Bitmap _downscale_bmp(Bitmap bmp)
    {
      using (var src = new Bitmap(bmp.Width / g_Ratio, bmp.Height / g_Ratio))
      {
        using (var gfx = Graphics.FromImage(src))
        {
          gfx.CompositingQuality = CompositingQuality.HighQuality;
          gfx.SmoothingMode = SmoothingMode.HighQuality;
          gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
          gfx.PixelOffsetMode = PixelOffsetMode.HighQuality;
          gfx.DrawImage(bmp, 0, 0, src.Width, src.Height);
        }
        bmp = new Bitmap(src);
      }
      return bmp;
    }
    /// <summary>
    /// One-letter effect tag used in frame file names; unknown effects share None's "N".
    /// </summary>
    static string _get_effect_abbr(TextEffect effect)
    {
      switch (effect)
      {
        case TextEffect.None: return "N";
        case TextEffect.Crawl: return "C";
        case TextEffect.Scroll: return "S";
        default: return "N";
      }
    }
    /// <summary>
    /// Collects saved frame paths in order. Each save appends a five-digit counter starting at
    /// 00000 to the prefix, so "x.800x100.S." gives "x.800x100.S.00000.png" and then
    /// "x.800x100.S.00001.png". List returns a copy.
    /// </summary>
    class TextImageList
    {
      private List<string> m_List = new List<string>();
      private int m_Index;
      private string m_FileNamePrefix;
      public String[] List { get { return m_List.ToArray(); } }
      public TextImageList(string fileNamePrefix) { m_Index = 0; m_FileNamePrefix = fileNamePrefix; }
      public void SaveBitmap(Bitmap bmp)
      {
        var name = m_FileNamePrefix + (m_Index++).ToString("00000") + ".png";
        bmp.Save(name, ImageFormat.Png);
        m_List.Add(name);
      }
    }
  }
}
