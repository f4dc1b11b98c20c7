/*
 * Builds eraser stamps. Matrix elements are plain numbers, not colours: maxPressure − pressure
 * inside the disc, rising linearly across the rim, and maxPressure outside it. The pen is tagged
 * with the SoftErase blend type, ignores stamp position, and caches a single template per
 * pressure. GenInk computes one quadrant and mirrors it to fill the rest. GenBmp and the list
 * methods convert and prebuild stamps the same way as the other pens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PaintTools;

namespace LanriRo
{
    /// <summary>
    /// 橡皮笔
    /// </summary>
    public class SoftEraser : PaintPen
    {
        /// <summary>
        /// Static defaults shared by all soft erasers. A null argument reuses the last value and an
        /// explicit one replaces it.
        /// </summary>
        static private int lastPenWid = 10;
        static private double lastConc = 0.5;
        public SoftEraser(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("SoftEraser", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {       
            if (penWidth == null) this.penWidth = lastPenWid;
            else lastPenWid = penWidth.Value;
            if (concentration == null){
                this.concentration = lastConc;
                // The colour alpha is scaled only when the concentration is defaulted.
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            else lastConc = concentration.Value;
            
            inkTempList = new List<List<uint[,]>>();
            bmpTempList = new List<List<WriteableBitmap>>();
            for (int i = 0; i <= maxPressure; i++)
            {
                List<uint[,]> oneInkList = new List<uint[,]>();
                List<WriteableBitmap> oneBmpList = new List<WriteableBitmap>();
                inkTempList.Add(oneInkList);
                bmpTempList.Add(oneBmpList);
            }
            // Stamps from this pen carry the SoftErase blend type rather than the default.
            blendType = BlendType.SoftErase;
            // The fade zone is 30% of the stamp size.
            smoothCoe = 0.3;
        }
        protected List<List<uint[,]>> inkTempList;       // 用过的墨水和墨水图片缓冲区，按压力值有序
        protected List<List<WriteableBitmap>> bmpTempList;
        /// <summary>
        /// The disc contains no randomness, so one template per pressure is enough.
        /// </summary>
        protected int TemplateNum = 1;  

        public override int GetLastPenWid()
        {
            return lastPenWid;
        }

        public override int GetLastConc()
        {
            // Reported as a percentage: 0.5 gives 50.
            return (int)Math.Round(lastConc * 100);
        }

        /// <summary>
        /// 根据压感值生成图像数据
        /// </summary>
        /// <param name="pressure"></param>
        /// <returns></returns>
        public override unsafe WriteableBitmap GenBmp(int pressure)
        {
            uint[,] singleBmp = null;
            WriteableBitmap bmp = null;
            // Reuses prebuilt ink when present. Otherwise it generates the stamp for this
            // pressure.
            if (this.inkList.Count > 0)
            {
                singleBmp = this.GetInk(pressure);
            }
            else
            {
                singleBmp = GenInk(pressure);
            }
            int commonSize = singleBmp.GetLength(0);
            if (commonSize == 0)
            {
                bmp = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
                bmp.Freeze();
                return bmp;
            }

            bmp = new WriteableBitmap(commonSize, commonSize, 96, 96, PixelFormats.Bgra32, null);
            // Rows may be padded, so row offsets use the stride.
            int stride = bmp.BackBufferStride;

            bmp.Lock();
            for (int ro = 0; ro < commonSize; ro++)
            {
                for (int co = 0; co < commonSize; co++)
                {
                    // The raw matrix values are written unchanged into the Bgra32 pixels.
                    byte* pBackBuffer = (byte*)bmp.BackBuffer;   // 后台颜色缓冲区指针
                    pBackBuffer += ro * stride;             // 从后台颜色缓冲区起始地址到生成的彩色线条起始行的偏移量
                    pBackBuffer += co * 4;                  //每个像素占4个byte，偏移量还需乘4
                    *(int*)pBackBuffer = (int)singleBmp[ro, co];
                }
            }
            bmp.Unlock();
            // Freezing makes the bitmap read-only and shareable across threads.
            bmp.Freeze();
            return bmp;
        }

        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            // The first call at a pressure builds and caches the stamp. Later calls return element
            // 0, whatever x and y are.
            if (this.inkTempList[pressure].Count < TemplateNum)                       // 若对应压感值的墨水模板缓冲区没有装满，用新生成的模板
            {
                inkMat = GenInk(pressure);
                this.inkTempList[pressure].Add(inkMat);
                inkBmp = GenBmp(inkMat);
                this.bmpTempList[pressure].Add(inkBmp);
                return;
            }
            else
            {
                inkMat = this.inkTempList[pressure][0];
                inkBmp = this.bmpTempList[pressure][0];
            }
        }

        public override uint[,] GenInk(int pressure, double x, double y)
        {
            // The stamp is centred and symmetric, so the position is ignored.
            return GenInk(pressure);
        }

        public override uint[,] GenInk(int pressure)
        {
            double coe = (double)pressure / maxPressure;        // 按照线性关系设定压力-颜色的关系
            // Example: penWidth 10, pressure 512 of 1024. Size round(5) = 5 (already odd),
            // smoothSize round(1.5) = 2, mid 2, radius 2.5. The centre gets 512, the pixel (2,1)
            // at distance 1 gets round(1024 − 512·0.75) = 640, and the corner gets 1024.
            int actualPenSize = (int)(Math.Round(penWidth * coe));       // 根据当前压感值设定盖章区域大小
            actualPenSize += ((actualPenSize % 2 == 0) ? 1 : 0);
            // Here the rim depends on stamp size, not radius. A 1-pixel stamp rounds it to 0, so
            // the fade branch is never reached.
            double smoothSize = Math.Round(smoothCoe * actualPenSize);                      // 设定渐变边缘大小
            double mid = (actualPenSize - 1) / 2.0;
            double inkRadii = penWidth * coe / 2;

            double distToCenter;
            double fade;
            uint[,] ink = new uint[actualPenSize, actualPenSize];
            // Includes the middle row and column for odd sizes: size 5 gives 3.
            int halfSize = (actualPenSize + 1) / 2;

            for (int i = 0; i < halfSize; i++)
            {
                for (int j = 0; j < halfSize; j++)
                {
                    distToCenter = inkRadii - Math.Sqrt(Math.Pow((i - mid), 2) + Math.Pow((j - mid), 2));           // 与圆心的距离，大于0表示点落在圆心内部，负值反之
                    if (distToCenter >= smoothSize)
                    {
                        ink[i, j] = (uint)(maxPressure - pressure);
                    }
                    else if (distToCenter >= 0)
                    {
                        fade = distToCenter / smoothSize;
                        ink[i, j] = (uint)Math.Round(maxPressure - pressure * fade);
                    }
                    else
                    {
                        ink[i, j] = (uint)(maxPressure);
                    }                           
                }
            }

            // 利用对称性写剩余的上	半部区域、 左半部区域和其余部分
            for (int i = 0; i < halfSize; i++)
            {
                // All three mirror loops read only from the computed top-left quadrant, so their
                // order does not matter.
                for (int j = halfSize; j < actualPenSize; j++)
                {
                    ink[i, j] = ink[i, actualPenSize - j - 1];
                }
            }
            // Bottom-left quadrant, mirrored vertically.
            for (int i = halfSize; i < actualPenSize; i++)
            {
                for (int j = 0; j < halfSize; j++)
                {
                    ink[i, j] = ink[actualPenSize - i - 1, j];
                }
            }
            // Bottom-right quadrant, mirrored on both axes.
            for (int i = halfSize; i < actualPenSize; i++)
            {
                for (int j = halfSize; j < actualPenSize; j++)
                {
                    ink[i, j] = ink[actualPenSize - i - 1, actualPenSize - j - 1];
                }
            }

            return ink;
        }

        public override List<WriteableBitmap> GetBmpList()
        {
            // Throws if the bounds fall outside 0..maxPressure. Otherwise element i belongs to
            // pressure minPresBound + i.
            if (minPresBound < 0 || maxPresBound > maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<WriteableBitmap> bmpList = new List<WriteableBitmap>();
            for (int i = minPresBound; i <= maxPresBound; i++)             // 根据压感区间生成对应压感值的image列表
            {
                bmpList.Add(this.GenBmp(i));
            }
            return bmpList;
        }

        public override List<uint[,]> GetInkList()
        {
            // Same check and ordering, producing the matrices that GetInk(int) indexes.
            if (minPresBound < 0 || maxPresBound > maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<uint[,]> inkList = new List<uint[,]>();
            for (int i = minPresBound; i <= maxPresBound; i++)             // 根据压感区间生成对应压感值的image列表
            {
                inkList.Add(this.GenInk(i));
            }
            return inkList;
        }

        public override uint[,] GetInk(int pressure)
        {
            // The pressure is clamped, then its offset from minPresBound indexes the prebuilt
            // list.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            return inkList[pressure - minPresBound];
        }

        public override WriteableBitmap GetBmp(int pressure)
        {
            // Same indexing as GetInk(int), applied to bitmaps.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            return bmpList[pressure - minPresBound];
        }
    }
}
