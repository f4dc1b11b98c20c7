/*
 * Implements a paint-bucket tool over the current layer's Bgra32 byte buffer held in
 * PainterCanvas. A click inside the canvas stores the clicked pixel's colour as the seed, then
 * FillRect walks the 4-connected pixels within IsNear distance of it with an explicit stack,
 * recording the region and a one-pixel outer ring in a mark grid, paints both with the tool colour
 * and averages the ring. OnDown then shows the buffer on the canvas and preview images, stores an
 * undo entry for the touched rectangle and copies that rectangle into the back buffer. The seed
 * bytes and the mark array are fields shared by OnDown, FillRect, FillXY and IsNear, and only hold
 * meaning during one fill.
 */
using PaintTools;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace DiaryNameSpace
{
    public class FillingTool : Tool
    {
        public FillingTool(DtCanvas canvas, int layer, Color color)
        {
            this.canvas = canvas;
            this.layer = layer;
            this.color = color;
        }
        /// <summary>
        /// Built once per tool instance by the field initializer and put on the canvas by OnMove
        /// whenever the pointer is inside the image.
        /// </summary>
        Cursor bucketCursor = CursorFactory.GetPaintBucketToolCursor();

        /// <summary>
        /// 图块容差
        /// </summary>
        const int tolerance = 2;
        DtCanvas canvas;
        int layer;
        Color color;

        /// <summary>
        /// Seed colour in BGRA, captured by OnDown from the clicked pixel before FillRect runs;
        /// every IsNear call during the fill compares a neighbour against these four bytes.
        /// </summary>
        byte r, g, b, a;

        /// <summary>
        /// Visited grid, one int per pixel at index y*width + x, reallocated at the start of each
        /// fill; FillXY reads it to tell visited pixels (1) from untouched ones (0), so it must
        /// belong to the fill in progress.
        /// </summary>
        int[] mark = null;

        //八个方向的坐标偏移量
        int[] xOf = { -1, 0, 1,
                      -1, 0 ,1,
                      -1, 0, 1};

        /// <summary>
        /// Together with xOf, lists the 3x3 neighbourhood in row order: index k has offset (xOf[k],
        /// yOf[k]), so index 4 is the centre (0,0), 1 is (0,+1) and 7 is (0,-1).
        /// </summary>
        int[] yOf = { 1, 1, 1,
                      0, 0, 0,
                      -1, -1, -1};

        double[] W = { 0.9, 0.9, 0.9,
                       0.9, 1.8, 0.9,
                       0.9, 0.9, 0.9};

        /// <summary>
        /// Each k names a pair of neighbourhood indices (match1[k], match2[k]) for Filter2; for
        /// example k = 4 pairs index 1 with index 7, the cells at y+1 and y-1 in the same column.
        /// </summary>
        int[] match1 = { 0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4 };
        int[] match2 = { 5, 7, 8, 6, 7, 8, 3, 6, 7, 2, 5, 8, 0, 3, 6 };

        public override bool OnDown(Point pt)
        {
            // Only points with X and Y strictly between 0 and the canvas size start a fill, the
            // same range for which OnMove shows the bucket cursor.
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                int x = (int)pt.X;
                int y = (int)pt.Y;

                // The layer buffer is Bgra32 with width*4 bytes per row, so pixel (x, y) starts at
                // y*width*4 + x*4 and holds B, G, R, A in that order; e.g. (3, 2) on a 100-wide
                // canvas starts at byte 812.
                b = PainterCanvas.currLayerData[y * PainterCanvas.currWidth * 4 + x * 4];
                g = PainterCanvas.currLayerData[y * PainterCanvas.currWidth * 4 + x * 4 + 1];
                r = PainterCanvas.currLayerData[y * PainterCanvas.currWidth * 4 + x * 4 + 2];
                a = PainterCanvas.currLayerData[y * PainterCanvas.currWidth * 4 + x * 4 + 3];

                // Paints currLayerData in place and returns the padded bounds of what changed,
                // which limit the undo entry and the back-buffer copy below.
                Rect rect = FillRect(x, y);

                // A new bitmap is filled from the whole updated buffer and frozen, which makes it
                // unmodifiable; that one bitmap then becomes the source of both the canvas image
                // and the preview.
                WriteableBitmap wb = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
                wb.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
                wb.Freeze();
                PainterCanvas.currImageCtrl.Source = wb;
                PainterCanvas.currPreviewImage.Source = wb;
                // Runs before the copy below, while the back buffer still holds the pixels as they
                // were before the fill and the layer holds them after, so the history call
                // receives both sides of the change for the dirty rectangle.
                GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), layer);
                // Brings the back buffer level with the layer inside the same rectangle, so the
                // next edit starts from the filled state.
                GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride,
                    new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));

                GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex, -1);
                
                
            }
            return base.OnDown(pt);
        }
        /// <summary>
        /// Variant that writes into Dest instead of currLayerData: it marks each neighbour as
        /// visited when it is tested, whether or not it matches, so a tested pixel is not tested
        /// again; after the walk only pixels whose FillMark is 1 get the fill colour and every
        /// other pixel of Dest is set to zero in all four channels, and no smoothing pass runs.
        /// </summary>
        private Rect FillRect(int beginX, int beginY, byte[] Dest)
        {
            mark = new int[PainterCanvas.currWidth * PainterCanvas.currHeight];

            int[] FillMark = new int[PainterCanvas.currWidth * PainterCanvas.currHeight];
            Stack<Point> stack = new Stack<Point>();
            stack.Push(new Point(beginX, beginY));
            double left = 10000;
            double top = 10000;
            double right = 0;
            double bottom = 0;
            while (stack.Count != 0)
            {
                Point pt = stack.Pop();
                left = Math.Min(left, pt.X);
                top = Math.Min(top, pt.Y);
                right = Math.Max(right, pt.X);
                bottom = Math.Max(bottom, pt.Y);

                if (pt.X - 1 > 0 && mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X - 1] == 0)
                {
                    mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X - 1] = 1;
                    if (IsNear(Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4], Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 1]
                    , Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 2], Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 3]
                    , b, g, r, a))
                    {
                        stack.Push(new Point(pt.X - 1, pt.Y));
                    }
                }
                if (pt.X + 1 < PainterCanvas.currWidth && mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X + 1] == 0)
                {
                    mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X + 1] = 1;
                    if (IsNear(Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4], Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 1]
                    , Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 2], Dest[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 3]
                    , b, g, r, a))
                    {
                        stack.Push(new Point(pt.X + 1, pt.Y));
                    }
                }
                if (pt.Y - 1 > 0 && mark[((int)pt.Y - 1) * PainterCanvas.currWidth + (int)pt.X] == 0)
                {
                    mark[((int)pt.Y - 1) * PainterCanvas.currWidth + (int)pt.X] = 1;
                    if (IsNear(Dest[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4], Dest[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 1]
                    , Dest[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 2], Dest[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 3]
                    , b, g, r, a))
                    {
                        stack.Push(new Point(pt.X, pt.Y - 1));
                    }
                }
                if (pt.Y + 1 < PainterCanvas.currHeight && mark[((int)pt.Y + 1) * PainterCanvas.currWidth + (int)pt.X] == 0)
                {
                    mark[((int)pt.Y + 1) * PainterCanvas.currWidth + (int)pt.X] = 1;
                    if (IsNear(Dest[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4], Dest[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 1]
                    , Dest[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 2], Dest[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 3]
                    , b, g, r, a))
                    {
                        stack.Push(new Point(pt.X, pt.Y + 1));
                    }
                }
                FillXY((int)pt.X, (int)pt.Y, FillMark);
            }
            for (int i = 0; i < PainterCanvas.currWidth; i++)
            {
                for (int j = 0; j < PainterCanvas.currHeight; j++)
                {
                    if (FillMark[j * PainterCanvas.currWidth + i] == 1)
                    {
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4] = color.B;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 1] = color.G;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 2] = color.R;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 3] = color.A;
                    }
                    else
                    {
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4] = 0;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 1] = 0;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 2] = 0;
                        Dest[j * PainterCanvas.currWidth * 4 + i * 4 + 3] = 0;
                    }
                }
            }
            Dest[beginY * PainterCanvas.currWidth * 4 + beginX * 4] = color.B;
            Dest[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 1] = color.G;
            Dest[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 2] = color.R;
            Dest[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 3] = color.A;

            return new Rect(left - 2 > 0 ? left - 2 : 0, top - 2 > 0 ? top - 2 : 0,
                right - left + 4 < PainterCanvas.currWidth ? right - left + 4 : PainterCanvas.currWidth, bottom - top + 4 < PainterCanvas.currHeight ? bottom - top + 4 : PainterCanvas.currHeight);
        }
        /// <summary>
        /// Depth-first walk from the seed over 4-connected pixels of currLayerData that IsNear the
        /// seed colour. A pixel is marked visited when it is popped, not when pushed, so it can be
        /// pushed more than once before its first pop; a later pop repeats the bounds update and
        /// FillXY with the same outcome. FillMark ends as 2 for region pixels and 1 for unvisited
        /// pixels 8-adjacent to the region.
        /// </summary>
        private Rect FillRect(int beginX, int beginY)
        {
            mark = new int[PainterCanvas.currWidth * PainterCanvas.currHeight];

            int[] FillMark = new int[PainterCanvas.currWidth * PainterCanvas.currHeight];
            Stack<Point> stack = new Stack<Point>();
            stack.Push(new Point(beginX, beginY));
            // These start values let the first popped point, the seed, set all four bounds.
            double left = 10000;
            double top = 10000;
            double right = 0;
            double bottom = 0;
            while (stack.Count != 0)
            {
                Point pt = stack.Pop();

                left = Math.Min(left, pt.X);
                top = Math.Min(top, pt.Y);
                right = Math.Max(right, pt.X);
                bottom = Math.Max(bottom, pt.Y);

                // Marked before the neighbour tests of later pops, so no neighbour pushes this
                // pixel again once it has been processed.
                mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X] = 1;
                FillXY((int)pt.X, (int)pt.Y, FillMark);
                // With ">= 0", column 0 and row 0 join the region like any other pixel.
                if (pt.X - 1 >= 0 && mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X - 1] == 0 && IsNear(PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4], PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 1]
                    , PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 2], PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X - 1) * 4 + 3]
                    , b, g, r, a))
                {
                        stack.Push(new Point(pt.X - 1, pt.Y));
                }
                if (pt.X + 1 < PainterCanvas.currWidth && mark[(int)pt.Y * PainterCanvas.currWidth + (int)pt.X + 1] == 0 && IsNear(PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4], PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 1]
                    , PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 2], PainterCanvas.currLayerData[(int)pt.Y * PainterCanvas.currWidth * 4 + ((int)pt.X + 1) * 4 + 3]
                    , b, g, r, a))
                {
                    stack.Push(new Point(pt.X + 1, pt.Y));
                }
                if (pt.Y - 1 >= 0 && mark[((int)pt.Y - 1) * PainterCanvas.currWidth + (int)pt.X] == 0 && IsNear(PainterCanvas.currLayerData[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4], PainterCanvas.currLayerData[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 1]
                    , PainterCanvas.currLayerData[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 2], PainterCanvas.currLayerData[((int)pt.Y - 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 3]
                    , b, g, r, a))
                {
                    stack.Push(new Point(pt.X, pt.Y - 1));
                }
                if (pt.Y + 1 < PainterCanvas.currHeight && mark[((int)pt.Y + 1) * PainterCanvas.currWidth + (int)pt.X] == 0 && IsNear(PainterCanvas.currLayerData[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4], PainterCanvas.currLayerData[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 1]
                    , PainterCanvas.currLayerData[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 2], PainterCanvas.currLayerData[((int)pt.Y + 1) * PainterCanvas.currWidth * 4 + ((int)pt.X) * 4 + 3]
                    , b, g, r, a))
                {
                    stack.Push(new Point(pt.X, pt.Y + 1));
                }
               
            }
            
            // Paints both the region (2) and its outer ring (1), so the colour reaches one pixel
            // past the matching area.
            for (int i = 0; i < PainterCanvas.currWidth; i++)
            {
                for (int j = 0; j < PainterCanvas.currHeight; j++)
                {
                    if (FillMark[j * PainterCanvas.currWidth + i] > 0)
                    {
                        PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4] = color.B;
                        PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 1] = color.G;
                        PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 2] = color.R;
                        PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 3] = color.A;
                    }

                }
            }
            
            // Averages only ring pixels and skips the outermost rows and columns, so every 3x3
            // window read by SoomthEage lies inside the image. Because it writes in place while
            // scanning column by column, a window can include ring pixels already averaged earlier
            // in this pass.
            for (int i = 1; i < PainterCanvas.currWidth - 1; i++)
            {
                for (int j = 1; j < PainterCanvas.currHeight - 1; j++)
                {
                    if (FillMark[j * PainterCanvas.currWidth + i] == 1)
                    {
                        SoomthEage(i, j, PainterCanvas.currLayerData);
                    }
                }
            }
               
            
            PainterCanvas.currLayerData[beginY * PainterCanvas.currWidth * 4 + beginX * 4] = color.B;
            PainterCanvas.currLayerData[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 1] = color.G;
            PainterCanvas.currLayerData[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 2] = color.R;
            PainterCanvas.currLayerData[beginY * PainterCanvas.currWidth * 4 + beginX * 4 + 3] = color.A;

            // Pads the bounds by 2 on the left and top, clamped at 0, and the size by 4, capped at
            // the canvas size; e.g. a region spanning x 10..20 gives X 8 and width 14, covering
            // columns 8..21 and so the painted ring at 9 and 21.
            return new Rect(left - 2 > 0 ? left - 2 : 0, top - 2 > 0 ? top - 2 : 0,
                right - left + 4 < PainterCanvas.currWidth ? right - left + 4 : PainterCanvas.currWidth, bottom - top + 4 < PainterCanvas.currHeight ? bottom - top + 4 : PainterCanvas.currHeight);
        }
        /// <summary>
        /// Replaces pixel (i, j) of currLayerData with the truncated mean of its 3x3 window per
        /// channel; each sum is at most 9*255 = 2295, so the quotient always fits a byte. For
        /// example, six of the nine window pixels at 255 and three at 0 in one channel give 1530 /
        /// 9 = 170.
        /// </summary>
        private void SoomthEage(int i,int j, byte[] data)
        {
            int sumA = 0;
            int sumB = 0;
            int sumG = 0;
            int sumR = 0;

            for (int x = 0; x < 9; x++)
            {
                sumB += PainterCanvas.currLayerData[(j + yOf[x]) * PainterCanvas.currWidth * 4 + (i + xOf[x]) * 4];
                sumG += PainterCanvas.currLayerData[(j + yOf[x]) * PainterCanvas.currWidth * 4 + (i + xOf[x]) * 4 + 1];
                sumR += PainterCanvas.currLayerData[(j + yOf[x]) * PainterCanvas.currWidth * 4 + (i + xOf[x]) * 4 + 2];
                sumA += PainterCanvas.currLayerData[(j + yOf[x]) * PainterCanvas.currWidth * 4 + (i + xOf[x]) * 4 + 3];
            }

            PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4] = (byte)(sumB / 9);
            PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 1] = (byte)(sumG / 9);
            PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 2] = (byte)(sumR / 9);
            PainterCanvas.currLayerData[j * PainterCanvas.currWidth * 4 + i * 4 + 3] = (byte)(sumA / 9);
        }
        private bool IsEage(int X,int Y,int[] FillMark)
        {
            if (FillMark[Y * PainterCanvas.currWidth + X] == 0)
                return true;
            return true;
        }
        /// <summary>
        /// Sets (x, y) to 2 and each of its neighbours whose mark is still 0 to 1, checking edges
        /// so no index leaves the grid. A 1 therefore means the pixel touches the region but has
        /// not been visited; if it is visited later, its own call overwrites the 1 with 2.
        /// </summary>
        private void FillXY(int x, int y, int[] FillMark)
        {
            FillMark[y * PainterCanvas.currWidth + x] =2;
            
            if (y >0)
            {
                if (mark[(y - 1) * PainterCanvas.currWidth + x] == 0)
                {
                    FillMark[(y - 1) * PainterCanvas.currWidth + x] = 1;
                }
                if (x > 0)
                {
                    if (mark[(y - 1) * PainterCanvas.currWidth + x - 1] == 0)
                    {
                        FillMark[(y - 1) * PainterCanvas.currWidth + x - 1] = 1;
                    }
                    if (mark[(y) * PainterCanvas.currWidth + x - 1] == 0)
                    {
                        FillMark[(y) * PainterCanvas.currWidth + x - 1] = 1;
                    }
                }
                if (x < PainterCanvas.currWidth - 1)
                {
                    if (mark[(y - 1) * PainterCanvas.currWidth + x + 1] == 0)
                    {
                        FillMark[(y - 1) * PainterCanvas.currWidth + x + 1] = 1;
                    }
                    if (mark[(y) * PainterCanvas.currWidth + x + 1] == 0)
                    {
                        FillMark[(y) * PainterCanvas.currWidth + x + 1] = 1;
                    }
                }
            }
            if (y < PainterCanvas.currHeight - 1)
            {
                if (mark[(y + 1) * PainterCanvas.currWidth + x] == 0)
                {
                    FillMark[(y + 1) * PainterCanvas.currWidth + x] = 1;
                }
                if (x > 0)
                {
                    if (mark[(y + 1) * PainterCanvas.currWidth + x - 1] == 0)
                    {
                        FillMark[(y + 1) * PainterCanvas.currWidth + x - 1] = 1;
                    }
                    if (mark[(y) * PainterCanvas.currWidth + x - 1] == 0)
                    {
                        FillMark[(y) * PainterCanvas.currWidth + x - 1] = 1;
                    }
                }
                if (x < PainterCanvas.currWidth - 1)
                {
                    if (mark[(y + 1) * PainterCanvas.currWidth + x + 1] == 0)
                    {
                        FillMark[(y + 1) * PainterCanvas.currWidth + x + 1] = 1;
                    }
                    if (mark[(y) * PainterCanvas.currWidth + x + 1] == 0)
                    {
                        FillMark[(y) * PainterCanvas.currWidth + x + 1] = 1;
                    }
                }
            }
        }
        /// <summary>
        /// The Euclidean distance over B,G,R,A must be below tolerance*4 = 8. Differences of 5 in two
        /// channels give about 7.07 and match; 6 in two channels give about 8.49 and do not. The
        /// squared sum peaks at 4*255*255 = 260100, which fits an int.
        /// </summary>
        private bool IsNear(int b1, int g1, int r1, int a1, int b2, int g2, int r2, int a2)
        {
            double dis = Math.Sqrt((b1 - b2) * (b1 - b2) + (g1 - g2) * (g1 - g2) + (r1 - r2) * (r1 - r2) + (a1 - a2) * (a1 - a2));
            if (dis < tolerance*4)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only switches the cursor; the bounds test matches OnDown, so the bucket shows exactly
        /// where a click would fill.
        /// </summary>
        public override bool OnMove(Point pt)
        {
            
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Cursor = bucketCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }
            return base.OnMove(pt);
        }
        /// <summary>
        /// A fill completes in OnDown, so release adds nothing beyond the base tool.
        /// </summary>
        public override bool OnUp(Point pt)
        {
            return base.OnUp(pt);
        }

        /// <summary>
        /// FillRect reads this field when painting, so a new colour applies from the next click.
        /// </summary>
        public override void OnColorChanged(Color color)
        {
            this.color = color;
        }
        /// <summary>
        /// Within this class the layer number only goes into the undo record; the pixels filled are
        /// always those of PainterCanvas.currLayerData.
        /// </summary>
        public override void OnLayerChanged(int layer)
        {
            this.layer = layer;
        }

        /// <summary>
        /// Returns a copy of mark in which cells at least 2 from every edge are zeroed when
        /// IsSinglePoint reports them; for example a lone nonzero cell among zeros is removed.
        /// Cells nearer the edge keep their values from the first copy, and the input array is not
        /// changed.
        /// </summary>
        private int[] Filter(int[] mark, int width, int height)
        {
            int[] target = new int[width * height];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    target[i + width * j] = mark[i + width * j];
                }

            }

            for (int i = 2; i < width - 2; i++)
            {
                for (int j = 2; j < height - 2; j++)
                {
                    if (IsSinglePoint(mark, i, j))
                    {
                        //IsSinglePoint已判定1个单点，无须下面判定
                        target[i + width * j] = 0;
                    }
                    else
                    {
                        target[i + width * j] = mark[i + width * j];
                    }
                }
            }

            return target;
        }
        /// <summary>
        /// Fills gaps in place: a cell inside the one-cell border whose value is neither 1 nor 2
        /// becomes 1 as soon as any listed pair of its neighbours are both 1. Since it writes into
        /// the array it scans, a cell set to 1 can complete a pair for cells visited later in the
        /// same pass.
        /// </summary>
        private void Filter2(ref int[] mark, int width, int height)
        {
            for (int i = 1; i < width - 1; i++)
            {
                for (int j = 1; j < height - 1; j++)
                {
                    if (mark[i + width * j] != 1 && mark[i + width * j] != 2)
                    {
                        for (int k = 0; k < 15; k++)
                        {
                            if (mark[i + xOf[match1[k]] + width * (j + yOf[match1[k]])] == 1 && mark[i + xOf[match2[k]] + width * (j + yOf[match2[k]])] == 1)
                            {
                                mark[i + width * j] = 1;
                                break;
                            }


                        }
                    }
                }

            }
        }

        /// <summary>
        /// A zero cell is never reported. Otherwise it counts zero cells in the 4 by 4 window of
        /// columns i-2..i+1 and rows j-2..j+1 and returns true when more than 4 of those 16 are
        /// zero; a lone nonzero cell among zeros gives 15.
        /// </summary>
        private bool IsSinglePoint(int[] mark, int i, int j)
        {
            if (mark[i + PainterCanvas.currWidth * j] == 0)
            {
                return false;
            }

            int blackCount = 0;
            for (int m = i - 2; m < i + 2; m++)
            {
                for (int n = j - 2; n < j + 2; n++)
                {
                    if (mark[m + PainterCanvas.currWidth * n] == 0)
                    {
                        blackCount += 1;
                    }

                }

            }

            if (blackCount > 4)
            {
                return true;
            }

            return false;
        }
    }
}
