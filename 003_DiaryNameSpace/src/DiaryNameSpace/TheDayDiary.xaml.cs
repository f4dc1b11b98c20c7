/*
 * Shows one day's diaries in a list and, on double-click, makes the clicked diary the one being
 * edited. The chosen diary is stored in the shared GobalVariable.EditingDiary before the owner
 * MainWindow is told to switch to tab index 3 and reload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Management;
using System.Collections.Generic;

namespace DiaryNameSpace
{
    /// <summary>
    /// TheDayDiary.xaml 的交互逻辑
    /// </summary>
    public partial class TheDayDiary : Window
    {
        List<DiaryInfo> myDiaryInfoList = new List<DiaryInfo>();
        public TheDayDiary()
        {
            InitializeComponent();
        }

        public TheDayDiary(List<DiaryInfo> mDiaryInfoList)
        {
            InitializeComponent();
            myDiaryInfoList.Clear();
            // From here on, both the field and ItemsSource refer to the caller's list object, not
            // a copy.
            myDiaryInfoList = mDiaryInfoList;
            theDiaryList.ItemsSource = myDiaryInfoList;//不清楚为什么，只能clear添加，直接赋值后返回给控件源就改变(引用不改变)
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("BtnAdd_Click");
        }

        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //控件搜索和查找
         private void theDiaryList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 从点击位置向上查找所在的ListBoxItem
            DependencyObject dep = (DependencyObject)theDiaryList.InputHitTest(e.GetPosition(theDiaryList)); 
            // Walks up the visual tree from the element under the pointer until it reaches the
            // list, so a click on any part of an item's template finds its ListBoxItem; a click on
            // empty list space meets none.
            while (dep != theDiaryList) 
            {
                if (dep is ListBoxItem)
                {
                    // The item's DiaryInfo is mapped to a Diary through DiaryDisplayHelper before
                    // it is compared with the diary already being edited.
                    Diary clickedDiary = DiaryDisplayHelper.GetSameDiary(((ListBoxItem)dep).DataContext as DiaryInfo);
                    if (GobalVariable.EditingDiary != null)
                    {
                        // Reopening the diary already being edited only closes this window and
                        // calls OnDiaryChanged, skipping InitSpeedBtn.
                        if (GobalVariable.EditingDiary.equals(clickedDiary))
                        {
                            this.Close();
                            if (this.Owner != null)
                            {
                                (this.Owner as MainWindow).theTabControl.SelectedIndex = 3;
                                (this.Owner as MainWindow).OnDiaryChanged();
                            }
                            return;
                        }
                        else
                            GobalVariable.EditingDiary = clickedDiary;
                    }
                    else
                    {
                        GobalVariable.EditingDiary = clickedDiary;
                    }
                    this.Close();
                    // A newly chosen diary also gets InitSpeedBtn after the tab switch and
                    // OnDiaryChanged.
                    if (this.Owner != null)
                    {
                        (this.Owner as MainWindow).theTabControl.SelectedIndex = 3;
                        (this.Owner as MainWindow).OnDiaryChanged();
                        (this.Owner as MainWindow).InitSpeedBtn();
                    }
                }
                // Once a ListBoxItem is handled without returning, the walk still continues up to
                // the list and then ends.
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }
        }
    }
}
