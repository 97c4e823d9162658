/*
 * Shows one contact's details and lets the user replace the contact's picture. OnNavigatedTo reads
 * the contact ID from the query string, and the Loaded handler then looks the contact up through
 * ContactDao, fills the name, shows or collapses the mail and phone sections, and asks the shared
 * ContactImageMgr for a picture keyed by the contact's name. The picture button hands
 * CameraResultHandle to CameraService as a callback, which saves the returned bitmap under the
 * displayed name and shows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;
using Wellevio.Dao;
namespace Wellevio.ContactUI
{
    public partial class ContactDetail : UIBasePage
    {
        /// <summary>
        /// Contact to display; stays 0 when the query string has no usable ID.
        /// </summary>
        private int mContactID = 0;
        public ContactDetail()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCotactDetail();
        }

        private void LoadCotactDetail()
        {
            // Relies on OnNavigatedTo having set mContactID; the framework calls it before the
            // page's Loaded event.
            Contact c = ContactDao.FindContactByID(mContactID);
            tNameLabel.Text = c.FriendName;
            // Each list section is shown only when its list exists and has at least one entry;
            // otherwise the whole panel is collapsed.
            if (c.Email != null && c.Email.Count > 0)
            {
                tMailPanel.Visibility = System.Windows.Visibility.Visible;
                tMailList.ItemsSource = c.Email;
                tMailList.InvalidateArrange();
            }
            else
            {
                tMailPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (c.FriendTel != null && c.FriendTel.Count > 0)
            {
                tPhonePanel.Visibility = System.Windows.Visibility.Visible;
                tPhoneList.ItemsSource = c.FriendTel;
                tPhoneList.InvalidateArrange();
            }
            else
            {
                tPhonePanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            ContactImageMgr mgr = ContactImageMgr.GetContactImgMgrInstance();
            if (mgr != null)
            {
                // Pictures are keyed by FriendName, the same key CameraResultHandle saves under;
                // when no picture is found the image keeps its current source.
                ImageSource img = mgr.GetImageByName(c.FriendName);
                if (img != null)
                {
                    tUserImage.Source = (ImageSource)img;
                }
            }

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Reset on each navigation so an ID from an earlier visit cannot carry over; a
            // non-numeric ID is swallowed below and leaves 0.
            mContactID = 0;

            IDictionary<string, string> dict = NavigationContext.QueryString;
            if (dict.ContainsKey("ID"))
            {
                string s = dict["ID"];
                try
                {
                    mContactID = Int32.Parse(s);
                }
                catch
                {
                    ;
                }
            }
            base.OnNavigatedTo(e);
        }

        private void tSelectImageBtn_Click(object sender, RoutedEventArgs e)
        {
            CameraService cmService = new CameraService();
            if (cmService != null)
            {
                cmService.Invork(new CameraService.CameraResultHandle(CameraResultHandle));
            }
        }

        private void CameraResultHandle(WriteableBitmap aWriteableBitmap)
        {
            if (aWriteableBitmap != null)
            {
                ContactImageMgr mgr = ContactImageMgr.GetContactImgMgrInstance();
                if (mgr != null)
                {
                    // The file is keyed by the name shown on screen, which LoadCotactDetail set
                    // from FriendName; an empty name skips saving.
                    String name = tNameLabel.Text;
                    if (name == null || name.Length <= 0)
                    {
                        return;
                    }
                    // Saving also updates the manager's cache, so the following lookup returns
                    // this bitmap without reading the file back.
                    mgr.SaveImageToFile(name, aWriteableBitmap);
                    ImageSource img = mgr.GetImageByName(name);
                    if (img != null)
                    {
                        tUserImage.Source = (ImageSource)img;
                    }
                }
            }
        }
    }
}
