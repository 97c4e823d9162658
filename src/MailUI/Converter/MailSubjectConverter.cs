/*
 * Value converter that trims surrounding whitespace and line breaks from a mail subject for
 * display; a value that is not a string comes back as null.
 */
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
            string subject = value as string;
            if (subject != null)
            {
                char[] c = new char[] { '\r', '\n' };
                // For example "  Re: hi\r\n" becomes "Re: hi".
                return subject.Trim().Trim(c);
            }
            return subject;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Converting back always yields null.
            return null;
        }
    }
}
