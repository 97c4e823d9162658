using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Wellevio.MailUI.Converter
{
    public class MailSubjectConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
        System.Globalization.CultureInfo culture)
        {
            string strstr = value as string;
            if (strstr != null)
            {
                char[] c = new char[] { '\r', '\n' };
                return strstr.Trim().Trim(c);
            }
            return strstr;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
