/*
 * Handles the paint tab of the main window. Toolbar and shortcut-panel events put paintCtrl into
 * pen, eraser, lasso, fill, line or text mode and mark the matching shortcut board, and color and
 * stroke changes reach the current pen through ChangePen. File, image and new-diary commands first
 * call paintCtrlReleaseMouseCapture; once their dialog is done they set IsNoCapture back to false
 * and restore the drawing state it returned. Frame commands (cut, copy, paste, delete, undo, redo)
 * go through GobalVariable.EditingDiary and GobalVariable.undoredo and then reselect a frame in
 * FrameListView. MainWindow_KeyDown routes keys by the selected tab, and MainWindow_KeyUp uses
 * lastType and the former* fields to restore the tool that was active before a temporary
 * selection.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

using MSWindows = System.Windows;

using FileManage;
using Management;



namespace DiaryNameSpace
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MSWindows.Window, DShowNET.ISampleGrabberCB
    {
        #region 画笔工具
        /// <summary>
        /// Records pen 4 in formerPen and lastType 0 so MainWindow_KeyUp can reselect this pen
        /// through its pen switch. selectedTool is cleared so that this restore path is used rather
        /// than a saved tool.
        /// </summary>
        private void OnPen4BtnClick()
        {
            this.formerPen = 4;
            this.lastType = 0;
            this.selectedTool = null;

            // Switches to CrayonPen in the shortcut panel's current color. The trailing 0, 1023,
            // 1023 are the same in every ChangePen call in this file.
            this.paintCtrl.ChangePen("CrayonPen",
                        dsc.SelectedColor,
                        null, 
                        null,
                        0,
                        1023,
                        1023);                

            // Width and flow were passed as null, so the shortcut panel is refreshed from the
            // values the new pen reports.
            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            // Brush mode, the StrokeBtn board, a null CurrentTool on the render canvas and SetTool
            // form the same closing sequence that both eraser handlers use, so a change here
            // usually needs repeating there.
            this.paintCtrl.Turn2BrushMode();
            this.myDrawingShortcut.SelectBoard("StrokeBtn");
            this.paintCtrl.RenderCanvas.CurrentTool = null;
            this.SetTool("CrayonPen");
        }
        #endregion

        #region 索套工具

        /// <summary>
        /// lastType 2 with formerRope 1 lets MainWindow_KeyUp return to this polygon lasso. Unlike
        /// the pen and eraser handlers, neither lasso handler calls ChangePen or clears
        /// CurrentTool.
        /// </summary>
        private void OnRope1BtnClick()
        {
            this.formerRope = 1;
            this.lastType = 2;
            this.paintCtrl.Turn2PologonMode();
            this.myDrawingShortcut.SelectBoard("OthersBtn");

            this.SetTool("Rope1");
        }

        /// <summary>
        /// Same bookkeeping as OnRope1BtnClick with formerRope 2, but paintCtrl enters
        /// Turn2LockSetMode instead of polygon mode.
        /// </summary>
        private void OnRope2BtnClick()
        {
            this.formerRope = 2;
            this.lastType = 2;
            this.paintCtrl.Turn2LockSetMode();
            this.myDrawingShortcut.SelectBoard("OthersBtn");
            this.SetTool("Rope2");
        }

       
        #endregion

        #region 橡皮擦工具

        /// <summary>
        /// lastType 1 sends MainWindow_KeyUp to its eraser switch, where formerEraser 1 picks this
        /// handler again. The eraser is loaded through ChangePen like a pen, so the panel's width
        /// and flow are read back from DtCanvas.currPen in the same way. Unlike OnPen4BtnClick, it
        /// leaves selectedTool as it is.
        /// </summary>
        private void OnEraser1BtnClick()
        {
            this.formerEraser = 1;
            this.lastType = 1; //pen state

            this.paintCtrl.ChangePen("SoftEraser",
                        dsc.SelectedColor,
                        null, 
                        null,
                        0,
                        1023,
                        1023);

            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            this.paintCtrl.Turn2BrushMode();
            this.myDrawingShortcut.SelectBoard("StrokeBtn");
            this.paintCtrl.RenderCanvas.CurrentTool = null;

            this.SetTool("SoftEraser");
        }

        /// <summary>
        /// Hard-eraser twin of OnEraser1BtnClick. formerEraser 2 selects it on restore, and the pen
        /// name HardEraser is the only other difference.
        /// </summary>
        private void OnEraser2BtnClick()
        {
            this.formerEraser = 2;
            this.lastType = 1; //pen state

            this.paintCtrl.ChangePen("HardEraser",
                        dsc.SelectedColor,
                        null, 
                        null,
                        0,
                        1023,
                        1023);
            
            dsc.StrokeThiness = DtCanvas.currPen.GetLastPenWid();
            dsc.StrokeFlow = DtCanvas.currPen.GetLastConc();
            this.paintCtrl.Turn2BrushMode();
            this.myDrawingShortcut.SelectBoard("StrokeBtn");
            this.paintCtrl.RenderCanvas.CurrentTool = null;
            this.SetTool("HardEraser");
        }
        #endregion

        #region 颜色工具

        /// <summary>
        /// Color picking and the paint bucket both show the ColorBtn board. Neither sets lastType,
        /// so MainWindow_KeyUp keeps restoring whichever pen, eraser or lasso was recorded before.
        /// </summary>
        private void OnColorPickerBtnClick()
        {
            this.paintCtrl.Turn2ColorPickMode();
            this.myDrawingShortcut.SelectBoard("ColorBtn");
            this.SetTool("ColorPicker");
        }

        private void OnPaintBucketBtnClick()
        {
            // The fill color is passed once here, read from dsc.SelectedColor at the moment the
            // mode is entered.
            this.paintCtrl.Turn2FillMode(dsc.SelectedColor);
            this.myDrawingShortcut.SelectBoard("ColorBtn");
            this.SetTool("PaintBucket");
        }

        #endregion

        #region 文件操作
        /// <summary>
        /// Opens a diary from a .ugf archive or a .des file. A .ugf is imported into a new folder
        /// under the user's workspace and registered as a new diary. For a .des, the file's parent
        /// folder is loaded as the diary; it is registered if not yet known, and checked for access
        /// otherwise.
        /// </summary>
        private void OnFileOpenBtnClick()
        {
            // Capture is released before the dialog opens; the drawing state kept here is restored
            // on every path that leaves the method.
            bool save_bDraw = this.paintCtrlReleaseMouseCapture();
       

            System.Windows.Forms.OpenFileDialog theOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            theOpenFileDialog.CheckFileExists = true;

            // Only these two extensions are offered. The branch below tests EndsWith("ugf") and
            // sends every other chosen file down the .des path.
            theOpenFileDialog.Filter = "Project Files (*.ugf;*.des)|*.ugf;*.des";
            

            theOpenFileDialog.RestoreDirectory = true;
            if (theOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 此时theOpenFileDialog.FileName已被赋值
                string filename = theOpenFileDialog.FileName;
                Diary dia;
                if (filename.EndsWith("ugf"))
                {
                    try
                    {
                        // Extracts the base name. For C:\docs\trip.ugf, the split on backslash
                        // leaves trip.ugf and the split on dot leaves trip. Only the part before
                        // the first dot is kept, so my.trip.ugf gives my.
                        string[] strings = filename.Split("\\".ToCharArray());
                        strings = strings[strings.Length - 1].Split(".".ToCharArray());
                        
                        CFileManage cfm = new CFileManage();
                        //防止文件夹重名
                        string path = UsersManager.GetInstance().GetWorkSpace() + "\\" + strings[0];
                        // Finds an unused folder name. If workspace\trip exists, the loop tries
                        // trip1, then trip2 and so on, because num is read before it is
                        // incremented.
                        int num = 1;
                        while (Directory.Exists(path))
                        {
                            path = UsersManager.GetInstance().GetWorkSpace() + "\\" + strings[0] + num++;
                        }

                        // The archive is unpacked into the chosen folder, and the Diary is built
                        // from that folder. Any exception from here through OnDateRefresh lands in
                        // the catch below, which reports a damaged file and restores the canvas
                        // state.
                        cfm.ImportFromGuee(filename, path);
                        dia = new Diary(path);
                        // createTime is set before AddNewDialy is called, and the same time is
                        // passed to OnDateRefresh.
                        dia.createTime = DateTime.Now;
                        UserDialysManager.GetInstance().AddNewDialy(dia, UsersManager.GetInstance().GetCurrentUser());
                        UpdateClassify();
                        theDatePicker.OnDateRefresh(dia.createTime);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("该文件已损坏");
                        paintCtrl.RenderCanvas.IsNoCapture = false;
                        this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                        return;
                    }
                    // If IsInitialize is false, the diary is reported as damaged and not made the
                    // editing diary, although it has already been passed to AddNewDialy.
                    if (dia.IsInitialize)
                    {
                        GobalVariable.EditingDiary = dia;
                        this.OnDiaryChanged();
                        InitSpeedBtn();
                        MessageBox.Show("添加成功");
                    }
                    else
                    {
                        MessageBox.Show("该文件已损坏");
                        paintCtrl.RenderCanvas.IsNoCapture = false;
                        this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                        return;
                    }
                    
                    
                    
                }
                else
                {
                    // For a .des file, the diary folder is the file's parent directory; for
                    // example, D:\work\trip for D:\work\trip\a.des.
                    string name = Directory.GetParent(filename).FullName;
        
                    dia = new Diary(name);

                    if (dia.IsInitialize)
                    {
                        // A diary unknown to UserDialysManager is added for the current user with
                        // no access check. The permission checks below run only for a diary that
                        // is already registered.
                        if (!UserDialysManager.GetInstance().IsContain(dia))
                        {
                            UserDialysManager.GetInstance().AddNewDialy(dia, UsersManager.GetInstance().GetCurrentUser());
                            // In this branch createTime is assigned after AddNewDialy, the reverse
                            // of the order used in the .ugf branch.
                            dia.createTime = DateTime.Now;
                            
                            theDatePicker.OnDateRefresh(dia.createTime);
                        }
                        else
                        {
                            // A diary owned by the guest account name is open to everyone. For any
                            // other owner, a guest user is refused, and a private diary is refused
                            // to every user whose name differs from the diary's userName.
                            if (!dia.userName.Equals("DRATELIX_Guest_User_Countant"))
                            {
                                User user = UsersManager.GetInstance().GetCurrentUser();
                                if (user.UsrName.Equals("DRATELIX_Guest_User_Countant"))
                                {
                                    System.Windows.MessageBox.Show(this, "您无权查看该日记", "提示");
                                    paintCtrl.RenderCanvas.IsNoCapture = false;
                                    this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                                    return;
                                }
                                if (dia.authority == Diary.Authority.PRIVATE_DIALY && user.UsrName.Equals(dia.userName) == false)
                                {
                                    System.Windows.MessageBox.Show(this, "您无权查看该日记", "提示");
                                    paintCtrl.RenderCanvas.IsNoCapture = false;
                                    this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                                    return;
                                }
                            }
                        }
                        // A newly added diary and an allowed existing one both end here. The
                        // classification view is refreshed, the diary becomes
                        // GobalVariable.EditingDiary, and OnDiaryChanged and InitSpeedBtn run in
                        // the same order as in the .ugf branch.
                        UpdateClassify();
                        GobalVariable.EditingDiary = dia;
                        this.OnDiaryChanged();
                        InitSpeedBtn();
                        MessageBox.Show("添加成功");
                    }
                    else
                    {
                        MessageBox.Show("该文件已损坏");
                        paintCtrl.RenderCanvas.IsNoCapture = false;
                        this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                        return;
                    }
                    
                }
                
            }
            // Reached after a successful open and also when the dialog is cancelled.
            paintCtrl.RenderCanvas.IsNoCapture = false;
            this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
        }
    #endregion
        
        #region 加线
        /// <summary>
        /// Line mode receives the current color and passes 1 as its second argument. Like the color
        /// tools, it sets no lastType.
        /// </summary>
        private void OnSetting1BtnClick()
        {
            this.paintCtrl.Turn2LineMode(dsc.SelectedColor, 1);
            this.myDrawingShortcut.SelectBoard("ColorBtn");
            this.SetTool("Line");
        }
        #endregion
        
        #region 导图
        /// <summary>
        /// Inserts an image file into the current frame. Nothing happens while paintCtrl is
        /// disabled. A diary with a selected frame (CurrentIndex not -1) is required; otherwise a
        /// "no frame selected" message is shown.
        /// </summary>
        private void OnSetting2BtnClick()
        {
            if (this.paintCtrl.IsEnabled == false)
            {
                return;
            }
            if (GobalVariable.EditingDiary != null && GobalVariable.CurrentIndex != -1)
            {
                System.Windows.Forms.OpenFileDialog theOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
                theOpenFileDialog.CheckFileExists = true;

                theOpenFileDialog.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|PNG files (*.PNG)|*.PNG|JPEG files (*.JPG)|*.JPG|Bitmap files (*.BMP)|*BMP";

                theOpenFileDialog.RestoreDirectory = true;

                // Capture is released just before the dialog opens. On OK, only IsNoCapture is
                // reset before InsertImage; the saved drawing state is restored only when the
                // dialog is cancelled.
                bool save_bDraw = this.paintCtrlReleaseMouseCapture();
                if (theOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    paintCtrl.RenderCanvas.IsNoCapture = false;
                    paintCtrl.InsertImage(theOpenFileDialog.FileName);
                }
                else
                {
                    paintCtrl.RenderCanvas.IsNoCapture = false;
                    this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                }
            }
            else
            {
                MessageBox.Show("没有帧被选择");
            }
        }
        #endregion
        /// <summary>
        /// Prepares the canvas for a modal dialog by switching drawing off, setting IsNoCapture and
        /// releasing mouse capture on both the render canvas and paintCtrl. It returns the drawing
        /// state from before the call. Each caller keeps that value and later passes it to
        /// SetDrawingState after setting IsNoCapture back to false.
        /// </summary>
        private bool paintCtrlReleaseMouseCapture()
        {
            //save previous temp canvas
            bool bDraw = this.paintCtrl.RenderCanvas.getDrawingState();
            this.paintCtrl.RenderCanvas.SetDrawingState(false);

            //release mouse if neccessery
            this.paintCtrl.RenderCanvas.IsNoCapture = true;
            this.paintCtrl.RenderCanvas.ReleaseMouseCapture();
            this.paintCtrl.ReleaseMouseCapture();
            return bDraw;
        }
        #region 新建文件
        /// <summary>
        /// Shows NewDiaryDialog owned by this window. ShowDialog returns bool?, so both false and
        /// null count as cancel and restore the canvas state immediately.
        /// </summary>
        private void OnFileNewBtnClick()
        {
            bool save_bDraw = this.paintCtrlReleaseMouseCapture();
            
            NewDiaryDialog dialog = new NewDiaryDialog();
            dialog.Owner = this;
            var result = dialog.ShowDialog();
            if (result != true)
            {
                this.paintCtrl.RenderCanvas.IsNoCapture = false;
                this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
                return;
            }

            // Index 3 is the tab that MainWindow_KeyDown sends to ProcessKeyDownInPaintTab.
            this.theTabControl.SelectedIndex = 3;

            DateTime dt = DateTime.Now;

            this.OnDiaryChanged();
            InitSpeedBtn();

            // EditingDiary can still be null here, so the classification and date refresh run only
            // when a diary is being edited.
            if (GobalVariable.EditingDiary != null)
            {
                UpdateClassify();
                theDatePicker.OnDateRefresh(GobalVariable.EditingDiary.createTime);
            }

            // A full garbage collection is forced after the diary switch and before the capture
            // flag and drawing state are restored.
            System.GC.Collect();

            paintCtrl.RenderCanvas.IsNoCapture = false;
            this.paintCtrl.RenderCanvas.SetDrawingState(save_bDraw);
        }
        
        #endregion
        #region 画文字
        private void OnTextBtnClick()
        {
            // Text mode shows the TextBtn board. Font settings reach TextInputDialog's static
            // fields through DrawingShortcut_SelectedFontChanged and the bold and italic commands.
            this.paintCtrl.Turn2TextMode();
            this.myDrawingShortcut.SelectBoard("TextBtn");
            this.SetTool("Text");
        }
        #endregion

        #region 颜色
        /// <summary>
        /// Applies the color chosen on myDrawingControl to paintCtrl and also stores it as the
        /// shortcut panel's font color.
        /// </summary>
        private void DrawingControl_ColorSelectClick(object sender, RoutedEventArgs e)
        {
            this.paintCtrl.OnColorChanged(myDrawingControl.SelectedColor);
            this.myDrawingShortcut.SelectBoard("ColorBtn");
            this.myDrawingShortcut.SelectFontColor = myDrawingControl.SelectedColor;
        }

        /// <summary>
        /// Copies myDrawingControl's color into the shortcut panel, then reloads the pen by calling
        /// ChangePen with an empty name. The pen color is read from dsc.SelectedColor, not from
        /// myDrawingControl.
        /// </summary>
        private void DrawingControl_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            this.myDrawingShortcut.SelectedColor = myDrawingControl.SelectedColor;
            this.paintCtrl.OnColorChanged(myDrawingControl.SelectedColor);
            this.paintCtrl.ChangePen("",
                        dsc.SelectedColor,
                        null, 
                        null,
                        0,
                        1023,
                        1023);
        }
        #endregion

        #region 重做
        private void BtnForward_Click(object sender, RoutedEventArgs e)
        {
            // The render canvas is cleared before any redo. Redo returns -1 when there is nothing
            // to redo, and otherwise a frame index. The selection is set to -1 first so that
            // reselecting the same index still raises a selection change in the list.
            paintCtrl.RenderCanvas.Clear();
            int redoIndex = GobalVariable.undoredo.Redo();
            if (redoIndex == -1)
            {
                return;
            }
            FrameListView.FrameList.SelectedIndex = -1;
            FrameListView.FrameList.SelectedIndex = redoIndex;
        }
        #endregion
        #region 撤销
        /// <summary>
        /// Same pattern as BtnForward_Click, using UnDo and its -1 result for nothing to undo.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            int undoIndex = GobalVariable.undoredo.UnDo();
            if (undoIndex == -1)
            {
                return;
            }
            FrameListView.FrameList.SelectedIndex = -1;
            FrameListView.FrameList.SelectedIndex = undoIndex;
        }
        #endregion
        #region 全屏

        private void BtnFull_Click(object sender, RoutedEventArgs e)
        {
            SwitchFullSreen();
        }

        private void FullSreen()
        {

        }
        #endregion
        #region 手动拖动画布

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            paintCtrl.Turn2HandMoveMode(paintSV);
        }
        #endregion
        #region 帮助
        /// <summary>
        /// The help button reuses Hyperlink_Click with a null sender and null arguments.
        /// </summary>
        private void BtnWeb_Click(object sender, RoutedEventArgs e)
        {
            this.Hyperlink_Click(null, null);
        }
        #endregion
        #region 打印
        /// <summary>
        /// Prints the current frame scaled to the printable area. With no selected frame or no
        /// diary, it shows a "no slide selected" message and stops.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            if (GobalVariable.CurrentIndex == -1 || GobalVariable.EditingDiary == null)
            {
                MessageBox.Show("没有选择幻灯");
                return;
            }

            PrintDialog printDialog = new PrintDialog();
            int width = GobalVariable.EditingDiary.width; 
            int height = GobalVariable.EditingDiary.height; 

            /// 初始化位图

            byte[] pixels = GobalVariable.EditingDiary.GetOneFrame(GobalVariable.CurrentIndex).GetBlendImageData();
            // The blended frame bytes are written as 96-dpi Bgra32 rows using BackBufferStride, so
            // the array must hold at least stride × height bytes. An 800×600 diary needs 3200 ×
            // 600 = 1,920,000 bytes.
            WriteableBitmap bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, bitmap.BackBufferStride, 0);

            // Only a failure inside PrintVisual is caught; it is reported as a print failure.
            if (printDialog.ShowDialog().Value)
            {
                try
                {
                    printDialog.PrintVisual(getDrawingVisual(bitmap, printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight), "DRATELIX IMAGE PRINTOR");
                }
                catch (Exception)
                {
                    MessageBox.Show("打印失败");
                }
            }
        }

        //缩放位图
        private DrawingVisual getDrawingVisual(WriteableBitmap bitmap, double width, double height)
        {
            // Draws the bitmap stretched to width × height. X and Y are scaled separately, so the
            // aspect ratio is not kept. An 800×600 bitmap at 96 dpi has Width 800, so on an
            // 816×1056 area it gets ScaleX 1.02 and ScaleY 1.76.
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();

            ScaleTransform sf = new ScaleTransform();
            sf.ScaleX = width / bitmap.Width;
            sf.ScaleY = height / bitmap.Height;
            TransformedBitmap tb = new TransformedBitmap(bitmap, sf);
            dc.DrawImage((tb), new Rect(0, 0, width, height));
            // The content is committed only when the DrawingContext is closed, so Close must come
            // before the visual is returned.
            dc.Close();
            return drawingVisual;  
        }

        #endregion
        #region 修改按钮状态

        /// <summary>
        /// Zoom steps by doubling. From 1.0 the scale goes to 2.0, then 4.0; since 4.0 &gt; 3.9,
        /// zoom-in is disabled, so 4.0 is the largest scale reached from 1.0. Zoom-out is
        /// re-enabled because any doubled scale can be halved again.
        /// </summary>
        private void BtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            paintCtrl.CurrZoomScale *= 2.0;
            if (paintCtrl.CurrZoomScale > 3.9)
            {
                BtnZoomIn.IsEnabled = false;
            }
            BtnZoomOut.IsEnabled = true;
       
        }
        /// <summary>
        /// Sets both buttons from the current scale using the same limits as the click handlers:
        /// zoom-in is off above 3.9 and zoom-out is off below 0.26.
        /// </summary>
        private void UpdateZoomState()
        {
            if (paintCtrl.CurrZoomScale > 3.9)
            {
                BtnZoomIn.IsEnabled = false;
            }
            else
            {
                BtnZoomIn.IsEnabled = true;
            }
		
            if (paintCtrl.CurrZoomScale < 0.26)
            {
                BtnZoomOut.IsEnabled = false;
            }
            else
            {
                BtnZoomOut.IsEnabled = true;
            }
        }

        /// <summary>
        /// Halving from 1.0 gives 0.5, then 0.25; since 0.25 &lt; 0.26, zoom-out is disabled, so
        /// 0.25 is the smallest scale reached from 1.0.
        /// </summary>
        private void BtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            paintCtrl.CurrZoomScale /= 2.0;
            if (paintCtrl.CurrZoomScale < 0.26)
            {
                BtnZoomOut.IsEnabled = false;
            }
            BtnZoomIn.IsEnabled = true;
        }

        /// <summary>
        /// Back at 1.0 there is room in both directions, so both buttons are enabled.
        /// </summary>
        private void BtnZoomReset()
        {
            paintCtrl.CurrZoomScale = 1.0;
            BtnZoomOut.IsEnabled = true;
            BtnZoomIn.IsEnabled = true;
        }
               
        /// <summary>
        /// Keeps three places in step when the shortcut color changes: paintCtrl's color, the
        /// current pen (via ChangePen with an empty name), and mdc through SetSelectedColor.
        /// </summary>
        private void DrawingShortcut_SelectedColorChanged(object sender, EventArgs e)
        {
            this.paintCtrl.OnColorChanged(dsc.SelectedColor);
            this.paintCtrl.ChangePen("",
                        dsc.SelectedColor,
                        null,
                        null,
                        0,
                        1023,
                        1023);
            mdc.SetSelectedColor(dsc.SelectedColor);
        }

        private void DrawingShortcut_SelectedStrokeChanged(object sender, MyEventArgs e)
        {
            
            // IsPresureFeel only toggles the static PainterCanvas.isFeelPressure and returns
            // without touching the pen. StrokeThiness passes just the new width to ChangePen.
            // Every other property name is treated as a flow change and passes just
            // dsc.StrokeFlow, leaving the other value null.
            if (e.PropertyName.Equals("IsPresureFeel"))
            {
                PainterCanvas.isFeelPressure = (bool)dsc.CheckBoxPressure.IsChecked;
                return;
            }else if (e.PropertyName == "StrokeThiness")
            {
                this.paintCtrl.ChangePen("",
                        dsc.SelectedColor,
                        dsc.StrokeThiness,
                        null,
                        0,
                        1023,
                        1023);
            }
            else
            {
                this.paintCtrl.ChangePen("",
                        dsc.SelectedColor,
                        null,
                        dsc.StrokeFlow,
                        0,
                        1023,
                        1023);
            }
            
        }

        /// <summary>
        /// Copies the shortcut panel's font family, color and size into TextInputDialog's static
        /// fields; UpdateTextState copies them the other way.
        /// </summary>
        private void DrawingShortcut_SelectedFontChanged(object sender, MyEventArgs e)
        {
            TextInputDialog.selectFamily = this.myDrawingShortcut.SelectedFontFamily;
            TextInputDialog.textColor = this.myDrawingShortcut.SelectFontColor;
            TextInputDialog.selectedSize = this.myDrawingShortcut.SelectedFontSize;
        }

        /// <summary>
        /// Forces on the checkbox of the panel chosen by the radio buttons, so the active panel's
        /// checkbox is always checked after this handler. It then copies both checkboxes into
        /// PainterCanvas's static visibility flags and redraws.
        /// </summary>
        private void DrawingShortcut_PanelisVisableChanged(object sender, MyEventArgs e)
        {
            if (myDrawingShortcut.RadioButtonPanel1.IsChecked == true)
            {
                myDrawingShortcut.CheckBoxPanel1.IsChecked = true;
            }
            else
            {
                myDrawingShortcut.CheckBoxPanel2.IsChecked = true;
            }

            PainterCanvas.isTopVisual = (bool)myDrawingShortcut.CheckBoxPanel1.IsChecked;
            PainterCanvas.isBottomVisual = (bool)myDrawingShortcut.CheckBoxPanel2.IsChecked;
            paintCtrl.ForceUpdateDisplay();
        }

        /// <summary>
        /// Clears the render canvas before paintCtrl.LayerSwitch, as the other layer and frame
        /// commands do.
        /// </summary>
        private void myDrawingShortcut_LayersSwitched(object sender, EventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            paintCtrl.LayerSwitch();
        }

        private void UpdateLayerView()
        {
            paintCtrl.ForceUpdateDisplay();
        }

        /// <summary>
        /// Panel1 selects layer 0, and any other value selects layer 1. The chosen layer's checkbox
        /// is turned on before the visibility flags are copied, so switching to a hidden layer also
        /// makes it visible.
        /// </summary>
        private void DrawingShortcut_SelectedPanelChanged(object sender, MyEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            if (e.Value.ToString().Equals("Panel1") == true)
            {

                paintCtrl.ChangeLayer(0);
                myDrawingShortcut.CheckBoxPanel1.IsChecked = true;
            }
            else
            {
                paintCtrl.ChangeLayer(1);
                myDrawingShortcut.CheckBoxPanel2.IsChecked = true;
            }
            PainterCanvas.isTopVisual = (bool)myDrawingShortcut.CheckBoxPanel1.IsChecked;
            PainterCanvas.isBottomVisual = (bool)myDrawingShortcut.CheckBoxPanel2.IsChecked;
            paintCtrl.ForceUpdateDisplay();
        }
        #endregion
        #region flip
        /// <summary>
        /// The FlipX command calls YFilp and the FlipY command calls XFilp, each after clearing the
        /// render canvas.
        /// </summary>
        private void CommandFlipX_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            this.paintCtrl.YFilp();
        }

        private void CommandFlipY_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            paintCtrl.RenderCanvas.Clear();
            this.paintCtrl.XFilp();
        }
        #endregion

        #region 未实现
        private void CommandSettingOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("CommandSettingOK_Executed");
        }

        private void CommandSettingCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("CommandSettingCancel_Executed");
        }

        #endregion
        #region 文件操作
        /// <summary>
        /// Cut has two targets. If Tool.SelectRectBitmap holds a selection, that bitmap goes to
        /// GobalVariable.clipBoardBitmap and paintCtrl.Cut handles the selection. Otherwise the
        /// bitmap clipboard is cleared, so the next paste works on frames, and the selected frame
        /// is cut.
        /// </summary>
        private void CommandCut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }

            if (Tool.SelectRectBitmap != null)
            {
                GobalVariable.clipBoardBitmap = Tool.SelectRectBitmap;
                paintCtrl.Cut();
                return;
            }
            GobalVariable.clipBoardBitmap = null;
            if (this.FrameListView.FrameList.SelectedIndex < 0) return;

            paintCtrl.RenderCanvas.Clear();
            int lastIndex = FrameListView.FrameList.SelectedIndex;
            // CutOneFrame returns the index to select afterwards. The undo history receives the
            // frame's old index together with EditingDiary.cutFrameBorad.
            int currIndex = GobalVariable.EditingDiary.CutOneFrame(FrameListView.FrameList.SelectedIndex);
            if (lastIndex != -1)
            {
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, lastIndex, GobalVariable.EditingDiary.cutFrameBorad);
            }
            FrameListView.FrameList.SelectedIndex = currIndex;
        }

        /// <summary>
        /// Copy uses the same choice as cut. A selection bitmap is only stored, with no change to
        /// any frame. Without one, the bitmap clipboard is cleared and the selected frame is copied
        /// inside the diary.
        /// </summary>
        private void CommandCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }

            if (Tool.SelectRectBitmap != null)
            {
                GobalVariable.clipBoardBitmap = Tool.SelectRectBitmap;
                return;
            }
            GobalVariable.clipBoardBitmap = null;

            paintCtrl.RenderCanvas.Clear();
            GobalVariable.EditingDiary.CopyOneFrame(FrameListView.FrameList.SelectedIndex);
        }

        /// <summary>
        /// A stored bitmap takes priority over a copied frame: it is inserted as an image and no
        /// frame is pasted. Otherwise the frame clipboard is pasted at the selected index, a paste
        /// history entry is saved, and the same index is selected again.
        /// </summary>
        private void CommandPaste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }
            if (GobalVariable.clipBoardBitmap != null)
            {
                paintCtrl.RenderCanvas.Clear();
                paintCtrl.InsertImage(GobalVariable.clipBoardBitmap);
                return;
            }
            paintCtrl.RenderCanvas.Clear();

            int index = this.FrameListView.FrameList.SelectedIndex;
            GobalVariable.EditingDiary.PasteOneFrame(index);
            GobalVariable.undoredo.SaveNewPasteHistory(GobalVariable.EditingDiary, index);
            this.FrameListView.FrameList.SelectedIndex = index;
        }

        /// <summary>
        /// Delete runs cut, so the removed frame or selection also ends up on the clipboard.
        /// CommandCut_Executed never reads its event arguments, so the null passed here is not
        /// used.
        /// </summary>
        private void CommandDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.CommandCut_Executed(sender, null);
        }
        #endregion

        #region 文本框
        /// <summary>
        /// Stores the toggle state as TextInputDialog's bold flag. The command source must be a
        /// ToggleButton, because its IsChecked.Value is read directly.
        /// </summary>
        private void CommandBold_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextInputDialog.BoldChecked = (e.OriginalSource as ToggleButton).IsChecked.Value;
        }

        /// <summary>
        /// Italic follows the same pattern and is stored in TextInputDialog.XietiChecked.
        /// </summary>
        private void CommandItalic_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextInputDialog.XietiChecked = (e.OriginalSource as ToggleButton).IsChecked.Value;
        }

        private void CommandUnderline_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("CommandUnderline_Executed");
        }
        #endregion

        #region 帧操作
        /// <summary>
        /// The click sound plays even while playerForPaint is playing, but the speed changes only
        /// when playback is stopped.
        /// </summary>
        private void DrawingSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            this.playSound2();

            if (playerForPaint.IsPlaying())
            {
                return;
            }
            this.updateSpeedButton(sender);

        }

        /// <summary>
        /// Cycles the speed level stored in the button's Tag from 1 up to 7 and back to 1.
        /// Convert.ToInt32 reads the Tag whether it holds a string or the int written back here.
        /// For example, a Tag of 3 becomes 4.
        /// </summary>
        private void updateSpeedButton(object sender)
        {
            Button sButton = sender as Button;

            int speedLevel = Convert.ToInt32(sButton.Tag);

            if (speedLevel != 7)
            {
                speedLevel = speedLevel + 1;
            }
            else
            {
                speedLevel = 1;
            }
            sButton.Tag = speedLevel;

            // Each bar whose Tag is at most the new level is filled black and the rest white; at
            // level 4, bars 1 to 4 are black. Every child of the button's Grid must be a Path, or
            // the foreach cast throws.
            Grid grid1 = (Grid)sButton.Content;
            foreach (System.Windows.Shapes.Path line in grid1.Children)
            {
                if (Convert.ToInt32(line.Tag) <= speedLevel)
                {
                    line.Fill = Brushes.Black;
                }
                else
                {
                    line.Fill = Brushes.White;
                }
            }

            // The new level is converted by Index2Speed and passed to playerForPaint along with
            // the current image control and the index text box.
            playerForPaint.SetPlayParameters(Index2Speed(speedLevel), PainterCanvas.currImageCtrl, this.txtSelectIndex);
        }

        private void NewFrameBtn_Click(object sender, RoutedEventArgs e)
        {
            this.playSound1();
            paintCtrl.RenderCanvas.Clear();
            FrameListView.NewFrame();
        }

        private void DeleteFrameBtn_Click(object sender, RoutedEventArgs e)
        {
            this.playSound2();
            paintCtrl.RenderCanvas.Clear();
            // Runs only for a valid selection: an index of at least 0 and below diary.Length.
            if (FrameListView.FrameList.SelectedIndex >= 0 && FrameListView.diary.Length > this.FrameListView.FrameList.SelectedIndex)
            {
                int lastIndex = FrameListView.FrameList.SelectedIndex;
                this.FrameListView.diary.RemoveFrameAt(this.FrameListView.FrameList.SelectedIndex);
                
                // The history entry uses the index from before the removal and before the clamp
                // below.
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, lastIndex, GobalVariable.EditingDiary.cutFrameBorad);
                // Clamps the old index to the last remaining item. With 5 frames, deleting index 4
                // leaves 4 items and selects index 3. Deleting the only frame gives Count − 1 =
                // −1, which clears the selection. FrameSelectionChanged is then called explicitly
                // with the result.
                lastIndex = lastIndex > FrameListView.FrameList.Items.Count - 1 ? FrameListView.FrameList.Items.Count - 1 : lastIndex;
                this.FrameListView.FrameList.SelectedIndex = lastIndex;

                FrameSelectionChanged(FrameListView.FrameList.SelectedIndex);
            }
        }

        /// <summary>
        /// A nonzero overlayCount is set to 0, and 0 restores selectOverlayCount; both paths redraw
        /// through UpdateOverlayWritingImage. If selectOverlayCount is itself 0, the toggle stays
        /// off.
        /// </summary>
        private void WriteThroughOnOffBtn_Click(object sender, RoutedEventArgs e)
        {
            this.playSound2();
            if (GobalVariable.overlayCount != 0)
            {
                GobalVariable.overlayCount = 0;

                UpdateOverlayWritingImage();

            }
            else
            {
                GobalVariable.overlayCount = GobalVariable.selectOverlayCount;
                UpdateOverlayWritingImage();
            }

        }
        #endregion

        /// <summary>
        /// Copies TextInputDialog's static font family, size, color, italic and bold settings back
        /// into the shortcut panel. The size is boxed as a double before it is set as the font-size
        /// SelectedItem.
        /// </summary>
        public void UpdateTextState()
        {
            myDrawingShortcut.SetFont(TextInputDialog.selectFamily, TextInputDialog.selectedSize, TextInputDialog.textColor);
            myDrawingShortcut.ComboBoxFontSize.SelectedItem = (double)TextInputDialog.selectedSize;
            myDrawingShortcut.ComboBoxFontFamily.SelectedItem = TextInputDialog.selectFamily;
            myDrawingShortcut.Btnitalic.IsChecked = TextInputDialog.XietiChecked;
            myDrawingShortcut.BtnBold.IsChecked = TextInputDialog.BoldChecked;
        }

        private void LightOnOffBtn_Click(object sender, RoutedEventArgs e)
        {
        }
        #region 播放状态
        /// <summary>
        /// While playing, disables undo and redo, print, full screen, hand move, help, zoom, the
        /// frame buttons, both drawing panels, the frame list, the other tabs and Quit.
        /// </summary>
        private void Turn2PlayingState()
        {
            //Player
            BtnBack.IsEnabled = false;
            BtnForward.IsEnabled = false;
            BtnPrint.IsEnabled = false;
            BtnFull.IsEnabled = false;
            BtnSelect.IsEnabled = false;
            BtnWeb.IsEnabled = false;
            BtnZoomIn.IsEnabled = false;
            BtnZoomOut.IsEnabled = false;

            DeleteFrameBtn.IsEnabled = false;
            DrawingSpeedBtn.IsEnabled = false;
            NewFrameBtn.IsEnabled = false;
            WriteThroughOnOffBtn.IsEnabled = false;
            CopyCurrentAndPaste.IsEnabled = false;

            myDrawingControl.IsEnabled = false;
            myDrawingControl.IsWorkEnable = false;
            myDrawingShortcut.IsEnabled = false;

            FrameListView.FrameList.IsEnabled = false;

            this.CalenderTab.IsEnabled = false;
            this.DiaryClassifyTab.IsEnabled = false;
            this.RecordTab.IsEnabled = false;
            this.SettingTab.IsEnabled = false;
            this.Quit.IsEnabled = false;

            this.VideoTab.IsEnabled = false;

        }
        #endregion
        #region 操作事件
        /// <summary>
        /// Ignores keys while DtCanvas.isDrawing is set, and ignores lone modifier presses. Escape
        /// leaves full screen before any other handling. Q and F1 are handled here; any other key
        /// goes to the selected tab's handler: 3 is paint, 4 is video, 5 is record, and the rest do
        /// nothing.
        /// </summary>
        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (DtCanvas.isDrawing)
                return;

            if (e.Key == Key.LeftCtrl || e.Key == Key.LeftShift || e.Key == Key.LeftAlt ||
                e.Key == Key.RightCtrl || e.Key == Key.RightShift || e.Key == Key.RightAlt)
            {
                return;
            }
            

            if (this.IsFullSreen && e.Key == Key.Escape)
            {
                this.SwitchFullSreen();
                return;
            }

            bool done = false;

            switch (e.Key)
            {
                // Q is marked done even without Ctrl, so it never reaches the tab handlers; only
                // Ctrl+Q closes the window.
                case Key.Q:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        this.Close();
                    }
                    done = true;
                    break;
                case Key.F1:
                    this.HyperlinkHelp_Click(null, null);
                    done = true;
                    break; ;
                default:
                    break;

            }

            if (done) return;

            switch (this.theTabControl.SelectedIndex)
            {
                case 3:
                    this.ProcessKeyDownInPaintTab(sender, e);

                    break;
                case 4:
                    this.ProcessKeyDownInVideoTab(sender, e);
                    break;
                case 5:
                    this.ProcessKeyDownInRecordTab(sender, e);
                    break;
                case 6:
                    break;
                case 1:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends a temporary selection when isSelecting is set. If no selectedTool is saved, the
        /// last tool type is rebuilt: lastType 0 reruns the pen handler for formerPen, 1 the eraser
        /// handler for formerEraser, and 2 the lasso handler for formerRope; a value with no
        /// matching case does nothing. If a tool is saved, it is restored as paintCtrl.CurrentTool.
        /// selectedTool is cleared in every case.
        /// </summary>
        private void MainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.isSelecting)
            {
                this.isSelecting = false;

                if (this.selectedTool == null)
                {
                    if (lastType == 0)
                    {
                        switch (formerPen)
                        {
                            case 1:
                                this.OnPen1BtnClick();
                                break;
                            case 2:
                                this.OnPen2BtnClick();
                                break;
                            case 3:
                                this.OnPen3BtnClick();
                                break;
                            case 4:
                                this.OnPen4BtnClick();
                                break;     
                        }
                    }else if (lastType == 1)
                    {
                        switch (formerEraser)
                        {
                            case 1:
                                this.OnEraser1BtnClick();
                                break;
                            case 2:
                                this.OnEraser2BtnClick();
                                break;
                        }

                    }else if (lastType == 2)
                    {
                        switch (formerRope)
                        {
                            case 1:
                                this.OnRope1BtnClick();
                                break;
                            case 2:
                                this.OnRope2BtnClick();
                                break;
                        }
                    }
                }
                else
                {
                    this.paintCtrl.CurrentTool = this.selectedTool;
                }
                this.selectedTool = null;
            }
        }
        #endregion
    }
}
