/*
 * Carries a copy of a captured data buffer to event handlers: the constructor copies
 * refCaptureData byte by byte, so later writes to the caller's array do not reach it, while
 * getData hands out that internal copy itself.
 */
using System;

namespace DSoundRecord
{
    /// <summary>
    /// 自定义事件，录制到一定时间产生事件，并传值
    /// </summary>
    public class DataArriveEventArgs : EventArgs
    {
        //传给事件参数的变量
        private byte[] MyCaptureData;

        //构造器
        public DataArriveEventArgs(ref byte[] refCaptureData)
        {
            MyCaptureData = new byte[refCaptureData.Length];
            for(int i = 0;i < refCaptureData.Length;i++)
            {
                MyCaptureData[i] = refCaptureData[i];
            }
        }

        /// <summary>
        /// getCaptureData
        /// </summary>
        public byte[] getData
        {
            get
            {
                return MyCaptureData;
            }
        }

    }
}
