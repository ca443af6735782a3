/*
 * Holds one color as four ARGB bytes and reflects it in a combo box of swatches. Setting the color
 * through any of its three views stores the bytes and calls _show, which selects the swatch with
 * an equal color or else puts the color into the custom item. When the user picks an item,
 * _selection_changed either adopts that swatch's color or opens a WinForms color dialog seeded
 * with the current color and ColorDialogCustoms. On OK the dialog's color is stored and
 * ColorDialogCustomsChanged is raised if the custom colors differ; on cancel the previous color is
 * reselected.
 */
namespace ZennoLix.Panda.Controls
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Drawing = System.Drawing;
    using WinForms = System.Windows.Forms;

    #endregion

    #region PickColorButton

    public partial class PickColor10 : UserControl
    {
        #region ColorDialogCustomsChanged

        public static readonly RoutedEvent ColorDialogCustomsChangedEvent =
            EventManager.RegisterRoutedEvent(
                "ColorDialogCustomsChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PickColor10));

        public event RoutedEventHandler ColorDialogCustomsChanged
        {
            add { AddHandler(ColorDialogCustomsChangedEvent, value); }
            remove { RemoveHandler(ColorDialogCustomsChangedEvent, value); }
        }
        #endregion

        #region ColorDialogOpening

        public static readonly RoutedEvent ColorDialogOpeningEvent =
            EventManager.RegisterRoutedEvent(
                "ColorDialogOpening",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(PickColor10));

        public event RoutedEventHandler ColorDialogOpening
        {
            add { AddHandler(ColorDialogOpeningEvent, value); }
            remove { RemoveHandler(ColorDialogOpeningEvent, value); }
        }
        #endregion

        #region WindowFormColor

        /// <summary>
        /// Both setters write the same four bytes, so WindowFormColor and WpfColor always read back
        /// the same ARGB value.
        /// </summary>
        public Drawing.Color WindowFormColor
        {
            get { return Drawing.Color.FromArgb(m_A, m_R, m_G, m_B); }
            set
            {
                m_A = value.A;
                m_R = value.R;
                m_G = value.G;
                m_B = value.B;

                _show();
            }
        }
        private byte m_A, m_R, m_G, m_B;
        #endregion

        #region WpfColor

        public Color WpfColor
        {
            get { return Color.FromArgb(m_A, m_R, m_G, m_B); }
            set
            {
                m_A = value.A;
                m_R = value.R;
                m_G = value.G;
                m_B = value.B;

                _show();
            }
        }
        #endregion

        #region HtmlColor

        public string HtmlColor
        {
            // ColorTranslator.ToHtml gives a known color's name (for example "Red") or "#RRGGBB",
            // so the alpha byte is not part of the string.
            get { return Drawing.ColorTranslator.ToHtml(this.WindowFormColor); }
            // The parse result is dropped, so an empty or invalid string leaves the current color
            // as it was.
            set { this.TryParseHtmlColor(value); }
        }
        #endregion

        #region ColorDialogCustoms

        /// <summary>
        /// Starts empty, so the first OK from the dialog counts as a change as soon as the dialog
        /// returns any custom colors.
        /// </summary>
        public int[] ColorDialogCustoms = new int[0];
        #endregion

        #region Constructor

        public PickColor10()
        {
            this.InitializeComponent();
        }
        #endregion

        #region TryParseHtmlColor

        public bool TryParseHtmlColor(string color)
        {
            try
            {
                // A null string throws here and lands in the catch, so both null and "" return
                // false without changing the color.
                if (color.Length <= 0)
                    return false;

                // FromHtml throws on text it cannot read, which the catch turns into false.
                this.WindowFormColor = Drawing.ColorTranslator.FromHtml(color);
                this._show();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region _show

        private void _show()
        {
            // Only items whose content is a ColorBox with a brush are compared; the comparison
            // uses all four channels, so a swatch with a different alpha is not matched.
            foreach (ComboBoxItem item in ComboBox.Items)
            {
                var color_box = item.Content as ColorBox;

                if(color_box != null && color_box.SolidColorBrush != null)
                    if (WpfColor.Equals(color_box.SolidColorBrush.Color))
                    {
                        ComboBox.SelectedItem = item;
                        return;
                    }
            }
           
            // No swatch matched, so the color is shown in the custom box and that item is selected
            // instead.
            CustomColorBox.SolidColorBrush = new SolidColorBrush(WpfColor);
            ComboBox.SelectedItem = this.CustomCbxItem;
        }
        #endregion

        #region (EventHandler) _selection_changed

        private void _selection_changed(object sender, SelectionChangedEventArgs e)
        {
            var item = this.ComboBox.SelectedItem as ComboBoxItem;
            if (item == null)
                return;

            // predefined color
            var color_box = item.Content as ColorBox;
            if (color_box != null)
            {
                // The setter calls _show, which reselects this same swatch because its color is
                // now equal.
                this.WpfColor = color_box.SolidColorBrush.Color;
                return;
            }

            // custom color
            var text_block = item.Content as TextBlock;
            if (text_block != null)
            {
                // Only an item whose content is a TextBlock opens the dialog; any other content is
                // ignored.
                using (var dialog = new WinForms.ColorDialog())
                {
                    dialog.SolidColorOnly = true;
                    dialog.Color = WindowFormColor;
                    dialog.CustomColors = ColorDialogCustoms;

                    if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                    {
                        WindowFormColor = dialog.Color;

                        // Compares entry by entry; the first index past the stored array or
                        // holding a different value replaces the whole array and raises the event
                        // once. Example: stored is empty and the dialog returns colors, so i = 0
                        // is already past the end.
                        for (int i = 0; i < dialog.CustomColors.Length; ++i)
                        {
                            if (i >= ColorDialogCustoms.Length || dialog.CustomColors[i] != ColorDialogCustoms[i])
                            {
                                ColorDialogCustoms = dialog.CustomColors;
                                this.RaiseEvent(new RoutedEventArgs(ColorDialogCustomsChangedEvent));
                                break;
                            }
                        }

                    }
                    else
                    {
                        // Cancel leaves the custom item selected, so _show moves the selection
                        // back to the item matching the unchanged color.
                        _show();
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
