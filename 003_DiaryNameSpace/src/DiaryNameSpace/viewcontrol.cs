/*
 * Shows a Diary's frames as Image previews in the FrameList ListBox and reports user actions on
 * them through four events. SetDilay binds a Diary and registers the list box with it, getting
 * back the index later passed to UpdatePreview and InvalidatePreview. ForceInvalidate sizes
 * FrameList to one Image per frame. It and the scroll handler render only a window of previews
 * around the horizontal offset and clear the Source of the Images outside it. Inserting a frame
 * goes through the diary, records undo history, selects the new frame and then raises newFrame or
 * insertNewFrame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Management;

namespace DiaryNameSpace
{
    public partial class ViewControl : UserControl
    {
        public delegate void FrameSelectionChangedDelegate (int selectedIdx);
        // selectedIdx starts with 0
        private event FrameSelectionChangedDelegate frameSelectionChanged;
        /// <summary>
        /// Public add and remove accessors forward to the private frameSelectionChanged, so outside
        /// code can subscribe or unsubscribe but only this control can raise it; the other three
        /// events follow the same pattern.
        /// </summary>
        public event FrameSelectionChangedDelegate FrameSelectionChangedHandler
        {
            add { frameSelectionChanged += value; }
            remove { frameSelectionChanged -= value; }
        }

        public delegate void NewFrameDelegate ();

        private event NewFrameDelegate newFrame;
        public event NewFrameDelegate NewFrameHandler
        {
            add { newFrame += value; }
            remove { newFrame -= value; }
        }

        public delegate void InsertNewFrameDelegate (int selectedIdx);

        private event InsertNewFrameDelegate insertNewFrame;
        public event InsertNewFrameDelegate InsertNewFrameHandler
        {
            add { insertNewFrame += value; }
            remove { insertNewFrame -= value; }
        }

        public delegate void DeleteFrameDelegate (int selectedIdx);

        private event DeleteFrameDelegate deleteFrame;
        public event DeleteFrameDelegate DeleteFrameHandler
        {
            add { deleteFrame += value; }
            remove { deleteFrame -= value; }
        }

        /// <summary>
        /// Set through SetDilay; while it is null, scrolling and refreshing do nothing and
        /// InvalidatePreview clears the list instead.
        /// </summary>
        public Management.Diary diary;
        /// <summary>
        /// Index handed back by diary.SetPreviewListBox; it stays -1 until a non-null diary is
        /// bound, and InvalidatePreview skips the diary call while it is -1.
        /// </summary>
        int myIndex=-1;
        public int SelectIndex
        {
            // One-based, unlike the event argument: no selection (-1) gives 0, and the first frame
            // gives 1.
            get { return FrameList.SelectedIndex + 1; }
        }
        public int Count
        {
            get { return FrameList.Items.Count; }
        }


        public ViewControl ()
        {
            InitializeComponent ();
            // Previews are first rendered through ForceInvalidate when the control loads.
            this.Loaded += new RoutedEventHandler (ViewControl_Loaded);
        }
        void ViewControl_Loaded (object sender, RoutedEventArgs e)
        {
            ForceInvalidate ();
        }
        int currentOffset = 0;
        public void SetDilay (Diary diary)
        {
            // Restarts the render window at the beginning of the list for the next
            // ForceInvalidate, since the old offset belonged to the previous diary.
            this.currentOffset = 0;
            this.diary = diary;
            if (this.diary != null)
            {
                this.myIndex = this.diary.SetPreviewListBox (ref this.FrameList);
            }
        }

        //清除ＨＫ1上一个日记的cache
        public void InvalidatePreview()
        {
            if (diary != null)
            {
                if (myIndex != -1)
                {
                    diary.InvalidatePreview(myIndex);
                }
            }
            else 
            {
                FrameList.Items.Clear();
            }
        }

        public void NewFrame ()
        {
            // Goes through the same path as the context menu's insert item, so it appends when
            // nothing is selected and inserts after the selection otherwise.
            HandleInsertNewCanvas (this, new RoutedEventArgs ());
        }

        private void OnFrameSelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            if (frameSelectionChanged != null)
            {
                // Passes the ListBox's own zero-based index, which is -1 when the selection is
                // cleared.
                frameSelectionChanged (((ListBox)sender).SelectedIndex);
            }
        }
        private void HandleNewCanvas (object sender, RoutedEventArgs e)
        {
            if (newFrame != null)
            {
                // Only raises newFrame; this method itself adds no frame and records no history.
                newFrame ();
            }
        }
        private void HandleInsertNewCanvas (object sender, RoutedEventArgs e)
        {
            //如果没有选中
            if (FrameList.SelectedIndex == -1)
            {
                // Without a diary there is nothing to append to.
                if (diary == null) return;
                // The frame is appended, so each following step uses diary.Length - 1 as its
                // index; for example, a diary of 5 frames grows to 6, and frame 5 is scrolled to,
                // recorded and selected.
                diary.AndNewFrameAndGet ();
                FrameList.ScrollIntoView (FrameList.Items [diary.Length - 1]);
                GobalVariable.undoredo.SaveNewPasteHistory (diary, diary.Length - 1);
                FrameList.SelectedIndex = diary.Length - 1;
                // The append path reports through newFrame, while the insert path below reports
                // through insertNewFrame.
                HandleNewCanvas (this, new RoutedEventArgs ());
            }
            else
            {
                int selectedIdx = FrameList.SelectedIndex;
                int insertedAfterIdx = diary.AddNewFrame (selectedIdx);
                // AddNewFrame returns the index after which the page went in, so the new page sits
                // at insertedAfterIdx + 1.
                FrameList.ScrollIntoView (FrameList.Items [insertedAfterIdx + 1]);
                GobalVariable.undoredo.SaveNewPasteHistory (diary, insertedAfterIdx + 1);
                FrameList.SelectedIndex = insertedAfterIdx + 1;
                if (insertNewFrame != null)
                {
                    // Reports the new zero-based index: if AddNewFrame returns 2, the frame sits
                    // at 3 and 3 is passed on.
                    insertNewFrame (FrameList.SelectedIndex);
                }
            }
        }
        private void HandleDeleteCanvas (object sender, RoutedEventArgs e)
        {
        }
        private void OnPrevBtn(object sender, RoutedEventArgs e)
        {
            // Keeps the index at 0 or above; with no selection (-1) nothing happens.
            if (FrameList.SelectedIndex > 0 )
            FrameList.SelectedIndex--;
        }
        private void OnNextBtn(object sender, RoutedEventArgs e)
        {
            if ( FrameList.SelectedIndex < FrameList.Items.Count-1)
            FrameList.SelectedIndex++;
        }
        //处理按键 ，切换至上一帧，最后一帧，第一帧，下一帧
        public void setPrevFrame()
        {
            if (FrameList.SelectedIndex > 0)
                FrameList.SelectedIndex--;
        }
        public void setNextFrame()
        {
            // With no selection (-1) and a non-empty list, this moves to the first frame, since -1
            // is below Count - 1.
            if (FrameList.SelectedIndex < FrameList.Items.Count - 1)
                FrameList.SelectedIndex++;
        }
        public void setFrameHome()
        {
            // The guard avoids selecting index 0 in an empty list.
            if (FrameList.Items.Count != 0)
                FrameList.SelectedIndex = 0;
        }
        public void setFrameEnd()
        {
            if (FrameList.Items.Count != 0)
            FrameList.SelectedIndex = FrameList.Items.Count-1;
        }

        //判断页面是否浏览至结尾
        public bool isEnd
        {
            get
            {
                // On an empty list SelectedIndex is -1 and Count - 1 is also -1, so this reports
                // true.
                return FrameList.SelectedIndex == FrameList.Items.Count - 1;
            }
        }

        private void FrameListLoaded(object sender, RoutedEventArgs e)
        {
            // Builds a three-item context menu (append, insert here, delete) and attaches it to
            // the sender; the cast below requires the sender to be a ScrollContentPresenter.
            ContextMenu menu = new ContextMenu ();
            MenuItem newItem = new MenuItem ();
            newItem.Header = "在末尾插入新画纸";
            newItem.Click += new RoutedEventHandler (this.HandleNewCanvas);
            menu.Items.Add (newItem);

            MenuItem insertItem = new MenuItem ();
            insertItem.Header = "在此处插入新画纸";
            insertItem.Click += new RoutedEventHandler (this.HandleInsertNewCanvas);
            menu.Items.Add (insertItem);
            
            MenuItem deleteItem = new MenuItem ();
            deleteItem.Header = "删除该画纸";
            deleteItem.Click += new RoutedEventHandler (this.HandleDeleteCanvas);
            menu.Items.Add (deleteItem);

            ((ScrollContentPresenter)sender).ContextMenu = menu;
        }

        private void FrameListViewLoaded(object sender, RoutedEventArgs e)
        {

        }

        private void FrameList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.diary != null)
            {
                // The horizontal offset is truncated to an int and used as a frame index to choose
                // the window to render.
                int lowrange = GetLowRange ((int)e.HorizontalOffset);
                int heightRange = GetHeightRange ((int)e.HorizontalOffset);
                // Stored so that a later ForceInvalidate renders the same window.
                this.currentOffset = (int)e.HorizontalOffset;
                for (int i = 0; i < lowrange; i++)
                {
                    ((Image)FrameList.Items[i]).Source = null;
                }
                for (int i = lowrange; i < heightRange; i++)
                {
                    // Only frames without a Source are rendered, so scrolling within the window
                    // does not redraw previews already shown.
                    if (((Image)FrameList.Items[i]).Source == null)
                    {
                        diary.UpdatePreview(i, myIndex);
                    }
                }
                // Frames past the window are blanked, so only the window holds images.
                for (int i = heightRange; i < diary.Length; i++)
                {
                    ((Image)FrameList.Items[i]).Source = null;
                }
            }
        }
        public void ForceInvalidate()
        {
            if (this.diary != null)
            {
                int lowrange = GetLowRange(currentOffset);
                int heightRange = GetHeightRange(currentOffset);

                //为list布置足够的空间
                if (FrameList.Items.Count != diary.Length)
                {
                    // Pads with empty Images or trims from the end until there is one item per
                    // frame; the Images already present keep their positions.
                    while (FrameList.Items.Count < diary.Length)
                    {
                        FrameList.Items.Add(new Image());
                    }
                    while (FrameList.Items.Count > diary.Length)
                    {
                        FrameList.Items.RemoveAt(FrameList.Items.Count - 1);
                    }
                }

                //在可视范围之外的区域，设置解为NULL
                for (int i = 0; i < lowrange; i++)
                {
                    ((Image)FrameList.Items[i]).Source = null;
                }
                //在可视范围内的区域，刷新
                for (int i = lowrange; i < heightRange; i++)
                {
                    // Redrawn unconditionally, unlike in the scroll handler, so changed frame
                    // content shows up.
                    diary.UpdatePreview(i, myIndex);
                }
                //在可视范围之外的区域，设置解为NULL
                for (int i = heightRange; i < diary.Length; i++)
                {
                    ((Image)FrameList.Items[i]).Source = null;
                }
            }
        }

        /// <summary>
        /// The window starts one frame before the offset, floored at 0: offsets 0 and 1 give 0, and
        /// offset 10 gives 9.
        /// </summary>
        int GetLowRange (int offset)
        {
            if (offset - 1 <= 0) return 0;
            else return offset - 1;
        }
        /// <summary>
        /// The exclusive window end is 35 frames past the offset, capped at diary.Length: offset 10
        /// with 100 frames gives 45, and with 20 frames it gives 20, so with GetLowRange an offset
        /// of 10 renders frames 9 to 44.
        /// </summary>
        int GetHeightRange (int offset)
        {
            if (offset + 35 >= diary.Length) return diary.Length;
            else return offset + 35;
        }
    }
}
