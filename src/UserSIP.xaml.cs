/*
 * Shows a pinyin candidate bar. setText takes typed letters and finds up to five sorted dictionary
 * keys that begin with them. It gathers every character mapped to those keys into one list.
 * FirstPage, PrePage and NextPage share the half-open window mPageBegin to mPageEnd, and each ends
 * in LoadAs, which shows that window on five buttons. Clicking a candidate passes its character to
 * the callback set through setHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


namespace Wellevio
{
    public partial class UserSIP : UserControl
    {
        public TextBox mAttachedBox
        {
            get;
            set;
        }
        /// <summary>
        /// The string is the clicked button's text, which LoadAs fills with a single character.
        /// </summary>
        public delegate void SipKeyEventHandler(object sender, string sz);
        private SipKeyEventHandler mKeyEventHandler;

        /// <summary>
        /// Static, so it is loaded once for the type and shared by every instance; each key maps to
        /// a list of candidate characters.
        /// </summary>
        private static Dictionary<string, List<Char>> mDB = Wellevio.Utility.GetPinYinDB("/Res/UnicodeToPinYin.dat");
        /// <summary>
        /// A sorted copy of mDB's keys, also static, so the constructor fills it only while it is
        /// empty.
        /// </summary>
        private static List<string> mKeys;
        /// <summary>
        /// Reused by every GetKeys call, so the list it returns is overwritten by the next call.
        /// </summary>
        private List<string> mKeysTemp = new List<string>();
        private List<Char> mValusTemp = new List<Char>();

        private String mszOldInput = String.Empty;
        /// <summary>
        /// mPageBegin is inclusive and mPageEnd exclusive, both indexes into mValusTemp; mSize
        /// caches its count.
        /// </summary>
        private int mPageBegin; 
        private int mPageEnd;
        private int mSize;
        private readonly int mPageSize = 5;
        // 构造函数
        public UserSIP()
        {
            InitializeComponent();
            if (mKeys == null)
            {
                mKeys = new List<string>();
            }

            if (mKeys.Count == 0)
            {
                foreach (String sza in mDB.Keys)
                {
                    mKeys.Add(sza);
                }
                // Sorting puts keys that share a prefix next to each other, which is what lets
                // GetKeys stop at the first mismatch after a run of matches.
                mKeys.Sort();
            }
       
            textBlock1.Content = "";
            textBlock2.Content = "";
            textBlock3.Content = "";
            textBlock4.Content = "";
            textBlock5.Content = "";
            // hyperlinkButton1 pages back and hyperlinkButton2 pages forward.
            hyperlinkButton1.IsEnabled = false;
            hyperlinkButton2.IsEnabled = false;
        }
        /// <summary>
        /// 设置回调函数。
        /// </summary>
        /// <param name="aKeyEventHandler"></param>
        public void setHandle(SipKeyEventHandler aKeyEventHandler)
        {
            mKeyEventHandler = aKeyEventHandler;
        }


        private void LayoutRoot_KeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
        }




        /// <summary>
        /// Collects at most iLim keys that start with szInput. i0 becomes 1 at the first match, so
        /// the next non-matching key ends the walk, while keys before any match are skipped. With
        /// input "zh" and a limit of 5, it returns the first five "zh" keys in sort order.
        /// </summary>
        private List<String> GetKeys(String szInput, int iLim)
        {// i0-找到，1-查找 
            int i0 = 0;
            mKeysTemp.Clear();
            int ix = 0;
            foreach (String c in mKeys)
            {
                if ((szInput.Length <= c.Length) &&
                     (String.Compare(c, 0, szInput, 0, szInput.Length) == 0))
                {//找到。
                    if (i0 == 0) i0 = 1;
                    mKeysTemp.Add(c);
                    ix++;
                    if (ix >= iLim)
                    {
                        break;
                    }
                }
                else
                {//未找到。
                    if (i0 == 1)
                    {
                        break;
                    }
                }
            }
            return mKeysTemp;
        }

        /// <summary>
        /// Returns true if any character lies outside lowercase a to z; an empty string returns
        /// false.
        /// </summary>
        private bool Skip(String input)
        {
            foreach (char c in input)
            {
                if ((c < 'a' || c > 'z'))
                {
                    return true;
                }
            }
          
            return false;
        }
        /// <summary>
        /// 输入文字，要求小写字符。
        /// </summary>
        /// <param name="sza"></param>
        public void setText(String sza)
        {
            String szaNew = sza;
            szaNew = szaNew.ToLower();
            szaNew = szaNew.Trim();
            if (mszOldInput == szaNew)//防止被重复调用。
            {
                return;
            }
            // The text is stored before the letter check, so a rejected input sent again stops at
            // the duplicate test.
            mszOldInput = szaNew;


            // Input with any character outside a to z leaves the current candidates and paging
            // unchanged.
            if (Skip(mszOldInput)) return;


            if (mszOldInput.Length <= 0)
            {
                // Clears the five buttons but leaves the paging buttons and mValusTemp as they
                // are.
                this.Empyt();
                return;
            }


            mValusTemp.Clear();
            // Characters are concatenated in key order, so with keys "na" and "ni" every "na"
            // character comes before every "ni" character.
            List<String> keys = GetKeys(szaNew, mPageSize);
            foreach (String key in keys)
            {
                if (mDB.ContainsKey(key))
                {
                    List<char> vals = mDB[key];
                    foreach (char c in vals)
                    {
                        mValusTemp.Add(c);
                    }
                }
            }
            this.hyperlinkButton1.IsEnabled = false;
            this.hyperlinkButton2.IsEnabled = false;
            mSize = mValusTemp.Count;
            mPageBegin = 0;
            mPageEnd = 0;
            this.FirstPage();
        }
     
        /// <summary>
        /// With 12 candidates the window is 0 to 5, and with 3 it is 0 to 3.
        /// </summary>
        private void FirstPage()
        {
            mPageBegin = 0;
            mPageEnd = mPageBegin + mPageSize;
            if (mPageEnd >= mSize)
              mPageEnd = mSize;
              this.LoadAs(mPageBegin, mPageEnd);
        }

        /// <summary>
        /// Steps back five, clamps at 0 and restores a five-wide window. From 7 to 12 it moves to 2
        /// to 7, then to 0 to 5.
        /// </summary>
        private void PrePage()
        {
            if (mPageBegin > 0)
            {
                mPageBegin -= mPageSize;
                if (mPageBegin <= 0)
                {
                    mPageBegin = 0;
                }
                mPageEnd = mPageBegin + (mPageSize);
            }
            this.LoadAs(mPageBegin, mPageEnd); 
        }

        /// <summary>
        /// Steps forward five, clamps mPageEnd to mSize and sets mPageBegin five before it, so the
        /// last page may overlap the previous one. With 12 candidates, 0 to 5 becomes 5 to 10, then
        /// 7 to 12.
        /// </summary>
        private void NextPage()
        {
            // mPageEnd is 0 only when there are no candidates, and then the bounds are redrawn
            // unchanged.
            if (mPageEnd > 0)
            {
                mPageEnd += (mPageSize);
                if (mPageEnd >= mSize)
                   mPageEnd = mSize;
                mPageBegin = mPageEnd - mPageSize;
                // With fewer than five candidates the window becomes 0 to mSize, so 3 candidates
                // give 0 to 3.
                if (mPageBegin < 0)
                {
                    mPageBegin = 0;
                    mPageEnd = mPageBegin  + mPageSize;
                    if (mPageEnd >= mSize)
                        mPageEnd = mSize;
                }
            }
            this.LoadAs(mPageBegin, mPageEnd);
        }

        private void Empyt()
        {
            textBlock1.Content = "";
            textBlock2.Content = "";
            textBlock3.Content = "";
            textBlock4.Content = "";
            textBlock5.Content = "";
        }

        /// <summary>
        /// Blanks all buttons first, so a rejected range leaves the bar empty. Back is enabled when
        /// begin is past 0 and forward when end is before the list's end; begin 5 and end 10 of 12
        /// enables both.
        /// </summary>
        private void LoadAs(int begin, int end)
        {
            textBlock1.Content = "";
            textBlock2.Content = "";
            textBlock3.Content = "";
            textBlock4.Content = "";
            textBlock5.Content = "";
            hyperlinkButton1.IsEnabled = false;
            hyperlinkButton2.IsEnabled = false;
            if (begin < 0 || mValusTemp.Count < end || begin > end)
                return;
            int len = end - begin;

            if (begin > 0)
                this.hyperlinkButton1.IsEnabled = true;
            if (end < mValusTemp.Count)
                this.hyperlinkButton2.IsEnabled = true;

            // At most five positions are drawn, begin through begin+4.
            if (len >= 5)
            {
                this.textBlock1.Content = "" + mValusTemp[begin];
                this.textBlock2.Content = "" + mValusTemp[begin+1];
                this.textBlock3.Content = "" + mValusTemp[begin+2];
                this.textBlock4.Content = "" + mValusTemp[begin+3];         
                this.textBlock5.Content = "" + mValusTemp[begin+4];
            }
            else if (len == 4)
            {
                this.textBlock1.Content = "" + mValusTemp[begin];
                this.textBlock2.Content = "" + mValusTemp[begin + 1];
                this.textBlock3.Content = "" + mValusTemp[begin + 2];
                this.textBlock4.Content = "" + mValusTemp[begin + 3];   
            }
            else if (len == 3)
            {
                this.textBlock1.Content = "" + mValusTemp[begin];
                this.textBlock2.Content = "" + mValusTemp[begin + 1];
                this.textBlock3.Content = "" + mValusTemp[begin + 2];                    
            }
            else if (len == 2)
            {
                this.textBlock1.Content = "" + mValusTemp[begin];
                this.textBlock2.Content = "" + mValusTemp[begin + 1];                    
            }
            else if (len == 1)
            {
                this.textBlock1.Content = "" + mValusTemp[begin];            
            }
        }

        private void hyperlinkButton1_Click(object sender, RoutedEventArgs e)
        {
            this.PrePage();
        }

        private void hyperlinkButton2_Click(object sender, RoutedEventArgs e)
        {
            this.NextPage();
        }

        private void textBlock1_Click(object sender, RoutedEventArgs e)
        {
            // An empty button sends nothing, and text is passed only when a handler is set.
            if (this.textBlock1.Content as String != "" && mKeyEventHandler != null)
            {
                mKeyEventHandler(this, (this.textBlock1.Content as String));
            }
        }

        private void textBlock2_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBlock2.Content as String != "")
            {
                // Stays disabled while the handler runs and is enabled again afterwards.
                this.textBlock2.IsEnabled = false;
                this.textBlock2.Content = this.textBlock2.Content;
                if (mKeyEventHandler != null)
                {
                    mKeyEventHandler(this, (this.textBlock2.Content as String));
                }
                this.textBlock2.IsEnabled = true;
            }
        }

        private void textBlock3_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBlock3.Content as String != "" && mKeyEventHandler != null)
            {
                mKeyEventHandler(this, (this.textBlock3.Content as String));
            }
        }

        private void textBlock4_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBlock4.Content as String != "" && mKeyEventHandler != null)
            {
                mKeyEventHandler(this, (this.textBlock4.Content as String));
            }
        }

        private void textBlock5_Click(object sender, RoutedEventArgs e)
        {
            if (this.textBlock5.Content as String != "" && mKeyEventHandler != null)
            {
                mKeyEventHandler(this, (this.textBlock5.Content as String));
            }
        }
    }
}
