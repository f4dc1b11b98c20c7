/*
 * Defines a tab item that carries a string Face value, registered as a dependency property so
 * styles, bindings and the property system can set and read it.
 */
using System.Windows.Controls;
using System.Windows;

namespace DiaryNameSpace
{
    /// <summary>
    /// 可以选择图标的标签
    /// </summary>
    public class TabItemControl : TabItem
    {
        public static readonly DependencyProperty FaceProperty;
        static TabItemControl()
        {
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata();
            // With Inherits set, elements inside the tab get the same Face value unless they set
            // their own.
            metadata.Inherits = true;
            FaceProperty = DependencyProperty.Register("Face", typeof(string), typeof(TabItemControl), metadata);
        }

        /// <summary>
        /// 选择的图标
        /// </summary>
        public string Face
        {
            get { return (string)GetValue(FaceProperty); }
            set { SetValue(FaceProperty, value); }
        }
    }
}
