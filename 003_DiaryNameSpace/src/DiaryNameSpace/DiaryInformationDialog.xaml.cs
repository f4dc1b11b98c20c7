using System.Windows;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// 显示一本日记的信息
    /// </summary>
    public partial class DiaryInformationDialog : Window
    {
        /// <summary>
        /// Fields are filled once here, and nothing is written back to the diary.
        /// </summary>
        public DiaryInformationDialog(Diary diary)
        {
            InitializeComponent();
            this.DialyNameBox.Text = diary.displayName;
            this.DiaryTypeBox.Text = Diary.Classes[diary.type];
            this.RankBox.Text = diary.Rank.ToString();
            // Any authority other than public shows 私有.
            this.AuthorityBox.Text = diary.authority == Diary.Authority.PUBLIC_DIALY ? "公开" : "私有";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
