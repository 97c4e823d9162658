/*
 * Supplies the data behind a contact list grouped by first letter. ContactUIModel fills itself
 * with one ContactInGroup per key, '#' and then a to z, and places each contact from ContactDao
 * into the group chosen by Contact.GetNameKey. The two value converters serve bindings: one
 * substitutes a default person image when a value is null, the other colours a group by whether it
 * has members. LoadContactsFromDB builds a fixed in-memory list of eleven contacts and does not
 * use ContactDao.
 */
using Wellevio.Dao;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Wellevio.ContactUI.Converter
{
    public class PersonImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null value passes through unchanged; only null becomes the person image from
            // the Assets folder.
            if (value != null) {
                return value;
            }

            ImageSource imageSource = new BitmapImage(new Uri("/Assets/person.png", UriKind.Relative));
            return imageSource;
        }

        /// <summary>
        /// One-way converter: converting back yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

namespace Wellevio.ContactUI
{
    /// <summary>
    /// Key holds the group's label character; HasItems lets bindings tell empty groups from filled
    /// ones.
    /// </summary>
    public class ContactInGroup : System.Collections.ObjectModel.ObservableCollection<Contact>
    {
        public ContactInGroup(string category)
        {
            this.Key = category;
        }

        public string Key
        {
            get;
            set;
        }

        public bool HasItems
        {
            get
            {
                return Count > 0;
            }
        }
    }

    public class ContactUIModel: ObservableCollection<ContactInGroup>
    {
        /// <summary>
        /// Group keys in display order: '#' first, then a to z, giving 27 groups that are all
        /// created even when empty.
        /// </summary>
        private static readonly string Groups = "#abcdefghijklmnopqrstuvwxyz";

        public void LoadContactGroups()
        {
            // Clearing first makes a repeated call rebuild the groups instead of adding a second
            // set.
            this.Clear();
            
            ContactDao.Reload163ContactsFromDB();
            List<Contact> Contacts = ContactDao.GetAll163Contacts();

            // If ContactDao returns null, the collection stays empty, with no groups at all.
            if (Contacts != null) {
                // This local Groups hides the static string, so the loop below writes
                // ContactUIModel.Groups to reach the string.
                Dictionary<String, ContactInGroup> Groups = new Dictionary<string, ContactInGroup>();

                foreach (char c in ContactUIModel.Groups) {
                    var group = new ContactInGroup(c.ToString());
                    this.Add(group);
                    // All groups are added in key order before any contact is placed, so display
                    // order never depends on the contacts.
                    Groups[c.ToString()] = group;
                }

                foreach (Contact contact in Contacts) {
                    // GetNameKey must return one of the 27 single-character keys, or the indexer
                    // throws KeyNotFoundException. Within a group, contacts keep the order
                    // GetAll163Contacts gave them.
                    Groups[Contact.GetNameKey(contact)].Add(contact);
                }

            }
        }

        /// <summary>
        /// Returns eleven contacts built by hand. Only the first two have email and phone lists,
        /// and four of them have no FriendNamePinYin set.
        /// </summary>
        public List<Contact> LoadContactsFromDB()
        {
            List<Contact> Contacts = new List<Contact>();

            Contact contact = new Contact();
            contact.FriendName = "wang haha";
            contact.FriendNamePinYin = "wang";
            contact.Email = new List<string>();
            contact.Email.Add("abcd@mail.example");
            contact.FriendTel = new List<string>();
            contact.FriendTel.Add("12345678911");
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "li wawa";
            contact.FriendNamePinYin = "li";
            contact.Email = new List<string>();
            contact.Email.Add("wxyz@mail.example");
            contact.FriendTel = new List<string>();
            contact.FriendTel.Add("13900001111");
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendNamePinYin = "adasd";
            contact.FriendName = "adasd asdf";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "dcf asdf";
            contact.FriendNamePinYin = "dcf";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "bgh asdf";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "hhhh asdf";
            contact.FriendNamePinYin = "hhhh";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "xcv asdf";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "rty asdf";
            contact.FriendNamePinYin = "rty";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "twc asdf";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "rrrr asdf";
            contact.FriendNamePinYin = "rrrr";
            Contacts.Add(contact);

            contact = new Contact();
            contact.FriendName = "trew asdf";
            Contacts.Add(contact);

            return Contacts;
        }
    }
}

namespace Wellevio.ContactUI
{
    public class GroupToBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a ContactInGroup yields null, so the binding gets no brush.
            ContactInGroup Contacts = value as ContactInGroup;
            object ret = null;

            if (Contacts != null) {
                // An empty group gets the chrome brush and a populated one the accent brush; both
                // are looked up in application resources on each call.
                if (Contacts.Count == 0) {
                    ret = (SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"];
                }
                else {
                    ret = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
                }
            }

            return ret;


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter: converting back throws.
            throw new NotSupportedException();
        }

    }
}
