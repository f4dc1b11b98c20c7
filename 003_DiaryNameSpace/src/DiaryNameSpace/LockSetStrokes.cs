/*
 * Provides ink strokes that draw selection feedback and one that turns a drawn outline into a
 * pixel mask. SelectImageStroke draws a copied bitmap inside a dashed rectangle spanned by its
 * first and last Bezier points, and LockSetStrokeOnTop outlines its own geometry. LockSetStroke
 * keeps its own points and a parallel list of per-point segment points. IsClosedCurve finds where
 * the end point comes back near an earlier segment, and DrawCore uses that index to draw only the
 * looped part. getMark bins segment points into a coarse grid, picks an enclosed empty cell as
 * seed, flood-fills pixels from it with stroke pixels as walls, then clears sparse pixels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Ink;

namespace DiaryNameSpace
{
    public class MagicStruct
    {
        public string name;
        public string face;
        public string tooltip;
    }

    /// <summary>
    /// Stroke whose rendering ignores its drawing attributes and always paints an orange
    /// dash-dot-dot rectangle, filled with the shared RetangleTool.copyBitmap when one exists.
    /// </summary>
    public class SelectImageStroke : Stroke
    {
        public SelectImageStroke(StylusPointCollection points, DrawingAttributes da)
            : base(points, da)
        {
          
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            Pen p = new Pen(Brushes.Orange, 3);
            p.DashStyle = DashStyles.DashDotDot;
            // The first and last Bezier points act as opposite corners, so the stroke needs at
            // least one point; for a=(10,20), b=(50,80) the other corners are (10,80) and (50,20).
            StylusPointCollection bps = GetBezierStylusPoints();
            Point a, b, vertexA, vertexB;
            a = bps[0].ToPoint();
            b = bps[bps.Count - 1].ToPoint();
            vertexA = new Point();
            vertexB = new Point();
            vertexA.X = a.X; vertexA.Y = b.Y;
            vertexB.X = b.X; vertexB.Y = a.Y;
            // The bitmap is drawn before the border lines so the dashed frame stays visible on top
            // of it.
            if (RetangleTool.copyBitmap != null)
            {
                drawingContext.DrawImage(RetangleTool.copyBitmap, new Rect(a,b));
            }
            drawingContext.DrawLine(p, a, vertexA);
            drawingContext.DrawLine(p, a, vertexB);
            drawingContext.DrawLine(p, b, vertexA);
            drawingContext.DrawLine(p, b, vertexB);
            a.X -=1;
            a.Y -=1;

        }

        }

	/// <summary>
	/// Outlines the stroke's own geometry with a 2-unit orange dash-dot-dot pen and no fill.
	/// </summary>
	public class LockSetStrokeOnTop : Stroke
	{
		public LockSetStrokeOnTop(StylusPointCollection points, DrawingAttributes da) : base(points, da)
		{
		}

		protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
		{
			Pen p = new Pen(Brushes.Orange, 2.0F);
			p.DashStyle = DashStyles.DashDotDot;
			drawingContext.DrawGeometry(null, p, GetGeometry());
		}
	}

    /// <summary>
    /// Selection stroke built from the raw points plus, for each point index, the collection of
    /// points of the segment drawn there; linePoints must therefore hold at least as many entries
    /// as IsClosedCurve scans.
    /// </summary>
    public class LockSetStroke : Stroke
    {
        private const double LineDis = 0.4;
        private const double FarDis = 1.3;
        /// <summary>
        /// Serves twice: as the grid cell size in bound units and as the squared-distance threshold
        /// for closing the curve, about 3.16 units of real distance.
        /// </summary>
        private const double ClosedDistance = 10;
        private StylusPointCollection orgPoint;
        private List<StylusPointCollection> linePoints;
        /// <summary>
        /// One list per grid cell, indexed GridCountY * x + y; each segment point is added to its
        /// own cell and its four edge neighbours.
        /// </summary>
        private List<List<StylusPoint>> gridPoints = new List<List<StylusPoint>>();        
        private int GridCountX = 20;
        private int GridCountY = 20;
        /// <summary>
        /// Cache for IsClosedCurve; isCalculated is only set once a scan finished without a match.
        /// </summary>
        private int lastResult = -1;
        private bool isCalculated = false;
        /// <summary>
        /// Visited map for the pixel flood fill, same size as the mask.
        /// </summary>
        int[,] flag;
        /// <summary>
        /// Edge margin skipped by Filter and the half-width of the window IsSinglePoint inspects.
        /// </summary>
        private const int step = 2;
        public Rect mRect;
        public LockSetStroke (StylusPointCollection points, List<StylusPointCollection> linePoints, DrawingAttributes da) : base(points, da)
      {
          this.orgPoint = points;
          this.linePoints = linePoints;
          mRect = GetBounds();
          // Cells are about ClosedDistance wide: a bound 95 wide gives (int)9.5 + 1 = 10 columns.
          GridCountX = (int)(mRect.Width / ClosedDistance) + 1;
          GridCountY = (int)(mRect.Height / ClosedDistance) + 1;
          lastResult = -1;
      }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            Pen p = new Pen(Brushes.Orange, 1);
            p.DashStyle = DashStyles.Dash;
            StylusPointCollection bps = GetBezierStylusPoints();

            if (bps.Count < 2)
            {
                return;
            }

           // A positive result is the index of the first original point on the closed loop; -1
           // becomes 1 so the full open polyline is drawn.
           int closedPoint = IsClosedCurve();

            if (closedPoint == -1)
            {
                closedPoint = 1;

            }
            // With closedPoint 5, segments join orgPoint[4] through orgPoint[Count-1], so the tail
            // before the loop is not drawn.
            if (closedPoint != 0)
            {
                for (int i = closedPoint; i < orgPoint.Count; i++)
                {
                    drawingContext.DrawLine(p, orgPoint[i].ToPoint(), orgPoint[i - 1].ToPoint());
                }
            }
            else
            {
               
                for (int i = 1; i < bps.Count; i++)
                {
                    drawingContext.DrawLine(p, bps[i].ToPoint(), bps[i - 1].ToPoint());
                }
                drawingContext.DrawLine(p, bps[0].ToPoint(), bps[bps.Count - 1].ToPoint());

            }
        }

	    /// <summary>
	    /// Returns i + 1 for the first segment i whose points lie within squared distance
	    /// ClosedDistance of the last point, or -1 when none does or the check is skipped.
	    /// </summary>
	    public int IsClosedCurve()
	    {
            // Strokes under 20 points are never treated as closed.
            if (orgPoint.Count < 20)
            {
                return -1;
            } 
            if (isCalculated)
            {
                return lastResult;
            }
            StylusPoint end = orgPoint[orgPoint.Count - 1];
            // An end point at the canvas edge, either below 0.5 or on the last column or row of
            // PainterCanvas, is treated as open.
            if (end.X < 0.5 || end.Y < 0.5)
            {
                return -1;
            }

            if (end.X == PainterCanvas.currWidth - 1 || end.Y == PainterCanvas.currHeight - 1)
            {
                return - 1;
            }


            // The last 20 segments are skipped so points right behind the pen tip do not count as
            // closing the loop.
            for (int i = 0; i < orgPoint.Count - 20; i++)
            {
                foreach (StylusPoint p in linePoints[i])
                {
                    // Squared distance; for p=(3,4) and end=(1,2) it is 8, under 10, so the curve
                    // closes there.
                    double result = ((p.X - end.X) * (p.X - end.X) + (p.Y - end.Y) * (p.Y - end.Y));
                    if (result < ClosedDistance)
                    {
                        return lastResult = i + 1;
                    }

                }

            }

            isCalculated = true;
            return lastResult = -1;
	    }

        /// <summary>
        /// Builds the fill mask over mRect, indexed [x - mRect.X, y - mRect.Y], with 1 for stroke
        /// or filled pixels.
        /// </summary>
        public int[,] getMark()
        {
            return GetMask(mRect, orgPoint);  
        }
        int[,] GetMask (Rect bound, StylusPointCollection spc)
        {
            // Sizes are truncated bound dimensions; the flag and mark writes below rely on
            // coordinates staying within them.
            int[,] mark = new int[(int)bound.Width, (int)bound.Height];
            flag = new int[(int)bound.Width,(int) bound.Height];
            

            // Creates the grid lists consumed by GetCheckPoint, IsGridInside and IsNearCurser, so
            // those need this method to run first.
            for (int i = 0; i < GridCountX * GridCountY; i++)
            {
                gridPoints.Add(new List<StylusPoint>());
            }


            foreach (StylusPointCollection spc1 in linePoints)
            {
                foreach (StylusPoint p in spc1)
                {
                    
                    // Only points inside the half-open bound are binned, keeping grid and pixel
                    // indices in range.
                    if (p.X >= mRect.X && p.X < mRect.Right && p.Y >= mRect.Y && p.Y < mRect.Bottom)
                    {
                        // For an offset of 47 in a width of 95 with 10 columns, x = (int)4.94 = 4.
                        int x = (int)((p.X - mRect.X) / mRect.Width * GridCountX);
                        int y = (int)((p.Y - mRect.Y) / mRect.Height * GridCountY);
             
                        // Copying each point into neighbouring cells lets a single cell lookup see
                        // points just across a cell border.
                        gridPoints[GridCountY * x + y].Add(p);

                        if (x != 0)
                        {
                            gridPoints[GridCountY * (x - 1) + y].Add(p);
                        }
                        if (x != GridCountX - 1)
                        {
                            gridPoints[GridCountY * (x + 1) + y].Add(p);
                        }
                        if (y != 0)
                        {
                            gridPoints[GridCountY * (x) + y - 1].Add(p);
                        }
                        if (y != GridCountY - 1)
                        {
                            gridPoints[GridCountY * x + y + 1].Add(p);
                        }

                        // Stroke pixels are marked both filled and visited, so they become walls
                        // the flood fill cannot cross.
                        int i = (int)(p.X - mRect.X);
                        int j = (int)(p.Y - mRect.Y);
                        flag[i,j] = 1;
                        
                        mark[i, j] = 1;



                    }
                }
            }

            // Explicit stack instead of recursion, so large areas cannot overflow the call stack.
            Stack<Point> s = new Stack<Point>();
            s.Push(GetCheckPoint().ToPoint());
            while (s.Count != 0)
            {
                Point p = s.Pop();

                // Each neighbour is flagged when pushed, not when popped, so no pixel enters the
                // stack twice.
                if (p.X-1 > bound.X && flag[(int)(p.X - bound.X -1), (int)(p.Y - bound.Y) ] == 0 )
                {
                    flag[(int)(p.X -bound.X -1), (int)(p.Y- bound.Y)] = 1;
                    mark[(int)(p.X - bound.X-1), (int)(p.Y - bound.Y)] = 1;
                    s.Push(new Point(p.X - 1, p.Y) );
                }
                if (p.X + 1 < bound.X + bound.Width && flag[(int)(p.X - bound.X + 1), (int)(p.Y - bound.Y)] == 0 )
                {                

                    flag[(int)(p.X- bound.X + 1),(int)(p.Y -bound.Y)] = 1;

                    mark[(int)(p.X - bound.X + 1), (int)(p.Y - bound.Y)] = 1;
                    s.Push(new Point(p.X + 1, p.Y));
                }
                if (p.Y + 1 < bound.Y + bound.Height && flag[(int)(p.X - bound.X), (int)(p.Y - bound.Y + 1)] == 0 )
                {
            

                    flag[(int)(p.X-bound.X), (int)(p.Y -bound.Y +1)] = 1;
                    
                    mark[(int)(p.X - bound.X), (int)(p.Y - bound.Y + 1)] = 1;
                    s.Push(new Point(p.X, p.Y + 1));
                }
                if (p.Y - 1 > bound.Y && flag[(int)(p.X - bound.X), (int)(p.Y - bound.Y - 1)] == 0 )
                {
         
                    flag[(int)(p.X -bound.X), (int)(p.Y - bound.Y-1)] = 1;

                    mark[(int)(p.X - bound.X), (int)(p.Y - bound.Y - 1)] = 1;
                    s.Push(new Point(p.X, p.Y - 1));
                }
            }

            // Returns the filtered copy, not the raw fill.
            return Filter(mark, (int)bound.Width, (int)bound.Height); 
        }

        /// <summary>
        /// Scans interior cells column by column and returns the top-left corner of the first
        /// enclosed empty cell; if none qualifies it falls back to the bound's centre.
        /// </summary>
        StylusPoint GetCheckPoint()
        {
            for (int x = 1; x < GridCountX - 1; x++)
            {
                for (int y = 1; y < GridCountY - 1; y++)
                {
                    if (IsGridInside(x, y))
                    {
                        return new StylusPoint(mRect.X + mRect.Width / GridCountX * x, mRect.Y + mRect.Height / GridCountY * y);
                    }
                }
            }
            return new StylusPoint(mRect.X + mRect.Width / 2, mRect.Y + mRect.Height / 2);
        }

        /// <summary>
        /// True only if the cell holds no segment points and the empty cells connected to it never
        /// reach the outer ring of the grid.
        /// </summary>
        bool IsGridInside(int x, int y)
        {
            if (gridPoints[x * GridCountY + y].Count != 0)
            {
                return false;
            }


            // Per-call visited array, separate from the pixel flag map.
            int[] gridflag = new int[GridCountX * GridCountY];

            Stack<int> sx = new Stack<int>();
            Stack<int> sy = new Stack<int>();
            sx.Push(x);
            sy.Push(y);
            gridflag[x * GridCountY + y] = 1;
            while (sx.Count != 0) 
            {
                int curX = sx.Pop();
                int curY = sy.Pop();      

                // Reaching a border cell means the empty region leaks out; returning here also
                // keeps the neighbour indices below inside the grid.
                if( curX == 0 || curY == 0 || curX == GridCountX - 1 || curY == GridCountY - 1)
                {
                    return false;
                }
                if (gridPoints[curX * GridCountY + curY - 1].Count == 0 && gridflag[curX * GridCountY + curY - 1] == 0)
                {
                    gridflag[curX * GridCountY + curY - 1] = 1;
                    sx.Push(curX);
                    sy.Push(curY - 1);
                }
                if (gridPoints[curX * GridCountY + curY +1].Count == 0 && gridflag[curX * GridCountY + curY + 1] == 0)
                {
                    gridflag[curX * GridCountY + curY +1] = 1;
                    sx.Push(curX );
                    sy.Push(curY + 1);
                }
                if (gridPoints[(curX -1) * GridCountY + curY].Count == 0 && gridflag[(curX -1) * GridCountY + curY] == 0)
                {
                    gridflag[(curX -1) * GridCountY + curY] = 1;
                    sx.Push(curX - 1);
                    sy.Push(curY);
                }
                if (gridPoints[(curX + 1) * GridCountY + curY].Count == 0 && gridflag[(curX + 1) * GridCountY + curY] == 0)
                {
                    gridflag[(curX + 1) * GridCountY + curY] = 1;
                    sx.Push(curX + 1);
                    sy.Push(curY);
                }
            }
            
            return true;
        }

	    /// <summary>
	    /// Looks up the grid cell under (x, y) and reports whether any stored segment point scores
	    /// under FarDis by PologonMath.distancQ.
	    /// </summary>
	    private bool IsNearCurser(StylusPointCollection ps, double x, double y)
	    {
            if (!mRect.Contains(new Point(x , y)))
            {
                return false;
            }
            int curX = (int)((x - mRect.X) / mRect.Width * GridCountX);
            int curY = (int)((y - mRect.Y) / mRect.Height * GridCountY);

            // Because of the neighbour copies in GetMask, this one cell also covers points that
            // were binned next to it.
            foreach (StylusPoint p in gridPoints[GridCountY * curX + curY])
            {
                
                if (PologonMath.distancQ(p, new StylusPoint(x, y)) < FarDis)
                {
                    return true;
                }
            }
                return false;


	    }
        /// <summary>
        /// Returns a copy of mark in which pixels at least step from every edge are cleared when
        /// IsSinglePoint says so.
        /// </summary>
        int[,] Filter(int[,] mark, int width, int height)
        {
            int[,] clone = new int[width, height];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    clone[i, j] = mark[i, j];
                }
            }
            // Tests read the unmodified mark, so clearing one pixel never affects the decision for
            // the next.
            for (int i = step; i < width - step; i++)
            {
                for (int j = step; j < height - step; j++)
                {
                    if (IsSinglePoint(mark, i, j))
                    {
                        
                            clone[i, j] = 0;
                        
                    }
                    else
                    {
                        clone[i, j] = mark[i, j];
                    }
                }
            }

            return clone;
        }

        /// <summary>
        /// Counts unfilled pixels in the 4x4 window from i-2 to i+1 and j-2 to j+1; more than
        /// step*step (4) zeros marks a set pixel as sparse.
        /// </summary>
        bool IsSinglePoint(int[,] mark, int i, int j)
        {
            if (mark[i, j] == 0)
            {
                return false;
            }
            int count = 0;
            for (int x = i - step; x < i + step; x++)
            {
                for (int y = j - step; y < j + step; y++)
                {
                    if (mark[x,y] == 0)
                    {
                        count++;
                    }
                }
            }
            // A pixel on a vertical line one pixel wide sees 4 set and 12 unset pixels, so 12 > 4
            // and it is cleared.
            if (count > step * step)   
            {
                return true;
            }
            return false;
        }

    }

    
}
