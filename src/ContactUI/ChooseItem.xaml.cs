/*
 * Lets the user pick one of a contact's several e-mail addresses. The contact is looked up from
 * the ID query parameter and its addresses are listed. Tapping one stores it and goes back, and on
 * leaving the page the choice is handed to the page being returned to, either ContactMainUI or
 * SearchContact.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using Wellevio.Dao;

namespace Wellevio.ContactUI
{
    /// <summary>
    /// 联系人有多个邮件地址时选择其中一个，交回联系人主页或搜索页
    /// </summary>
    public partial class ChooseItem : UIBasePage
    {
        private string SelectedMail;

        public ChooseItem()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IDictionary<string, string> dict = NavigationContext.QueryString;
            int id;
            // A missing or non-numeric ID, or an unknown contact, leaves the name and the list
            // empty.
            if (dict.ContainsKey("ID") && Int32.TryParse(dict["ID"], out id))
            {
                Contact c = ContactDao.FindContactByID(id);
                if (c != null)
                {
                    tNameLabel.Text = c.FriendName;
                    tItemList.ItemsSource = c.Email;
                }
            }
            base.OnNavigatedTo(e);
        }

        private void tItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedMail = tItemList.SelectedItem as string;
            // SelectedItem is null when the selection is cleared, so only a real address triggers
            // the return.
            if (SelectedMail != null)
            {
                NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // e.Content is the page being navigated to. If the user backs out without choosing,
            // null is handed over, and ContactMainUI then stays put because it only bounces back
            // on a non-null SelectedMail.
            if (e.Content is ContactMainUI)
            {
                (e.Content as ContactMainUI).SelectedMail = SelectedMail;
            }
            else if (e.Content is SearchContact)
            {
                (e.Content as SearchContact).SelectedMail = SelectedMail;
            }
            base.OnNavigatedFrom(e);
        }
    }
}
