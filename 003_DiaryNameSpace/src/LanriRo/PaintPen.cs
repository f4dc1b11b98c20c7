/*
 * Abstract base for the pens: it holds width, pressure bounds and the concentration-scaled colour.
 * It builds per-pressure grids for sub-pixel ink templates of narrow widths and turns any square
 * ink matrix of packed ARGB values into a frozen Bgra32 bitmap. Subclasses generate the matrices
 * and decide which caches their GetInk methods fill.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanriRo
{
    /// <summary>
    /// 画笔基类
    /// </summary>
    public abstract class PaintPen
    {
        protected string penName;
        protected int penWidth;
        protected int minPresBound;
        protected int maxPresBound;
        protected int maxPressure;
        protected double concentration;
        protected Color penColor;
        protected List<uint[,]> inkList;
        protected List<WriteableBitmap> bmpList;
        protected List<uint[,]> inkBufList;
        /// <summary>
        /// For each pressure whose buffer width is under maxInkBufSize, a tempNum × tempNum grid of
        /// templates indexed by sub-pixel cell; widths never shrink as pressure rises, so
        /// qualifying pressures run from 0 upward and the list index equals the pressure.
        /// </summary>
        protected List<WriteableBitmap[,]> bmpBufTempList;
        protected List<uint[,][,]> inkBufTempList;
        protected BlendType blendType;

        /// <summary>
        /// smoothCoe scales the fading rim against the radius, adjThresh is the radius above which
        /// subclasses skip sub-pixel templates, and tempNum is the grid size per axis.
        /// </summary>
        protected double smoothCoe = 1d;
        protected double adjThresh = 5d;
        protected int maxInkBufSize = 15;
        protected int tempNum = 5;

        public abstract int GetLastPenWid();
        public abstract int GetLastConc();
        public abstract uint[,] GenInk(int pressure);
        public abstract uint[,] GenInk(int pressure, double x, double y);
        public abstract WriteableBitmap GenBmp(int pressure);
        public abstract List<uint[,]> GetInkList();
        public abstract List<WriteableBitmap> GetBmpList();
        public abstract uint[,] GetInk(int pressure);
        public abstract void GetInk(int pressure, double x, double y, out uint[,] inkMat, out WriteableBitmap inkBmp);
        public abstract WriteableBitmap GetBmp(int pressure);

        /// <summary>
        /// Width and concentration are stored only when given; GenBufList runs here, before any
        /// derived constructor body, so overrides of CalcBufWid see only the fields set above.
        /// </summary>
        public PaintPen(string penName, Color penColor, int? penWidth, double? concentration, int minPresBound, int maxPresBound, int maxPressure)
        {
            this.penName = penName;
            if (penWidth.HasValue)
            {
                this.penWidth = penWidth.Value;
            }
            if (concentration.HasValue)
            {
                this.concentration = concentration.Value;
                this.penColor = Color.FromArgb((byte)Math.Round(penColor.A * this.concentration), penColor.R, penColor.G, penColor.B);
            }
            this.minPresBound = minPresBound;
            this.maxPresBound = maxPresBound;
            this.maxPressure = maxPressure;
            PaintTools.GraphicUtils.InitNDTable();
            GenBufList();
        }

        /// <summary>
        /// 生成小笔宽时按亚像素偏移缓存的墨水模板列表
        /// </summary>
        protected virtual void GenBufList()
        {
            inkBufList = new List<uint[,]>();
            bmpBufTempList = new List<WriteableBitmap[,]>();
            inkBufTempList = new List<uint[,][,]>();
            for (int pressure = 0; pressure <= maxPressure; pressure++)
            {
                if (CalcBufWid(pressure) < maxInkBufSize)
                {
                    bmpBufTempList.Add(new WriteableBitmap[tempNum, tempNum]);
                    inkBufTempList.Add(new uint[tempNum, tempNum][,]);
                }
            }
        }

        protected virtual uint[,] GetInkBuf(int size)
        {
            if (size <= 0 || size > maxInkBufSize - 1 || size > inkBufList.Count - 1)
            {
                return null;
            }
            return inkBufList[size - 1];
        }

        /// <summary>
        /// Odd width for a pressure: a rounded width of 6 becomes 7, and 7 becomes 9.
        /// </summary>
        protected virtual int CalcBufWid(int pressure)
        {
            double ratio = (double)pressure / (double)maxPressure;
            int width = (int)Math.Round(penWidth * ratio);
            width += width % 2 == 0 ? 1 : 2;
            return width;
        }

        /// <summary>
        /// 将墨水矩阵转换为位图
        /// </summary>
        public unsafe WriteableBitmap GenBmp(uint[,] ink)
        {
            // The matrix is taken as square from its first dimension; an empty one yields a frozen
            // 1 × 1 bitmap with nothing written to it.
            int size = ink.GetLength(0);
            WriteableBitmap bmp;
            if (size == 0)
            {
                bmp = new WriteableBitmap(1, 1, 96d, 96d, PixelFormats.Bgra32, null);
                bmp.Freeze();
                return bmp;
            }
            bmp = new WriteableBitmap(size, size, 96d, 96d, PixelFormats.Bgra32, null);
            // Rows are addressed by BackBufferStride, which may exceed size × 4; each uint is
            // written whole, and on little-endian hardware its bytes fall in B, G, R, A order as
            // Bgra32 expects.
            int stride = bmp.BackBufferStride;
            bmp.Lock();
            byte* buffer = (byte*)bmp.BackBuffer;
            for (int row = 0; row < size; row++)
            {
                for (int col = 0; col < size; col++)
                {
                    *(uint*)(buffer + row * stride + col * 4) = ink[row, col];
                }
            }
            bmp.Unlock();
            // Freezing makes the bitmap read-only, so cached templates can be shared, including
            // across threads.
            bmp.Freeze();
            return bmp;
        }

        public virtual int GetActualPenWid(int pressure)
        {
            // Rounded width without the odd adjustment, e.g. penWidth 20 at pressure 30 of 100
            // gives 6.
            double ratio = (double)pressure / (double)maxPressure;
            int width = (int)Math.Round(penWidth * ratio);
            return width;
        }

        public string GetPenName()
        {
            return penName;
        }

        public BlendType GetBlendType()
        {
            return blendType;
        }
    }
}
