using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace FenraRia
{
    /// <summary>
    /// The colour picker of the older item settings window (W_ItemSetting): the Windows colour
    /// dialog, over Owner, starting from StartingColor. Only solid colours are offered, so the
    /// picked colour is always opaque.
    /// </summary>
    class ColorPickerDialog
    {
        public System.Windows.Media.Color StartingColor;
        public System.Windows.Media.Color SelectedColor;
        public Window Owner;

        /// <summary>
        /// True when the user picks a colour with OK, which is then in SelectedColor; false when
        /// the dialog is cancelled, leaving SelectedColor as it was.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new WinForms.ColorDialog())
            {
                dialog.SolidColorOnly = true;
                dialog.Color = System.Drawing.Color.FromArgb(StartingColor.A, StartingColor.R, StartingColor.G, StartingColor.B);

                WinForms.DialogResult result;
                if (Owner != null)
                {
                    var owner = new WinForms.NativeWindow();
                    owner.AssignHandle(new WindowInteropHelper(Owner).Handle);
                    try
                    {
                        result = dialog.ShowDialog(owner);
                    }
                    finally
                    {
                        owner.ReleaseHandle();
                    }
                }
                else
                {
                    result = dialog.ShowDialog();
                }

                if (result != WinForms.DialogResult.OK)
                    return false;

                SelectedColor = System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                return true;
            }
        }
    }
}
