/*
 * Runs the main window's tab switching, the diary list, the calendar, the drawing-tool markers and
 * the frame-edit buttons of the recording tab. Every tab change goes through
 * theTabControl_SelectionChanged. It stops the camera, clears the paint canvas and refreshes
 * previews, then stores currentTabIndex, which the guard handlers restore to cancel a switch. The
 * classify handlers rebuild ListBoxClassify from DiaryDisplayHelper queries, and ClassifyType
 * remembers the last ordering so UpdateClassify can repeat it. Most handlers share
 * GobalVariable.EditingDiary: opening a diary from the list sets it, preview and mode code read
 * it, and closing the window clears it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Automation.Peers;
using System.Reflection;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using DShowNET;  
using System.Windows.Threading;

using System.Windows.Ink;

using System.ComponentModel;
using System.Collections;



using FileCompress;

using Management;

namespace DiaryNameSpace
{
    public partial class MainWindow : Window, DShowNET.ISampleGrabberCB
    {
        private void initDrawingBordBackground()
        {           
            // Freezing the bitmap and then the brush makes them read-only, so WPF can skip change
            // tracking; the brush is also kept in theWoodTexture.
            BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/Images/wood_texture1.jpg"));
            bmp.Freeze();
            this.theWoodTexture = new ImageBrush(bmp);                                                          
            // The viewport is relative to the filled area, so 0.2 gives a 5 by 5 grid of tiles;
            // FlipXY mirrors neighbouring tiles so their edges meet.
            this.theWoodTexture.Viewport = new Rect(0, 0, 0.2, 0.2);
            this.theWoodTexture.TileMode = TileMode.FlipXY;
            this.theWoodTexture.Freeze();
            ScroveiwBorder.Background = this.theWoodTexture;
        }
        private void initTabControlBackground()
        {
            BitmapImage bmp = new BitmapImage(new System.Uri("pack://application:,,,/Images/background.png"));
            bmp.Freeze();
            ImageBrush brush = new ImageBrush(bmp);
            // A 0.3 viewport gives about 3.3 tiles across each side, drawn at 40% opacity below.
            brush.Viewport = new Rect(0, 0, 0.3, 0.3);
            brush.TileMode = TileMode.FlipXY;
            // Set the brush's opacity. 
            brush.Opacity = 0.40;
            brush.Freeze();
            theTabControl.Background = brush;
        }
        private void initcalendarBackground()
        {
            BitmapImage bmp = new BitmapImage(new System.Uri("pack://application:,,,/Images/calenderBackground.jpg"));
            bmp.Freeze();
            ImageBrush brush = new ImageBrush(bmp);
            // A 1 by 1 viewport makes one tile cover the whole grid, so the image is stretched
            // once and the flip mode has no visible effect.
            brush.Viewport = new Rect(0, 0, 1, 1);
            brush.TileMode = TileMode.FlipXY;
            // Set the brush's opacity. 
            brush.Opacity = 1;
            brush.Freeze();
            CalenderTabGrid.Background = brush;
        }
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // IsQuit is set before the editing diary is cleared; Closed runs after OnClosing has
            // already done the same work.
            GobalVariable.IsQuit = true;
            GobalVariable.EditingDiary = null;
        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
        }
        private void QuitTabItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        private void RecordTabItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                MessageBox.Show(this, "请创建或打开日记", "提示");
                // Restoring currentTabIndex cancels the tab switch; the tab just clicked is never
                // kept without an open diary.
                theTabControl.SelectedIndex = currentTabIndex;
                return;
            }
        }
        /// <summary>
        /// The checks run in a fixed order: no open diary, no edit right, then an existing
        /// recording. The first one that fails shows its message and puts the selection back on
        /// currentTabIndex.
        /// </summary>
        private void VideoTabItem_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (GobalVariable.EditingDiary == null)
            {
                MessageBox.Show(this, "请创建或打开日记!", "提示");
                theTabControl.SelectedIndex = currentTabIndex;
                return;
            }
            if (!GobalVariable.CanBeRevisedByUser(GobalVariable.EditingDiary))
            {
                MessageBox.Show(this, "您无权限修改日记，不能打开摄像。", "提示");
                theTabControl.SelectedIndex = currentTabIndex;
                return;
            }
            if (GobalVariable.IsRecordExist(GobalVariable.EditingDiary))
            {
                MessageBox.Show(this, "您已录音，不能打开摄像。", "提示");
                theTabControl.SelectedIndex = currentTabIndex;
                return;
            }
        }
        /// <summary>
        /// Confirming the tip closes the window, which runs OnClosing.
        /// </summary>
        private void TipControl_OKButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void TipControl_CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the restored TabItem so the keyboard focus matches the tab that
            // is shown again.
            theTabControl.SelectedIndex = currentTabIndex;
            (theTabControl.Items[currentTabIndex] as TabItem).Focus();
        }

        /// <summary>
        /// Writes a preview of the editing diary's first frame to a temp file, then points the
        /// matching DiaryInfo in ListBoxClassify at that file. A diary with no frames keeps the
        /// default face image.
        /// </summary>
        private void UpdateCurrentDiaryPreview()
        {
            if (null != GobalVariable.EditingDiary)
            {
                // If the diary has no frames, this default path is what the list entry shows.
                string imagePreviewFileName = "Images/DiaryFace.png";

                if (GobalVariable.EditingDiary.Length > 0)
                {
                    BitmapSource previewImg = GobalVariable.EditingDiary.actualFrameList[0].GetPreviewImage();

                    int i = 0;
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(previewImg));
                    // Up to 30 file names are tried, from <uuid>cur0.pre to cur29.pre, moving to
                    // the next index whenever creating or writing a file throws. For example, if
                    // cur0 is locked, the preview goes to cur1. If all 30 fail, the last path
                    // tried, cur29, is still the one returned.
                    while (i < 30)
                    {
                        try
                        {
                            imagePreviewFileName = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\tmp\\" + GobalVariable.EditingDiary.uuid + "cur" + i + ".pre";
                            // EditingPreviewName is set before the write, so after a failure it
                            // holds the name that was just tried.
                            EditingPreviewName = imagePreviewFileName;
                            FileStream theFile = new FileStream(imagePreviewFileName, FileMode.Create);
                            encoder.Save(theFile);
                            theFile.Close();
                        }
                        catch (Exception)
                        {
                            i++;
                            continue;
                        }
                        break;
                    }
                }

                DiaryInfo pDi = null;
                // List entries are matched to the diary by directory, not by object identity.
                foreach (DiaryInfo curDi in ListBoxClassify.Items)
                {
                    if (curDi.Directory == GobalVariable.EditingDiary.directory)
                    {
                        curDi.Face = imagePreviewFileName;
                        curDi.Count = GobalVariable.EditingDiary.Length;
                        pDi = curDi;
                        break;
                    }
                }
                if (null != pDi)
                {
                    // Removing the entry and putting it back at the same index makes the ListBox
                    // build a new container for it, so the changed face and count are drawn.
                    int indx = ListBoxClassify.Items.IndexOf(pDi);
                    ListBoxClassify.Items.RemoveAt(indx);
                    ListBoxClassify.Items.Insert(indx, pDi);
                }
            }
        }
        /// <summary>
        /// Does the same list update as UpdateCurrentDiaryPreview for any diary, but takes the
        /// preview path from Diary.GetDiaryPreviewImage and does not write a temp file.
        /// </summary>
        public void UpdateUnEditDiaryPreview(Management.Diary diary)
        {
            if (null != diary)
            {
                string imagePreviewFileName = "Images/DiaryFace.png";
                if (diary.Length > 0)
                {
                    imagePreviewFileName = diary.GetDiaryPreviewImage();
                }
                DiaryInfo pDi = null;
                foreach (DiaryInfo curDi in ListBoxClassify.Items)
                {
                    if (curDi.Directory == diary.directory)
                    {
                        curDi.Face = imagePreviewFileName;
                        pDi = curDi;
                        curDi.Count = diary.Length;
                        break;
                    }
                }
                if (null != pDi)
                {
                    int indx = ListBoxClassify.Items.IndexOf(pDi);
                    ListBoxClassify.Items.RemoveAt(indx);
                    ListBoxClassify.Items.Insert(indx, pDi);
                }
            }
        }
        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from selectors inside the tabs.
        /// Comparing with lasttab ignores those and any event that repeats the current index.
        /// </summary>
        private void theTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            {
                if (lasttab == theTabControl.SelectedIndex)
                {
                    return;
                }
                lasttab = theTabControl.SelectedIndex;

                playSound1();

                // The camera runs only while tab 4 is shown; leaving that tab during capture stops
                // it.
                if (theTabControl.SelectedIndex != 4 && isCapturing == true)
                {
                    StopCamera();
                }

                // The paint canvas is cleared on every tab except 3, so strokes in progress are
                // not kept when the user goes elsewhere.
                if (theTabControl.SelectedIndex != 3)
                {
                    this.paintCtrl.RenderCanvas.Clear();
                }
                switch (theTabControl.SelectedIndex)
                {
                    // Tabs 1 and 2 both refresh the current diary's list entry and move the date
                    // picker to the diary's creation time.
                    case 1:
                        {
                            UpdateCurrentDiaryPreview();
                            if (null != GobalVariable.EditingDiary)
                            {
                                theDatePicker.OnDateRefresh(GobalVariable.EditingDiary.createTime);
                            }
                        }
                        break;
                    case 2:
                        {
                            UpdateCurrentDiaryPreview();
                            if (null != GobalVariable.EditingDiary)
                            {
                                theDatePicker.OnDateRefresh(GobalVariable.EditingDiary.createTime);
                            }

                        }
                        break;
                    case 3:
                        {
                            // Setting the selection to -1 and back forces FrameList to raise its
                            // selection change, so the selected frame is loaded again even though
                            // the index is unchanged.
                            int indx = FrameListView.FrameList.SelectedIndex;
                            FrameListView.FrameList.SelectedIndex = -1;
                            FrameListView.FrameList.SelectedIndex = indx;
                        }
                        break;
                    case 5:
                        {
                            // Returning here also skips the currentTabIndex update below, so a later
                            // revert goes back to the tab before this one.
                            if (null == GobalVariable.EditingDiary)
                            {
                                return;
                            }
                            OnEnterIntoRecordGui();

                        }
                        break;
                    case 6:
                        {
                        }
                        break;
                    case 7:
                        break;
                    default:
                        break;
                }
                // Tab 7 is never stored. Handlers that restore currentTabIndex therefore go back to
                // the last tab other than 7.
                if (theTabControl.SelectedIndex != 7)
                {
                    currentTabIndex = theTabControl.SelectedIndex;
                }
            }
        }
        /// <summary>
        /// Prepares the recording tab for the editing diary: it builds absolute WAV paths inside
        /// the diary's directory, picks the edit mode, refreshes the progress bar, and turns every
        /// record and play toggle off. With no open diary it does nothing.
        /// </summary>
        private void OnEnterIntoRecordGui()
        {
            if (null == GobalVariable.EditingDiary)
            {
                return;
            }
            strAbsBgWavFile = GobalVariable.EditingDiary.directory + "\\" + strBgWavFile;
            strAbsFgWavFile = GobalVariable.EditingDiary.directory + "\\" + strFgWavFile;
            strAbsTemWavFile = GobalVariable.EditingDiary.directory + "\\" + strTemWavFile;
            strAbsMergedWavFile = GobalVariable.EditingDiary.directory + "\\" + strMergedFile;
            // UpdateMode runs before the toggles are reset, so the controls of the chosen mode all
            // start unchecked.
            UpdateMode(GobalVariable.EditingDiary);
            UpdateProgressBarAndCurFrame();
            IsBgRecBtnBeginning = false;
            btnBgRec.IsChecked = false;
            IsFgRecBtnBeginning = false;
            btnFgRec.IsChecked = false;
            IsPlayBeginning = false;
            btnPlay.IsChecked = false;
            IsPlayWholeBeginning = false;
            btnPlayWhole.IsChecked = false;
            IsCircleInRecord = false;
            btnIsCircle.IsChecked = false;
        }
        /// <summary>
        /// Maps a speed selector index to a speed: 1 to 7 give 1, 2, 4, 8, 10, 15 and 20. Any other
        /// index gives 1, so for example Index2Speed(4) returns 8 and Index2Speed(0) returns 1.
        /// </summary>
        static public int Index2Speed(int index)
        {
            switch (index)
            {
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 4;
                case 4:
                    return 8;
                case 5:
                    return 10;
                case 6:
                    return 15;
                case 7:
                    return 20;
                default:
                    return 1;
            }
        }
        /// <summary>
        /// Inverse of Index2Speed: Speed2Index(8) returns 4. A speed outside the table, such as 3,
        /// falls back to index 1, and Index2Speed(1) returns 1, so such a speed becomes 1.
        /// </summary>
        static public int Speed2Index(int speed)
        {
            switch (speed)
            {
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 4:
                    return 3;
                case 8:
                    return 4;
                case 10:
                    return 5;
                case 15:
                    return 6;
                case 20:
                    return 7;
                default:
                    return 1;
            }
        }
        private void Datepicker_DateSelected(object sender, RoutedEventArgs e)
        {
            // The selected ListBoxItem comes from the routed event's original source, and its
            // content must be a DiaryIntro; days with no diary are ignored.
            ListBoxItem selItem = e.OriginalSource as ListBoxItem;
            DiaryIntro dayIntro = selItem.Content as DiaryIntro;
            if (!dayIntro.HasDiary)
            {
                return;
            }

            // All of the current user's diaries for that date are wrapped for display and shown in
            // a modal dialog owned by this window.
            List<Diary> diaries = UsersManager.GetInstance().GetCurrentUser().GetDiarysByDay(dayIntro.YMDDate);
            TheDayDiary box = new TheDayDiary(DiaryDisplayHelper.AdpterDiary(diaries));
            box.Owner = this;
            box.ShowDialog();
        }
        private void theDatePicker_AddDiary(object sender, RoutedEventArgs e)
        {
            // A new diary is started only when checkNotPlaying returns true, and the canvas is
            // cleared before the new-diary flow runs.
            if (checkNotPlaying())
            {
                this.paintCtrl.RenderCanvas.Clear();
                OnFileNewBtnClick();
            }
        }
        /// <summary>
        /// Rebuilds the year list, then repeats the last ordering that ClassifyType recorded: 0
        /// newest first, 1 oldest first, 2 by rank. Year and category filters do not change
        /// ClassifyType, so after one of those a refresh falls back to the last of these three
        /// orderings.
        /// </summary>
        public void UpdateClassify()
        {
            initClassifyByYearList();
            switch (ClassifyType)
            {
                case 0:
                    {
                        // The handlers are called with null sender and args, so none of the three
                        // may use them.
                        BtnClassifyByNew_Click(null, null);
                    }
                    break;
                case 1:
                    {
                        BtnClassifyByOld_Click(null, null);
                    }
                    break;
                case 2:
                    {
                        // Calling the rank handler also closes DiaryPopup.
                        StarTabControl_RankChanged(null, null);
                        //为了刷新评分
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }
        private void initClassifyByYearList()
        {
            // getClassifyYear runs again on each pass, and the last result is the one bound.
            for (int i = 0; i < 5; i++)
            {
                ListBoxClassifyByYear.ItemsSource = getClassifyYear();
            }
        }
        private void BtnClassifyByOld_Click(object sender, RoutedEventArgs e)
        {
            ClassifyType = 1;
            // BeginInit and EndInit group the clear and the adds into one update of the list box.
            ListBoxClassify.BeginInit();
            ListBoxClassify.Items.Clear();
            List<DiaryInfo> items = DiaryDisplayHelper.GetDiarysByOld();
            foreach (DiaryInfo di in items)
            {
                ListBoxClassify.Items.Add(di);
            }
            ListBoxClassify.EndInit();
        }
        private void BtnClassifyByNew_Click(object sender, RoutedEventArgs e)
        {
            ClassifyType = 0;
            ListBoxClassify.BeginInit();
            ListBoxClassify.Items.Clear();
            List<DiaryInfo> items = DiaryDisplayHelper.GetDiarysByLastest();
            foreach (DiaryInfo di in items)
            {
                ListBoxClassify.Items.Add(di);
            }
            ListBoxClassify.EndInit();
        }
        private void ListBoxClassifyByYear_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The hit test returns the innermost element under the pointer, so the loop walks up
            // the visual tree until it reaches a ListBoxItem or the list box.
            UIElement pCur = ListBoxClassifyByYear.InputHitTest(e.GetPosition(ListBoxClassifyByYear)) as UIElement;
            while (pCur != null && pCur != ListBoxClassifyByYear)
            {
                if (pCur is ListBoxItem)
                {
                    this.ListBoxClassify.BeginInit();
                    ListBoxClassify.Items.Clear();
                    // The last four characters of the item's text are taken as the year. The items
                    // are the year strings from getClassifyYear, so for an item showing 2021 the
                    // text ends in 2021 and the list is filtered to that year.
                    String str = pCur.ToString();
                    str = str.Substring(str.Length - 4);

                    int year = System.Int32.Parse(str);
                    List<DiaryInfo> items = DiaryDisplayHelper.GetDiarysByYear(year);
                    foreach (DiaryInfo di in items)
                    {
                        ListBoxClassify.Items.Add(di);
                    }
                    this.ListBoxClassify.EndInit();
                }
                pCur = VisualTreeHelper.GetParent(pCur) as UIElement;
            }
            
        }
        private void ButtonClassifyBySort_Click(object sender, RoutedEventArgs e)
        {
            // The button's own caption is used as the category name passed to the query.
            String tag = (sender as Button).Content.ToString();
            this.ListBoxClassify.BeginInit();
            ListBoxClassify.Items.Clear();
            List<DiaryInfo> items = DiaryDisplayHelper.GetDiarysByClass(tag);
            foreach (DiaryInfo di in items)
            {
                ListBoxClassify.Items.Add(di);
            }
            ListBoxClassify.EndInit();
        }
        private void StarTabControl_RankChanged(object sender, RoutedEventArgs e)
        {
            // A rank change also stores ClassifyType 2 and closes the diary popup before the list
            // is reloaded.
            ClassifyType = 2;
            this.DiaryPopup.IsOpen = false;

            ListBoxClassify.BeginInit();
            ListBoxClassify.Items.Clear();
            List<DiaryInfo> items = DiaryDisplayHelper.GetDiarysByRank(DiaryRankSelectControl.Rank);
            foreach (DiaryInfo di in items)
            {
                ListBoxClassify.Items.Add(di);
            }
            ListBoxClassify.EndInit();
        }
        /// <summary>
        /// Lists the years, oldest first, from five years before the current year up to the current
        /// year, keeping only years in which at least one diary was created. If the current year is
        /// Y, six years are checked and a diary from Y-6 never appears.
        /// </summary>
        private System.Collections.IEnumerable getClassifyYear()
        {
            List<String> items = new List<String>();
            List<DiaryInfo> diaries = DiaryDisplayHelper.GetDiarysByLastest();
            for (int i = DateTime.Now.Year - 5; i <= DateTime.Now.Year; i++)
            {
                foreach (DiaryInfo di in diaries)
                {
                    DateTime t = di.CreateTime;
                    if (t.Year == i)
                    {
                        items.Add(i.ToString());
                        // One matching diary is enough to list the year, so the inner loop stops
                        // there.
                        break;
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Hides all twelve tool markers, then shows the one whose name matches. An unknown name
        /// leaves every marker hidden.
        /// </summary>
        private void SetTool(string toolName)
        {
            PencilBorder.Visibility = Visibility.Hidden;
            FountainPenBorder.Visibility = Visibility.Hidden;
            BrushPenBorder.Visibility = Visibility.Hidden;
            CrayonPenBorder.Visibility = Visibility.Hidden;
            Rope1Border.Visibility = Visibility.Hidden;
            Rope2Border.Visibility = Visibility.Hidden;
            SoftEraserBorder.Visibility = Visibility.Hidden;
            HardEraserBorder.Visibility = Visibility.Hidden;
            PaintBucketBorder.Visibility = Visibility.Hidden;
            ColorPickerBorder.Visibility = Visibility.Hidden;
            TextBorder.Visibility = Visibility.Hidden;
            LineBorder.Visibility = Visibility.Hidden;
            switch (toolName)
            {
                case "Pencil":
                    PencilBorder.Visibility = Visibility.Visible;
                    break;
                case "FountainPen":
                    FountainPenBorder.Visibility = Visibility.Visible;
                    break;
                case "BrushPen":
                    BrushPenBorder.Visibility = Visibility.Visible;
                    break;
                case "CrayonPen":
                    CrayonPenBorder.Visibility = Visibility.Visible;
                    break;
                case "Rope1":
                    Rope1Border.Visibility = Visibility.Visible;
                    break;
                case "Rope2":
                    Rope2Border.Visibility = Visibility.Visible;
                    break;
                case "SoftEraser":
                    SoftEraserBorder.Visibility = Visibility.Visible;
                    break;
                case "HardEraser":
                    HardEraserBorder.Visibility = Visibility.Visible;
                    break;
                case "PaintBucket":
                    PaintBucketBorder.Visibility = Visibility.Visible;
                    break;
                case "ColorPicker":
                    ColorPickerBorder.Visibility = Visibility.Visible;
                    break;
                case "Text":
                    TextBorder.Visibility = Visibility.Visible;
                    break;
                case "Line":
                    LineBorder.Visibility = Visibility.Visible;
                    break;
            }
        }
        private void listBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            MessageBox.Show(sender.ToString());
        }

        private void ListBoxClassify_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The popup is closed on any double-click, even one made with a button that is then
            // ignored.
            this.DiaryPopup.IsOpen = false;
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            UIElement pCurFrm = ListBoxClassify.InputHitTest(e.GetPosition(ListBoxClassify)) as UIElement;
            while (pCurFrm != null && pCurFrm != ListBoxClassify)
            {
                if (pCurFrm is ListBoxItem)
                {
                    // GetSameDiary maps the list's display record to its Diary object.
                    Management.Diary diary = DiaryDisplayHelper.GetSameDiary((pCurFrm as ListBoxItem).DataContext as DiaryInfo);
                    if (null != GobalVariable.EditingDiary)
                    {
                        // Double-clicking the diary that is already open only switches to tab 3
                        // and reloads it, without resetting the speed buttons.
                        if (GobalVariable.EditingDiary.equals(diary))
                        {
                            theTabControl.SelectedIndex = 3;
                            OnDiaryChanged();
                            return;
                        }

                        GobalVariable.EditingDiary = diary;
                    }
                    else
                    {
                        GobalVariable.EditingDiary = diary;
                    }
                    // If EditingDiary does not equal the chosen diary after the assignment, the
                    // method returns without switching tabs.
                    if (!GobalVariable.EditingDiary.equals(diary))
                    {
                        return;
                    }
                    theTabControl.SelectedIndex = 3;
                    OnDiaryChanged();
                    // InitSpeedBtn runs only when a different diary was opened.
                    InitSpeedBtn();
                }
                pCurFrm = VisualTreeHelper.GetParent(pCurFrm) as UIElement;
            }
        }
        private void BtnDiaryAttribute_Click(object sender, RoutedEventArgs e)
        {
            this.DiaryPopup.IsOpen = false;
            // The walk starts at the clicked button inside an item template and goes up to its
            // ListBoxItem, which is selected so the list shows which diary the popup refers to.
            UIElement pCurFrm = sender as Button;
            while (pCurFrm != null && pCurFrm != ListBoxClassify)
            {
                if (pCurFrm is ListBoxItem)
                {
                    (pCurFrm as ListBoxItem).IsSelected = true;
                    if (((pCurFrm as ListBoxItem).DataContext as DiaryInfo) != null)
                    {
                        DiaryInfo di = (pCurFrm as ListBoxItem).DataContext as DiaryInfo;
                        // Modify and Delete are enabled only when the record's Modity flag is set.
                        if (di.Modity)
                        {
                            this.DiaryInfoModiryBtn.IsEnabled = true;
                            this.DiaryDeleteBtn.IsEnabled = true;
                        }
                        else
                        {
                            this.DiaryInfoModiryBtn.IsEnabled = false;
                            this.DiaryDeleteBtn.IsEnabled = false;
                        }
                        DiaryPopup.DataContext = di;
                        DiaryPopup.IsOpen = true;
                    }
                }
                pCurFrm = VisualTreeHelper.GetParent(pCurFrm) as UIElement;
            }
        }
        private void ListBoxClassify_StylusButtonUp(object sender, StylusButtonEventArgs e)
        {
            Console.WriteLine(e.StylusButton.Guid);
        }
        private void ListBoxClassify_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DiaryPopup.IsOpen = false;
            // Does the same as the attribute button but finds the item by hit test and does not
            // select it.
            UIElement pCurFrm = ListBoxClassify.InputHitTest(e.GetPosition(ListBoxClassify)) as UIElement;
            while (pCurFrm != null && pCurFrm != ListBoxClassify)
            {
                if (pCurFrm is ListBoxItem)
                {
                    if ((pCurFrm as ListBoxItem).DataContext as DiaryInfo != null)
                    {
                        DiaryInfo di = (pCurFrm as ListBoxItem).DataContext as DiaryInfo;
                        if (di.Modity)
                        {
                            this.DiaryInfoModiryBtn.IsEnabled = true;
                            this.DiaryDeleteBtn.IsEnabled = true;
                        }
                        else
                        {
                            this.DiaryInfoModiryBtn.IsEnabled = false;
                            this.DiaryDeleteBtn.IsEnabled = false;
                        }
                        DiaryPopup.DataContext = di;
                        DiaryPopup.IsOpen = true;
                    }
                }
                pCurFrm = VisualTreeHelper.GetParent(pCurFrm) as UIElement;
            }
        }

        /// <summary>
        /// Losing focus closes the popup, so it does not stay open over another diary.
        /// </summary>
        private void ListBoxClassify_LostFocus(object sender, RoutedEventArgs e)
        {
            DiaryPopup.IsOpen = false;
        }

        private void DiaryInfoModiryBtn_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.DiaryPopup.DataContext is DiaryInfo)
            {
                // The dialog works on GobalVariable.InformationEditDiary, so it is set before the
                // dialog is created.
                GobalVariable.InformationEditDiary = DiaryDisplayHelper.GetSameDiary((this.DiaryPopup.DataContext as DiaryInfo));
                ModifyDiaryInfo modifyDiaryInfo = new ModifyDiaryInfo();
                DiaryPopup.IsOpen = false;

                modifyDiaryInfo.Owner = this;
                // ShowDialog blocks, so the title below is updated only after the dialog has
                // closed.
                modifyDiaryInfo.ShowDialog();

                //如果打开了该日记，修改编辑框信息。

                if (GobalVariable.InformationEditDiary == GobalVariable.EditingDiary)
                {
                    User user = UsersManager.GetInstance().GetCurrentUser();
                    // When the user name equals this fixed guest account name, the title leaves
                    // out the user name; otherwise it shows display name, user name, product and
                    // version.
                    if (user.UsrName.Equals("DRATELIX_Guest_User_Countant"))//如果是游客
                    {
                        this.Title = string.Format("{0}-游客-{1} {2}", new object[] { GobalVariable.EditingDiary.displayName,  AssemblyInfoOpt.AssemblyProduct,AssemblyInfoOpt.AssemblyVersion }); //不显示游客名字
                    }
                    else
                    {
                        this.Title = string.Format("{0}-{1}-{2} {3}", new object[] { GobalVariable.EditingDiary.displayName, user.UsrName, AssemblyInfoOpt.AssemblyProduct,AssemblyInfoOpt.AssemblyVersion }); //不是游客则显示用户名。
                    }
                }
            }
        }
        private void DiaryDeleteBtn_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DiaryPopup.IsOpen = false;
            if (!(this.DiaryPopup.DataContext is DiaryInfo))
            {
                return;
            }
            // The popup's DataContext is read after the popup is closed; closing it does not clear
            // the context.
            GobalVariable.InformationEditDiary = DiaryDisplayHelper.GetSameDiary((this.DiaryPopup.DataContext as DiaryInfo));
            // The open diary is compared by reference and cannot be deleted while it is being
            // edited.
            if (GobalVariable.InformationEditDiary == GobalVariable.EditingDiary)
            {
                MessageBoxResult result = MessageBox.Show(this, "该日记正在打开无法删除", "提示");
                return;
            }
            MessageBoxResult res = MessageBox.Show(this, "是否确认删除该日记", "提示：删除将不可恢复", MessageBoxButton.YesNo);
            if (MessageBoxResult.Yes == res)
            {
                UserDialysManager.GetInstance().RemoveDialy(GobalVariable.InformationEditDiary);
                // After the delete, the list is rebuilt with the last ordering, and the calendar
                // is refreshed for the day the deleted diary was created.
                UpdateClassify();
                theDatePicker.OnDateRefresh(GobalVariable.InformationEditDiary.createTime);
            }


        }
        /// <summary>
        /// Lets through only the digit keys of the top row and the numpad, plus Backspace. Every
        /// other key, including Tab, arrows and Delete, is marked handled and so never reaches the
        /// text box.
        /// </summary>
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
                return;
            }
            if (e.Key == Key.Back)
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // With a diary open, both players are stopped with looping switched off first, and the
            // loop toggle of the recording tab is cleared.
            if (null != GobalVariable.EditingDiary)
            {
                playerForPaint.IsCircle = false;
                playerForPaint.Stop();

                playerForRecord.IsCircle = false;
                if (IsCircleInRecord)
                {
                    IsCircleInRecord = false;
                    btnIsCircle.IsChecked = false;
                }
                playerForRecord.Stop();
                // When a slider is tied to the record player, the stop handler is called by hand
                // so the slider is updated as it would be after a normal stop.
                if (SliderPlayerRelationShip.NoRelationShip != PlayerRelationShip)
                {
                    playerForRecord_evtStop(null, null);
                }

                GobalVariable.IsQuit = true;
                // The paint control's mouse capture is released before the diary is cleared, and
                // the result is given back to the canvas afterwards as its drawing state.
                bool flag = paintCtrlReleaseMouseCapture();
                GobalVariable.EditingDiary = null;
                this.paintCtrl.RenderCanvas.IsNoCapture = false;
                this.paintCtrl.RenderCanvas.SetDrawingState(flag);
                // If EditingDiary is still set after being assigned null, closing is cancelled and
                // the window goes back to the last stored tab.
                if (null != GobalVariable.EditingDiary)
                {
                    e.Cancel = true;
                    this.theTabControl.SelectedIndex = currentTabIndex;
                    return;
                }
            }
            base.OnClosing(e);
        }
        private void FrameAdd_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            int indx;
            if (FrameListViewInRecord.FrameList.SelectedIndex <= 0)
            {
                indx = FrameListViewInRecord.FrameList.Items.Count;
            }
            else
            {
                indx = FrameListViewInRecord.FrameList.SelectedIndex;
            }
            // NewFrame adds the frame in the frame list view; the progress bar and current frame
            // are refreshed afterwards.
            FrameListViewInRecord.NewFrame();
            UpdateProgressBarAndCurFrame();
        }
        private void FrameDelete_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (null == GobalVariable.EditingDiary)
            {
                return;
            }
            // Deletion needs a selected index inside the diary's frame count.
            if (FrameListViewInRecord.FrameList.SelectedIndex >= 0 && FrameListViewInRecord.diary.Length > FrameListViewInRecord.FrameList.SelectedIndex)
            {
                int indx = FrameListViewInRecord.FrameList.SelectedIndex;
                FrameListViewInRecord.diary.RemoveFrameAt(FrameListViewInRecord.FrameList.SelectedIndex);
                // The undo entry stores the removed index together with the diary's cut board.
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, indx, GobalVariable.EditingDiary.cutFrameBorad);
                FrameListView.InvalidatePreview();
                // The selection is clamped to the last frame. For example, deleting index 4 of 5
                // frames leaves 4, and selection moves to 3; deleting the only frame gives -1,
                // which means no selection.
                indx = indx > FrameListViewInRecord.FrameList.Items.Count - 1 ? FrameListViewInRecord.FrameList.Items.Count - 1 : indx;
                FrameListViewInRecord.FrameList.SelectedIndex = indx;
            }
            UpdateProgressBarAndCurFrame();
        }
        private void FrameMoveNext_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (null != GobalVariable.EditingDiary)
            {
                int indx = FrameListViewInRecord.FrameList.SelectedIndex;
                // MoveForward returns true only when the frame was moved; then the selection
                // follows it to the next slot and the undo entry stores the original index with
                // direction true.
                if (GobalVariable.EditingDiary.MoveForward(FrameListViewInRecord.FrameList.SelectedIndex))
                {
                    FrameListViewInRecord.FrameList.SelectedIndex = indx + 1;
                    FrameListViewInRecord.FrameList.ScrollIntoView(FrameListViewInRecord.FrameList.SelectedItem);
                    GobalVariable.undoredo.SaveMoveHistorty(GobalVariable.EditingDiary, indx, true);
                }
            }
        }
        private void FrameMovePrevious_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (null != GobalVariable.EditingDiary)
            {
                int indx = FrameListViewInRecord.FrameList.SelectedIndex;
                // Like the forward move, but the selection goes to the previous slot and the undo
                // entry stores direction false.
                if (GobalVariable.EditingDiary.MoveBack(FrameListViewInRecord.FrameList.SelectedIndex))
                {
                    FrameListViewInRecord.FrameList.SelectedIndex = indx - 1;
                    FrameListViewInRecord.FrameList.ScrollIntoView(FrameListViewInRecord.FrameList.SelectedItem);
                    GobalVariable.undoredo.SaveMoveHistorty(GobalVariable.EditingDiary, indx, false);
                }
            }
        }
        private void FrameCut_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (null == GobalVariable.EditingDiary)
            {
                return;
            }
            if (FrameListViewInRecord.FrameList.SelectedIndex < 0)
            {
                return;
            }
            int indx = FrameListViewInRecord.FrameList.SelectedIndex;
            // CutOneFrame returns the index to select next, and it is selected after the undo
            // entry is saved.
            int ret = GobalVariable.EditingDiary.CutOneFrame(FrameListViewInRecord.FrameList.SelectedIndex);
            if (indx != -1)
            {
                GobalVariable.undoredo.SaveDeleteCutHistory(GobalVariable.EditingDiary, indx, GobalVariable.EditingDiary.cutFrameBorad);
            }
            FrameListViewInRecord.FrameList.SelectedIndex = ret;
            UpdateProgressBarAndCurFrame();
        }
        private void FrameCopy_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if (null == GobalVariable.EditingDiary)
            {
                return;
            }
            // Copying records no undo entry and leaves the selection and progress bar as they are.
            GobalVariable.EditingDiary.CopyOneFrame(FrameListViewInRecord.FrameList.SelectedIndex);
        }
        private void FramePaste_Record_Btn_Click(object sender, RoutedEventArgs e)
        {
            if ((null == GobalVariable.EditingDiary))
            {
                return;
            }
            int indx = FrameListViewInRecord.FrameList.SelectedIndex;
            // The frame is pasted at the selected index, recorded for undo at that index, and the
            // same index is selected again.
            GobalVariable.EditingDiary.PasteOneFrame(indx);
            GobalVariable.undoredo.SaveNewPasteHistory(GobalVariable.EditingDiary, indx);
            FrameListViewInRecord.FrameList.SelectedIndex = indx;
            UpdateProgressBarAndCurFrame();
        }
        /// <summary>
        /// Picks one of four UI modes in priority order: no diary, no edit right, edit with an
        /// existing recording, then edit without a recording. Edit rights are checked before
        /// recordings, the same order VideoTabItem_MouseDown uses.
        /// </summary>
        private void UpdateMode(Diary diary)
        {
            if (null == diary)
            {
                Turn2NoDiarySelectedState();
                return;
            }
            bool isCanBeRevised = GobalVariable.CanBeRevisedByUser(diary);
            bool isRecordExist = GobalVariable.IsRecordExist(diary);
            if (!isCanBeRevised)
            {
                Turn2DiaryUnEditMode();
                return;
            }
            if (isRecordExist)
            {
                Turn2DiaryEditWithRecordMode();
                return;
            }
            Turn2DiaryEditWithoutRecordMode();
        }
    }
}
