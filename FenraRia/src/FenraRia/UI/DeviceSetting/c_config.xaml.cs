/*
 * Hosts the device search view and the model choice in the settings area, with a Network/USB
 * toolbar. The constructor sets the labels and icons. Set_upnp must attach the UPnPFinder before
 * any model is selected, because the model handler enables it, saves history through it and passes
 * it the device type. Picking the USB button opens the device configuration dialog as a modal
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using FenraRia.UI.UPnP;
using FenraRia.UI.DeviceSetting.Network;
using DeviceType = ZennoLix.Panda.DeviceType;

namespace FenraRia.UI.DeviceSetting
{
    /// <summary>
    /// Interaction logic for C_Config.xaml
    /// </summary>
    public partial class C_Config : UserControl
    {
        Window1 mParent;
        /// <summary>
        /// Search view shown in _display; stays null until Set_upnp is called and again after
        /// Release_upnp.
        /// </summary>
        UPnPFinder upnp;
        public C_Config(Window1 parent)
        {
            mParent = parent; 
            InitializeComponent();
            toolbarNetworkText.Text = "Network";
            toolbarUSBText.Text = "USB";
            init();               
        }

        public void init()
        {
            string images_network = @"\AppData\images\NetworkToolbar.png";   
            string images_usb = @"\AppData\images\USB.png";

            btnToolBarNetwork.IsChecked = true;
            // The relative URIs are resolved against the application's base location.
            toolbarNetwork.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(images_network, UriKind.Relative));            
            toolbarUSB.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(images_usb, UriKind.Relative));

        }

        /// <summary>
        /// Filling the model list here may select the saved model, which runs
        /// cbModels_SelectionChanged, so upnp must be set first.
        /// </summary>
        public void Set_upnp(UPnPFinder src_upnp)
        {
            upnp = src_upnp;
            _display.Child = upnp;
            init_models();
        }

        public void Release_upnp()
        {
            _display.Child = null;
            upnp = null;
        }

        /// <summary>
        /// Lists every model for the current build type and preselects the one whose name matches
        /// CommonInfo.SelectedModel; if several match, the last one wins.
        /// </summary>
        void init_models()
        {
            string model = null;

            cbModels.Text = "Select model";
            foreach(Model item in CommonAPI.GetModelList(CommonInfo.buildType))
            {
                cbModels.Items.Add(item.NAME);
                if(item.NAME.Equals(CommonInfo.SelectedModel)){
                    model = item.NAME;
                }
            }
            if (model != null)
            {
                cbModels.SelectedItem = model;
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
            // The toolbar is made 15 units wider than the control, and the two buttons keep a
            // fixed width of 70.
            this._mainToolBar.Width = e.NewSize.Width + 15;

            btnToolBarNetwork.Width = 70;
            btnToolBarUSB.Width = 70;

        }

        private void btnToolBarNetwork_Checked(object sender, RoutedEventArgs e)
        {
            _display.Child = this.upnp;
            btnToolBarUSB.IsChecked = false;
        }

        private void btnToolBarUSB_Checked(object sender, RoutedEventArgs e)
        {
            // The two toolbar buttons act as a pair: checking one clears the other. The dialog
            // blocks until it is closed.
            btnToolBarNetwork.IsChecked = false;
            W_DeviceConfig dlg = new W_DeviceConfig();
            dlg.ShowDialog();
        }

        private void cbModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex -1 means no model is selected, so the search view is disabled.
            if (cbModels.SelectedIndex != -1)
            {
                DeviceType type = CommonAPI.GetRealModel(cbModels.SelectedItem.ToString());
                upnp.IsEnabled = true;

                // preModel is the model to go back to when a type cannot be configured. It is the
                // previous selection or, on the first selection, the last listed model whose real
                // type is HMP.
                string preModel = string.Empty;
                if (e.RemovedItems.Count > 0)
                {
                    preModel = e.RemovedItems[0] as string;
                }
                else 
                {
                    foreach(Model item in CommonAPI.GetModelList(CommonInfo.buildType))
                    {
                        if (CommonAPI.GetRealModel(item.NAME) == DeviceType.HMP)
                        {
                            preModel = item.NAME;
                        }
                    }
                }
                // Device history is saved before the type check, so it is saved even for a model
                // that is then rejected.
                CommonAPI.SaveDeviceHistory(upnp);
                switch (type)
                {
                    case DeviceType.CMP:
                        MessageBox.Show("This media player does not support configuration via network. \r\n Please refer to manual on how to configure standalone player.");
                        // Setting the index runs this handler again for preModel; if preModel is
                        // not in the list, IndexOf gives -1 and the search view is disabled.
                        cbModels.SelectedIndex = cbModels.Items.IndexOf(preModel);
                        return;
                    case DeviceType.XMP:
                        MessageBox.Show("The configuration function is not yet available for this media player.");
                        cbModels.SelectedIndex = cbModels.Items.IndexOf(preModel);
                        return;
                }

                upnp.SetDeviceType(type);
            }
            else
            {
                upnp.IsEnabled = false;
                return;
            }
        }

        
    }
}
