using System;

namespace DiaryNameSpace
{
    /// <summary>
    /// DrawingShortcut 的事件参数: the name of the property that changed and its new value. The
    /// control that changed it is given too, but handlers use only the name and value.
    /// </summary>
    public class MyEventArgs : EventArgs
    {
        public string PropertyName { get; private set; }
        public object Value { get; private set; }

        public MyEventArgs(object sender, string propertyName, object value)
        {
            this.PropertyName = propertyName;
            this.Value = value;
        }
    }
}
