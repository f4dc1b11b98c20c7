/*
 * Runs a text entry window that pushes the typed text and font settings live to a caller-supplied
 * callback, and hands them to a second callback when the window closes. Font family, size, the
 * bold and XieTi flags and the colour live in static fields, so a new dialog opens with the last
 * choices. Each control handler updates its static field and then reuses the text-changed handler
 * to resend everything. A half-second timer also resends it, with the position argument
 * alternating between 0 and -1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Threading;
using Microsoft.Win32;
using Management;

namespace DiaryNameSpace
{
    /// <summary>
    /// TextInputDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TextInputDialog : Window
    {
        #region 私有成员

        DispatcherTimer blinkTimer = new DispatcherTimer();//赋值
        bool showCursor = false;//是否倍显示
        /// <summary>
        /// Static, so these settings outlive the window and seed the next TextInputDialog.
        /// </summary>
        public static string selectFamily = "黑体";//艺术字体
        public static int selectedSize = 12;//艺术字体大小
        public static bool XietiChecked=false;
        public static bool BoldChecked = false;
        public static System.Windows.Media.Color textColor = System.Windows.Media.Color.FromArgb(255, 0, 0,0);//初始文字颜色黑色
        List<string> FontFamilyList = new List<string>(); //艺术字体（通过AddRange()方法添加艺术字体）。在窗体的加载事件中加载 必须使用using system.drawing
        int[] FontSizeList;//艺术字体的大小列表
        /// <summary>
        /// Signature shared by both callbacks; this dialog itself only ever sends 0 or -1 as the
        /// position.
        /// </summary>
        public delegate void TextChange(string text, string fontFamily, float fontSize, bool Bold, bool XieTi, System.Windows.Media.Color color, int position);
        public TextChange callback;
        public TextChange closeCallback;
        #endregion
        #region 公有方法
        public TextInputDialog(TextChange callback, TextChange closeCallback)
        {
            InitializeComponent();
            this.callback = callback;
            this.closeCallback = closeCallback;
            this.Title = "请输入文字";
            this.KeyDown += new KeyEventHandler(TextInputDialog_KeyDown);
            TheTextInput.Focus();
            FontSizeList=new int[]{8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24,26, 28, 36, 48, 72,};
            TextSize.ItemsSource = FontSizeList;
            TextSize.SelectedItem=selectedSize;
            // Family names come from the fonts installed on the machine, read through
            // System.Drawing; IndexOf gives -1 when the remembered family is absent, which leaves
            // no family selected.
            foreach (System.Drawing.FontFamily family in System.Drawing.FontFamily.Families)
            {
                FontFamilyList.Add(family.Name);
            }
            TextFamiliy.ItemsSource = FontFamilyList;
            TextFamiliy.SelectedIndex=FontFamilyList.IndexOf(selectFamily);
            ColorSelect.Background = new SolidColorBrush(textColor);
            // The timer starts here and is stopped only in OnClosed.
            blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
            blinkTimer.Interval = TimeSpan.FromSeconds(0.5);
            blinkTimer.Start();
        }      
        #endregion
        #region 事件函数

        void blinkTimer_Tick(object sender, EventArgs e)//闪烁
        {
            if (callback != null)
            {
                // Each tick flips showCursor and sends position -1 when it becomes true and 0 when
                // it becomes false.
                if (showCursor)
                {
                    showCursor = false;
                    callback.Invoke(TheTextInput.Text.ToString(), selectFamily, selectedSize, BoldChecked, XietiChecked, textColor, 0);
                }
                else
                {
                    showCursor = true;
                    callback.Invoke(TheTextInput.Text.ToString(), selectFamily, selectedSize, BoldChecked, XietiChecked, textColor, -1);
                }
            }
        }
        /// <summary>
        /// 重载窗体初始化加载事件。文字自定义对话框的加载
        /// </summary>
        /// <param name="e"></param>
        protected override void  OnInitialized(EventArgs e)
        {
 	        base.OnInitialized(e);
            // Copies the remembered static settings onto the controls.
            ColorSelect.Background = new SolidColorBrush(textColor);
            TextSize.SelectedItem = selectedSize;
            XieTiCheckBox.IsChecked = XietiChecked;
            BoldCheckBox.IsChecked = BoldChecked;
        }

        private void TheTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (callback != null)
            {
                callback.Invoke(TheTextInput.Text.ToString(), selectFamily, selectedSize, BoldChecked, XietiChecked, textColor, 0);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer first keeps later ticks from calling callback after the close
            // callback has run.
            blinkTimer.Stop();
            if (closeCallback != null)
            {
                closeCallback.Invoke(TheTextInput.Text.ToString(), selectFamily, selectedSize, BoldChecked, XietiChecked, textColor, 0);
            }
            base.OnClosed(e);
        }

        private void TextInputDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // Return closes the window, which in turn fires closeCallback through OnClosed.
            if(e.Key==Key.Return)//关闭
            {
                Close();
            }
        }

        private void TextFamiliy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // Stores the choice in the static field, then calls the text-changed handler with a
           // null argument, which that handler does not read, to resend the current state.
           selectFamily = FontFamilyList[TextFamiliy.SelectedIndex];
           TheTextInput_TextChanged(sender, null);
        }
        private void TextSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedSize = FontSizeList[TextSize.SelectedIndex];
            TheTextInput_TextChanged(sender, null);
        }

        private void BoldCheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            BoldChecked = (bool)BoldCheckBox.IsChecked;
            TheTextInput_TextChanged(sender, null);//内容有改变则显示
           
        }

        private void XieTiCheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            XietiChecked = (bool)XieTiCheckBox.IsChecked;
            TheTextInput_TextChanged(sender, null);//内容有改变则显示
        }
        private void ColorSelect_Click(object sender, RoutedEventArgs e)
        {
            AdvancedColorPickerDialog colorDialog = new AdvancedColorPickerDialog();
            colorDialog.Owner = Application.Current.MainWindow;
            // The chosen colour is kept only when the picker returns true; cancelling leaves
            // textColor unchanged.
            if (colorDialog.ShowDialog() == true)
            {
                textColor = colorDialog.CurrentColor;
                ColorSelect.Background = new SolidColorBrush(textColor);//改变颜色现实
                TheTextInput_TextChanged(sender,null);//内容有改变则显示
            }
        }
        #endregion
    }
}
