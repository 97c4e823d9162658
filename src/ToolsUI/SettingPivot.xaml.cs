/*
 * Settings page that shows the values held by a SettingModel and writes each change back through
 * that model's Store methods. On load the model's data is initialized, the default-account list is
 * filled with the phone mail and bound mail entries, and InitUIContent copies the model's values
 * into the controls. Each control handler compares the control's value with the model's field and
 * stores only when they differ, so filling the controls from the model does not write the same
 * values back.
 */
using System.Collections.Generic;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Wellevio.ToolsUI
{
	public partial class SettingPivot : UIBasePage
	{
		private SettingModel mDataModel;

		/// <summary>
		/// InitializeComponent runs before mDataModel is assigned, so any handler raised while the
		/// XAML loads finds it null; the handlers' null checks make that a no-op.
		/// </summary>
		public SettingPivot()
		{
			this.InitializeComponent();
			this.mDataModel = new SettingModel();
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null)
			{
				this.mDataModel.InitData();
				if (this.tDefAccountCombo != null)
				{
					// Item order makes index 0 the phone mail and index 1 the bound mail, the
					// indices that mDefAccountUI and tDefAccountCombo_SelectionChanged work in.
					List<string> list = new List<string>();
					if (list != null)
					{
						list.Add(this.mDataModel.mPhoneMail);
						list.Add(this.mDataModel.mBindedMail);
						this.tDefAccountCombo.ItemsSource = list;
					}
					// A phone mail that is empty or only whitespace hides the account choice
					// entirely, though the list is still assigned.
					if (this.mDataModel.mPhoneMail.Trim().Length <= 0)
					{
						this.tDefAccountCombo.Visibility = Visibility.Collapsed;
					}
				}
				this.InitUIContent();
			}
		}

		/// <summary>
		/// Assigning SelectedIndex and IsChecked here can raise the change handlers; because the
		/// model already holds the same values, they skip storing. Example: mRecvNumUI is 2, the
		/// combo is set to 2, tRecvNumCombo_SelectionChanged sees 2 equal to 2 and stores nothing.
		/// </summary>
		private void InitUIContent()
		{
			this.tRecvNumCombo.SelectedIndex = this.mDataModel.mRecvNumUI;
			this.tShowNumCombo.SelectedIndex = this.mDataModel.mShowNumUI;
			this.tDefAccountCombo.SelectedIndex = this.mDataModel.mDefAccountUI;
			this.tRecvUnreadSwitch.IsChecked = new bool?(this.mDataModel.mRecvRuleUI);
			this.tMarkSyncSwitch.IsChecked = new bool?(this.mDataModel.mMarkServerUI);
			this.tForwardCombo.SelectedIndex = this.mDataModel.mForwardRuleUI;
			this.tRemPasswdSwitch.IsChecked = new bool?(this.mDataModel.mRemPasswdUI);
			this.tAutoLoginSwitch.IsChecked = new bool?(this.mDataModel.mAutoLoginUI);
		}

		/// <summary>
		/// A user pick that differs from the model, say from 2 to 1, first sets mRecvNumUI to 1 and
		/// then persists it with StoreRecvNumSetting(1).
		/// </summary>
		private void tRecvNumCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mRecvNumUI != this.tRecvNumCombo.SelectedIndex)
			{
				this.mDataModel.mRecvNumUI = this.tRecvNumCombo.SelectedIndex;
				this.mDataModel.StoreRecvNumSetting(this.mDataModel.mRecvNumUI);
			}
		}

		private void tShowNumCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mShowNumUI != this.tShowNumCombo.SelectedIndex)
			{
				this.mDataModel.mShowNumUI = this.tShowNumCombo.SelectedIndex;
				this.mDataModel.StoreShowNumSetting(this.mDataModel.mShowNumUI);
			}
		}

		private void tDefAccountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mDefAccountUI != this.tDefAccountCombo.SelectedIndex)
			{
				this.mDataModel.mDefAccountUI = this.tDefAccountCombo.SelectedIndex;
				this.mDataModel.StoreDefAccountSetting(this.mDataModel.mDefAccountUI);
			}
		}

		/// <summary>
		/// Checked and Unchecked share one body: both read IsChecked.Value, so the same code stores
		/// true or false depending on which event fired. The other switch pairs below follow the
		/// same pattern.
		/// </summary>
		private void tRecvUnreadSwitch_Checked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mRecvRuleUI != this.tRecvUnreadSwitch.IsChecked.Value)
			{
				this.mDataModel.mRecvRuleUI = this.tRecvUnreadSwitch.IsChecked.Value;
				this.mDataModel.StoreRecvRuleSetting(this.mDataModel.mRecvRuleUI);
			}
		}

		private void tRecvUnreadSwitch_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mRecvRuleUI != this.tRecvUnreadSwitch.IsChecked.Value)
			{
				this.mDataModel.mRecvRuleUI = this.tRecvUnreadSwitch.IsChecked.Value;
				this.mDataModel.StoreRecvRuleSetting(this.mDataModel.mRecvRuleUI);
			}
		}

		private void tMarkSyncSwitch_Checked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mMarkServerUI != this.tMarkSyncSwitch.IsChecked.Value)
			{
				this.mDataModel.mMarkServerUI = this.tMarkSyncSwitch.IsChecked.Value;
				this.mDataModel.StoreMarkServerSetting(this.mDataModel.mMarkServerUI);
			}
		}

		private void tMarkSyncSwitch_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mMarkServerUI != this.tMarkSyncSwitch.IsChecked.Value)
			{
				this.mDataModel.mMarkServerUI = this.tMarkSyncSwitch.IsChecked.Value;
				this.mDataModel.StoreMarkServerSetting(this.mDataModel.mMarkServerUI);
			}
		}

		private void tForwardCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mForwardRuleUI != this.tForwardCombo.SelectedIndex)
			{
				this.mDataModel.mForwardRuleUI = this.tForwardCombo.SelectedIndex;
				this.mDataModel.StoreForwardRuleSetting(this.mDataModel.mForwardRuleUI);
			}
		}

		private void tRemPasswdSwitch_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mRemPasswdUI != this.tRemPasswdSwitch.IsChecked.Value)
			{
				this.mDataModel.mRemPasswdUI = this.tRemPasswdSwitch.IsChecked.Value;
				this.mDataModel.StoreRemPasswdSetting(this.mDataModel.mRemPasswdUI);
			}
		}

		private void tRemPasswdSwitch_Checked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mRemPasswdUI != this.tRemPasswdSwitch.IsChecked.Value)
			{
				this.mDataModel.mRemPasswdUI = this.tRemPasswdSwitch.IsChecked.Value;
				this.mDataModel.StoreRemPasswdSetting(this.mDataModel.mRemPasswdUI);
			}
		}

		private void tAutoLoginSwitch_Checked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mAutoLoginUI != this.tAutoLoginSwitch.IsChecked.Value)
			{
				this.mDataModel.mAutoLoginUI = this.tAutoLoginSwitch.IsChecked.Value;
				this.mDataModel.StoreAutoLoginSetting(this.mDataModel.mAutoLoginUI);
			}
		}

		private void tAutoLoginSwitch_Unchecked(object sender, RoutedEventArgs e)
		{
			if (this.mDataModel != null && this.mDataModel.mAutoLoginUI != this.tAutoLoginSwitch.IsChecked.Value)
			{
				this.mDataModel.mAutoLoginUI = this.tAutoLoginSwitch.IsChecked.Value;
				this.mDataModel.StoreAutoLoginSetting(this.mDataModel.mAutoLoginUI);
			}
		}
	}
}
