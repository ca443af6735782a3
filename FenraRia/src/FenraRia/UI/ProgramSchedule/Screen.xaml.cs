/*
 * Draws a schedule's regions as labels on a canvas, scales each region's fractional position and
 * size to pixels, and reports clicks on them as a bubbling routed event. DrawRegions rebuilds both
 * the canvas and the label-to-region map. The click handler and HighlightRegion both read that
 * map, so they act only on labels from the latest DrawRegions call. The canvas takes the screen's
 * shape for 4:3 and 16:9 sizes in either orientation, and otherwise fills the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;

namespace FenraRia.UI.ProgramSchedule
{
    public partial class Screen : UserControl
    {
        /// <summary>
        /// Subscribing here attaches to RegionMouseDownEvent, so handlers run when a region label
        /// is clicked and receive the clicked Region as e.Source.
        /// </summary>
        public event RoutedEventHandler RegionChanged
        {
            // add
            add { this.AddHandler(RegionMouseDownEvent, value); }
            // remove
            remove { this.RemoveHandler(RegionMouseDownEvent, value); }
        }

        public static readonly RoutedEvent RegionMouseDownEvent =
            EventManager.RegisterRoutedEvent(
                "RegionMouseDown", // Event's actual name (a string message)
                RoutingStrategy.Bubble, // We mostly want this strategy
                typeof(RoutedEventHandler), // Event handler's type (same as always)
                typeof(Screen)); // Owner class type (same as always)

        /// <summary>
        /// Maps the clicked label back to its Region and re-raises the click from this control with
        /// that Region as the event source; senders not in the map are ignored.
        /// </summary>
        private void _region_mousedown(object sender, RoutedEventArgs e)
        {
            var sender_control = (sender as Label);
            if (sender_control == null) return;
            if (!m_LableRegionMap.ContainsKey(sender_control)) return;
            this.RaiseEvent(new RoutedEventArgs(RegionMouseDownEvent, m_LableRegionMap[sender_control]));
        }

        /// <summary>
        /// Keys are exactly the labels DrawRegions last added to CanvasLayout.
        /// </summary>
        private Dictionary<Label, Region> m_LableRegionMap = new Dictionary<Label, Region>();

        /// <summary>
        /// Write-only: restyles every drawn label, marking those whose Region equals the value in
        /// blue on yellow and the rest gray; null or an undrawn region leaves all of them gray.
        /// </summary>
        public Region HighlightRegion
        {
            set
            {
                foreach (var kvp in m_LableRegionMap)
                {
                    kvp.Key.BorderThickness = new Thickness(0.8);
                    if (kvp.Value.Equals(value))
                    {
                        kvp.Key.BorderBrush = Brushes.RoyalBlue;
                        kvp.Key.Background = Brushes.Yellow;
                    }
                    else
                    {
                        kvp.Key.BorderBrush = Brushes.Gray;
                        kvp.Key.Background = Brushes.LightGray;
                    }
                }
            }
        }

        public Screen()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Converts a ratio to a pixel coordinate and caches the result in axis_map, so equal
        /// ratios always give the same pixel and regions sharing an edge line up. The ratio is
        /// first clamped to 0..1, then offset by the pixel stored for 0. Example: with length 399
        /// and the 0 entry at 1, r = 0.5 gives floor(199.5) + 1 = 200.
        /// </summary>
        private static int _get_axis_value(double r, ref Dictionary<double, int> axis_map, double length)
        {
            if (r < 0) r = 0;
            if (r > 1) r = 1;

            int zero_axis = axis_map.ContainsKey(0) ? axis_map[0] : 0;

            if (!axis_map.ContainsKey(r)) axis_map.Add(r, (int)Math.Floor(r * length) + zero_axis);
            return axis_map[r];
        }

        public void DrawRegions(Region[] regions, System.Drawing.Size size)
        {
            // clear
            this.CanvasLayout.Children.Clear();
            m_LableRegionMap.Clear();

            // draw
            this.CanvasLayout.Width = this.Width  + 20;
            this.CanvasLayout.Height = this.Height + 20;

            // Coordinates start at 1, and the later -1 shift when placing labels puts a region at
            // ratio 0 back at canvas position 0.
            int z_axis_x = 1, z_axis_y = 1;
            int canvas_x = (int)this.Width;
            int canvas_y = (int)this.Height;
            // Both ratios are rounded to two places so that common sizes match exactly: 1920x1080
            // gives 1080/1920 = 0.5625, which rounds to 0.56 and selects the landscape 16:9
            // branch. Sizes matching no case keep the full control size.
            double canvas_width_height_rate = Math.Round((double)size.Height / (double)size.Width, 2);
            double canvas_height_width_rate = Math.Round((double)size.Width / (double)size.Height, 2);

            if (canvas_width_height_rate == 0.75) // 4:3
            {
                canvas_x = (int)this.Width;
                canvas_y = (int)(this.Width / 4 * 3);
            }
            else if (canvas_height_width_rate == 0.75)
            {
                canvas_x = (int)(this.Height / 4 * 3);
                canvas_y = (int)this.Height;
            }
            else if (canvas_height_width_rate == 0.56)   // 16:9
            {
                canvas_x = (int)(this.Height / 16 * 9);
                canvas_y = (int)this.Height;
            }
            else if (canvas_width_height_rate == 0.56)
            {
                canvas_x = (int)this.Width;
                canvas_y = (int)(this.Width / 16 * 9);
            }

            Dictionary<double, int> axis_map_x = new Dictionary<double, int>();
            Dictionary<double, int> axis_map_y = new Dictionary<double, int>();
            axis_map_x.Add(0, z_axis_x);
            axis_map_y.Add(0, z_axis_y);
            axis_map_x.Add(1, canvas_x);
            axis_map_y.Add(1, canvas_y);

            foreach (var region in regions)
            {
                int start_x = _get_axis_value(region.Start_X, ref axis_map_x, canvas_x - 1);
                int start_y = _get_axis_value(region.Start_Y, ref axis_map_y, canvas_y - 1);
                // Width and height come from mapping the far edge and subtracting, so one region's
                // right edge and its neighbour's left edge resolve to the same cached pixel.
                int width = _get_axis_value(region.Start_X + region.WidthRatio, ref axis_map_x, canvas_x - 1) - start_x;
                int height = _get_axis_value(region.Start_Y + region.HeightRatio, ref axis_map_y, canvas_y - 1) - start_y;

                var lable = new Label();
                // The extra pixel in size, together with the one-pixel left and top shift below,
                // makes adjacent labels overlap by one pixel at shared edges instead of leaving a
                // gap.
                lable.Width = width + 1;
                lable.Height = height + 1;

                Canvas.SetLeft(lable, start_x - 1);
                Canvas.SetTop(lable, start_y - 1);

                // Video support takes precedence over image support; regions supporting neither
                // are shown as text.
                if (region.ContentSupported.Video)
                {
                    var image0 = new Image();
                    image0.Source = ZennoLix.Panda.UI.ImageResource.Video;
                    image0.Height = 40;
                    lable.Content = image0;
                }
                else if (region.ContentSupported.Image)
                {
                    var image1 = new Image();
                    image1.Source = ZennoLix.Panda.UI.ImageResource.Image;
                    image1.Height = 35;
                    lable.Content = image1;
                }
                else
                {
                    lable.Content = "Text";
                }

                lable.MouseLeftButtonDown += new MouseButtonEventHandler(this._region_mousedown);

                this.CanvasLayout.Children.Add(lable);

                m_LableRegionMap.Add(lable, region);
            }
        }
    }
}
