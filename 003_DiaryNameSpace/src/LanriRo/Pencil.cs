/*
 * Builds pencil stamps: a disc whose width is fixed, with pressure changing only opacity. Each
 * pixel gets the pen colour with alpha equal to pressure times a random grain, faded toward the
 * rim. The constructor shares width and concentration defaults through static fields and creates
 * per-pressure template lists. GetInk with coordinates serves wide pencils (radius above 3) from
 * up to five random templates per even pressure. Thin pencils use stamps cached by pressure and by
 * discretized sub-pixel offset. GenBmp and the list methods convert and prebuild stamps the same
 * way as the other pens.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections.Generic;
using NPack;
using PaintTools;

namespace LanriRo
{
    /// <summary>
    /// 铅笔
    /// </summary>
    class Pencil : PaintPen
    {
        /// <summary>
        /// Static defaults shared by all pencils. A null argument reuses the last value and an
        /// explicit one replaces it.
        /// </summary>
        static private double lastConc = 0.5;
        static private int lastPenWid = 3;
        public Pencil(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("Pencil", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            if (penWidth == null) this.penWidth = lastPenWid;
            else lastPenWid = penWidth.Value;
            if (concentration == null)
            {
                this.concentration = lastConc;
                // Only a defaulted concentration scales the colour alpha. For example, A 200 at
                // 0.5 gives 100.
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            else lastConc = concentration.Value;
            
            inkTempList = new List<List<uint[,]>>();
            bmpTempList = new List<List<WriteableBitmap>>();
            // One list per pressure from 0 to maxPressure, indexed directly by the clamped
            // pressure.
            for (int i = 0; i <= maxPressure; i++)
            {
                List<uint[,]> oneInkList = new List<uint[,]>();
                List<WriteableBitmap> oneBmpList = new List<WriteableBitmap>();
                inkTempList.Add(oneInkList);
                bmpTempList.Add(oneBmpList);
            }
            // Only pencils wider than 6 pixels use random templates. The default width 3 gives
            // radius 1.5, so it takes the offset-keyed path.
            adjThresh = 3;
            // A smoothCoe of 1 makes the fade zone as wide as the radius.
            smoothCoe = 1;
        }
        
        protected List<List<uint[,]>> inkTempList;       // 用过的墨水和墨水图片缓冲区，按压力值有序
        protected List<List<WriteableBitmap>> bmpTempList;
        /// <summary>
        /// Up to five grain variants are kept per pressure for wide pencils.
        /// </summary>
        protected int TemplateNum = 5;
        protected MersenneTwister random = new MersenneTwister();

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
        /// Width is independent of pressure.
        /// </summary>
        public override int GetActualPenWid(int pressure)
        {
            return penWidth;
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
            // Reuses prebuilt ink when present. Otherwise it generates a centred stamp for this
            // pressure.
            if (this.inkList.Count > 0)
            {
                singleBmp = this.GetInk(pressure);
            }
            else
            {
                singleBmp = GenInk(pressure);
            }
            // Square matrix, so the row count is also the width. An empty matrix gives a 1x1
            // bitmap.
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
                    // Writing each uint whole on little-endian Windows puts its low byte first,
                    // matching Bgra32.
                    byte* pBackBuffer = (byte*)bmp.BackBuffer;   // 后台颜色缓冲区指针
                    pBackBuffer += ro * stride;             // 从后台颜色缓冲区起始地址到生成的彩色线条起始行的偏移量
                    pBackBuffer += co * 4;                  //每个像素占4个byte，偏移量还需乘4
                    *(int*)pBackBuffer = (int)singleBmp[ro, co];
                }
            }
            bmp.Unlock();
            // A frozen bitmap is read-only and shareable across threads, which lets cached stamps
            // be reused.
            bmp.Freeze();
            return bmp;
        }

        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            // Odd pressures round down to even, halving the distinct cache keys: 37 becomes 36.
            pressure -= pressure % 2;
            double coe = (double)pressure / maxPressure;
            // The radius ignores pressure, so which branch runs depends only on width.
            double radii = penWidth / 2.0;
            if (radii > this.adjThresh)
            {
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
                    int randIndex = random.Next(0, TemplateNum);
                    inkMat = this.inkTempList[pressure][randIndex];
                    inkBmp = this.bmpTempList[pressure][randIndex];
                    return;
                }
            }
            else
            {
                int ox, oy;     // 离散化的偏移值
                // The fractional offset in [0, 1) maps to an integer bucket. For example, with
                // tempNum 4, x = 10.6 gives 0.6 / 0.25 → bucket 2, and the stamp is generated at
                // offset 0.5.
                double scale = 1.0 / tempNum;    // 者两个偏移量的范围是[0, 1]，将偏移量离散化为一个容易计盘量的数值类型
                // Negative coordinates use Floor so the shift still lies in [0, 1). For example,
                // −2.3 gives 0.7.
                double xShift = x >= 0 ? x - (int)x : x - Math.Floor(x);
                double yShift = y >= 0 ? y - (int)y : y - Math.Floor(y);
                ox = (int)(xShift / scale);
                oy = (int)(yShift / scale);

                // A cached stamp is reused only when both its matrix and its bitmap exist.
                // Otherwise one is built at the bucket's offset and stored, so every position in
                // that bucket shares it.
                if (inkBufTempList[pressure][ox, oy] != null && bmpBufTempList[pressure][ox, oy] != null)
                {
                    inkMat = inkBufTempList[pressure][ox, oy];
                    inkBmp = bmpBufTempList[pressure][ox, oy];
                    return;
                }
                else
                {
                    inkMat = GenInk(pressure, ox * scale, oy * scale);
                    inkBmp = GenBmp(inkMat);
                    inkBufTempList[pressure][ox, oy] = inkMat;
                    bmpBufTempList[pressure][ox, oy] = inkBmp;
                    return;
                }
            }
        }

        // 根据压感值生成墨水矩阵
        public override uint[,] GenInk(int pressure, double x, double y)
        {
            // Per-pixel grain: each pixel inside the circle gets the pen colour, with alpha scaled
            // by pressure, by a normal random factor near 0.8 clamped to [0, 1], and on the rim by
            // the fade ratio.
            // Pixels outside stay 0.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            // Alpha scales linearly with pressure after clamping to the bounds.
            double coe = (double)pressure / maxPressure;        // 按照线性关系设定压力-颜色的关系
            double alpha = coe;
            int actualPenSize = penWidth;
            double maxInkRadii = penWidth / 2.0;
            if (maxInkRadii < 1) maxInkRadii = 1;
            double inkRadiiSq = maxInkRadii * maxInkRadii;
            // Made odd and at least 3 to leave room for the shifted centre. For example, width 3
            // becomes 5 and width 4 becomes 5.
            actualPenSize += ((actualPenSize % 2 == 0) ? 1 : 2);
            if (actualPenSize <= 1) actualPenSize += 2;
            // Rim size is compared against r² − d², not a linear distance, hence the squared
            // value.
            double smoothSize = Math.Max(Math.Round(smoothCoe * maxInkRadii), 1);
            double smootSizeSq = smoothSize * smoothSize;                      // 设定渐变边缘大小

            double offsetx = x - (int)x;
            double offsety = y - (int)y;
            double cenx = (actualPenSize - 1) / 2.0 + offsetx;
            double ceny = (actualPenSize - 1) / 2.0 + offsety;
            double realPenRadii, ratio;
            uint[,] ink = new uint[actualPenSize, actualPenSize];

            uint pc = penColor.B;
            pc |= (uint)penColor.G << 8;
            pc |= (uint)penColor.R << 16;
            for (int i = 0; i < actualPenSize; i++)
            {
                for (int j = 0; j < actualPenSize; j++)
                {
                    // A pixel is fully inked when r² − d² exceeds smoothSize²; otherwise it is
                    // faded by that ratio. Width 3: r² = 2.25 and smoothSize round(1.5) = 2
                    // (squared 4), so every inside pixel fades, and the unshifted centre gets
                    // ratio 0.5625.
                    realPenRadii = inkRadiiSq - (Math.Pow(i - ceny, 2) + Math.Pow(j - cenx, 2));           // 与圆心的距离，大于0表示点落在圆心内部，负值反之
                    // The grain is drawn once per pixel around 0.8 and clamped, so opacity varies
                    // pixel to pixel.
                    double rand = Math.Min(Math.Max(GraphicUtils.NormalRandMT(.8, .15), 0), 1);
                    if (realPenRadii > smootSizeSq)
                    {
                        ink[i, j] = pc | ((uint)(penColor.A * rand * alpha) << 24);
                    }
                    else if (realPenRadii >= 0)
                    {
                        ratio = realPenRadii / smootSizeSq;
                        ink[i, j] = pc | ((uint)(penColor.A * ratio * alpha * rand) << 24);
                    }
                }
            }
            return ink;
        }

        // 根据压感值生成墨水矩阵
        public override uint[,] GenInk(int pressure)
        {
            // This unshifted overload does not clamp pressure itself. It makes even widths odd by
            // adding 1 (4 gives 5, 3 stays 3) and centres the disc exactly on mid.
            double coe = (double)pressure / maxPressure;        // 按照线性关系设定压力-颜色的关系
            int actualPenSize = penWidth;
            double maxInkRadii = penWidth / 2.0;
            double inkRadiiSq = maxInkRadii * maxInkRadii;
	        actualPenSize += ((actualPenSize % 2 == 0) ? 1 : 0);
            double alpha = coe;
            double smoothSize = Math.Max(Math.Round(smoothCoe * maxInkRadii), 1);
            double smootSizeSq = smoothSize * smoothSize;                      // 设定渐变边缘大小
            double mid = (actualPenSize - 1) / 2.0;
            double realPenRadii, ratio;
            uint[,] ink = new uint[actualPenSize, actualPenSize];

            uint pc = penColor.B;
            pc |= (uint)penColor.G << 8;
            pc |= (uint)penColor.R << 16;
            for (int i = 0; i < actualPenSize; i++)
            {
                for (int j = 0; j < actualPenSize; j++)
                {
                    realPenRadii = inkRadiiSq - (Math.Pow(i - mid, 2) + Math.Pow(j - mid, 2));           // 与圆心的距离，大于0表示点落在圆心内部，负值反之
                    // A narrower grain spread than the positioned overload (0.05 against 0.15)
                    // gives a steadier texture.
                    double alphaCoe = Math.Min(Math.Max(GraphicUtils.NormalRandMT(.8, .05), 0), 1);
                    if (realPenRadii > smootSizeSq)
                    {
                        ink[i, j] = pc | ((uint)(Math.Round((double)(penColor.A)) * alphaCoe * alpha) << 24);
                    }
                    else if (realPenRadii >= 0)
                    {
                        // The rim fades linearly in r² − d², reaching 0 at the circle edge. Pixels
                        // outside the circle stay 0.
                        ratio = realPenRadii / smootSizeSq;
                        ink[i, j] = pc | ((uint)(Math.Round((double)(penColor.A)) * ratio * alpha * alphaCoe) << 24);
                    }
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
            // Same bound check and ordering, producing the matrices indexed by GetInk(int).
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
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            // Same indexing as GetInk(int), applied to the bitmap list.
            return bmpList[pressure - minPresBound];
        }
    }
}
