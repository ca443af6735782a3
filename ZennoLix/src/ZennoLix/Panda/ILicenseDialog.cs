/*
 * Describes a dialog for entering a Coa string; each ShowEnterCoa variant returns a bool, and
 * Close ends the dialog.
 */
using Microsoft.Win32;

namespace ZennoLix.Panda
{
    public interface ILicenseDialog
    {
        string Coa { get; set; }

        void ShowConnecting();
        bool ShowEnterCoa();
        bool ShowEnterCoaWithServerError();
        bool ShowEnterCoaWithCoaInvalidError();
        bool ShowEnterCoaWithCoaRegisteredError();

        void Close();
    }
}
