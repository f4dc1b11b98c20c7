/*
 * A WPF rating control that shows a row of stars and tracks a Rank from 0 to maxRank. Setting
 * Rank, by code or by clicking a star, passes through ValidateRankValue and then onRankChanged.
 * That callback recolours each star against the new value and raises the bubbling RankChanged
 * event. A right click sets the top rank. Fill, SelectFill and Stroke only supply brushes for the
 * stars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Shapes;

namespace DiaryNameSpace
{
    public partial class StarTabControl : UserControl
    {
        /// <summary>
        /// Fill and Stroke reuse Shape's property identifiers through AddOwner, while SelectFill
        /// and Rank are registered as new properties.
        /// </summary>
        public static readonly DependencyProperty FillProperty;
        public static readonly DependencyProperty SelectFillProperty;
        public static readonly DependencyProperty StrokeProperty;
        public static readonly DependencyProperty RankProperty;

        /// <summary>
        /// Static, so every instance shares this upper bound for validation and the right-click
        /// rank.
        /// </summary>
        private static int maxRank = 5;//表示达到最高分5分
        private const int DefaultRank = 0;

        static StarTabControl()
        {
            FrameworkPropertyMetadata fill_meta = new FrameworkPropertyMetadata();
            fill_meta.DefaultValue = Brushes.Gray;
            // Inherits marks the value as inheritable down the element tree below this control.
            fill_meta.Inherits = true;
            FillProperty = Shape.FillProperty.AddOwner(typeof(StarTabControl));
            // OverrideMetadata gives this owner type its own gray default instead of Shape's.
            FillProperty.OverrideMetadata(typeof(StarTabControl), fill_meta);

            FrameworkPropertyMetadata selectfill_meta = new FrameworkPropertyMetadata();
            selectfill_meta.DefaultValue = Brushes.Gold;
            selectfill_meta.Inherits = true;
            SelectFillProperty = DependencyProperty.Register("SelectFill", typeof(Brush), typeof(StarTabControl), selectfill_meta);

            FrameworkPropertyMetadata stroke_meta = new FrameworkPropertyMetadata();
            stroke_meta.DefaultValue = Brushes.Gray;
            stroke_meta.Inherits = true;
            StrokeProperty = Shape.StrokeProperty.AddOwner(typeof(StarTabControl));
            StrokeProperty.OverrideMetadata(typeof(StarTabControl), stroke_meta);

            FrameworkPropertyMetadata Rank_meta = new FrameworkPropertyMetadata();
            Rank_meta.DefaultValue = DefaultRank;
            Rank_meta.Inherits = true;
            // The validator runs before a value is stored and the callback after it changes, so
            // onRankChanged only ever sees values from 0 to maxRank.
            Rank_meta.PropertyChangedCallback = onRankChanged;
            RankProperty = DependencyProperty.Register("Rank", typeof(int), typeof(StarTabControl), Rank_meta, ValidateRankValue);
        }


        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
        public Brush SelectFill
        {
            get { return (Brush)GetValue(SelectFillProperty); }
            set { SetValue(SelectFillProperty, value); }
        }
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        public int Rank
        {
            get { return (int)GetValue(RankProperty); }
            set { SetValue(RankProperty, value); }
        }


        /// <summary>
        /// Only 0 to maxRank passes. SetValue throws for any other value, so the stars' Tags must
        /// stay in this range.
        /// </summary>
        static bool ValidateRankValue(object obj)
        {
            // The value arrives boxed, so it is unboxed to int before the range check.
            int rank = (int)obj;
            if ( rank >= 0 && rank<= maxRank)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With Bubble routing, handlers on ancestor elements also receive RankChanged.
        /// </summary>
        public static readonly RoutedEvent RankChangedEvent = EventManager.RegisterRoutedEvent("RankChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StarTabControl));

        public event RoutedEventHandler RankChanged
        {
            add { this.AddHandler(RankChangedEvent, value); }
            remove { this.RemoveHandler(RankChangedEvent, value); }
        }

        /// <summary>
        /// Rank属性的属性变更回调事件，处理事件引起的其它属性变化。
        /// </summary>
        private static void onRankChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StarTabControl target = sender as StarTabControl;

            // Every child of LayoutRoot is cast to StarControl, so the panel must hold only
            // StarControl elements; for example, with Rank 3 and Tags 1 to 5, stars 1 to 3 get
            // SelectFill and stars 4 and 5 get Fill.
            foreach (StarControl item in target.LayoutRoot.Children)
            {
                if (Convert.ToInt32(item.Tag) <= target.Rank)
                {
                    item.Fill = target.SelectFill;
                }
                else
                {
                    item.Fill = target.Fill;
                }
            }
            
            // Raised after the recolouring, so handlers see stars that already match the new Rank.
            target.RaiseEvent(new RoutedEventArgs(StarTabControl.RankChangedEvent));

        }
        public StarTabControl()
        {
            this.InitializeComponent();
        }

        private void StarControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            // A star's Tag is converted to an int and becomes the rank; a Tag outside 0 to maxRank
            // makes SetValue throw, and clicking the star already matching Rank changes nothing.
            Rank = Convert.ToInt32((sender as StarControl).Tag);
        }

        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A disabled control keeps its rank on a right click as well.
            if (!this.IsEnabled)
            {
                return;
            }

            // Five is the top score and equals maxRank.
            Rank = maxRank;
        }
    }
}
