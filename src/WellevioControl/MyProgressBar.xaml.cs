/*
 * Code-behind for a user control: the constructor loads its XAML, and BarLabel reads and writes
 * the text of the tBarLabel block directly.
 */
using System.Windows.Controls;

namespace Wellevio.WellevioControl
{
    /// <summary>
    /// 进度条：一个不确定进度条和一行说明文字
    /// </summary>
    public partial class MyProgressBar : UserControl
    {
        public MyProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 进度条下方显示的文字
        /// </summary>
        public string BarLabel
        {
            get { return tBarLabel.Text; }
            set { tBarLabel.Text = value; }
        }
    }
}
