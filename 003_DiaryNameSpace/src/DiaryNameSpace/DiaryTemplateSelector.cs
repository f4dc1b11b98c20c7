/*
 * Chooses the item template for each diary entry: a DiaryIntro whose HasDiary is true gets the
 * "templateHasDiary" resource, and any other gets "templateNoDiary".
 */
using System.Windows;
using System.Windows.Controls;

namespace DiaryNameSpace
{
    /// <summary>
    /// 按照日记信息使用模板.
    /// </summary>
    public class DiaryTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DiaryIntro diaryIntro = item as DiaryIntro;
            FrameworkElement elemnt = container as FrameworkElement;
            // FindResource searches upward from the container and throws when the key is not
            // found.
            return (DataTemplate)elemnt.FindResource(diaryIntro.HasDiary ? "templateHasDiary" : "templateNoDiary");
        }
    }
}
