/*
 * Shows log text in a modal WPF window; the private constructor means callers use the two static
 * Show overloads, which build the text, assign it through Log to the text box, and block in
 * ShowDialog until btn_OK_Click closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// LogViewer.xaml 的互動邏輯
    /// </summary>
    public partial class LogViewer : Window
    {
        /// <summary>
        /// 使用靜態方法顯示記錄內容。
        /// </summary>
        /// <param name="log">要顯示的記錄內容。</param>
        public static void Show(string log)
        {
            new LogViewer { Log = log }.ShowDialog();
        }

        /// <summary>
        /// 使用靜態方法顯示一台裝置的記錄內容。
        /// </summary>
        /// <param name="device">要顯示的裝置。</param>
        public static void Show(Device device)
        {
            // Puts a header of name, model with firmware, and IP with MAC above a separator line
            // and the device's own log.
            string log = device.DeviceName + Environment.NewLine
                        + device.MODEL + "(" + device.Firmware + ")" + Environment.NewLine
                        + device.IP + "(" + device.MAC + ")" + Environment.NewLine
                        + "=============================" + Environment.NewLine
                        + device.Log;
            new LogViewer { Title = device.DeviceName, Log = log }.ShowDialog();
        }

        /// <summary>
        /// 取得或設定顯示的記錄內容。
        /// </summary>
        public string Log
        {
            // Log has no field of its own; the text box holds it.
            get { return tbx_Log.Text; }
            set { tbx_Log.Text = value; }
        }

        /// <summary>
        /// InitializeComponent creates tbx_Log, so it must run before Log is set.
        /// </summary>
        private LogViewer()
        {
            InitializeComponent();
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
