/*
 * A WPF control that shows one chosen device model as text and an image, with a pop-up menu of
 * model entries built from the settings' product models. Clicking the control opens the menu, and
 * picking an entry only raises ModelPreviewChangedEvent with that type; the shown model changes
 * only when SelectModel is called. SetAvailableModels rebuilds the menu and then removes every
 * type not in the given list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FenraRia.UI.PlayerAccessor.Control_Utility {

    public class ModelPreviewChangedEventArgs : EventArgs {
        /// <summary>
        /// Stays Unknown when the parameterless constructor is used.
        /// </summary>
        public ZennoLix.Panda.DeviceType Type = ZennoLix.Panda.DeviceType.Unknown;

        public ModelPreviewChangedEventArgs(ZennoLix.Panda.DeviceType type) {
            Type = type;
        }

        public ModelPreviewChangedEventArgs() { }
    }

    /// <summary>
    /// Interaction logic for ModelSelector.xaml
    /// </summary>
    public partial class ModelSelector:UserControl {


        /// <summary>
        /// Each item is a MenuItem whose Header is a ModelItem_small, and the other methods cast
        /// Header on that basis.
        /// </summary>
        private ContextMenu m_ModelMenu = new ContextMenu();
        private ZennoLix.Panda.DeviceType m_CurrentType = ZennoLix.Panda.DeviceType.Unknown;

        /// <summary>
        /// Write-only, and it just shows or hides the arrow; _reset_models makes the arrow visible
        /// again, so SetAvailableModels undoes a false setting.
        /// </summary>
        public bool Selectable {
            set {
                img_arrow.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ZennoLix.Panda.DeviceType FirstModelMenuItem {
            get {
                // Fails when the menu has no items.
                return ((ModelItem_small)((MenuItem)m_ModelMenu.Items[0]).Header).Type;
            }
        }
        public ModelSelector() {
            InitializeComponent();
            _reset_models();
        }

        private void _reset_models() {
            img_arrow.Visibility = Visibility.Visible;
            m_ModelMenu.Items.Clear();

            MenuItem MenuitemModel;
            // Entries follow the settings order, and Unknown types are left out.
            foreach (var model in ManagerService.Settings.ProductModels) {
                if (model.Type != ZennoLix.Panda.DeviceType.Unknown) {
                    MenuitemModel = new MenuItem();
                    MenuitemModel.Header = new ModelItem_small(model.Type, CommonAPI.ModelIcon(model.Type), model.Name);
                    m_ModelMenu.Items.Add(MenuitemModel);
                    MenuitemModel.Click += new RoutedEventHandler(Menuitem_Click);
                }
            }
        }

        private void _disable_model(ZennoLix.Panda.DeviceType type) {
            int index = -1;
            ModelItem_small item;
            // The index is found first and removed after the loop, because removing inside foreach
            // would change the collection while it is being enumerated.
            foreach (MenuItem menu in m_ModelMenu.Items) {
                item = menu.Header as ModelItem_small;
                if (item.Type == type) {
                    index = m_ModelMenu.Items.IndexOf(menu);
                    break;
                }
            }

            if (index >= 0) {
                m_ModelMenu.Items.RemoveAt(index);
                // If the shown model is removed and entries remain, the first remaining entry is
                // shown; if none remain, the display keeps the removed model.
                if (m_CurrentType == type && m_ModelMenu.Items.Count > 0) {
                    SelectModel(FirstModelMenuItem);
                }
            }
        }

        public void SetAvailableModels(List<ZennoLix.Panda.DeviceType> list) {
            _reset_models();
            // Example: settings A, B, C, list {B}, current A; the reset gives A, B, C, removing A
            // selects B, and removing C leaves only B.
            foreach (var model in ManagerService.Settings.ProductModels) {
                if (!list.Contains(model.Type)) {
                    _disable_model(model.Type);
                }
            }
        }

        public bool IsAvailableModel(ZennoLix.Panda.DeviceType type) {
            ModelItem_small item;
            foreach (MenuItem menu in m_ModelMenu.Items) {
                item = (ModelItem_small)menu.Header;
                if (type == item.Type) return true;
            }
            return false;
        }

        public void SelectModel(ZennoLix.Panda.DeviceType type) {
            // Only types still in the menu can be shown.
            if (!IsAvailableModel(type)) throw new ArgumentException("Type " + type + " is not avaible.");

            ModelItem_small item;
            // There is no break, so with duplicate types the last match sets the display.
            foreach (MenuItem menu in m_ModelMenu.Items) {
                item = menu.Header as ModelItem_small;
                if (type == item.Type) {
                    txtModel.Text = item.txtModel.Text;
                    imgModel.Source = item.imgModel.Source;
                    m_CurrentType = type;
                }
            }
        }

        private void ModelSelector_Click(object sender, RoutedEventArgs e) {
            m_ModelMenu.PlacementTarget = this;
            m_ModelMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            m_ModelMenu.IsOpen = true;
        }

        public event ModelPreviewChangedEventHandler ModelPreviewChangedEvent;

        private void Menuitem_Click(object sender, RoutedEventArgs e) {
            MenuItem menu = sender as MenuItem;
            if (menu == null) return;
            ModelItem_small item = menu.Header as ModelItem_small;
            if (item == null) return;
            // Nothing happens when no handler is attached.
            if (ModelPreviewChangedEvent != null) ModelPreviewChangedEvent(this, new ModelPreviewChangedEventArgs(item.Type));
        }
    }
}
