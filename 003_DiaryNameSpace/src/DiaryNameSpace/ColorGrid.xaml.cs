using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DiaryNameSpace
{
    /// <summary>
    /// 颜色面板: a grid of colour swatches. Clicking one makes it SelectedColor and raises
    /// SelectedColorChanged.
    /// </summary>
    public partial class ColorGrid : UserControl
    {
        /// <summary>
        /// Sixteen swatches, added in this order.
        /// </summary>
        private static readonly Color[] palette =
        {
            Colors.Black, Colors.Gray, Colors.Maroon, Colors.Olive, Colors.Green, Colors.Teal, Colors.Navy, Colors.Purple,
            Colors.White, Colors.Silver, Colors.Red, Colors.Yellow, Colors.Lime, Colors.Aqua, Colors.Blue, Colors.Fuchsia
        };

        /// <summary>
        /// default(Color) until a swatch is clicked.
        /// </summary>
        public Color SelectedColor { get; private set; }

        public event EventHandler SelectedColorChanged;

        public ColorGrid()
        {
            InitializeComponent();
            foreach (Color color in palette)
            {
                Button swatch = new Button();
                swatch.Background = new SolidColorBrush(color);
                swatch.Width = 16;
                swatch.Height = 16;
                swatch.Margin = new Thickness(1);
                swatch.Click += Swatch_Click;
                SwatchGrid.Children.Add(swatch);
            }
        }

        private void Swatch_Click(object sender, RoutedEventArgs e)
        {
            // The colour is read back from the swatch's brush, so the brush is the only record of
            // each swatch's colour.
            SelectedColor = ((SolidColorBrush)((Button)sender).Background).Color;
            // Raised on every click, even when the same colour is picked again.
            if (SelectedColorChanged != null)
            {
                SelectedColorChanged(this, EventArgs.Empty);
            }
        }
    }
}
