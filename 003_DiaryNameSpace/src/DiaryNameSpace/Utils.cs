/*
 * Resamples images held as uint[,] arrays of packed 4-byte pixels, and builds point lists for
 * strokes. Zoom picks bilinear or cubic resampling. Both map each output pixel back to a
 * fractional source position and blend neighbours byte by byte, so the four channels never mix.
 * The curve helpers turn control points into pixels. A quadratic B-spline and a subdivided
 * quadratic Bézier also spread per-point pressure along the result, while the Bresenham and Wu
 * lines return AAPixel entries whose Opacity carries the antialiasing weight. SPLine builds a
 * chord-length cubic spline by driving SPLine4 and SolveTridiagonal through shared scratch lists
 * and a LOGI flag that marks whether the system is already solved.
 */
using System;
using System.Windows;
using System.Collections.Generic;
namespace DiaryNameSpace
{
    /// <summary>
    /// Holds only the constant a, so every routine works on its arguments alone. The spline and
    /// BezierFit helpers are instance methods; the rest are static.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Shape parameter of the cubic kernel in weight. With it, weight(0.5) = 0.59375 and
        /// weight(1.5) = -0.09375, so the four weights at offset 0.5 sum to 1.
        /// </summary>
        private const float a = -0.75f;

        /// <summary>
        /// Interpolation type 0 selects bilinear and 1 selects cubic. dem_in is only read. Every
        /// path assigns dem_out, and a 0×0 array is how an unknown type or a thrown exception
        /// reaches the caller.
        /// </summary>
        public static void Zoom(ref uint[,] dem_in, out uint[,] dem_out, float scaleX, float scaleY, int interp_type)
        {
            try
            {
                if (interp_type == 0)
                {
                    Zoom_bilinear_interp(ref dem_in, out dem_out, scaleX, scaleY);
                }
                else if (interp_type == 1)
                {
                    Zoom_cubic_interp(ref dem_in, out dem_out, scaleX, scaleY);
                }
                else
                {
                    // Any other type value yields an empty image rather than an error.
                    dem_out = new uint[0, 0];
                    return;
                }
            }
            catch (Exception e)
            {
                // The message goes to a UI box. dem_out is then reset, so a result the
                // interpolation routine had partly written is not handed back.
                MessageBox.Show((e).Message.ToString());
                dem_out = new uint[0, 0];
            }
        }

        /// <summary>
        /// Applies the same scale on both axes.
        /// </summary>
        public static void Zoom(ref uint[,] dem_in, out uint[,] dem_out, float scale, int interp_type)
        {
            Zoom(ref dem_in, out dem_out, scale, scale, interp_type);
        }

