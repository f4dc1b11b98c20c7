/*
 * A WPF user control that draws a range bar with three draggable thumbs over nested decimal
 * bounds: ExMinimum, Minimum, Value, Maximum and ExMaximum. The coercion callbacks clamp these
 * bounds toward that ascending order. When a bound changes, its change callback re-runs the
 * coercion of the bounds that depend on it, recomputes TotalNum and the four rectangle widths, and
 * raises a bubbling routed event for Value, Minimum, Maximum or TotalNum. MoveUnit turns one unit
 * of value into pixels of the border named myBorder, and the four widths split that border into
 * the segments before Minimum, from Minimum to Value, from Value to Maximum, and after Maximum.
 * Mouse handlers on the thumbs turn horizontal pointer movement into whole units and add them to
 * or subtract them from Minimum, Value or Maximum, leaving the clamping to the coercions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DiaryNameSpace
{
    /// <summary>
    /// PlayProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class PlayProgressBar : UserControl
    {
        #region 依赖属性的使用

        /// <summary>
        /// These defaults seed the metadata of the matching dependency properties; Minimum and
        /// ExMinimum share DefaultMinValue, and Maximum and ExMaximum share DefaultMaxValue.
        /// </summary>
        private static readonly decimal DefaultMinValue = 0;

        private static readonly decimal DefaultValue = 0;

        private static readonly decimal DefaultMaxValue = 100;

        /// <summary>
        /// Matches what CoerceTotalNum yields for the defaults: (100 - 0) + 1 = 101, which counts
        /// both ends of the range.
        /// </summary>
        private static readonly decimal DefaultTotalNum = 101;

        /// <summary>
        /// All four rectangle widths start at 0 and only take real values once their coercion is
        /// re-run against a laid-out border.
        /// </summary>
        private const double DefaultRectangleWidth = 0;

        /// <summary>
        /// This value holds only until MoveUnit is first coerced; after that the value comes from
        /// the border width, never from this constant.
        /// </summary>
        private const double DefaultMoveUnit = 1;

        /// <summary>
        /// 值的属性
        /// </summary>
        public static readonly DependencyProperty ValueProperty =DependencyProperty.Register("Value", typeof(decimal), typeof(PlayProgressBar),
                  new FrameworkPropertyMetadata(DefaultValue,
                  new PropertyChangedCallback(OnValueChanged),
                  new CoerceValueCallback(CoerceValue)));

        /// <summary>
        /// 获得或设置属性
        /// </summary>
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// 值改变则FIRE另外一个事件
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnValueChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // Runs only after the coerced Value actually changes. The routed ValueChanged event is
            // raised before Rectangle2 and Rectangle3 are recomputed, so handlers of that event
            // still read the old widths.
            PlayProgressBar progressBar = (PlayProgressBar)element;
            decimal oldValue = (decimal)args.OldValue;
            decimal newValue = (decimal)args.NewValue;

            // The old and new values here are the effective ones after CoerceValue has clamped
            // them, not the raw numbers a caller assigned.
            RoutedPropertyChangedEventArgs<decimal> e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue, ValueChangedEvent);
            progressBar.OnValueChanged(e);
            // Value sits between Minimum and Maximum, so moving it only resizes the two middle
            // segments; Rectangle1 and Rectangle4 depend only on the bounds.
            element.CoerceValue(Rectangle2WidthProperty);
            element.CoerceValue(Rectangle3WidthProperty);
        }

        /// <summary>
        /// 数值的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceValue(DependencyObject element, object value)
        {
            decimal currValue = (decimal)value;
            PlayProgressBar pb = (PlayProgressBar)element;
            // Clamps the incoming value into [Minimum, Maximum]; with Minimum 10 and Maximum 50,
            // setting 70 stores 50 and setting 5 stores 10. The decimal overloads of Math.Min and
            // Math.Max are used, so no rounding takes place.
            return Math.Max(pb.Minimum, Math.Min(pb.Maximum, currValue));
        }

        /// <summary>
        /// 当前显示最小值
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =DependencyProperty.Register("Minimum", typeof(decimal), typeof(PlayProgressBar),
                 new FrameworkPropertyMetadata(DefaultMinValue, OnMinimumChanged,
                  new CoerceValueCallback(CoerceMinimum)));

        /// <summary>
        /// 获得或设置当前最小属性
        /// </summary>
        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// 最小值改变则FIRE另外一个事件
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnMinimumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // The dependent values are re-coerced before MinValueChanged is raised, so listeners
            // see Maximum, Value, TotalNum and the first two widths already adjusted to the new
            // Minimum.
            element.CoerceValue(MaximumProperty);
            element.CoerceValue(ValueProperty);
            element.CoerceValue(TotalNumProperty);
            element.CoerceValue(Rectangle1WidthProperty);
            element.CoerceValue(Rectangle2WidthProperty);
            PlayProgressBar pb = (PlayProgressBar)element;
            decimal oldValue = (decimal)args.OldValue;
            decimal newValue = (decimal)args.NewValue;

            RoutedPropertyChangedEventArgs<decimal> e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue, MinValueChangedEvent);
            pb.OnMinValueChanged(e);

        }

        /// <summary>
        /// 最小值的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceMinimum(DependencyObject element, object value)
        {
            decimal minvalue = (decimal)value;
            PlayProgressBar pb = (PlayProgressBar)element;
            // Keeps Minimum at or above ExMinimum and then at or below Maximum, with the upper
            // limit applied last. For example, with ExMinimum 0 and Maximum 40, an incoming -5
            // gives 0 and an incoming 60 gives 40.
            return Math.Min(Math.Max(minvalue, pb.ExMinimum), pb.Maximum);
        }

        /// <summary>
        /// 最小下限属性
        /// </summary>
        public static readonly DependencyProperty ExMinimumProperty =
            DependencyProperty.Register("ExMinimum",
                typeof(decimal), typeof(PlayProgressBar),
                new FrameworkPropertyMetadata(DefaultMinValue, OnExMinimumChanged,
                  new CoerceValueCallback(CoerceExMinimum)));

        /// <summary>
        /// 获得或设置最小下限属性
        /// </summary>
        public decimal ExMinimum
        {
            get { return (decimal)GetValue(ExMinimumProperty); }
            set { SetValue(ExMinimumProperty, value); }
        }

        /// <summary>
        /// 最小下限的调用更改
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnExMinimumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // ExMaximum is re-coerced first, because CoerceExMaximum lifts it to at least the new
            // ExMinimum and CoerceMaximum then clamps against it; the inner bounds follow.
            // Re-coercing MoveUnit recomputes pixels per unit for the new span, and its own change
            // callback refreshes all four widths when that value changes.
            element.CoerceValue(ExMaximumProperty);
            element.CoerceValue(MaximumProperty);
            element.CoerceValue(MinimumProperty);
            element.CoerceValue(TotalNumProperty);
            element.CoerceValue(ValueProperty);
            element.CoerceValue(MoveUnitProperty);
            element.CoerceValue(Rectangle1WidthProperty);
        }

        /// <summary>
        /// 最小下限约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceExMinimum(DependencyObject element, object value)
        {
            // Passes any value through unchanged; ExMaximum is kept from falling below ExMinimum
            // by CoerceExMaximum, which OnExMinimumChanged triggers.
            return (decimal)value;
        }

        /// <summary>
        /// 当前最大属性
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(decimal),
        typeof(PlayProgressBar), new FrameworkPropertyMetadata(DefaultMaxValue, OnMaximumChanged,
                new CoerceValueCallback(CoerceMaximum)));

        /// <summary>
        /// 获得或设置当前最大属性
        /// </summary>
        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// 当前最大改变调用
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnMaximumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // Same pattern as the Minimum callback: Minimum, TotalNum, Value and the two
            // right-hand widths are refreshed before MaxValueChanged is raised.
            element.CoerceValue(MinimumProperty);
            element.CoerceValue(TotalNumProperty);
            element.CoerceValue(ValueProperty);
            element.CoerceValue(Rectangle3WidthProperty);
            element.CoerceValue(Rectangle4WidthProperty);
            PlayProgressBar pb = (PlayProgressBar)element;
            decimal oldValue = (decimal)args.OldValue;
            decimal newValue = (decimal)args.NewValue;
            RoutedPropertyChangedEventArgs<decimal> e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue, MaxValueChangedEvent);
            pb.OnMaxValueChanged(e);

        }

        /// <summary>
        /// 当前最大约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceMaximum(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;

            decimal max = (decimal)value;
            // Mirror of CoerceMinimum: the value is first raised to at least Minimum and then
            // capped at ExMaximum, so ExMaximum wins if the two conflict. With Minimum 20 and
            // ExMaximum 100, an incoming 10 gives 20 and an incoming 130 gives 100.
            return Math.Min(Math.Max(max, pb.Minimum), pb.ExMaximum);
        }

        /// <summary>
        /// 最大上限属性
        /// </summary>
        public static readonly DependencyProperty ExMaximumProperty =
        DependencyProperty.Register("ExMaximum",
            typeof(decimal), typeof(PlayProgressBar),
            new FrameworkPropertyMetadata(DefaultMaxValue, OnExMaximumChanged,
                new CoerceValueCallback(CoerceExMaximum)));

        /// <summary>
        /// 获得或设置最大上限属性
        /// </summary>
        public decimal ExMaximum
        {
            get { return (decimal)GetValue(ExMaximumProperty); }
            set { SetValue(ExMaximumProperty, value); }
        }

        /// <summary>
        /// 最大上限改变调用
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnExMaximumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // Maximum is re-coerced before Minimum, so Minimum, which clamps against Maximum, sees
            // the new upper bound. TotalNum, Value and MoveUnit follow, and Rectangle4 covers the
            // segment to the right of Maximum.
            element.CoerceValue(MaximumProperty);
            element.CoerceValue(MinimumProperty);
            element.CoerceValue(TotalNumProperty);
            element.CoerceValue(ValueProperty);
            element.CoerceValue(MoveUnitProperty);
            element.CoerceValue(Rectangle4WidthProperty);
        }

        /// <summary>
        /// 最大上限约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceExMaximum(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            decimal max = (decimal)value;
            // Visibility is decided from the incoming value, since the stored ExMaximum still
            // holds the value from before it; the thumbs hide when the outer range is empty.
            if (max <= pb.ExMinimum)
            {
                pb.Thumb1.Visibility = Visibility.Hidden;
                pb.Thumb2.Visibility = Visibility.Hidden;
                pb.Thumb3.Visibility = Visibility.Hidden;
            }
            else
            {
                pb.Thumb1.Visibility = Visibility.Visible;
                pb.Thumb2.Visibility = Visibility.Visible;
                pb.Thumb3.Visibility = Visibility.Visible;
            }
            // Returns at least ExMinimum, so an ExMaximum set below ExMinimum collapses to an
            // empty outer range rather than an inverted one; with ExMinimum 10, an incoming 4
            // stores 10.
            return Math.Max(max, pb.ExMinimum);
        }

        /// <summary>
        /// 总数属性
        /// </summary>
        public static readonly DependencyProperty TotalNumProperty =
            DependencyProperty.Register("TotalNum",
                typeof(decimal), typeof(PlayProgressBar),
                new FrameworkPropertyMetadata(DefaultTotalNum, OnTotalNumChanged,
                  new CoerceValueCallback(CoerceTotalNum)));

        /// <summary>
        /// 获得或设置总数属性
        /// </summary>
        public decimal TotalNum
        {
            get { return (decimal)GetValue(TotalNumProperty); }
            set { SetValue(TotalNumProperty, value); }
        }

        /// <summary>
        /// 总数改变调用FIRE 事件
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnTotalNumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            decimal oldValue = (decimal)args.OldValue;
            decimal newValue = (decimal)args.NewValue;

            RoutedPropertyChangedEventArgs<decimal> e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue, TotalNumChangedEvent);
            pb.OnTotalNumChanged(e);
        }

        /// <summary>
        /// 总数约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceTotalNum(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            // The supplied value is ignored and TotalNum is always derived. When both outer bounds
            // are 0 the count is 0, instead of the 1 that the formula below gives when Minimum and
            // Maximum are both 0.
            if (pb.ExMinimum == pb.ExMaximum && pb.ExMinimum == 0)
            {
                return (decimal)0;
            }
            else
            {
                // Counts the whole positions from Minimum to Maximum inclusive: Minimum 20 and
                // Maximum 30 give 11.
                return (pb.Maximum - pb.Minimum) + 1;
            }
        }

        /// <summary>
        /// MoveUnit is the pixel width of one unit of the ExMinimum-to-ExMaximum span. Every
        /// rectangle width and every thumb drag step is scaled by it.
        /// </summary>
        public static readonly DependencyProperty MoveUnitProperty =
            DependencyProperty.Register("MoveUnit", typeof(double),
            typeof(PlayProgressBar), new FrameworkPropertyMetadata(DefaultMoveUnit, OnMoveUnitValueChanged,
                new CoerceValueCallback(CoerceMoveUnitValue)));

        /// <summary>
        /// 获得或设置单个最小值使得 rectangle_2增加的宽度
        /// </summary>
        public double MoveUnit
        {
            get
            {
                return (double)GetValue(MoveUnitProperty);
            }
            set
            {
                SetValue(MoveUnitProperty, value);
            }
        }


        /// <summary>
        /// 最小值增大单元改变则引发改变 rectangle_2
        /// </summary>
        /// <param name="element"></param>
        /// <param name="args"></param>
        private static void OnMoveUnitValueChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            element.CoerceValue(Rectangle1WidthProperty);
            element.CoerceValue(Rectangle2WidthProperty);
            element.CoerceValue(Rectangle3WidthProperty);
            element.CoerceValue(Rectangle4WidthProperty);
        }

        /// <summary>
        /// 值增大单位的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceMoveUnitValue(DependencyObject element, object value)
        {
            // The assigned value is discarded and recomputed from myBorder.ActualWidth, so writing
            // MoveUnit only forces a recalculation. ActualWidth is 0 before layout, and the Loaded
            // handler assigns MoveUnit again once layout has run.
            PlayProgressBar pb = (PlayProgressBar)element;
            if (pb.ExMaximum == pb.ExMinimum)
            {
                // With an empty outer span, one unit takes the whole border width, so the
                // expression below is never reached with a zero divisor.
                return pb.myBorder.ActualWidth;
            }
            else
            {
                // A 500-pixel border with ExMinimum 0 and ExMaximum 100 gives 5 pixels per unit.
                // The decimal span is converted to double before dividing.
                return (pb.myBorder.ActualWidth / (double)(pb.ExMaximum - pb.ExMinimum));
            }
        }

        /// <summary>
        /// 获得或设置Rectangle1的宽度
        /// </summary>
        public double Rectangle1Width
        {
            get
            {
                return (double)GetValue(Rectangle1WidthProperty);
            }
            set
            {
                SetValue(Rectangle1WidthProperty, value);
            }
        }

        /// <summary>
        /// Rectangle1的宽度
        /// </summary>
        public static readonly DependencyProperty Rectangle1WidthProperty
         = DependencyProperty.Register("Rectangle1Width",
            typeof(double), typeof(PlayProgressBar),
            new FrameworkPropertyMetadata(DefaultRectangleWidth, OnRectangle1WidthValueChanged,
             new CoerceValueCallback(CoerceRectangle1WidthValue)));

        private static void OnRectangle1WidthValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        /// <summary>
        /// Rectangle1长度的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceRectangle1WidthValue(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            if (pb.ExMaximum == pb.ExMinimum)
            {
                return (double)0;
            }
            else
            {
                // Width of the segment to the left of Minimum, (Minimum - ExMinimum) × MoveUnit.
                // With ExMinimum 0, Minimum 20 and MoveUnit 5, this is 100 pixels. Like the other
                // three width coercions, it ignores the assigned value.
                return (double)(pb.Minimum - pb.ExMinimum) * pb.MoveUnit;
            }
        }

        /// <summary>
        /// 获得或设置Rectangle2的宽度
        /// </summary>
        public double Rectangle2Width
        {
            get
            {
                return (double)GetValue(Rectangle2WidthProperty);
            }
            set
            {
                SetValue(Rectangle2WidthProperty, value);
            }
        }

        /// <summary>
        /// Rectangle2的宽度
        /// </summary>
        public static readonly DependencyProperty Rectangle2WidthProperty
         = DependencyProperty.Register("Rectangle2Width",
            typeof(double), typeof(PlayProgressBar),
            new FrameworkPropertyMetadata(DefaultRectangleWidth, OnRectangle2WidthValueChanged,
             new CoerceValueCallback(CoerceRectangle2WidthValue)));

        private static void OnRectangle2WidthValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        /// <summary>
        /// Rectangle2长度的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceRectangle2WidthValue(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            if (pb.ExMaximum == pb.ExMinimum)
            {
                return (double)0;
            }
            else
            {
                // Width from Minimum to Value; continuing the example with Value 50, (50 - 20) × 5
                // = 150 pixels.
                return (double)(pb.Value - pb.Minimum) * pb.MoveUnit;
            }
        }

        /// <summary>
        /// 获得或设置Rectangle3的宽度
        /// </summary>
        public double Rectangle3Width
        {
            get
            {
                return (double)GetValue(Rectangle3WidthProperty);
            }
            set
            {
                SetValue(Rectangle3WidthProperty, value);
            }
        }

        /// <summary>
        /// Rectangle3的宽度
        /// </summary>
        public static readonly DependencyProperty Rectangle3WidthProperty
         = DependencyProperty.Register("Rectangle3Width",
            typeof(double), typeof(PlayProgressBar),
            new FrameworkPropertyMetadata(DefaultRectangleWidth, OnRectangle3WidthValueChanged,
                new CoerceValueCallback(CoerceRectangle3WidthValue)));

        private static void OnRectangle3WidthValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        /// <summary>
        /// Rectangle3长度的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceRectangle3WidthValue(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            if (pb.ExMaximum == pb.ExMinimum)
            {
                // With an empty outer span this segment takes one MoveUnit, which
                // CoerceMoveUnitValue makes the full border width, while the other three widths
                // are 0.
                return pb.MoveUnit;
            }
            else
            {
                // Width from Value to Maximum; with Maximum 80 in the running example, (80 - 50) ×
                // 5 = 150 pixels.
                return (double)(pb.Maximum - pb.Value) * pb.MoveUnit;
            }
        }

        /// <summary>
        /// 获得或设置Rectangle4的宽度
        /// </summary>
        public double Rectangle4Width
        {
            get
            {
                return (double)GetValue(Rectangle4WidthProperty);
            }
            set
            {
                SetValue(Rectangle4WidthProperty, value);
            }
        }

        /// <summary>
        /// Rectangle4的宽度
        /// </summary>
        public static readonly DependencyProperty Rectangle4WidthProperty
         = DependencyProperty.Register("Rectangle4Width",
            typeof(double), typeof(PlayProgressBar),
            new FrameworkPropertyMetadata(DefaultRectangleWidth, OnRectangle4WidthValueChanged,
             new CoerceValueCallback(CoerceRectangle4WidthValue)));

        private static void OnRectangle4WidthValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        /// <summary>
        /// Rectangle4长度的约束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceRectangle4WidthValue(DependencyObject element, object value)
        {
            PlayProgressBar pb = (PlayProgressBar)element;
            if (pb.ExMaximum == pb.ExMinimum)
            {
                return (double)0;
            }
            else
            {
                // Width to the right of Maximum: (100 - 80) × 5 = 100 pixels. The four widths add
                // up to (ExMaximum - ExMinimum) × MoveUnit, the border width: here 100 + 150 + 150
                // + 100 = 500. This holds once all four have been coerced after the latest bound
                // and MoveUnit changes.
                return (double)(pb.ExMaximum - pb.Maximum) * pb.MoveUnit;
            }
        }

        //当Slider中Thumb的值改变会转发的所有的路由事件
        public static readonly RoutedEvent ValueChangedEvent = EventManager.
            RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(PlayProgressBar));

        /// <summary>
        /// 数值改变触发的事件
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add
            {
                AddHandler(ValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ValueChangedEvent, value);
            }
        }

        /// <summary>
        /// 数值改变作出反应
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            // RaiseEvent sends the args from this control up the element tree, because the event
            // is registered with the Bubble strategy. An override that skips this call stops the
            // event from reaching any handler.
            this.RaiseEvent(args);
        }

        //当总个数进行改变
        public static readonly RoutedEvent TotalNumChangedEvent = EventManager.
            RegisterRoutedEvent("TotalNumChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(PlayProgressBar));

        /// <summary>
        /// 总个数改变触发的事件
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> TotalNumChanged
        {
            add
            {
                AddHandler(TotalNumChangedEvent, value);
            }
            remove
            {
                RemoveHandler(TotalNumChangedEvent, value);
            }
        }

        /// <summary>
        /// 总个数改变作出反应
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnTotalNumChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            // Reached only when the coerced TotalNum actually changes, for example when dragging
            // Thumb1 or Thumb3 widens or narrows the inner range.
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raised from the Maximum change callback after the dependent values are re-coerced,
        /// carrying the old and new Maximum.
        /// </summary>
        public static readonly RoutedEvent MaxValueChangedEvent = EventManager.
            RegisterRoutedEvent("MaxValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(PlayProgressBar));

        /// <summary>
        /// 最大数值改变触发的事件
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> MaxValueChanged
        {
            add
            {
                AddHandler(MaxValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(MaxValueChangedEvent, value);
            }
        }

        /// <summary>
        /// 最大数值改变作出反应
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnMaxValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            this.RaiseEvent(args);
        }

        //最小值改变
        public static readonly RoutedEvent MinValueChangedEvent = EventManager.
            RegisterRoutedEvent("MinValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(PlayProgressBar));

        /// <summary>
        /// 最小值改变触发的事件
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> MinValueChanged
        {
            add
            {
                AddHandler(MinValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(MinValueChangedEvent, value);
            }
        }

        /// <summary>
        /// 最小值改变作出反应
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnMinValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            this.RaiseEvent(args);
        }
        #endregion

        #region 成员变量

        /// <summary>
        /// Pixel X of the drag reference point, relative to the element named UserControl. It is
        /// set on press and then advanced in whole MoveUnit steps, so after each move it lies
        /// within half a unit of the real pointer position.
        /// </summary>
        private double theMousePoint; //不知道为什么，当用户单击了第一个小拇指之后鼠标会有一个移动，为了将这个移动恢复原状
                                      //有必要知道鼠标以前的位置。
        bool isMousePress = false;//判断是否鼠标是按下时拖动
        /// <summary>
        /// Kept across MouseMove calls and shared by all three thumbs, like isMousePress, so only
        /// one drag is tracked at a time.
        /// </summary>
        private Direction mydirection;//移动方向
        /// <summary>
        /// Up means the pointer moved to a larger X, which increases the dragged bound; Down means
        /// it moved to a smaller X.
        /// </summary>
        enum Direction
        {
            Up, Down
        }

        #endregion

        #region 构造函数
        public PlayProgressBar()
        {
            // InitializeComponent must run first, because it assigns Thumb1, Thumb2, Thumb3 and
            // myBorder, which the handler setup and the coercion callbacks read.
            InitializeComponent();
            InitialThumbEnentHandler();
            this.Loaded += new RoutedEventHandler(PlayProgressBar_Loaded);
        }

        /// <summary>
        /// 为三个小拇指赋予拖动的事件
        /// </summary>
        private void InitialThumbEnentHandler()
        {
            // Passing true for handledEventsToo lets these handlers run even after Thumb has
            // marked the mouse event handled for its own drag logic. All three thumbs share the
            // same three handlers and are told apart by the sender.
            this.Thumb1.AddHandler(Thumb.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonDown), true);
            this.Thumb1.AddHandler(Thumb.MouseMoveEvent, new MouseEventHandler(Thumb_MouseMove), true);
            this.Thumb1.AddHandler(Thumb.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonUp), true);
            this.Thumb2.AddHandler(Thumb.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonDown), true);
            this.Thumb2.AddHandler(Thumb.MouseMoveEvent, new MouseEventHandler(Thumb_MouseMove), true);
            this.Thumb2.AddHandler(Thumb.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonUp), true);
            this.Thumb3.AddHandler(Thumb.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonDown), true);
            this.Thumb3.AddHandler(Thumb.MouseMoveEvent, new MouseEventHandler(Thumb_MouseMove), true);
            this.Thumb3.AddHandler(Thumb.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Thumb_MouseLeftButtonUp), true);
        }

        void PlayProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // By the time Loaded fires, layout has given myBorder its ActualWidth, so MoveUnit now
            // reflects the real pixel width.
            updateMoveUnit();
        }

        /// <summary>
        /// 初始化得到每次增加的宽度
        /// </summary>
        private void updateMoveUnit()
        {
            // Visibility follows the same rule as CoerceExMaximum: the thumbs show only when the
            // outer range is non-empty. The assignments to MoveUnit pass through
            // CoerceMoveUnitValue, which computes the same quotient or full width.
            if (this.ExMaximum > this.ExMinimum)
            {
                this.Thumb1.Visibility = Visibility.Visible;
                this.Thumb2.Visibility = Visibility.Visible;
                this.Thumb3.Visibility = Visibility.Visible;
                this.MoveUnit = this.myBorder.ActualWidth / (double)(this.ExMaximum - this.ExMinimum);
            }
            else
            {
                this.Thumb1.Visibility = Visibility.Hidden;
                this.Thumb2.Visibility = Visibility.Hidden;
                this.Thumb3.Visibility = Visibility.Hidden;
                MoveUnit = this.myBorder.ActualWidth;
            }
        }
        #endregion

        #region 事件响应函数
        private void Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Thumb thumb = sender as Thumb;
            // Records the press position as the drag reference; later moves are measured from it.
            theMousePoint = Mouse.GetPosition(this.UserControl).X;
            isMousePress = true;
            if (thumb != null)
            {
                // Capturing keeps MouseMove and MouseLeftButtonUp arriving at this thumb while the
                // pointer is outside it.
                thumb.CaptureMouse();
            }
            else
            {
                // A sender that is not a Thumb cannot be captured here, so the drag is cancelled
                // straight away.
                isMousePress = false;
            }
        }

        private void Thumb_MouseMove(object sender, MouseEventArgs e)
        {
            
            // Plain hover moves over a thumb also reach this handler; they are ignored unless a
            // press on a thumb started a drag.
            if (!isMousePress)
            {
                return;
            }
            Thumb thumb = sender as Thumb;
            // Same coordinate space as theMousePoint, so their difference is the pixel distance
            // dragged since the last whole-unit step.
            double movePoint = Mouse.GetPosition(this.UserControl).X;

            double movelen = 0;
            // If the pointer has not moved, movedUnits stays 0 and mydirection keeps its last
            // value, so the property below is set to the value it already has and no change event
            // fires.
            decimal movedUnits = 0;

            //下面这段if 语句类似于与一个初始化方向的过程
            if (movePoint > theMousePoint)
            {
                mydirection = Direction.Up;
                // Pixels become whole units through Math.Round, which by default rounds midpoints
                // to even. With MoveUnit 5, reference 100 and pointer 112: 12 / 5 = 2.4 rounds to
                // 2, the reference moves to 110 and 2 units are applied. The leftover 2 pixels
                // count toward the next move.
                movelen = Math.Round((movePoint - theMousePoint) / this.MoveUnit);
                theMousePoint += movelen * this.MoveUnit;
                movedUnits = (decimal)(movelen);

            }
            else if (movePoint < theMousePoint)
            {
                mydirection = Direction.Down;
                // Mirror of the rightward case: pointer 93, reference 100 and MoveUnit 5 give 7 /
                // 5 = 1.4, rounded to 1 unit, and the reference moves to 95.
                movelen = Math.Round((theMousePoint - movePoint) / this.MoveUnit);
                theMousePoint -= movelen * this.MoveUnit;
                movedUnits = (decimal)movelen;
            }



            // Thumb1 drags Minimum, Thumb2 drags Value and Thumb3 drags Maximum. The guards only
            // stop a bound that is already at its limit. An overshoot is clamped by coercion:
            // adding 5 to a Minimum of 48 with Maximum 50 stores 50.
            if (thumb == this.Thumb1)
            {
                if (mydirection == Direction.Up && this.Minimum < this.Maximum)
                {
                    // Raising Minimum above Value makes OnMinimumChanged re-coerce Value upward,
                    // so the middle thumb is pushed along.
                    this.Minimum += movedUnits;
                }
                else if (mydirection == Direction.Down && this.Minimum > this.ExMinimum)
                {
                    this.Minimum -= movedUnits;
                }
            }
            else if (thumb == this.Thumb2)
            {
                if (mydirection == Direction.Up && this.Value < this.Maximum)
                {
                    this.Value += movedUnits;
                }
                else if (mydirection == Direction.Down && this.Value > this.Minimum)
                {
                    this.Value -= movedUnits;
                }
            }
            else if (thumb == this.Thumb3)
            {
                if (mydirection == Direction.Up && this.Maximum < this.ExMaximum)
                {
                    this.Maximum += movedUnits;
                }
                else if (mydirection == Direction.Down && this.Maximum > this.Minimum)
                {
                    // Lowering Maximum below Value makes OnMaximumChanged re-coerce Value downward
                    // in the same way.
                    this.Maximum -= movedUnits;
                }
            }
        }

        private void Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isMousePress)
            {
                return;
            }
            // The flag is cleared before capture is released, so no later MouseMove can change
            // values after the button goes up.
            isMousePress = false;
            Thumb thumb = sender as Thumb;
            // Releases capture only when this thumb holds it, leaving any other element's capture
            // alone.
            if (thumb != null && thumb.IsMouseCaptured)
            {
                thumb.ReleaseMouseCapture();
            }
        }
        #endregion
    }
}
