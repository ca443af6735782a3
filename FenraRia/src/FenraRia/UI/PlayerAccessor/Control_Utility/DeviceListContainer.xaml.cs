/*
 * Shows a list box of Device entries, built either from given Device objects or from UUIDs matched
 * against the player manager's statuses, and reads the box back as an array. A UUID with no
 * matching status still yields an entry, made from null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections;

using ZennoLix.Panda.Controls;

namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    /// <summary>
    /// Interaction logic for DeviceListContainer.xaml
    /// </summary>
    public partial class DeviceListContainer : UserControl
    {
        public DeviceListContainer(Guid[] uuids)
        {
            InitializeComponent();
            SetDeviceList(uuids);
        }

        public DeviceListContainer(Device[] Devices)
        {
            InitializeComponent();
            foreach (Device device in Devices)
            {
                lb_Devices.Items.Add(device);
            }
        }


        /// <summary>
        /// Adds to the existing items without clearing them. Each UUID gives exactly one entry,
        /// either a Device over the first status with that UUID or a Device(null), so entries keep
        /// the input order and count: three UUIDs with one unknown still give three entries.
        /// </summary>
        public void SetDeviceList(Guid[] uuids)
        {
            foreach (Guid uuid in uuids)
            {
                Boolean isFound = false;
                foreach (ZennoLix.Panda.PlayerStatus playerCopy in ManagerService.PlayerManager.PlayerStatus)
                {
                    if (playerCopy.Uuid == uuid)
                    {
                        lb_Devices.Items.Add(new Device(playerCopy));
                        isFound = true;
                        break;
                    }
                }

                if (!isFound)
                {
                    lb_Devices.Items.Add(new Device(null));
                }
            }
        }

        /// <summary>
        /// Each item is cast to Device as the loop runs, so every item in the box must be a Device.
        /// An empty box returns an empty array.
        /// </summary>
        public Device[] GetDeviceList()
        {
            List<Device> Devices = new List<Device>();
            foreach (Device device in (IEnumerable)lb_Devices.Items)
            {
                Devices.Add(device);
            }
            return Devices.ToArray();
        }

    }
}
