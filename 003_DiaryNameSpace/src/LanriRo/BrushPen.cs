/*
 * Brush pen that renders each pressure as a square matrix of packed ARGB pixels. Each matrix holds
 * a soft-edged disk whose width and opacity both grow linearly with pressure, and a frozen bitmap
 * is made from it. GetInk with coordinates is the drawing-time path: disks wider than adjThresh
 * reuse one centred template cached per pressure, while smaller ones are generated per sub-pixel
 * cell and kept in the base class grids. GetInkList and GetBmpList build a whole pressure range,
 * which GetInk(int) and GetBmp(int) then index. A null width or concentration falls back to the
 * last explicit value given to any BrushPen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanriRo
{
    /// <summary>
    /// 毛笔
    /// </summary>
    internal class BrushPen : PaintPen
    {
        /// <summary>
        /// Per-pressure caches of centred templates, indexed directly by pressure value;
        /// TemplateNum caps each inner list, and at 1 only entry 0 is ever stored or read.
        /// </summary>
        protected List<List<uint[,]>> inkTempList;
        protected List<List<WriteableBitmap>> bmpTempList;
        protected int TemplateNum = 1;

        /// <summary>
        /// Static, so shared by every BrushPen and used as defaults when a later pen is built with
        /// null width or concentration.
        /// </summary>
        private static int lastPenWid = 20;
        private static double lastConc = 0.5;

        public BrushPen(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("BrushPen", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            if (!penWidth.HasValue)
            {
                this.penWidth = lastPenWid;
            }
            else
            {
                lastPenWid = penWidth.Value;
            }
            // With null concentration the base class set neither concentration nor penColor, so
            // both are filled here; alpha 255 at 0.5 gives Math.Round(127.5) = 128.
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
        }

        /// <summary>
        /// Sub-pixel template width, always odd and at least 3, like the size GenInk(pressure, x,
        /// y) allocates; with penWidth 20 and maxPressure 100, pressure 30 gives 6 → 7, pressure 5
        /// gives 1 → 3, pressure 0 gives 0 → 1 → 3.
        /// </summary>
        protected override int CalcBufWid(int pressure)
        {
            double ratio = (double)pressure / (double)maxPressure;
            int width = (int)Math.Round(penWidth * ratio);
            width += width % 2 == 0 ? 1 : 2;
            if (width <= 1)
            {
                width += 2;
            }
            return width;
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

        public override void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp)
        {
            pressure = Math.Min(Math.Max(pressure, minPresBound), maxPresBound);
            double ratio = (double)pressure / (double)maxPressure;
            double radius = penWidth * ratio / 2d;
            // Above adjThresh the sub-pixel position is ignored; the first call for a pressure
            // generates the matrix and its bitmap together, which keeps both lists index-aligned.
            if (radius > adjThresh)
            {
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
                return;
            }
            // Smaller disks snap to a tempNum × tempNum grid of offsets, using Floor for negatives
            // so -0.3 counts as 0.7; with tempNum 5, x = 12.47 gives fraction 0.47, cell 2 and a
            // template shifted by 0.4.
            double step = 1d / tempNum;
            double fracX = x >= 0d ? x - (int)x : x - Math.Floor(x);
            double fracY = y >= 0d ? y - (int)y : y - Math.Floor(y);
            int cellX = (int)(fracX / step);
            int cellY = (int)(fracY / step);
            // With the default adjThresh 5 and maxInkBufSize 15, every radius that reaches here
            // has a grid from GenBufList; an empty cell is generated once and then stored.
            if (inkBufTempList[pressure][cellX, cellY] != null && bmpBufTempList[pressure][cellX, cellY] != null)
            {
                inkMat = inkBufTempList[pressure][cellX, cellY];
                inkBmp = bmpBufTempList[pressure][cellX, cellY];
                return;
            }
            inkMat = GenInk(pressure, cellX * step, cellY * step);
            inkBmp = GenBmp(inkMat);
            inkBufTempList[pressure][cellX, cellY] = inkMat;
            bmpBufTempList[pressure][cellX, cellY] = inkBmp;
        }

        /// <summary>
        /// Shifts the disk centre right and down by the fractional parts of x and y; alpha scales
        /// with pressure / maxPressure.
        /// </summary>
        public override uint[,] GenInk(int pressure, double x, double y)
        {
            double ratio = (double)pressure / (double)maxPressure;
            double alphaCoe = ratio;
            int size = (int)Math.Round(penWidth * ratio);
            double radius = penWidth * ratio / 2d;
            if (radius < 1d)
            {
                radius = 1d;
            }
            size += size % 2 == 0 ? 1 : 2;
            if (size <= 1)
            {
                size += 2;
            }
            // Soft rim width in pixels; with smoothCoe 1 it equals the rounded radius, so alpha
            // fades across nearly the whole disk, e.g. at radius 3 a pixel 1 from the centre has
            // dist 2 and fade 2/3.
            double edge = Math.Max(Math.Round(smoothCoe * radius), 1d);
            double offX = x - (int)x;
            double offY = y - (int)y;
            double centerX = (size - 1) / 2d + offX;
            double centerY = (size - 1) / 2d + offY;
            uint[,] ink = new uint[size, size];
            // B, G and R go in the low three bytes and alpha on top, the layout GenBmp writes as
            // Bgra32.
            uint rgb = penColor.B;
            rgb |= (uint)penColor.G << 8;
            rgb |= (uint)penColor.R << 16;
            uint color = rgb | (uint)(penColor.A * alphaCoe) << 24;
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    double dist = radius - Math.Sqrt(Math.Pow(row - centerY, 2d) + Math.Pow(col - centerX, 2d));
                    // Inner pixels get the full pressure alpha, rim pixels fade linearly to 0 at
                    // the radius, and pixels outside keep the array default 0, which is fully
                    // transparent.
                    if (dist > edge)
                    {
                        ink[row, col] = color;
                    }
                    else if (dist >= 0d)
                    {
                        double fade = dist / edge;
                        ink[row, col] = rgb | (uint)(penColor.A * fade * alphaCoe) << 24;
                    }
                }
            }
            return ink;
        }

        /// <summary>
        /// Centred variant: the size is only made odd so the centre sits on a pixel, with no
        /// minimum, so pressure 0 gives a 1 × 1 matrix whose pixel has alpha 0.
        /// </summary>
        public override uint[,] GenInk(int pressure)
        {
            double ratio = (double)pressure / (double)maxPressure;
            double alphaCoe = ratio;
            int size = (int)Math.Round(penWidth * ratio);
            double radius = penWidth * ratio / 2d;
            if (size % 2 == 0)
            {
                size += 1;
            }
            double edge = Math.Max(Math.Round(smoothCoe * radius), 1d);
            double center = (size - 1) / 2d;
            uint[,] ink = new uint[size, size];
            uint rgb = penColor.B;
            rgb |= (uint)penColor.G << 8;
            rgb |= (uint)penColor.R << 16;
            uint color = rgb | (uint)(penColor.A * alphaCoe) << 24;
            // Only the top-left quadrant, including the centre row and column, is computed and
            // then mirrored; for size 7, half is 4, column 4 copies column 2 and column 6 copies
            // column 0.
            int half = (size + 1) / 2;
            for (int row = 0; row < half; row++)
            {
                for (int col = 0; col < half; col++)
                {
                    double dist = radius - Math.Sqrt(Math.Pow(row - center, 2d) + Math.Pow(col - center, 2d));
                    if (dist > edge)
                    {
                        ink[row, col] = color;
                    }
                    else if (dist >= 0d)
                    {
                        double fade = dist / edge;
                        ink[row, col] = rgb | (uint)(penColor.A * fade * alphaCoe) << 24;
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
            // Both bounds must lie in 0..maxPressure; entry i belongs to pressure minPresBound +
            // i, the offset that GetInk(int) and GetBmp(int) subtract.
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

        /// <summary>
        /// Needs inkList filled in GetInkList order; pressures outside the bounds clamp to the
        /// nearest end.
        /// </summary>
        public override uint[,] GetInk(int pressure)
        {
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
