/*
 * A month calendar control whose nullable Date dependency property drives the whole display. When
 * the month changes, OnDateChanged refills lstboxMonth with one DiaryIntro per day, either from
 * the static getDiaryIntroList delegate or as numbered placeholders. It also shifts the
 * UniformGrid panel so day 1 sits under its weekday, and selects the current day. The
 * isMonthChanged flag decides whether a Date change rebuilds the list: the buttons, the keys and
 * FlipPage set it, while picking a day in the list only moves Date within the month. Each Date
 * change bubbles DateChanged; double-clicking a day raises DateSelected, and the add button raises
 * AddDiary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;

namespace DiaryNameSpace
{
    /// <summary>
    /// 日期选择控件
    /// 方便的选择日期
    /// </summary>
    public partial class DatePicker : UserControl
    {
        /// <summary>
        /// Callers return the day entries for the month containing the given date.
        /// </summary>
        public delegate List<DiaryIntro> getDiaryIntroListDelegate(DateTime Date);
        private UniformGrid unigridMonth;
        /// <summary>
        /// Static, so one delegate set through GetDiaryIntroList serves every DatePicker instance;
        /// while it is null, the list falls back to placeholders.
        /// </summary>
        private static getDiaryIntroListDelegate getDiaryIntroList;
        public static getDiaryIntroListDelegate GetDiaryIntroList
        {
            set { getDiaryIntroList = value; }
        }

        #region static-readonly
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(DatePicker), new PropertyMetadata(default(DateTime), new PropertyChangedCallback(DateChangedCallback)));

        /// <summary>
        /// Today's date at construction; the constructor starts on it and "back to today" returns
        /// to it.
        /// </summary>
        private DateTime datetimeSaved = DateTime.Now.Date;

        /// <summary>
        /// Starts true so the constructor's first Date assignment fills the list; OnDateChanged
        /// clears it after each rebuild.
        /// </summary>
        private bool isMonthChanged = true;

        /// <summary>
        /// 路由事件 日期改变
        /// </summary>
        public static readonly RoutedEvent DateChangedEvent = EventManager.RegisterRoutedEvent("DateChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(DatePicker));

        /// <summary>
        /// 路由事件 双击日期
        /// </summary>
        public static readonly RoutedEvent DateSelectedEvent = EventManager.RegisterRoutedEvent("DateSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePicker));

        /// <summary>
        /// 路由事件 添加日记
        /// </summary>
        public static readonly RoutedEvent AddDiaryEvent = EventManager.RegisterRoutedEvent("AddDiary", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DatePicker));

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public DatePicker()
        {
            InitializeComponent();

            // This value differs from the metadata default, so the change callback runs and builds
            // the first month. The grid isn't found yet at this point, so its column offset waits
            // for Loaded.
            this.Date = datetimeSaved;

            this.Loaded += DatePickerOnLoaded;
        }

        /// <summary>
        /// 对介绍页起作用
        /// </summary>
        private void DatePickerOnLoaded(object sender, RoutedEventArgs args)
        {
            try
            { 
                // The UniformGrid comes from the list box's template and exists in the visual tree
                // only once the control is loaded.
                this.unigridMonth = FindUniGrid(this.lstboxMonth);
                if (this.Date != null && this.unigridMonth != null)
                {
                    DateTime dt = (DateTime)Date;
                    // FirstColumn equals DayOfWeek with Sunday as 0, so a month starting on
                    // Wednesday leaves three blank cells before day 1.
                    this.unigridMonth.FirstColumn = (int)(new DateTime(dt.Year, dt.Month, 1).DayOfWeek);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        //找控件
        private UniformGrid FindUniGrid(DependencyObject vis)
        {
            // Depth-first search that checks vis itself, then each child in order, returning the
            // first UniformGrid found or null.
            if(vis is UniformGrid)
            {
                return vis as UniformGrid;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(vis); i++)
            {
                Visual v = (Visual)FindUniGrid(VisualTreeHelper.GetChild(vis, i));
                if (v != null)
                {
                    return v as UniformGrid;
                }  
            }
            return null;
        }

        #region properies
        /// <summary>
        /// 当前日期 <see cref="DatePicker.DateProperty"/>
        /// </summary>
        public DateTime? Date
        {
            get { return (DateTime?)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        #endregion

        #region events
        /// <summary>
        /// 日期改变时触发 路由事件 <see cref="DatePicker.DateChangedEvent"/>
        /// </summary>
        public event RoutedPropertyChangedEventHandler<DateTime?> DateChanged
        {
            add { AddHandler(DateChangedEvent, value); }
            remove { RemoveHandler(DateChangedEvent, value); }
        }

        /// <summary>
        /// 双击日期时触发 路由事件 <see cref="DatePicker.DateSelectedEvent"/>
        /// </summary>
       public event RoutedEventHandler DateSelected
       {
           add { AddHandler(DateSelectedEvent, value); }
           remove { RemoveHandler(DateSelectedEvent, value); }
       }

       /// <summary>
       /// 添加日记时触发 路由事件 <see cref="DatePicker.AddDiaryEvent"/>
       /// </summary>
       public event RoutedEventHandler AddDiary
       {
           add { AddHandler(AddDiaryEvent, value); }
           remove { RemoveHandler(AddDiaryEvent, value); }
       }

        #endregion


        /// <summary>
        /// 双击
        /// </summary>
        private void lstboxMonth_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks from the hit element up to the list box, raising DateSelected with each
            // ListBoxItem on the way as its source. A double-click that hits no item raises
            // nothing.
            UIElement elem = lstboxMonth.InputHitTest(e.GetPosition(lstboxMonth)) as UIElement;
            while (elem != lstboxMonth && elem != null)
            {
                if (elem is ListBoxItem)
                {
                    RoutedEventArgs args = new RoutedEventArgs(DateSelectedEvent, elem);  //双击lstboxMonth后吊起DateSelectedEvent
                    RaiseEvent(args);
                }
                elem = VisualTreeHelper.GetParent(elem) as UIElement;  //父控件
            }
        }

        /// <summary>
        /// 上一月 按钮
        /// </summary>
        private void ButtonBackOnClick(object sender, RoutedEventArgs args)
        {
            this.FlipPage(true);
        }

        /// <summary>
        /// 下一月 按钮
        /// </summary>
        private void ButtonForwardOnClick(object sender, RoutedEventArgs args)
        {
            this.FlipPage(false);
        }

        /// <summary>
        /// 回到今天
        /// </summary>
        private void ButtonToCurrentMonthOnClick(object sender, RoutedEventArgs args)
        {
            // Set even when Date already equals today; then no change callback runs and the flag
            // stays set until the next Date change.
            this.isMonthChanged = true;
            if (this.Date != datetimeSaved)
            {
                this.Date = datetimeSaved;
            }
        }

        /// <summary>
        /// 添加日记
        /// </summary>
        private void ButtonAddDiary_Click(object sender, RoutedEventArgs e)
        {

            RoutedEventArgs args = new RoutedEventArgs(AddDiaryEvent);  //当点击添加按钮后吊起AddDiaryEvent
            RaiseEvent(args);
        }

        /// <summary>
        /// 预览按下键
        /// PageDown 上一月
        /// PageUp 下一月
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs args)
        {
            base.OnKeyDown(args);
            // Key.Next is PageDown, which goes back a month; Key.Prior is PageUp, which goes
            // forward. Marking the key handled stops further processing.
            if (args.Key == Key.Next)
            {
                this.FlipPage(true);
                args.Handled = true;
                return;
            }
            if (args.Key == Key.Prior)
            {
                this.FlipPage(false); 
                args.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 翻页
        /// </summary>
        /// <param name="isBack">是否为上一月</param>
        private void FlipPage(bool isBack)
        {
            if (this.Date == null)
            {
                return;
            }
            this.isMonthChanged = true;
            var dt = (DateTime)this.Date;
            var month = isBack ? -1 : 1;
            // Shift turns a one-month step into a full year.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                month = month * 12;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl multiplies by 120 and clamps to ±1200 months: Ctrl alone moves 10 years,
                // and Ctrl+Shift gives 1440 months, clamped to 100 years.
                month = Math.Max(-1200, Math.Min(1200, 120 * month));
            }

            // C# division and remainder truncate toward zero. Going back one month from January
            // gives a year change of 0 and month 0, which the loop below turns into December of
            // the previous year.
            int year = dt.Year + (month) / 12;
            int monthToChange = dt.Month + (month) % 12;
            while (monthToChange < 1)
            {
                monthToChange = monthToChange + 12;
                year--;
            }
            while (monthToChange > 12)
            {
                monthToChange = monthToChange - 12;
                year++;
            }

            // Outside years 1..9999, the date pins to the first or last representable day instead
            // of letting the DateTime constructor throw.
            if (year < DateTime.MinValue.Year)
            {
                this.Date = DateTime.MinValue.Date;
                return;
            }
            if (year > DateTime.MaxValue.Year)
            {
                this.Date = DateTime.MaxValue.Date;
                return;
            }
            // Keeps the day but caps it at the target month's length, so day 31 moved into a
            // 30-day month becomes 30.
            this.Date = new DateTime(year, monthToChange, Math.Min(dt.Day, DateTime.DaysInMonth(year, monthToChange)));
        }

        /// <summary>
        /// 选择rq
        /// </summary>
        private void ListBoxOnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (this.Date == null)
            {
                return;
            }
            var d = (DateTime)this.Date;
            // Only the day changes and isMonthChanged stays false, so the list isn't rebuilt. The
            // day comes from parsing the selected item's Date text as an integer.
            if (this.lstboxMonth.SelectedIndex != -1)
            {
                this.Date = new DateTime(d.Year, d.Month, int.Parse((this.lstboxMonth.SelectedItem as DiaryIntro).Date));
            }
        }

        private static void DateChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as DatePicker).OnDateChanged(args.OldValue as DateTime?, args.NewValue as DateTime?);
        }

        protected virtual void OnDateChanged(DateTime? dtOldValue, DateTime? dtNewValue)
        {
            // A change within the same month skips the rebuild and only raises DateChanged.
            if (dtNewValue != null && isMonthChanged)
            {
                // Cleared before SelectedIndex is set below, because that selection sets Date
                // again and must not rebuild the list re-entrantly.
                isMonthChanged = false;
                DateTime dt = (DateTime)dtNewValue;
                this.txtblkMonthYear.Text = dt.ToString("yyyy 年 MM 月");
                int intThisMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
                if (this.unigridMonth != null)
                {
                    this.unigridMonth.FirstColumn = (int)(new DateTime(dt.Year, dt.Month, 1).DayOfWeek);
                }
                List<DiaryIntro> DiaryIntroList;
                if (getDiaryIntroList == null)
                {
                    // Placeholder labels are the day number padded to five digits, e.g. "00007"
                    // for day 7.
                    DiaryIntroList = new List<DiaryIntro>(intThisMonth);
                    for (int i = 0; i < intThisMonth; ++i)
                    {
                        DiaryIntro di = new DiaryIntro((i + 1).ToString("D5"), new DateTime(dt.Year, dt.Month, i + 1));
                        DiaryIntroList.Add(di);
                    }
                }
                else
                {
                    // Inside the change callback, Date already holds the new value.
                    DiaryIntroList = getDiaryIntroList((DateTime)Date); // 根据当月存在的日记情况生成介绍列表
                }
                // BeginInit and EndInit batch the clear and the adds into one update.
                this.lstboxMonth.BeginInit();
                this.lstboxMonth.Items.Clear();
                foreach (DiaryIntro inDI in DiaryIntroList)
                {
                    this.lstboxMonth.Items.Add(inDI);
                }
                this.lstboxMonth.EndInit();
                // Assumes one entry per day in order; this selection triggers
                // ListBoxOnSelectionChanged.
                this.lstboxMonth.SelectedIndex = dt.Day - 1;
            }

            // Raised for every change, whether or not the list was rebuilt.
            RoutedPropertyChangedEventArgs<DateTime?> eventArgs = new RoutedPropertyChangedEventArgs<DateTime?>(dtOldValue, dtNewValue, DateChangedEvent);
            eventArgs.Source = this;
            RaiseEvent(eventArgs);
        }
        /// <summary>
        /// Rebuilds the month regardless of isMonthChanged, does not change that flag and raises no
        /// DateChanged itself; placeholders here pad to two digits. Setting SelectedIndex may still
        /// set Date through ListBoxOnSelectionChanged.
        /// </summary>
        public void OnDateRefresh(DateTime? dtNewValue)
        {
            if (dtNewValue != null)
            {
                DateTime dt = (DateTime)dtNewValue;
                this.txtblkMonthYear.Text = dt.ToString("yyyy 年 MM 月");
                int intThisMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
                if (this.unigridMonth != null)
                {
                    this.unigridMonth.FirstColumn = (int)(new DateTime(dt.Year, dt.Month, 1).DayOfWeek);
                }
                List<DiaryIntro> DiaryIntroList;
                if (getDiaryIntroList == null)
                {
                    DiaryIntroList = new List<DiaryIntro>(intThisMonth);
                    for (int i = 0; i < intThisMonth; ++i)
                    {
                        DiaryIntro di = new DiaryIntro((i + 1).ToString("D2"), new DateTime(dt.Year, dt.Month, i + 1));
                        DiaryIntroList.Add(di);
                    }
                }
                else
                {
                    DiaryIntroList = getDiaryIntroList((DateTime)Date); // 根据当月存在的日记情况生成介绍列表
                }
                this.lstboxMonth.BeginInit();
                this.lstboxMonth.Items.Clear();
                foreach (DiaryIntro inDI in DiaryIntroList)
                {
                    this.lstboxMonth.Items.Add(inDI);
                }
                this.lstboxMonth.EndInit();
                this.lstboxMonth.SelectedIndex = dt.Day - 1;
            }
        }
    }
}
