/*
 * A labelled button control: the constructor sets the title text and hooks the inner Cmd button.
 * Clicks are forwarded to the one handler registered through SetHandle, along with the control and
 * its current title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Wellevio
{
    public partial class WellevioButtonLable : UserControl
    {
        public delegate void ClickEventHandler(object sender, string szString);

        private ClickEventHandler mClickEventHandler = null;

        public WellevioButtonLable(string szTitle)
        {
            InitializeComponent();
            Title.Text = szTitle;
            Cmd.Click += new RoutedEventHandler(this.RoutedEventHandler);
        }
        public void SetHandle( ClickEventHandler aClickEventHandler )
        {
            mClickEventHandler = aClickEventHandler;
        }
        public void RoutedEventHandler(object sender, RoutedEventArgs e)
        {
            // Clicks before SetHandle is called are ignored.
            if ( mClickEventHandler != null )
                mClickEventHandler( this , Title.Text );
        }
    }
}
