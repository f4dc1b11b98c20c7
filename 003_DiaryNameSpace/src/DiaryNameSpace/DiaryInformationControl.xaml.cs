/*
 * Shows a Diary's rank, display name and type name in three text boxes, and its button opens a
 * DiaryInformationDialog for whatever diary SetDiary last stored.
 */
using Management;
using System.Windows;
using System.Windows.Controls;

namespace DiaryNameSpace
{
    /// <summary>
    /// DiaryInformationControl.xaml 的交互逻辑
    /// </summary>
    public partial class DiaryInformationControl : UserControl
    {
        public Diary diary;

        public DiaryInformationControl()
        {
            InitializeComponent();
        }

        public void SetDiary(Diary diary)
        {
            // A null argument leaves both the stored diary and the boxes unchanged.
            if (diary == null)
            {
                return;
            }
            this.diary = diary;
            this.RankBox.Text = diary.Rank.ToString();
            this.diaryNameBox.Text = diary.displayName;
            // The numeric type is used as an index into Diary.Classes to get its display string.
            this.TypeBox.Text = Diary.Classes[diary.type];

        }

        private void RevisedInformationButton_Click(object sender, RoutedEventArgs e)
        {
            DiaryInformationDialog di = new DiaryInformationDialog(this.diary);

            di.Show();
        }
    }
}
