/*
 * Page that binds an existing mail account, given by address and password, to the phone and code
 * read from the navigation query string. The forward button validates the input, sets the result
 * and cancel callbacks on a RegisterService, starts the bind and switches the page to its busy
 * state. iUiStatus moves from UI_Init to UI_Binding, then to UI_Canceling if the user cancels, and
 * back to UI_Init when success, failure or cancellation is reported. Result callbacks post their
 * UI work through the dispatcher, so it runs on the UI thread whichever thread raised them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using Wellevio.MailService;
using System.Windows.Threading;

namespace Wellevio
{
	public partial class RegBindExistStep : UIBasePage
	{
		/// <summary>
		/// Created in PhoneApplicationPage_Loaded if still null, then reused; ForwardBtn_Click,
		/// tCancelBtn_Click and OnUIInitStatus all dereference it.
		/// </summary>
		private RegisterService BindService;

		private string mszPhone;

		private string mszCode;

		/// <summary>
		/// Gates the buttons: only UI_Init starts a bind, only UI_Binding accepts a cancel, and
		/// UI_Canceling just waits for OnBindCancelResult.
		/// </summary>
		private iBindUIStatus iUiStatus;

		public RegBindExistStep()
		{
			this.InitializeComponent();
			this.LoadAppBar();
			this.iUiStatus = iBindUIStatus.UI_Init;
		}

		private void LoadAppBar()
		{
			base.ApplicationBar = new ApplicationBar();
			base.ApplicationBar.IsVisible = true;
			ApplicationBarIconButton applicationBarIconButton = new ApplicationBarIconButton();
			applicationBarIconButton.IconUri = new Uri("Assets/appbar.back.rest.png", UriKind.Relative);
			applicationBarIconButton.Text = "上一步";
			// The app bar buttons call the same handlers as the on-page buttons, passing null
			// sender and args, which those handlers never read.
			applicationBarIconButton.Click += new EventHandler(this.GoBackBarBtn_Click);
			base.ApplicationBar.Buttons.Add(applicationBarIconButton);
			ApplicationBarIconButton applicationBarIconButton2 = new ApplicationBarIconButton();
			applicationBarIconButton2.IconUri = new Uri("Assets/appbar.next.rest.png", UriKind.Relative);
			applicationBarIconButton2.Text = "绑定";
			applicationBarIconButton2.Click += new EventHandler(this.GoForwardBarBtn_Click);
			base.ApplicationBar.Buttons.Add(applicationBarIconButton2);
		}

		private void GoBackBarBtn_Click(object sender, EventArgs e)
		{
			this.BackBtn_Click(null, null);
		}

		private void GoForwardBarBtn_Click(object sender, EventArgs e)
		{
			this.ForwardBtn_Click(null, null);
		}

		private void BackBtn_Click(object sender, RoutedEventArgs e)
		{
			base.NavigationService.GoBack();
		}

		/// <summary>
		/// Returns false with no message when either edit box is missing; otherwise it reports only
		/// the first empty field, checking the mail address before the password.
		/// </summary>
		private bool CheckUserArgsValid()
		{
			if (this.tMailEdit != null && this.tPasswdEdit != null)
			{
				string text = this.tMailEdit.Text;
				string password = this.tPasswdEdit.Password;
				if (text.Length <= 0)
				{
					MessageBox.Show("请输入绑定的邮箱地址.", "提示", MessageBoxButton.OK);
					return false;
				}
				if (password.Length <= 0)
				{
					MessageBox.Show("请输入邮箱密码.", "提示", MessageBoxButton.OK);
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A missing key leaves the field's earlier value, so a first visit without phone or code
		/// passes null for it to RegBindMailAccount.
		/// </summary>
		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			IDictionary<string, string> queryString = base.NavigationContext.QueryString;
			if (queryString.ContainsKey("phone"))
			{
				this.mszPhone = queryString["phone"];
			}
			if (queryString.ContainsKey("code"))
			{
				this.mszCode = queryString["code"];
			}
			base.OnNavigatedTo(e);
		}

		private void ForwardBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.iUiStatus == iBindUIStatus.UI_Init)
			{
				if (this.CheckUserArgsValid())
				{
					string szMail = this.tMailEdit.Text;
					string szPassword = this.tPasswdEdit.Password;
					this.BindService.OnRegBindAccount = new WellevioRegBindHandler(this.OnBindExistResult);
					this.BindService.OnRegCancel = new WellevioCancelHandler(this.OnBindCancelResult);
					// Callbacks are set before the request starts, and assignment replaces any
					// left from an earlier attempt.
					this.BindService.RegBindMailAccount(this.mszPhone, this.mszCode, szMail, szPassword, 0);
					this.OnUIBindingStatus();
					return;
				}
			}
			else
			{
				if (this.iUiStatus == iBindUIStatus.UI_Binding)
				{
					MessageBox.Show("正在绑定，请稍候.", "提示", MessageBoxButton.OK);
					return;
				}
				if (this.iUiStatus == iBindUIStatus.UI_Canceling)
				{
					MessageBox.Show("正在取消，请稍候.", "提示", MessageBoxButton.OK);
				}
			}
		}

		private void tCancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.iUiStatus == iBindUIStatus.UI_Binding)
			{
				// Only raises the service's Canceled flag; the page stays in UI_Canceling until
				// OnBindCancelResult runs.
				this.BindService.Canceled = true;
				this.tBindProgressBar.BarLabel = "正在取消......";
				this.iUiStatus = iBindUIStatus.UI_Canceling;
			}
		}

		private void OnBindCancelResult(object sender, EventHandlersArgs e)
		{
			Deployment.Current.Dispatcher.BeginInvoke(delegate
			{
				this.OnUIInitStatus();
				// The nested BeginInvoke queues the message behind the reset, so the fields are
				// re-enabled and the progress bar hidden before the box appears.
				Deployment.Current.Dispatcher.BeginInvoke(delegate
				{
					MessageBox.Show("绑定邮箱已被取消！", "提示", MessageBoxButton.OK);
				});
			});
		}

		private void OnBindExistResult(object sender, EventHandlersArgs e)
		{
			if (e.States == States.Success)
			{
				Deployment.Current.Dispatcher.BeginInvoke(delegate
				{
					this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
				});
			}
			else if (e.States == States.Failed)
			{
				Deployment.Current.Dispatcher.BeginInvoke(delegate
				{
					ErrCode.ShowCommonErrMessage(e.ErrCode + ErrCode.ERR_REG_CODE, "绑定失败");
				});
			}
			// Success and failure both return the page to UI_Init; any other state changes nothing
			// here.
			if (e.States == States.Success || e.States == States.Failed)
			{
				Deployment.Current.Dispatcher.BeginInvoke(delegate
				{
					this.OnUIInitStatus();
				});
			}
		}

		private void OnBindingUIChanged()
		{
			this.tMailEdit.IsEnabled = false;
			this.tPasswdEdit.IsEnabled = false;
		}

		private void OnBindBackUIChanged()
		{
			this.tMailEdit.IsEnabled = true;
			this.tPasswdEdit.IsEnabled = true;
		}

		/// <summary>
		/// Clears Canceled before returning to UI_Init, so a flag raised during a cancelled attempt
		/// is not still set when the next bind starts.
		/// </summary>
		private void OnUIInitStatus()
		{
			this.BindService.Canceled = false;
			this.iUiStatus = iBindUIStatus.UI_Init;
			this.tBindProgressBar.Visibility = Visibility.Collapsed;
			this.tCancelBtn.Visibility = Visibility.Collapsed;
			this.OnBindBackUIChanged();
		}

		private void OnUIBindingStatus()
		{
			this.iUiStatus = iBindUIStatus.UI_Binding;
			this.tBindProgressBar.Visibility = Visibility.Visible;
			this.tBindProgressBar.BarLabel = "正在绑定......";
			this.tCancelBtn.Visibility = Visibility.Visible;
			this.OnBindingUIChanged();
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			this.iUiStatus = iBindUIStatus.UI_Init;
			if (this.BindService == null)
			{
				this.BindService = new RegisterService();
			}
		}
	}
}
