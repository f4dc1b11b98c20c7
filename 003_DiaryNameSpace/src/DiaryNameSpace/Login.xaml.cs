/*
 * Runs the login window: it reads the typed name and password and passes them to the shared
 * UsersManager instance, then acts on the returned status code. Status code 0, the guest button
 * and the sign-up button each show another window and then close this one; showing the next window
 * before calling Close keeps a window open, which under WPF's default shutdown mode keeps the
 * application running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        UsersManager usersManament = UsersManager.GetInstance();
        public Login()
        {
            InitializeComponent();
            UserNameBox.Focus();
        }

        /// <summary>
        /// Prefills the name box, for example when returning from registration, but unlike the
        /// parameterless constructor it does not move focus there.
        /// </summary>
        public Login(string userName)
        {
            InitializeComponent();
            this.UserNameBox.Text = userName;
        }

        private void UserLoginBtnClick(object sender, RoutedEventArgs e)
        {
            String userName = this.UserNameBox.Text;
            String pass = passwordBox.Password;
            // Blank input is rejected here, before the login call is made.
            if (userName.Equals("") || pass.Equals(""))
            {
                MessageBox.Show("请输入用户名密码");
                return;
            }
            int statusCode = usersManament.UserLogin(userName, pass);
            switch (statusCode)
            {
                case 0:
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    this.Close();
                    break;
                // Code 1 and any code not listed below leave the window open without showing a
                // message.
                case 1:
                    break;
                case 2:
                    MessageBox.Show("密码错误");
                    break;
                case 3:
                    MessageBox.Show("用户不存在");
                    break;
            }
        }

        private void SignUpBtn_Click(object sender, RoutedEventArgs e)
        {
            UserRegisterPage registerPage = new UserRegisterPage();
            registerPage.Show();
            //关闭自己
            this.Close();
        }

        private void GuestLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            usersManament.UserLoginAsGuest();
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            //关闭自己
            this.Close();
        }
    }
}
