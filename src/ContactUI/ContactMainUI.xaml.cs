/*
 * Shows the address book grouped by the first letter of each name, downloading it on the first
 * visit. In normal mode, tapping a contact opens its details. With action=selectMailAddress it
 * becomes a picker for the mail-writing page. A single address returns at once. Several addresses
 * go through ChooseItem, which writes SelectedMail back here. OnNavigatedTo then immediately goes
 * back again, and OnNavigatedFrom delivers the address to NewWriteMail. SearchContact keeps the
 * same mode through its query parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Wellevio.Dao;
using Wellevio.MailUI;

namespace Wellevio.ContactUI
{
    /// <summary>
    /// 联系人主页：第一次打开时下载通讯录，按姓名拼音首字母分组显示；
    /// 写邮件选择地址时（action=selectMailAddress）把选中的地址交回写邮件页
    /// </summary>
    public partial class ContactMainUI : UIBasePage
    {
        /// <summary>
        /// Set from the query string on every arrival, so it reflects how this page instance was
        /// opened.
        /// </summary>
        bool bSelectMode = false;
        public string SelectedMail { get; set; }
        private ContactUIModel mModel = new ContactUIModel();

        public ContactMainUI()
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton searchButton = new ApplicationBarIconButton();
            searchButton.IconUri = new Uri("Assets/appbar.feature.search.rest.png", UriKind.Relative);
            searchButton.Text = "搜索";
            searchButton.Click += new EventHandler(SearchBtnClick);
            ApplicationBar.Buttons.Add(searchButton);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IDictionary<string, string> parameters = this.NavigationContext.QueryString;
            bSelectMode = parameters.ContainsKey("action") && parameters["action"] == "selectMailAddress";
            // A non-null value here means ChooseItem has just returned an address, so the page
            // steps straight back to the mail-writing page without showing the list.
            if (SelectedMail != null)
            {
                NavigationService.GoBack();
            }
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (bSelectMode && e.Content is NewWriteMail && SelectedMail != null)
            {
                (e.Content as NewWriteMail).mMailAddressSelected = SelectedMail;
                // The address is cleared after delivery so that a later return to this page does
                // not bounce back again.
                SelectedMail = null;
            }
            base.OnNavigatedFrom(e);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (ContactDao.IsFirstDownContact())
            {
                MailContacts contacts = new MailContacts();
                contacts.m_downloadHandler = OnContactsDownloaded;
                tProgressBar.Visibility = Visibility.Visible;
                contacts.Download163Contacts();
            }
            else
            {
                LoadContacts();
            }
        }

        private void OnContactsDownloaded(object sender, ContactHandlerArgs e)
        {
            // Progress reports are ignored. Only a final state hides the progress bar, and that
            // work is posted to the dispatcher before it touches controls.
            if (e.States == States.Downloading)
            {
                return;
            }
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                tProgressBar.Visibility = Visibility.Collapsed;
                if (e.States == States.Failed)
                {
                    MessageBox.Show("下载通讯录失败", "提示", MessageBoxButton.OK);
                }
                // The list is loaded even after a failed download, so whatever is already stored
                // is still shown.
                LoadContacts();
            });
        }

        private void LoadContacts()
        {
            mModel.LoadContactGroups();
            // Empty letter groups are dropped so that only headings with contacts appear.
            tGroupList.ItemsSource = mModel.Where(g => g.HasItems).ToList();
        }

        private void tContactList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lstBox = sender as ListBox;
            Contact oContact = lstBox.SelectedItem as Contact;
            if (oContact == null)
                return;
            // Clearing the selection lets the same contact be tapped again. It also raises this
            // handler a second time with no selected item, which the null check above absorbs.
            lstBox.SelectedIndex = -1;
            if (bSelectMode)
            {
                // A contact with no addresses is ignored in select mode.
                if (oContact.Email != null && oContact.Email.Count > 0)
                {
                    if (oContact.Email.Count == 1)
                    {
                        SelectedMail = oContact.Email.ElementAt(0);
                        this.NavigationService.GoBack();
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri(string.Format("/ContactUI/ChooseItem.xaml?ID={0}", oContact.ID), UriKind.Relative));
                    }
                }
            }
            else
            {
                NavigationService.Navigate(new Uri(string.Format("/ContactUI/ContactDetail.xaml?ID={0}", oContact.ID), UriKind.Relative));
            }
        }

        private void SearchBtnClick(object sender, EventArgs e)
        {
            string sPath = "/ContactUI/SearchContact.xaml";
            if (bSelectMode)
            {
                // The select mode is passed on so that a pick made from the search page reaches
                // the mail-writing page in the same way.
                sPath += "?action=selectMailAddress";
            }
            NavigationService.Navigate(new Uri(sPath, UriKind.Relative));
        }
    }
}
