/*
 * Shows a page whose embedded browser, once the page has loaded, opens a fixed external
 * password-recovery web page; the page holds no other logic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Wellevio.ToolsUI
{
    public partial class FindBackPasswd : UIBasePage
    {
        public FindBackPasswd()
        {
            InitializeComponent();
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            tWebBrowser.Navigate(new Uri("https://reg.163.com/RecoverPasswd1.shtml", UriKind.Absolute));
        }
    }
}
