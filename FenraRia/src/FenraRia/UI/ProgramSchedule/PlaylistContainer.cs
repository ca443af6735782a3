/*
 * Turns each engine playitem into a MediaItem, in playlist order. The display duration is worked
 * out first, and the first switch then creates the item by kind or skips it. Metadata is copied as
 * widget preferences, the second switch adds the display settings of the file kinds, and the item
 * is appended.
 */
#region Import Namespace
using System;
using System.Collections.Generic;

#endregion

namespace FenraRia.UI.ProgramSchedule
{
    public partial class PlaylistContainer
    {
        /// <summary>
        /// Fills the editor's playlist with the items of a saved playlist: file items by their
        /// path, video input and built-in widgets by kind. The null duration reads as "Default".
        /// Screen-off items are not editor items and are left out.
        /// </summary>
        private void _load_playlist(ref UIPlaylist uiplaylist, ZennoLix.Panda.Task.Playlist playlist)
        {
            // A null playlist leaves the editor list as it is.
            if (playlist == null)
                return;

            foreach (ZennoLix.Panda.Task.Playitem playitem in playlist.PlayitemsCopy)
            {
                // A slideshow keeps its duration as the slide click duration.
                int seconds = playitem.Type == ZennoLix.Panda.PlayitemType.PPT ? ((ZennoLix.Panda.Task.PPTPlayitem)playitem).SlideClickDuration : playitem.Duration;
                // A playitem holding NullDuration shows DEFAULT_DURATION, and one holding 15 shows
                // "15".
                string duration = seconds == ZennoLix.Panda.Task.Playitem.NullDuration ? AMStringTable.DEFAULT_DURATION : seconds.ToString();
                MediaItem item;
                switch (playitem.Type)
                {
                    case ZennoLix.Panda.PlayitemType.VideoInput:
                        item = MediaItem.CreateVideoInputItem();
                        item.Fitting = GetUIDisplayMode(((ZennoLix.Panda.Task.VideoInputPlayitem)playitem).DisplayMode);
                        break;
                    case ZennoLix.Panda.PlayitemType.Internal:
                        ZennoLix.Panda.Task.InternalPlayitem intern = (ZennoLix.Panda.Task.InternalPlayitem)playitem;
                        // Internal playitems other than widgets are skipped.
                        if (intern.InternalPlayitemType != ZennoLix.Panda.Task.InternalPlayitemType.Widget)
                            continue;
                        item = MediaItem.CreateBuiltinWidget(intern.TypeId);
                        break;
                    default:
                        // Every other kind, including video, image, slideshow and text, needs a
                        // file playitem with content. Anything else is skipped and never added.
                        ZennoLix.Panda.Task.FilePlayitem file = playitem as ZennoLix.Panda.Task.FilePlayitem;
                        if (file == null || file.Content == null)
                            continue;
                        // The index is the current count, which is the position the item takes
                        // when it is appended below.
                        item = new MediaItem(duration, uiplaylist.Count, file.Content.FilePath);
                        break;
                }
                // The duration is set for every kind, so video input and widget items, which are
                // created without one, get it too.
                item.Duration = duration;
                // Every metadata pair becomes a widget preference, whatever the item's kind.
                foreach (KeyValuePair<string, string> meta in playitem.GetMetas())
                    item.SetWidgetPreference(meta.Key, meta.Value);

                // Video input fitting was set at creation, and widgets and other kinds keep their
                // defaults.
                switch (playitem.Type)
                {
                    case ZennoLix.Panda.PlayitemType.Video:
                        item.Fitting = GetUIDisplayMode(((ZennoLix.Panda.Task.VideoPlayitem)playitem).DisplayMode);
                        break;
                    case ZennoLix.Panda.PlayitemType.Image:
                        item.Fitting = GetUIDisplayMode(((ZennoLix.Panda.Task.ImagePlayitem)playitem).DisplayMode);
                        item.Transition = GetUITransition(((ZennoLix.Panda.Task.ImagePlayitem)playitem).Transition.Type);
                        break;
                    case ZennoLix.Panda.PlayitemType.PPT:
                        item.Fitting = GetUIDisplayMode(((ZennoLix.Panda.Task.PPTPlayitem)playitem).DisplayMode);
                        break;
                    case ZennoLix.Panda.PlayitemType.Text:
                        ZennoLix.Panda.Task.TextPlayitem text = (ZennoLix.Panda.Task.TextPlayitem)playitem;
                        item.TextEffect = GetUITextEffect(text.Effect);
                        item.TxtSpeed = GetUITextSpeed(text.Speed);
                        item.TextFgColor = text.Foreground;
                        item.TextBgColor = text.Background;
                        break;
                }
                // Appending keeps the saved order.
                uiplaylist.Add(item);
            }
        }
    }
}
