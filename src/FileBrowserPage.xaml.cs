/*
 * Hosts a file browser control and opens the document viewer for the file the user selects. The
 * file's full path is passed to the viewer Base64-encoded in the fp query value. The browser is
 * told to refresh only on the page's first navigation, not when the user comes back to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Wellevio
{
    public partial class FileBrowserPage : PhoneApplicationPage
    {
        /// <summary>
        /// True from construction until the first OnNavigatedTo, which tells the first visit apart
        /// from later returns.
        /// </summary>
        bool IsNewOpen;
        public FileBrowserPage()
        {
            InitializeComponent();
            IsNewOpen = true;
        }
        void fileBrowser1_SelectChanged(object sender, FileBrowserEventArg e)
        {
            if (e.Result != null)
            {
                File oFile = e.Result;
                string sFilePath = oFile.Name;
                // Path and Name are joined directly with no separator added, so a separator must
                // already end Path. A null Path uses the bare name.
                if (oFile.Path != null)
                    sFilePath = oFile.Path + oFile.Name;

                string sPath = string.Format("/DocViewPage.xaml?fp={0}", Utility.SpecialBase64Encode(sFilePath));

                NavigationService.Navigate(new Uri(sPath, UriKind.Relative));
                
            }
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only the first visit refreshes; returning from the viewer keeps the browser's
            // current listing.
            if (IsNewOpen)
            {
                fileBrowser1.IsNeedRefresh = true;
                IsNewOpen = false;
            }
            else
            {
                fileBrowser1.IsNeedRefresh = false;
            } 
        }
    }
}
