/*
 * Supplies application-wide settings: a fixed set of product values computed once from CommonAPI
 * and the local data folder, plus one user-changeable value, the last export mode, stored in a
 * "settings" file inside that data folder. The constructor registers both default tables before
 * loading, and each property reads or writes one entry by key.
 */
using System;
using System.IO;

namespace FenraRia
{
    public class AMSettings : ZennoLix.SettingsBase
    {
        /// <summary>
        /// Keys and defaults alternate: each even index is a key and the next index holds its
        /// default. dataDir resolves to LocalApplicationData\&lt;manufacturer&gt;\&lt;product
        /// name&gt;.
        /// </summary>
        private static readonly string[] c_FixNameDefault = new string[]{
			"productId", CommonAPI.GetProductId(),
			"manufacturer", CommonAPI.GetManufacturer(),
			"productName", CommonAPI.GetProductName(),
			"productNickname", CommonAPI.GetProductNickname(),
			"updateServer", CommonAPI.GetUpdateServer(),
			"playerDefaultPassword", CommonAPI.GetPlayerDefaultPassword(),
			"dataDir", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + CommonAPI.GetManufacturer(), CommonAPI.GetProductName())
		};
        /// <summary>
        /// The default is the name of the LAN enum member, so LastUserExportMode holds the export
        /// mode as its enum name in text.
        /// </summary>
        private static readonly string[] c_VarNameDefault = new string[] { "lastUserExportMode", Export.ExportMode.LAN.ToString() };
        public AMSettings()
        {
            InitFixSettings(AMSettings.c_FixNameDefault);
            InitVarSettings(AMSettings.c_VarNameDefault);
            // DataDir is read here, so the fixed defaults containing "dataDir" must already be
            // registered. The variable settings file then sits inside the product's data folder.
            this.SetVarSettingsFile(Path.Combine(DataDir, "settings"));
            base.Load();
        }
        public string ProductId
        {
            get
            {
                return base.GetValue("productId");
            }
        }
        public string Manufacturer
        {
            get
            {
                return base.GetValue("manufacturer");
            }
        }
        public string ProductName
        {
            get
            {
                return base.GetValue("productName");
            }
        }
        public string ProductNickname
        {
            get
            {
                return base.GetValue("productNickname");
            }
        }
        public string UpdateServer
        {
            get
            {
                return base.GetValue("updateServer");
            }
        }
        public string DataDir
        {
            get
            {
                return base.GetValue("dataDir");
            }
        }
        public string PlayerDefaultPassword
        {
            get
            {
                return base.GetValue("playerDefaultPassword");
            }
        }
        public string LastUserExportMode
        {
            get
            {
                return base.GetValue("lastUserExportMode");
            }
            set
            {
                // This is the only setter; every other property here is read-only.
                base.SetValue("lastUserExportMode", value);
            }
        }
        
    }
}
