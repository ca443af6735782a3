/*
 * Regex checks for IPv4 text, short alphanumeric passwords and http or https URLs.
 */
using System;
using System.Text.RegularExpressions;

namespace ZennoLix.Utility
{
    public class StringCheck
    {
        private StringCheck() { }

        public static bool IsIPString(String IP)
        { 
            String pattern="^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])"+
            "(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$"; 
            Regex r=new Regex(pattern); 
            if(IP=="")
                return false;
            return r.IsMatch(IP,0);
        }

        public static bool IsPasswordString(String Password)
        {
            // Zero to eight letters or digits; an empty string passes.
            return Regex.Match(Password, "^[0-9a-zA-Z]{0,8}$").Success;
        }

        public static bool IsHttpUrl(string Url)
        {
            return Regex.Match(Url, "^(http|https):\\/\\/(.+@)?([a-zA-Z0-9-]+\\.)+[a-zA-Z0-9-]+(:[0-9]+)?(\\/[^\\/]+)*\\/?$").Success;
        }
    }
}
