/*
 * Asks the user to confirm removing devices from a shared list. The constructor keeps the full
 * observable collection and the devices to remove, and lists the devices to remove as rows in a
 * three-column view. OK removes each of them from the collection, which notifies anything bound to
 * it, while Cancel closes without changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;


namespace FenraRia.UI.UPnP
{
    /// <summary>
    /// WRemoveMessage.xaml 的互動邏輯
    /// </summary>
    public partial class WRemoveMessage : Window
    {
        ObservableCollection<Device> itemsource;
        List<Device> removeItems;

        public WRemoveMessage(ObservableCollection<Device> itemsource, List<Device> removeItems)
        {
            this.itemsource = itemsource;
            this.removeItems = removeItems;


            InitializeComponent();

            this.Title = "Remove selected devices";
            _msg.Text = "The following device(s) will be removed from list";
            this._confirm.Text = "Continue and remove?";

            ((GridView)_removeList.View).Columns[0].Header = "Player name";
            ((GridView)_removeList.View).Columns[1].Header = "MAC";
            ((GridView)_removeList.View).Columns[2].Header = "IP";

            foreach (var item in removeItems)
            {
                _removeList.Items.Add(item);

            }

            _ok.Content = "OK";
            _cancel.Content = "Cancel";


        }

        private void _ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in removeItems)
            {
                // ObservableCollection.Remove returns false for an item not in the collection, so
                // a device already gone is skipped without error.
                itemsource.Remove(item);
            }
            Close();
        }

        private void _cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
