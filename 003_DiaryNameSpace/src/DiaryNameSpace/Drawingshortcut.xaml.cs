/*
 * Drawing toolbar control: it switches among four option borders (colour, stroke, text, others),
 * tracks which of two layers are visible and which one is drawn on, and passes colour, font and
 * stroke settings to the host through its custom events. Each setting lives in a private field
 * behind a property; the UI handlers write the field and then raise PanelisVisableChanged,
 * SelectedPanelChanged, LayersSwitched, SelectedColorChanged, SelectedFontChanged or
 * SelectedStrokeChanged. Colour comes either from the embedded ColorGrid or from the ARGB sliders,
 * and setting SelectedColor from code pushes the value back to the sliders under a guard flag. The
 * host can drive the control with SelectBoard, SetFont and setImagePanel1/2, and can read the
 * static StrokeDemoImage after OnInitialized has run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiaryNameSpace
{
    /// <summary>
    /// DrawingShortcut.xaml 的交互逻辑
    /// </summary>
    public partial class DrawingShortcut : UserControl
    {

        /// <summary>
        /// Nullable to match CheckBox.IsChecked, which is copied straight in by the click handler;
        /// starts true.
        /// </summary>
        System.Nullable<bool> panel1isVisable = true;
        /// <summary>
        /// 图层是否可见
        /// </summary>
        public System.Nullable<bool> Panel1isVisable
        {
            get { return panel1isVisable; }
            set { panel1isVisable = value; }
        }

        System.Nullable<bool> panel2isVisable = true;
        /// <summary>
        /// 图层是否可见
        /// </summary>
        public System.Nullable<bool> Panel2isVisable
        {
            get { return panel2isVisable; }
            set { panel2isVisable = value; }
        }

        /// <summary>
        /// 自定义事件委托
        /// </summary>
        public delegate void MyEventHandler(object sender, MyEventArgs e);

        /// <summary>
        /// 选择面板的枚举
        /// </summary>
        public enum SelectPanels
        {
            /// <summary>
            /// Order matters: RadioButtonPanel_Checked casts 0 or 1 into this enum, so Panel1 must
            /// stay 0 and Panel2 must stay 1.
            /// </summary>
            Panel1, Panel2
        }

        SelectPanels selectPanel;
        /// <summary>
        /// 选择面板
        /// </summary>
        public SelectPanels SelectPanel
        {
            get { return selectPanel; }
            set { selectPanel = value; }
        }
        /// <summary>
        /// 自定义事件，角色面板图层是否可见状态改变时发生
        /// </summary>
        public event MyEventHandler PanelisVisableChanged;
        /// <summary>
        /// 自定义事件，选中的作图图层改变时发生
        /// </summary>
        public event MyEventHandler SelectedPanelChanged;
        /// <summary>
        /// 自定义事件，切换层别按钮按下时发生
        /// </summary>
        public event EventHandler LayersSwitched;


        /// <summary>
        /// 选择颜色设置面板按钮单击后触发的事件
        /// </summary>
        private void SelectBoderBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hide all four first so at most one ends up visible; a name that matches no case
            // leaves all four hidden.
            Border2.Visibility = Visibility.Hidden;
            Border3.Visibility = Visibility.Hidden;
            Border4.Visibility = Visibility.Hidden;
            Border5.Visibility = Visibility.Hidden;
            // Dispatch goes by the Name of the element that raised the click, so it only works
            // when that element is one of the four named buttons.
            string name = (e.OriginalSource as Button).Name;
            switch (name)
            {
                case "ColorBtn":
                    Border2.Visibility = Visibility.Visible;
                    break;
                case "StrokeBtn":
                    Border3.Visibility = Visibility.Visible;
                    break;
                case "TextBtn":
                    Border4.Visibility = Visibility.Visible;
                    break;
                case "OthersBtn":
                    Border5.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// 外部强制切换显示的面板
        /// </summary>
        /// <param name="BoardName">板名称</param>
        public void SelectBoard(string BoardName)//强制切换显示的面板
        {
            // Takes the same button names as the click handler, e.g. "TextBtn" shows Border4; any
            // other string hides every border.
            Border2.Visibility = Visibility.Hidden;
            Border3.Visibility = Visibility.Hidden;
            Border4.Visibility = Visibility.Hidden;
            Border5.Visibility = Visibility.Hidden;
            switch (BoardName)
            {
                case "ColorBtn":
                    Border2.Visibility = Visibility.Visible;
                    break;
                case "StrokeBtn":
                    Border3.Visibility = Visibility.Visible;
                    break;
                case "TextBtn":
                    Border4.Visibility = Visibility.Visible;
                    break;
                case "OthersBtn":
                    Border5.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// 图层1是否可见改变后触发的事件
        /// </summary>
        private void CheckBoxPanel1_Click(object sender, RoutedEventArgs e)
        {
            // The event carries the property name as a string, so one host handler can tell the
            // two layers apart.
            Panel1isVisable = CheckBoxPanel1.IsChecked;
            if (PanelisVisableChanged!=null)
            {
                PanelisVisableChanged(this, new MyEventArgs(sender, "Panel1isVisable", Panel1isVisable));//触发委托
            }
        }
        /// <summary>
        /// 图层2是否可见改变后触发的事件
        /// </summary>
        private void CheckBoxPanel2_Click(object sender, RoutedEventArgs e)
        {
            Panel2isVisable = CheckBoxPanel2.IsChecked;
            if (PanelisVisableChanged != null)
            {
                PanelisVisableChanged(this, new MyEventArgs(sender, "Panel2isVisable", Panel2isVisable));//触发委托
            }
        }
        /// <summary>
        /// 选择作图图层后触发的事件
        /// </summary>
        private void RadioButtonPanel_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, so only an explicit true gives 0 (Panel1); false or null both
            // give 1 (Panel2).
            SelectPanel = (SelectPanels)(RadioButtonPanel1.IsChecked == true ? 0 : 1);
            if (SelectedPanelChanged != null)
            {
                SelectedPanelChanged(this, new MyEventArgs(sender, "SelectPanel", SelectPanel));//触发委托
            }
        }
        /// <summary>
        /// 两个图层切换事件
        /// </summary>
        private void BtnSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (LayersSwitched != null)
            {
                // Passes null for the event args, so handlers must not use e; the swap itself is
                // left to the host.
                LayersSwitched(this, null);//触发委托
            }
        }
        /// <summary>
        /// 选择颜色后触发的事件
        /// </summary>
        public event EventHandler SelectedColorChanged;
        /// <summary>
        /// 选择的颜色
        /// </summary>
        Color selectedColor = Colors.Black;
        /// <summary>
        /// The setter only syncs the sliders; it does not raise SelectedColorChanged.
        /// </summary>
        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                selectedColor = value;
                updateSliders();
            }
        }
        /// <summary>
        /// 内嵌的颜色面板选择控件
        /// </summary>
        private void ColorGrid_SelectedColorChanged(object sender, EventArgs e)
        {
            // Setting SelectedColor refreshes the sliders under the guard. Copying into
            // SelectFontColor builds a new brush and raises SelectedFontChanged.
            // SelectedColorChanged is raised last.
            SelectedColor = (sender as ColorGrid).SelectedColor;
            SelectFontColor = SelectedColor;
            if (SelectedColorChanged != null)
            {
                SelectedColorChanged(this, null);//触发委托
            }
        }
        /// <summary>
        /// 当前是否正在由代码更新滑块
        /// </summary>
        bool isUpdatingSliders = false;
        /// <summary>
        /// 根据选定的颜色更新滑块
        /// </summary>
        private void updateSliders()
        {
            // Each assignment below fires Slider_ValueChanged. Without this flag that handler
            // would rebuild the colour from half-updated sliders, e.g. the new alpha combined with
            // the old R, G and B.
            isUpdatingSliders = true;
            SliderA.Value = SelectedColor.A;
            SliderR.Value = SelectedColor.R;
            SliderG.Value = SelectedColor.G;
            SliderB.Value = SelectedColor.B;
            isUpdatingSliders = false;
        }
        /// <summary>
        /// 颜色值是否已通过滑块改变
        /// </summary>
        bool IsColorValueChanged;
        /// <summary>
        /// 当颜色滑块改变时
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (!isUpdatingSliders)
                {
                    // ValueChanged can fire while the XAML is still loading, before every slider
                    // field is set. The event below is raised even when this check fails.
                    if (SliderA != null && SliderR != null && SliderG != null && SliderB != null)
                    {
                        // Writes the field rather than the property so updateSliders is not
                        // re-entered. The byte casts truncate, e.g. 127.9 becomes 127.
                        selectedColor = Color.FromArgb((byte)SliderA.Value, (byte)SliderR.Value, (byte)SliderG.Value, (byte)SliderB.Value);
                        // Marks the change so the next mouse move over the slider raises
                        // SelectedColorChanged once more.
                        IsColorValueChanged = true;
                    }
                    if (SelectedColorChanged != null)
                    {
                        SelectedColorChanged(this, null);//触发委托
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box and swallowed, not rethrown.
                MessageBox.Show(ex.ToString() + "\n" + ex.Message);
            }
        }
        /// <summary>
        /// 鼠标离开和移动后触发的事件判断颜色是否改变
        /// </summary>
        private void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            
            // Re-sends the colour after a slider change; because the flag is cleared on every
            // move, each drag produces at most one extra notification.
            if (IsColorValueChanged && SelectedColorChanged != null)
            {
                SelectedColorChanged(this, null);//触发委托
            }
            IsColorValueChanged = false;
        }
        /// <summary>
        /// 加载界面事件
        /// </summary>
        private void DrawingShortcut_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 定义 TextBoxA  TextBoxR  TextBoxG  TextBoxB文本框四个控件只能输入主键盘数字
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = true;

            }
            // The if/else below sets Handled in every case: only the top-row digit keys D0 to D9
            // pass, and every other key is marked handled.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 限制TextBox输入文本只能是数字和小数点
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtbox = sender as TextBox;
            // Only the first change in the batch is examined.
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);

            int offset = changes[0].Offset;
            if (changes[0].AddedLength > 0)
            {
                double num = 0;
                // The whole text must parse as a double after the insert, otherwise the inserted
                // characters are removed and the caret goes back to the insert point, e.g. "12"
                // plus "a" at offset 2 gives "12a", which fails, and "12" is restored. Setting
                // Text fires this handler again with a removal (AddedLength 0), so it does not
                // loop.
                if (!Double.TryParse(txtbox.Text, out num))
                {
                    txtbox.Text = txtbox.Text.Remove(offset, changes[0].AddedLength);
                    txtbox.Select(offset, 0);
                }
            }

        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public DrawingShortcut()
        {
            // With IsMoveToPointEnabled, clicking a slider's track jumps the thumb straight to
            // that point instead of stepping.
            InitializeComponent();
            SliderA.IsMoveToPointEnabled = true;
            SliderB.IsMoveToPointEnabled = true;
            SliderG.IsMoveToPointEnabled = true;
            SliderR.IsMoveToPointEnabled = true;
        }
        public static Image StrokeDemoImage;
        /// <summary>
        /// 初始化加载
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Fills the font list with the names of the installed System.Drawing (GDI+) font
            // families; if no family has exactly the name in SelectedFontFamily, nothing gets
            // selected.
            ComboBoxFontFamily.Items.Clear();
            //遍历所有字体，填充字体库
            foreach (System.Drawing.FontFamily oneFontFamily in System.Drawing.FontFamily.Families)
            {
                ComboBoxFontFamily.Items.Add(oneFontFamily.Name);
            }
            //设置当前选值
            ComboBoxFontFamily.SelectedItem = SelectedFontFamily.Clone();
            //定义字体大小库
            int[] fsArr =new int[]{ 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            // Sizes are stored as doubles and turned back into ints in
            // ComboBoxFontSize_SelectionChanged; index 4 of fsArr is 12.
            ComboBoxFontSize.Items.Clear();
            //将字号绑定进下拉框
            foreach (int i in fsArr) { ComboBoxFontSize.Items.Add((double)i); }
            //设置初始值 12
            ComboBoxFontSize.SelectedIndex = 4;
            // Sets the preview directly rather than through SelectedFontBrush, so no
            // SelectedFontChanged is raised and the selectedFontBrush field stays null until a
            // setter or SetFont assigns it.
            TextBlockFontBrush.Background = new SolidColorBrush(SelectFontColor);
            ImageStroke.Stretch = Stretch.None;
            ImageStroke.HorizontalAlignment = HorizontalAlignment.Center;
            ImageStroke.VerticalAlignment = VerticalAlignment.Center;
            this.Margin = new Thickness(0);
            // Static field, so every instance shares it and the instance initialized last wins.
            StrokeDemoImage = ImageStroke;
            // Setting IsChecked from code raises no Click; IsPresureFeel starts true to match the box.
            CheckBoxPressure.IsChecked = true;
        }
        /// <summary>
        /// 对应的面板1
        /// </summary>
        public void setImagePanel1(Image image)
        {
            // Stores the host's image; no event is raised.
            ImagePanel1 = image;
        }
        /// <summary>
        /// 对应的面板2
        /// </summary>
        public void setImagePanel2(Image image)
        {
            ImagePanel2 = image;
        }
        /// <summary>
        /// Default family name; OnInitialized tries to select it in the font combo.
        /// </summary>
        string selectedFontFamily = "黑体";
        /// <summary>
        /// 获取和修改 字体系列属性
        /// </summary>
        public string SelectedFontFamily
        {
            get { return selectedFontFamily; }
            set
            {
                // Raises SelectedFontChanged on every assignment, even when the value is
                // unchanged.
                selectedFontFamily = value;
                if (SelectedFontChanged != null)
                {
                    SelectedFontChanged(this, new MyEventArgs(this, "SelectedFontFamily", SelectedFontFamily));
                }
            }
        }
        int selectedFontSize = 12;
        /// <summary>
        /// 获取或设置选择的文字大小
        /// </summary>
        public int SelectedFontSize
        {
            get { return selectedFontSize; }
            set
            {
                // Same pattern as the family setter, tagged "SelectedFontSize".
                selectedFontSize = value;
                if (SelectedFontChanged != null)
                {
                    SelectedFontChanged(this, new MyEventArgs(this, "SelectedFontSize", SelectedFontSize));
                }
            }
        }
        Brush selectedFontBrush;
        /// <summary>
        /// 获取或设置字体样式
        /// </summary>
        public Brush SelectedFontBrush
        {
            get { return selectedFontBrush; }
            set
            {
                selectedFontBrush = value;
                // Keeps the preview swatch in step with the brush before the event goes out.
                TextBlockFontBrush.Background = value;
                if (SelectedFontChanged != null)
                {
                    SelectedFontChanged(this, new MyEventArgs(this, "SelectedFontBrush", SelectedFontBrush));
                }
            }
        }
        Color selectFontColor = Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// 文字颜色
        /// </summary>
        public Color SelectFontColor
        {
            get { return selectFontColor; }
            set
            {
                selectFontColor = value;
                // Each colour assignment makes a new brush and goes through SelectedFontBrush, so
                // the swatch updates and one SelectedFontChanged is raised, tagged
                // "SelectedFontBrush".
                SelectedFontBrush = new SolidColorBrush(value);
            }
        }
        /// <summary>
        /// 字体属性变化回调
        /// </summary>
        public event MyEventHandler SelectedFontChanged;

        /// <summary>
        /// 通用函数，用于外部引用函数，设置字体类的样式属性，包括设置、字体、颜色
        /// </summary>
        /// <param name="selectFamily">选择字体家族</param>
        /// <param name="selectedSize">选择字体大小</param>
        /// <param name="textColor">文本颜色</param>
        public void SetFont(string selectFamily,int selectedSize, Color textColor)
        {
            // Writes the fields directly, bypassing the setters, so no SelectedFontChanged is
            // raised and the combo boxes are left as they are; only the preview swatch is redrawn.
            selectedFontFamily = selectFamily;
            selectFontColor = textColor;
            selectedFontSize = selectedSize;
            selectedFontBrush = new SolidColorBrush(selectFontColor);
            TextBlockFontBrush.Background = selectedFontBrush;
        }
        /// <summary>
        /// 字体系列改变事件
        /// </summary>
        private void ComboBoxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            SelectedFontFamily = (string)ComboBoxFontFamily.SelectedItem;

        }
        /// <summary>
        /// 字体大小改变事件
        /// </summary>
        private void ComboBoxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Convert.ToInt32 on a null item (no selection) yields 0.
            SelectedFontSize = Convert.ToInt32(ComboBoxFontSize.SelectedItem);

        }
        /// <summary>
        /// 弹出颜色选择对话框
        /// </summary>
        private void BtnTextColor_Click(object sender, RoutedEventArgs e)
        {

            // Modal dialog owned by the main window; only an explicit true result applies the
            // colour, so cancelling leaves the text colour unchanged.
            AdvancedColorPickerDialog colorPick = new AdvancedColorPickerDialog();
            colorPick.Owner = Application.Current.MainWindow;
            bool? isColored = colorPick.ShowDialog();
            if (isColored == true && isColored != null)
            {
                SelectFontColor = colorPick.CurrentColor;
            }
        }
        /// <summary>
        /// Stays 0 until the setter or SliderFlow_ValueChanged writes it.
        /// </summary>
        int strokeFlow;
        /// <summary>
        /// 获取或设置笔刷浓度
        /// </summary>
        public int StrokeFlow
        {
            get { return strokeFlow; }
            set
            {
                strokeFlow = value;
                // Moving the slider fires SliderFlow_ValueChanged whenever the value differs, and
                // that handler raises SelectedStrokeChanged.
                SliderFlow.Value = value;

            }
        }
        int strokeThiness;
        /// <summary>
        /// 毛笔粗细
        /// </summary>
        public int StrokeThiness
        {
            get { return strokeThiness; }
            set
            {
                strokeThiness = value;
                // Fires SliderStrokeThiness_ValueChanged when the value differs; that handler
                // writes the same value back, which fires no further change, so there is no loop.
                SliderStrokeThiness.Value = value;
            }
        }
        System.Nullable<bool> isPresureFeel = true;
        /// <summary>
        /// 是否允许压感
        /// </summary>
        public System.Nullable<bool> IsPresureFeel
        {
            get { return isPresureFeel; }
            set { isPresureFeel = value; }
        }
        /// <summary>
        /// 自定义笔刷属性，改变回调
        /// </summary>
        public event MyEventHandler SelectedStrokeChanged;
        /// <summary>
        /// 滑块的改变事件
        /// </summary>
        private void SliderStrokeThiness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 on a double rounds half to even, e.g. 2.5 gives 2 and 3.5 gives 4.
            StrokeThiness = Convert.ToInt32(SliderStrokeThiness.Value);
            TextBlockStrokeThiness.Text = StrokeThiness.ToString();
            // Shared with the flow slider, so SliderFlow_MouseLeave re-sends after either slider
            // has changed.
            IsWidthFlowChanged = true;
            if (SelectedStrokeChanged != null)
            {
                SelectedStrokeChanged(this, new MyEventArgs(sender, "StrokeThiness", StrokeThiness));
            }
        }
        bool IsWidthFlowChanged;
        /// <summary>
        /// 滑条
        /// </summary>
        private void SliderFlow_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Writes the field, not the property, so the slider's value is not reassigned from
            // inside its own handler.
            strokeFlow = Convert.ToInt32(SliderFlow.Value);
            TextBlockStrokeFlow.Text = StrokeFlow.ToString();
            IsWidthFlowChanged = true;
            if (SelectedStrokeChanged != null)
            {
                SelectedStrokeChanged(this, new MyEventArgs(sender, "StrokeFlow", strokeFlow));
            }
        }

        /// <summary>
        /// 鼠标离开时
        /// </summary>
        private void SliderFlow_MouseLeave(object sender, MouseEventArgs e)
        {
            // Always reports "StrokeFlow", whichever slider set the flag, then clears the flag so
            // the next leave sends nothing.
            if(IsWidthFlowChanged && SelectedStrokeChanged !=null)
            {
                SelectedStrokeChanged(this, new MyEventArgs(sender, "StrokeFlow", strokeFlow));
            }
            IsWidthFlowChanged = false;
        }

        private void CheckBoxPressure_Click(object sender, RoutedEventArgs e)
        {
            // The bool? from IsChecked is passed through unchanged to both the property and the
            // event.
            IsPresureFeel = CheckBoxPressure.IsChecked;
            if (SelectedStrokeChanged != null)
            {
                SelectedStrokeChanged(this, new MyEventArgs(sender, "IsPresureFeel", IsPresureFeel));
            }  
        }

     

    }
}
