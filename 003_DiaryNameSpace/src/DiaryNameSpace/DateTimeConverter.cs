using System;
using System.Windows.Data;

namespace DiaryNameSpace
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // HH is the 24-hour clock, so 14:05 and 02:05 print apart. A null or non-DateTime
            // value throws.
            return ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
}
