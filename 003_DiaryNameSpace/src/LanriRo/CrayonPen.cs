/*
 * Builds crayon stamps for a pressure-sensitive brush. Each stamp is a square matrix of packed
 * BGRA pixels, built from normally distributed dabs of the pen colour blended one over another, so
 * higher pressure gives a larger, denser and more opaque mark. The constructor records width and
 * concentration in static fields shared by every CrayonPen and creates one template cache slot per
 * pressure value. GetInk with coordinates handles each stamp: wide stamps come from the
 * per-pressure random templates, and thin ones are generated fresh at the sub-pixel position.
 * GenBmp turns a matrix into a frozen bitmap, and GetInkList/GetBmpList prebuild one entry per
 * pressure in the bound range, which GetInk(int) and GetBmp(int) then index.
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
    /// 蜡笔笔型
    /// </summary>
    class CrayonPen : PaintPen
    {
        /// <summary>
        /// Static, so the last concentration given to any CrayonPen becomes the default for the
        /// next one built without a concentration.
        /// </summary>
        static private double lastConc = 0.5;
        static private int lastPenWid = 20;
        public CrayonPen(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("CrayonPen", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            // A null width falls back to the last used width, and an explicit width becomes the
            // new default.
            if (penWidth == null) this.penWidth = lastPenWid;
            else lastPenWid = penWidth.Value;
            // The colour's alpha is scaled here only when the concentration is defaulted. For
            // example, A 255 with lastConc 0.5 gives Math.Round(127.5) = 128.
            if (concentration == null)
            {
                this.concentration = lastConc;
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            else lastConc = concentration.Value;
            
            // One empty list per pressure from 0 to maxPressure, so a clamped pressure can index
            // the caches directly.
            inkTempList = new List<List<uint[,]>>();
            bmpTempList = new List<List<WriteableBitmap>>();
            for (int i = 0; i <= maxPressure; i++)
            {
                List<uint[,]> oneInkList = new List<uint[,]>();
                List<WriteableBitmap> oneBmpList = new List<WriteableBitmap>();
                inkTempList.Add(oneInkList);
                bmpTempList.Add(oneBmpList);
            }
            // Stamps with a radius above 1 pixel use cached templates in GetInk. Smaller ones are
            // generated per position.
            adjThresh = 1;
        }
        
        /// <summary>
        /// A matrix and its bitmap are appended together, so index k in both lists refers to the
        /// same stamp.
        /// </summary>
        protected List<List<uint[,]>> inkTempList;       // 用过的墨水和墨水图片缓冲区，按压力值有序
        protected List<List<WriteableBitmap>> bmpTempList;
        /// <summary>
        /// Number of random templates stored per pressure before GetInk starts reusing them.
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
       /// 由压感值生成图像数据
       /// </summary>
       /// <param name="pressure"></param>
       /// <returns></returns>
        public override unsafe WriteableBitmap GenBmp(int pressure)
        {
            uint[,] singleBmp = null;
            WriteableBitmap bmp = null;
            // If prebuilt ink exists, the matrix for the clamped pressure is reused. Otherwise a
            // centred stamp is generated on the spot.
            if (this.inkList.Count > 0)
            {
                singleBmp = this.GetInk(pressure);
            }
            else
            {
                singleBmp = GenInk(pressure);
            }
            // Stamps are square, so the row count is also the width.
            int commonSize = singleBmp.GetLength(0);
            // An empty matrix still yields a valid 1x1 bitmap, with no pixels written.
            if (commonSize == 0)
            {
                bmp = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
                bmp.Freeze();
                return bmp;
            }

            bmp = new WriteableBitmap(commonSize, commonSize, 96, 96, PixelFormats.Bgra32, null);
            // Rows can be padded, so row offsets use BackBufferStride rather than commonSize * 4.
            int stride = bmp.BackBufferStride;

            bmp.Lock();
            for (int ro = 0; ro < commonSize; ro++)
            {
                for (int co = 0; co < commonSize; co++)
                {
                    // Each uint is stored whole. On little-endian Windows its low byte comes
                    // first, so B | G<<8 | R<<16 | A<<24 lands in Bgra32 byte order.
                    byte* pBackBuffer = (byte*)bmp.BackBuffer;   // 后台颜色缓冲区指针
                    pBackBuffer += ro * stride;             // 从后台颜色缓冲区起始地址到生成的彩色线条起始行的偏移量
                    pBackBuffer += co * 4;                  //每个像素占4个byte，偏移量还需乘4
                    *(int*)pBackBuffer = (int)singleBmp[ro, co];
                }
            }
            bmp.Unlock();
            // Freezing makes the bitmap read-only and usable across threads, so cached copies can
            // be shared by many stamps.
            bmp.Freeze();
            return bmp;
        }

        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            // Clamping keeps pressure a valid index into the caches, provided the bounds lie
            // within 0..maxPressure.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            double coe = (double)pressure / maxPressure;
            // Example: penWidth 20 at pressure 512 of 1024 gives radius 5, which is above
            // adjThresh, so templates are used.
            double radii = penWidth * coe / 2;
            if (radii > this.adjThresh)
            {
                // The first TemplateNum calls at a pressure each create and store a new random
                // stamp. Later calls pick one of the stored stamps at random, so repeated stamps
                // still vary in texture.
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
                // Thin stamps are regenerated with the centre shifted by the fractional part of x
                // and y. They are not cached.
                inkMat = GenInk(pressure, x, y);
                inkBmp = GenBmp(inkMat);
            }
        }

        public override unsafe uint[,] GenInk(int pressure, double x, double y)
        {
            // The pressure ratio drives opacity, stamp size and dab count. Example: penWidth 20
            // and coe 0.5 give size round(10) = 10, which becomes 11, radius 5 and (int)(0.5 *
            // 121) = 60 dabs.
            double coe = (double)pressure / maxPressure;        // 按照线性关系设定压力-颜色的关系
            double alpha = coe;
            int actualPenSize = (int)(Math.Round(penWidth * coe));       // 根据当前压感值设定盖章区域大小
            double inkRadii = penWidth * coe / 2;
            // Keeps the dab spread at least a quarter pixel for tiny radii.
            if (inkRadii < 1) inkRadii = 1;
            // Even sizes gain 1 and odd sizes gain 2, so the stamp is always odd with room for the
            // sub-pixel shift. Size 0 becomes 1, then 3 on the next line.
            actualPenSize += ((actualPenSize % 2 == 0) ? 1 : 2);
            if (actualPenSize <= 1) actualPenSize += 2;
            double smoothSize = Math.Round(smoothCoe * inkRadii);
            smoothSize = Math.Max(smoothSize, 1);                      // 设定渐变边缘大小   

            // Only the fractional part of the position matters. It moves the dab centre so stamps
            // line up at sub-pixel positions.
            double offsetx = x - (int)x;
            double offsety = y - (int)y;
            double cenx = (actualPenSize - 1) / 2.0 + offsetx;
            double ceny = (actualPenSize - 1) / 2.0 + offsety;
            uint[,] ink = new uint[actualPenSize, actualPenSize];
            // The colour is packed as B | G<<8 | R<<16 | A<<24, with alpha scaled by pressure. For
            // example, A 128 at coe 0.5 packs 64.
            uint pc = penColor.B;
            pc |= (uint)penColor.G << 8;
            pc |= (uint)penColor.R << 16;
            pc |= (uint)(penColor.A * alpha) << 24;
            int paintNum = (int)(coe * actualPenSize * actualPenSize);
            for (int num = 0; num++ < paintNum;)
            {
                // Dab positions follow a normal distribution around the centre with standard
                // deviation radius/4. Samples falling outside the matrix are dropped.
                int xa = (int)(GraphicUtils.NormalRandMT(cenx, (inkRadii)/4));
                int ya = (int)(GraphicUtils.NormalRandMT(ceny, (inkRadii)/4));
                if (xa <= actualPenSize - 1 && xa >= 0 && ya <= actualPenSize - 1 && ya >= 0)
                {
                    // Each dab is blended over the pixel: combined alpha = a_old + a_new −
                    // a_old·a_new, and colour is weighted by a_new/combined. Two dabs of alpha 64
                    // (0.251) give 0.439, stored as 111, with weight 0.572.
                    uint oldC = ink[ya, xa];

                    double oldAlpha = ( oldC >> 24 )/255.0;
                    double newAlpha = (pc >> 24)/ 255.0;
                    double combinedAlpha = oldAlpha + newAlpha - oldAlpha * newAlpha;
                    double wDivAlpha = newAlpha / combinedAlpha;
                    double inverseWDivAlpha = 1.0 - wDivAlpha;
                    unsafe
                    {
                        // The byte pointers view the uint in memory order, so offsets 0 to 3 are
                        // B, G, R and A.
                        byte* r = (byte*)(&oldC);
                        byte* w = (byte*)(&pc);
                        *(r+3) = (byte)(combinedAlpha * 255);
                        *r = (byte)(wDivAlpha * (*w) + inverseWDivAlpha * (*r));
                        *(r+1) = (byte)(wDivAlpha * (*(w + 1)) + inverseWDivAlpha * (*(r + 1)));
                        *(r+2) = (byte)(wDivAlpha * (*(w + 2)) + inverseWDivAlpha * (*(r + 2)));
                    }
                    // oldC is a local copy, so the blended value must be written back.
                    ink[ya, xa] = oldC;
                }
            }

            return ink;
        }

        public override uint[,] GenInk(int pressure)
        {
            double coe = (double)pressure / maxPressure;        // 按照线性关系设定压力-颜色的关系
            // Size is round(penWidth·coe), made odd by adding 1 to even values. For example, 20 at
            // coe 0.5 gives 11, and pressure 0 gives 1.
            int actualPenSize = (int)(Math.Round(penWidth * coe));       // 根据当前压感值设定盖章区域大小
            double inkRadii = penWidth * coe / 2;
            actualPenSize += ((actualPenSize % 2 == 0) ? 1 : 0);
            double alpha = coe;
            double smoothSize = Math.Max(Math.Round(smoothCoe * inkRadii), 1);                      // 设定渐变边缘大小
            double mid = (actualPenSize - 1) / 2.0;
            uint[,] ink = new uint[actualPenSize, actualPenSize];

            uint pc = penColor.B;
            pc |= (uint)penColor.G << 8;
            pc |= (uint)penColor.R << 16;
            pc |= (uint)(penColor.A * alpha) << 24;
            uint color;
            // Dabs scale with the square of pressure, so light strokes are much sparser. Width 20
            // gives 30 dabs at coe 0.5 but 441 at full pressure.
            int paintNum = (int)(coe * coe * actualPenSize * actualPenSize);
            int count = 0;
            while (count++ < paintNum)
            {
                color = 0;
                // Dabs are centred exactly on the middle, with no sub-pixel shift, since these
                // stamps are position-independent.
                int xa = (int)(GraphicUtils.NormalRandMT(mid, inkRadii/4));
                int ya = (int)(GraphicUtils.NormalRandMT(mid, inkRadii/4));
                if (xa <= actualPenSize - 1 && xa >= 0 && ya <= actualPenSize - 1 && ya >= 0)
                {
                    color = ink[ya, xa];
                    unsafe
                    {
                        byte* r = (byte*)(&color);
                        byte* w = (byte*)(&pc);
                        // Same blend as the positioned overload, here reading the old alpha
                        // through the byte pointer.
                        double oldAlpha = *(r + 3)/255.0;
                        double newAlpha = *(w + 3)/255.0;
                        double combinedAlpha = oldAlpha + newAlpha - oldAlpha * newAlpha;
                        double wDivAlpha = newAlpha / combinedAlpha;
                        double inverseWDivAlpha = 1.0 - wDivAlpha;

                        *(r + 3) = (byte)(combinedAlpha * 255);
                        *r = (byte)(wDivAlpha * (*w) + inverseWDivAlpha * (*r));
                        *(r + 1) = (byte)(wDivAlpha * (*(w + 1)) + inverseWDivAlpha * (*(r + 1)));
                        *(r + 2) = (byte)(wDivAlpha * (*(w + 2)) + inverseWDivAlpha * (*(r + 2)));
                        ink[ya, xa] =color;
                    }
                    

                }
            }
            return ink;
        }

        public override List<WriteableBitmap> GetBmpList()
        {
            // Throws if the bounds fall outside 0..maxPressure. Otherwise it builds one bitmap per
            // pressure from minPresBound to maxPresBound inclusive, so element i belongs to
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
            // Same bound check and ordering as GetBmpList, producing the matrices that GetInk(int)
            // indexes.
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
            // Example: with bounds 10..200, pressure 5 clamps to 10 and returns element 0.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            return inkList[pressure - minPresBound];
        }

        public override WriteableBitmap GetBmp(int pressure)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);     // 将压感值按照压感区间进行调整
            // Uses the same offset-from-minPresBound indexing as GetInk(int).
            return bmpList[pressure - minPresBound];
        }
        
    }
}
