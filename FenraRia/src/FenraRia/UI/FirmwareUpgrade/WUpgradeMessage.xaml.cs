/*
 * Shows a confirmation dialog that lists every device in the finder's list that is checked and
 * still has a device controller. On OK, each listed device's controller and host go to a modal
 * upgrade Manager. After that dialog returns, each listed device's controller is cleared and this
 * window closes. Cancel only closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FenraRia.UI.UPnP;
using FenraRia.UI.DeviceSetting.UploadManager;

namespace FenraRia.UI.FirmwareUpgrade
{
    public partial class WUpgradeMessage : Window
    {
        private UPnPFinder upnp;
        public WUpgradeMessage(UPnPFinder upnp) {
            this.upnp = upnp;
            InitializeComponent();
            this.Title = "Remove selected devices";
            _msg.Text = "Warning:\r\nDo not disconnect power during update\r\nLosing power during update will damage your device.\r\nUpgrade following devices to " + CommonInfo.availableFirmware;
            _confirm.Text = "Continue to upgrade?";

            ((GridView)_upgradeList.View).Columns[0].Header = "Player name";
            ((GridView)_upgradeList.View).Columns[1].Header = "MAC";
            ((GridView)_upgradeList.View).Columns[2].Header = "IP";
            // A device must be both checked and have a non-null DevCtrl to be listed, so a checked
            // device whose controller was already cleared is skipped.
            foreach (Device device in upnp.view_UPnPFinder.Items) {
                if (device.Checked && device.DevCtrl != null) {
                    _upgradeList.Items.Add(device);
                }
            }
            _ok.Content = "OK";
            _cancel.Content = "Cancel";
        }
        private void _ok_Click(object sender, RoutedEventArgs e) {
            List<UIElement> element = new List<UIElement>();
            foreach (Device device in _upgradeList.Items) {
                element.Add(new Lan(device.DevCtrl, device.DevCtrl.Information.Host));
            }
            // ShowDialog blocks until the Manager window closes, so the controllers are cleared
            // only after the upgrade dialog has finished.
            new Manager(element, Manager.ManagerType.Upgrade){ShowInTaskbar = false,Owner = CommonInfo.AM, WindowStartupLocation = WindowStartupLocation.CenterOwner}.ShowDialog();
            // Setting DevCtrl to null keeps these devices out of the list the next time this
            // dialog is built, because the constructor filters on a non-null controller.
            foreach (Device device in _upgradeList.Items) {
                device.DevCtrl = null;
            }
            this.Close();
        }
        private void _cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
