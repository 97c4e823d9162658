/*
 * A user control whose Show method opens or closes its PopWnd popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Ink;


namespace Wellevio
{
    public partial class WaitingBox : UserControl
    {
        public WaitingBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// true opens the popup and false closes it; repeating a value just sets IsOpen again.
        /// </summary>
        public void Show(bool bShow)
        {
            if (bShow)
            {
                PopWnd.IsOpen = true;
            }
            else
            {
                PopWnd.IsOpen = false;
            }
        }
    }
}
