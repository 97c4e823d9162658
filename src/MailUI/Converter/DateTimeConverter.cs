/*
 * Display converter that drops today's date from a date-time string so only the time part remains.
 * Other dates are shown unchanged, and it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Wellevio.MailUI.Converter
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sResult = string.Empty;
            string sValue = value as string;
            string sToday = DateTime.Now.ToString("yyyy-MM-dd");
            int iPos = sValue.IndexOf(sToday);
            // When the value is today's date followed by " 09:30", only "09:30" is shown. A value
            // that is exactly today's date, with nothing after it, is shown in full.
            if (iPos >= 0 && iPos + sToday.Length < sValue.Length)
            {
                sResult += sValue.Substring(iPos + sToday.Length).Trim();
            }
            else
            {
                sResult += sValue;
            }
            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
