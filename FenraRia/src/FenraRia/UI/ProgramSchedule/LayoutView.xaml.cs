/*
 * Draws a scaled-down picture of a screen layout on a canvas. SetCanvasSize picks the canvas
 * dimensions for an aspect choice, and AddRegion then places one label per region. Each label's
 * size and position are the region's ratios multiplied by the current canvas size, so the canvas
 * must be sized before regions are added. ClearCanvas removes the drawn labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace FenraRia.UI.ProgramSchedule
{
    public partial class LayoutView : UserControl
    {
        #region MappingRatio
        /// <summary>
        /// Each ratio scales a full-resolution screen down. For example, 1024×0.2 gives 204.8 and
        /// 768×0.2 gives 153.6, while 1280×0.16 gives 204.8 and 720×0.16 gives 115.2.
        /// </summary>
        private const double MappingRatio4_3 = 0.2;
        private const double MappingRatio16_9H = 0.16000000000000003;
        private const double MappingRatio16_9X = 0.10666666666666666666666666666667;
        #endregion

        List<Label> LayoutViewZoneLabelList = new List<Label>();
        private LayoutSize PresentLayoutSize;
        public LayoutView()
        {
            InitializeComponent();
        }
        public LayoutView(Layout tLayout) 
        {
        }

        public void SetCanvasSize(LayoutSize Screen_size)
        {
            PresentLayoutSize = Screen_size;
            // A LayoutSize value that is not listed here leaves the canvas at its previous size.
            switch (Screen_size)
            {
                case LayoutSize.ratio4_3:
                    SetCanvasSize(1024.0 * MappingRatio4_3, 768.0 * MappingRatio4_3);
                    break;
                case LayoutSize.ratio16_9_H:
                    SetCanvasSize(1280.0 * MappingRatio16_9H, 720.0 * MappingRatio16_9H);
                    break;
                case LayoutSize.ratio16_9_X:
                    // This case uses fixed values equal to the 16:9 H result, so both 16:9 choices
                    // give a 204.8 by 115.2 canvas.
                    SetCanvasSize(204.8, 115.2);
                    break;
            }
        }

        private void SetCanvasSize(double Width, double Height)
        {
            CanvasLayout.Height = Height;
            CanvasLayout.Width = Width;
        }

        public Label AddRegion(Region tRegion)
        {
            try
            {
                Label button = new Label();
                // WPF throws if the class text is not a valid element name; like a dictionary key
                // that is not found, this lands in the catch, which shows the message and returns
                // null.
                button.Name = tRegion.Class;

                if (tRegion.Class.Contains("User"))
                {
                    button.ToolTip = tRegion.Class;
                }
                else
                {
                    var my_dic = CommonAPI.GetTemplateLayoutNamingDictionary();
                    button.ToolTip = my_dic[tRegion.Class];
                }
                // The ratios are fractions of the canvas. For example, a WidthRatio of 0.5 on the
                // 4:3 canvas gives a label 102.4 wide.
                button.Width = tRegion.WidthRatio * CanvasLayout.Width;
                button.Height = tRegion.HeightRatio * CanvasLayout.Height;

                button.Background = Brushes.Silver;
                button.BorderBrush = Brushes.White;

                Canvas.SetLeft(button, tRegion.Start_X * CanvasLayout.Width);
                Canvas.SetTop(button, tRegion.Start_Y * CanvasLayout.Height - 3);
                Panel.SetZIndex(button, tRegion.Z_index);

                // If a region supports both video and images, the video icon is used; a region
                // with neither shows the word "Text".
                if (tRegion.ContentSupported.Video == true)
                {
                    Image image = new Image();
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(CommonInfo.iconVideo, UriKind.Relative));
                    image.Height = 40;
                    button.Content = image;
                }
                else if (tRegion.ContentSupported.Image == true)
                {
                    Image image = new Image();
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(CommonInfo.iconImage, UriKind.Relative));
                    image.Height = 35;
                    button.Content = image;
                }
                else
                {
                    button.Content = "Text";
                }

                CanvasLayout.Children.Add(button);

                LayoutViewZoneLabelList.Add(button);
                return button;
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                return null;
            }
        }

        public void ClearCanvas()
        {
            CanvasLayout.Children.Clear();
        }
    }
}
