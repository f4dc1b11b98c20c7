namespace DiaryNameSpace
{
    using DShowNET;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;

    public partial class MainWindow : Window, ISampleGrabberCB, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// This is public, static and not readonly: one value shared by all windows, which any code
        /// can reassign. It holds a relative image path.
        /// </summary>
        public static string EditingPreviewName = "Images/DiaryFace.png";

        /// <summary>
        /// The WPF markup loader calls this during InitializeComponent, once for each named
        /// element, event or command binding in the window's XAML, passing the id that element was
        /// given there. The ids and cases must stay in step with the markup. If an element's type
        /// changes, its cast throws InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // The labels mix decimal and hex but form one run from 1 to 128: 20 is 0x14, 40 is
            // 0x28, 100 is 0x64 and 120 is 0x78. Id 2 is missing from this switch because it
            // belongs to a button inside a style or template, and it arrives through
            // IStyleConnector.Connect instead.
            int num = connectionId;
            switch (num)
            {
                // SourceInitialized is raised once the window has its Win32 handle but before it
                // is shown. This is the earliest point where handle-based calls through
                // System.Windows.Interop can work.
                case 1:
                    this.Window = (MainWindow) target;
                    this.Window.SourceInitialized += new EventHandler(this.Window_SourceInitialized);
                    return;

                // Command bindings 3 to 14 get no field. Their handlers run only when the matching
                // command is executed.
                case 3:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandFlipX_Executed);
                    return;

                case 4:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandFlipY_Executed);
                    return;

                case 5:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandSettingOK_Executed);
                    return;

                case 6:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandSettingCancel_Executed);
                    return;

                case 7:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandCopy_Executed);
                    return;

                case 8:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandCut_Executed);
                    return;

                case 9:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandPaste_Executed);
                    return;

                case 10:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandDelete_Executed);
                    return;

                case 11:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandBold_Executed);
                    return;

                case 12:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandItalic_Executed);
                    return;

                case 13:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.CommandUnderline_Executed);
                    return;

                case 14:
                    ((CommandBinding) target).Executed += new ExecutedRoutedEventHandler(this.SelectColorCommand_Executed);
                    return;

                case 15:
                    this.LayoutRoot = (Grid) target;
                    return;

                case 0x10:
                    this.theTabControl = (TabControl) target;
                    // SelectionChanged is a bubbling routed event, so this handler is also raised
                    // by lists and other selectors inside the tabs, not only by a tab change. Only
                    // e.OriginalSource distinguishes the two cases.
                    this.theTabControl.SelectionChanged += new SelectionChangedEventHandler(this.theTabControl_SelectionChanged);
                    return;

                case 0x11:
                    this.CalenderTab = (TabItem) target;
                    return;

                case 0x12:
                    this.CalenderTabGrid = (Grid) target;
                    return;

                case 0x13:
                    this.theDatePicker = (DatePicker) target;
                    return;

                case 20:
                    this.DiaryClassifyTab = (TabItem) target;
                    return;

                case 0x15:
                    this.BtnClassifyByNew = (Button) target;
                    this.BtnClassifyByNew.Click += new RoutedEventHandler(this.BtnClassifyByNew_Click);
                    return;

                case 0x16:
                    this.BtnClassifyByOld = (Button) target;
                    this.BtnClassifyByOld.Click += new RoutedEventHandler(this.BtnClassifyByOld_Click);
                    return;

                case 0x17:
                    // MouseLeftButtonUp is used because ListBoxItem marks the left press as
                    // handled when it selects. By release, the new selection is already in place.
                    this.ListBoxClassifyByYear = (ListBox) target;
                    this.ListBoxClassifyByYear.MouseLeftButtonUp += new MouseButtonEventHandler(this.ListBoxClassifyByYear_MouseLeftButtonUp);
                    return;

                // Six sort buttons with no field share one handler, so whatever separates them has
                // to come from the sender.
                case 0x18:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x19:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x1a:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x1b:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x1c:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x1d:
                    ((Button) target).Click += new RoutedEventHandler(this.ButtonClassifyBySort_Click);
                    return;

                case 0x1e:
                    this.DiaryRankSelectControl = (StarTabControl) target;
                    return;

                case 0x1f:
                    // LostFocus bubbles, so it is also raised when focus leaves any element inside
                    // the list box, not only the list box itself.
                    this.ListBoxClassify = (ListBox) target;
                    this.ListBoxClassify.MouseDoubleClick += new MouseButtonEventHandler(this.ListBoxClassify_MouseDoubleClick);
                    this.ListBoxClassify.LostFocus += new RoutedEventHandler(this.ListBoxClassify_LostFocus);
                    return;

                case 0x20:
                    this.DiaryPopup = (Popup) target;
                    return;

                case 0x21:
                    this.grid = (Grid) target;
                    return;

                case 0x22:
                    // PreviewMouseDown tunnels before the button handles the press, so these
                    // handlers run on mouse down, before any Click would be raised on release.
                    this.DiaryInfoModiryBtn = (Button) target;
                    this.DiaryInfoModiryBtn.PreviewMouseDown += new MouseButtonEventHandler(this.DiaryInfoModiryBtn_PreviewMouseDown);
                    return;

                case 0x23:
                    this.DiaryDeleteBtn = (Button) target;
                    this.DiaryDeleteBtn.PreviewMouseDown += new MouseButtonEventHandler(this.DiaryDeleteBtn_PreviewMouseDown);
                    return;

                case 0x24:
                    this.PaintTab = (TabItem) target;
                    return;

                case 0x25:
                    this.BtnForward = (Button) target;
                    this.BtnForward.Click += new RoutedEventHandler(this.BtnForward_Click);
                    return;

                case 0x26:
                    this.BtnBack = (Button) target;
                    this.BtnBack.Click += new RoutedEventHandler(this.BtnBack_Click);
                    return;

                case 0x27:
                    this.BtnZoomOut = (Button) target;
                    this.BtnZoomOut.Click += new RoutedEventHandler(this.BtnZoomOut_Click);
                    return;

                case 40:
                    this.BtnZoomIn = (Button) target;
                    this.BtnZoomIn.Click += new RoutedEventHandler(this.BtnZoomIn_Click);
                    return;

                case 0x29:
                    // For this and the other ToggleButtons, Click is raised after IsChecked has
                    // flipped, so the handlers read the new state.
                    this.BtnSelect = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.BtnSelect.Click += new RoutedEventHandler(this.BtnSelect_Click);
                    return;

                case 0x2a:
                    this.BtnFull = (Button) target;
                    this.BtnFull.Click += new RoutedEventHandler(this.BtnFull_Click);
                    return;

                case 0x2b:
                    this.BtnWeb = (Button) target;
                    this.BtnWeb.Click += new RoutedEventHandler(this.BtnWeb_Click);
                    return;

                case 0x2c:
                    this.BtnPrint = (Button) target;
                    this.BtnPrint.Click += new RoutedEventHandler(this.BtnPrint_Click);
                    return;

                case 0x2d:
                    this.myDrawingShortcut = (DrawingShortcut) target;
                    return;

                case 0x2e:
                    this.myDrawingControl = (DrawingControl) target;
                    return;

                case 0x2f:
                    this.ScroveiwBorder = (Border) target;
                    return;

                case 0x30:
                    this.paintSV = (ScrollViewer) target;
                    // Initialized fires once the markup has set the scroll viewer's properties but
                    // before layout, so sizes read in the handler are not yet measured.
                    this.paintSV.Initialized += new EventHandler(this.paintSV_Initialized);
                    return;

                case 0x31:
                    this.paintCtrl = (PainterCanvas) target;
                    return;

                case 50:
                    this.PencilBorder = (Border) target;
                    return;

                case 0x33:
                    this.FountainPenBorder = (Border) target;
                    return;

                case 0x34:
                    this.BrushPenBorder = (Border) target;
                    return;

                case 0x35:
                    this.CrayonPenBorder = (Border) target;
                    return;

                case 0x36:
                    this.Rope1Border = (Border) target;
                    return;

                case 0x37:
                    this.Rope2Border = (Border) target;
                    return;

                case 0x38:
                    this.SoftEraserBorder = (Border) target;
                    return;

                case 0x39:
                    this.HardEraserBorder = (Border) target;
                    return;

                case 0x3a:
                    this.PaintBucketBorder = (Border) target;
                    return;

                case 0x3b:
                    this.ColorPickerBorder = (Border) target;
                    return;

                case 60:
                    this.TextBorder = (Border) target;
                    return;

                case 0x3d:
                    this.LineBorder = (Border) target;
                    return;

                case 0x3e:
                    this.NewFrameBtn = (Button) target;
                    this.NewFrameBtn.Click += new RoutedEventHandler(this.NewFrameBtn_Click);
                    return;

                case 0x3f:
                    this.DrawingSpeedBtn = (Button) target;
                    this.DrawingSpeedBtn.Click += new RoutedEventHandler(this.DrawingSpeedButton_Click);
                    return;

                case 0x40:
                    this.PlaySilderBtn = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.PlaySilderBtn.Click += new RoutedEventHandler(this.PlaySilderBtn_Click);
                    return;

                case 0x41:
                    this.CirclePlayBtn = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.CirclePlayBtn.Click += new RoutedEventHandler(this.CirclePlayBtn_Click);
                    return;

                case 0x42:
                    this.WriteThroughOnOffBtn = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.WriteThroughOnOffBtn.Click += new RoutedEventHandler(this.WriteThroughOnOffBtn_Click);
                    return;

                case 0x43:
                    this.CopyCurrentAndPaste = (Button) target;
                    this.CopyCurrentAndPaste.Click += new RoutedEventHandler(this.CopyCurrentAndPaste_Click);
                    return;

                case 0x44:
                    this.DeleteFrameBtn = (Button) target;
                    this.DeleteFrameBtn.Click += new RoutedEventHandler(this.DeleteFrameBtn_Click);
                    return;

                case 0x45:
                    this.txtSelectIndex = (System.Windows.Controls.TextBlock) target;
                    return;

                case 70:
                    this.txtAllFrame = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x47:
                    this.FrameListView = (ViewControl) target;
                    return;

                case 0x48:
                    this.VideoTab = (TabItem) target;
                    return;

                case 0x49:
                    this.grabImage = (System.Windows.Controls.Image) target;
                    return;

                case 0x4a:
                    this.lumiSlider = (Slider) target;
                    this.lumiSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.lumiSlider_ValueChanged);
                    return;

                case 0x4b:
                    this.sharpSlider = (Slider) target;
                    this.sharpSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.sharpSlider_ValueChanged);
                    return;

                case 0x4c:
                    this.BeginCapture = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.BeginCapture.Click += new RoutedEventHandler(this.BeginCapture_Click);
                    return;

                case 0x4d:
                    this.StopCapture = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.StopCapture.Click += new RoutedEventHandler(this.StopCapture_Click);
                    return;

                case 0x4e:
                    this.BtnVAdd = (Button) target;
                    this.BtnVAdd.Click += new RoutedEventHandler(this.VideoAddFrameBtn_Click);
                    return;

                case 0x4f:
                    this.BtnVDelete = (Button) target;
                    this.BtnVDelete.Click += new RoutedEventHandler(this.VideoDeleteFrameBtn_Click);
                    return;

                case 80:
                    this.FrameListViewInCamera = (ViewControl) target;
                    return;

                case 0x51:
                    this.RecordTab = (TabItem) target;
                    return;

                case 0x52:
                    this.RecordPreviewsBox = (System.Windows.Controls.Image) target;
                    return;

                case 0x53:
                    this.FrameListViewInRecord = (ViewControl) target;
                    return;

                case 0x54:
                    this.btnPlayWhole = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.btnPlayWhole.Click += new RoutedEventHandler(this.btnPlayWhole_Click);
                    return;

                case 0x55:
                    this.btnIsCircle = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.btnIsCircle.Click += new RoutedEventHandler(this.btnIsCircle_Click);
                    return;

                case 0x56:
                    this.PlayEditingSpeedBtn = (Button) target;
                    // This button and EditingSpeedBtn on another tab share
                    // EditindSpeedButton_Click, so the handler can receive either one as sender.
                    this.PlayEditingSpeedBtn.Click += new RoutedEventHandler(this.EditindSpeedButton_Click);
                    return;

                case 0x57:
                    this.FrameAdd_Record_Btn = (Button) target;
                    this.FrameAdd_Record_Btn.Click += new RoutedEventHandler(this.FrameAdd_Record_Btn_Click);
                    return;

                case 0x58:
                    this.FrameDelete_Record_Btn = (Button) target;
                    this.FrameDelete_Record_Btn.Click += new RoutedEventHandler(this.FrameDelete_Record_Btn_Click);
                    return;

                case 0x59:
                    this.FrameMovePrevious_Record_Btn = (Button) target;
                    this.FrameMovePrevious_Record_Btn.Click += new RoutedEventHandler(this.FrameMovePrevious_Record_Btn_Click);
                    return;

                case 90:
                    this.FrameMoveNext_Record_Btn = (Button) target;
                    this.FrameMoveNext_Record_Btn.Click += new RoutedEventHandler(this.FrameMoveNext_Record_Btn_Click);
                    return;

                case 0x5b:
                    this.FrameCut_Record_Btn = (Button) target;
                    this.FrameCut_Record_Btn.Click += new RoutedEventHandler(this.FrameCut_Record_Btn_Click);
                    return;

                case 0x5c:
                    this.FrameCopy_Record_Btn = (Button) target;
                    this.FrameCopy_Record_Btn.Click += new RoutedEventHandler(this.FrameCopy_Record_Btn_Click);
                    return;

                case 0x5d:
                    this.FramePaste_Record_Btn = (Button) target;
                    this.FramePaste_Record_Btn.Click += new RoutedEventHandler(this.FramePaste_Record_Btn_Click);
                    return;

                case 0x5e:
                    this.tbCurrentFrame = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x5f:
                    this.tbAllFrame = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x60:
                    this.imageWave = (System.Windows.Controls.Image) target;
                    return;

                case 0x61:
                    this.myPlayProgressBar = (PlayProgressBar) target;
                    return;

                case 0x62:
                    this.PlayNumericUpDown1 = (NumericUpDown) target;
                    return;

                case 0x63:
                    this.PlayNumericUpDown2 = (NumericUpDown) target;
                    return;

                case 100:
                    this.btnPlay = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.btnPlay.Click += new RoutedEventHandler(this.btnPlay_Click);
                    return;

                case 0x65:
                    this.checkboxFg = (System.Windows.Controls.CheckBox) target;
                    return;

                case 0x66:
                    this.checkboxBg = (System.Windows.Controls.CheckBox) target;
                    return;

                case 0x67:
                    this.btnFgRec = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.btnFgRec.Click += new RoutedEventHandler(this.btnFgRec_Click);
                    return;

                case 0x68:
                    this.btnBgRec = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.btnBgRec.Click += new RoutedEventHandler(this.btnBgRec_Click);
                    return;

                case 0x69:
                    this.btnFgDel = (Button) target;
                    this.btnFgDel.Click += new RoutedEventHandler(this.btnFgDel_Click);
                    return;

                case 0x6a:
                    this.btnBgDel = (Button) target;
                    this.btnBgDel.Click += new RoutedEventHandler(this.btnBgDel_Click);
                    return;

                case 0x6b:
                    this.btnBgOut = (Button) target;
                    this.btnBgOut.Click += new RoutedEventHandler(this.btnOut_Click);
                    return;

                case 0x6c:
                    this.EditingSpeedBtn = (Button) target;
                    this.EditingSpeedBtn.Click += new RoutedEventHandler(this.EditindSpeedButton_Click);
                    return;

                case 0x6d:
                    this.SettingTab = (TabItem) target;
                    return;

                case 110:
                    ((Button) target).Click += new RoutedEventHandler(this.HyperlinkHelp_Click);
                    return;

                case 0x6f:
                    ((Button) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    return;

                case 0x70:
                    this.lbelVersion = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x71:
                    this.lbelCompany = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x72:
                    this.lbelCopyright = (System.Windows.Controls.TextBlock) target;
                    return;

                case 0x73:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.Hyperlink_Click);
                    return;

                case 0x74:
                    ((Hyperlink) target).Click += new RoutedEventHandler(this.HyperlinkMail_Click);
                    return;

                case 0x75:
                    this.over1 = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.over1.Click += new RoutedEventHandler(this.over1_Click);
                    return;

                case 0x76:
                    this.over2 = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.over2.Click += new RoutedEventHandler(this.over2_Click);
                    return;

                case 0x77:
                    this.over3 = (System.Windows.Controls.Primitives.ToggleButton) target;
                    this.over3.Click += new RoutedEventHandler(this.over3_Click);
                    return;

                case 120:
                    this.HotKeyBtn = (Button) target;
                    this.HotKeyBtn.Click += new RoutedEventHandler(this.HotKeyBtn_Click);
                    return;

                case 0x79:
                    this.AccountRevisedBtn = (Button) target;
                    this.AccountRevisedBtn.Click += new RoutedEventHandler(this.AccountRevisedBtn_Click);
                    return;

                case 0x7a:
                    this.BtnAccountManagement = (Button) target;
                    this.BtnAccountManagement.Click += new RoutedEventHandler(this.BtnAccountManagement_Click);
                    return;

                case 0x7b:
                    this.Group_14 = (System.Windows.Controls.Canvas) target;
                    return;

                case 0x7c:
                    this.Layer_116 = (System.Windows.Controls.Image) target;
                    return;

                case 0x7d:
                    this.Layer_117 = (System.Windows.Controls.Image) target;
                    return;

                case 0x7e:
                    this.Layer_118 = (System.Windows.Controls.Image) target;
                    return;

                case 0x7f:
                    this.Layer_115 = (System.Windows.Controls.Image) target;
                    return;

                case 0x80:
                    this.Quit = (TabItem) target;
                    return;

                // Any id without a case here, including 0 and anything above 0x80, only marks the
                // content as loaded. Nothing is stored or wired for it, so every new element in
                // the markup needs its own case.
                default:
                    this._contentLoaded = true;
                    return;
            }
        }

        /// <summary>
        /// This runs each time the style or template holding id 2 is applied, which can be once per
        /// templated item. BtnDiaryAttribute_Click is therefore attached to every such button, and
        /// only the sender tells them apart.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            int num = connectionId;
            // Ids from styles share one numbering with the window's own ids; every id except 2 is
            // ignored here.
            if (num != 2)
            {
                return;
            }
            ((Button) target).Click += new RoutedEventHandler(this.BtnDiaryAttribute_Click);
        }

        private delegate void CaptureDone();

        public delegate void OnStopDelegate(object sender, RoutedEventArgs e);

        /// <summary>
        /// The Image is passed by ref, so a method called through this delegate can replace the
        /// caller's reference, not only change the control it points to.
        /// </summary>
        public delegate void RenderTimeDomainDelegate(ref System.Windows.Controls.Image pictureBox);

        /// <summary>
        /// NoRelationShip is the last member, so an unassigned field of this type defaults to
        /// BgRecorder (value 0), not to NoRelationShip.
        /// </summary>
        internal enum SliderPlayerRelationShip
        {
            BgRecorder,
            FgRecorder,
            PlayPartWav,
            PlayWholeWav,
            NoRelationShip
        }

        /// <summary>
        /// An unassigned field of this type defaults to Recording, the first member.
        /// </summary>
        private enum SoftWareState
        {
            Recording,
            PlayRecordWhole,
            PlayRecordPart,
            PlaySilder,
            NoDiarySelect,
            DiaryCannotEditWithRecord,
            DiaryCannotEditWithoutRecord,
            DiaryCanEditWithRecord,
            DiaryCanEditWithoutRecord
        }
    }
}
