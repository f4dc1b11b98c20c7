/*
 * Partial piece of the main WPF window that moves many controls between four enable-state modes,
 * toggles full screen by swapping window content and saving its geometry, and handles help links,
 * account dialogs, overlay-count choices and the camera tab. The camera path runs
 * BeginCapture_Click to InitCamera, which hooks WndProc, then to StartupVideo, which builds and
 * runs the DirectShow graph. GrabOnce arms the sample grabber, BufferCB copies one frame on the
 * streaming thread and posts OnCaptureDone, and OnCaptureDone builds a filtered bitmap and re-arms
 * unless paused. The flags isCapturing, pauseVideo and captured and the buffer savedArray are
 * shared by these methods, and StopCamera releases the graph and removes the hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Management;
using System.Runtime.InteropServices;  
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls.Primitives;    
using System.Windows.Interop;
using System.Configuration;
using System.Media;
using Gif.Components;
using AviFile;

using DShowNET;
using DShowNET.Device;

using Microsoft.DirectX.DirectSound;

namespace DiaryNameSpace
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, ISampleGrabberCB
    {
        /// <summary>
        /// Puts the window in the state used when no diary is selected: frame editing, navigation,
        /// zoom and the main frame list are turned off, while the web button and the record and
        /// video tabs stay usable.
        /// </summary>
        private void Turn2NoDiarySelectedState()
        {
            RecordTab.IsEnabled = true;
            VideoTab.IsEnabled = true;

            BtnBack.IsEnabled = false;
            BtnForward.IsEnabled = false;
            BtnPrint.IsEnabled = false;
            BtnFull.IsEnabled = false;
            BtnSelect.IsEnabled = false;
            BtnWeb.IsEnabled = true;
            BtnZoomIn.IsEnabled = false;
            BtnZoomOut.IsEnabled = false;
            DeleteFrameBtn.IsEnabled = false;
            DrawingSpeedBtn.IsEnabled = false;
            PlaySilderBtn.IsEnabled = false;
            CirclePlayBtn.IsEnabled = false;
            NewFrameBtn.IsEnabled = false;
            WriteThroughOnOffBtn.IsEnabled = false;
            CopyCurrentAndPaste.IsEnabled = false;
       
            myDrawingControl.IsEnabled = true;
            // IsEnabled and IsWorkEnable are separate flags; here the drawing control stays
            // enabled as a WPF element but has its work flag cleared, the same pairing as the
            // other read-only modes.
            myDrawingControl.IsWorkEnable = false;
            myDrawingShortcut.IsEnabled = false;
            FrameListView.FrameList.IsEnabled = false;
        }

        /// <summary>
        /// Read-only viewing mode for a selected diary: printing, playback speed, slider and loop
        /// playback stay on, while every frame-editing, recording and record-deleting button is
        /// off.
        /// </summary>
        private void Turn2DiaryUnEditMode()
        {
            CalenderTab.IsEnabled = true;
            DiaryClassifyTab.IsEnabled = true;
            SettingTab.IsEnabled = true;
            Quit.IsEnabled = true;
            VideoTab.IsEnabled = true;
            RecordTab.IsEnabled = true;
           
            this.BtnBack.IsEnabled = false;
            this.BtnForward.IsEnabled = false;
            this.BtnFull.IsEnabled = false;
            this.BtnSelect.IsEnabled = false;
            this.BtnZoomIn.IsEnabled = false;
            this.BtnZoomOut.IsEnabled = false;
            this.BtnWeb.IsEnabled = true;
            this.BtnPrint.IsEnabled = true;
            this.DeleteFrameBtn.IsEnabled = false;
            this.DrawingSpeedBtn.IsEnabled = true;
            this.PlaySilderBtn.IsEnabled = true;
            this.CirclePlayBtn.IsEnabled = true;
            this.NewFrameBtn.IsEnabled = false;
            this.WriteThroughOnOffBtn.IsEnabled = false;
            this.CopyCurrentAndPaste.IsEnabled = false;

            myDrawingControl.IsEnabled = true;
            myDrawingControl.IsWorkEnable = false;
            myDrawingShortcut.IsEnabled = false;

            FrameListView.FrameList.IsEnabled = true;
            
            this.FrameAdd_Record_Btn.IsEnabled = false;
            this.FrameDelete_Record_Btn.IsEnabled = false;
            this.FrameMovePrevious_Record_Btn.IsEnabled = false;
            this.FrameMoveNext_Record_Btn.IsEnabled = false;
            this.FramePaste_Record_Btn.IsEnabled = false;
            this.FrameCopy_Record_Btn.IsEnabled = false;
            this.FrameCut_Record_Btn.IsEnabled = false;
            this.FrameListViewInRecord.IsEnabled = true;
            this.btnPlay.IsEnabled = false;

            this.btnFgRec.IsEnabled = false;
            this.btnFgDel.IsEnabled = false;
            this.btnBgRec.IsEnabled = false;
            this.btnBgDel.IsEnabled = false;
            this.EditingSpeedBtn.IsEnabled = false;
            this.PlayNumericUpDown1.IsEnabled = false;
            this.PlayNumericUpDown2.IsEnabled = false;
            this.myPlayProgressBar.IsEnabled = false;
            // The foreground and background checkboxes follow whether the wav paths exist on disk
            // at the moment of the call, so strAbsFgWavFile and strAbsBgWavFile must already point
            // at the current diary's files.
            if (System.IO.File.Exists(strAbsFgWavFile))
            {
                checkboxFg.IsEnabled = true;
            }
            else
            {
                checkboxFg.IsEnabled = false;
            }
            if (System.IO.File.Exists(strAbsBgWavFile))
            {
                checkboxBg.IsEnabled = true;
            }
            else
                checkboxBg.IsEnabled = false;
            this.btnPlayWhole.IsEnabled = true;
            this.PlayEditingSpeedBtn.IsEnabled = true;
            this.btnIsCircle.IsEnabled = true;
        }
        /// <summary>
        /// Mode for an editable diary that already has a recording: drawing through paintCtrl and
        /// frame editing are off, but recording, playing, the numeric up-downs and the progress bar
        /// are on.
        /// </summary>
        private void Turn2DiaryEditWithRecordMode()
        {
            this.CalenderTab.IsEnabled = true;
            this.DiaryClassifyTab.IsEnabled = true;
            this.SettingTab.IsEnabled = true;
            this.Quit.IsEnabled = true;
            VideoTab.IsEnabled = true;
            RecordTab.IsEnabled = true;


            this.paintCtrl.IsEnabled = false;

            this.BtnBack.IsEnabled = false;
            this.BtnForward.IsEnabled = false;
            this.BtnFull.IsEnabled = false;
            this.BtnSelect.IsEnabled = false;
            this.BtnZoomIn.IsEnabled = false;
            this.BtnZoomOut.IsEnabled = false;
            this.BtnWeb.IsEnabled = true;
            this.BtnPrint.IsEnabled = true;
            this.DeleteFrameBtn.IsEnabled = false;
            this.DrawingSpeedBtn.IsEnabled = true;
            this.PlaySilderBtn.IsEnabled = true;
            this.CirclePlayBtn.IsEnabled = true;
            this.NewFrameBtn.IsEnabled = false;
            this.WriteThroughOnOffBtn.IsEnabled = false;
            this.CopyCurrentAndPaste.IsEnabled = false;
            
            myDrawingControl.IsWorkEnable = false;
            myDrawingControl.IsEnabled = true;
            myDrawingShortcut.IsEnabled = false;
            FrameListView.FrameList.IsEnabled = true;
            
            this.FrameAdd_Record_Btn.IsEnabled = false;
            this.FrameDelete_Record_Btn.IsEnabled = false;
            this.FrameMovePrevious_Record_Btn.IsEnabled = false;
            this.FrameMoveNext_Record_Btn.IsEnabled = false;
            this.FramePaste_Record_Btn.IsEnabled = false;
            this.FrameCopy_Record_Btn.IsEnabled = false;
            this.FrameCut_Record_Btn.IsEnabled = false;
            this.FrameListViewInRecord.IsEnabled = true;
            this.btnPlay.IsEnabled = true;


            this.btnFgRec.IsEnabled = true;
            this.btnBgRec.IsEnabled = true;
            // A delete button is enabled only when its wav file exists, so there is never a delete
            // action offered for a sound that is not on disk.
            if (System.IO.File.Exists(strAbsFgWavFile))
            {
                this.btnFgDel.IsEnabled = true;
            }
            else
            {
                this.btnFgDel.IsEnabled = false;
            }
            if (System.IO.File.Exists(strAbsBgWavFile))
            {
                this.btnBgDel.IsEnabled = true;
            }
            else
                this.btnBgDel.IsEnabled = false;
            this.EditingSpeedBtn.IsEnabled = false;
            this.PlayNumericUpDown1.IsEnabled = true;
            this.PlayNumericUpDown2.IsEnabled = true;
            this.myPlayProgressBar.IsEnabled = true;
            // Repeats the file checks for the playback checkboxes, independently of the delete
            // buttons above.
            if (System.IO.File.Exists(strAbsFgWavFile))
            {
                checkboxFg.IsEnabled = true;
            }
            else
            {
                checkboxFg.IsEnabled = false;
            }
            if (System.IO.File.Exists(strAbsBgWavFile))
            {
                checkboxBg.IsEnabled = true;

            }
            else
                checkboxBg.IsEnabled = false;
            this.btnPlayWhole.IsEnabled = true;
            this.PlayEditingSpeedBtn.IsEnabled = true;
            this.btnIsCircle.IsEnabled = true;
        }
        /// <summary>
        /// Full editing mode: drawing, zoom, frame add, delete, copy, cut, paste and move are all
        /// enabled, and the undo/redo state is refreshed first.
        /// </summary>
        private void Turn2DiaryEditWithoutRecordMode()
        {
            
            this.CalenderTab.IsEnabled = true;
            this.DiaryClassifyTab.IsEnabled = true;
            this.SettingTab.IsEnabled = true;
            this.Quit.IsEnabled = true;
            RecordTab.IsEnabled = true;
            VideoTab.IsEnabled = true;

            // Refreshing undo/redo before the flags are set keeps its state in step with whatever
            // diary is now being edited.
            GobalVariable.undoredo.Update();
            if (GobalVariable.CurrentIndex != -1)
            {
                // Drawing is allowed only when a frame is current, the diary is editable and it
                // has no recording; the non-short-circuit & evaluates IsRecordExist even when
                // editing is not allowed. Example: editable true with a record present gives true
                // & false, so paintCtrl is disabled.
                this.paintCtrl.IsEnabled = GobalVariable.IsCurrentDiaryCanEidt & (!GobalVariable.IsRecordExist(GobalVariable.EditingDiary));
            }
            else
            {
                this.paintCtrl.IsEnabled = false;
            }

            this.BtnPrint.IsEnabled = true;
            this.BtnFull.IsEnabled = true;
            this.BtnSelect.IsEnabled = true;
            this.BtnWeb.IsEnabled = true;
            this.BtnZoomIn.IsEnabled = true;
            this.BtnZoomOut.IsEnabled = true;
            this.DeleteFrameBtn.IsEnabled = true;
            this.DrawingSpeedBtn.IsEnabled = true;
            this.PlaySilderBtn.IsEnabled = true;
            this.CirclePlayBtn.IsEnabled = true;
            this.NewFrameBtn.IsEnabled = true;
            this.WriteThroughOnOffBtn.IsEnabled = true;
            this.CopyCurrentAndPaste.IsEnabled = true;
            
            myDrawingControl.IsEnabled = true;
            myDrawingControl.IsWorkEnable = true;
            myDrawingShortcut.IsEnabled = true;
            FrameListView.FrameList.IsEnabled = true;
            
            this.FrameAdd_Record_Btn.IsEnabled = true;
            this.FrameDelete_Record_Btn.IsEnabled = true;
            this.FrameMovePrevious_Record_Btn.IsEnabled = true;
            this.FrameMoveNext_Record_Btn.IsEnabled = true;
            this.FramePaste_Record_Btn.IsEnabled = true;
            this.FrameCopy_Record_Btn.IsEnabled = true;
            this.FrameCut_Record_Btn.IsEnabled = true;
            this.FrameListViewInRecord.IsEnabled=true;
            this.btnPlay.IsEnabled = true;
            this.btnFgRec.IsEnabled = true;
            // Unlike the recorded mode, both delete buttons are forced off here regardless of
            // whether the wav files exist.
            this.btnFgDel.IsEnabled = false;
            this.btnBgRec.IsEnabled = true;
           
        
            this.btnBgDel.IsEnabled = false;
            this.EditingSpeedBtn.IsEnabled = true;
            this.PlayNumericUpDown1.IsEnabled = true;
            this.PlayNumericUpDown2.IsEnabled = true;
            this.myPlayProgressBar.IsEnabled = true;
            if (System.IO.File.Exists(strAbsFgWavFile))
            {
                checkboxFg.IsEnabled = true;
            }
            else
            {
                checkboxFg.IsEnabled = false;
            }
            if (System.IO.File.Exists(strAbsBgWavFile))
            {
                checkboxBg.IsEnabled = true;
            }
            else
            {
                checkboxBg.IsEnabled = false;
            }
            this.btnPlayWhole.IsEnabled = true;
            this.PlayEditingSpeedBtn.IsEnabled = true;
            this.btnIsCircle.IsEnabled = true;
        }

        /// <summary>
        /// Activation always clears Topmost, so the Topmost set when entering full screen lasts
        /// only until the window is next activated.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            this.Topmost = false;
            base.OnActivated(e);
        }

        /// <summary>
        /// Losing focus also clears Topmost and closes DiaryPopup, so the popup does not stay open
        /// while another window is in front.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            this.Topmost = false;
            this.DiaryPopup.IsOpen = false;
            base.OnDeactivated(e);
        }

        /// <summary>
        /// Toggles full screen: entering moves the scroll viewer paintSV out of the layout to
        /// become the whole window content and saves bounds, state, style, resize mode and Topmost;
        /// leaving puts LayoutRoot back and restores those saved values.
        /// </summary>
        private void SwitchFullSreen()
        {
            if (!IsFullSreen)
            {

                // paintSV must be detached from ScroveiwBorder before it can become Content,
                // because a WPF element can have only one logical parent and reassigning it while
                // attached throws.
                this.ScroveiwBorder.Child = null;
                this.Content = paintSV;
                lastRect = new System.Windows.Rect(this.Left, this.Top,
                    this.Width, this.Height);
                LastState = this.WindowState;
                LastStyle = this.WindowStyle;
                LastResizeMode = this.ResizeMode;
                LastTopmost = this.Topmost;

                // The window is sized to the primary screen only, so on a multi-monitor setup full
                // screen always covers the primary display.
                this.Left = 0;
                this.Top = 0;
                this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;

                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.Background = theWoodTexture;
                
                this.Topmost = true;

            }
            else//恢复
            {
                // LayoutRoot replaces paintSV as content first, which frees paintSV so it can be
                // put back as the border's child on the next line.
                this.Content = LayoutRoot;
                ScroveiwBorder.Child = paintSV;
                
                // The window is forced to Normal before the saved rectangle is applied so the
                // bounds take effect, and only then is the saved state applied; a window that was
                // maximized before full screen therefore returns maximized with its old normal
                // bounds.
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
                this.Background = Brushes.White;

                this.Left = lastRect.X;
                this.Top = lastRect.Y;
                this.Width = lastRect.Width;
                this.Height = lastRect.Height;

                this.WindowState = LastState;
                this.WindowStyle = LastStyle;
                this.ResizeMode = LastResizeMode;

                this.Topmost = LastTopmost;
            }
            // The flag flips after either branch, so each call alternates between the two paths.
            IsFullSreen = !IsFullSreen;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Reads the link target from the application settings and opens it through the shell,
            // which launches the default handler such as a browser.
            string prireLin = ConfigurationManager.AppSettings["prireLin"];
            // A missing prireLin setting silently does nothing.
            if (prireLin != null)
            {
                System.Diagnostics.Process.Start(prireLin);
            }
        }
        private void HyperlinkHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help path is the application base directory plus the configured file name; a
            // missing setting concatenates as empty, leaving the directory path, for which
            // File.Exists returns false, so the message and web fallback run.
            string fileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase
                + ConfigurationManager.AppSettings["dratelixHelp"];
            if (File.Exists(fileName))
            {
                System.Diagnostics.Process.Start(fileName);
            }
            else
            {
                System.Windows.MessageBox.Show("帮助文件不在!");
                string prireLin = ConfigurationManager.AppSettings["prireLin"];
                if (prireLin != null)
                {
                    System.Diagnostics.Process.Start(prireLin);
                }
            }
        }
        private void HyperlinkMail_Click(object sender, RoutedEventArgs e)
        {
            // A mailto URI passed to the shell opens the user's default mail client with the
            // address filled in.
            System.Diagnostics.Process.Start("mailto:support@mail.example");

        }

        #region 音频相关

        /// <summary>
        /// Plays the first preset sound when its player has been created; a null player makes the
        /// call do nothing.
        /// </summary>
        private void playSound1()
        {
            if (player1 != null)
            {
                player1.Play();
            }
  
        }

        /// <summary>
        /// Same as playSound1 for the second player.
        /// </summary>
        private void playSound2()
        {
            if (player2 != null)
            {
                player2.Play();
            }
     
        }

        #endregion

        #region 修用户信息

        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccountRevisedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Two-step check: the current user must confirm their password first, and only an OK
            // result opens the dialog that edits that same user's details.
            PasswordInputDialog dialog = new PasswordInputDialog(UsersManager.GetInstance().GetCurrentUser());
            dialog.Owner = this;
            if (dialog.ShowDialog().Value)
            {
                UserInfoRevisedDialog newdialog = new UserInfoRevisedDialog(UsersManager.GetInstance().GetCurrentUser());
                newdialog.Owner = Application.Current.MainWindow;
                newdialog.ShowDialog();
            }
           
        }

        private void BtnAccountManagement_Click(object sender, RoutedEventArgs e)
        {
            // Account management is gated by the admin user's password rather than the current
            // user's.
            PasswordInputDialog dialog = new PasswordInputDialog(UsersManager.GetInstance().GetAdminUser());
            dialog.Owner = this;
            if (dialog.ShowDialog().Value)
            {
                UserManageDialog newdialog = new UserManageDialog();
                newdialog.Owner = Application.Current.MainWindow;
                newdialog.ShowDialog();
            }

        }

        #endregion

        /// <summary>
        /// The three over buttons are made to behave as a radio group by setting IsChecked on all
        /// of them by hand. selectOverlayCount always records the choice, but overlayCount changes
        /// only when it is non-zero; with overlayCount 0, clicking over2 stores 2 in
        /// selectOverlayCount and leaves overlayCount at 0.
        /// </summary>
        private void over1_Click(object sender, RoutedEventArgs e)
        {
            over1.IsChecked = true;
            over2.IsChecked = false;
            over3.IsChecked = false;
            GobalVariable.selectOverlayCount = 1;
            if (GobalVariable.overlayCount != 0)
            {
                GobalVariable.overlayCount = 1;
            }
            // The overlay base image is rebuilt after the counts change so it matches the new
            // selection.
            this.UpdateOverlayWritingImage();
        }

        private void over2_Click(object sender, RoutedEventArgs e)
        {
            over2.IsChecked = true;
            over1.IsChecked = false;
            over3.IsChecked = false;
            GobalVariable.selectOverlayCount = 2;
            if (GobalVariable.overlayCount != 0)
            {
                GobalVariable.overlayCount = 2;
            }
            this.UpdateOverlayWritingImage();
        }

        private void over3_Click(object sender, RoutedEventArgs e)
        {
            over3.IsChecked = true;
            over1.IsChecked = false;
            over2.IsChecked = false;
            GobalVariable.selectOverlayCount = 3;
            if (GobalVariable.overlayCount != 0)
            {
                GobalVariable.overlayCount = 3;
            }
            this.UpdateOverlayWritingImage(); //更改叠加层基础图片序号
        }

        /// <summary>
        /// Selects four as the overlay count and unchecks the other three buttons, with the same
        /// non-zero rule for overlayCount.
        /// </summary>
        private void over4_Click(object sender, RoutedEventArgs e)
        {
            over1.IsChecked = false;
            over3.IsChecked = false;
            over2.IsChecked = false;
            GobalVariable.selectOverlayCount = 4;

            if (GobalVariable.overlayCount != 0)
            {
                GobalVariable.overlayCount = 4;
            }
            this.UpdateOverlayWritingImage();
        }

        private void HotKeyBtn_Click(object sender, RoutedEventArgs e)
        {

            // The hotkey window is shown modally, so the main window waits until it closes.
            HotKeyWindow hotKeyWindow = new HotKeyWindow();
            hotKeyWindow.ShowDialog();
        }

  

        private void lumiSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Fred鲜艳设0，dull暗淡为255
            double fred=(this.lumiSlider.Value / 100) * 255;
            // Maps the slider inversely onto a 0 to 255 threshold: a value of 40 gives fred 102
            // and camLumiTh 153, and 100 gives 0.
            camLumiTh = 255 - fred;
            UpdateVideoBitmap();
        }

        private void sharpSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Maps the slider onto a sharpening factor offset by 42: 0 gives 42, 50 gives 554, and
            // 100 gives 1066; the cast truncates any fraction.
            double sharpFactor = (this.sharpSlider.Value / 100) * 1024 + 42;
            this.camSharpFactor = (int)sharpFactor;
            UpdateVideoBitmap();
        }

  
        private void SelectColorCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 以RGB色彩作为捕捉的图象的背景色，排除背景图
            cameraColor = (Color)ColorConverter.ConvertFromString(e.Parameter.ToString());
            UpdateVideoBitmap();
        }

        /// <summary>
        /// Re-filters only while the video is paused, working from the unfiltered srcBitmap so
        /// repeated slider changes do not compound; while live, the next OnCaptureDone applies the
        /// new settings anyway.
        /// </summary>
        private void UpdateVideoBitmap()
        {
            if (pauseVideo == true)
            {
                currBitmap = PaintTools.GraphicUtils.Stucki(srcBitmap, cameraColor, camLumiTh, camSharpFactor);

                grabImage.Source = currBitmap;
            }
        }
        /// <summary>
        /// Points the camera tab's frame list at the diary being edited and redraws its previews;
        /// with no diary it leaves the list as it is.
        /// </summary>
        public void OnDiaryChangedInVideo()
        {
            if (GobalVariable.EditingDiary != null)
            {
                FrameListViewInCamera.SetDilay(GobalVariable.EditingDiary);
                FrameListViewInCamera.InvalidatePreview();
            }
        }

        private void FrameCut_Video_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }
            if (FrameListViewInCamera.FrameList.SelectedIndex < 0)
            {
                return;
            }

            // CutOneFrame returns the index that should be selected after the cut, and the history
            // entry stores the original index with the cut board content so undo can put the frame
            // back.
            int cutIndex = FrameListViewInCamera.FrameList.SelectedIndex;
            int newIndex = GobalVariable.EditingDiary.CutOneFrame(FrameListViewInCamera.FrameList.SelectedIndex);

            if (cutIndex != -1)
            {
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, cutIndex, GobalVariable.EditingDiary.cutFrameBorad);
            }
            FrameListViewInCamera.FrameList.SelectedIndex = newIndex;
        }

        private void FrameCopy_Video_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }
            // Copies the selected frame to the diary's frame board for a later paste; nothing is
            // added to undo history because the diary itself does not change.
            GobalVariable.EditingDiary.CopyOneFrame(FrameListViewInCamera.FrameList.SelectedIndex);
        }

        private void FramePaste_Video_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                return;
            }
            // Pastes at the selected index and records a paste history entry with that index, then
            // selects that position in the main drawing tab's frame list.
            int insertIndex = FrameListViewInCamera.FrameList.SelectedIndex;
            GobalVariable.EditingDiary.PasteOneFrame(insertIndex);
            GobalVariable.undoredo.SaveNewPasteHistory(GobalVariable.EditingDiary, insertIndex);
            FrameListView.FrameList.SelectedIndex = insertIndex;
        }

        /// <summary>
        /// 增加帧
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoAddFrameBtn_Click(object sender, RoutedEventArgs e)
        {
            // A frame can be added only while the camera is running, because its content comes
            // from the latest filtered capture in currBitmap.
            if (!isCapturing)
            {
                System.Windows.MessageBox.Show("请先打开摄像头!", "彩绘记事本");
                return;
            }
            FrameListViewInCamera.NewFrame();

            // NewFrame is called first, and the frame at the camera list's selected index
            // afterwards is the one that receives the captured picture.
            Management.Diary.OneFrame frame = FrameListViewInCamera.diary.GetOneFrame(FrameListViewInCamera.FrameList.SelectedIndex);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            // The capture is drawn stretched to the diary's own width and height, so camera and
            // diary resolutions do not need to match.
            drawingContext.DrawImage(currBitmap, new System.Windows.Rect(0, 0, GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height));
            drawingContext.Close();
            RenderTargetBitmap bmp = new RenderTargetBitmap(GobalVariable.EditingDiary.width, GobalVariable.EditingDiary.height, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);
            // Converts to Bgra32 and copies the pixels into the frame's paintLayerBmp2 array,
            // which must hold at least height times stride bytes; a 640 by 480 diary gives a
            // stride of 2560 and 1,228,800 bytes.
            WriteableBitmap bitmap = new WriteableBitmap(new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0));
            bitmap.CopyPixels(frame.paintLayerBmp2, bitmap.BackBufferStride, 0); 


            // Rebuilds the thumbnail for the new frame so the list shows the captured image.
            GobalVariable.EditingDiary.UpdatePreview(FrameListViewInCamera.FrameList.SelectedIndex, -1);

        }

        /// <summary>
        /// 删除帧
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoDeleteFrameBtn_Click(object sender, RoutedEventArgs e)
        {
            // Deletes only when the selection lies inside the diary's frame range, records the
            // removal for undo, then clamps the selection. Example: with 5 frames, deleting index
            // 4 leaves 4 items and selects index 3; deleting the only frame leaves 0 items and
            // sets -1, clearing the selection.
            if ((FrameListViewInCamera.FrameList.SelectedIndex >= 0) && (FrameListViewInCamera.diary.Length > FrameListViewInCamera.FrameList.SelectedIndex))
            {
                int selectedIndex = FrameListViewInCamera.FrameList.SelectedIndex;
                FrameListViewInCamera.diary.RemoveFrameAt(FrameListViewInCamera.FrameList.SelectedIndex);
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, selectedIndex, GobalVariable.EditingDiary.cutFrameBorad);
                FrameListViewInCamera.InvalidatePreview();
                selectedIndex = ((selectedIndex > FrameListViewInCamera.FrameList.Items.Count - 1) ? FrameListViewInCamera.FrameList.Items.Count - 1 : selectedIndex);
                FrameListViewInCamera.FrameList.SelectedIndex = selectedIndex;
            }

        }

        #region  Camera
        /// <summary>
        /// One button both starts and stops the camera: a second click while capturing stops it.
        /// Starting hooks the window, checks DirectX, enumerates video inputs, starts the graph on
        /// a device, then marks capturing and arms the first grab.
        /// </summary>
        private void BeginCapture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isCapturing)
                {
                    StopCamera();
                    return;
                }

                InitCamera();
                {
                    if (!DsUtils.IsCorrectDirectXVersion())
                        throw new Exception("您系统中的DirectX版本太低!");

                    if (!DsDev.GetDevicesOfCat(FilterCategory.VideoInputDevice, out capDevices))
                        throw new Exception("没有检测到摄像头!");

                    DsDevice dev = null;

                    // Either branch takes the first enumerated device, so with several cameras the
                    // first one listed is always used.
                    if (capDevices.Count == 1)
                    {
                        dev = capDevices[0] as DsDevice;
                    }
                    else
                    {
                        dev = capDevices[0] as DsDevice;
                    }
                    if (dev == null)
                    {
                        throw new Exception("启动摄像头失败!");
                    }
                    if (!StartupVideo(dev.Mon))
                        throw new Exception("启动摄像头失败!");
                }
                isCapturing = true;
                GrabOnce();
            }
            catch (Exception ex)
            {
                // Any failure during startup runs StopCamera, which releases whatever part of the
                // graph was built and removes the hook added by InitCamera, before showing the
                // message.
                StopCamera();
                System.Windows.MessageBox.Show(ex.Message, "出错啦~", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        /// <summary>
        /// Arms a single-frame grab. The buffer is sized from the capture format plus a 64000-byte
        /// margin, so 640 by 480 at 24 bits gives 921,600 plus 64000, or 985,600 bytes; a size
        /// outside 1000 to 16,000,000 returns without arming anything.
        /// </summary>
        private void GrabOnce()
        {
            if (savedArray == null)
            {
                int size = videoInfoHeader.BmiHeader.ImageSize;
                if (size < 1000 || size > 16000000)
                    return;
                savedArray = new byte[size + 64000];
            }
            // captured is cleared before the callback is set, so the first buffer delivered after
            // arming is accepted; the argument 1 selects BufferCB rather than SampleCB.
            captured = false;
            sampGrabber.SetCallback(this, 1);
        }

        /// <summary>
        /// Toggles pause while capturing. Pausing stops OnCaptureDone from re-arming, so resuming
        /// must call GrabOnce to restart the loop; when not capturing, the button is simply
        /// unchecked.
        /// </summary>
        private void StopCapture_Click(object sender, RoutedEventArgs e)
        {
            if (isCapturing == true)
            {
                if (pauseVideo == false)
                {
                    pauseVideo = true;
                }
                else if (pauseVideo == true)
                {
                    pauseVideo = false;
                    GrabOnce();
                }
            }
            else
            {
                StopCapture.IsChecked = false;
            }
        }

        /// <summary>
        /// Resets both camera buttons, clears the preview, releases the DirectShow objects and
        /// removes the message hook; RemoveHook relies on hwndSource and wndHook having been set by
        /// InitCamera.
        /// </summary>
        private void StopCamera()
        {
            isCapturing = false;
            BeginCapture.IsChecked = false;
            StopCapture.IsChecked = false;
            grabImage.Source = null;
            CloseInterfaces();
            hwndSource.RemoveHook(wndHook);
            isCapturing = false;
        }

        #region 摄像采集
        /// <summary>
        /// Attaches WndProc to the window's Win32 message loop so graph notifications posted to the
        /// window handle reach managed code; each call adds a new hook, and StopCamera removes the
        /// one stored in wndHook.
        /// </summary>
        void InitCamera()
        {
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            wndHook = new HwndSourceHook(WndProc);
            hwndSource.AddHook(wndHook);

        }

        /// <summary>
        /// Handles only the graph notification message, marking it handled only when the event
        /// interface exists; all other messages pass on unhandled.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GRAPHNOTIFY)
            {
                if (mediaEvt != null)
                {
                    OnGraphNotify();
                    handled = true;
                }
                return IntPtr.Zero;
            }

            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Drains the graph event queue: GetEvent with a zero timeout fails as soon as the queue is
        /// empty, ending the loop, and each retrieved event has its parameters freed as the
        /// DirectShow API requires.
        /// </summary>
        void OnGraphNotify()
        {
            DsEvCode code;
            int p1, p2;
            int hr = 0;

            do
            {
                hr = mediaEvt.GetEvent(out code, out p1, out p2, 0);
                if (hr >= 0)
                    hr = mediaEvt.FreeEventParams(code, p1, p2);
            } while (hr == 0);
        }

        /// <summary>
        /// 暂时不用此方法，直接用下面BufferCB方法取RGB的int数组存入bitmap到Image控件
        /// </summary>
        /// <param name="SampleTime"></param>
        /// <param name="pSample"></param>
        /// <returns></returns>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            System.Diagnostics.Trace.WriteLine("!!CB: ISampleGrabberCB.SampleCB");
            return 0;
        }
      
        /// <summary>
        /// Runs on the DirectShow streaming thread. The captured flag lets only one buffer through
        /// per arming, and the copy happens only when the pointer is non-null and the length is
        /// over 1000 and fits savedArray.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            if (captured || savedArray == null)
            {
                System.Diagnostics.Trace.WriteLine("!!CB: ISampleGrabberCB.BufferCB");
                return 0;
            }
            captured = true;
            bufferedSize = BufferLen;
            System.Diagnostics.Trace.WriteLine("!!CB: ISampleGrabberCB.BufferCB  !GRAB! size = " + BufferLen.ToString());
            if (pBuffer != IntPtr.Zero && BufferLen > 1000 && BufferLen <= savedArray.Length)
                Marshal.Copy(pBuffer, savedArray, 0, BufferLen);
            else
                System.Diagnostics.Trace.WriteLine("    !!!GRAB! failed ");
            // WPF objects can only be touched on their own thread, so the bitmap work is posted to
            // the dispatcher; it is posted even when the copy failed.
            Dispatcher.BeginInvoke(new CaptureDone(OnCaptureDone));
            return 0;
        }

  

        /// <summary>
        /// Tears the graph down in order: stop it, detach notifications, hide and unparent the
        /// video window, release the COM objects and dispose the device list. Any exception is
        /// swallowed, so StopCamera always runs to its end.
        /// </summary>
        private void CloseInterfaces()
        {
            try
            {
                if (mediaCtrl != null)
                {
                    mediaCtrl.Stop();
                    mediaCtrl = null;
                }

                if (mediaEvt != null)
                {
                    mediaEvt.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero);
                    mediaEvt = null;
                }

                if (videoWin != null)
                {
                    videoWin.put_Visible(DsHlp.OAFALSE);
                    videoWin.put_Owner(IntPtr.Zero);
                    videoWin = null;
                }

                baseGrabFlt = null;

                // Release DirectShow interfaces
                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber);
                }
                sampGrabber = null;

                if (capGraph != null)
                {
                    Marshal.ReleaseComObject(capGraph);
                }
                capGraph = null;

                if (graphBuilder != null)
                {
                    Marshal.ReleaseComObject(graphBuilder);
                }
                graphBuilder = null;

                if (capFilter != null)
                {
                    Marshal.ReleaseComObject(capFilter);
                }
                capFilter = null;


                // Release all devices
                if (capDevices != null)
                {
                    foreach (DsDevice device in capDevices)
                    {
                        device.Dispose();
                    }

                    capDevices = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread after a grab. It disarms the callback, turns the saved 24-bit
        /// buffer into a WPF bitmap, filters it into the preview, and re-arms unless paused, which
        /// makes the continuous live loop.
        /// </summary>
        private void OnCaptureDone()
        {
            System.Diagnostics.Trace.WriteLine("!!DLG: OnCaptureDone");
            try
            {
                if (sampGrabber == null)
                {
                    return;
                }

                sampGrabber.SetCallback(null, 0);///不执行回调
                //// Find out the size of the saved bitmap
                int w = videoInfoHeader.BmiHeader.Width;
                int h = videoInfoHeader.BmiHeader.Height;
                // Width must be a multiple of 4 so a row of w*3 bytes has no padding; 640 gives a
                // stride of 1920. Out-of-range sizes return without calling GrabOnce, so the live
                // loop does not continue.
                if (((w & 3) != 0) || (w < 32) || (w > 4096) || (h < 32) || (h > 4096))
                    return;
                Int32 stride = w * 3;

                /// Create a GDI+ Bitmap using this information
                GCHandle handle = GCHandle.Alloc(savedArray, GCHandleType.Pinned);
                int scan0 = (int)handle.AddrOfPinnedObject();

                // The buffer holds a bottom-up DIB, so starting at the last row with a negative
                // stride makes the bitmap read upright.
                scan0 += (h - 1) * stride;
                System.Drawing.Bitmap img = new System.Drawing.Bitmap(w, h, -stride,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb, (IntPtr)scan0);

                // Clearing savedArray makes the next GrabOnce allocate a fresh buffer from the
                // current format size.
                savedArray = null;
                // Convert the Bitmap to a BitmapSource
                BitmapSource src;
                IntPtr hBitmap = img.GetHbitmap();
                // The array stays pinned until GetHbitmap has copied the pixels img points at.
                handle.Free();
                src = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                      hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                // GetHbitmap allocates a GDI handle that must be released with DeleteObject once
                // the BitmapSource has been created from it.
                DeleteObject(hBitmap);
                
                // srcBitmap keeps the unfiltered frame so UpdateVideoBitmap can re-filter it while
                // paused, and currBitmap holds the filtered result shown and used for new frames.
                srcBitmap = new System.Windows.Media.Imaging.WriteableBitmap(new System.Windows.Media.Imaging.FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0));
                currBitmap = PaintTools.GraphicUtils.Stucki(srcBitmap, cameraColor, camLumiTh, camSharpFactor);
                grabImage.Source = currBitmap;
                if (!pauseVideo)
                {
                    GrabOnce();
                }


            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not grab picture\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs the setup steps in order, stopping at the first one that returns false, then starts
        /// the graph; a negative HRESULT from Run is turned into an exception and reported here as
        /// false.
        /// </summary>
        bool StartupVideo(UCOMIMoniker mon)
        {
            try
            {
                if (!CreateCaptureDevice(mon))
                    return false;
                if (!GetInterfaces())
                    return false;
                if (!SetupGraph())
                    return false;
                if (!SetupVideoWindow())
                    return false;

                int hr = mediaCtrl.Run();
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);
                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not start video stream\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Parents the renderer's window to the WPF window as a child, shows it, and registers the
        /// window handle for graph events so WM_GRAPHNOTIFY reaches WndProc; any failing HRESULT
        /// aborts with false.
        /// </summary>
        bool SetupVideoWindow()
        {
            try
            {
                int hr = videoWin.put_Owner(hwndSource.Handle);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = videoWin.put_WindowStyle(WS_CHILD | WS_CLIPCHILDREN); // WS_CHILD | WS_CLIPCHILDREN
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                ResizeVideoWindow();

                hr = videoWin.put_Visible(DsHlp.OATRUE);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = mediaEvt.SetNotifyWindow(hwndSource.Handle, WM_GRAPHNOTIFY, IntPtr.Zero);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not setup video window\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// The renderer window is set to zero size, so the visible preview comes only from
        /// grabImage filled by OnCaptureDone.
        /// </summary>
        void ResizeVideoWindow()
        {
            if (videoWin != null)
                videoWin.SetWindowPosition(0, 0,0,0);
        }


        #endregion

        #endregion

    }
}
