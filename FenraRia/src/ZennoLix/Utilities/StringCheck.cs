using System.Text.RegularExpressions;

namespace ZennoLix.Utilities
{
    public class StringCheck
    {
        #region Methods
        /// \brief Private constructor is not required
        private StringCheck() { }
        /// \brief Check IP string format. Support for IP version 4.
        /// \param[in] IP IP string
        /// \return true if the format is correct, otherwise FALSE
        public static bool IsIPString(string IP)
        {
            string ReString = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
            Regex Re = new Regex( ReString);

            if ( IP == "" ) {
                return false;
            }

            return Re.IsMatch( IP, 0 );
        }
        /// \brief Check Password string format. Only numeric or letter is valid, up to 18 characters
        /// \param[in] Password Password string
        /// \return true if the string format is correct, otherwise FALSE
        public static bool IsPasswordString(string Password)
        {
            // Accepts 0 to 18 ASCII letters or digits, so an empty password passes.
            return Regex.Match(Password, "^[0-9a-zA-Z]{0,18}$").Success;
        }


        public static bool IsHttpUrl(string Url) {
            return Regex.Match(Url, @"^(http|https):\/\/(.+@)?([a-zA-Z0-9-]+\.)+[a-zA-Z0-9-]+(:[0-9]+)?(\/[^\/]+)*\/?$").Success;
        }
        #endregion
    }
}
