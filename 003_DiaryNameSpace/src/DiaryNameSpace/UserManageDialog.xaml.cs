/*
 * Lets a user browse the accounts held by UsersManager, see one account's name, password, sex and
 * birth date, change all of these except the name, and delete accounts. The window has two modes,
 * and the only record of the mode is the captions of ModifyBtn and DeleteBtn. In browse mode the
 * list is enabled and the fields are read-only. In edit mode, entered through ModifyBtn, the list
 * is locked until the edit is saved or cancelled. Selecting a list entry copies that User into the
 * fields through refreshControls, and saving writes the fields back onto the same User object
 * before asking UsersManager to persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Management;
namespace DiaryNameSpace
{
    public partial class UserManageDialog : Window
    {
        /// <summary>
        /// Holds the list returned by UsersManager on each load; the list box entries are the User
        /// objects of this list.
        /// </summary>
        private List<User> usrList;
        /// <summary>
        /// Used only in refreshControls, to turn a User's Sex into the text put into SexComBox.
        /// </summary>
        private UserConverter newUserConverter=new UserConverter();
        public UserManageDialog()
        {
            InitializeComponent();

            // InitialData runs before the handlers below are attached, so the selections it sets
            // trigger none of them; that is why it calls the month handler itself to fill the day
            // list.
            InitialData();

            listBoxUser.SelectionChanged += listBoxUser_SelectionChanged;
            YearTextBox.SelectionChanged += YearTextBox_SelectionChanged;
            MonthTextBox.SelectionChanged += MonthTextBox_SelectionChanged;
            // The user list is filled on Loaded rather than here, and the same handler is called
            // again to reload the list after a deletion.
            this.Loaded += UserManageDialog_Loaded;

            UserNameTextBox.Focus();
        }
        private void listBoxUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshControls();
        }
        /// <summary>
        /// 刷新控件内容
        /// </summary>
        private void refreshControls() {
            // With no selection, as right after the list is cleared on reload, the name and
            // password fields are emptied while sex and birth date keep whatever they showed
            // before.
            if (listBoxUser.SelectedIndex==-1) {
                UserNameTextBox.Text = "";
                PasswordHelper.SetPassword(passwordBox, "");
                PasswordHelper.SetPassword(ConfirmpasswordBox, "");
                
                return;
            }
            UserNameTextBox.Text = (listBoxUser.SelectedItem as User).UsrName;
            PasswordHelper.SetPassword(passwordBox, (listBoxUser.SelectedItem as User).PassWord);
            PasswordHelper.SetPassword(ConfirmpasswordBox, (listBoxUser.SelectedItem as User).PassWord);
            // Convert is given only the value, and its result becomes the combo box text.
            SexComBox.Text = newUserConverter.Convert((listBoxUser.SelectedItem as User).Sex,null,null,null).ToString();
            YearTextBox.Text = (listBoxUser.SelectedItem as User).BirthdayYear.ToString();
            MonthTextBox.Text = (listBoxUser.SelectedItem as User).BirthdayMonth.ToString();
            DayTextBox.Text = (listBoxUser.SelectedItem as User).BirthdayDay.ToString();
        }
        private void MonthTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (YearTextBox.SelectedItem == null || MonthTextBox.SelectedItem == null) return;
            // Items were added as ints, so the casts unbox them. The loop adds or removes one day
            // at a time until the list has exactly as many entries as the month has days; for
            // example, moving from a 31-day month to February in a non-leap year removes 31, 30
            // and 29.
            int DayInMonth = DateTime.DaysInMonth((Int32)YearTextBox.SelectedItem, (Int32)MonthTextBox.SelectedItem);
            while (DayInMonth != DayTextBox.Items.Count)
            {
                if (DayInMonth > DayTextBox.Items.Count)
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

        private void YearTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (YearTextBox.SelectedItem == null || MonthTextBox.SelectedItem == null) return;
            // This is the same resizing as the month handler; the year changes the result only for
            // February, where a leap year keeps 29 entries.
            int DayInMonth = DateTime.DaysInMonth((Int32)YearTextBox.SelectedItem, (Int32)MonthTextBox.SelectedItem);
            while (DayInMonth != DayTextBox.Items.Count)
            {
                if (DayInMonth > DayTextBox.Items.Count)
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
        /// <summary>
        /// 初始化控件内容
        /// </summary>
        private void InitialData()
        {
            //性别选择
            List<string> SexItemsResource = new List<string>();
            SexItemsResource.Add("男");
            SexItemsResource.Add("女");
            SexComBox.ItemsSource = SexItemsResource;

            //年选择
            for (int i = DateTime.Now.Year - 50; i < DateTime.Now.Year; i++)
            {
                // The list covers fifty years, starting 50 years before the current year and
                // ending with the year before it, so the current year is not offered.
                YearTextBox.Items.Add(i);
            }
            YearTextBox.SelectedIndex = 0;

            //月选择
            for (int i = 1; i < 13; i++)
            {
                MonthTextBox.Items.Add(i);
            }
            MonthTextBox.SelectedIndex = 0;
            // The day list is still empty here, so this call adds days 1 to 31 for January and,
            // finding no selection, picks the last day; the next step then resets the selection to
            // day 1.
            MonthTextBox_SelectionChanged(null, null);

            DayTextBox.SelectedIndex = 0;
        }
        private void UserManageDialog_Loaded(object sender,RoutedEventArgs e) {
            // The list is cleared and refilled between BeginInit and EndInit, and
            // DisplayMemberPath makes each User appear as its UsrName.
            listBoxUser.BeginInit();
            listBoxUser.Items.Clear();
            usrList = UsersManager.GetInstance().GetUsers();
            foreach (User u in usrList)
            {
                listBoxUser.Items.Add(u);
            }
            listBoxUser.DisplayMemberPath = "UsrName";
            listBoxUser.EndInit();
            // Every load ends in browse mode, which also re-enables the list after a deletion.
            initControls(false);
        }
        //关闭窗口
        private void CannelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //点击[修改]进入修改，或保存所做的修改
        private void ModifyBtn_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxUser.SelectedIndex==-1) {
                MessageBox.Show(this, "没有选择用户!");
                return;
            }
            // The caption is the mode flag: the browse caption switches to edit mode, and the edit
            // caption saves.
            if ((ModifyBtn.Content as string).Equals("修改")) 
            {
                this.initControls(true);
                return;
            }
            if ((ModifyBtn.Content as string).Equals("保存")) 
            {
                string sex = SexComBox.Text;
                string password = passwordBox.Password;
                // The date is built from the three combo boxes; the day list is kept to the chosen
                // month's length, so the day fits that month.
                DateTime birthday = new DateTime((Int32)YearTextBox.SelectedItem, (Int32)MonthTextBox.SelectedItem, (Int32)DayTextBox.SelectedItem);
                // A password shorter than 4 characters, or one that differs from the confirmation,
                // keeps the window in edit mode so the user can try again.
                if (password.Length<4) 
                {
                    MessageBox.Show(this,"密码太短");
                    return;
                }
                if (!password.Equals(ConfirmpasswordBox.Password))
                {
                    MessageBox.Show(this, "密码不一致");
                    return;
                }
                (listBoxUser.SelectedItem as User).Sex = sex.Equals("男") ? User.SEX.Male : User.SEX.Female;
                (listBoxUser.SelectedItem as User).Birthday = birthday;
                (listBoxUser.SelectedItem as User).PassWord = password;
                // Only sex, birthday and password are changed, and the name field is never written
                // back; the values go onto the selected User object itself before the manager
                // saves.
                UsersManager.GetInstance().SaveUserData();
                this.initControls(false);
            }
        }
        //根据编辑状态初始化控件列表
        private void initControls(bool value)
        {
            if (value)
            {
                ModifyBtn.Content = "保存";
                DeleteBtn.Content = "取消";
                passwordBox.IsEnabled = true;
                ConfirmpasswordBox.Visibility = Visibility.Visible;
                LabelPwdConfirm.Visibility= Visibility.Visible;
                SexComBox.IsEnabled = true;
                YearTextBox.IsEnabled = true;
                MonthTextBox.IsEnabled = true;
                DayTextBox.IsEnabled = true;
                listBoxUser.IsEnabled = false;
                passwordBox.Focus();
            }
            else
            {
                ModifyBtn.Content = "修改";
                DeleteBtn.Content = "删除";
                passwordBox.IsEnabled = false;
                ConfirmpasswordBox.Visibility = Visibility.Hidden;
                LabelPwdConfirm.Visibility = Visibility.Hidden;
                SexComBox.IsEnabled = false;
                YearTextBox.IsEnabled = false;
                MonthTextBox.IsEnabled = false;
                DayTextBox.IsEnabled = false;
                listBoxUser.IsEnabled =true;
            }
        }

        //删除选中用户或选中列表的第一个
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxUser.SelectedIndex==-1) {
                return;
            }
            //取消编辑操作
            if ((DeleteBtn.Content as string).Equals("取消"))
            {
                // Edits live only in the controls until saved, so cancelling restores browse mode
                // and reloads the fields from the untouched User.
                initControls(false);
                refreshControls();
                return;
            }
            //删除当前选择的用户
            if ((DeleteBtn.Content as string).Equals("删除"))
            {
                MessageBoxResult dr = MessageBox.Show(this, "是否删除用户?", " 提示", MessageBoxButton.YesNo);

                if (MessageBoxResult.Yes == dr)
                {
                    User selectedUser = listBoxUser.SelectedItem as User;
                    // Two accounts cannot be deleted: the one currently logged in, matched by
                    // name, and the one named Admin.
                    if (selectedUser.UsrName.Equals(UsersManager.GetInstance().GetCurrentUser().UsrName))
                    {
                        MessageBox.Show(this, "该用户正在登陆无法删除", " 提示", MessageBoxButton.OK);
                        return;
                    }
                    if (selectedUser.UsrName.Equals("Admin")) {
                        MessageBox.Show(this, "管理员账户无法删除", "提示", MessageBoxButton.OK);
                        return;
                    }
                    UsersManager.GetInstance().RemoveUsr(selectedUser);
                    UsersManager.GetInstance().SaveUserData();
                    // Reloading clears and refills the list, which leaves nothing selected; the
                    // code below then selects the first entry, or none if the list is empty.
                    UserManageDialog_Loaded(null,null);
                }
                else if (MessageBoxResult.No == dr) return;
                if (listBoxUser.Items.Count != 0)
                {
                    listBoxUser.SelectedIndex = 0;
                }
                else {
                    listBoxUser.SelectedIndex = -1;
                }
            }

        }
    }
}
