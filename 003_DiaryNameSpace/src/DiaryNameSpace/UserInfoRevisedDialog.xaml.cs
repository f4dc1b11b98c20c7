/*
 * A dialog that edits a user's sex and birthday or, with the password toggle checked, the
 * password, and saves through the UsersManager singleton. The constructor fills the combo boxes,
 * then attaches year and month handlers that keep the day list as long as the selected month. It
 * then applies the toggle's state so only one group of controls is enabled. Saving reads only the
 * group the toggle selects, writes it into the user object and closes the dialog after a
 * successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Management;


namespace DiaryNameSpace
{
    public partial class UserInfoRevisedDialog : Window
    {
        /// <summary>
        /// The user is edited in place; saving persists it through UsersManager.
        /// </summary>
        Management.User usr = null;
        public UserInfoRevisedDialog(Management.User usr)
        {
            InitializeComponent();
            this.usr = usr;
            InitialData();

            //注册day项的选择触发函数
            YearTextBox.SelectionChanged += new SelectionChangedEventHandler(YearTextBox_SelectionChanged);
            MonthTextBox.SelectionChanged += new SelectionChangedEventHandler(MonthTextBox_SelectionChanged);
            // Called with nulls to apply the toggle's initial state to the controls.
            PasswordRevisedBtn_Click(null, null);
        }


        //月份列表改变触发函数
        private void MonthTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The day list holds 1 to len in order, so each item's index plus one is its day.
            // Switching from a 31-day month to February of a non-leap year gives len 28 and
            // removes 31, 30 and 29 one at a time.
            int len = DateTime.DaysInMonth((int)YearTextBox.SelectedItem, (int)MonthTextBox.SelectedItem);
            while (len != DayTextBox.Items.Count)
            {
                if (len > DayTextBox.Items.Count)
                {
                    DayTextBox.Items.Add(DayTextBox.Items.Count + 1);
                }
                else
                {
                    DayTextBox.Items.RemoveAt(DayTextBox.Items.Count - 1);
                }
            }
            // A selected day that was removed gives way to the month's last day.
            if (DayTextBox.SelectedItem == null) DayTextBox.SelectedIndex = DayTextBox.Items.Count - 1;
        }


        //年份列表改变触发函数
        private void YearTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same rebuild as for a month change; a new year matters for February, which has
            // 29 days only in leap years.
            int len = DateTime.DaysInMonth((int)YearTextBox.SelectedItem, (int)MonthTextBox.SelectedItem);
            while (len != DayTextBox.Items.Count)
            {
                if (len > DayTextBox.Items.Count)
                {
                    DayTextBox.Items.Add(DayTextBox.Items.Count + 1);
                }
                else
                {
                    DayTextBox.Items.RemoveAt(DayTextBox.Items.Count - 1);
                }
            }
            // A selected day that was removed gives way to the month's last day.
            if (DayTextBox.SelectedItem == null) DayTextBox.SelectedIndex = DayTextBox.Items.Count - 1;
        }


        //初始化Combobox
        private void InitialData()
        {
            //初始化combobox数据
            List<String> sexList = new List<string>();
            sexList.Add("男");
            sexList.Add("女");
            // Index 0 is male and index 1 female, matching the selection below and the text
            // compared on save; any sex other than Male selects index 1.
            SexComBox.ItemsSource = sexList;
            //设置combobox显示对应的数据
            if (usr.Sex == User.SEX.Male) SexComBox.SelectedIndex = 0;
            else SexComBox.SelectedIndex = 1;

            //年份：当前年份前50年~去年
            int year;
            // Fifty years, from 50 years before the current year up to the year before it; the
            // current year is not offered.
            for (year = DateTime.Now.Year - 50; year < DateTime.Now.Year; year++)
            {
                YearTextBox.Items.Add(year);
            }
            YearTextBox.SelectedIndex = 0;

            //月份1月~12月
            int month;
            for (month = 1; month < 13; month++)
            {
                MonthTextBox.Items.Add(month);
            }
            MonthTextBox.SelectedIndex = 0;
            // The handlers are not attached yet, so the day list is built here directly; for
            // January it gets 31 entries.
            MonthTextBox_SelectionChanged(null, null);
            DayTextBox.SelectedIndex = 0;

            //根据具体设定的时间，设置组合框中显示的时间
            YearTextBox.SelectedItem = usr.BirthdayYear;
            MonthTextBox.SelectedItem = usr.BirthdayMonth;
            // The handlers are still not attached, so the day list is rebuilt here for the stored
            // year and month.
            MonthTextBox_SelectionChanged(null, null);
            DayTextBox.SelectedItem = usr.BirthdayDay;
        }


        //保存按钮
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string currSelectedItem = null;

            if (PasswordRevisedBtn.IsChecked == false)
            {
                currSelectedItem = (string)SexComBox.SelectedItem;

                usr.Birthday = new DateTime((int)YearTextBox.SelectedItem, (int)MonthTextBox.SelectedItem, (int)DayTextBox.SelectedItem);
                // The sex is stored by comparing the selected text with the first list entry.
                if (currSelectedItem.Equals("男"))
                {
                    usr.Sex = User.SEX.Male;
                }
                else
                {
                    usr.Sex = User.SEX.Female;
                }

                UsersManager.GetInstance().SaveUserData();

                Close();
            }
            else
            {
                // The current password must match before a new one is accepted; a mismatch leaves
                // the dialog open.
                if (!usr.PassWord.Equals(passwordBox.Password))
                {
                    MessageBox.Show("密码输入错误");
                }
                else
                {
                    // The new password needs at least 3 characters and must equal the
                    // confirmation: "ab" is rejected, as is "abc" with a confirmation of "abd".
                    if (passwordBox1.Password.Length < 3 || !passwordBox1.Password.Equals(passwordConfirmBox.Password))
                    {
                        MessageBox.Show("新密码输入有误");
                    }
                    else
                    {
                        // Only the password is written in this branch; the birthday and sex boxes
                        // are not read.
                        usr.PassWord = passwordBox1.Password;

                        UsersManager.GetInstance().SaveUserData();

                        Close();
                    }
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //修改密码，勾选，那么Password必需通过验证才能修改，否则只是修改
        private void PasswordRevisedBtn_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; only true switches to password mode, which disables the
            // profile fields and enables the three password boxes.
            if (PasswordRevisedBtn.IsChecked == true)
            {
                YearTextBox.IsEnabled = false;
                MonthTextBox.IsEnabled = false;
                DayTextBox.IsEnabled = false;
                SexComBox.IsEnabled = false;

                passwordBox.IsEnabled = true;
                passwordBox1.IsEnabled = true;
                passwordConfirmBox.IsEnabled = true;
                passwordBox.Focus();
            }
            else
            {
                YearTextBox.IsEnabled = true;
                MonthTextBox.IsEnabled = true;
                DayTextBox.IsEnabled = true;
                SexComBox.IsEnabled = true;

                passwordBox.IsEnabled = false;
                passwordBox1.IsEnabled = false;
                passwordConfirmBox.IsEnabled = false;
                SexComBox.Focus();
            }
        }
    }
}