        /// <summary>
        /// 双线性插值
        /// </summary>
        /// <param name="dem_in">输入图像</param>
        /// <param name="dem_out">输出图像</param>
        /// <param name="scaleX">水平缩放系数</param>
        /// <param name="scaleY">垂直缩放系数</param>
        private unsafe static void Zoom_bilinear_interp(ref uint[,] dem_in, out uint[,] dem_out, float scaleX, float scaleY)
        {
            // m is the row count and n the column count. h and w truncate: m = 3 with scaleY = 1.5
            // gives 4 output rows, and a very small scale can give 0 and an empty output.
            int m = dem_in.GetLength(0);
            int n = dem_in.GetLength(1);
            int h = (int)(m * scaleY);
            int w = (int)(n * scaleX);
            dem_out = new uint[h, w];
            float dx = 0.0f;
            float dy = 0.0f;
            float x = 0.0f;
            float y = 0.0f;
            int ix = 0;
            int iy = 0;
            for (int rows = 0; rows < h; rows++)
                for (int cols = 0; cols < w; cols++)
                {
                    // Backward mapping: rows = 3 at scaleY = 2 gives y = 1.5, so ix = 1 and dy =
                    // 0.5. ix is the source row (from y) and iy the source column (from x),
                    // matching the [row, column] indexing below.
                    y = rows / scaleY;//返回它在原始图像的坐标
                    x = cols / scaleX;
                    ix = (int)y;
                    iy = (int)x;
                    dy = y - ix;
                    dx = x - iy;
                    // The four neighbours need row ix+1 and column iy+1, so blending runs only
                    // before the last row and column. Elsewhere the pixel at [ix, iy] is copied.
                    if (ix < m - 1 && iy < n - 1)
                    {
                        // Pinning gives byte pointers into each packed uint, so the four bytes are
                        // blended separately with weights (1-dy)(1-dx), (1-dy)dx, dy(1-dx) and
                        // dy·dx, which sum to 1. With dx = dy = 0.5 and bytes 0, 100, 100, 200 the
                        // result is 100. The cast to byte drops any fraction.
                        fixed (uint* pPixel = &dem_out[rows, cols], pPixelA = &dem_in[ix, iy], pPixelB = &dem_in[ix, iy + 1], pPixelC = &dem_in[ix + 1, iy], pPixelD = &dem_in[ix + 1, iy + 1])
                        {
                            *((byte*)pPixel) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA) + (1 - dy) * dx * *((byte*)pPixelB) + dy * (1 - dx) * *((byte*)pPixelC) + dy * dx * *((byte*)pPixelD));
                            *((byte*)pPixel + 1) = (byte)((1.0 - dy) * (1 - dx) * *((byte*)pPixelA + 1) + (1 - dy) * dx * *((byte*)pPixelB + 1) + dy * (1 - dx) * *((byte*)pPixelC + 1) +
                                dy * dx * *((byte*)pPixelD + 1));
                            *((byte*)pPixel + 2) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA + 2) + (1 - dy) * dx * *((byte*)pPixelB + 2) + dy * (1 - dx) * *((byte*)pPixelC + 2) +
                                dy * dx * *((byte*)pPixelD + 2));
                            *((byte*)pPixel + 3) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA + 3) + (1 - dy) * dx * *((byte*)pPixelB + 3) + dy * (1 - dx) * *((byte*)pPixelC + 3) +
                                dy * dx * *((byte*)pPixelD + 3));
                        }
                    }
                    else
                    {
                        // Last row or column: the nearest lower source pixel, unblended.
                        dem_out[rows, cols] = dem_in[ix, iy];
                    }
                }
        }



        /// <summary>
        /// 加权区域法
        /// </summary>
        /// <param name="dem_in"></param>
        /// <param name="dem_out"></param>
        private unsafe static void Zoom_Weighted_Block(ref uint[,] dem_in, out uint[,] dem_out, float scale)
        {
            int m = dem_in.GetLength(0);
            int n = dem_in.GetLength(1);
            // Sizes round up here instead of truncating. m = 3 with scale = 1.5 gives 4.5, so 5
            // rows, where Zoom_bilinear_interp would give 4. One scale serves both axes.
            float h1 = m * scale;
            float w1 = n * scale;
            int h = (int)Math.Ceiling(h1);
            int w = (int)Math.Ceiling(w1);
            dem_out = new uint[h, w];
            float dx = 0.0f;
            float dy = 0.0f;
            float x = 0.0f;
            float y = 0.0f;
            int ix = 0;
            int iy = 0;
            for (int rows = 0; rows < h; rows++)
                for (int cols = 0; cols < w; cols++)
                {
                    // The sampling below matches Zoom_bilinear_interp step for step, using the
                    // single scale.
                    y = rows / scale;//返回它在原始图像的坐标
                    x = cols / scale;
                    ix = (int)y;
                    iy = (int)x;
                    dy = y - ix;
                    dx = x - iy;
                    if (ix < m - 1 && iy < n - 1)
                    {
                        fixed (uint* pPixel = &dem_out[rows, cols], pPixelA = &dem_in[ix, iy], pPixelB = &dem_in[ix, iy + 1], pPixelC = &dem_in[ix + 1, iy], pPixelD = &dem_in[ix + 1, iy + 1])
                        {
                            *((byte*)pPixel) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA) + (1 - dy) * dx * *((byte*)pPixelB) + dy * (1 - dx) * *((byte*)pPixelC) + dy * dx * *((byte*)pPixelD));
                            *((byte*)pPixel + 1) = (byte)((1.0 - dy) * (1 - dx) * *((byte*)pPixelA + 1) + (1 - dy) * dx * *((byte*)pPixelB + 1) + dy * (1 - dx) * *((byte*)pPixelC + 1) +
                                dy * dx * *((byte*)pPixelD + 1));
                            *((byte*)pPixel + 2) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA + 2) + (1 - dy) * dx * *((byte*)pPixelB + 2) + dy * (1 - dx) * *((byte*)pPixelC + 2) +
                                dy * dx * *((byte*)pPixelD + 2));
                            *((byte*)pPixel + 3) = (byte)((1 - dy) * (1 - dx) * *((byte*)pPixelA + 3) + (1 - dy) * dx * *((byte*)pPixelB + 3) + dy * (1 - dx) * *((byte*)pPixelC + 3) +
                                dy * dx * *((byte*)pPixelD + 3));
                        }
                    }
                    else
                    {
                        dem_out[rows, cols] = dem_in[ix, iy];
                    }
                }
        }

        //双三插值
        private static void Zoom_cubic_interp(ref uint[,] dem_in, out uint[,] dem_out, float scaleX, float scaleY)
        {
            // As in the bilinear path, each byte of a pixel is interpolated on its own (see
            // cubic_interp), so no channel carries into the next.
            int m = dem_in.GetLength(0); //行数
            int n = dem_in.GetLength(1); //列数
            // Output size truncates, as in the bilinear routine.
            int h = (int)(m * scaleY);
            int w = (int)(n * scaleX);
            dem_out = new uint[h, w];
            // array_x is scratch for one row of four neighbours in the border branch. rowValues
            // keeps the four row results that the final vertical pass blends.
            double[] array_x = new double[4];
            double[] rowValues = new double[4];
            float dx = 0; float dy = 0;
            float y_per = 0; float x_per = 0;
            int ix = 0; //整数部分
            int iy = 0;
            for (int rows = 0; rows < h; rows++)
            {
                for (int cols = 0; cols < w; cols++)
                {
                    // Same backward mapping as the bilinear routine: ix and dy come from the row,
                    // iy and dx from the column.
                    y_per = rows / scaleY;//返回它在原始图像的坐标
                    x_per = cols / scaleX;
                    ix = (int)y_per;
                    iy = (int)x_per;
                    dy = y_per - ix;//坐标的小数部分
                    dx = x_per - iy;//坐标的小数部分
                    // The direct branch reads rows ix-1..ix+2 and columns iy-1..iy+2 without
                    // checks, and runs only for ix in 2..m-4 and iy in 2..n-4. Every other
                    // position takes the guarded branch, which gives the same value wherever all
                    // sixteen neighbours exist. An image with fewer than 6 rows or columns goes
                    // through the guarded branch entirely.
                    if (ix > 1 && ix < m - 3 && iy > 1 && iy < n - 3)
                    {
                        // Each inner call blends four columns of one row with dx and returns a
                        // packed pixel. The outer call blends those four rows with dy. Packed
                        // values pass through double unchanged, since a double holds every 32-bit
                        // integer exactly.
                        dem_out[rows, cols] = (uint)cubic_interp(dy, cubic_interp(dx, dem_in[ix - 1, iy - 1], dem_in[ix - 1, iy], dem_in[ix - 1, iy + 1], dem_in[ix - 1, iy + 2]),
                                                              cubic_interp(dx, dem_in[ix, iy - 1], dem_in[ix, iy], dem_in[ix, iy + 1], dem_in[ix, iy + 2]),
                                                              cubic_interp(dx, dem_in[ix + 1, iy - 1], dem_in[ix + 1, iy], dem_in[ix + 1, iy + 1], dem_in[ix + 1, iy + 2]),
                                                              cubic_interp(dx, dem_in[ix + 2, iy - 1], dem_in[ix + 2, iy], dem_in[ix + 2, iy + 1], dem_in[ix + 2, iy + 2]));
                    }
                    else
                    {
                        // A neighbour outside the image reads as 0 in all four bytes. ix < 1 means
                        // row ix-1 is missing. iy > n-2 and iy > n-3 mean columns iy+1 and iy+2
                        // fall past the right edge, so at iy = n-1 both right-hand neighbours are
                        // zero.
                        array_x[0] = (ix < 1 || iy < 1) ? 0 : (double)dem_in[ix - 1, iy - 1];
                        array_x[1] = (ix < 1) ? 0 : (double)dem_in[ix - 1, iy];
                        array_x[2] = (ix < 1 || iy > n - 2) ? 0 : (double)dem_in[ix - 1, iy + 1];
                        array_x[3] = (ix < 1 || iy > n - 3) ? 0 : (double)dem_in[ix - 1, iy + 2];
                        rowValues[0] = cubic_interp(dx, array_x[0], array_x[1], array_x[2], array_x[3]);

                        array_x[0] = (iy < 1) ? 0 : (double)dem_in[ix, iy - 1];
                        // The centre pixel [ix, iy] always lies inside the image, so it is read
                        // without a check.
                        array_x[1] = dem_in[ix, iy];
                        array_x[2] = (iy > n - 2) ? 0 : (double)dem_in[ix, iy + 1];
                        array_x[3] = (iy > n - 3) ? 0 : (double)dem_in[ix, iy + 2];
                        rowValues[1] = cubic_interp(dx, array_x[0], array_x[1], array_x[2], array_x[3]);

                        // ix > m-2 means row ix+1 is past the bottom; the next block tests ix >
                        // m-3 for row ix+2.
                        array_x[0] = (ix > m - 2 || iy < 1) ? 0 : (double)dem_in[ix + 1, iy - 1];
                        array_x[1] = (ix > m - 2) ? 0 : (double)dem_in[ix + 1, iy];
                        array_x[2] = (ix > m - 2 || iy > n - 2) ? 0 : (double)dem_in[ix + 1, iy + 1];
                        array_x[3] = (ix > m - 2 || iy > n - 3) ? 0 : (double)dem_in[ix + 1, iy + 2];
                        rowValues[2] = cubic_interp(dx, array_x[0], array_x[1], array_x[2], array_x[3]);

                        array_x[0] = (ix > m - 3 || iy < 1) ? 0 : (double)dem_in[ix + 2, iy - 1];
                        array_x[1] = (ix > m - 3) ? 0 : (double)dem_in[ix + 2, iy];
                        array_x[2] = (ix > m - 3 || iy > n - 2) ? 0 : (double)dem_in[ix + 2, iy + 1];
                        array_x[3] = (ix > m - 3 || iy > n - 3) ? 0 : (double)dem_in[ix + 2, iy + 2];
                        rowValues[3] = cubic_interp(dx, array_x[0], array_x[1], array_x[2], array_x[3]);
                        // Four cubic passes along each row use dx, then one pass across those
                        // results uses dy.
                        dem_out[rows, cols] = (uint)cubic_interp(dy, rowValues[0], rowValues[1], rowValues[2], rowValues[3]);
                    }



                }
            }
        }

        /// <summary>
        /// The weights go to d0..d3 at distances 1+x, x, 1-x and 2-x. At x = 0 they are 0, 1, 0, 0,
        /// so d1 comes back exactly. d0..d3 are packed pixels, and each of their four bytes is
        /// interpolated on its own. The negative outer weights can push a byte below the smallest
        /// sample or above the largest, so it is clamped to 0..255 and then truncated.
        /// </summary>
        private static uint cubic_interp(float x, double d0, double d1, double d2, double d3)
        {
            // Each byte goes into its own bit range of a zeroed result, so OR-ing it in leaves the
            // other bytes as they are.
            uint result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                // The (uint) cast recovers the packed pixel from the double, then the shift and
                // mask take one byte. At x = 0.5 with bytes 10, 20, 30, 40: -0.09375·10 +
                // 0.59375·20 + 0.59375·30 - 0.09375·40 = 25.
                double v = weight(1 + x) * (((uint)d0 >> shift) & 0xFF) + weight(x) * (((uint)d1 >> shift) & 0xFF)
                    + weight(1 - x) * (((uint)d2 >> shift) & 0xFF) + weight(2 - x) * (((uint)d3 >> shift) & 0xFF);
                result |= (uint)Math.Min(Math.Max(v, 0), 255) << shift;
            }
            return result;
        }

        /// <summary>
        /// Piecewise cubic in the distance |x|: one piece below 1, another from 1 to 2, and 0 from
        /// 2 on. weight(0) = 1, weight(1) = (a+2) - (a+3) + 1 = 0, and weight(2) = 8a - 20a + 16a -
        /// 4a = 0.
        /// </summary>
        private static double weight(float x)
        {
            x = Math.Abs(x);
            if (x < 1)
                return x * x * x * (a + 2) - (a + 3) * x * x + 1;
            else if (x < 2)
                return a * x * x * x - 5 * a * x * x + 8 * a * x - 4 * a;
            else
                return 0;
        }

        /// <summary>
        /// B样条插值，控制点的数量至少为4，只在最后四个控制点之间插值，所以在此之前要将控制点插值后传入
        /// </summary>
        /// <param name="pts">控制点坐标</param>
        /// <param name="pressure">控制点压感</param>
        /// <param name="ptCurve">输出的曲线点列</param>
        public static void BSpline(System.Windows.Point[] pts, int[] pressure, out List<System.Windows.Point> ptCurve, out List<int> curvePres)
        {
            // Points and pressures are paired by index, so both arrays must be the same length.
            if (pts.GetLength(0) != pressure.GetLength(0))
                throw new Exception("控制点数与压感数不相等!");
            ptCurve = new List<System.Windows.Point>();
            curvePres = new List<int>();
            double Qx, P1x, P2x, Qy, P1y, P2y;
            int x, xp, y, yp;
            // n is the index of the last control point.
            int n = pts.GetLength(0) - 1;
            int num = 0;

            // Runs exactly once, with i = n-1, using pts[n-2], pts[n-1] and pts[n]. Fewer than
            // three points makes pts[i-1] out of range.
            for (int i = n - 1; i < n; ++i)
            {
                xp = -1; yp = -1; num = 0;
                // u steps by 0.005 from 0 to just under 1, about 200 samples. The weights
                // (1-u)²/2, -u²+u+0.5 and u²/2 sum to 1. At u = 0 the point is the midpoint of
                // pts[i-1] and pts[i]; as u nears 1 it nears the midpoint of pts[i] and pts[i+1].
                for (double u = 0; u < 1; u += 0.005)
                {
                    P1y = pts[i - 1].Y * ((u * u - 2 * u + 1) / 2.0f);
                    P2y = pts[i].Y * (-u * u + u + 0.5f);
                    Qy = pts[i + 1].Y * (u * u / 2);
                    P1x = pts[i - 1].X * ((u * u - 2 * u + 1) / 2.0f);
                    P2x = pts[i].X * (-u * u + u + 0.5f);
                    Qx = pts[i + 1].X * (u * u / 2);
                    // Rounded to whole pixels, so successive samples often land on the same pixel.
                    x = (int)Math.Round(P1x + P2x + Qx);
                    y = (int)Math.Round(P1y + P2y + Qy);
                    // Only a change from the previous point is kept, so num counts distinct
                    // consecutive pixels.
                    if (x != xp || y != yp)
                    {
                        ptCurve.Add(new System.Windows.Point(x, y));
                        ++num;
                        xp = x;
                        yp = y;
                    }
                }//for
                // If every sample rounds to one pixel, that pixel takes the end pressure
                // pressure[i+1].
                if (num == 1)
                {
                    curvePres.Add(pressure[i + 1]);
                }
                else
                {
                    // Otherwise pressure ramps linearly over the num kept points, from pressure[i]
                    // at k = 0 to pressure[i+1] at k = num-1, rounded. From 10 to 20 over 3 points
                    // this gives 10, 15, 20.
                    int pres = pressure[i + 1] - pressure[i];
                    for (int k = 0; k < num; ++k)
                        curvePres.Add((int)Math.Round((double)pres * k / (double)(num - 1) + (double)pressure[i])); ;
                }
            }//for
            // Both branches above add one pressure per kept point; this throws if the counts ever
            // differ.
            if (curvePres.Count != ptCurve.Count)
                throw new Exception("插值点数与压力数不相等!");
        }

        /// <summary>
        /// Endpoints are truncated to integers. Returns one fully opaque pixel per step along the
        /// longer axis, starting at pt1.
        /// </summary>
        public static AAPixel[] BresenhamLine(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            int x, x1, trueX, y, y1, trueY;    // x,y current pixel
            int deltaX;        // dist in x direction
            int deltaY;        // dist in y direction
            int stepX;        // 1 for x; -1 for -x
            int stepY;        // 1 for y; -1 for -y
            int exchange;    // temp storage for swapping
            int isSlopy;    // 1 if |deltaY| >= |deltaX|;  0 if |deltaY| < |deltaX|
            int t;            // loop counter
            int disError;        // Total distance error

            x = (int)pt1.X;
            x1 = (int)pt2.X;
            y = (int)pt1.Y;
            y1 = (int)pt2.Y;

            trueX = x;
            trueY = y;


            deltaX = Math.Abs(x1 - x);
            deltaY = Math.Abs(y1 - y);

            // Equal coordinates get step -1. That axis then has zero distance, and the error term
            // never lets it advance.
            if (x1 > x)
                stepX = 1;
            else
                stepX = -1;

            if (y1 > y)
                stepY = 1;
            else
                stepY = -1;

            // Swapping makes deltaX the length along the major axis. isSlopy = 1 means y is major,
            // so below the x and y steps trade roles. A tie stays x-major.
            if (deltaY > deltaX)
            {
                exchange = deltaX;
                deltaX = deltaY;
                deltaY = exchange;

                isSlopy = 1;
            }
            else
            {
                isSlopy = 0;
            }
            // Decision term 2·deltaY - deltaX. A non-negative value means the minor coordinate
            // steps on this iteration.
            disError = 2 * deltaY - deltaX;

            // One entry per major-axis step: pt1 is the first point, pt2 itself is left out, and
            // equal endpoints give an empty array. For (0,0) to (3,1): deltaX = 3, deltaY = 1, the
            // error starts at -1, and the points are (0,0), (1,0), (2,1).
            AAPixel[] points = new AAPixel[deltaX];
            for (int i = 0; i < points.GetLength(0); ++i)
                points[i] = new AAPixel();
            for (t = 1; t <= deltaX; ++t)
            {
                points[t - 1].X = trueX;
                points[t - 1].Y = trueY ;
                points[t - 1].Opacity = 1;


                if (disError >= 0)
                {
                    if (isSlopy == 0)
                        trueY += stepY;
                    else
                        trueX += stepX;
                    // A minor step takes 2·deltaX from the error; every iteration adds 2·deltaY at
                    // its end.
                    disError -= 2 * deltaX;
                }
                if (isSlopy == 0)
                    trueX += stepX;
                else
                    trueY += stepY;


                disError += 2 * deltaY;
            }
            return points;
        }


        /// <summary>
        /// Antialiased line: for each step along the major axis it returns two AAPixels on either
        /// side of the exact line, with opacities summing to 1. Endpoints are truncated to integers
        /// first.
        /// </summary>
        public static AAPixel[] WuLine(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            int deltaX, deltaY;   // dist in x and y    
            int x, endX;     // range of x
            int y, endY;     // range of y
            double gradient;    // slope of line
            double fy;          // current Y position/
            double fx;          // 
            double intensity, fract;

            int x0 = (int)pt1.X;
            int y0 = (int)pt1.Y;
            int xEnd = (int)pt2.X;
            int yEnd = (int)pt2.Y;
            deltaX = Math.Abs(xEnd - x0);
            deltaY = Math.Abs(yEnd - y0);
            // Horizontal, vertical or single-point lines have no fractional crossing, so they fall
            // back to opaque Bresenham pixels.
            if (deltaX == 0 || deltaY == 0)
                return BresenhamLine(pt1, pt2);


            AAPixel[] points;
            int i, j;

            // x-major case; ties go to the y-major branch. The walk always runs from the smaller x
            // to the larger, starting at whichever endpoint has the smaller x, and gradient ends
            // up as the signed y change per unit x in that direction.
            if (deltaX > deltaY)
            {
                if (yEnd > y0)
                    gradient = -((double)deltaY / (double)deltaX);
                else
                    gradient = ((double)deltaY / (double)deltaX);


                // Starting from pt2 keeps the sign chosen above; starting from pt1 flips it. For
                // (0,0) to (4,1): gradient starts at -0.25, the walk starts at pt1, so it becomes
                // +0.25.
                if (xEnd < x0)
                {
                    x = xEnd;
                    endX = x0;
                    fy = yEnd;
                }
                else
                {
                    x = x0;
                    endX = xEnd;
                    fy = y0;
                    gradient = -gradient;
                }

                // Two pixels per column, with both end columns included: (4 - 0 + 1)·2 = 10
                // entries for the example above.
                points = new AAPixel[(endX - x + 1) * 2];

                for (i = 0; i < points.GetLength(0); ++i)
                    points[i] = new AAPixel();
                for (j = x; j <= endX; ++j)
                {
                    // Truncate splits fy into its whole part (toward zero) and its fraction. At fy
                    // = 1.25, row 1 gets opacity 0.75 and row 2 gets 0.25, so the nearer row is
                    // more opaque.
                    fract = Math.Truncate(fy);
                    intensity = fy - fract;

                    points[(j - x) * 2].X = j;
                    points[(j - x) * 2].Y = fract;
                    points[(j - x) * 2].Opacity = 1 - intensity;

                    points[(j - x) * 2 + 1].X = j;
                    points[(j - x) * 2 + 1].Y = fract + 1;
                    points[(j - x) * 2 + 1].Opacity = intensity;

                    // fy moves by the signed gradient once per column.
                    fy += gradient;


                }//for


            }//if
            else
            {
                // Same scheme with the axes swapped: the walk runs from the smaller y to the
                // larger, and fx moves by the signed x change per row.
                if (xEnd > x0)
                    gradient = -((double)deltaX / (double)deltaY);
                else
                    gradient = ((double)deltaX / (double)deltaY);

                if (yEnd < y0)
                {
                    y = yEnd;
                    endY = y0;
                    fx = xEnd;
                }
                else
                {
                    y = y0;
                    endY = yEnd;
                    fx = x0;
                    gradient = -gradient;

                }

                // Two pixels per row, with both end rows included.
                points = new AAPixel[(endY - y + 1) * 2];
                for (i = 0; i < points.GetLength(0); ++i)
                    points[i] = new AAPixel();

                for (j = y; j <= endY; ++j)
                {
                    // Same split along x: fx = 2.5 gives columns 2 and 3, each at opacity 0.5.
                    fract = Math.Truncate(fx);
                    intensity = fx - fract;

                    points[(j - y) * 2].X = fract;
                    points[(j - y) * 2].Y = j;
                    points[(j - y) * 2].Opacity = 1 - intensity;

                    points[(j - y) * 2 + 1].X = fract + 1;
                    points[(j - y) * 2 + 1].Y = j;
                    points[(j - y) * 2 + 1].Opacity = intensity;
                    fx += gradient;
                }//for
            }//else
            return points;
        }

        /// <summary>
        /// 二阶贝塞尔曲线的生成函数，细分为最小的二阶曲线段后再拼接成完整曲线，用于不光滑曲线情况
        /// </summary>
        /// <param name="p"></param>
        /// <param name="n"></param>
        /// <param name="ptCurve"></param>
        /// <param name="curvePres"></param>
        private void BezierFit(Point[] p, int[] pressure, int n, ref List<Point> ptCurve, ref List<int> curvePres)
        {
            // n is the curve degree, so p needs n+1 points. A degree of 0 or less adds nothing.
            if (n <= 0)
                return;
            // Subdivision stops when the first and last control points lie within 1 unit on both
            // axes. Only p[0] is emitted, so each final piece contributes its start point.
            if (p[n].X < p[0].X + 1 &&
               p[n].X > p[0].X - 1 &&
               p[n].Y < p[0].Y + 1 &&
               p[n].Y > p[0].Y - 1)
            {
                ptCurve.Add(p[0]);
                return;
            }//if
            // Halves the curve at t = 0.5 by repeated averaging. After pass k, p[0] is the k-th
            // control point of the left half, collected in pNew. Because p is overwritten in
            // place, it ends holding the right half, from the midpoint to the original last point.
            // For n = 2 with (0,0), (2,4), (4,0): the left half is (0,0), (1,2), (2,2) and the
            // right half is (2,2), (3,2), (4,0).
            Point[] pNew = new Point[n + 1];
            pNew[0] = p[0];
            for (int k = 1; k <= n; ++k)
            {
                for (int j = 0; j <= n - k; ++j)
                {
                    p[j].X = (p[j].X + p[j + 1].X) / 2.0;
                    p[j].Y = (p[j].Y + p[j + 1].Y) / 2.0;
                }//for
                pNew[k] = p[0];
            }//for
            // The left half goes first, then the right, so emitted points follow the curve from
            // start to end. The caller's array is changed, since p is split in place.
            BezierFit(pNew, pressure, n, ref ptCurve, ref curvePres);
            BezierFit(p, pressure, n, ref ptCurve, ref curvePres);
        }//function

        /// <summary>
        /// 多阶贝塞尔曲线的插值过程中需要用的高斯索列主元消去法解线性方程组
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <param name="G"></param>
        /// <param name="LOGI"></param>
        private void SolveTridiagonal(ref List<double> A, ref List<double> B, ref List<double> C, ref List<double> G, ref int LOGI)
        {
            // Solves a tridiagonal system by elimination without pivoting. A is the sub-diagonal,
            // B the diagonal and C the super-diagonal; G is the right-hand side and is overwritten
            // with the solution. All four lists need the same length N, and every eliminated B[I]
            // must be non-zero.
            int I;
            int N = A.Count;
            // LOGI = 0 means the matrix is not factored yet. Factoring rewrites B and C in place
            // and sets LOGI to 1, so a later call with a new G reuses the factors and runs only
            // the substitutions.
            if (LOGI == 0)
            {
                C[0] = C[0] / B[0];
                for (I = 1; I < N; I++)
                {
                    B[I] = B[I] - A[I] * C[I - 1];
                    C[I] = C[I] / B[I];
                }
                // Row 0 has no sub-diagonal and row N-1 no super-diagonal, so those slots are
                // cleared.
                A[0] = 0;
                C[N - 1] = 0;
                LOGI = 1;
            }
            // Forward substitution with the factored diagonal.
            G[0] = G[0] / B[0];
            for (I = 1; I < N; I++)
            {
                G[I] = (G[I] - A[I] * G[I - 1]) / B[I];
            }
            // Back substitution from the second-last row upward; G[N-1] is already final.
            for (I = N - 2; I > -1; I--)
            {
                G[I] = G[I] - C[I] * G[I + 1];
            }
        }
        //SP逐点插值
        private void SPLine4(ref List<double> X, ref List<double> Y, ref double XI, ref double YI, ref List<double> A, ref List<double> B, ref List<double> C, ref List<double> G, ref int LOGI, int MD)
        {
            // Evaluates a cubic spline through the points (X, Y) at XI and writes the value to YI.
            // When LOGI is 0 it first builds and solves the system for the second derivatives,
            // kept in G; with LOGI = 1 it reuses G. X must be increasing.
            int I;
            double Hi, dx, dx1;
            int N = X.Count;
            if (LOGI == 0)//如果LOGI==0表明还没有计算
            {
                for (I = 1; I < N; I++)//计算B
                {
                    B[I] = X[I] - X[I - 1];
                    C[I] = (Y[I] - Y[I - 1]) / B[I];//计算C
                }
                // For inner knots, G[I] = 6·(next slope - previous slope)/(h[I] + h[I+1]), and
                // A[I] becomes h[I]/(h[I] + h[I+1]).
                for (I = 1; I < N - 1; I++)//计算A
                {
                    A[I] = B[I] + B[I + 1];
                    G[I] = 6 * (C[I + 1] - C[I]) / A[I];
                    A[I] = B[I] / A[I];
                }
                // C[I] = 1 - A[I] and the diagonal is 2, giving rows A[I]·M[I-1] + 2·M[I] +
                // C[I]·M[I+1] = G[I].
                for (I = 1; I < N; I++)
                {
                    C[I] = 1 - A[I];
                    B[I] = 2;
                }
                B[0] = 2;
                B[N - 1] = 2;
                G[0] = 0;
                G[N - 1] = 0;
                // With MD = 3 the first row reads 2·M[0] - M[1] = 0 and the last reads -M[N-2] +
                // 2·M[N-1] = 0.
                if (MD == 3)//使起点和终点为连续光滑
                {
                    C[0] = -1;
                    A[N - 1] = -1;
                    A[0] = 0;
                    C[N - 1] = 0;
                }
                SolveTridiagonal(ref A, ref B, ref C, ref G, ref LOGI);//解线性方程组
            }
            // Finds the interval holding XI. At a shared knot the later interval overwrites YI
            // with the same value. If XI lies outside X[0]..X[N-1], YI keeps the value passed in.
            for (I = 1; I < N; I++)//最佳插值点落在区间内
            {
                if (XI >= X[I - 1] && XI <= X[I])
                {
                    //构造插值窗口
                    Hi = X[I] - X[I - 1];
                    //计算插值窗口的两端距离
                    dx = X[I] - XI;
                    // dx and dx1 are the distances to the right and left knots and sum to Hi. At
                    // XI = X[I-1], dx = Hi and dx1 = 0, so the G[I-1] terms cancel and YI =
                    // Y[I-1].
                    dx1 = XI - X[I - 1];
                    //构造插值过程
                    YI = dx * dx * dx * G[I - 1] / 6 / Hi;
                    YI = YI + dx1 * dx1 * dx1 * G[I] / 6 / Hi;
                    YI = YI + dx * (Y[I - 1] - G[I - 1] * Hi * Hi / 6) / Hi;
                    YI = YI + dx1 * (Y[I] - G[I] * Hi * Hi / 6) / Hi;
                }
            }
        }
        //速度不能太快 且连续
        /// <summary>
        /// 逐点插值算法,采用保距变换的方法得到的插值点过小，曲线需要处理连成线段的部分
        /// </summary>
        /// <param name="pList"></param>
        /// <param name="pDestList"></param>
        /// <param name="SM"></param>
        /// <param name="Continue"></param>
        private void SPLine(List<Point> pList, ref List<Point> pDestList, int SM, int Continue)
        {
            // Inserts SM points between each pair of input points along a smooth curve through
            // them, and appends the result to pDestList.
            List<double> B, C, X, YI, A, G, L;
            double Y, coord, X1;
            int J, K, I, LOGI;
            int n = pList.Count;

            // Each scratch list is pre-filled with n zeros so it can be indexed directly.
            B = new List<double>(new double[n]);
            C = new List<double>(new double[n]);
            X = new List<double>(new double[n]);
            YI = new List<double>(new double[n]);//计算连续点时对应Y值
            A = new List<double>(new double[n]);
            G = new List<double>(new double[n]);
            L = new List<double>(new double[n]);
            for (I = 0; I < n; I++)//pList
            {
                X[I] = pList[I].X;
                YI[I] = pList[I].Y;
            }

            // Only Continue = 0 produces output; any other value leaves pDestList as it was.
            if (Continue == 0)//Continue是连续点标志
            {
                // L is the running distance along the polyline. The added 1E-9 keeps L strictly
                // increasing even when two input points coincide, since SPLine4 divides by each
                // step. (0,0) and (3,4) give L = 0 and about 5.
                L[0] = 0;
                for (I = 0; I < n - 1; I++)
                {
                    L[I + 1] = L[I] + Math.Sqrt(Math.Pow(X[I] - X[I + 1], 2) + Math.Pow(YI[I] - YI[I + 1], 2)) + 1E-9;
                }

                LOGI = 0;
                Y = 0;
                // The output count is (n-1)·(SM+1)+1, so n = 3 with SM = 1 gives 5. J is the
                // interval and K the slot within it; K = 0 copies the input point.
                for (I = 0; I < (n - 1) * (SM + 1) + 1; I++)
                {
                    J = I / (SM + 1);
                    K = I % (SM + 1);
                    if (K != 0)
                    {
                        // Spaced evenly in L: with SM = 1 and K = 1 this is halfway through the
                        // interval.
                        X1 = L[J] + (L[J + 1] - L[J]) / (SM + 1) * K;
                        // y is splined against L. LOGI starts at 0, so the first call solves the
                        // system and later calls reuse it.
                        SPLine4(ref L, ref YI, ref X1, ref Y, ref B, ref C, ref A, ref G, ref LOGI, 3);
                        coord = Y;
                    }
                    else
                        coord = YI[J];
                    // X is filled in by the second pass.
                    pDestList.Add(new Point(0, coord));
                }
                // Reset so the system is rebuilt for x against the same L.
                LOGI = 0;
                Y = 0;
                for (I = 0; I < (n - 1) * (SM + 1) + 1; I++)
                {
                    J = I / (SM + 1);
                    K = I % (SM + 1);
                    if (K != 0)
                    {
                        X1 = L[J] + (L[J + 1] - L[J]) / (SM + 1) * K;
                        SPLine4(ref L, ref X, ref X1, ref Y, ref B, ref C, ref A, ref G, ref LOGI, 3);
                        coord = Y;
                    }
                    else
                        coord = X[J];
                    // Writes by index from 0, so pDestList must start empty for the x values to
                    // land on the points added above.
                    pDestList[I] = new Point(coord, pDestList[I].Y);
                }

            }//if
        }

        /// <summary>
        /// 分割二分法得到的光滑的贝塞尔曲线，适用于平滑曲线的情况
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="pressure"></param>
        /// <param name="ptCurve"></param>
        /// <param name="curvePres"></param>
        public static void Besizerpline(System.Windows.Point[] pts, int[] pressure, out List<System.Windows.Point> ptCurve, out List<int> curvePres)
        {
            // Subdivides a quadratic Bézier given by the first three points and pressures, using a
            // stack of pieces in place of recursion. Each array needs at least three entries.
            ptCurve = new List<System.Windows.Point>();
            curvePres = new List<int>();
            List<Point[]> ps = new List<Point[]>();
            List<int[]> pss = new List<int[]>();
            ps.Add(pts);
            pss.Add(pressure);
            Point[] p, pnew;
            int[] pres;
            double dis = 2.0f;
            bool isFirst = false;
            // Stops when no pieces remain or 200 points have been emitted; any pieces still on the
            // stack are then dropped.
            while (ps.Count != 0 && ptCurve.Count < 200)
            {
                // Pops the most recently pushed piece.
                p = ps[ps.Count - 1];
                pres = pss[pss.Count - 1];
                ps.RemoveAt(ps.Count - 1);
                pss.RemoveAt(pss.Count - 1);
                // A piece whose ends are within 2 units on both axes emits only its first point
                // and pressure.
                if (Math.Abs((p[2].X - p[0].X)) < dis
                   && Math.Abs((p[2].Y) - p[0].Y) < dis)
                {
                    ptCurve.Add(p[0]);
                    curvePres.Add(pres[0]);
                    continue;
                }
                // Right half after a split at t = 0.5: the midpoint (p0 + 2·p1 + p2)/4, then (p1 +
                // p2)/2, then p2, with coordinates and pressures truncated to integers. (0,0),
                // (4,8), (8,0) gives (4,4), (6,4), (8,0).
                pnew = new Point[3];
                int[] pressureNew = new int[3];
                pnew[0].X = (double)(int)(p[0].X * 0.25 + 0.5 * p[1].X + p[2].X * 0.25);
                pnew[1].X = (double)(int)(p[1].X * 0.5 + p[2].X * 0.5);
                pnew[2].X = (double)(int)p[2].X;
                pnew[0].Y = (double)(int)(p[0].Y * 0.25 + 0.5 * p[1].Y + p[2].Y * 0.25);
                pnew[1].Y = (double)(int)(p[1].Y * 0.5 + p[2].Y * 0.5);
                pnew[2].Y = (double)(int)p[2].Y;
                pressureNew[0] = (int)(pres[0] * 0.25 + 0.5 * pres[1] + pres[2] * 0.25);
                pressureNew[1] = (int)(pres[1] * 0.5 + pres[2] * 0.5);
                pressureNew[2] = pres[2];
                ps.Add(pnew);
                pss.Add(pressureNew);
                // The left half (p0, (p0+p1)/2, midpoint) is pushed after the right one, so it is
                // popped first and points come out from start to end. Its coordinates keep their
                // fractions. Pressures 10, 20, 30 give 10, 15, 20 on the left and 20, 25, 30 on
                // the right.
                if (!isFirst)
                {
                    Point[] pold = new Point[3];
                    pold[0].X = p[0].X;
                    pold[1].X = (p[0].X * 0.5 + p[1].X * 0.5);
                    pold[2].X = (p[0].X * 0.25 + 0.5 * p[1].X + p[2].X * 0.25);
                    pold[0].Y = p[0].Y;
                    pold[1].Y = (p[0].Y * 0.5 + p[1].Y * 0.5);
                    pold[2].Y = (p[0].Y * 0.25 + 0.5 * p[1].Y + p[2].Y * 0.25);
                    int[] pressureOld = new int[3];
                    pressureOld[0] = pres[0];
                    pressureOld[1] = (int)(pres[0] * 0.5 + pres[1] * 0.5);
                    pressureOld[2] = (int)(pres[0] * 0.25 + 0.5 * pres[1] + pres[2] * 0.25);
                    ps.Add(pold);
                    pss.Add(pressureOld);
                }
                else
                    isFirst = false;
            }
        }

    }

    /// <summary>
    /// A pixel position with an Opacity weight, as filled in by the line routines: 1 for a
    /// Bresenham pixel, and the share of coverage for a Wu pixel. The parameterless constructor
    /// leaves all three fields at zero.
    /// </summary>
    public class AAPixel
    {
        public double X;
        public double Y;
        public double Opacity;
        public AAPixel(double X, double Y, double Opacity)
        {
            this.X = X;
            this.Y = Y;
            this.Opacity = Opacity;
        }
        public AAPixel()
        {
        }
    }
}
