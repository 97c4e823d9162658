/*
 * A contact record holding phone numbers, e-mail addresses, name and pinyin, birthday, address and
 * version, with static helpers to copy a contact, derive its index letter and order contacts by
 * pinyin. Only ImgSource raises PropertyChanged; the other properties are plain auto-properties,
 * so changing them sends no notification. GetNameKey and CompareByNamePinYin both read
 * FriendNamePinYin, so the letter group a contact falls into and its order in a sorted list come
 * from the same field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace Wellevio  
{
    public class Contact: INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged. The explicit add and remove accessors below
        /// combine handlers into it, and OnPropertyChanged invokes it.
        /// </summary>
        private PropertyChangedEventHandler ch;
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { ch += value; }
            remove { ch -= value; }
        }
        #endregion
        #region Properties
        public int ID { get; set; }
        public string Birthday { get; set; }
        //电话号码
        public List<string> FriendTel { get; set; }
        public string DefaultTel { get; set; }
        public List<string> Email { get; set; }

        private ImageSource imgsrc;
        public ImageSource ImgSource
        {
            get
            {
                return imgsrc;
            }
            set
            {
                // This compares references, so assigning the same ImageSource instance again
                // raises no event.
                if (imgsrc != value)
                {
                    imgsrc = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ImgSource"));
                }
            }
        }

        public string HomeAddress { get; set; }	//家庭地址  
        public string Parent { get; set; }
        public string FriendNamePinYin { get; set; }
        public int Frindestate { get; set; }
        public string FriendName { get; set; }
        public Int32 Version { get; set; }
        #endregion
        #region IChangeNotify
        /// <summary>
        /// Calls every subscribed handler. A null delegate means nothing has subscribed, and the
        /// call then does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (ch != null)
            {
                ch(this, e);
            }
        }
        #endregion

        #region Static Tools
        /// <summary>
        /// 克隆一个联系人对象
        /// </summary>
        public static Contact Clone(Contact obj)
        {
            // A null source gives a null clone rather than an exception.
            if (null == obj)
            {
                return null;
            }
            Contact newCoobj = new Contact();
            if (null != newCoobj)
            {
                #region 克隆联系人
                newCoobj.ID = obj.ID;
                newCoobj.Birthday = obj.Birthday;
                newCoobj.DefaultTel = obj.DefaultTel;
                newCoobj.HomeAddress = obj.HomeAddress;
                newCoobj.Parent = obj.Parent;
                newCoobj.FriendNamePinYin = obj.FriendNamePinYin;
                newCoobj.Frindestate = obj.Frindestate;
                newCoobj.FriendName = obj.FriendName;
                newCoobj.Version = obj.Version;
                #region Telphone

                // Builds a fresh list holding the same strings, so adding or removing numbers on
                // the clone leaves the original's list untouched. A null list stays null.
                if (null != obj.FriendTel)
                {
                    List<string> newTelLst = new List<string>();
                    foreach (string onetel in obj.FriendTel)
                    {
                        newTelLst.Add(onetel);
                    }
                    newCoobj.FriendTel = newTelLst;
                }
                else
                {
                    newCoobj.FriendTel = null;
                }
                #endregion
                #region email

                // Uses the same copying rule as the phone list: a new list for the addresses, and
                // null kept as null.
                if (null != obj.Email)
                {
                    List<string> newMailLst = new List<string>();
                    foreach (string oneMail in obj.Email)
                    {
                        newMailLst.Add(oneMail);
                    }
                    newCoobj.Email = newMailLst;
                }
                else
                {
                    newCoobj.Email = null;
                }
                #endregion
                #endregion
            }
             return newCoobj;
        }
        /// <summary>
        /// 返回姓名主键
        /// </summary>
        public static string GetNameKey(Contact c)
        {
            // This is the default group key. It is returned for a null contact, for a null or
            // empty pinyin, and for a pinyin whose first character is not a Latin letter.
            char TKey = '#';
            if (null != c)
            {
                if (null != c.FriendNamePinYin
                    && c.FriendNamePinYin.Length > 0)
                {
                    TKey = char.ToLower(c.FriendNamePinYin[0]);
                    // Anything outside a to z after lowercasing, such as a digit or a Chinese
                    // character, falls into the '#' group. For example, "3dLi" gives "#" and
                    // "Zhang" gives "z".
                    if (TKey <'a' || TKey>'z')
                    {
                        TKey = '#';
                    }
                }
            }

            return TKey.ToString();
        }


        /// <summary>

        /// 比较两个联系人的NamePinyin

        /// </summary>

        public static int CompareByNamePinYin(object obj1,object obj2)
        {
            // Both arguments are cast directly. A null argument causes a NullReferenceException,
            // and an object that is not a Contact causes an InvalidCastException.
            Contact theContactComp =(Contact) obj1;
            Contact theContact=(Contact) obj2;
            //两个都是空的时候，返回0

            if (theContactComp.FriendNamePinYin == null && theContact.FriendNamePinYin == null)

                return 0;

            //只有theContactComp为空的时候，返回小于0

            if (theContactComp.FriendNamePinYin == null)

                return (-1);

            //只有theContact为空的时候，返回大于0

             if (theContact.FriendNamePinYin == null)

                return (1);

             //两个都非空时，转换成小写然后比较

            string firstComp = theContactComp.FriendNamePinYin.ToLower();

            string secondComp = theContact.FriendNamePinYin.ToLower();

            // Both sides are lowercased first, so case does not affect order, and string.CompareTo
            // then compares with the current culture. For example, "li" against "liu" gives a
            // negative value. Contacts with a null pinyin sort before all others.
            int result = firstComp.CompareTo(secondComp);

            return (result);
        }
        #endregion
    }
}
