/*
 * Shows one device type as an icon and a caption. Type is read-only and stays Unknown when the
 * XAML designer path, the parameterless constructor, is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// Interaction logic for ModelItem_small.xaml
    /// </summary>
    public partial class ModelItem_small : UserControl
    {
        public ZennoLix.Panda.DeviceType Type { get { return m_Type; } }
        ZennoLix.Panda.DeviceType m_Type = ZennoLix.Panda.DeviceType.Unknown;

        public ModelItem_small()
        {
            InitializeComponent();
        }

        public ModelItem_small(ZennoLix.Panda.DeviceType type, BitmapSource icon, string text)
        {
            InitializeComponent();
            m_Type = type;
            imgModel.Source = icon;
            txtModel.Text = text;
        }
    }
}
