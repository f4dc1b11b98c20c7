/*
 * Fountain pen built like the brush pen but with a crisp rim and near-constant ink. Its soft edge
 * is 20% of the radius, capped at maxSmoothEdge pixels, and its opacity follows an arctangent of
 * raw pressure instead of rising linearly. GetInk with coordinates serves drawing: it reuses one
 * centred template per pressure for wide disks and caches sub-pixel shifted templates for small
 * ones. GetInkList and GetBmpList precompute a pressure range for GetInk(int) and GetBmp(int). A
 * null width or concentration falls back to the last explicit value given to any FountainPen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanriRo
{
    /// <summary>
    /// 钢笔
    /// </summary>
    internal class FountainPen : PaintPen
    {
        protected List<List<uint[,]>> inkTempList;
        protected List<List<WriteableBitmap>> bmpTempList;
        /// <summary>
        /// At most this many centred templates are cached per pressure; GetInk only ever reads
        /// entry 0.
        /// </summary>
        protected int TemplateNum = 1;
        /// <summary>
        /// Upper limit in pixels on the fading rim, however wide the nib.
        /// </summary>
        protected double maxSmoothEdge = 2d;

        private static int lastPenWid = 10;
        private static double lastConc = 0.5;

        public FountainPen(Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
            : base("FountainPen", penColor, penWidth, concentration, minPresBound, maxPresBound, maxPressure)
        {
            if (!penWidth.HasValue)
            {
                this.penWidth = lastPenWid;
            }
            else
            {
                lastPenWid = penWidth.Value;
            }
            // For null the base class left both concentration and penColor unset, so the
            // remembered value fills both and scales the passed alpha.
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
            // Narrower rim than the base default of 1; it is set after the base constructor, whose
            // GenBufList does not read it.
            smoothCoe = 0.2;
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
            // Radius above adjThresh: the first call per pressure generates the matrix and bitmap
            // together so the two lists stay aligned, and later calls return entry 0.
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
            // Small radius: the fractional parts of x and y pick one of tempNum × tempNum cells
            // (step 0.2 by default), e.g. y = -2.9 has fraction 0.1 and lands in cell 0; each
            // cell's template is generated once.
            double step = 1d / tempNum;
            double fracX = x >= 0d ? x - (int)x : x - Math.Floor(x);
            double fracY = y >= 0d ? y - (int)y : y - Math.Floor(y);
            int cellX = (int)(fracX / step);
            int cellY = (int)(fracY / step);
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
        /// Always odd and at least 3, agreeing with the size GenInk(pressure, x, y) allocates; a
        /// rounded width of 4 gives 5, and 5 gives 7.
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

        public override uint[,] GenInk(int pressure, double x, double y)
        {
            double ratio = (double)pressure / (double)maxPressure;
            // The opacity factor 2·atan(p)/π depends on raw pressure, not its ratio: p 0 gives 0,
            // p 1 gives 0.5, p 3 about 0.80 and p 10 about 0.94, so beyond light touches the ink
            // is almost fully opaque.
            double alphaCoe = Math.Atan((double)pressure) * 2d / Math.PI;
            int size = (int)Math.Round(penWidth * ratio);
            double radius = penWidth * ratio / 2d;
            // A radius of at least 1 keeps a disk inside the minimum 3 × 3 matrix at very light
            // pressure.
            if (radius < 1d)
            {
                radius = 1d;
            }
            size += size % 2 == 0 ? 1 : 2;
            if (size <= 1)
            {
                size += 2;
            }
            // Rim width is round(0.2·radius) held between 1 and maxSmoothEdge: radius 3 gives 1,
            // radius 8 gives 2, and radius 20 gives 4, which is capped to 2.
            double edge = Math.Min(Math.Max(Math.Round(smoothCoe * radius), 1d), maxSmoothEdge);
            // Fractional offsets move the centre right and down; GetInk passes multiples of the
            // cell step.
            double offX = x - (int)x;
            double offY = y - (int)y;
            double centerX = (size - 1) / 2d + offX;
            double centerY = (size - 1) / 2d + offY;
            uint[,] ink = new uint[size, size];
            uint rgb = penColor.B;
            rgb |= (uint)penColor.G << 8;
            rgb |= (uint)penColor.R << 16;
            uint color = rgb | (uint)(penColor.A * alphaCoe) << 24;
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    // dist is how far inside the circle the pixel lies: beyond the rim the pixel
                    // takes full alpha, within the rim alpha falls linearly to 0 at the radius,
                    // and outside it is transparent.
                    double dist = radius - Math.Sqrt(Math.Pow(row - centerY, 2d) + Math.Pow(col - centerX, 2d));
                    if (dist > edge)
                    {
                        ink[row, col] = color;
                    }
                    else if (dist >= 0d)
                    {
                        double fade = dist / edge;
                        ink[row, col] = rgb | (uint)(penColor.A * fade * alphaCoe) << 24;
                    }
                    else
                    {
                        ink[row, col] = 0u;
                    }
                }
            }
            return ink;
        }

        public override uint[,] GenInk(int pressure)
        {
            double ratio = (double)pressure / (double)maxPressure;
            double alphaCoe = Math.Atan((double)pressure) * 2d / Math.PI;
            // Centred variant with no minimum size: an even width becomes odd so the centre falls
            // on pixel (size-1)/2, and pressure 0 yields a 1 × 1 matrix with alpha 0.
            int size = (int)Math.Round(penWidth * ratio);
            double radius = penWidth * ratio / 2d;
            if (size % 2 == 0)
            {
                size += 1;
            }
            double edge = Math.Min(Math.Max(Math.Round(smoothCoe * radius), 1d), maxSmoothEdge);
            double center = (size - 1) / 2d;
            uint[,] ink = new uint[size, size];
            uint rgb = penColor.B;
            rgb |= (uint)penColor.G << 8;
            rgb |= (uint)penColor.R << 16;
            uint color = rgb | (uint)(penColor.A * alphaCoe) << 24;
            // Computes the top-left quadrant with the centre row and column, and the three loops
            // below mirror it into the other quadrants, since a centred disk is symmetric on both
            // axes.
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
            // Both bounds must lie within 0..maxPressure; list entry i is pressure minPresBound +
            // i, matching the offset used by GetInk(int) and GetBmp(int).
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
