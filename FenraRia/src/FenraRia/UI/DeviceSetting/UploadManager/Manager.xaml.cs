/*
 * Runs a set of upload controls in one window. Each control learns its window through SetBelong,
 * and Start launches each one and shows those that began in the panel. The controls then report
 * back and move from the panel to the completed or aborted list. Done appears at once in Config
 * mode and, in Upgrade mode, once the panel has emptied; closing the window cancels each control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace FenraRia.UI.DeviceSetting.UploadManager
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for Manager.xaml
    /// </summary>
    public partial class Manager : Window
    {
        /// <summary>
        /// Each element must also implement IUpload, because the casts below assume it.
        /// </summary>
        List<UIElement> controlList;

        public enum ManagerType
        {
            Config,     // for config
            Upgrade     // for upgrade
        }

        /// <summary>
        /// Config until the constructor sets it.
        /// </summary>
        ManagerType uiStyle = new ManagerType();

        /// <summary>
        /// SetBelong comes first so that a control can report to this window once it has started.
        /// Style is set after InitializeComponent because its setter uses btnDone.
        /// </summary>
        public Manager(List<UIElement> controlList, ManagerType uiStyle)
        {
            this.controlList = controlList;
            foreach (UIElement item in controlList)
            {
                IUpload uploadItem = item as IUpload;
                uploadItem.SetBelong(this);
            }
            InitializeComponent();
            // This is the ManagerType property below, not the WPF Style.
            Style = uiStyle;
            init();
            Start();
        }

        public ManagerType Style
        {
            get { return uiStyle; }
            set
            {
                uiStyle = value;
                switch (uiStyle)
                {
                    case ManagerType.Config:     // for config
                        btnDone.Visibility = System.Windows.Visibility.Visible;
                        WindowStyle = WindowStyle.SingleBorderWindow;
                        break;
                    case ManagerType.Upgrade:    // for upgrade
                        btnDone.Visibility = System.Windows.Visibility.Hidden;
                        // With no title bar there is no close button, and Done stays hidden until
                        // every started control has reported.
                        WindowStyle = WindowStyle.None;
                        BorderThickness = new Thickness(3);
                        BorderBrush = new SolidColorBrush(Colors.LightGray);
                        break;
                    default:
                        break;
                }
            }
        }

        public Manager(List<ZennoLix.FenraRia.DeviceControlDriver.DeviceControl> controlList)
        {
            init();
        }

        /// <summary>
        /// Fixed English captions replace the XAML ones for the window title, the report label,
        /// Done and the first column of both lists.
        /// </summary>
        private void init()
        {
            ((GridView)completedDevices.View).Columns[0].Header = "Complete.";
            ((GridView)abortedDevices.View).Columns[0].Header = "Abort";
            Title = "Export files";
            exportReport.Text = "Report";
            btnDone.Content = "Done";
        }

        public void Start()
        {
            foreach (UIElement item in controlList)
            {
                item.Visibility = System.Windows.Visibility.Visible;
                IUpload uploadItem = item as IUpload;
                // A control whose Start returns false is made visible but is not shown in the
                // panel or in either list.
                if (uploadItem.Start())
                    panel.Children.Add(item);
            }
        }

        public void Report2Complete(UIElement target)
        {
            try
            {
                panel.Children.Remove(target);
                completedDevices.Items.Add(target);
                // The report that leaves the panel empty reveals Done. Any exception is swallowed,
                // so a control's report never throws back into it.
                if (panel.Children.Count == 0)
                {
                    btnDone.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        public void Report2Aborted(UIElement target)
        {
            try
            {
                panel.Children.Remove(target);
                abortedDevices.Items.Add(target);
                if (panel.Children.Count == 0)
                {
                    btnDone.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Every control is put back in the panel and cancelled. A failure ends the loop
                // silently, and the window still closes.
                foreach (UIElement item in controlList)
                {
                    panel.Children.Add(item);
                    IUpload uploadItem = item as IUpload;
                    uploadItem.Cancel();
                }
            }
            catch { }
        }
    }
}
