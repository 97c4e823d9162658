/*
 * Shows the contact list, filtered as the user types, and opens a contact's detail page when one
 * is tapped. When the page is opened with the query action=selectMailAddress, it works as a picker
 * instead. A contact with one address stores it in SelectedMail and goes back. A contact with
 * several addresses hands the choice to the ChooseItem page. The picked address reaches the
 * ContactMainUI page in OnNavigatedFrom. Filtering runs through the static MatchFuncClass.key,
 * which LoadSearchResult sets before the match predicate is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Wellevio.Dao;
namespace Wellevio.ContactUI
{
    public partial class SearchContact : UIBasePage
    {
        /// <summary>
        /// Set only in OnNavigatedTo and reset on every arrival, so a plain visit never inherits
        /// selection mode from an earlier one.
        /// </summary>
        bool bSelectMode = false;
        /// <summary>
        /// A non-null value means a chosen address is waiting to be handed back; it is cleared once
        /// it has been given to ContactMainUI.
        /// </summary>
        public string SelectedMail { get; set; }
        public SearchContact()
        {
            InitializeComponent();
        }

        private void tContactList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lstBox = sender as ListBox;
            Contact oContact = lstBox.SelectedItem as Contact;
            if (oContact == null)
                return;
            if (bSelectMode)
            {
                // In selection mode, a contact with a null or empty Email list is ignored, so
                // tapping it does nothing.
                if (oContact.Email != null && oContact.Email.Count > 0)
                {
                    if (oContact.Email.Count == 1)
                    {
                        SelectedMail = oContact.Email.ElementAt(0);
                        this.NavigationService.GoBack();
                    }
                    else
                    {
                        // With two or more addresses, the pick is left to the ChooseItem page,
                        // which is told which contact by its ID.
                        string sPath = "/ContactUI/ChooseItem.xaml?";
                        sPath += string.Format("ID={0}", oContact.ID);
                        NavigationService.Navigate(new Uri(sPath, UriKind.Relative));
                    }
                }
            }
            else
            {
                string sPath = "/ContactUI/ContactDetail.xaml?";
                sPath += string.Format("ID={0}", oContact.ID);
                NavigationService.Navigate(new Uri(sPath, UriKind.Relative));
            }
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The address is handed over only when the next page is ContactMainUI, and it is then
            // cleared so it cannot be delivered twice.
            if (bSelectMode && e.Content is ContactMainUI && SelectedMail != null)
            {
                (e.Content as ContactMainUI).SelectedMail = SelectedMail;
                SelectedMail = null;
            }
            base.OnNavigatedFrom(e);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            bSelectMode = false;
            IDictionary<string, string> parameters = this.NavigationContext.QueryString;
            if (parameters.ContainsKey("action") && parameters["action"] == "selectMailAddress")
            {
                bSelectMode = true;
            }
            // If an address was already chosen when this page comes back into view, it steps back
            // again at once, so the user lands past this page.
            if (SelectedMail != null)
            {
                NavigationService.GoBack();
            }

            base.OnNavigatedTo(e);
        }

        private void tKeyEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadSearchResult(tKeyEdit.Text);
        }

        private void LoadSearchResult(string key)
        {
            List<Contact> lstContact = ContactDao.GetAll163Contacts();
            // A null, empty or all-whitespace key shows every contact unfiltered.
            if (key != null && key.Trim().Length > 0)
            {
                // MatchFunc reads this static key. The List constructor enumerates the Where
                // result immediately, so the filter runs while this key is still in place.
                MatchFuncClass.key = key;
                var oResult = lstContact.Where(MatchFuncClass.MatchFunc);
                List<Contact> oResultList = new List<Contact>(oResult);
                lstContact = oResultList;
            }
            tContactList.ItemsSource = lstContact;
            tContactList.InvalidateArrange();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // On first load the text box is usually empty, so the full list is shown until the
            // user types.
            tKeyEdit.Focus();
            LoadSearchResult(tKeyEdit.Text);
        }
    }

    /// <summary>
    /// Prefix matcher used as the Where predicate. A contact matches when the key starts FriendName
    /// (case-sensitive) or FriendNamePinYin (case-insensitive). For example, key "li" matches
    /// pinyin "LiMing", because "liming" begins with "li".
    /// </summary>
    class MatchFuncClass
    {
        public static string key { get; set; }
        public static bool MatchFunc(Contact c)
        {
            if (key == null || key.Trim().Length <= 0)
                return true;

            if (c.FriendName != null && c.FriendName.Length > 0)
            {
                int i = 0;
                string sContent = c.FriendName;
                // The loop counts leading characters that agree. Reaching key.Length means the
                // whole key is a prefix. A name shorter than the key stops early, so name "Li"
                // with key "Lin" ends at i=2 and fails. The untrimmed key is compared, so leading
                // spaces count.
                for (i = 0; i < sContent.Length && i < key.Length; i++)
                {
                    if (sContent.ElementAt(i) != key.ElementAt(i))
                        break;
                }
                if (i >= key.Length)
                    return true;
            }

            if (c.FriendNamePinYin != null)
            {
                // Both sides are lowercased so the pinyin comparison ignores case.
                string sContent = c.FriendNamePinYin.ToLower();
                string sKey = key.ToLower();
                int iPos = 0;
                for (iPos = 0; iPos < sContent.Length && iPos < sKey.Length; iPos++)
                {
                    if (sContent.ElementAt(iPos) != sKey.ElementAt(iPos))
                        break;
                }
                if (iPos >= sKey.Length)
                    return true;
            }

            return false;
        }
    }
}
