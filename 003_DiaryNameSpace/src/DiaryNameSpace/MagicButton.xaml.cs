using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DiaryNameSpace
{
    /// <summary>
    /// 魔法按钮: an icon button that offers its items in a popup. Choosing an item raises
    /// MagicButtonClickEvent with SelectBtnName set to the item's name. A button with no items
    /// raises it at once, named after itself ("UserControl", the name its XAML gives it).
    /// </summary>
    public partial class MagicButton : UserControl
    {
        public static readonly RoutedEvent MagicButtonClickEvent = EventManager.RegisterRoutedEvent("MagicButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MagicButton));

        /// <summary>
        /// 被选中项的名字
        /// </summary>
        public string SelectBtnName { get; private set; }

        private List<MagicStruct> items;

        /// <summary>
        /// Image paths are relative to the application's resources, e.g. "Images/File.png".
        /// </summary>
        public MagicButton(string iconPath, List<MagicStruct> items)
        {
            InitializeComponent();
            this.items = items;
            IconImage.Source = LoadImage(iconPath);
            foreach (MagicStruct item in items)
            {
                Button itemButton = new Button();
                itemButton.Width = 40;
                itemButton.Height = 40;
                itemButton.Padding = new Thickness(2);
                itemButton.Tag = item.name;
                itemButton.ToolTip = item.tooltip;
                itemButton.Content = new Image { Source = LoadImage(item.face) };
                itemButton.Click += ItemButton_Click;
                ItemPanel.Children.Add(itemButton);
            }
        }

        private static BitmapImage LoadImage(string path)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + path));
        }

        private void IconButton_Click(object sender, RoutedEventArgs e)
        {
            if (items.Count == 0)
            {
                RaiseMagicButtonClick(this.Name);
            }
            else
            {
                ItemPopup.IsOpen = true;
            }
        }

        private void ItemButton_Click(object sender, RoutedEventArgs e)
        {
            ItemPopup.IsOpen = false;
            RaiseMagicButtonClick((string)((Button)sender).Tag);
        }

        private void RaiseMagicButtonClick(string name)
        {
            SelectBtnName = name;
            RaiseEvent(new RoutedEventArgs(MagicButtonClickEvent, this));
        }
    }
}
