/*
 * Builds round, hard-edged ink stamps for a pen whose diameter scales with stylus pressure. GenInk
 * fills a square matrix of packed BGRA pixels with the pen colour inside a circle, and GenBmp
 * copies such a matrix into a frozen Bgra32 bitmap. Stamps come either from lists built for each
 * pressure from minPresBound to maxPresBound (GetInkList/GetBmpList, read back by GetInk/GetBmp)
 * or from a per-pressure cache that fills on demand (the five-argument GetInk). A width or
 * concentration given to one pen is kept in static fields and reused by later pens created without
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanriRo
{
    /// <summary>
    /// 水笔
    /// </summary>
    public class HardPencil : PaintPen
    {
        /// <summary>
        /// This cache is indexed directly by pressure, with one slot per level from 0 to
        /// maxPressure created in the constructor. Each slot holds at most TemplateNum stamps, and
        /// bmpTempList keeps the matching bitmaps at the same indices.
        /// </summary>
        protected List<List<uint[,]>> inkTempList;
        protected List<List<WriteableBitmap>> bmpTempList;
        protected int TemplateNum = 1;
        /// <summary>
        /// These values are shared by all HardPencil instances: the last explicit concentration and
        /// width, used as defaults when a constructor argument is null.
        /// </summary>
        static private double lastConc = 0.5;
        static private int lastPenWid = 10;

        public HardPencil(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound,int maxPressure) : base("HardPencil", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            // 创建或新建
            if (penWidth == null)
            {
                this.penWidth = HardPencil.lastPenWid;
            }
            else
            {
                HardPencil.lastPenWid = penWidth.Value;
            }

            if (concentration == null)
            {
                this.concentration = HardPencil.lastConc;
                // Concentration fades the colour through alpha. For example, A 255 at 0.5 gives
                // Math.Round(127.5) = 128, since rounding goes to even.
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            else
            {
                HardPencil.lastConc = concentration.Value;
            }
            blendType = BlendType.HardDraw;
            inkTempList = new List<List<uint[,]>>();
            bmpTempList = new List<List<WriteableBitmap>>();
            // The loop uses <= so that maxPressure itself gets a slot, maxPressure + 1 slots in
            // all.
            for (int i = 0; i <= maxPressure; ++i)
            {
                List<uint[,]> inkTList = new List<uint[,]>();
                List<WriteableBitmap> bmpList = new List<WriteableBitmap>();
                inkTempList.Add(inkTList);
                bmpTempList.Add(bmpList);
            }
            smoothCoe = 0;
        }

        public override int GetLastPenWid()
        {
            return HardPencil.lastPenWid;
        }
        public override int GetLastConc()
        {
            return (int)Math.Round(HardPencil.lastConc * 100);
        }

        public override unsafe WriteableBitmap GenBmp(int pressure)
        {
            uint[,] inkMat = null;
            WriteableBitmap inkBmp = null;
            // The precomputed stamp is used when inkList has entries; otherwise a stamp is built
            // for this pressure on the spot.
            if (inkList.Count > 0)
            {
                inkMat = GetInk(pressure);
            }
            else
            {
                inkMat = GenInk(pressure);
            }

            int len = inkMat.GetLength(0);
            // An empty matrix yields a blank 1x1 bitmap instead of a zero-sized one.
            if (len == 0) 
            {
                inkBmp = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgra32, null);
                inkBmp.Freeze();
                return inkBmp;
            }

            inkBmp = new WriteableBitmap(len, len, 96, 96, PixelFormats.Bgra32, null);
            int inkStride = inkBmp.BackBufferStride;
            inkBmp.Lock();
            for (int i = 0; i < len; ++i)
            {
                for (int j = 0; j < len; ++j)
                {
                    // Row i starts i strides into the buffer and column j four bytes further. The
                    // packed uint already holds B, G, R, A in Bgra32 byte order.
                    byte* pBackBuffer = (byte*)inkBmp.BackBuffer;
                    pBackBuffer += i * inkStride;
                    pBackBuffer += j * 4;
                    *((int*)pBackBuffer) = (int)(inkMat[i, j]);
                }
            }
            inkBmp.Unlock();
            inkBmp.Freeze();
            return inkBmp;
        }
        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            // Clamping keeps the index inside the per-pressure cache; x and y play no part in the
            // stamp.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            if (inkTempList[pressure].Count < TemplateNum)
            {
                inkMat = GenInk(pressure);
                inkTempList[pressure].Add(inkMat);

                inkBmp = GenBmp(inkMat);
                bmpTempList[pressure].Add(inkBmp);
                return;
            }
            // With TemplateNum at 1, only the first stamp built for a pressure is cached and then
            // reused.
            inkMat = inkTempList[pressure][0];
            inkBmp = bmpTempList[pressure][0];
        }

        public override uint[,] GenInk(int pressure, double x, double y)
        {
            return GenInk(pressure);
        }

        /// <summary>
        /// 生成墨模型
        /// </summary>
        /// <param name="pressure">压力</param>
        /// <returns></returns>
        public override uint[,] GenInk(int pressure)
        {
            //创建  压感 0-maxPerssure(1023) 墨水模型
            double preArg = (double)pressure / (double)this.maxPressure;
            // Each parity step makes the size odd and larger, so the centre falls on a whole
            // pixel. For penWidth 10 at full pressure the size goes 10, 11, 13, with inkMid 6 and
            // radius 5; at pressure 0 it goes 0, 1, 3.
            int inkWid = (int)Math.Round(this.penWidth * preArg);                   //墨水宽度
            inkWid += (inkWid % 2 == 0) ? (1) : (2);

            inkWid += (inkWid % 2 == 0) ? (1) : (2);
            if (inkWid <= 1)
            {
                inkWid += 2;
            }

            double inkMid = (inkWid - 1) / 2.0;
            double inkR = this.penWidth * preArg / 2.0;
            // The radius has a floor of one pixel, so the smallest stamp is a plus shape: the
            // centre and its four neighbours, which sit at distance exactly 1.
            if (inkR < 1) { inkR = 1; }

            double dist;
            uint[,] inkMat = new uint[inkWid, inkWid];
            // The colour is packed as 0xAARRGGBB, so the little-endian bytes read B, G, R, A for
            // Bgra32.
            uint inkColor = this.penColor.B;
            inkColor |= ((uint)this.penColor.G) << 8;
            inkColor |= ((uint)this.penColor.R) << 16;
            inkColor |= ((uint)this.penColor.A) << 24;
            // Only the top-left quadrant, including the centre row and column, is measured; the
            // three loops below mirror it. For example, with width 13, column 7 copies column 5.
            int halfInkWid = (inkWid + 1) / 2;
            for (int i = 0; i < halfInkWid; ++i)
            {
                for (int j = 0; j < halfInkWid; ++j)
                {
                    dist = inkR - Math.Sqrt(Math.Pow((i - inkMid), 2.0) + Math.Pow((j - inkMid), 2.0));
                    if (dist >= 0)
                    {
                        inkMat[i, j] = inkColor;
                    }
                }
            }
            for (int i = 0; i < halfInkWid; ++i)
            {
                for (int j = halfInkWid; j < inkWid; ++j)
                {
                    inkMat[i, j] = inkMat[i, inkWid - j - 1];
                }
            }
            for (int i = halfInkWid; i < inkWid; ++i)
            {
                for (int j = 0; j < halfInkWid; ++j)
                {
                    inkMat[i, j] = inkMat[inkWid - i - 1, j];
                }
            }
            for (int i = halfInkWid; i < inkWid; ++i)
            {
                for (int j = halfInkWid; j < inkWid; ++j)
                {
                    inkMat[i, j] = inkMat[inkWid - i - 1, inkWid - j - 1];
                }
            }
            return inkMat;
        }

        public override List<WriteableBitmap> GetBmpList()
        {
            // Both list builders require 0 <= minPresBound and maxPresBound <= maxPressure, and
            // throw otherwise.
            if (this.minPresBound < 0 || this.maxPresBound > this.maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<WriteableBitmap> inkBmpList = new List<WriteableBitmap>();

            // Item k belongs to pressure minPresBound + k, which is the offset GetInk(int) and
            // GetBmp(int) subtract when reading.
            for (int pressure = minPresBound; pressure <= maxPresBound; ++pressure)
            {
                inkBmpList.Add(GenBmp(pressure));
            }

            return inkBmpList;
        }

        public override List<uint[,]> GetInkList()
        {
            if (this.minPresBound < 0 || this.maxPresBound > this.maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<uint[,]> inks = new List<uint[,]>();

            for (int pressure = minPresBound; pressure <= maxPresBound; ++pressure)
            {
                 inks.Add(GenInk(pressure));
            }

            return inks;
        }

        public override uint[,] GetInk(int pressure)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            // An out-of-range pressure reads the nearest end of the list. For example, with
            // minPresBound 100, pressure 150 reads item 50.
            return inkList[pressure - minPresBound];
        }

        public override WriteableBitmap GetBmp(int pressure)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            return bmpList[pressure - minPresBound];
        }
    }
}
