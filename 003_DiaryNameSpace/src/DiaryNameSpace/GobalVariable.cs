using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// 全局变量：正在编辑的日记、当前帧、撤销重做、叠加层和剪贴板等程序共用的状态。
    /// </summary>
    public static class GobalVariable
    {
        /// <summary>
        /// NewDiaryDialog and PasswordInputDialog compare against the same literal, so any change
        /// must be made there too.
        /// </summary>
        private const string GuestUserName = "DRATELIX_Guest_User_Countant";

        private static Diary editingDiary = null;

        /// <summary>
        /// 正在编辑的日记。换成别的日记（或null）时先关闭原来的：有修改则询问是否保存，
        /// 选取消则原日记保持打开，值不变。打开新日记时撤销重做重新开始。
        /// </summary>
        public static Diary EditingDiary
        {
            get { return editingDiary; }
            set
            {
                // Assigning the current diary again, or null when nothing is open, does nothing
                // and asks nothing.
                if (editingDiary == value)
                {
                    return;
                }
                if (editingDiary != null)
                {
                    if (editingDiary.IsDirty)
                    {
                        MessageBoxResult res = MessageBox.Show(string.Format("日记“{0}”已修改，是否保存？", editingDiary.displayName), "提示", MessageBoxButton.YesNoCancel);
                        if (res == MessageBoxResult.Cancel)
                        {
                            // Returning before the assignment leaves EditingDiary unchanged.
                            // Callers compare it afterwards to learn that the switch was
                            // cancelled.
                            return;
                        }
                        if (res == MessageBoxResult.Yes)
                        {
                            editingDiary.CloseAndSaveDialy();
                        }
                        else
                        {
                            // 从未保存过的新日记不保存时会被删除，同时取消登记
                            bool isNew = editingDiary.IsNewOne;
                            editingDiary.CloseAndUnSaveDialy();
                            if (isNew)
                            {
                                // RemoveDialy also deletes the diary's files.
                                UserDialysManager.GetInstance().RemoveDialy(editingDiary);
                            }
                        }
                    }
                    else if (editingDiary.IsNewOne)
                    {
                        // An unmodified new diary is saved, so it stays registered.
                        editingDiary.CloseAndSaveDialy();
                    }
                    else
                    {
                        editingDiary.CloseAndUnSaveDialy();
                    }
                }
                editingDiary = value;
                if (editingDiary != null)
                {
                    editingDiary.GetactualFrameListState();
                }
                // The undo history holds 20 steps and restarts for each diary. With no owner
                // window, or with a null value, the previous history remains.
                if (editingDiary != null && owner != null)
                {
                    undoredo = new Undoredo(20, owner.BtnBack, owner.BtnForward);
                }
            }
        }

        /// <summary>
        /// 画图页帧列表中选中的帧，没有则为-1
        /// </summary>
        public static int CurrentIndex
        {
            // Also -1 before the main window is set.
            get { return owner == null ? -1 : owner.FrameListView.FrameList.SelectedIndex; }
        }

        public static Undoredo undoredo;

        /// <summary>
        /// 正在修改信息的日记
        /// </summary>
        public static Diary InformationEditDiary;

        /// <summary>
        /// 叠加层数，0为关闭叠加；selectOverlayCount为选中的层数
        /// </summary>
        public static int overlayCount = 0;
        public static int selectOverlayCount = 1;

        public static WriteableBitmap clipBoardBitmap;

        public static bool IsQuit = false;

        public static MainWindow owner;

        public static bool IsCurrentDiaryCanEidt
        {
            get { return editingDiary != null && CanBeRevisedByUser(editingDiary); }
        }

        /// <summary>
        /// 日记目录下有前景或背景录音即为已录音
        /// </summary>
        public static bool IsRecordExist(Diary diary)
        {
            if (diary == null)
            {
                return false;
            }
            // Both files are looked for directly in the diary folder.
            return File.Exists(diary.directory + "\\FgAudio.wav") || File.Exists(diary.directory + "\\BgAudio.wav");
        }

        /// <summary>
        /// 自己的日记和游客的日记可以修改内容
        /// </summary>
        public static bool CanBeRevisedByUser(Diary diary)
        {
            User user = UsersManager.GetInstance().GetCurrentUser();
            // Guest diaries can be edited by every user.
            return diary.userName.Equals(user.UsrName) || diary.userName.Equals(GuestUserName);
        }

        /// <summary>
        /// 只有日记的主人可以修改日记信息（名字、权限、删除）
        /// </summary>
        public static bool IsDiaryInfoCanbeRevisedByUser(Diary diary)
        {
            User user = UsersManager.GetInstance().GetCurrentUser();
            // Unlike CanBeRevisedByUser, guest diaries are excluded here unless the guest is the
            // current user.
            return diary.userName.Equals(user.UsrName);
        }

        /// <summary>
        /// 手型工具时按下拖动画布按钮
        /// </summary>
        public static void CheckHand(bool isHand)
        {
            if (owner != null)
            {
                owner.BtnSelect.IsChecked = isHand;
            }
        }
    }
}
