/*
 * Shows a diary's frames in the FrameList list box and lets the user add frames to it. It reports
 * selection changes and new frames to its host through events. SetDilay registers the list box
 * with the diary, which returns an index that InvalidatePreview later passes back to refresh that
 * preview; with no diary, a refresh empties the list instead. Adding a frame appends one when
 * nothing is selected, or inserts one after the selection. Either way the new frame is recorded in
 * the shared undo/redo history, selected, and announced by an event. A context menu built when the
 * list's presenter loads leads to the same handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Management;
using System.Windows.Controls.Primitives;
using PaintTools;
using System.Windows.Media.Effects;

namespace DiaryNameSpace
{
    public partial class FrameView : UserControl
    {
        //代理
        public delegate void FrameSelectionChangedDelegate(int selectedIdx);    //FrameList的选项改变
        public delegate void InsertNewFrameDelegate(int selectedIdx);           //插入了新帧
        public delegate void NewFrameDelegate();                                //在末尾新建帧
        public delegate void DeleteFrameDelegate(int selectedIdx);              //删除帧

        public event FrameSelectionChangedDelegate FrameSelectionChangedHandler;
        public event NewFrameDelegate NewFrameHandler;
        public event InsertNewFrameDelegate InsertNewFrameHandler;
        public event DeleteFrameDelegate DeleteFrameHandler;

        //传递预览画布的大小
        public int CanvasWidth
        {
            get { return canvasWidth;}
            set { canvasWidth = value;}
        }
        //传递预览画布的大小
        public int CanvasHeight
        {
            get {return canvasHeight;}
            set {canvasHeight = value;}
        }
        //传递预览画布的播放速率
        public int FrameRate 
        { get { return frameRate;} 
            set { frameRate = value;}
        }
        //传递日记的引用
        public Diary diary = null;


        //预览画布的大小
        private int canvasWidth = 640;
        private int canvasHeight = 480;
        private int frameRate = 2;


        //预览列表中的一个对象，不需要管理
        private int myIndex = -1;


        //构造函数
        public FrameView()
        {
            InitializeComponent();
        }


        //初始化预览控件，需要传递Diary指针，因为预览控件会对Diary进行操作
        public void SetDilay(Diary diary)
        {
            //设置为Diary类型
            this.diary = diary;

            // The diary is given the list box by reference and hands back the index under which it
            // keeps this preview; myIndex stays -1 until that happens, and InvalidatePreview does
            // nothing for the diary while it is -1.
            if (this.diary != null)
            {
                //设置预览控件为Diary类型
                myIndex = diary.SetPreviewListBox(ref this.FrameList);
            }
        }


        //刷新预览框
        public void InvalidatePreview()
        {
            //如果预览控件指向Diary，然后刷新画布的预览
            if (diary != null)
            {
                if (myIndex != -1)
                {
                    diary.InvalidatePreview(myIndex);
                }
            }
            else
            {
                //清理画布，预览画布为空吧
                this.FrameList.Items.Clear();
            }
        }


        public void DisablePreview()
        {

        }


        //预览列表左移按钮
        private void OnPrevBtn(object sender, RoutedEventArgs e)
        {

        }


        //预览列表右移按钮
        private void OnNextBtn(object sender, RoutedEventArgs e)
        {

        }


        //滑块改变事件
        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }


        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }


        private void OnFrameListContextMenu(object sender, MouseButtonEventArgs e)
        {

        }


        //新建一帧
        public void NewFrame()
        {
            // Goes through the insert handler, so it inserts after the selected frame when one is
            // selected and appends only when the selection is empty.
            HandleInsertNewCanvas(this, new RoutedEventArgs());
        }


        //预览中某一帧被选中
        private void OnFrameSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FrameSelectionChangedHandler != null)
            {
                // The index can be -1 when the selection is cleared, for example after the list's
                // items are cleared.
                FrameSelectionChangedHandler((sender as ListBox).SelectedIndex);
            }
        }


        //处理在末尾添加新帧
        private void HandleNewCanvas(object sender, RoutedEventArgs e)
        {
            //改变动画窗口
            if (NewFrameHandler != null)
            {
                // Only raises the event; neither the diary nor the list is changed here.
                NewFrameHandler();
            }
        }


        //处理插入新帧
        private void HandleInsertNewCanvas(object sender, RoutedEventArgs e)
        {
            // With no selection the new frame goes at the end of the diary, so its index is
            // diary.Length - 1: with 5 frames the new one is at 4. Without a diary nothing
            // happens.
            if (FrameList.SelectedIndex == -1)
            {
                if (diary == null)
                {
                    return;
                }
                //在列表的末尾生成一张新的帧，并且将其设置为当前帧
                diary.AndNewFrameAndGet();

                // FrameList is indexed with the diary's length, so the diary's new frame is
                // expected to be in the list already. Appending then notifies the host through
                // NewFrameHandler rather than InsertNewFrameHandler.
                FrameList.ScrollIntoView(FrameList.Items[diary.Length - 1]);

                GobalVariable.undoredo.SaveNewPasteHistory(diary, diary.Length - 1);

                FrameList.SelectedIndex = diary.Length - 1;

                HandleNewCanvas(this, new RoutedEventArgs());
            }
            else
            {
                //选中的索引
                int currSelectedIdx = FrameList.SelectedIndex;
                //改变索引指向的帧信息将原先索引指向的镜头插入
                int insertedAfterIdx = diary.AddNewFrame(currSelectedIdx);
                // AddNewFrame returns the index the frame was inserted after, so the new frame
                // sits one further on: with frame 2 selected and 2 returned, the new frame is 3,
                // is recorded in history under 3, becomes selected and is reported with 3.
                FrameList.ScrollIntoView(FrameList.Items[insertedAfterIdx + 1]);

                GobalVariable.undoredo.SaveNewPasteHistory(diary, insertedAfterIdx + 1);

                FrameList.SelectedIndex = insertedAfterIdx + 1;

                //通知插入了新帧
                if (InsertNewFrameHandler != null)
                {
                    InsertNewFrameHandler(FrameList.SelectedIndex);
                }
            }
        }


        private void HandleDeleteCanvas(object sender, RoutedEventArgs e)
        {

        }


        //预览框加载
        private void FrameListLoaded(object sender, RoutedEventArgs e)
        {
            //添加右键菜单
            ContextMenu contextMenu = new ContextMenu();
            // The three items lead to append, insert after the selection, and delete; the menu is
            // attached to the presenter that raised Loaded rather than to the list box.
            MenuItem newItem = new MenuItem();
            newItem.Header = "在末尾插入新画纸";
            newItem.Click += new RoutedEventHandler(HandleNewCanvas);
            contextMenu.Items.Add(newItem);
            MenuItem insertItem = new MenuItem();
            insertItem.Header = "在此处插入新画纸";
            insertItem.Click += new RoutedEventHandler(HandleInsertNewCanvas);
            contextMenu.Items.Add(insertItem);
            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = "删除该画纸";
            deleteItem.Click += new RoutedEventHandler(HandleDeleteCanvas);
            contextMenu.Items.Add(deleteItem);
            (sender as ScrollContentPresenter).ContextMenu = contextMenu;
        }


        private void FrameListViewLoaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
