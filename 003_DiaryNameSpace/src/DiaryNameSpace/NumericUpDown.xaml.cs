using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DiaryNameSpace
{
    /// <summary>
    /// 数值微调框: a text box with up and down buttons stepping by 1. Value is always kept inside
    /// Minimum..Maximum, and Maximum never goes below Minimum.
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Value is coerced into Minimum..Maximum on every set, so it is never stored out of range.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValue)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, new PropertyChangedCallback(OnMinimumChanged)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(100m, new PropertyChangedCallback(OnMaximumChanged), new CoerceValueCallback(CoerceMaximum)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Raised with the coerced old and new values whenever Value changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public NumericUpDown()
        {
            InitializeComponent();
        }

        private static void OnValueChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            NumericUpDown upDown = (NumericUpDown)element;
            upDown.ValueText.Text = upDown.Value.ToString();
            // WPF calls this only when the coerced value differs, so pressing at a limit raises no
            // event.
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)args.OldValue, (decimal)args.NewValue, ValueChangedEvent));
        }

        private static object CoerceValue(DependencyObject element, object value)
        {
            NumericUpDown upDown = (NumericUpDown)element;
            // With Min 0 and Max 100, 150 becomes 100 and -5 becomes 0.
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, (decimal)value));
        }

        private static void OnMinimumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // Maximum is re-coerced first, so Value is then clamped against the new Maximum. Min
            // 0, Max 10 and Value 5, then Min set to 20, give Max 20 and Value 20.
            element.CoerceValue(MaximumProperty);
            element.CoerceValue(ValueProperty);
        }

        private static void OnMaximumChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            element.CoerceValue(ValueProperty);
        }

        private static object CoerceMaximum(DependencyObject element, object value)
        {
            // A Maximum below Minimum is held at Minimum. The value that was set is kept and comes
            // back if Minimum drops again.
            return Math.Max(((NumericUpDown)element).Minimum, (decimal)value);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps any fraction: 2.5 goes to 3.5. At Maximum the result is clamped and nothing
            // changes.
            Value = Value + 1;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value = Value - 1;
        }

        //输入的数值在失去焦点或回车时生效；无法解析时恢复原值
        private void ValueText_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal typed;
            // Parsed with the current culture.
            if (decimal.TryParse(ValueText.Text, out typed))
            {
                Value = typed;
            }
            // The text is rewritten either way: "abc" restores the old value, and "500" with Max
            // 100 shows 100.
            ValueText.Text = Value.ToString();
        }

        private void ValueText_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter applies the text; with other keys it waits for focus loss.
            if (e.Key == Key.Enter)
            {
                ValueText_LostFocus(sender, e);
            }
        }
    }
}
