using System.Collections.Generic;
using System.Windows;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// 新建日记：为当前用户建立日记并设为正在编辑的日记，成功时ShowDialog返回true
    /// </summary>
    public partial class NewDiaryDialog : Window
    {
        /// <summary>
        /// 可选的尺寸，宽x高
        /// </summary>
        List<string> sizeList = new List<string> { "800x600", "640x480" };

        public NewDiaryDialog()
        {
            InitializeComponent();
            //游客只能建公开的日记
            if (UsersManager.GetInstance().GetCurrentUser().UsrName.Equals("DRATELIX_Guest_User_Countant"))
            {
                AuthorityBox.ItemsSource = new List<string> { "Public" };
                AuthorityBox.IsEnabled = false;
            }
            else
            {
                AuthorityBox.ItemsSource = new List<string> { "Public", "Private" };
            }
            AuthorityBox.SelectedIndex = 0;
            SizeBox.ItemsSource = sizeList;
            SizeBox.SelectedIndex = 0;
            DialyNameBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty name is refused; a name of spaces alone passes.
            if (DialyNameBox.Text.Equals(""))
            {
                MessageBox.Show(this, "请输入日记名字");
                return;
            }

            // Index 0 is Public in both the guest list and the normal list.
            Diary.Authority authority = AuthorityBox.SelectedIndex == 0 ? Diary.Authority.PUBLIC_DIALY : Diary.Authority.PRIVATE_DIALY;
            // "800x600" splits into width 800 and height 600.
            string[] size = ((string)SizeBox.SelectedItem).Split('x');
            Diary diary = UsersManager.GetInstance().GetCurrentUser().NewDialy(DialyNameBox.Text, authority,
                FrontPageBox.IsChecked == true, int.Parse(size[0]), int.Parse(size[1]));
            if (diary == null)
            {
                MessageBox.Show(this, "新建日记失败");
                return;
            }
            //换成新日记；用户取消关闭原日记时，原日记保持打开，新日记删去
            GobalVariable.EditingDiary = diary;
            // If the old diary is still open, the user cancelled closing it. The new diary is then
            // unregistered and its files are deleted.
            if (GobalVariable.EditingDiary != diary)
            {
                UserDialysManager.GetInstance().RemoveDialy(diary);
                this.DialogResult = false;
                return;
            }
            // Setting DialogResult also closes the dialog.
            this.DialogResult = true;
        }
    }
}
