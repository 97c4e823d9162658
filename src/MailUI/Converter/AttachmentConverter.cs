/*
 * Binding converter that shows an element when the bound bool is true and collapses it otherwise;
 * ConvertBack returns null, so the binding only works one way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace Wellevio.MailUI.Converter
{
	public class AttachmentConverter : System.Windows.Data.IValueConverter
	{
		#region IValueConverter 成员

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-bool value throws on this cast.
			bool bhaveatt = (bool)value;

			if (bhaveatt)
			{
				return Visibility.Visible;
			}

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
		#endregion
	}
}
