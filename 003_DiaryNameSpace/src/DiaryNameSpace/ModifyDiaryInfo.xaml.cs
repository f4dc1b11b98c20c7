/*
 * Edits the diary held in GobalVariable.InformationEditDiary. Initial fills the authority, type,
 * name and rank controls from that shared diary. SaveButton_Click validates the name and writes
 * the chosen values onto the shared diary in memory. It also copies them into a new Diary built
 * from the same directory and saves that copy's description file. After saving, a MainWindow owner
 * is told to refresh its classification before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Management;
using System.Windows;
using System.Windows.Controls;

namespace DiaryNameSpace
{
    /// <summary>
    /// ModifyDiaryInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyDiaryInfo : Window
    {

        /// <summary>
        /// Substrings a diary name may not contain; finding any one of them blocks saving.
        /// </summary>
        List<string> invalidString = new List<string> { "~", @"\", "|", "=", "+", "-", ";", ":", @"""", "<", ">", ".", "`", "*", "/" };

        public ModifyDiaryInfo()
        {
            InitializeComponent();
            Initial();
            DialyNameBox.Focus();
        }

        private void Initial()
        {
            // If either the current user or the diary's owner is the guest account, authority is
            // locked to the single "Public" entry.
            if (UsersManager.GetInstance().GetCurrentUser().UsrName.Equals("DRATELIX_Guest_User_Countant") || GobalVariable.InformationEditDiary.userName.Equals("DRATELIX_Guest_User_Countant"))
            {
                List<string> publicPrivateList = new List<string> { "Public" };
                this.AuthorityBox.ItemsSource = publicPrivateList;
                this.AuthorityBox.SelectedIndex = 0;
                this.AuthorityBox.IsEnabled = false;
            }
            else
            {
                List<string> publicPrivateList = new List<string> { "Public", "Private" };
                this.AuthorityBox.ItemsSource = publicPrivateList;
                this.AuthorityBox.SelectedIndex = 0;
            }//判断是否为游客，如果是，则设置为默认为Public，不可以修改。
            // The type list is Diary.Classes itself, so the diary's type index maps to the same
            // string selected further down.
            this.DiaryTypeBox.ItemsSource = Diary.Classes;
            this.DiaryTypeBox.SelectedIndex = 0;
            if (GobalVariable.InformationEditDiary != null)
            {
                this.DialyNameBox.Text = GobalVariable.InformationEditDiary.displayName;
                if (GobalVariable.InformationEditDiary.authority == Diary.Authority.PUBLIC_DIALY)//权限
                {
                    this.AuthorityBox.SelectedIndex = 0;
                }
                else
                {
                    // Any authority other than public selects the second entry, "Private".
                    this.AuthorityBox.SelectedIndex = 1;
                }
                DiaryTypeBox.SelectedItem = Diary.Classes[GobalVariable.InformationEditDiary.type];
                RankNumericUpDown.Rank = GobalVariable.InformationEditDiary.Rank;//等级
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The name must be non-empty and at most 15 characters; a 16-character name is
            // rejected.
            if (this.DialyNameBox.Text.ToString().Equals(""))
            {
                MessageBox.Show("请输入日记名字");
                return;
            }
            if (this.DialyNameBox.Text.Length > 15)
            {
                MessageBox.Show("日记名过长");
                return;
            }
            foreach(string str in invalidString){
                if(DialyNameBox.Text.Contains(str)){
                    MessageBox.Show("日记名包含非法字符！");
                    return;
                }
            }//判断日记名的合法性并提醒

            // The copy shares the edited diary's directory, and only the copy writes the
            // description file.
            Diary dialy_new = new Diary(GobalVariable.InformationEditDiary.directory);
            GobalVariable.InformationEditDiary.Rank = this.RankNumericUpDown.Rank;
            dialy_new.Rank = this.RankNumericUpDown.Rank;
            // Index 0 is "Public" in both lists that Initial can set up.
            if (this.AuthorityBox.SelectedIndex == 0)
            {
                GobalVariable.InformationEditDiary.authority = Diary.Authority.PUBLIC_DIALY;
                dialy_new.authority = Diary.Authority.PUBLIC_DIALY;
            }
            else
            {
                GobalVariable.InformationEditDiary.authority = Diary.Authority.PRIVATE_DIALY;
                dialy_new.authority = Diary.Authority.PRIVATE_DIALY;
            }//判断权限
            // GetClassInt turns the selected class string back into the index stored in type.
            GobalVariable.InformationEditDiary.type = Diary.GetClassInt((string)this.DiaryTypeBox.SelectedItem);
            dialy_new.type = Diary.GetClassInt((string)this.DiaryTypeBox.SelectedItem);
            GobalVariable.InformationEditDiary.displayName = this.DialyNameBox.Text.ToString();
            dialy_new.displayName = this.DialyNameBox.Text.ToString();
            dialy_new.SaveDialyToDescriptionFile();//更新描述文件


            // Only a MainWindow owner is refreshed; with any other owner, or none, the window just
            // closes.
            if (Owner is MainWindow)
            {
                (Owner as MainWindow).UpdateClassify();
            }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
