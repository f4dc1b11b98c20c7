using System;
using System.Windows;
using System.Windows.Media;

namespace DiaryNameSpace
{
    /// <summary>
    /// 颜色选择对话框: a colour is picked from the palette or mixed with the A, R, G, B sliders.
    /// ShowDialog returns true only through OK; CurrentColor is then the chosen colour.
    /// </summary>
    public partial class AdvancedColorPickerDialog : Window
    {
        public Color CurrentColor { get; private set; }

        public AdvancedColorPickerDialog()
        {
            InitializeComponent();
            // Starts at opaque black.
            SliderA.Value = 255;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CurrentColor = Color.FromArgb((byte)SliderA.Value, (byte)SliderR.Value, (byte)SliderG.Value, (byte)SliderB.Value);
            PreviewRect.Fill = new SolidColorBrush(CurrentColor);
        }

        private void Palette_SelectedColorChanged(object sender, EventArgs e)
        {
            Color color = Palette.SelectedColor;
            SliderA.Value = color.A;
            SliderR.Value = color.R;
            SliderG.Value = color.G;
            SliderB.Value = color.B;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
