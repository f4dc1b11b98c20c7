using System.Windows.Controls;

namespace DiaryNameSpace
{
    /// <summary>
    /// PasswordBox的密码不能绑定，由此设置
    /// </summary>
    public static class PasswordHelper
    {
        public static void SetPassword(PasswordBox box, string password)
        {
            // Replaces whatever the box holds, including text the user typed.
            box.Password = password;
        }
    }
}
