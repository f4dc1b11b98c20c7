/*
 * Keeps a copy of one block of 8-bit wave samples and draws it as a time-domain line chart inside
 * a WPF Image. Process must run before RenderTimeDomain, which reads the stored copy. Each render
 * draws into a GDI+ bitmap the size of the Image, plotting one sample per pixel column. It then
 * hands the pixels to WPF as a frozen BitmapSource.
 */
using DSoundRecord;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace DSoundRecord
{
    class AudioFrame
    {
        /// <summary>
        /// Frees the GDI handle returned by Bitmap.GetHbitmap, which the garbage collector does not
        /// reclaim on its own.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
        Bitmap _canvasTimeDomain;
        byte[] _waveLeft;//波形数组

        public AudioFrame()
        {

        }

        public void Process(ref byte[] wave)
        {
            // Copies the caller's array rather than keeping it, so later writes to that buffer
            // don't change the next chart.
            _waveLeft = new byte[wave.Length];
            wave.CopyTo(_waveLeft,0);
        }

        /// <summary>
        /// 绘制时间域图表
        /// </summary>
        public void RenderTimeDomain(ref System.Windows.Controls.Image image)
        {
            System.Drawing.Graphics ag = null;
            System.Drawing.Pen p = null;
            try
            {
                // Each render replaces the previous bitmap, so the old one is disposed first.
                if (_canvasTimeDomain != null)
                    _canvasTimeDomain.Dispose();
                _canvasTimeDomain = new Bitmap((int)(image.Width), (int)(image.Height));
                ag = System.Drawing.Graphics.FromImage(_canvasTimeDomain);
                p = new System.Drawing.Pen(System.Drawing.Color.Black);//画笔

                int width = _canvasTimeDomain.Width;
                int height = _canvasTimeDomain.Height;

                int x0 = 0, y0 = 0;     //起点
                int x1 = width, y1 = height;   //终点

                // Maps a byte range of 0..255 onto the height; with height 128, yUnit is 0.5 and a
                // sample of 200 lands at y 100, counted down from the top edge.
                double yUnit = (y1 - y0) / 256.0; // 单位的像素个数
                int prevX = 0, prevY = 0; //存储上一点的坐标

                //绘制底边
                p.Color = System.Drawing.Color.Yellow;
                ag.DrawLine(p, x0, y1, x1, y1);

                //绘制线条
                for (int i = x0; i < x1; i++)
                {
                    // The sample step is integer division; with 1024 samples and width 200, each
                    // column reads every 5th sample, covering indices 0 to 995.
                    int y = (int)(_waveLeft[_waveLeft.Length/(x1 - x0)  * i] * yUnit);// 计算出数据图片的点
                    // The first column only records a start point; lines are drawn from the second
                    // column on.
                    if (i == x0) // 初始化第一个坐标点
                    {
                        prevX = 0;
                        prevY = y;
                    }
                    else
                    {
                        p.Color = System.Drawing.Color.Blue;
                        p.Width = 2;//线宽
                        ag.DrawLine(p, prevX, prevY, i, y);
                        prevX = i;
                        prevY = y;
                    }
                }

                IntPtr hBitmap = _canvasTimeDomain.GetHbitmap();//创建Bitmap

                // The pixels are copied into the BitmapSource, which is why the GDI handle can be
                // deleted right after.
                BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap
                     (hBitmap,
                     System.IntPtr.Zero,
                     System.Windows.Int32Rect.Empty, 
                     System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());//转换bitmap

                DeleteObject(hBitmap);//释放Windows GDI 对象
                // Freezing makes the source read-only so WPF can use it without change tracking.
                bitmapSource.Freeze();//不再监听

                image.Source = bitmapSource;//绘制新Bitmap
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString());
            }
            finally
            {
                if (p != null)
                    p.Dispose();
                if (ag != null)
                    ag.Dispose();
            }
        }

    }
}
