/*
 * Keyboard shortcuts for the paint, video and record tabs of the main window, plus the window's
 * construction and load-time setup. Each tab routine reads the Ctrl, Shift and Alt state from the
 * static Keyboard class and switches on the pressed key. It checks that the matching button or
 * panel is enabled, usually clears the paint control's render canvas, and then calls the same
 * handler a button click would use. When it sets e.Handled, the key is not routed any further. The
 * constructor wires the event handlers, defaults, a collection timer and the preview key hooks on
 * the window, and MainWindow_Loaded finishes the setup that needs the loaded visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using static DiaryNameSpace.ViewControl;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Ink;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Media;
using DShowNET;
using System.Reflection;
using ZendeRex;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, DShowNET.ISampleGrabberCB
    {
        #region 激活移动窗口最大化判空条件
        /// <summary>
        /// Starts at -1, so it cannot match a real zero-based index until something assigns it.
        /// </summary>
        int lastIndex = -1;
        #endregion

        #region ShortcutKey deal

        /// <summary>
        /// Paint-tab shortcut dispatcher. Modifiers are sampled from the live keyboard state rather
        /// than from e, so a modifier counts only while it is physically held. Keys that reach no
        /// branch below, or whose guard fails, leave e.Handled false and keep routing normally.
        /// </summary>
        private void ProcessKeyDownInPaintTab(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool bCtrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool bShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool bAlt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            switch (e.Key)
            {
                case Key.C:
                    // Ctrl+C copies only while the drawing shortcut panel is enabled. Without Ctrl
                    // the key falls through unhandled.
                    if (bCtrl && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        CommandCopy_Executed(sender, null);
                    }
                    break;

                case Key.V:
                    if (bCtrl && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // Unlike copy and cut, paste is passed no sender.
                        CommandPaste_Executed(null, null);
                    }
                    break;

                case Key.X:
                    {
                        // Ctrl+X cuts. A bare X with the panel enabled switches layers instead.
                        if (bCtrl && myDrawingShortcut.IsEnabled)
                        {
                            e.Handled = true;
                            CommandCut_Executed(sender, null);
                        }
                        else if (myDrawingShortcut.IsEnabled)
                        {
                            // Key_X
                            e.Handled = true;
                            myDrawingShortcut_LayersSwitched(null, null);
                        }
                    }
                    break;

                case Key.Delete:
                    // Delete reuses the cut handler, so removing a selection goes through the same
                    // path as Ctrl+X.
                    if (myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        CommandCut_Executed(sender, null);
                    }
                    break;

                case Key.A:
                    if (bCtrl && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // The rope tool is selected first because SelectAll is called on whatever
                        // paintCtrl.CurrentTool is after that call. Swapping the two lines would
                        // run SelectAll on the previous tool.
                        OnRope1BtnClick();
                        this.paintCtrl.CurrentTool.SelectAll();
                    }
                    break;

                case Key.O:
                    // checkNotPlaying shows its message box as a side effect. Because of
                    // short-circuiting, it is only evaluated when Ctrl is held.
                    if (bCtrl && checkNotPlaying())
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnFileOpenBtnClick();
                    }
                    break;

                case Key.N:
                    if (bCtrl && checkNotPlaying())
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnFileNewBtnClick();
                    }
                    break;

                case Key.S:
                    // Ctrl+Shift+S saves under a new name and Ctrl+S saves in place. If
                    // Ctrl+Shift+S is blocked by playback or a disabled panel, the else branch is
                    // not tried, so it never falls back to a plain save.
                    if (bCtrl && bShift)
                    {
                        if (checkNotPlaying() && myDrawingShortcut.IsEnabled)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            OnFileSaveAsBtnClick();
                            // A full collection is forced right after saving, the same step the
                            // periodic gcTimer performs.
                            System.GC.Collect();
                        }
                    }
                    else if (bCtrl && checkNotPlaying() && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnFileSaveBtnClick();
                        System.GC.Collect();
                    }
                    break;

                case Key.P:
                    if (bCtrl && BtnPrint.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnPrint_Click(null, null);
                    }
                    break;

                case Key.Space:
                    {
                        // isSelecting keeps auto-repeated Space key-downs from re-entering. While
                        // it stays true, further Space presses are ignored. The current tool is
                        // stored in selectedTool before switching, so it can be restored later.
                        if (BtnSelect.IsEnabled && !isSelecting)
                        {
                            e.Handled = true;
                            isSelecting = true;
                            paintCtrl.RenderCanvas.Clear();
                            selectedTool = paintCtrl.CurrentTool;
                            BtnSelect_Click(null, null);
                        }
                    }
                    break;

                case Key.Z:
                    if (bCtrl && BtnBack.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnBack_Click(sender, null);
                    }
                    break;

                case Key.Y:
                    if (bCtrl && BtnForward.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnForward_Click(sender, null);
                    }
                    break;

                case Key.B:

                    {
                        // B cycles through four pens. formerPen holds the pen to pick next. With
                        // the initial value 2, presses select pen 2, 3, 4, 1, 2, and so on. Any
                        // value other than 1, 2 or 3 selects pen 4 and resets the cycle to 1.
                        if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            {
                                if (formerPen == 1)
                                {
                                    OnPen1BtnClick();
                                    formerPen = 2;
                                }
                                else if (formerPen == 2)
                                {
                                    OnPen2BtnClick();
                                    formerPen = 3;
                                }
                                else if (formerPen == 3)
                                {
                                    OnPen3BtnClick();
                                    formerPen = 4;
                                }
                                else
                                {
                                    OnPen4BtnClick();
                                    formerPen = 1;
                                }
                            }
                        }
                    }
                    break;

                case Key.U:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        // U opens the first settings panel under the same drawing-control guards
                        // as the tool keys.
                        OnSetting1BtnClick();
                    }
                    break;

                case Key.Oem6:
                    if (myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // Steps the stroke thickness up by one. From 99 it becomes 100, and at
                        // exactly 100 it stays at 100. The shortcut panel is then notified with
                        // the property name, so its display follows the new value.
                        dsc.StrokeThiness = dsc.StrokeThiness != 100 ? ++dsc.StrokeThiness : 100;
                        this.DrawingShortcut_SelectedStrokeChanged(null,
                            new MyEventArgs(null, "StrokeThiness", null));
                    }
                    break;

                case Key.D0:
                    // Ctrl+Alt+0 on either the main row or the numeric keypad resets the zoom.
                    if (bCtrl && bAlt)
                    {
                        e.Handled = true;
                        BtnZoomReset();
                    }
                    break;

                case Key.NumPad0:
                    if (bCtrl && bAlt)
                    {
                        e.Handled = true;
                        BtnZoomReset();
                    }
                    break;

                case Key.Oem4:
                    if (myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // The mirror of the thickness increase: from 1 it goes to 0, and at
                        // exactly 0 it stays at 0.
                        dsc.StrokeThiness = dsc.StrokeThiness != 0 ? --dsc.StrokeThiness : 0;
                        this.DrawingShortcut_SelectedStrokeChanged(null,
                            new MyEventArgs(null, "StrokeThiness", null));
                    }
                    break;

                case Key.OemPlus:
                    // Ctrl+Plus zooms in. If Ctrl is held but zoom-in is disabled, the else branch
                    // still runs, so the key changes the stroke flow instead.
                    if (bCtrl && BtnZoomIn.IsEnabled)
                    {
                        e.Handled = true;
                        BtnZoomIn_Click(null, null);
                    }
                    else if (myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // Flow is stepped by one and held at 100 from below, the same way as
                        // thickness.
                        dsc.StrokeFlow = dsc.StrokeFlow != 100 ? ++dsc.StrokeFlow : 100;
                        this.DrawingShortcut_SelectedStrokeChanged(null, new MyEventArgs(null, "StrokeFlow", null));
                    }
                    break;

                case Key.OemMinus:
                    if (bCtrl && BtnZoomOut.IsEnabled)
                    {
                        e.Handled = true;
                        BtnZoomOut_Click(null, null);
                    }
                    else if (myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        // Decreasing flow stops at 0. As with Ctrl+Plus, a disabled zoom-out with
                        // Ctrl held falls through to this flow change.
                        dsc.StrokeFlow = dsc.StrokeFlow != 0 ? --dsc.StrokeFlow : 0;
                        this.DrawingShortcut_SelectedStrokeChanged(null,
                            new MyEventArgs(null, "StrokeFlow", null));
                    }
                    break;

                case Key.F:
                    {
                        // F is always consumed and toggles full screen, with no enabled check and
                        // no modifier test.
                        e.Handled = true;
                        SwitchFullSreen();
                    }
                    break;

                case Key.Next:          //Page_Down
                    if (this.FrameListView.IsEnabled)
                    {
                        // Page Down moves to the next frame. On the last frame it appends a new
                        // frame instead, so holding the key keeps growing the list.
                        if (!FrameListView.isEnd)
                        {
                            e.Handled = true;
                            FrameListView.setNextFrame();
                        }
                        else
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            NewFrameBtn_Click(sender, null);
                        }
                    }
                    break;

                case Key.Prior:         //Page_Up
                    if (this.FrameListView.IsEnabled)
                    {
                        // Page Up, Home and End only navigate. They neither clear the canvas nor
                        // create frames.
                        FrameListView.setPrevFrame();
                        e.Handled = true;
                    }
                    break;

                case Key.Home:
                    if (this.FrameListView.IsEnabled)
                    {
                        FrameListView.setFrameHome();
                        e.Handled = true;
                    }
                    break;

                case Key.End:
                    if (this.FrameListView.IsEnabled)
                    {
                        FrameListView.setFrameEnd();
                        e.Handled = true;
                    }
                    break;

                case Key.Insert:
                    // Insert adds a frame at any position, guarded only by the new-frame button's
                    // enabled state.
                    if (this.NewFrameBtn.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        NewFrameBtn_Click(sender, null);
                    }
                    break;

                case Key.D1:
                    // Number keys 1 to 8 select tools directly but never set e.Handled, so the key
                    // also continues its normal routing. They also leave formerPen, formerRope and
                    // formerEraser unchanged, so the B, M and E cycles carry on from where they
                    // were.
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnPen1BtnClick();
                    }
                    break;

                case Key.D2:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnPen2BtnClick();
                    }
                    break;

                case Key.D3:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnPen3BtnClick();
                    }
                    break;

                case Key.D4:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnPen4BtnClick();
                    }
                    break;

                case Key.D5:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnRope1BtnClick();
                    }
                    break;

                case Key.D6:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnRope2BtnClick();
                    }
                    break;

                case Key.D7:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnEraser1BtnClick();
                    }
                    break;

                case Key.D8:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        OnEraser2BtnClick();
                    }
                    break;

                case Key.Enter:

                    // Ctrl+Enter starts preview playback of the paint frames.
                    if (bCtrl && PlaySilderBtn.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        PlaySilderBtn_Click(null, null);
                    }

                    break;

                case Key.T:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        // T and G select the text tool and the paint bucket, under the same
                        // drawing-control guards as the other tool keys.
                        OnTextBtnClick();
                    }
                    break;

                case Key.G:
                    if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnPaintBucketBtnClick();
                    }
                    break;

                case Key.I:
                    {
                        if (bCtrl && myDrawingControl.IsEnabled)
                        {
                            if (myDrawingControl.IsWorkEnable)
                            {
                                e.Handled = true;
                                paintCtrl.RenderCanvas.Clear();
                                OnSetting2BtnClick();
                            }
                        }
                        else if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            OnColorPickerBtnClick();
                        }
                    }
                    break;

                case Key.M:
                    {
                        if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();

                            {
                                // M toggles between the two rope tools. Since formerRope starts at
                                // 2, the first press selects rope 2, then rope 1, and so on.
                                if (formerRope == 1)
                                {
                                    OnRope1BtnClick();
                                    formerRope = 2;
                                }
                                else
                                {
                                    OnRope2BtnClick();
                                    formerRope = 1;
                                }
                            }

                        }
                    }
                    break;

                case Key.E:
                    {
                        if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();

                            {
                                // E toggles between the two erasers, starting with eraser 1
                                // because formerEraser starts at 1.
                                if (formerEraser == 1)
                                {
                                    OnEraser1BtnClick();
                                    formerEraser = 2;
                                }
                                else
                                {
                                    OnEraser2BtnClick();
                                    formerEraser = 1;
                                }
                            }
                        }
                        break;
                    }

                case Key.D:
                    {
                        // D only clears the render canvas and consumes the key, under the
                        // drawing-control guards.
                        if (myDrawingControl.IsEnabled && myDrawingControl.IsWorkEnable)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                        }
                        break;
                    }

                // Arrow keys are listed so they exit the switch explicitly without being handled,
                // leaving them to their normal routing.
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    break;

                // These keys take no action here and are not marked handled.
                case Key.Select:
                case Key.Print:
                case Key.Execute:
                case Key.Snapshot:
                case Key.Help:
                case Key.D9:
                case Key.H:
                case Key.J:
                case Key.K:
                case Key.L:
                case Key.Q:
                case Key.R:
                case Key.W:
                case Key.Pause:
                case Key.Capital:
                case Key.KanaMode:
                case Key.JunjaMode:
                case Key.FinalMode:
                case Key.HanjaMode:
                case Key.Escape:
                case Key.ImeConvert:
                case Key.ImeNonConvert:
                case Key.ImeAccept:
                case Key.ImeModeChange:
                case Key.LWin:
                case Key.RWin:
                case Key.Apps:
                case Key.Sleep:
                case Key.OemComma:
                case Key.Oem5:
                    break;
            }
        }

        /// <summary>
        /// Returns true when the paint preview player is idle. When it is playing, it tells the
        /// user that no other operation is possible during preview, and returns false, so callers
        /// abort their shortcut.
        /// </summary>
        private bool checkNotPlaying()
        {
            bool isPlaying = this.playerForPaint.IsPlaying();
            if (isPlaying)
            {
                System.Windows.MessageBox.Show("对不起\n正在预览播放,无法进行其他操作!");
            }
            return !isPlaying;
        }

        /// <summary>
        /// Video-tab dispatcher. Copy, paste and cut act on whole frames of the camera frame list
        /// and need no Ctrl key. A bare C, V or X is enough while the list is enabled.
        /// </summary>
        private void ProcessKeyDownInVideoTab(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool bCtrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool bShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool bAlt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            switch (e.Key)
            {
                case Key.C:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FrameCopy_Video_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.V:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FramePaste_Video_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.X:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FrameCut_Video_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.Z:
                    // Undo and redo share the same buttons and handlers as the paint tab.
                    if (bCtrl && BtnBack.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnBack_Click(sender, null);
                    }
                    break;

                case Key.Y:
                    if (bCtrl && BtnForward.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnForward_Click(sender, null);
                    }
                    break;

                case Key.Delete:
                    // Delete removes a video frame but does not set e.Handled, so the key keeps
                    // routing after the deletion.
                    if (BtnVDelete.IsEnabled)
                    {
                        paintCtrl.RenderCanvas.Clear();
                        VideoDeleteFrameBtn_Click(sender, null);
                    }
                    break;

                case Key.S:
                    // Saving is gated on the drawing shortcut panel's enabled state even on this
                    // tab, and follows the same save-as versus save rules as the paint tab.
                    if (bCtrl && bShift)
                    {
                        if (checkNotPlaying() && myDrawingShortcut.IsEnabled)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            OnFileSaveAsBtnClick();
                            bShift = false;
                            System.GC.Collect();
                        }
                    }
                    else if (bCtrl && checkNotPlaying() && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnFileSaveBtnClick();
                        System.GC.Collect();
                    }
                    break;

                case Key.Next:
                    // Page Down here only checks isEnd, not IsEnabled, and on the last frame it
                    // does nothing rather than append a frame.
                    if (!FrameListViewInCamera.isEnd)
                    {
                        FrameListViewInCamera.setNextFrame();
                        e.Handled = true;
                    }
                    break;

                case Key.Prior:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FrameListViewInCamera.setPrevFrame();
                        e.Handled = true;
                    }
                    break;

                case Key.Home:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FrameListViewInCamera.setFrameHome();
                        e.Handled = true;
                    }
                    break;

                case Key.End:
                    if (FrameListViewInCamera.IsEnabled)
                    {
                        FrameListViewInCamera.setFrameEnd();
                        e.Handled = true;
                    }
                    break;

                // T, U and W are explicitly ignored on this tab.
                case Key.T:
                case Key.U:
                case Key.W:
                    break;
            }
        }

        /// <summary>
        /// Record-tab dispatcher. Unlike the video tab, each frame command is gated on its own
        /// button's enabled state instead of the list's.
        /// </summary>
        private void ProcessKeyDownInRecordTab(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool bCtrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool bShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool bAlt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            switch (e.Key)
            {
                case Key.C:
                    if (FrameCopy_Record_Btn.IsEnabled)
                    {
                        FrameCopy_Record_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.V:
                    if (FramePaste_Record_Btn.IsEnabled)
                    {
                        FramePaste_Record_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.X:
                    if (FrameCut_Record_Btn.IsEnabled)
                    {
                        FrameCut_Record_Btn_Click(sender, null);
                        e.Handled = true;
                    }
                    break;

                case Key.Z:
                    if (bCtrl && BtnBack.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnBack_Click(sender, null);
                    }
                    break;

                case Key.Y:
                    if (bCtrl && BtnForward.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        BtnForward_Click(sender, null);
                    }
                    break;

                case Key.Delete:
                    // As on the video tab, Delete runs the handler without marking the key
                    // handled.
                    if (FrameDelete_Record_Btn.IsEnabled)
                    {
                        FrameDelete_Record_Btn_Click(sender, null);
                    }
                    break;

                case Key.S:
                    if (bCtrl && bShift)
                    {
                        if (checkNotPlaying() && myDrawingShortcut.IsEnabled)
                        {
                            e.Handled = true;
                            paintCtrl.RenderCanvas.Clear();
                            OnFileSaveAsBtnClick();
                            bShift = false;
                            System.GC.Collect();
                        }
                    }
                    else if (bCtrl && checkNotPlaying() && myDrawingShortcut.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        OnFileSaveBtnClick();
                        System.GC.Collect();
                    }
                    break;

                case Key.Enter:
                    // Ctrl+Enter plays the whole recording, guarded by its own play button.
                    if (bCtrl && btnPlayWhole.IsEnabled)
                    {
                        e.Handled = true;
                        paintCtrl.RenderCanvas.Clear();
                        btnPlayWhole_Click(null, null);
                    }
                    break;

                case Key.Next:
                    // Like the video tab, Page Down checks only isEnd and never creates a frame.
                    if (!FrameListViewInRecord.isEnd)
                    {
                        FrameListViewInRecord.setNextFrame();
                        e.Handled = true;
                    }
                    break;

                case Key.Prior:
                    if (FrameListViewInRecord.IsEnabled)
                    {
                        FrameListViewInRecord.setPrevFrame();
                        e.Handled = true;
                    }
                    break;

                case Key.Home:
                    if (FrameListViewInRecord.IsEnabled)
                    {
                        FrameListViewInRecord.setFrameHome();
                        e.Handled = true;
                    }
                    break;

                case Key.End:
                    if (FrameListViewInRecord.IsEnabled)
                    {
                        FrameListViewInRecord.setFrameEnd();
                        e.Handled = true;
                    }
                    break;

                case Key.T:
                case Key.U:
                case Key.W:
                    break;
            }
        }

        #endregion ShortcutKey deal

        /// <summary>
        /// Created here and created again in the constructor, so a fresh instance exists once
        /// construction finishes.
        /// </summary>
        private DSoundRecord.AudioFrame _audioFrame = new DSoundRecord.AudioFrame();

        /// <summary>
        /// Working WAV file names. They are relative, so they resolve against the process's current
        /// directory, not the startup path used for the button sounds.
        /// </summary>
        private string strBgWavFile = "BgAudio.wav";
        private string strFgWavFile = "FgAudio.wav";
        private string strTemWavFile = "TemAudio.wav";
        private string strMergedFile = "MergedFile.wav";

        /// <summary>
        /// Two independent slider players: one previews paint frames and is the one checkNotPlaying
        /// asks about, the other serves the record tab.
        /// </summary>
        private ZendeRex.CSilderPlayer playerForPaint = new ZendeRex.CSilderPlayer();
        private ZendeRex.CSilderPlayer playerForRecord = new ZendeRex.CSilderPlayer();

        /// <summary>
        /// Fires every 10 seconds once started in the constructor and forces a full garbage
        /// collection on each tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer gcTimer = new System.Windows.Threading.DispatcherTimer();

        //音效测试
        private SoundPlayer player1 = new SoundPlayer();

        /// <summary>
        /// Both button-sound players become null together if either fails to load, so any use must
        /// check for null.
        /// </summary>
        private SoundPlayer player2 = new SoundPlayer();

        /// <summary>
        /// Next-choice counters for the M, B and E cycles in the paint shortcuts. Their starting
        /// values decide which tool the first press picks.
        /// </summary>
        private int formerRope = 2;
        private int formerPen = 2;
        private int formerEraser = 1;
        /// <summary>
        /// Camera defaults: opaque black (ARGB 255, 0, 0, 0), 128.0, 10 and captured starting as
        /// true.
        /// </summary>
        private System.Windows.Media.Color cameraColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
        private double camLumiTh = 128.0;
        private int camSharpFactor = 10;
        private bool captured = true;
        /// <summary>
        /// Frame image size in pixels, 326 by 246, with a margin of 2.
        /// </summary>
        private int ImgWid = 326;
        private int ImgHei = 246;
        private int margin = 2;
        /// <summary>
        /// -1 until a frame list index is assigned.
        /// </summary>
        private int indexOfFramelist = -1;
        private MainWindow.SliderPlayerRelationShip PlayerRelationShip = MainWindow.SliderPlayerRelationShip.NoRelationShip;

        /// <summary>
        /// Construction order matters. The static DatePicker callback is set before
        /// InitializeComponent, so any date picker built from XAML already has its diary intro
        /// source. Everything after InitializeComponent refers to named elements and so must follow
        /// it.
        /// </summary>
        public MainWindow()
        {
            //音效测试
            player1.SoundLocation = System.Windows.Forms.Application.StartupPath + "\\music\\Button1.wav";
            // Sounds load from a music folder under the application startup path. If either load
            // throws, both players are dropped and construction continues without sounds.
            player2.SoundLocation = System.Windows.Forms.Application.StartupPath + "\\music\\Button2.wav";
            try
            {
                player1.Load();
                player2.Load();
            }
            catch
            {
                player1 = null;
                player2 = null;
            }

            DatePicker.GetDiaryIntroList = new DatePicker.getDiaryIntroListDelegate(DiaryDisplayHelper.getDyaryIntroList);
            InitializeComponent();
            try
            {
                // Any exception in this block is shown in a message box with its full text. The
                // window is still constructed, but every setup step after the failing line is
                // skipped.
                GobalVariable.owner = this;
                // Records the initially selected tab.
                currentTabIndex = theTabControl.SelectedIndex;
                // Insert code required on object creation below this point.
                this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

                // Frame selection in the paint and record lists is reported back to this window.
                // The camera list is not subscribed here.
                FrameListView.FrameSelectionChangedHandler += new FrameSelectionChangedDelegate(FrameSelectionChanged);
                FrameListViewInRecord.FrameSelectionChangedHandler += new FrameSelectionChangedDelegate(FrameListViewInRecord_SelectionChanged);

                OnDiaryChanged();

                playerForPaint.evtStop += new System.EventHandler(this.playerForPaint_evtStop);
                playerForPaint.evtError += new System.EventHandler(this.playerForPaint_evtError);
                // The paint preview player gets 1, the current image control of PainterCanvas and
                // txtSelectIndex, and reports stop and error back to this window.
                playerForPaint.SetPlayParameters(1, PainterCanvas.currImageCtrl, txtSelectIndex);

                playerForRecord.evtStop += new System.EventHandler(this.playerForRecord_evtStop);

                _audioFrame = new DSoundRecord.AudioFrame();

                lbelVersion.Text = string.Format("版本：{0}", AssemblyInfoOpt.AssemblyVersion);
                lbelCompany.Text = AssemblyInfoOpt.AssemblyCompany;
                lbelCopyright.Text = AssemblyInfoOpt.AssemblyCopyright;

                // Default UI state: first option checked, first shortcut panel radio selected,
                // both speed buttons refreshed, and black for the palette and text color with font
                // size 12.
                this.over1.IsChecked = true;
                this.myDrawingShortcut.RadioButtonPanel1.IsChecked = true;
                updateSpeedButton(this.DrawingSpeedBtn);
                updateSpeedButton(this.EditingSpeedBtn);

                //调色板。
                this.myDrawingControl.SetSelectedColor(Colors.Black);
                this.myDrawingShortcut.SelectedFontSize = 12;
                this.myDrawingShortcut.SelectFontColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);

                // Passing true registers the handlers for events already marked handled, so
                // right-button and stylus releases on the classify list still arrive even if its
                // items consume them.
                this.ListBoxClassify.AddHandler(ListBox.MouseRightButtonUpEvent,
                    new MouseButtonEventHandler(ListBoxClassify_MouseRightButtonUp), true);
                this.ListBoxClassify.AddHandler(ListBox.StylusButtonUpEvent,
                    new StylusButtonEventHandler(ListBoxClassify_StylusButtonUp), true);

                // The timer is started here, so periodic collections begin before the window is
                // loaded.
                gcTimer.Tick += new EventHandler(gcTimer_Tick);
                gcTimer.Interval = TimeSpan.FromSeconds(10);
                gcTimer.Start();


                this.Focusable = true;
                // Preview (tunneling) events let the window see keys before the focused child
                // control does, so shortcuts work wherever focus is.
                this.PreviewKeyDown += new KeyEventHandler(MainWindow_KeyDown);
                this.PreviewKeyUp += new KeyEventHandler(MainWindow_KeyUp);

                // Sets the account buttons from the currently signed-in user.
                this.UserInitialize();

                // The shortcut panel's two image panels are handed to the paint control as its
                // preview targets.
                paintCtrl.SetPreviewImage(myDrawingShortcut.ImagePanel1, myDrawingShortcut.ImagePanel2);

                // The video tab, record tab and quit button are taken out of Tab navigation.
                VideoTab.IsTabStop = false;
                RecordTab.IsTabStop = false;
                this.Quit.IsTabStop = false;
                // Registered with handledEventsToo on the preview mouse-down, so the window closes
                // on press even if the button marks the event handled.
                this.Quit.AddHandler(Button.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Quit_PreviewMouseLeftButtonDown), true);
                // Tab switching to the record and video tabs is intercepted on preview mouse-down,
                // before the TabItem selects itself.
                RecordTab.AddHandler(TabItem.PreviewMouseLeftButtonDownEvent,
                    new MouseButtonEventHandler(RecordTabItem_MouseDown));
                VideoTab.AddHandler(TabItem.PreviewMouseLeftButtonDownEvent,
                    new MouseButtonEventHandler(VideoTabItem_MouseDown));
                // Opens the stroke board of the shortcut panel as the starting view.
                myDrawingShortcut.SelectBoard("StrokeBtn");
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Closes the window as soon as the left button goes down on Quit, without waiting for a
        /// full click.
        /// </summary>
        private void Quit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the account-revision button depends on the user. The literal guest name disables
        /// it, while the Admin and all other users enable it. Account management is enabled in all
        /// three branches.
        /// </summary>
        public void UserInitialize()
        {
            Management.User curr = UsersManager.GetInstance().GetCurrentUser();

            if (curr.UsrName.Equals("DRATELIX_Guest_User_Countant"))
            {
                AccountRevisedBtn.IsEnabled = false;
                BtnAccountManagement.IsEnabled = true;
            }
            else if (curr.UsrName.Equals("Admin"))
            {
                AccountRevisedBtn.IsEnabled = true;
                BtnAccountManagement.IsEnabled = true;
            }
            else
            {
                AccountRevisedBtn.IsEnabled = true;
                BtnAccountManagement.IsEnabled = true;
            }
        }

        /// <summary>
        /// Forces a full garbage collection on each timer tick.
        /// </summary>
        private void gcTimer_Tick(object sender, EventArgs e)
        {
            System.GC.Collect();
        }

        /// <summary>
        /// Runs once the visual tree is loaded. Backgrounds are styled first, then the
        /// classify-by-year list is built, the rank is set to 5 and the "newest" classification is
        /// run to fill the diary list.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initTabControlBackground();
            initcalendarBackground();
            initDrawingBordBackground();

            initClassifyByYearList();
            DiaryRankSelectControl.Rank = 5;
            BtnClassifyByNew_Click(null, null);

            // The paint control starts with the fountain pen, using the shortcut panel's current
            // color, thickness and flow, plus 0, 1023 and 1023.
            paintCtrl.ChangePen("FountainPen", dsc.SelectedColor, dsc.StrokeThiness, dsc.StrokeFlow, 0, 1023, 1023);

            // Both foreground and background audio players exist only after Loaded, so code
            // running before this point cannot use them.
            this.FgAudioPlayer = new DSoundRecord.SoundPlayer();
            this.BgAudioPlayer = new DSoundRecord.SoundPlayer();

            // The Closed handler is attached at load time rather than in the constructor.
            Closed += new EventHandler(MainWindow_Closed);
        }
    }
}
