/*
 * Hard eraser whose stamp is a hard-edged disk mask rather than coloured ink: cells inside the
 * radius hold 0 and cells outside hold maxPressure, with no soft rim and no sub-pixel shift. Every
 * GetInk call with coordinates returns one centred mask per pressure, generated on first use and
 * cached together with its bitmap. The pen reports BlendType.HardErase through GetBlendType.
 * GetInkList and GetBmpList precompute the masks for a pressure range.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanriRo
{
    /// <summary>
    /// 硬橡皮擦
    /// </summary>
    public class HardEraser : PaintPen
    {
        /// <summary>
        /// Per-pressure cache of the centred mask and its bitmap, indexed by pressure; only entry 0
        /// is ever used.
        /// </summary>
        protected List<List<uint[,]>> inkTempList;
        protected List<List<WriteableBitmap>> bmpTempList;
        protected int TemplateNum = 1;

        /// <summary>
        /// Static, shared by every HardEraser, and used as defaults when width or concentration is
        /// null.
        /// </summary>
        private static double lastConc = 0.5;
        private static int lastPenWid = 10;

        public HardEraser(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("HardEraser", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            if (!penWidth.HasValue)
            {
                this.penWidth = lastPenWid;
            }
            else
            {
                lastPenWid = penWidth.Value;
            }
            // penColor is set as in the other pens, though GenInk below never reads it.
            if (!concentration.HasValue)
            {
                this.concentration = lastConc;
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            else
            {
                lastConc = concentration.Value;
            }
            inkTempList = new List<List<uint[,]>>();
            bmpTempList = new List<List<WriteableBitmap>>();
            for (int pressure = 0; pressure <= maxPressure; pressure++)
            {
                inkTempList.Add(new List<uint[,]>());
                bmpTempList.Add(new List<WriteableBitmap>());
            }
            // GenInk here reads neither field; blendType is what GetBlendType returns.
            blendType = BlendType.HardErase;
            smoothCoe = 0d;
        }

        public override int GetLastPenWid()
        {
            return lastPenWid;
        }

        public override int GetLastConc()
        {
            return (int)Math.Round(lastConc * 100d);
        }

        public override WriteableBitmap GenBmp(int pressure)
        {
            uint[,] ink;
            if (inkList != null && inkList.Count > 0)
            {
                ink = GetInk(pressure);
            }
            else
            {
                ink = GenInk(pressure);
            }
            return GenBmp(ink);
        }

        /// <summary>
        /// Position is ignored, so every stroke point gets the same centred mask.
        /// </summary>
        public override uint[,] GenInk(int pressure, double x, double y)
        {
            return GenInk(pressure);
        }

        /// <summary>
        /// Unlike the painting pens there is no small-radius branch, and the base class sub-pixel
        /// grids are never touched; pressure is clamped before it indexes the per-pressure lists.
        /// </summary>
        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            if (inkTempList[pressure].Count < TemplateNum)
            {
                inkMat = GenInk(pressure);
                inkTempList[pressure].Add(inkMat);
                inkBmp = GenBmp(inkMat);
                bmpTempList[pressure].Add(inkBmp);
                return;
            }
            inkMat = inkTempList[pressure][0];
            inkBmp = bmpTempList[pressure][0];
        }

        /// <summary>
        /// With penWidth 10 and maxPressure 100 at pressure 50: size 5, radius 2.5, centre 2; cell
        /// (0,2) lies 2 from the centre and gets 0, while corner (0,0) lies about 2.83 away and
        /// gets maxPressure.
        /// </summary>
        public override uint[,] GenInk(int pressure)
        {
            double ratio = (double)pressure / (double)maxPressure;
            int size = (int)Math.Round(penWidth * ratio);
            if (size % 2 == 0)
            {
                size += 1;
            }
            double center = (size - 1) / 2d;
            double radius = penWidth * ratio / 2d;
            uint[,] ink = new uint[size, size];
            // The quadrant including the centre is computed first, then mirrored into the other
            // three.
            int half = (size + 1) / 2;
            for (int row = 0; row < half; row++)
            {
                for (int col = 0; col < half; col++)
                {
                    double dist = radius - Math.Sqrt(Math.Pow(row - center, 2d) + Math.Pow(col - center, 2d));
                    if (dist >= 0d)
                    {
                        ink[row, col] = 0u;
                    }
                    else
                    {
                        // maxPressure becomes the cell value outside the disk, so the matrix
                        // carries no colour.
                        ink[row, col] = (uint)maxPressure;
                    }
                }
            }
            for (int row = 0; row < half; row++)
            {
                for (int col = half; col < size; col++)
                {
                    ink[row, col] = ink[row, size - col - 1];
                }
            }
            for (int row = half; row < size; row++)
            {
                for (int col = 0; col < half; col++)
                {
                    ink[row, col] = ink[size - row - 1, col];
                }
            }
            for (int row = half; row < size; row++)
            {
                for (int col = half; col < size; col++)
                {
                    ink[row, col] = ink[size - row - 1, size - col - 1];
                }
            }
            return ink;
        }

        public override List<WriteableBitmap> GetBmpList()
        {
            // Bounds must lie within 0..maxPressure; entry i holds pressure minPresBound + i,
            // which GetInk(int) and GetBmp(int) rely on.
            if (minPresBound < 0 || maxPresBound > maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<WriteableBitmap> bmps = new List<WriteableBitmap>();
            for (int pressure = minPresBound; pressure <= maxPresBound; pressure++)
            {
                bmps.Add(GenBmp(pressure));
            }
            return bmps;
        }

        public override List<uint[,]> GetInkList()
        {
            if (minPresBound < 0 || maxPresBound > maxPressure)
            {
                throw new Exception("生成墨水的压感区间值非法!");
            }
            List<uint[,]> inks = new List<uint[,]>();
            for (int pressure = minPresBound; pressure <= maxPresBound; pressure++)
            {
                inks.Add(GenInk(pressure));
            }
            return inks;
        }

        public override uint[,] GetInk(int pressure)
        {
            // Clamps, then reads inkList, which must already hold one mask per pressure in
            // GetInkList order.
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            return inkList[pressure - minPresBound];
        }

        public override WriteableBitmap GetBmp(int pressure)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            return bmpList[pressure - minPresBound];
        }
    }
}
