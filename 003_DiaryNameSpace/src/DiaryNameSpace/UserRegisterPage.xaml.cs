/*
 * Collects a user name, a password and its confirmation, a sex and a birth date, checks them in a
 * fixed order, and passes them to the shared UsersManager instance. The constructor fills the sex,
 * year and month lists, then hooks both date pickers to the same rule, which resizes the day list
 * to the selected month's length. Registering successfully or cancelling opens a Login window and
 * closes this one. A failed check shows a message box and leaves the form open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DiaryNameSpace {
    public partial class UserRegisterPage : Window {
        private Management.UsersManager userManageer = Management.UsersManager.GetInstance();

        /// <summary>
        /// A user name is rejected if any one of these substrings appears anywhere in it.
        /// </summary>
        private List<string> invalidString = new List<string> {
            "~", "\\", "|", "=", "+", "-", ";", ":", "\"", "<", ">", ".", "`", "*", "/"
        };

        public UserRegisterPage() {
            InitializeComponent();
            InitialData();
            // The handlers are attached only after InitialData, so the selections made there do
            // not trigger them; InitialData sizes the day list with an explicit call instead.
            this.YearTextBox.SelectionChanged += this.YearTextBox_SelectionChanged;
            this.MonthTextBox.SelectionChanged += this.MonthTextBox_SelectionChanged;
            UserNameTextBox.Focus();
        }

        private void MonthTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            int daysInMonth;
            daysInMonth = DateTime.DaysInMonth((int)YearTextBox.SelectedItem, (int)MonthTextBox.SelectedItem);
            // Adds or removes one trailing day number on each pass until the count matches. For
            // example, switching from January (31) to February of a non-leap year (28) removes 31,
            // 30 and 29.
            while (daysInMonth != DayTextBox.Items.Count) {
                if (daysInMonth > DayTextBox.Items.Count) {
                    DayTextBox.Items.Add(DayTextBox.Items.Count + 1);
                } else {
                    DayTextBox.Items.RemoveAt(DayTextBox.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Uses the same resizing as the month handler; a year change alters the count only for
        /// February in leap years.
        /// </summary>
        private void YearTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            int daysInMonth;
            daysInMonth = DateTime.DaysInMonth((int)YearTextBox.SelectedItem, (int)MonthTextBox.SelectedItem);
            while (daysInMonth != DayTextBox.Items.Count) {
                if (daysInMonth > DayTextBox.Items.Count) {
                    DayTextBox.Items.Add(DayTextBox.Items.Count + 1);
                } else {
                    DayTextBox.Items.RemoveAt(DayTextBox.Items.Count - 1);
                }
            }
        }

        private void InitialData() {
            List<string> list;
            list = new List<string>();
            list.Add("男");
            list.Add("女");
            SexComBox.ItemsSource = list;
            SexComBox.SelectedIndex = 0;
            int year;
            // For a current year N, the list covers N-50 through N-1, so the current year itself
            // is never offered.
            for (year = DateTime.Now.Year - 50; year < DateTime.Now.Year; year++) {
                YearTextBox.Items.Add(year);
            }

            YearTextBox.SelectedIndex = 0;
            for (int month = 1; month < 13; month++) {
                MonthTextBox.Items.Add(month);
            }

            MonthTextBox.SelectedIndex = 0;
            // Called with null arguments, which the handler never reads, to fill the day list for
            // the first year and January before day 1 is selected.
            MonthTextBox_SelectionChanged(null, null);
            DayTextBox.SelectedIndex = 0;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            Login login;
            login = new Login();
            login.Show();
            this.Close();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e) {
            string userName;
            string password;
            string passwordConfirm;
            string sex;
            userName = UserNameTextBox.Text;
            password = passwordBox.Password;
            passwordConfirm = passwordConfirmBox.Password;
            sex = SexComBox.Text;

            // The checks run as empty fields, length, characters, then password match; the first
            // one that fails returns.
            if (userName.Equals("") || password.Equals("") || passwordConfirm.Equals("") || sex.Equals("")) {
                MessageBox.Show("信息不完整");
                return;
            }

            // Length counts UTF-16 code units, so a name of 10 units is the longest accepted.
            if (userName.Length > 10) {
                MessageBox.Show("用户名过长");
                return;
            }

            foreach (string invalidChar in invalidString) {
                if (userName.Contains(invalidChar)) {
                    MessageBox.Show("用户名包含非法字符！");
                    return;
                }
            }

            if (!password.Equals(passwordConfirm)) {
                MessageBox.Show("两次输入密码不一致");
                return;
            }

            try {
                int year;
                // A parse failure or an impossible date throws here and reaches the catch below.
                // The try also wraps the RegisterNewUser call, so any exception it throws shows
                // the same date message.
                year = int.Parse(YearTextBox.Text);
                int month;
                month = int.Parse(MonthTextBox.Text);
                int day;
                day = int.Parse(DayTextBox.Text);
                DateTime dayOfBirth = new DateTime(year, month, day);

                // Only result 0 goes on, opening a Login window given the new user name. Results 4
                // and 5 show their messages, and any other result returns silently with the form
                // unchanged.
                switch (userManageer.RegisterNewUser(userName, password, "女".Equals(sex) ? Management.User.SEX.Female : Management.User.SEX.Male, dayOfBirth, "D:")) {
                    case 5:
                        MessageBox.Show("密码太短了");
                        return;
                    case 4:
                        MessageBox.Show("该用户已经存在");
                        return;
                    case 0:
                        Login login;
                        login = new Login(userName);
                        login.Show();
                        this.Close();
                        return;
                    default: return;
                }
            } catch (Exception) {
                MessageBox.Show("请填写正确的日期");
                return;
            }
        }
    }
}
