using System.Windows;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// 确认用户密码：输入的密码是该用户的密码时ShowDialog返回true
    /// </summary>
    public partial class PasswordInputDialog : Window
    {
        private User user;

        /// <summary>
        /// The guest check uses the same literal as GobalVariable's guest name.
        /// </summary>
        public PasswordInputDialog(User user)
        {
            InitializeComponent();
            this.user = user;
            // 游客不显示名字
            if (user.UsrName.Equals("DRATELIX_Guest_User_Countant"))
            {
                UserNameBlock.Text = "游客的密码";
            }
            else
            {
                UserNameBlock.Text = user.UsrName + "的密码";
            }
            passwordBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // An exact, case-sensitive comparison. A wrong password clears the box and keeps the
            // dialog open.
            if (!passwordBox.Password.Equals(user.PassWord))
            {
                MessageBox.Show(this, "密码错误", "提示");
                passwordBox.Password = "";
                passwordBox.Focus();
                return;
            }
            this.DialogResult = true;
        }
    }
}
