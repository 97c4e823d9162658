/*
 * Message box control that shows a text and up to three buttons, reporting clicks to a single
 * MBEventHandler. SetButton decides from the labels how many buttons appear and records that
 * layout in mode, and each click handler turns its physical button into a logical MBButton
 * according to mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Wellevio
{
	public delegate void MBEventHandler(object sender, MBButton button);

	public partial class WellevioMessageBox : UserControl
	{
		/// <summary>
		/// Number of visible buttons from the last SetButton call: 0, 1, 2 or 3. It stays 0 until
		/// SetButton is called, and then clicks report nothing.
		/// </summary>
		private int mode;

		private MBEventHandler mRoutedEventHandler;

		public WellevioMessageBox()
		{
			this.InitializeComponent();
		}

		public void SetMessage(string szMessage)
		{
			this.textBlock1.Text = szMessage;
		}

		public void SetHandle(MBEventHandler aMBEventHandler)
		{
			this.mRoutedEventHandler = aMBEventHandler;
		}

		/// <summary>
		/// Only labels equal to string.Empty count as absent. With two labels the layout always
		/// uses button1 and button3 with szBtn1 and szBtn3, whichever label was empty; with one
		/// label only button2 shows, with szBtn2.
		/// </summary>
		public void SetButton(string szBtn1, string szBtn2, string szBtn3)
		{
			int num = 3;
			if (szBtn1 == string.Empty)
			{
				num--;
			}
			if (szBtn2 == string.Empty)
			{
				num--;
			}
			if (szBtn3 == string.Empty)
			{
				num--;
			}
			int num2 = num;
			if (num2 == 3)
			{
				this.button1.Content = szBtn1;
				this.button2.Content = szBtn2;
				this.button3.Content = szBtn3;
				this.button1.Visibility = Visibility.Visible;
				this.button2.Visibility = Visibility.Visible;
				this.button3.Visibility = Visibility.Visible;
				this.mode = 3;
			}
			else if (num2 != 1)
			{
				if (num2 != 2)
				{
					this.button1.Visibility = Visibility.Collapsed;
					this.button2.Visibility = Visibility.Collapsed;
					this.button3.Visibility = Visibility.Collapsed;
					this.mode = 0;
				}
				else
				{
					this.button1.Content = szBtn1;
					this.button3.Content = szBtn3;
					this.button1.Visibility = Visibility.Visible;
					this.button2.Visibility = Visibility.Collapsed;
					this.button3.Visibility = Visibility.Visible;
					this.mode = 2;
				}
			}
			else
			{
				this.button2.Content = szBtn2;
				this.button1.Visibility = Visibility.Collapsed;
				this.button2.Visibility = Visibility.Visible;
				this.button3.Visibility = Visibility.Collapsed;
				this.mode = 1;
			}
		}

		/// <summary>
		/// In the two-button layout the outer buttons report LEFT and RIGHT, and in the one-button
		/// layout button2 alone reports LEFT. Clicks with no handler set do nothing.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			if (this.mode == 2)
			{
				if (this.mRoutedEventHandler != null)
				{
					this.mRoutedEventHandler(this, MBButton.LEFT);
				}
			}
			else if (this.mode == 3 && this.mRoutedEventHandler != null)
			{
				this.mRoutedEventHandler(this, MBButton.LEFT);
			}
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			if (this.mode == 3)
			{
				if (this.mRoutedEventHandler != null)
				{
					this.mRoutedEventHandler(this, MBButton.MIDDLE);
				}
			}
			else if (this.mode == 1 && this.mRoutedEventHandler != null)
			{
				this.mRoutedEventHandler(this, MBButton.LEFT);
			}
		}

		private void button3_Click(object sender, RoutedEventArgs e)
		{
			if (this.mode == 3)
			{
				if (this.mRoutedEventHandler != null)
				{
					this.mRoutedEventHandler(this, MBButton.RIGHT);
				}
			}
			else if (this.mode == 2 && this.mRoutedEventHandler != null)
			{
				this.mRoutedEventHandler(this, MBButton.RIGHT);
			}
		}
	}
}
