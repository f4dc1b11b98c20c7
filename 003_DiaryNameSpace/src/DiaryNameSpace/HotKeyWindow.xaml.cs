/*
 * Dialog window that loads its XAML layout and closes itself when its button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiaryNameSpace
{
    public partial class HotKeyWindow : Window
    {
        public HotKeyWindow()
        {
            InitializeComponent();
        }

        //确认
        private void HotKeyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult or returning any value to the caller.
            this.Close();
        }
    }
}
