/*
 * Main WPF window that ties a frame list, a painting control, two players, file export and a
 * DirectShow sample-grabber callback to the diary held in GobalVariable.EditingDiary.
 * FrameSelectionChanged takes a frame index, builds an onion-skin background from up to three
 * earlier frames in UpdateOverlayWritingImage, then loads the frame into paintCtrl. OnDiaryChanged
 * points every view at the current diary and reselects frame 0. Playback remembers the selected
 * frame in lastIndex and restores it when the player stops. Saving rebuilds the undo history and
 * reselects the same frame.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using DShowNET;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Management;
using System.Windows.Threading;
using ZendeRex;

namespace DiaryNameSpace
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, DShowNET.ISampleGrabberCB
    {
        /// <summary>
        /// 0x8000 is WM_APP, so this is the first application-defined message number, kept apart
        /// from system message numbers.
        /// </summary>
        private const int WM_GRAPHNOTIFY = 0x8000 + 1;
        /// <summary>
        /// Standard Win32 window style bits: a child window that clips its children and its
        /// siblings when painting.
        /// </summary>
        private const int WS_CHILD = 0x40000000;	// attributes
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;

        #region 地址定义

        #region DLL函数定义
        /// <summary>
        /// Frees a native GDI object handle, such as an HBITMAP; it returns nonzero on success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// These static fields are filled in by paintSV_Initialized and stay null until that event
        /// has fired.
        /// </summary>
        public static ScrollViewer sv = null;
        public static DrawingShortcut dsc = null;
        public static DrawingControl mdc = null;
        #endregion

        #endregion

        #region 内部变量

        #region 主窗体层变量
        private bool IsCanvasFullSreen = false;        //画布全屏显示
        /// <summary>
        /// 11025 Hz is the sampling rate used for recordings made and edited on the recording
        /// panel.
        /// </summary>
        private const int recordFrequency = 11025;    //录音界面的播放和编辑面板界面，所使用的录音采样频率为11025
        /// <summary>
        /// 当前选择的选项卡
        /// </summary>
        private int currentTabIndex = -1;

        /// <summary>
        /// 背景图材质
        /// </summary>
        private ImageBrush theWoodTexture = null;

        /// <summary>
        /// 是否正在选择
        /// </summary>
        private bool isSelecting = false;

        /// <summary>
        /// Each pen handler sets this to null, so no tool object stays selected after switching to
        /// a pen.
        /// </summary>
        private Tool selectedTool = null;

        /// <summary>
        /// Each pen handler resets this to 0.
        /// </summary>
        private int lastType = 0;

        private int lasttab = 0;

        private int ClassifyType = 0;

        /// <summary>
        /// Refreshes the frame counters and drops uncommitted strokes from RenderCanvas, then loads
        /// the frame if selectedIdx lies in 0..diary.Length-1. An out-of-range index such as -1
        /// takes the else branch and leaves an empty, disabled canvas.
        /// </summary>
        public void FrameSelectionChanged(int selectedIdx)
        {
            txtSelectIndex.Text = FrameListView.SelectIndex.ToString();
            txtAllFrame.Text = FrameListView.Count.ToString();
            paintCtrl.RenderCanvas.Clear();//重新选择后，上一帧做的操作撤销掉展现在该帧

            if (selectedIdx >= 0 && selectedIdx < FrameListView.diary.Length)
            {
                Diary.OneFrame currSelectFrame = FrameListView.diary.GetOneFrame(selectedIdx);
                // UpdateOverlayWritingImage reads GobalVariable.CurrentIndex, not selectedIdx, so
                // that value must already point at the new frame when this runs.
                UpdateOverlayWritingImage();
                paintCtrl.SetContent(currSelectFrame);
                // Editing is allowed only when the diary is editable and IsRecordExist reports no
                // recording for it; otherwise the frame is shown read-only.
                if (GobalVariable.IsCurrentDiaryCanEidt & !GobalVariable.IsRecordExist(GobalVariable.EditingDiary))
                {
                    paintCtrl.IsEnabled = true;
                }
                else
                {
                    paintCtrl.IsEnabled = false;
                }
            }
            else
            {
                paintCtrl.Clear();
                paintCtrl.IsEnabled = false;
            }

            // Runs on both branches, so the zoom state matches either the loaded frame or the
            // empty canvas.
            UpdateZoomState();
        }
        /// <summary>
        /// 全屏相关状态
        /// </summary>
        private bool IsFullSreen = false;        //画布全屏显示
        private Rect lastRect = new Rect();
        private WindowState LastState;
        private WindowStyle LastStyle;
        private ResizeMode LastResizeMode;
        private Boolean LastTopmost;
        private WriteableBitmap currBitmap;
        private WriteableBitmap srcBitmap;
        private bool pauseVideo = false;

        /// <summary>
        /// Copies the three named child controls into the static fields once the scroll viewer is
        /// initialized.
        /// </summary>
        private void paintSV_Initialized(object sender, EventArgs e)
        {
            dsc = myDrawingShortcut;
            sv = paintSV;
            mdc = myDrawingControl;
        }

        /// <summary>
        /// With a diary, this points the record view, video view, both players and the frame list
        /// at GobalVariable.EditingDiary and then updates the title. Without one, it only resets
        /// the title, mode and paint player and clears the canvas.
        /// </summary>
        public void OnDiaryChanged()
        {
            if (GobalVariable.EditingDiary != null)
            {
                OnDiaryChangedInRecord();
                OnDiaryChangedInVideo();

                playerForRecord.SetSource(GobalVariable.EditingDiary);
                playerForPaint.SetSource(GobalVariable.EditingDiary);
                FrameListView.SetDilay(GobalVariable.EditingDiary);
                FrameListView.InvalidatePreview();

                UpdateMode(GobalVariable.EditingDiary);
                FrameListView.ForceInvalidate();

                if (GobalVariable.EditingDiary.Length > 0)
                {
                    // Setting -1 first guarantees a real change even when the index was already 0,
                    // because a WPF Selector reports a selection change only when the value
                    // differs. The new diary's frame 0 is therefore selected afresh.
                    FrameListView.FrameList.SelectedIndex = -1;
                    FrameListView.FrameList.SelectedIndex = 0;
                }
                else
                {
                    FrameListView.FrameList.SelectedIndex = -1;
                }

                //更新窗口显示用户和日记名信息
                User currUser = UsersManager.GetInstance().GetCurrentUser();//获取现在的登录用户
                //判断当前用户是游客
                if (currUser.UsrName.Equals("DRATELIX_Guest_User_Countant"))
                {
                    // Guest users are recognised by a fixed user name and shown as 游客. For
                    // example, a diary named Trip gives "Trip-游客-" followed by the product name
                    // and version.
                    this.Title = string.Format("{0}-游客-{1} {2}",
                    GobalVariable.EditingDiary.displayName, AssemblyInfoOpt.AssemblyProduct, AssemblyInfoOpt.AssemblyVersion);
                }
                else
                {
                    // Same layout with the user name in place of 游客: diary name, user, product,
                    // then version.
                    this.Title = string.Format("{0}-{1}-{2} {3}", GobalVariable.EditingDiary.displayName,
                currUser.UsrName, AssemblyInfoOpt.AssemblyProduct, AssemblyInfoOpt.AssemblyVersion);
                }
                txtAllFrame.Text = FrameListView.Count.ToString();
            }
            else
            {
                //更新窗口显示用户和日记名信息
                User currUser = UsersManager.GetInstance().GetCurrentUser();//获取现在的登录用户
                //判断当前用户是游客
                if (currUser.UsrName.Equals("DRATELIX_Guest_User_Countant"))
                {
                    this.Title = string.Format("作品-游客-{0} {1}",
                    AssemblyInfoOpt.AssemblyProduct, AssemblyInfoOpt.AssemblyVersion);
                }
                else
                {
                    // Without a diary, the title starts with 作品 in place of a diary name.
                    this.Title = string.Format("作品-{0}–{1} {2}", currUser.UsrName, AssemblyInfoOpt.AssemblyProduct, AssemblyInfoOpt.AssemblyVersion);
                }
                UpdateMode(GobalVariable.EditingDiary);
                playerForPaint.SetSource(GobalVariable.EditingDiary);
                txtAllFrame.Text = 0.ToString();
                paintCtrl.Clear();
            }
        }
        #endregion

        #region 绘画层变量

        /// <summary>
        /// Builds the background for GobalVariable.CurrentIndex from up to
        /// GobalVariable.overlayCount earlier frames. Its raw Bgra32 bytes go into
        /// PainterCanvas.bgBmpData and the image is shown as paintCtrl.BackgroundImage. Nothing
        /// happens with no diary or a negative index, and an overlayCount outside 0..3 leaves the
        /// previous background in place.
        /// </summary>
        private void UpdateOverlayWritingImage()
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }

            if (GobalVariable.CurrentIndex < 0)
            {
                return;
            }

            // Rows are later written with a stride of width*4, so every blend buffer must be
            // tightly packed Bgra32 of exactly width*height*4 bytes.
            WriteableBitmap currBitmap = new WriteableBitmap(GobalVariable.EditingDiary.width,
              GobalVariable.EditingDiary.height, 96.0, 96.0, PixelFormats.Bgra32, null);

            byte[] bg1 = null, bg2 = null, bg3 = null;
            // Opaque white buffer of width*height*4 bytes (640x480 gives 1,228,800) under which
            // the dimmed frames are composited, so the ghost images sit on white.
            byte[] whiteBackground = new byte[GobalVariable.EditingDiary.width * GobalVariable.EditingDiary.height * 4];
            PaintTools.GraphicUtils.Clear(whiteBackground, Color.FromArgb(255, 255, 255, 255),
                GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);

            if (GobalVariable.overlayCount == 0)//当无覆盖层数时，使用白色底图
            {
                WriteableBitmap bgBmp = new WriteableBitmap(GobalVariable.EditingDiary.width,
                GobalVariable.EditingDiary.height, 96.0, 96.0, PixelFormats.Bgra32, null);

                PaintTools.GraphicUtils.Clear(ref bgBmp, Color.FromArgb(255, 255, 255, 255));
                // bgBmpData receives a copy of the background pixels, sized
                // PixelHeight*BackBufferStride, so the canvas holds the raw bytes next to the
                // displayed image.
                PainterCanvas.bgBmpData = new byte[bgBmp.PixelHeight * bgBmp.BackBufferStride];
                bgBmp.CopyPixels(PainterCanvas.bgBmpData, bgBmp.BackBufferStride, 0);

                //过程效果图,翻页动画放出
                bgBmp.Freeze();
                // A frozen bitmap cannot be written again, so each call builds new bitmaps instead
                // of reusing the previous ones.
                paintCtrl.BackgroundImage.Source = bgBmp;
            }

            // Example: at CurrentIndex 5, only frame 4 is fetched; its alpha is cut to a third and
            // it is composited on white.
            if (GobalVariable.overlayCount == 1)//当叠加层数为一时，仅上一帧半透明
            {
                if (GobalVariable.CurrentIndex - 1 >= 0)//取值都在index-1开始
                {
                    bg1 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 1);
                    LowerOpacity(bg1, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    Diary.OneFrame.BlendBitmaps(whiteBackground, bg1, bg1,
                        GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);

                    currBitmap.WritePixels(new Int32Rect(0, 0, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height),
                      bg1, GobalVariable.EditingDiary.width * 4, 0);
                    PainterCanvas.bgBmpData = new byte[currBitmap.PixelHeight * currBitmap.BackBufferStride];
                    currBitmap.CopyPixels(PainterCanvas.bgBmpData, currBitmap.BackBufferStride, 0);
                    //效果图
                    currBitmap.Freeze();
                    paintCtrl.BackgroundImage.Source = currBitmap;
                }
                else//index-1不大于0将底图置为白色
                {
                    // At CurrentIndex 0 there is no earlier frame, so a plain white background is
                    // used, sized from PainterCanvas.currWidth and currHeight rather than the
                    // diary size.
                    WriteableBitmap bgBmp = new WriteableBitmap(PainterCanvas.currWidth,
                        PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
                    PaintTools.GraphicUtils.Clear(ref bgBmp, Color.FromArgb(255, 255, 255, 255));
                    PainterCanvas.bgBmpData = new byte[bgBmp.PixelHeight * bgBmp.BackBufferStride];
                    bgBmp.CopyPixels(PainterCanvas.bgBmpData, bgBmp.BackBufferStride, 0);
                    //过程效果图,翻页动画放出
                    bgBmp.Freeze();
                    paintCtrl.BackgroundImage.Source = bgBmp;
                }
            }

            // bg2 is blended with bg1 into bg1 first, and only the combined result is dimmed, so
            // both earlier frames end up at the same reduced opacity.
            if (GobalVariable.overlayCount == 2)//当叠加层数为二时，前两帧依次半透明
            {
                if (GobalVariable.CurrentIndex - 1 >= 0)
                {
                    bg1 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 1);
                }
                if (GobalVariable.CurrentIndex - 2 >= 0)
                {
                    bg2 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 2);
                
                }
                // bg1 is null only at CurrentIndex 0, where bg2 is null as well, so the white
                // fallback is used.
                if (bg1 != null)
                {
                    if (bg2 != null)
                    {
                        Diary.OneFrame.BlendBitmaps(bg2, bg1, bg1,
                            GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    }
                    LowerOpacity(bg1, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    Diary.OneFrame.BlendBitmaps(whiteBackground, bg1, bg1,
                       GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);

                    currBitmap.WritePixels(new Int32Rect(0, 0, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height),
                      bg1, GobalVariable.EditingDiary.width * 4, 0);
                    PainterCanvas.bgBmpData = new byte[currBitmap.PixelHeight * currBitmap.BackBufferStride];
                    currBitmap.CopyPixels(PainterCanvas.bgBmpData, currBitmap.BackBufferStride, 0);
                    //效果图
                    currBitmap.Freeze();
                    paintCtrl.BackgroundImage.Source = currBitmap;
                }
                else
                {
                    WriteableBitmap bgBmp = new WriteableBitmap(PainterCanvas.currWidth,
                        PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
                    PaintTools.GraphicUtils.Clear(ref bgBmp, Color.FromArgb(255, 255, 255, 255));
                    bgBmp.Freeze();
                    PainterCanvas.bgBmpData = new byte[bgBmp.PixelHeight * bgBmp.BackBufferStride];
                    bgBmp.CopyPixels(PainterCanvas.bgBmpData, bgBmp.BackBufferStride, 0);
                    //过程效果图,翻页动画放出
                    paintCtrl.BackgroundImage.Source = bgBmp;
                }
            }

            // Same as two layers, but frame index-3 is also blended into bg1. At CurrentIndex 1
            // only frame 0 exists, so bg2 and bg3 stay null and a single ghost is shown.
            if (GobalVariable.overlayCount == 3)//当叠加层数为三时，前三帧依次半透明
            {
                if (GobalVariable.CurrentIndex - 1 >= 0)
                {
                    bg1 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 1);
                }
                if (GobalVariable.CurrentIndex - 2 >= 0)
                {
                    bg2 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 2);
                }
                if (GobalVariable.CurrentIndex - 3 >= 0)
                {
                    bg3 = FrameListView.diary.GetBlendData(GobalVariable.CurrentIndex - 3);
                }
                if (bg1 != null)
                {
                    if (bg2 != null)
                    {
                        Diary.OneFrame.BlendBitmaps(bg2, bg1, bg1,
                            GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    }
                    if (bg3 != null)
                    {
                        Diary.OneFrame.BlendBitmaps(bg3, bg1, bg1,
                            GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    }
                    LowerOpacity(bg1, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    Diary.OneFrame.BlendBitmaps(whiteBackground, bg1, bg1,
                        GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height);
                    currBitmap.WritePixels(new Int32Rect(0, 0, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height),
                      bg1, GobalVariable.EditingDiary.width * 4, 0);
                    PainterCanvas.bgBmpData = new byte[currBitmap.PixelHeight * currBitmap.BackBufferStride];
                    currBitmap.CopyPixels(PainterCanvas.bgBmpData, currBitmap.BackBufferStride, 0);
                    //效果图
                    currBitmap.Freeze();
                    paintCtrl.BackgroundImage.Source = currBitmap;
                }
                else
                {
                    WriteableBitmap bgBmp = new WriteableBitmap(PainterCanvas.currWidth,
                        PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
                    PaintTools.GraphicUtils.Clear(ref bgBmp, Color.FromArgb(255, 255, 255, 255));
                    PainterCanvas.bgBmpData = new byte[bgBmp.PixelHeight * bgBmp.BackBufferStride];
                    bgBmp.CopyPixels(PainterCanvas.bgBmpData, bgBmp.BackBufferStride, 0);
                    //过程效果图,翻页动画放出
                    bgBmp.Freeze();
                    paintCtrl.BackgroundImage.Source = bgBmp;
                }
            }
            bg1 = null;
            bg2 = null;
            bg3 = null;
            whiteBackground = null;
            currBitmap = null;
        }

        /// <summary>
        /// 将目标图片作用透明
        /// </summary>
        /// <param name="data">Bgra32格式的像素数据</param>
        /// <param name="width">图片宽度</param>
        /// <param name="height">图片高度</param>
        private void LowerOpacity(byte[] data, int width, int height)
        {
            // Works in place and divides only the alpha byte (offset 3 of each Bgra32 pixel) by 3
            // with integer division, so 255 becomes 85 and 2 becomes 0. The colour bytes are
            // unchanged, and data must hold at least width*height*4 bytes.
            int stride = width * 4;
            for (int i = 0; i < width; ++i)//width表示有width个点，从0到width-1，下同。
            {
                for (int j = 0; j < height; ++j)
                {
                    data[j * stride + 4 * i + 3] = (byte)(data[j * stride + 4 * i + 3] / 3);
                }
            }
        }

        /// <summary>
        /// Toggles playback of the drawing animation. A click while playing turns looping off and
        /// stops; otherwise playback starts with looping taken from CirclePlayBtn. The button is
        /// disabled during each transition.
        /// </summary>
        private void PlaySilderBtn_Click(object sender, RoutedEventArgs e)
        {
            playSound2();
            paintCtrl.RenderCanvas.Clear();

            if (playerForPaint.IsPlaying())
            {
                PlaySilderBtn.IsEnabled = false;
                // Looping is turned off before Stop, so a stop event reaching
                // playerForPaint_evtStop takes the non-looping branch and restores the selection
                // instead of restarting.
                playerForPaint.IsCircle = false;
                playerForPaint.Stop();
                PlaySilderBtn.IsChecked = false;
                PlaySilderBtn.IsEnabled = true;
                return;
            }

            playerForPaint.IsCircle = CirclePlayBtn.IsChecked.Value;
            PlaySilderBtn.IsChecked = true;
            // playerForPaint_evtStop selects this index again once playback ends without looping.
            lastIndex = GobalVariable.CurrentIndex;//记录播放前的帧
            PlaySilderBtn.IsEnabled = false;
            GobalVariable.EditingDiary.ClearCache();

            if (playerForPaint.Play())
            {
                PlaySilderBtn.IsChecked = true;
                // The frame list is deselected for the duration of playback.
                FrameListView.FrameList.SelectedIndex = -1;
                Turn2PlayingState();
            }
            else
            {
                // If Play returns false, the button returns to unchecked and nothing else changes.
                PlaySilderBtn.IsChecked = false;
            }
            PlaySilderBtn.IsEnabled = true;
        }

        /// <summary>
        /// Changing the loop toggle affects a running playback, because playerForPaint_evtStop
        /// reads IsCircle each time a pass ends.
        /// </summary>
        private void CirclePlayBtn_Click(object sender, RoutedEventArgs e)
        {
            playSound2();
            paintCtrl.RenderCanvas.Clear();
            playerForPaint.IsCircle = CirclePlayBtn.IsChecked.Value;
        }

        /// <summary>
        /// Handles the end of a playback pass. UI changes go through BottomImage's
        /// Dispatcher.Invoke at Send priority, which runs them synchronously on that control's
        /// thread. When looping, it clears the bottom image and plays again; otherwise it refreshes
        /// the mode and selects lastIndex.
        /// </summary>
        private void playerForPaint_evtStop(object sender, EventArgs e)
        {
            if (playerForPaint.IsCircle)
            {
                //循环播放时重新开始
                paintCtrl.BottomImage.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    paintCtrl.BottomImage.Source = null;
                    PlaySilderBtn.IsChecked = true;
                }));
                // Play is called after the synchronous UI update above has finished.
                playerForPaint.Play();
            }
            else
            {
                paintCtrl.BottomImage.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    PlaySilderBtn.IsChecked = false;
                    UpdateMode(GobalVariable.EditingDiary);
                    FrameListView.FrameList.SelectedIndex = lastIndex;
                }));
            }
        }

        private void playerForPaint_evtError(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Duplicates the current frame right after it, selects the copy and records a paste step
        /// for undo; with frame 3 selected, the copy becomes frame 4. Nothing happens without a
        /// diary or when CurrentIndex is -1.
        /// </summary>
        private void CopyCurrentAndPaste_Click(object sender, RoutedEventArgs e)
        {
            playSound2();
            paintCtrl.RenderCanvas.Clear();
            if (GobalVariable.EditingDiary != null && GobalVariable.CurrentIndex != -1)
            {
                GobalVariable.EditingDiary.CopyOneFrame(GobalVariable.CurrentIndex);
                GobalVariable.EditingDiary.PasteOneFrame(GobalVariable.CurrentIndex + 1);
                FrameListView.FrameList.SelectedIndex = GobalVariable.CurrentIndex + 1;
                // The history entry uses the newly selected index, so it refers to the pasted
                // copy.
                GobalVariable.undoredo.SaveNewPasteHistory(GobalVariable.EditingDiary, FrameListView.FrameList.SelectedIndex);
            }
        }

        /// <summary>
        /// Routes toolbar clicks by MagicButton.SelectBtnName after clearing RenderCanvas. Unknown
        /// names reach default and do nothing, and the name UserControl is mapped to the text tool.
        /// </summary>
        private void theMagicButton_MagicButtonClick(object sender, RoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            switch ((e.OriginalSource as MagicButton).SelectBtnName)
            {
                case "FileNewBtn":
                    OnFileNewBtnClick();
                    break;
                case "FileOpenBtn":
                    OnFileOpenBtnClick();
                    break;
                case "FileSaveBtn":
                    OnFileSaveBtnClick();
                    break;
                case "FileSaveAsBtn":
                    OnFileSaveAsBtnClick();
                    break;
                case "Pen1Btn":
                    OnPen1BtnClick();
                    break;
                case "Pen2Btn":
                    OnPen2BtnClick();
                    break;
                case "Pen3Btn":
                    OnPen3BtnClick();
                    break;
                case "Pen4Btn":
                    OnPen4BtnClick();
                    break;
                case "Rope1Btn":
                    OnRope1BtnClick();
                    break;
                case "Rope2Btn":
                    OnRope2BtnClick();
                    break;
                case "Eraser1Btn":
                    OnEraser1BtnClick();
                    break;
                case "Eraser2Btn":
                    OnEraser2BtnClick();
                    break;
                case "ColorPickerBtn":
                    OnColorPickerBtnClick();
                    break;
                case "PaintBucketBtn":
                    OnPaintBucketBtnClick();
                    break;
                case "Setting1Btn":
                    OnSetting1BtnClick();
                    break;
                case "Setting2Btn":
                    OnSetting2BtnClick();
                    break;
                case "UserControl":
                    OnTextBtnClick();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves and reloads the diary, then replaces the undo history with a new Undoredo(20,
        /// BtnBack, BtnForward), so steps recorded before the save can no longer be undone.
        /// </summary>
        private void OnFileSaveBtnClick()
        {
            if (GobalVariable.EditingDiary != null)
            {
                lastIndex = FrameListView.FrameList.SelectedIndex;
                GobalVariable.EditingDiary.CloseAndSaveDialy();
                GobalVariable.EditingDiary.LoadFrameFromFile();
                GobalVariable.undoredo = new Undoredo(20, BtnBack, BtnForward);
                // Resetting to -1 and back to lastIndex forces a selection change, so the reloaded
                // frame is shown even though the index is the same.
                FrameListView.FrameList.SelectedIndex = -1;
                FrameListView.FrameList.SelectedIndex = lastIndex;
                UpdateClassify();
                theDatePicker.OnDateRefresh(GobalVariable.EditingDiary.createTime);
            }
            else
            {
                MessageBox.Show("没有选择的日记可以保存");
            }
        }

        /// <summary>
        /// Exports the diary to a file picked in a save dialog. An empty diary returns without a
        /// message. Mouse capture on the canvas is released first and restored on each later exit
        /// path.
        /// </summary>
        private void OnFileSaveAsBtnClick()
        {
            if (GobalVariable.EditingDiary == null)
            {
                MessageBox.Show("没有选择的日记可以保存");
                return;
            }
            if (GobalVariable.EditingDiary.Length == 0)
            {
                return;
            }

            // drawingState is the canvas drawing state captured while releasing capture; both
            // exits below pass it back to SetDrawingState.
            bool drawingState = paintCtrlReleaseMouseCapture();
            // Unsaved changes must be written first; answering No cancels the export.
            if (GobalVariable.EditingDiary.IsDirty)
            {
                if (MessageBoxResult.No == MessageBox.Show(this, "导出文件必须先保存日记！", "提示", MessageBoxButton.YesNo))
                {
                    paintCtrl.RenderCanvas.IsNoCapture = false;
                    paintCtrl.RenderCanvas.SetDrawingState(drawingState);
                    return;
                }
                OnFileSaveBtnClick();
            }

            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            saveDialog.Title = "另存为对话框";
            saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The ugf entry is offered only when the user may revise this diary; without it the
            // list has three entries, so case 4 cannot be chosen.
            if (GobalVariable.IsDiaryInfoCanbeRevisedByUser(GobalVariable.EditingDiary))
            {
                saveDialog.Filter = "视频文件(*.avi)|*.avi|动画文件(*.gif)|*.gif|图片文件(*.jpg)|*.jpg|工程文件(*.ugf)|*.ugf";
            }
            else
            {
                saveDialog.Filter = "视频文件(*.avi)|*.avi|动画文件(*.gif)|*.gif|图片文件(*.jpg)|*.jpg";
            }
            // FilterIndex is 1-based in Windows Forms, matching the cases below: 1 avi, 2 gif, 3
            // jpg, 4 ugf.
            saveDialog.FilterIndex = 1;

            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = saveDialog.FileName;
                int filterIndex = saveDialog.FilterIndex;
                ExportProgressForm exportForm = new ExportProgressForm();
                exportForm.Owner = this;

                // Speed defaults to the value from DrawingSpeedBtn.Tag. When MergeFile4Export
                // returns true and fills wavFile, the value from EditingSpeedBtn.Tag is used
                // instead.
                double speed = Index2Speed((int)DrawingSpeedBtn.Tag);
                string wavFile = "";
                if (MergeFile4Export(ref wavFile))
                {
                    speed = Index2Speed((int)EditingSpeedBtn.Tag);//有录音时使用编辑速度
                }
                // GIF output loops if either CirclePlayBtn or btnIsCircle is checked.
                bool isCircle = CirclePlayBtn.IsChecked.Value || btnIsCircle.IsChecked.Value;

                switch (filterIndex)
                {
                    case 1:
                        exportForm.ExportToAviFile(fileName, speed, wavFile);
                        break;
                    case 2:
                        exportForm.ExportToGifFile(fileName, speed, isCircle);
                        break;
                    case 3:
                        exportForm.ExportToJpgFile(fileName);
                        break;
                    case 4:
                        exportForm.ExportToUgfFile(fileName);
                        break;
                    default:
                        break;
                }
            }

            // Reached after the dialog closes, whether or not a file was chosen.
            paintCtrl.RenderCanvas.IsNoCapture = false;
            paintCtrl.RenderCanvas.SetDrawingState(drawingState);
        }

        /// <summary>
        /// Selects the pencil: it records formerPen 1, clears any selected tool and builds the pen
        /// in the shortcut panel's current colour. It then copies the pen's last width and
        /// concentration back into the panel, switches to brush mode and shows the stroke board.
        /// </summary>
        private void OnPen1BtnClick()
        {
            formerPen = 1;
            lastType = 0;
            selectedTool = null;
            paintCtrl.ChangePen("Pencil", dsc.SelectedColor, null, null, 0, 1023, 1023);
            // These are read after ChangePen, so they come from DtCanvas.currPen as it stands once
            // the new pen is set.
            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            paintCtrl.Turn2BrushMode();
            myDrawingShortcut.SelectBoard("StrokeBtn");
            paintCtrl.RenderCanvas.CurrentTool = null;
            SetTool("Pencil");
        }

        /// <summary>
        /// Same steps as OnPen1BtnClick, with FountainPen and formerPen 2.
        /// </summary>
        private void OnPen2BtnClick()
        {
            formerPen = 2;
            lastType = 0;
            selectedTool = null;
            paintCtrl.ChangePen("FountainPen", dsc.SelectedColor, null, null, 0, 1023, 1023);
            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            paintCtrl.Turn2BrushMode();
            myDrawingShortcut.SelectBoard("StrokeBtn");
            paintCtrl.RenderCanvas.CurrentTool = null;
            SetTool("FountainPen");
        }

        /// <summary>
        /// Same steps as OnPen1BtnClick, with BrushPen and formerPen 3.
        /// </summary>
        private void OnPen3BtnClick()
        {
            formerPen = 3;
            lastType = 0;
            selectedTool = null;
            paintCtrl.ChangePen("BrushPen", dsc.SelectedColor, null, null, 0, 1023, 1023);
            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            paintCtrl.Turn2BrushMode();
            myDrawingShortcut.SelectBoard("StrokeBtn");
            paintCtrl.RenderCanvas.CurrentTool = null;
            SetTool("BrushPen");
        }

        #endregion

        #region 录音层变量
        private bool IsFgRecBtnBeginning = true;//是否点击录音开始,判断前录音
        private bool IsBgRecBtnBeginning = true;//是否点击录音开始,判断背景录音
        private bool IsPlayBeginning = false;//是否点击播放开始
        private bool IsPlayWholeBeginning = false;
        private bool IsCircleInRecord = false;
        private DSoundRecord.SoundRecord temSoundRecorder;//临时录音，供录音界面的编辑使用
        private DSoundRecord.SoundPlayer FgAudioPlayer;
        private DSoundRecord.SoundPlayer BgAudioPlayer;
        /// <summary>
        /// Paths for background, foreground, temporary and merged WAV data.
        /// </summary>
        private string strAbsBgWavFile;
        private string strAbsFgWavFile;
        private string strAbsTemWavFile;
        private string strAbsMergedWavFile;
        #endregion

        #region 视频层变量
        /// <summary>
        /// WPF hook delegate and HWND source through which native window messages reach this
        /// window.
        /// </summary>
        private HwndSourceHook wndHook;
        private HwndSource hwndSource;

        private bool isCapturing = false;
        /// <summary>
        /// DirectShow objects of the capture graph: the capture filter, filter graph, capture graph
        /// builder, sample grabber, media control, media events and video window. Each holds a COM
        /// interface reference.
        /// </summary>
        private IBaseFilter capFilter = null;
        private IGraphBuilder graphBuilder = null;
        private ICaptureGraphBuilder2 capGraph = null;
        private ISampleGrabber sampGrabber = null;
        private IMediaControl mediaCtrl = null;
        private IMediaEventEx mediaEvt = null;
        private IVideoWindow videoWin = null;
        private IBaseFilter baseGrabFlt = null;
        private VideoInfoHeader videoInfoHeader;
        private int bufferedSize = 0;
        private byte[] savedArray = null;
        private ArrayList capDevices;
        #endregion

        #endregion
    }
}
