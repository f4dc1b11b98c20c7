/*
 * Binds a diary's date to a background colour string: orange-yellow when it equals today's date
 * and transparent otherwise; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace DiaryNameSpace
{
    /// <summary>
    /// 当日记日期为当天时，对应背景颜色转化器。
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class BackGroundConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is exact equality with midnight of today, so a value that carries any other
            // time of day gets the transparent background.
            if ((DateTime)value != DateTime.Now.Date)
                return "Transparent";
            return "#FFFF5A00";//颜色橙黄色
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
