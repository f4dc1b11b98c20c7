using System.Windows.Input;

namespace DiaryNameSpace
{
    /// <summary>
    /// 主窗体的命令，由 MainWindow 的 CommandBindings 处理，画板快捷面板的按钮发出。没有快捷键。
    /// </summary>
    public static class DiaryCommands
    {
        /// <summary>
        /// The first argument is the text shown and the second is the name. FlipX shows 垂直翻转 and
        /// FlipY shows 水平翻转.
        /// </summary>
        public static readonly RoutedUICommand FlipX = new RoutedUICommand("垂直翻转", "FlipX", typeof(DiaryCommands));
        public static readonly RoutedUICommand FlipY = new RoutedUICommand("水平翻转", "FlipY", typeof(DiaryCommands));
        public static readonly RoutedUICommand SettingOK = new RoutedUICommand("确定", "SettingOK", typeof(DiaryCommands));
        public static readonly RoutedUICommand SettingCancel = new RoutedUICommand("取消", "SettingCancel", typeof(DiaryCommands));
        /// <summary>
        /// These are separate objects from ApplicationCommands.Copy and the rest, so bindings for
        /// those commands do not handle these.
        /// </summary>
        public static readonly RoutedUICommand Copy = new RoutedUICommand("复制", "Copy", typeof(DiaryCommands));
        public static readonly RoutedUICommand Cut = new RoutedUICommand("剪切", "Cut", typeof(DiaryCommands));
        public static readonly RoutedUICommand Paste = new RoutedUICommand("粘贴", "Paste", typeof(DiaryCommands));
        public static readonly RoutedUICommand Delete = new RoutedUICommand("删除", "Delete", typeof(DiaryCommands));
        public static readonly RoutedUICommand Bold = new RoutedUICommand("粗体", "Bold", typeof(DiaryCommands));
        public static readonly RoutedUICommand Italic = new RoutedUICommand("斜体", "Italic", typeof(DiaryCommands));
        public static readonly RoutedUICommand Underline = new RoutedUICommand("下划线", "Underline", typeof(DiaryCommands));
        public static readonly RoutedUICommand SelectColor = new RoutedUICommand("选择颜色", "SelectColor", typeof(DiaryCommands));
    }
}
