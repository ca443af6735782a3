/*
 * Keeps the application behind a product key stored as license.xml in a shared data folder, and
 * reads a machine identifier. Verify loops until that file exists and deserializes. If it does
 * not, a dialog asks for a key, which is normalised to four dash-separated groups and checked with
 * an XOR checksum. A BackgroundWorker then writes the file while a modal connecting dialog waits
 * for the worker to close it, and the next loop pass re-reads the saved file. Cancelling the
 * prompt, or a worker still busy when the dialog returns, exits the process with code 1. MachineId
 * takes the Windows machine GUID, the motherboard serial or the CPU id, whichever is found first
 * or whichever is asked for.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ZennoLix.Utility;
using ZennoLix.Net;

namespace ZennoLix.Panda
{
    #region Xml

    /// <summary>
    /// XML shape of the saved license file: a license root in the namespace below, with the key
    /// under coa and a MachineId under machineIdType.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "license", Namespace = LicenseXml.Namespace)]
    public class LicenseXml
    {
        public const String Namespace = "http://schemas.britedex.org/manager-express-1.0";

        [System.Xml.Serialization.XmlElement("coa")]
        public String Coa { set; get; }

        [System.Xml.Serialization.XmlElement("machineIdType")]
        public MachineId MachineIdType { set; get; }
    }

    /// <summary>
    /// XML shape of a license request in the same namespace, carrying the key, a product code and a
    /// hardware id.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "licenseRequest", Namespace = LicenseRequestXml.Namespace)]
    class LicenseRequestXml
    {
        public const String Namespace = "http://schemas.britedex.org/manager-express-1.0";

        [System.Xml.Serialization.XmlElement("coa")]
        public String Coa { set; get; }

        [System.Xml.Serialization.XmlElement("productCode")]
        public String ProductCode { set; get; }

        [System.Xml.Serialization.XmlElement("hardwareId")]
        public String HardwareId { set; get; }
    }

    /// <summary>
    /// A machine identifier together with the source it came from. Instances exist only when a
    /// source produced an id, because both constructors throw otherwise.
    /// </summary>
    public class MachineId
    {
        MachineIdType m_Type = MachineIdType.Unknown;
        String m_Id;

        /// <summary>
        /// Tries the Windows GUID, then the motherboard serial, then the CPU id, and returns null
        /// when none works.
        /// </summary>
        public static MachineId GetInstance()
        {
            try
            {
                return new MachineId();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses only the requested source; returns null when that source fails or when type names
        /// none of the three.
        /// </summary>
        public static MachineId GetInstance(MachineIdType type)
        {
            try
            {
                return new MachineId(type);
            }
            catch
            {
                return null;
            }
        }

        public MachineIdType Type { get { return m_Type; } }

        public String Id { get { return m_Id; } }

        private MachineId()
        {
            if (this._get_windows_id()) { return; }
            if (this._get_motherboard_id()) { return; }
            if (this._get_cpu_id()) { return; }
            throw new Exception();
        }

        private MachineId(MachineIdType type)
        {
            if (type == MachineIdType.Windows && this._get_windows_id()) { return; }
            if (type == MachineIdType.MotherBoard && this._get_motherboard_id()) { return; }
            if (type == MachineIdType.CPU && this._get_cpu_id()) { return; }
            throw new Exception();
        }

        /// <summary>
        /// Gives the type in brackets followed by the id, or N/A when the id is empty.
        /// </summary>
        public override String ToString()
        {
            return "[" + m_Type.ToString() + "]: " + (m_Id.Length > 0 ? m_Id : "N/A");
        }

        private bool _get_windows_id()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                // Passes the MachineGuid registry value through Guid, so the stored id takes
                // Guid's standard lowercase dashed form. A missing key, a missing value or a
                // non-GUID value throws into the catch.
                Guid mGUID = new Guid(key.GetValue("MachineGuid").ToString());
                m_Id = mGUID.ToString();
                m_Type = MachineIdType.Windows;
                return true;
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }

        private bool _get_motherboard_id()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_BaseBoard");
                ManagementObjectCollection moc = mc.GetInstances();
                // Takes the first board with a non-empty trimmed serial; when none is found, the
                // throw lands in the catch and the method returns false.
                foreach (ManagementObject mo in moc)
                {
                    String id = mo["SerialNumber"].ToString().Trim();
                    if (id.Length > 0)
                    {
                        m_Id = id;
                        m_Type = MachineIdType.MotherBoard;
                        return true;
                    }
                }
                throw new Exception();
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }

        private bool _get_cpu_id()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                // Same scheme as the motherboard lookup, using the first processor with a
                // non-empty ProcessorID.
                foreach (ManagementObject mo in moc)
                {
                    String id = mo["ProcessorID"].ToString().Trim();
                    if (id.Length > 0)
                    {
                        m_Id = id;
                        m_Type = MachineIdType.CPU;
                        return true;
                    }
                }
                throw new Exception();
            }
            catch
            {
                m_Type = MachineIdType.Unknown;
                return false;
            }
        }
    }

    #endregion Xml

    // It affects application's lifetime.
    public class LicenseService
    {
        /// <summary>
        /// Loop state of Verify; it decides which message the input dialog shows.
        /// </summary>
        private enum Result { Missing, ServerUnavailable, InvalidCoa, CoaRegisted, Verified }
        /// <summary>
        /// Type that implements ILicenseDialog. A new instance is created for every dialog shown,
        /// so the type needs a parameterless constructor.
        /// </summary>
        private Type m_DialogClass;

        private FileInfo m_LicenseFile;
        private Uri m_Server;
        private BackgroundWorker m_Worker;
        /// <summary>
        /// Connecting dialog currently on screen; the worker's completion handler closes it.
        /// </summary>
        private ILicenseDialog m_ConnectingDialog;

        private String m_Coa;
        private String m_ProductCode;

        private Dictionary<Char, Int32> m_CoaCharMap = new Dictionary<char, int>();

        /// <summary>
        /// Wires up the worker, sets the license path to license.xml inside allUserDataFolder and
        /// fills the checksum map; nothing is read from disk until Verify runs.
        /// </summary>
        public LicenseService(Type dialogClass, String productCode, Uri server, DirectoryInfo allUserDataFolder)
        {
            m_DialogClass = dialogClass;

            m_Worker = new BackgroundWorker();
            m_Worker.DoWork += new DoWorkEventHandler(this._backgroundworker_dowork);
            m_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._backgroundworker_completed);

            m_ProductCode = productCode;

            m_Server = server;
            m_LicenseFile = new FileInfo(Path.Combine(allUserDataFolder.FullName, "license.xml"));

            m_CoaCharMap.Add('-', -1);
            m_CoaCharMap.Add('0', 0);
            m_CoaCharMap.Add('1', 1);
            m_CoaCharMap.Add('2', 2);
            m_CoaCharMap.Add('3', 3);
            m_CoaCharMap.Add('4', 4);
            m_CoaCharMap.Add('5', 5);
            m_CoaCharMap.Add('6', 6);
            m_CoaCharMap.Add('7', 7);
            m_CoaCharMap.Add('8', 8);
            m_CoaCharMap.Add('9', 9);
            m_CoaCharMap.Add('A', 10);
            m_CoaCharMap.Add('B', 11);
            m_CoaCharMap.Add('C', 12);
            m_CoaCharMap.Add('D', 13);
            m_CoaCharMap.Add('E', 14);
            m_CoaCharMap.Add('F', 15);
            m_CoaCharMap.Add('G', 16);
            m_CoaCharMap.Add('H', 17);
            m_CoaCharMap.Add('J', 18);
            m_CoaCharMap.Add('K', 19);
            m_CoaCharMap.Add('M', 20);
            m_CoaCharMap.Add('N', 21);
            m_CoaCharMap.Add('P', 22);
            m_CoaCharMap.Add('R', 23);
            m_CoaCharMap.Add('S', 24);
            m_CoaCharMap.Add('T', 25);
            m_CoaCharMap.Add('U', 26);
            m_CoaCharMap.Add('V', 27);
            m_CoaCharMap.Add('W', 28);
            m_CoaCharMap.Add('X', 29);
            m_CoaCharMap.Add('Y', 30);
            m_CoaCharMap.Add('Z', 31);
            m_CoaCharMap.Add('I', 1);
            m_CoaCharMap.Add('L', 1);
            m_CoaCharMap.Add('O', 0);
            m_CoaCharMap.Add('Q', 0);
        }

        // Check data file for license. If there is no license file or it's no a valid license file
        // show InputDialog. Besides, set license in memory.
        // Return true if check success, otherwise, return false.
        public bool Verify()
        {
            if (m_Server == null)
            {
                return true; // No need to check
            }

            // Missing makes the first prompt the plain key request.
            Result state = Result.Missing;
            // Only a readable license file ends the loop. A failed check or a finished save loops
            // back, and cancelling or a stuck save exits the process, so whenever Verify returns
            // it returns true.
            while (state != Result.Verified)
            {
                bool show_input_dialog = false;
                // Refresh so that Exists sees a file written by the worker in the previous pass.
                m_LicenseFile.Refresh();
                if (m_LicenseFile.Exists)
                {
                    // A file that does not deserialize to LicenseXml is treated like a missing
                    // one.
                    LicenseXml manifest = Xml.DeserializeToObject(typeof(ZennoLix.Panda.LicenseXml), m_LicenseFile) as LicenseXml;
                    if (manifest == null) { show_input_dialog = true; }
                    else
                    {
                        // The stored key is accepted as it is; the format and checksum checks
                        // apply only to typed input.
                        m_Coa = manifest.Coa;
                        state = Result.Verified;
                        break; // Pass when license exists
                    }
                }
                else { show_input_dialog = true; }
                if (show_input_dialog)
                {
                    // Shows the prompt that matches the previous pass's state; cancelling ends the
                    // process with exit code 1.
                    if (!_show_input_dialog(state))
                    {
                        System.Environment.Exit(1);
                    }
                    // Decode
                    Regex r = new Regex("^[0-9a-hjkmnpr-zA-HJKMNPR-Z]{16}$", RegexOptions.CultureInvariant);
                    // Requires sixteen characters, once dashes are removed, drawn from digits and
                    // letters other than I, L, O and Q, in either case; for example
                    // abcd-1234-efgh-5678 matches.
                    if (!r.IsMatch(m_Coa.Replace("-", "")))
                    {
                        state = Result.InvalidCoa;
                        continue;
                    }
                    // Normalises to upper case and four groups. Inserting at 12, then 8, then 4
                    // keeps the earlier positions valid, so ABCD1234EFGH5678 becomes
                    // ABCD-1234-EFGH-5678.
                    m_Coa = m_Coa.ToUpperInvariant();
                    m_Coa = m_Coa.Replace("-", "");
                    m_Coa = m_Coa.Insert(12, "-");
                    m_Coa = m_Coa.Insert(8, "-");
                    m_Coa = m_Coa.Insert(4, "-");

                    // The XOR of all positive character values must be 0. Example:
                    // A0A0-0000-0000-0000 gives 10 ^ 10 = 0 and passes, while A000-0000-0000-0001
                    // gives 10 ^ 1 = 11 and is rejected.
                    Int32 checksum = 0;
                    foreach (char c in m_Coa)
                    {
                        if (m_CoaCharMap.ContainsKey(c) && m_CoaCharMap[c] > 0)
                        {
                            checksum ^= m_CoaCharMap[c];
                        }
                    }
                    if (checksum != 0)
                    {
                        state = Result.InvalidCoa;
                        continue;
                    }
                }

                // Save license file
                m_Worker.RunWorkerAsync();
                // ShowConnecting dialog is modal, so this thread will be block
                // until worker thread to call ILicenseDialog.Close
                _show_connecting_dialog();

                // A worker still running after the dialog returned means the save did not finish,
                // so the process exits. Otherwise the loop re-reads the file, which then ends it.
                if (m_Worker.IsBusy)
                {
                    System.Environment.Exit(1);
                }
            }

            return state == Result.Verified;
        }

        /// <summary>
        /// On OK, m_Coa takes the dialog's text; on cancel, m_Coa is cleared and false is returned.
        /// The dialog opens with the previous key filled in.
        /// </summary>
        private bool _show_input_dialog(Result state)
        {
            ILicenseDialog dialog = Activator.CreateInstance(m_DialogClass) as ILicenseDialog;
            if (dialog == null) { throw new ArgumentException(this.GetType().ToString() + ": Cannot create ILicenseDialog"); }

            dialog.Coa = m_Coa;
            bool ok = false;
            // Verified has no case, but Verify never calls this in that state.
            switch (state)
            {
                case Result.Missing: ok = dialog.ShowEnterCoa(); break;
                case Result.ServerUnavailable: ok = dialog.ShowEnterCoaWithServerError(); break;
                case Result.InvalidCoa: ok = dialog.ShowEnterCoaWithCoaInvalidError(); break;
                case Result.CoaRegisted: ok = dialog.ShowEnterCoaWithCoaRegisteredError(); break;
            }
            m_Coa = ok ? dialog.Coa : String.Empty;
            return ok;
        }

        /// <summary>
        /// Blocks in ShowConnecting until the completion handler closes the dialog, then exits the
        /// process if the worker is still busy.
        /// </summary>
        private void _show_connecting_dialog()
        {
            m_ConnectingDialog = Activator.CreateInstance(m_DialogClass) as ILicenseDialog;
            if (m_ConnectingDialog == null) { throw new ArgumentException(this.GetType().ToString() + ": Cannot create ILicenseDialog"); }

            m_ConnectingDialog.ShowConnecting();
            if (m_Worker.IsBusy)
            {
                System.Environment.Exit(1);
            }
        }

        private void _close_connecting_dialog()
        {
            if (m_ConnectingDialog != null)
            {
                m_ConnectingDialog.Close();
                m_ConnectingDialog = null;
            }
        }

        /// <summary>
        /// Runs on the worker thread and writes a LicenseXml holding only the key, creating the
        /// folder first. If this throws, the completion handler still only closes the dialog, and
        /// the next Verify pass decides from whatever the file then holds.
        /// </summary>
        private void _backgroundworker_dowork(object sender, DoWorkEventArgs e)
        {
            LicenseXml manifest = new LicenseXml();
            manifest.Coa = m_Coa;

            if (!m_LicenseFile.Directory.Exists)
            {
                m_LicenseFile.Directory.Create();
            }
            Xml.SerializeToXml(manifest, m_LicenseFile.FullName, LicenseXml.Namespace);
        }

        /// <summary>
        /// Raised when the worker ends, whether it succeeded or not; closing the modal dialog lets
        /// Verify continue.
        /// </summary>
        private void _backgroundworker_completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this._close_connecting_dialog();
        }
    }
}
