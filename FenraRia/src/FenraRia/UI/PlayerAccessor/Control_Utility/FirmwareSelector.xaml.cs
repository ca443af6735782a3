/*
 * A WPF control that lets the user pick one firmware file through a Windows Forms open-file dialog
 * and keeps the chosen path as its only state. FirmwarePath and IsFirmwareReady both read that
 * path, and any non-empty path counts as ready. UpdateFilter sets the device model and the file
 * filter the dialog uses, and it clears the selection when either one changes.
 * FirmwareChangedEvent is raised after a file is picked, with that path, and after a clear, with
 * an empty path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ZennoLix.Panda;
using ZennoLix.Panda.UI;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// FirmwareSelector.xaml 的互動邏輯
    /// </summary>
    public partial class FirmwareSelector : System.Windows.Controls.UserControl
    {
        /// <summary> Firmware的路徑 </summary>
        public String FirmwarePath { get { return strFirmwarePath; } }

        /// <summary> 為True代表已選擇firmware </summary>
        public Boolean IsFirmwareReady { get { return strFirmwarePath.Length>0; } }

        // -------------------------------------

        public event FirmwareChangedEventHandler FirmwareChangedEvent;

        // -------------------------------------

        String strFirmwarePath = String.Empty;

        // 型號狀態
        DeviceType CurrentModel = DeviceType.NMP_300;
        
        // 檔名狀態
        FilterInfo CurrentFirmwareFilter = new FilterInfo(String.Empty, String.Empty);

        /// <summary>
        /// Constructure
        /// </summary>
        public FirmwareSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選擇韌體
        /// </summary>
        private void btnSelectFirmware_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                dialog.Multiselect = false;
                dialog.Title = Application.Current.FindResource("Text.SelectFirmware") as String;
                dialog.CheckFileExists = false;
                // The dialog filter is built as the description, then " |", then the pattern, so
                // the pattern from the latest UpdateFilter call decides which files the dialog
                // lists.
                dialog.Filter = CurrentFirmwareFilter.Description + " |" + CurrentFirmwareFilter.Filter;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tb_FimrwarePath.Text = dialog.FileName;
                    // The text box and the stored path get the same value, so the tooltip and
                    // FirmwarePath always match what is shown.
                    strFirmwarePath = dialog.FileName;

                    tb_FimrwarePath.Foreground = System.Windows.Media.Brushes.Black;
                    tb_FimrwarePath.ToolTip = strFirmwarePath;

                    FirmwareChangedEvent(this, new FirmwareChangedEventArgs(dialog.FileName));
                } 

            }
        }

        /// <summary>
        /// 更新韌體檔檢查條件
        /// </summary>
        /// <param name="Type">型號</param>
        /// <param name="info">檔名規則(Filter + 說明字串)</param>
        public void UpdateFilter(DeviceType Type, FilterInfo info)
        {
            // The selection is cleared only when the model or the filter pattern differs from the
            // stored one, and a change in description alone keeps the chosen file. For example, a
            // second call with the same type and the same pattern changes nothing but the stored
            // info.
            if (
                (CurrentModel != Type) || 
                (CurrentFirmwareFilter.Filter != info.Filter)
            )
            {
                tb_FimrwarePath.Foreground = System.Windows.Media.Brushes.Red;
                tb_FimrwarePath.ToolTip = (Application.Current.FindResource("Text.SelectFirmware") as String);
                tb_FimrwarePath.Text = (Application.Current.FindResource("Text.SelectFirmware") as String);
                
                // An empty path makes IsFirmwareReady false, and listeners then receive event args
                // whose FirmwarePath is empty.
                strFirmwarePath = String.Empty;

                FirmwareChangedEvent(this, new FirmwareChangedEventArgs());
            }

            // 儲存設定
            CurrentFirmwareFilter = info;
            // These are stored after the comparison, so the next call is compared against this
            // one.
            CurrentModel = Type;
        }
    }

    /// <summary>
    /// 檔名變更事件
    /// </summary>
    public class FirmwareChangedEventArgs : EventArgs
    {
        /// <summary> 檔名 </summary>
        public String FirmwarePath = String.Empty;

        /// <summary> Constructure no path </summary>
        public FirmwareChangedEventArgs() { }

        /// <summary> Constructure with path </summary>
        public FirmwareChangedEventArgs(String path)
        {
            this.FirmwarePath = path;
        }
    }
}
