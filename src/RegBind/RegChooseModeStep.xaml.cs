/*
 * Registration page where the user picks how to open the account and then moves on to the
 * verification page. The application bar's back and next buttons call the same handlers as the
 * page's routed buttons. The next button is enabled from the choice: RegExistItem hides the
 * agreement panel and enables it, while the other two options show the panel and tie the button to
 * the tCbAgree checkbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Wellevio
{
    public partial class RegChooseModeStep : UIBasePage
    {
        /// <summary>
        /// Created in LoadAppBar; the mode and agreement handlers toggle its IsEnabled.
        /// </summary>
        ApplicationBarIconButton GoForwardBtn;
        public RegChooseModeStep()
        {
            InitializeComponent();


            LoadAppBar();
        }

        private void LoadAppBar()
        {

            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton button1 = new ApplicationBarIconButton();
            button1.IconUri = new Uri("Assets/appbar.back.rest.png", UriKind.Relative);
            button1.Text = "上一步";
            button1.Click += new EventHandler(GoBackBarBtn_Click);
            this.ApplicationBar.Buttons.Add(button1);
            GoForwardBtn = new ApplicationBarIconButton();
            GoForwardBtn.IconUri = new Uri("Assets/appbar.next.rest.png", UriKind.Relative);
            GoForwardBtn.Text = "下一步";
            GoForwardBtn.Click += new EventHandler(GoForwardBarBtn_Click);
            this.ApplicationBar.Buttons.Add(GoForwardBtn);

        }

        private void GoBackBarBtn_Click(object sender, EventArgs e)
        {
            // The routed handlers use neither sender nor event args, so null is passed.
            BackBtn_Click(null, null);
        }
        private void GoForwardBarBtn_Click(object sender, EventArgs e)
        {
            ForwardBtn_Click(null, null);
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            // The mode goes into the query string as 0 for RegExistItem, 1 for RegNewItem and 2
            // for AutoCreateItem; picking RegNewItem navigates to
            // /RegBind/RegVerifyStep.xaml?mode=1.
            int mode = 0;
            if (this.RegExistItem.IsChecked.Value)
            {
                mode = 0;
            }
            else if (this.RegNewItem.IsChecked.Value)
            {
                mode = 1;
            }
            else if (this.AutoCreateItem.IsChecked.Value)
            {
                mode = 2;
            }
            else
            {
                MessageBox.Show("请选择一项开通方式", "提示", MessageBoxButton.OK);
                return;
            }
            string url = @"/RegBind/RegVerifyStep.xaml";
            url += string.Format("?mode={0}",mode);
            this.NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void tCbAgree_Checked(object sender, RoutedEventArgs e)
        {
            // Acts only while the agreement panel is shown, so the checkbox has no effect on the
            // next button while RegExistItem is chosen.
            if ((tProtocolPanel != null) && (tProtocolPanel.Visibility == System.Windows.Visibility.Visible))
            {
                GoForwardBtn.IsEnabled = true;
            }
        }

        private void tCbAgree_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((tProtocolPanel != null) && (tProtocolPanel.Visibility == System.Windows.Visibility.Visible))
            {
                GoForwardBtn.IsEnabled = false;
            }
        }

        private void ModeChooseChecked(object sender, RoutedEventArgs e)
        {
            // The first checked option wins, in the same order as ForwardBtn_Click. With
            // RegNewItem or AutoCreateItem, the next button follows the checkbox's current state.
            if (this.RegExistItem.IsChecked.Value)
            {
                tProtocolPanel.Visibility = System.Windows.Visibility.Collapsed;
                GoForwardBtn.IsEnabled = true;
            }
            else if (this.RegNewItem.IsChecked.Value || this.AutoCreateItem.IsChecked.Value)
            {
                tProtocolPanel.Visibility = System.Windows.Visibility.Visible;
                if (tCbAgree != null)
                {
                    if (tCbAgree.IsChecked.Value)
                    {
                        GoForwardBtn.IsEnabled = true;
                    }
                    else
                    {
                        GoForwardBtn.IsEnabled = false;
                    }
                }
            }
        }

    }
}
