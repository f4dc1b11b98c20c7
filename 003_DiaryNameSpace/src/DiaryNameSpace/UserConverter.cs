using System;
using System.Globalization;
using System.Windows.Data;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// 用户性别与"男"/"女"之间的转换
    /// </summary>
    public class UserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every value other than Male shows 女, and a value that is not User.SEX throws.
            return (User.SEX)value == User.SEX.Male ? "男" : "女";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than "男" becomes Female.
            return "男".Equals(value) ? User.SEX.Male : User.SEX.Female;
        }
    }
}
