/*
 * Static drawing helpers for a painting canvas. They turn two points into stroke sample points,
 * smooth stroke points and pressures, interpolate pressure, and blend, blur, tint and dither
 * 32-bit pixel data. They also convert between RGB and HSV and draw normally distributed random
 * numbers. Pixel routines index four bytes per pixel, with blue at offset 0, green 1, red 2 and
 * alpha 3. Two random sources need setup first: InitNDTable before NormalRandMT, and
 * InitNormalTable before NormalRNG. Stucki keeps its output bitmap and gray plane in static
 * fields, so every call returns the same shared bitmap and overwrites the previous result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using NPack;
using DiaryNameSpace;

namespace PaintTools
{
    /// <summary>
    /// Hue in degrees from 0 up to 360, and saturation and value from 0 to 1, as ConvertRgbToHsv
    /// fills it.
    /// </summary>
    struct HsvColor
    {
        public double H;
        public double S;
        public double V;

        public HsvColor(double h, double s, double v)
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
    }

    class GraphicUtils
    {
        /// <summary>
        /// Number of pre-drawn standard normal samples that InitNDTable stores, and the index range
        /// that NormalRandMT draws from.
        /// </summary>
        const int NDTabLen = 1000000;
        const int GAUSS_TABLE_LENGTH = 256;  //高斯表长度
        public static int SmoothLevel = 1;
        /// <summary>
        /// Picks table indices in NormalRandMT; rand serves every other random draw in this class.
        /// </summary>
        static MersenneTwister mt = new MersenneTwister();
        /// <summary>
        /// Null until InitNDTable fills it; NormalRandMT indexes it without a check, so calling
        /// that method first throws.
        /// </summary>
        static List<double> NDTable = null;
        static Random rand = new Random();
        //高斯分布函数表的定义
        static double[] Gauss_F = null;
        /// <summary>
        /// Gauss_f holds the standard normal density at GAUSS_TABLE_LENGTH points from -3 upward,
        /// and Gauss_F holds its running integral from -3. InitNormalTable fills both and NormalRNG
        /// inverts Gauss_F.
        /// </summary>
        static double[] Gauss_f = null;
        /// <summary>
        /// Stucki's output bitmap and working gray plane, kept across calls and reallocated only
        /// when the input's pixel size changes.
        /// </summary>
        static WriteableBitmap bufBitmap = null;
        static double[,] bufGray = null;
        static byte[] pArray_Threshold = null;
        static WriteableBitmap smallBitmap = null;

        //获取粗平滑线绘制的笔划采样点
        public static List<Point> BresenhamLine(Point pt1, Point pt2)
        {
            // Bresenham on doubles. When the line is steeper than 45 degrees the axes are swapped,
            // so the loop always walks the longer axis one unit per step, and c2 is the error term
            // that decides when the shorter axis also moves. Example (0,0) to (3,1): dx is 3, dy
            // is 1 and c2 starts at -1, giving (0,0), (1,0), (2,1), and then pt2 (3,1) is
            // appended.
            double x, y, dx, dy, sx, sy, c1, c2, dx1, steep;
            double x1 = pt1.X, x2 = pt2.X, y1 = pt1.Y, y2 = pt2.Y;
            x = x1;
            y = y1;
            dx = Math.Abs(x2 - x1);
            dy = Math.Abs(y2 - y1);
            if (x2 > x1)
                sx = 1.0f;
            else
                sx = -1.0;
            if (y2 > y1)
                sy = 1.0f;
            else
                sy = -1.0;
            if (dy > dx)
            {
                c1 = dx;
                dx = dy;
                dy = c1;
                steep = 1.0f;
            }
            else
                steep = 0.0f;
            c2 = 2.0 * dy - dx;

            List<Point> pts = new List<Point>((int)Math.Ceiling(dx));
            // This is only true when both differences are zero, since dx now holds the larger one,
            // and the single point returned is pt1. With a nonzero span under 1 the loop below
            // runs zero times and the result is only pt2.
            if (dx == 0)
            {
                pts.Add(pt1);
                return pts;
            }
            // Runs floor(dx) times, so a fractional span leaves a last step shorter than one unit
            // before pt2 is appended.
            for (dx1 = 1.0; dx1 <= dx; dx1++)
            {
                pts.Add(new Point(x, y));
                if (c2 >= 0.0f)
                {
                    if (steep == 0)
                        y = y + sy;
                    else
                        x = x + sx;
                    c2 = c2 - (2.0f * dx);
                }

                if (steep == 0)
                    x = x + sx;
                else
                    y = y + sy;
                c2 = c2 + 2.0f * dy;
            }
            pts.Add(pt2);
            return pts;
        }

        public static List<Point> MilzkiLine(Point pt1, Point pt2)
        {
            // Steps one unit along the longer axis and a fractional slope along the other, adding
            // the current point before each step. pt2 itself is never added, so the list holds
            // ceil(longer span) points. Example (0,0) to (4,2): a slope of 0.5 gives (0,0),
            // (1,0.5), (2,1), (3,1.5).
            double x, y, dx, dy, sx, sy, dx1, dy1;
            double x1 = pt1.X, x2 = pt2.X, y1 = pt1.Y, y2 = pt2.Y;
            x = x1;
            y = y1;
            dx = Math.Abs(x2 - x1);
            dy = Math.Abs(y2 - y1);
            if (x2 > x1)
                sx = 1.0f;
            else
                sx = -1.0;
            if (y2 > y1)
                sy = 1.0f;
            else
                sy = -1.0;

            List<Point> pts;

            // Equal spans take the second branch. For identical points dy is 0, the per-step x
            // increment is 0/0 and the loop runs no times, so the result is an empty list.
            if (dy < dx)
            {
                pts = new List<Point>((int)Math.Ceiling(dx));
                dy1 = (y2 - y1) / dx;
                for (dx1 = 0; dx1 < dx; dx1++)
                {
                    pts.Add(new Point(x, y));
                    x += sx;
                    y += dy1;
                }
            }
            else
            {
                pts = new List<Point>((int)Math.Ceiling(dy));
                dx1 = (x2 - x1) / dy;
                for (dy1 = 0; dy1 < dy; dy1++)
                {
                    pts.Add(new Point(x, y));
                    y += sy;
                    x += dx1;
                }
            }


            return pts;
        }

        public static double CalcDist(Point pt1, Point pt2)
        {
            return Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
        }


        /// <summary>
        /// Fills every pixel with color in B, G, R, A byte order. Rows are taken as tightly packed
        /// at 4*width bytes, so the array must hold at least width*height*4 bytes.
        /// </summary>
        public static void Clear(byte[] bitmap, Color color, int width, int height)
        {
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;
            byte a = color.A;
            int Offset;
            int stride = 4 * width;
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    Offset = h * stride + w * 4;
                    bitmap[Offset] = b;
                    bitmap[Offset + 1] = g;
                    bitmap[Offset + 2] = r;
                    bitmap[Offset + 3] = a;
                }
            }
        }

        /// <summary>
        /// 使笔划平滑
        /// </summary>
        public static void SmoothFilter(ref List<Point> pts, ref List<int> pres)
        {
            // Replaces pts and pres (hence ref) with new lists. Interior points and pressures
            // become the mean of themselves and both neighbours, the first point is kept, and the
            // last is re-aimed along the direction of the previous segment. pres must be at least
            // as long as pts. Example (0,0), (3,0), (3,3): the middle becomes (2,1) and the last
            // becomes (6,0).
            Point ToAdd = new Point();
            int Count = pts.Count;
            // Fewer than three points leaves both lists untouched.
            if (Count < 3)
                return;
            int pr;
            List<Point> NewPoints = new List<Point>(Count);
            List<int> NewPres = new List<int>(Count);
            for (int i = 0; i < Count; i++)
            {
                if (i == 0 || i == Count - 1)
                {
                    NewPres.Add(pres[i]);
                    if (i == 0)
                    {
                        NewPoints.Add(pts[i]);
                    }
                    else
                    {
                        double dx = pts[i - 1].X - pts[i - 2].X;
                        double dy = pts[i - 1].Y - pts[i - 2].Y;
                        // When the previous segment has no length there is no direction. ToAdd
                        // still holds the average computed for index Count-2, so the last point
                        // becomes a copy of that smoothed point.
                        if (Math.Abs(dx) < 1e-4 && Math.Abs(dy) < 1e-4)
                            NewPoints.Add(ToAdd);
                        else
                        {
                            // The last point keeps its original distance d0 from pts[i-1] but is
                            // moved onto the line through pts[i-2] and pts[i-1].
                            double d0 = Math.Sqrt((pts[i - 1].X - pts[i].X) * (pts[i - 1].X - pts[i].X) + (pts[i - 1].Y - pts[i].Y) * (pts[i - 1].Y - pts[i].Y));
                            double d = Math.Sqrt(dx * dx + dy * dy);
                            double x = pts[i - 1].X + d0 / d * dx;
                            double y = pts[i - 1].Y + d0 / d * dy;
                            ToAdd.X = x;
                            ToAdd.Y = y;
                            NewPoints.Add(ToAdd);
                        }
                    }
                }
                else
                {
                    ToAdd.X = (pts[i - 1].X + pts[i].X + pts[i + 1].X) / 3;
                    ToAdd.Y = (pts[i - 1].Y + pts[i].Y + pts[i + 1].Y) / 3;
                    // Integer division truncates; for example, pressures 1, 2, 2 average to 1.
                    pr = (pres[i - 1] + pres[i] + pres[i + 1]) / 3;
                    NewPoints.Add(ToAdd);
                    NewPres.Add(pr);
                }
            }
            pts = NewPoints;
            pres = NewPres;
        }

        /// <summary>
        /// 使笔划平滑
        /// </summary>
        public static StylusPointCollection PointSmoothFilter(StylusPointCollection pts)
        {
            // Same point averaging as SmoothFilter, applied to stylus points. It returns a new
            // collection instead of replacing the input and leaves each pressure factor as it was.
            // When the previous segment has no length, it keeps the original last point.
            StylusPoint ToAdd = new StylusPoint();
            int Count = pts.Count;
            // Callers must handle null, which is returned for fewer than three points instead of
            // the input.
            if (Count < 3)
                return null;

            StylusPointCollection NewPoints = new StylusPointCollection();
            for (int i = 0; i < Count; i++)
            {
                if (i == 0 || i == Count - 1)
                {
                    if (i == 0)
                    {
                        NewPoints.Add(new StylusPoint(pts[i].X, pts[i].Y, pts[i].PressureFactor));
                    }
                    else
                    {
                        double dx = pts[i - 1].X - pts[i - 2].X;
                        double dy = pts[i - 1].Y - pts[i - 2].Y;
                        if (Math.Abs(dx) < 1e-4 && Math.Abs(dy) < 1e-4)
                            NewPoints.Add(new StylusPoint(pts[i].X, pts[i].Y, pts[i].PressureFactor));
                        else
                        {
                            double d0 = Math.Sqrt((pts[i - 1].X - pts[i].X) * (pts[i - 1].X - pts[i].X) + (pts[i - 1].Y - pts[i].Y) * (pts[i - 1].Y - pts[i].Y));
                            double d = Math.Sqrt(dx * dx + dy * dy);
                            double x = pts[i - 1].X + d0 / d * dx;
                            double y = pts[i - 1].Y + d0 / d * dy;
                            ToAdd.X = x;
                            ToAdd.Y = y;
                            ToAdd.PressureFactor = pts[i].PressureFactor;
                            NewPoints.Add(new StylusPoint(ToAdd.X, ToAdd.Y, ToAdd.PressureFactor));
                        }
                    }
                }
                else
                {
                    ToAdd.X = (pts[i - 1].X + pts[i].X + pts[i + 1].X) / 3;
                    ToAdd.Y = (pts[i - 1].Y + pts[i].Y + pts[i + 1].Y) / 3;
                    ToAdd.PressureFactor = pts[i].PressureFactor;
                    NewPoints.Add(new StylusPoint(ToAdd.X, ToAdd.Y, ToAdd.PressureFactor));
                }
            }

            return NewPoints;
        }

        /// <summary>
        /// 线性插值压力值
        /// </summary>
        public static int[] FitPressure(int startPres, int endPres, int count)
        {
            // Evenly spaced integer pressures from startPres to endPres inclusive, rounded with
            // Math.Round's default round-half-to-even. Example 0 to 10 over 5 values: 0, 2.5, 5,
            // 7.5 and 10 round to 0, 2, 5, 8, 10. A count of 1 gives just endPres and a count of 0
            // gives an empty array.
            int[] FitedPres = new int[count];
            if (count == 1)
                FitedPres[0] = endPres;
            else
            {
                int k = endPres - startPres;
                for (int i = 0; i < count; i++)
                {
                    FitedPres[i] = (int)Math.Round((double)k * i / (count - 1) + startPres);
                }
            }
            return FitedPres;
        }

        public static void BlendBitmaps(byte[] layer1, byte[] layer2, byte[] resBmp, int width, int height, int stride)
        {
            // Draws layer2 over layer1 per channel with integer arithmetic. alpha1 is read from
            // layer2 and weights its colour; alpha2 is read from layer1 and only feeds the result
            // alpha. Example: top alpha 128 with top blue 255 over bottom blue 0 gives 128*255/255
            // = 128. All three buffers share the given stride, which allows padded rows.
            uint alpha1, alpha2;
            int Offset;
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    Offset = h * stride + w * 4;
                    alpha1 = layer2[Offset + 3];
                    alpha2 = layer1[Offset + 3];
                    resBmp[Offset] = (byte)((alpha1 * layer2[Offset] + (255 - alpha1) * layer1[Offset]) / 255);
                    resBmp[Offset + 1] = (byte)((alpha1 * layer2[Offset + 1] + (255 - alpha1) * layer1[Offset + 1]) / 255);
                    resBmp[Offset + 2] = (byte)((alpha1 * layer2[Offset + 2] + (255 - alpha1) * layer1[Offset + 2]) / 255);
                    // Coverage of the union: the bottom alpha plus the top alpha scaled by what
                    // the bottom leaves uncovered, truncated. A bottom alpha of 255 stays 255.
                    resBmp[Offset + 3] = (byte)(alpha2 + (255 - alpha2) * alpha1 / 255);
                }
            }
        }

        /// <summary>
        /// 获取圆锥模糊核
        /// </summary>
        /// <param name="radius"></param>
        /// <returns></returns>
        private static BlurField GetConicBlurField(float radius)
        {
            // Builds a (2r+1)-square kernel, r being radius truncated. Each cell weighs (radius -
            // distance from centre)/radius, cells at or beyond radius weigh 0, and all weights are
            // scaled to sum to 1. Example radius 2: centre 1, the four edge neighbours 0.5, the
            // four diagonals about 0.293 and the rest 0. The sum is about 4.17, so the centre ends
            // near 0.24.
            int r = (int)radius;
            float[,] field = new float[2 * r + 1, 2 * r + 1];
            int center = r;
            int y1 = r;
            float sum = 0;
            for (int y = 0; y < field.GetLength(0); y++)
            {
                for (int x = 0; x < field.GetLength(1); x++)
                {
                    float dist = (float)Math.Sqrt((x - center) * (x - center) + (y - y1) * (y - y1));
                    float f = (radius - dist) / radius;
                    if (f > 0)
                    {
                        sum += f;
                    }
                }
            }
            // The first pass only totals the weights so that the second pass can normalise them.
            // The centre weighs 1 for any positive radius, so sum is then positive.
            float multiple = 1 / sum;
            for (int y = 0; y < field.GetLength(0); y++)
            {
                for (int x = 0; x < field.GetLength(1); x++)
                {
                    float dist = (float)Math.Sqrt((x - center) * (x - center) + (y - y1) * (y - y1));
                    float f = (radius - dist) / radius;
                    if (f > 0)
                    {
                        field[y, x] = f * multiple;
                    }
                    else
                    {
                        field[y, x] = 0;
                    }
                }
            }
            BlurField bf = new BlurField()
            {
                Centre = new Point(center, y1),
                Field = field,
                Size = new Size(field.GetLength(1), field.GetLength(0)),
            };

            return bf;
        }

        /// <summary>
        /// 均值滤波
        /// </summary>
        public static void Blur(WriteableBitmap image, float radius)
        {
            // A radius of 1 or less leaves the image untouched. Otherwise each pixel's B, G and R
            // become the kernel-weighted sum of its neighbourhood, read from a copy so that
            // blurred pixels never feed later ones, and alpha is copied. Cost grows with
            // width*height*(2r+1)^2.
            if (radius > 1)
            {
                // Copies the whole back buffer using its stride, so row padding lines up with the
                // offsets below; the result goes back through WritePixels at the end.
                byte[] src = new byte[image.BackBufferStride * image.PixelHeight];
                image.CopyPixels(src, image.BackBufferStride, 0);
                int stride = image.BackBufferStride;
                BlurField bf = GetConicBlurField(radius);
                float[,] field = bf.Field;
                int fieldHeight = field.GetLength(0);
                int fieldWidth = field.GetLength(1);
                int height = (int)bf.Size.Height;
                int width = (int)bf.Size.Width;
                int centreX = (int)bf.Centre.X;
                int centreY = (int)bf.Centre.Y;
                byte[] dst = new byte[src.Length];
                int src_y, src_x;
                int offset, src_offset;
                float f, sum_b, sum_g, sum_r;
                int imageHeight = image.PixelHeight;
                int imageWidth = image.PixelWidth;
                for (int y = 0; y < imageHeight; y++)
                {
                    offset = y * stride;
                    for (int x = 0; x < imageWidth; x++)
                    {
                        sum_r = sum_g = sum_b = 0;
                        for (int blur_y = 0; blur_y < fieldHeight; blur_y++)
                        {
                            for (int blur_x = 0; blur_x < fieldWidth; blur_x++)
                            {
                                // The kernel is indexed mirrored around its centre; it is
                                // symmetric, so the same weights are read as with direct indexing.
                                src_x = x + centreX - blur_x;
                                src_y = y + centreY - blur_y;
                                f = field[blur_y, blur_x];

                                if (src_x >= 0 && src_x < imageWidth && src_y >= 0 && src_y < imageHeight)
                                {
                                    src_offset = src_y * stride + src_x * 4;
                                    sum_r += f * src[src_offset + 2];
                                    sum_g += f * src[src_offset + 1];
                                    sum_b += f * src[src_offset];
                                }
                                else
                                {
                                    // A kernel cell that falls outside the image uses the
                                    // destination pixel's own colour (offset, not src_offset), so
                                    // edge pixels weigh toward themselves instead of darkening.
                                    sum_r += f * src[offset + 2];
                                    sum_g += f * src[offset + 1];
                                    sum_b += f * src[offset];
                                }
                            }
                        }
                        dst[offset + 3] = src[offset + 3];
                        // Sums are clamped to 255 and then truncated by the byte cast.
                        dst[offset + 2] = (byte)(sum_r <= 255 ? sum_r : 255);
                        dst[offset + 1] = (byte)(sum_g <= 255 ? sum_g : 255);
                        dst[offset] = (byte)(sum_b <= 255 ? sum_b : 255);
                        offset += 4;
                    }
                }
                image.WritePixels(
                    new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight),
                    dst, image.BackBufferStride, 0);
            }
        }

        /// <summary>
        /// 正态分布
        /// </summary>
        public static void InitNDTable()
        {
            // Runs once; later calls return at once. It fills NDTabLen samples with the Box–Muller
            // sine form: sqrt(-2 ln v1)*sin(2πv2) is standard normal for uniform v1 and v2.
            if (NDTable != null)
                return;
            NDTable = new List<double>();
            double v1, v2, ret;
            for (int i = 0; i < NDTabLen; i++)
            {
                v1 = rand.NextDouble();
                v2 = rand.NextDouble();
                // NextDouble can return 0, whose logarithm is infinite, so that case yields 0.
                if (v1 > 0)
                    ret = Math.Sqrt(-2 * Math.Log(v1)) * Math.Sin((2 * Math.PI) * v2);
                else
                    ret = 0;
                NDTable.Add(ret);
            }
        }

        public static double NormalRandMT(double u, double d)
        {
            // Picks a random stored standard normal sample and scales it to mean u and standard
            // deviation d.
            double x = NDTable[mt.Next(0, NDTabLen)];
            return (x * d + u);
        }

        public static double Normal_rand(double u, double d)
        {
            // A non-positive deviation returns the mean itself without drawing a number.
            if (d <= 0)
                return u;

            double v1, v2;
            double x, y;
            v1 = rand.NextDouble();
            v2 = rand.NextDouble();
            if (v1 > 0)
                y = Math.Sqrt(-2 * Math.Log(v1)) * Math.Sin((2 * Math.PI) * v2);
            else
                y = 0;
            x = u + d * y;

            return x;
        }

        public static double Normal_rand(double u, double d, int nnum_i)
        {
            if (d <= 0)
                return u;

            int max_i = nnum_i;
            double dSum = 0;
            for (int i = 0; i < max_i; i++)
                dSum += rand.NextDouble();
            // Central limit approximation: the sum of n uniforms has mean n/2 and variance n/12,
            // so the standardised sum is roughly standard normal and never exceeds sqrt(3n) in
            // magnitude. With n = 12 the divisor is 1 and results stay within u ± 6d. An nnum_i of
            // 0 gives 0/0 and a NaN result.
            return (u + d * (dSum - max_i / 2.0) / Math.Sqrt(max_i / 12.0));
        }

        /// <summary>
        /// 初始化高斯函数表
        /// </summary>
        public static void InitNormalTable()
        {
            int Length = GAUSS_TABLE_LENGTH;
            // Arrays are allocated once and reused; every call recomputes their contents.
            if (Gauss_F == null || Gauss_f == null)
            {
                Gauss_F = new double[GAUSS_TABLE_LENGTH];
                Gauss_f = new double[GAUSS_TABLE_LENGTH];
            }

            int j;
            double x;
            double h;

            x = -3;
            // Each table step spans 6/Length (0.0234375 for 256 entries) and h is half of it. f1
            // is the density at the step midpoint, and Simpson's rule (f_left + 4 f_mid + f_right)
            // * h / 3 adds the area of that step.
            h = (6.0 / Length) / 2;
            double f1;
            // k is 1/sqrt(2π), the constant factor of the standard normal density.
            double k = (1 / Math.Sqrt(6.2831854));
            Gauss_F[0] = 0;
            Gauss_f[0] = Math.Exp(-x * x / 2) * k;
            for (j = 1; j < Length; j++)
            {
                x = x + h;
                f1 = Math.Exp(-x * x / 2) * k;
                x = x + h;
                Gauss_f[j] = Math.Exp(-x * x / 2) * k;
                // Gauss_F[0] is 0, so Gauss_F[j] is the probability between -3 and -3 +
                // j*6/Length. The last entry stops one step short of 3, so it stays below 1.
                Gauss_F[j] = Gauss_F[j - 1] + (Gauss_f[j - 1] + 4 * f1 + Gauss_f[j]) * h / 3;
            }

        }

        /// <summary>
        /// 正态分布模拟输入，使用了蒙特卡洛方法
        /// </summary>
        public static double NormalRNG(double e, double d)
        {
            double x;
            double y = 0;
            double z;
            double h;
            // InitNormalTable must have run first; otherwise this throws.
            if (Gauss_F == null)
                throw new Exception("尚未初始化高斯函数表!");
            int Length = Gauss_F.Length;

            h = 6.0 / Length;
            z = rand.NextDouble();
            // A uniform of exactly 0 returns 0 directly, not the mean e.
            if (z == 0)
                return 0;
            for (int i = 0; i < Length; i++)
            {
                // Gauss_F[0] is 0 and z is positive here, so the first match has i of at least 1
                // and Gauss_F[i - 1] is in range. If z exceeds the last entry, no bracket is
                // found, y stays 0 and the result is the mean e.
                if (z <= Gauss_F[i])
                {

                    // The fraction of the way z lies between the two bracketing cumulative values
                    // picks a point within one step of width h.
                    y = -3 + h * i + (z - Gauss_F[i - 1]) / (Gauss_F[i] - Gauss_F[i - 1]) * h;
                    break;
                }
            }
            x = y * d + e;
            return x;
        }

        /// <summary>
        /// Loops over PixelWidth and PixelHeight, so the whole buffer is filled at any DPI. Each
        /// pixel is written as one packed int, which lands in memory as B, G, R, A.
        /// </summary>
        public static void Clear(ref WriteableBitmap bitmap,Color color)
        {
            int wid = bitmap.PixelWidth;
            int hei = bitmap.PixelHeight;
            unsafe
            {
                // Lock keeps the back buffer pointer usable for writing until the Unlock below.
                bitmap.Lock();
            }
            int Offset;
            int iColor;
            unsafe
            {
                // Alpha values of 128 or more set the sign bit of iColor, which does not change
                // the stored bit pattern.
                iColor = (color.A << 24);
                iColor |= (color.R << 16);
                iColor |= (color.G << 8);
                iColor |= (color.B << 0);
            }
            for (int h = 0; h < hei; h++)
            {
                for (int w = 0; w < wid; w++)
                {
                    unsafe
                    {
                        Offset = h * bitmap.BackBufferStride + w * 4;

                        IntPtr pBackBuffer = bitmap.BackBuffer;
                        pBackBuffer += Offset;
                        *((int*)pBackBuffer) = iColor;
                    }
                }
            }

            unsafe
            {
                bitmap.Unlock();
            }
        }

        public static void BlendBitmaps(byte[] botLayer, byte[] topLayer, byte[] resBmp, int width, int height)
        {
            // Over-compositing with unpremultiplied colour: result alpha is sa + da - sa*da, the
            // top colour weighs da/result and the bottom takes the rest. Example with both alphas
            // 0.5: the result is 0.75, stored as 191 after truncation, with colour weights of 2/3
            // top and 1/3 bottom. Rows are taken as tightly packed at 4*width bytes.
            int Offset;
            int stride = 4 * width;
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    Offset = h * stride + w * 4;
                    double s_a = botLayer[Offset + 3] / 255.0;
                    double d_a = topLayer[Offset + 3] / 255.0;
                    double res = s_a + d_a - s_a * d_a;
                    double multi_d = d_a / res;
                    double multi_s = 1 - multi_d;
                    resBmp[Offset + 3] = (byte)(res * 255);
                    resBmp[Offset] = (byte)(multi_d * topLayer[Offset] + multi_s * botLayer[Offset]);
                    resBmp[Offset + 1] = (byte)(multi_d * topLayer[Offset + 1] + multi_s * botLayer[Offset + 1]);
                    resBmp[Offset + 2] = (byte)(multi_d * topLayer[Offset + 2] + multi_s * botLayer[Offset + 2]);
                }
            }
        }

        public static HsvColor ConvertRgbToHsv(int r, int b, int g)
        {
            // The parameters arrive in r, b, g order, each from 0 to 255. V is the largest channel
            // scaled to 0 to 1, S is the spread divided by that largest, and H comes from the
            // sector of the largest channel plus the other two's difference over the spread.
            // Example r 0, g 255, b 0: green is largest, H = 60*(2 + 0) = 120, S is 1 and V is 1.
            double delta, min, h = 0, s, v = 0;

            min = Math.Min(Math.Min(r, g), b);
            v = Math.Max(Math.Max(r, g), b);
            delta = v - min;
            if (v == 0)
                s = 0;
            else
                s = delta / v;

            // Gray, including black, has no hue, so H is left at 0.
            if (s == 0)
                h = 0;
            else
            {

                if (r == v)
                {
                    h = (g - b) / delta;
                }
                else if (g == v)
                {
                    h = 2 + (b - r) / delta;
                }
                else if (b == v)
                {
                    h = 4 + (r - g) / delta;
                }

                h *= 60;
                // The red sector gives -1 to 0 when blue exceeds green, so the hue wraps to
                // between 300 and 360 degrees.
                if (h < 0)
                    h += 360;
            }

            return new HsvColor { H = h, S = s, V = v / 255 };
        }

        public static Color ConvertHsvToRgb(double h, double s, double v)
        {
            // Expects H in degrees and S and V from 0 to 1, and H = 360 is treated as 0. The
            // integer part of H/60 picks one of six sectors, with 5 and above taking the default
            // case, and the fraction f sets the rising or falling channel. Example H 90, S 1, V 1:
            // sector 1 with f 0.5 gives red 0.5, green 1 and blue 0, stored as 127, 255, 0. Alpha
            // is always 255.
            double r = 0, g = 0, b = 0;

            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                if (h == 360)
                    h = 0;
                else
                    h /= 60;
                int i = (int)Math.Truncate(h);
                double f = h - i;

                double low = v * (1 - s);
                double falling = v * (1 - (s * f));
                double rising = v * (1 - (s * (1 - f)));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = rising;
                        b = low;
                        break;
                    case 1:
                        r = falling;
                        g = v;
                        b = low;
                        break;
                    case 2:
                        r = low;
                        g = v;
                        b = rising;
                        break;
                    case 3:
                        r = low;
                        g = falling;
                        b = v;
                        break;
                    case 4:
                        r = rising;
                        g = low;
                        b = v;
                        break;
                    default:
                        r = v;
                        g = low;
                        b = falling;
                        break;
                }
            }

            return Color.FromArgb(255, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        public static void ConvertToOneColor(ref WriteableBitmap bitmap, Color color, double lumiScale)
        {
            // A fully transparent colour leaves the bitmap unchanged. Otherwise each pixel's first
            // three bytes are averaged and scaled by lumiScale/255 into a brightness factor, and
            // the tint colour times that factor replaces them, clamped at 255; alpha is kept. With
            // lumiScale 1, white becomes exactly the tint colour and black stays black, while a
            // lumiScale above 1 brightens until channels clamp.
            if (color.A == 0)
                return;
            int Offset;
            double gray;
            byte cr = color.R, cg = color.G, cb = color.B;
            unsafe
            {
                bitmap.Lock();
            }
            unsafe
            {
                IntPtr pBackBuffer;
                byte* pPixel;
                uint br, bg, bb;
                for (int h = 0; h < bitmap.PixelHeight; h++)
                {
                    for (int w = 0; w < bitmap.PixelWidth; w++)
                    {
                        pBackBuffer = bitmap.BackBuffer;
                        Offset = h * bitmap.BackBufferStride + w * 4;
                        pPixel = (byte*)(pBackBuffer + Offset);
                        br = *pPixel;
                        bg = *(pPixel + 1);
                        bb = *(pPixel + 2);
                        gray = (br + bg + bb) * lumiScale / 3 / 255;
                        *pPixel = (byte)Math.Min(cb * gray, 255);
                        *(pPixel + 1) = (byte)Math.Min(cg * gray, 255);
                        *(pPixel + 2) = (byte)Math.Min(cr * gray, 255);
                    }
                }
            }

            unsafe
            {
                bitmap.Unlock();
            }
        }

        public static Int32Rect RegularInputRect(Int32Rect rect)
        {
            // A negative X or Y is clamped to 0 without shrinking the size, so the rect shifts
            // instead of cropping. Width and height are then cut so the rect ends at
            // PainterCanvas.currWidth and currHeight. Example: X -5 with Width 20 on a wide canvas
            // gives X 0 and Width 20. A rect starting past the canvas edge gets a negative width
            // or height.
            int x;
            if (rect.X < 0) x = 0; else x = rect.X;
            int y;
            if (rect.Y < 0) y = 0; else y = rect.Y;
            int w;
            if (x + rect.Width > PainterCanvas.currWidth)
                w = PainterCanvas.currWidth - x;
            else
                w = rect.Width;
            int h;
            if (y + rect.Height > PainterCanvas.currHeight)
                h = PainterCanvas.currHeight - y;
            else
                h = rect.Height;

            return new Int32Rect(x, y, w, h);
        }

        /// <summary>
        /// copy pixel data within the given rect
        /// </summary>
        public static void CopyPixelData(byte[] dst, byte[] src, int Stride, Int32Rect rect)
        {
            // Any negative coordinate or size returns without copying, so only the canvas-size
            // clamp of RegularInputRect has an effect here. Both buffers are read and written at
            // the same offsets with one Stride, so they must share a layout. A clamped negative
            // width or height makes the loops run no times.
            if (rect.X < 0 || rect.Y < 0 || rect.Width < 0 || rect.Height < 0)
                return;
            rect = RegularInputRect(rect);
            int Offset;
            for (int i = rect.Y; i < rect.Y + rect.Height; i++)
            {
                for (int j = rect.X; j < rect.X + rect.Width; j++)
                {
                    Offset = i * Stride + j * 4;
                    dst[Offset] = src[Offset];
                    dst[Offset + 1] = src[Offset + 1];
                    dst[Offset + 2] = src[Offset + 2];
                    dst[Offset + 3] = src[Offset + 3];
                }
            }
        }

        /// <summary>
        /// Stucki抖动算法
        /// </summary>
        public static WriteableBitmap Stucki(WriteableBitmap bitmap, Color color, double lumiTh, double sharpeness)
        {
            // A fully transparent colour returns the input itself, frozen, so the caller can no
            // longer write to it.
            if (color.A == 0)
            {
                bitmap.Freeze();
                return bitmap;
            }

            int h = bitmap.PixelHeight;
            int w = bitmap.PixelWidth;
            double gray, e;
            int Stride = bitmap.BackBufferStride;
            int Offset;
            IntPtr pBackBuffer;
            byte r_m, g_m, b_m, r_w, g_w, b_w;
            // White as the colour inverts the output, so dark pixels become white and light pixels
            // black. Any other colour draws dark pixels in that colour on white.
            if (color.R == 255 && color.G == 255 && color.B == 255)
            {
                r_m = g_m = b_m = 255;
                r_w = g_w = b_w = 0;
            }
            else
            {
                r_w = g_w = b_w = 255;
                r_m = color.R;
                g_m = color.G;
                b_m = color.B;
            }

            //临时图像变量
            unsafe
            {
                // The shared buffer is created at 96 DPI with the input's format, and the input's
                // Stride is reused to address it.
                if (bufBitmap == null ||
                    bufBitmap.PixelHeight != bitmap.PixelHeight ||
                    bufBitmap.PixelWidth != bitmap.PixelWidth)
                {
                    bufBitmap = new WriteableBitmap(
                        bitmap.PixelWidth, bitmap.PixelHeight, 96, 96,
                        bitmap.Format, null);
                    bufGray = new double[bitmap.PixelHeight, bitmap.PixelWidth];
                }
            }

            unsafe
            {
                byte* pPixel;
                for (int i = 0; i < bitmap.PixelHeight; i++)
                {
                    for (int j = 0; j < bitmap.PixelWidth; j++)
                    {
                        pBackBuffer = bitmap.BackBuffer;
                        Offset = i * Stride + j * 4;
                        pPixel = (byte*)(pBackBuffer + Offset);
                        // Gray is the integer mean of the first three bytes, truncated before it
                        // is stored as a double.
                        bufGray[i, j] = ((*pPixel) + (*(pPixel + 1)) + (*(pPixel + 2))) / 3;
                    }
                }
            }

            unsafe
            {
                bufBitmap.Lock();
            }

            unsafe
            {
                byte* pPixel;
                for (int i = 0; i < bitmap.PixelHeight; i++)
                {
                    for (int j = 0; j < bitmap.PixelWidth; j++)
                    {
                        pBackBuffer = bufBitmap.BackBuffer;
                        Offset = i * Stride + j * 4;
                        pPixel = (byte*)(pBackBuffer + Offset);

                        gray = bufGray[i, j];
                        // Pixels brighter than lumiTh take the light colour and carry an error of
                        // gray - 255, which is negative; the others take the dark colour and carry
                        // gray. Output alpha is always 255. Example: with lumiTh 128 and
                        // sharpeness 42, a gray of 100 takes the dark colour and passes 100*8/42,
                        // about 19, to its right neighbour.
                        if (gray > lumiTh)
                        {
                            *pPixel = b_w;
                            *(pPixel + 1) = g_w;
                            *(pPixel + 2) = r_w;
                            *(pPixel + 3) = 255;
                            e = gray - 255;
                        }
                        else
                        {
                            *pPixel = b_m;
                            *(pPixel + 1) = g_m;
                            *(pPixel + 2) = r_m;
                            *(pPixel + 3) = 255;
                            e = gray;
                        }

                        // The Stucki weights sum to 42: 8 and 4 to the right, 2, 4, 8, 4, 2 on the
                        // next row and 1, 2, 4, 2, 1 on the row after. sharpeness divides them, so
                        // 42 spreads exactly the error and smaller values amplify it. The last two
                        // columns pass nothing rightward and the last two rows pass nothing
                        // downward.
                        if (j < w - 2)
                        {
                            bufGray[i, j + 1] += e * (8 / sharpeness);
                            bufGray[i, j + 2] += e * (4 / sharpeness);
                        }
                        if (i < h - 2)
                        {
                            bufGray[i + 1, j] += e * (8 / sharpeness);
                            bufGray[i + 2, j] += e * (4 / sharpeness);
                            if (j < w - 2)
                            {
                                bufGray[i + 1, j + 1] += e * (4 / sharpeness);
                                bufGray[i + 1, j + 2] += e * (2 / sharpeness);
                                bufGray[i + 2, j + 1] += e * (2 / sharpeness);
                                bufGray[i + 2, j + 2] += e * (1 / sharpeness);
                            }
                            if (j > 1)
                            {
                                bufGray[i + 1, j - 2] += e * (2 / sharpeness);
                                bufGray[i + 1, j - 1] += e * (4 / sharpeness);
                                bufGray[i + 2, j - 2] += e * (1 / sharpeness);
                                bufGray[i + 2, j - 1] += e * (2 / sharpeness);
                            }
                        }
                    }
                }
            }

            // The whole buffer is marked dirty so WPF redraws it; the returned bitmap is the
            // shared buffer that the next call overwrites.
            bufBitmap.AddDirtyRect(new Int32Rect(0, 0, bufBitmap.PixelWidth, bufBitmap.PixelHeight));
            unsafe
            {
                bufBitmap.Unlock();
            }
            return bufBitmap;
        }
    }
}
