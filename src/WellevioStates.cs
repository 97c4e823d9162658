/*
 * Holds session and mail-list state objects, plus a static helper that parks them in
 * PhoneApplicationService.Current.State so they survive the app being deactivated and restored.
 * WellevioStates goes under a private key and is restored into Utility.WellevioState; other UI
 * state goes under names the caller chooses. Saving WellevioStates and reading any UI state both
 * set App.IsTombstone to true, which IsTombstoneStatus reports in negated form.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using System.Windows;

namespace Wellevio
{
    public class WellevioStates
    {
        #region WellevioStates attributes
        //the IP address of wellevio server the device bind to
        public string ServerIP { get; set; }

        //The email address the device bind to
        public string BindingMail { get; set; }

        //the unique session id of a certain client
        public string Id { get; set; }

        //the session ID for http connection
        public string JsessionId { get; set; }
        #endregion
    }

    public class MailListStates
    {
        #region MailListStates attributes
        public MailBox CurBox { get; set; }

        public string  CurAccount {get; set ;}

        public int UnreadPage { get; set; }

        public int MaillistPage { get; set; }

        public int DraftPage { get; set; }

        public int SendedPage { get; set; }

        public int DeletedPage { get; set; }

        #endregion
    }

    public class TombstoneStates
    {
        /***
         * 
         * Taking advantage of using tombstone to save program running contexts.
         * 
         * 
         * 
         * **/
        #region Tombstone vars
        private const string WellevioStates = "WellevioStates";

        /// <summary>
        /// Key name callers can pass to the UI-state methods; it is a writable static field, not a
        /// constant.
        /// </summary>
        public static string MailMainUIStatus = "MailMainUIStatus";

        #endregion


        #region Wellevio  Running options
        /// <summary>
        /// Returns the negation of App.IsTombstone, so it stays true until MarkTombstoneExit has
        /// set the flag.
        /// </summary>
        static public bool IsTombstoneStatus()
        {
            return !((App)Application.Current).IsTombstone;
        }

        static private void MarkTombstoneExit()
        {
            ((App)Application.Current).IsTombstone = true;
        }
        #endregion

        #region Tombstone operations for  WellevioStates
        static public void RestoreWellevioStates()
        {

            // A missing key leaves Utility.WellevioState unchanged; a stored value of another type
            // sets it to null because of the as cast.
            if (PhoneApplicationService.Current.State.ContainsKey(WellevioStates))
            {
                Utility.WellevioState = PhoneApplicationService.Current.State[WellevioStates] as Wellevio.WellevioStates;
            }
        }

        static public void SaveWellevioStates(Wellevio.WellevioStates states)
        {
            if (PhoneApplicationService.Current.State.ContainsKey(WellevioStates))
            {
                PhoneApplicationService.Current.State.Remove(WellevioStates);
            }

            MarkTombstoneExit();

            PhoneApplicationService.Current.State[WellevioStates] = states;
        }
        #endregion

        #region Tombstone operations for all kinds UI states
        static public object GetUIStatesByName(string name)
        {
            if (null == name || name.Trim().Length <= 0)
            {
                return null;
            }

            // Reading any UI state, even a missing one, marks the tombstone flag just as saving
            // WellevioStates does.
            MarkTombstoneExit();

            if (PhoneApplicationService.Current.State.ContainsKey(name))
            {
                return PhoneApplicationService.Current.State[name];
            }

            return null;
        }

        static public void SetUIStatesByName(string name, object uiStatus)
        {
            // Null or blank names and null values are ignored, so an existing entry cannot be
            // cleared through this method.
            if (null == name || name.Trim().Trim().Length <= 0 || null == uiStatus)
            {
                return;
            }

            if (PhoneApplicationService.Current.State.ContainsKey(name))
            {
                PhoneApplicationService.Current.State.Remove(name);
            }

            PhoneApplicationService.Current.State[name] = uiStatus;
        }


        #endregion

        static public void RemoveAllStates()
        {
            // Clears every entry in the state dictionary, including keys set outside this class.
            PhoneApplicationService.Current.State.Clear();
        }
    }
}
