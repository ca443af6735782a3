/*
 * Dialog that collects player IP addresses. Typing Return, clicking the add button or clicking the
 * final add-players button each send the text box contents through AddIPtoList. That method checks
 * the format with StringCheck.IsIPString, skips addresses already shown in the list box, and
 * mirrors accepted ones into IPList. The add-players button copies IPList into IPs, which callers
 * read, and closes the dialog as accepted only when at least one address was collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ZennoLix.Panda.Controls;
using ZennoLix.Utility;


namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    public partial class AddPlayerDialog : Window
    {

        public AddPlayerDialog()
        {
            InitializeComponent();
        }

        public string[] IPs;

        List<string> IPList = new List<string>();

        private void btn_Add_IP_Click(object sender, RoutedEventArgs e)
        {
            AddIPtoList(txb_IP.Text);
        }

        private void AddIPtoList(string IP)
        {

            //Check and add
            if (StringCheck.IsIPString(IP))
            {
                if (!lb_IPLIst.Items.Contains(IP))
                {
                    lb_IPLIst.Items.Add(IP);
                    IPList.Add(IP);
                }
                txb_IP.Text = GetIPPrefix(IP);
                //Reset error message text block
                tb_Valiadate_msg.Text = string.Empty;
            }
            else
            {
                // An invalid entry adds nothing and leaves the typed text in place so it can be
                // corrected.
                tb_Valiadate_msg.Text = Application.Current.FindResource("Text.Config.InvalidIp").ToString();
            }

            //Restore focus and cursor
            txb_IP.Focus();
            txb_IP.SelectionStart = txb_IP.Text.Length;
        }

        private static string GetIPPrefix(string IP)
        {
            var subIPStrings = (IP.Split('.'));
            return IP.Substring(0,(IP.Length - subIPStrings[3].Length));
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_Add_Players_Click(object sender, RoutedEventArgs e)
        {
            // The text still in the box is tried first, so an address typed but not yet added is
            // included. If that text is invalid, addresses collected earlier are still returned.
            AddIPtoList(txb_IP.Text);

            IPs = IPList.ToArray();
            // With no addresses, DialogResult stays unset and the window remains open.
            if (IPs.Length > 0)
            {
                this.DialogResult = true;
            }
        }

        private void txb_IP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddIPtoList(txb_IP.Text);
            }
        }
    }
}
