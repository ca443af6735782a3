/*
 * Holds three strings for one time zone entry (a zone value, a code and a UI value), set together
 * by the constructor and each readable and replaceable through its own property, with no checks or
 * conversion.
 */
namespace FenraRia
{
    class Timezone
    {
        private string timezone;
        private string tzcode;
        private string ui;

        public Timezone(string timezone, string tzcode, string ui)
        {
            this.timezone = timezone;
            this.tzcode = tzcode;
            this.ui = ui;
        }
        public string ZONE
        {
            get { return timezone; }
            set { timezone = value; }
        }
        public string TZCODE
        {
            get { return tzcode; }
            set { tzcode = value; }
        }
        public string UI
        {
            get { return ui; }
            set { ui = value; }
        }
    }
}
