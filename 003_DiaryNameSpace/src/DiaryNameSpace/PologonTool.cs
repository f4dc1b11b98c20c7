/*
 * Polygon selection tool for a WPF paint canvas, run as a three-state machine. Left clicks add
 * vertices to an outline drawn on the MostUp ink layer, and clicking back near the first vertex
 * closes it; the closed region is then lifted off the current layer so it can be dragged. Closing
 * triangulates the outline, flood-fills an integer mask over its padded bounding box, and copies
 * the masked pixels into copiedRect. The same pixels are zeroed in PainterCanvas.currLayerData
 * while an image stroke on canvas draws the floating piece at MoveRect2. Clear blends the piece
 * back at its new place and records undo history, Cancel restores the layer from currBackBufData,
 * and CutSelected keeps the hole. Mask, rectangles and pixel buffers are fields shared across
 * mouse events, so the mask must be built before any copy or clear that reads it.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PaintTools;

namespace DiaryNameSpace
{
    public class PologonTool : Tool
    {
        /// <summary>
        /// Snap distance in canvas pixels: a click closer than this to an existing vertex is
        /// treated as hitting that vertex rather than adding a new one.
        /// </summary>
        private const double Range = 25.0;
        
        private Cursor OnSelectPoint = CursorFactory.GetRectangleToolCursor();
        private Cursor OnSelectCursor = CursorFactory.GetPanToolCursor();
        private Cursor OnMoveSelectedCurosr = CursorFactory.GetPanToolCursorMouseDown();
        private const int step = 3;
        private DtCanvas canvas;
        private InkCanvas MostUp;
        /// <summary>
        /// Current state; decides which of the three handler groups each mouse event is routed to.
        /// </summary>
        private PologonTool.SelectMode mMode;
        private int layer;
        private bool basePointDown;
        /// <summary>
        /// Lifted pixels of the selection, sized to Orignalrect; its width and height also bound
        /// the mask index in the hit tests.
        /// </summary>
        public static WriteableBitmap selectImage;
        public static WriteableBitmap copyBitmap;
        //用来随着鼠标移动改变的临时选区大小
        Stroke lastStroke;
        /// <summary>
        /// Selection mask indexed [x, y] relative to the top-left of Orignalrect; a cell of 1 marks
        /// a pixel that belongs to the selection.
        /// </summary>
        int[,] Mask;
        /// <summary>
        /// Visited map for the flood fill in GetMask, same size and origin as the mask it builds.
        /// </summary>
        private int[,] flag;
        /// <summary>
        /// Triangles produced by PologonMath.Regular when the outline is closed, used by
        /// IsInTrangle during the fill.
        /// </summary>
        private List<PologonMath.Triangle> trangles;

        //移动选区
        private bool IsRectMoved;
        private bool isDrag;
        Point moveBase;
        /// <summary>
        /// Full layer copy with the selected pixels zeroed; Clear starts from a clone of it so
        /// repeated commits never blend over an earlier blend.
        /// </summary>
        byte[] tmpOriginal;
        /// <summary>
        /// Masked pixels of the selection in Bgra32, row stride Orignalrect.Width * 4, blended back
        /// at MoveRect2 on commit.
        /// </summary>
        byte[] copiedRect;
        byte[] lastResult;
        /// <summary>
        /// Padded bounding box of the closed outline where the selection was lifted; undo history
        /// uses it as the source area.
        /// </summary>
        Rect Orignalrect = new Rect();
        List<Point> OrigintPoint = new List<Point>();
        //记录移动前位置
        Rect MoveRect1 = new Rect();
        List<Point> MovePoint1 = new List<Point>();
        //记录移动后位置
        Rect MoveRect2 = new Rect();
        List<Point> MovePoint2 = new List<Point>();

        //选区路点
        private List<Point> ps = new List<Point>();
        /// <summary>
        /// Value of GobalVariable.CurrentIndex taken when the selection was lifted; passed to undo
        /// history and UpdatePreview.
        /// </summary>
        private int SelectIndex = -1;

        /// <summary>
        /// Starts in SelectBasePoint, waiting for the first vertex; layerIndex is the layer
        /// recorded in undo history.
        /// </summary>
        public PologonTool(DtCanvas canvas, InkCanvas MostUp, int layerIndex)
        {
            layer = layerIndex;
            mMode = PologonTool.SelectMode.SelectBasePoint;
            this.canvas = canvas;
            this.MostUp = MostUp;
        }

        ~PologonTool()
        {
            canvas = null;
        }

        /// <summary>
        /// True while an outline is being drawn but not yet closed.
        /// </summary>
        public bool isLocking()
        {
            return mMode == SelectMode.SelectOtherBasePoint;
        }

        /// <summary>
        /// Mouse coordinates are truncated to whole pixels and clamped into [0, width-1] x [0,
        /// height-1], so every later index into the pixel buffers and the mask starts from a point
        /// on the canvas. Example: (-3.7, 812.4) on a 600x800 canvas becomes (0, 799).
        /// </summary>
        public override bool OnDown(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            pt.X = pt.X < 0 ? 0 : pt.X;
            pt.Y = pt.Y < 0 ? 0 : pt.Y;
            pt.X = pt.X > PainterCanvas.currWidth - 1 ? PainterCanvas.currWidth - 1 : pt.X;
            pt.Y = pt.Y > PainterCanvas.currHeight - 1 ? PainterCanvas.currHeight - 1 : pt.Y;
            switch (mMode)
            {
                case SelectMode.SelectBasePoint:
                    OnSelectDown(pt);
                    break;
                case SelectMode.SelectOtherBasePoint:
                    OnSelectOtherDown(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageDown(pt);
                    break;
            }
            return false;
        }

        public override bool OnMove(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            pt.X = pt.X < 0 ? 0 : pt.X;
            pt.Y = pt.Y < 0 ? 0 : pt.Y;
            pt.X = pt.X > PainterCanvas.currWidth - 1 ? PainterCanvas.currWidth - 1 : pt.X;
            pt.Y = pt.Y > PainterCanvas.currHeight - 1 ? PainterCanvas.currHeight - 1 : pt.Y;
            switch (mMode)
            {
                case SelectMode.SelectBasePoint:
                    OnSelectMove(pt);
                    break;
                case SelectMode.SelectOtherBasePoint:
                    OnSelectOtherMove(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageMove(pt);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only truncates the point; it is not clamped, but none of the up handlers index pixels
        /// with it.
        /// </summary>
        public override bool OnUp(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            switch (mMode)
            {
                case SelectMode.SelectBasePoint:
                    OnSelectUp(pt);
                    break;
                case SelectMode.SelectOtherBasePoint:
                    OnSelectOtherUp(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageUp(pt);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Right click is passed through unrounded and unclamped; only the move-mode handler
        /// hit-tests it, through MoveRect2.Contains.
        /// </summary>
        public override bool OnRightDown(Point pt)
        {
            switch (mMode)
            {
                case SelectMode.SelectBasePoint:
                    OnSelectRigthDown(pt);
                    break;
                case SelectMode.SelectOtherBasePoint:
                    OnSelectOtherRigthDown(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageRigthDown(pt);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Commits the current selection. In outline mode the unfinished outline is dropped; in
        /// move mode a dragged piece is blended back into the layer, and an undragged one is handed
        /// to Cancel so the punched hole is restored.
        /// </summary>
        public override void Clear()
        {
            Tool.SelectRectBitmap = null;
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
            if (mMode == PologonTool.SelectMode.SelectOtherBasePoint)
            {
                canvas.Strokes.Clear();
                mMode = PologonTool.SelectMode.SelectBasePoint;
            }
            // Only the move state has lifted pixels to write back.
            if (mMode != PologonTool.SelectMode.MoveSelectRectImage)
                return;
            if (IsRectMoved)
            {
                // Starting from tmpOriginal (layer with the hole) and blending copiedRect at
                // MoveRect2 gives the moved result; pixels with alpha 0 in copiedRect leave the
                // layer untouched.
                lastResult = (byte[])tmpOriginal.Clone();
                BlendRect2Bitmap(lastResult, PainterCanvas.currWidth * 4, new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)MoveRect2.Width, (int)MoveRect2.Height), copiedRect, (int)MoveRect2.Width * 4);
                // Whole-layer size in bytes: 4 bytes per Bgra32 pixel. Example: 600x800 gives
                // 1,920,000.
                int length = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
                for (int index = 0; index < length; ++index)
                    PainterCanvas.currLayerData[index] = lastResult[index];
                // A fresh frozen bitmap is built from the buffer and assigned to both the main
                // image and the preview so both show the committed pixels.
                WriteableBitmap writeableBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
                writeableBitmap.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
                writeableBitmap.Freeze();
                PainterCanvas.currImageCtrl.Source = (ImageSource)writeableBitmap;
                PainterCanvas.currPreviewImage.Source = (ImageSource)writeableBitmap;
                canvas.Strokes.Clear();
                MostUp.Strokes.Clear();
                // History is given currBackBufData before the two CopyPixelData calls below touch
                // it, along with both the source and the destination rectangles.
                GobalVariable.undoredo.SaveRetanglePaintHistory(GobalVariable.EditingDiary, SelectIndex, PainterCanvas.currBackBufData, lastResult, new Int32Rect((int)Orignalrect.X, (int)Orignalrect.Y, (int)Orignalrect.Width, (int)Orignalrect.Height), new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)MoveRect2.Width, (int)MoveRect2.Height), layer);
                // Both the rectangle the piece left and the one it landed in are synced between
                // currBackBufData and currLayerData; other areas did not change.
                GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)Orignalrect.X, (int)Orignalrect.Y, (int)Orignalrect.Width, (int)Orignalrect.Height));
                GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)MoveRect2.Width, (int)MoveRect2.Height));
                GobalVariable.EditingDiary.UpdatePreview(SelectIndex, -1);
                mMode = PologonTool.SelectMode.SelectBasePoint;
                isDrag = false;
            }
            else
                Cancel();
        }

        /// <summary>
        /// Discards the selection by copying the whole of currBackBufData into currLayerData. This
        /// refills the hole ClearRect punched and drops any unsaved move; nothing is added to undo
        /// history.
        /// </summary>
        public override void Cancel()
        {
            Tool.SelectRectBitmap = null;
            int length = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
            for (int index = 0; index < length; ++index)
                PainterCanvas.currLayerData[index] = PainterCanvas.currBackBufData[index];
            WriteableBitmap writeableBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            writeableBitmap.Freeze();
            PainterCanvas.currImageCtrl.Source = (ImageSource)writeableBitmap;
            PainterCanvas.currPreviewImage.Source = (ImageSource)writeableBitmap;
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
            mMode = PologonTool.SelectMode.SelectBasePoint;
            isDrag = false;
        }

        /// <summary>
        /// Commits the lift as a cut: the layer keeps the hole left by ClearRect and copiedRect is
        /// not drawn back. History gets the back buffer and the current layer over Orignalrect
        /// only.
        /// </summary>
        public override void CutSelected()
        {
            Tool.SelectRectBitmap = null;
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
            GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, SelectIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, new Int32Rect((int)Orignalrect.X, (int)Orignalrect.Y, (int)Orignalrect.Width, (int)Orignalrect.Height), layer);
            GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)Orignalrect.X, (int)Orignalrect.Y, (int)Orignalrect.Width, (int)Orignalrect.Height));
            GobalVariable.EditingDiary.UpdatePreview(SelectIndex, -1);
            mMode = PologonTool.SelectMode.SelectBasePoint;
            isDrag = false;
        }

        /// <summary>
        /// Clear runs before the field is updated so the pending selection is committed and
        /// recorded against the layer it was lifted from.
        /// </summary>
        public override void OnLayerChanged(int layer)
        {
            Clear();
            this.layer = layer;
        }

        /// <summary>
        /// Builds a selection covering the whole canvas and goes straight to move mode, skipping
        /// triangulation and the flood fill. It follows the same steps and order as
        /// Turn2MoveImageMode. Clear runs first so any pending selection is committed before the
        /// buffers are replaced.
        /// </summary>
        public override void SelectAll()
        {
            Clear();
            // Corners of an earlier outline are dropped first.
            ps.Clear();
            // Closed rectangle: the fifth point repeats the first, matching the closing point the
            // polygon path appends.
            ps.Add(new Point(0.0, 0.0));
            ps.Add(new Point(PainterCanvas.currWidth, 0.0));
            ps.Add(new Point(PainterCanvas.currWidth, PainterCanvas.currHeight));
            ps.Add(new Point(0.0, PainterCanvas.currHeight));
            ps.Add(new Point(0.0, 0.0));
            Orignalrect = new Rect(0.0, 0.0, PainterCanvas.currWidth, PainterCanvas.currHeight);
            OrigintPoint.Clear();
            OrigintPoint.AddRange((IEnumerable<Point>)ps);
            MoveRect1 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
            MovePoint1.Clear();
            MovePoint1.AddRange((IEnumerable<Point>)ps);
            MoveRect2 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
            MovePoint2.Clear();
            MovePoint2.AddRange((IEnumerable<Point>)ps);
            // Every cell is set to 1, so getMaskBitmap keeps all pixels and ClearRect empties the
            // whole layer; both read Mask, so it is filled before them.
            Mask = new int[PainterCanvas.currWidth, PainterCanvas.currHeight];
            for (int index1 = 0; index1 < PainterCanvas.currWidth; ++index1)
            {
                for (int index2 = 0; index2 < PainterCanvas.currHeight; ++index2)
                    Mask[index1, index2] = 1;
            }
            selectImage = getMaskBitmap(Orignalrect);
            Tool.SelectRectBitmap = selectImage.Clone();
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            foreach (Point movePoint2 in MovePoint2)
                stylusPointCollection.Add(new StylusPoint(movePoint2.X, movePoint2.Y, 0.5f));
            // Both copies are taken before ClearRect zeros currLayerData below, so lastResult
            // keeps the unmodified pixels.
            tmpOriginal = (byte[])PainterCanvas.currLayerData.Clone();
            lastResult = (byte[])PainterCanvas.currLayerData.Clone();
            ClearRect(tmpOriginal, MoveRect1);
            ClearRect(PainterCanvas.currLayerData, MoveRect1);
            lastStroke = (Stroke)new PologonImageStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            ((PologonImageStroke)lastStroke).rect = MoveRect2;
            canvas.Strokes.Add(lastStroke);
            Stroke stroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            MostUp.Strokes.Add(stroke);
            WriteableBitmap writeableBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            writeableBitmap.Freeze();
            PainterCanvas.currImageCtrl.Source = (ImageSource)writeableBitmap;
            PainterCanvas.currPreviewImage.Source = (ImageSource)writeableBitmap;
            IsRectMoved = false;
            mMode = PologonTool.SelectMode.MoveSelectRectImage;
            SelectIndex = GobalVariable.CurrentIndex;
        }

        /// <summary>
        /// First vertex of a new outline: earlier strokes are removed and the tool switches to
        /// collecting further vertices.
        /// </summary>
        private void OnSelectDown(Point pt)
        {
            ps.Clear();
            MostUp.Strokes.Clear();
            canvas.Strokes.Clear();
            lastStroke = null;
            pt = new Point((int)pt.X, (int)pt.Y);
            ps.Add(pt);
            basePointDown = true;
            mMode = PologonTool.SelectMode.SelectOtherBasePoint;
        }

        /// <summary>
        /// Cursor feedback only; the precise-point cursor shows strictly inside the canvas, the
        /// arrow on the border and outside.
        /// </summary>
        private void OnSelectMove(Point pt)
        {
            if (pt.X > 0.0 && pt.Y > 0.0 && (pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight))
                canvas.Cursor = OnSelectPoint;
            else
                canvas.Cursor = Cursors.Arrow;
        }

        private void OnSelectUp(Point pt)
        {
        }

        private void OnSelectRigthDown(Point pt)
        {
        }

        //返回之前添加的距离该路点这么近的路点
        private int IsNearBefore(Point newOne)
        {
            foreach (Point p in ps)
            {
                if (PologonMath.distanc(p, newOne) < PologonTool.Range)
                    return ps.IndexOf(p);
            }
            return -1;
        }


        /// <summary>
        /// Handles a left click while the outline is open. A click far from all vertices adds one,
        /// unless the new edge would cross the outline. A click near the first vertex closes the
        /// polygon, and one near any vertex other than the first or last abandons it. A click near
        /// the last vertex does nothing, which also covers a one-point outline, where the first
        /// vertex is the last.
        /// </summary>
        private void OnSelectOtherDown(Point pt)
        {
            int index = IsNearBefore(pt);
            if (index == -1)
            {
                // The click is ignored when the edge from the last vertex to it crosses an earlier
                // edge, so the outline stays free of self-intersections.
                if (IsCross(pt))
                    return;
                // The previous preview stroke is replaced by one through all committed vertices.
                if (lastStroke != null)
                    MostUp.Strokes.Remove(lastStroke);
                ps.Add(pt);
                StylusPointCollection stylusPointCollection = new StylusPointCollection();
                foreach (Point p in ps)
                    stylusPointCollection.Add(new StylusPoint(p.X, p.Y, 0.5f));
                lastStroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
                MostUp.Strokes.Add(lastStroke);
            }
            else if (index != ps.Count - 1)
            {
                if (index == 0)
                {
                    // Appends the first vertex to close the ring. Regular then returns the outline
                    // that all later steps use and fills trangles for the mask fill.
                    ps.Add(ps[0]);
                    trangles = new List<PologonMath.Triangle>();
                    ps = PologonMath.Regular(ps, ref trangles);
                    // The padded bounding box becomes the start, current and original position of
                    // the selection.
                    Orignalrect = GetPointsRect(ps);
                    OrigintPoint.Clear();
                    OrigintPoint.AddRange((IEnumerable<Point>)ps);
                    MoveRect1 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
                    MovePoint1.Clear();
                    MovePoint1.AddRange((IEnumerable<Point>)ps);
                    MoveRect2 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
                    MovePoint2.Clear();
                    MovePoint2.AddRange((IEnumerable<Point>)ps);
                    // Selections under 3 pixels in either direction are discarded and the tool
                    // returns to waiting for a first vertex.
                    if (Orignalrect.Width < 3.0 || Orignalrect.Height < 3.0)
                    {
                        MostUp.Strokes.Clear();
                        canvas.Strokes.Clear();
                        lastStroke = null;
                        mMode = PologonTool.SelectMode.SelectBasePoint;
                        basePointDown = false;
                        return;
                    }
                    Turn2MoveImageMode();
                }
                else
                {
                    ps.Clear();
                    canvas.Strokes.Clear();
                    MostUp.Strokes.Clear();
                    lastStroke = null;
                    mMode = PologonTool.SelectMode.SelectBasePoint;
                }
            }
        }

        /// <summary>
        /// Rubber band: redraws the committed vertices plus the cursor position as a temporary last
        /// point, without adding it to ps.
        /// </summary>
        private void OnSelectOtherMove(Point pt)
        {
            if (pt.X > 0.0 && pt.Y > 0.0 && (pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight))
                canvas.Cursor = OnSelectPoint;
            else
                canvas.Cursor = Cursors.Arrow;
            if (!basePointDown)
                return;
            if (lastStroke != null)
                MostUp.Strokes.Remove(lastStroke);
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            foreach (Point p in ps)
                stylusPointCollection.Add(new StylusPoint(p.X, p.Y, 0.5f));
            stylusPointCollection.Add(new StylusPoint(pt.X, pt.Y));
            lastStroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            MostUp.Strokes.Add(lastStroke);
        }

        private void OnSelectOtherUp(Point pt)
        {
        }

        /// <summary>
        /// Right click removes the last vertex. The list holds at least one point in this state,
        /// since OnSelectDown adds one and the mode is left as soon as the count reaches zero.
        /// </summary>
        private void OnSelectOtherRigthDown(Point pt)
        {
            ps.RemoveAt(ps.Count - 1);
            if (ps.Count == 0)
            {
                basePointDown = false;
                mMode = PologonTool.SelectMode.SelectBasePoint;
                MostUp.Strokes.Clear();
                lastResult = null;
            }
            else
            {
                MostUp.Strokes.Clear();
                StylusPointCollection stylusPointCollection = new StylusPointCollection();
                foreach (Point p in ps)
                    stylusPointCollection.Add(new StylusPoint(p.X, p.Y, 0.5f));
                lastStroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
                MostUp.Strokes.Add(lastStroke);
            }
        }

        //得到mask图片的WriteableBitmap
        private WriteableBitmap getMaskBitmap(Rect rect)
        {
            copiedRect = new byte[(int)Orignalrect.Width * 4 * (int)Orignalrect.Height];
            Copy(copiedRect, (int)Orignalrect.Width * 4, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
            int copiedStride = (int)Orignalrect.Width * 4;
            for (int index1 = 0; index1 < (int)rect.Width; ++index1)
            {
                for (int index2 = 0; index2 < (int)rect.Height; ++index2)
                {
                    if (Mask[index1, index2] == 0)
                    {
                        int offset = index2 * copiedStride + index1 * 4;
                        copiedRect[offset] = (byte)0;
                        copiedRect[offset + 1] = (byte)0;
                        copiedRect[offset + 2] = (byte)0;
                        copiedRect[offset + 3] = (byte)0;
                    }
                }
            }
            WriteableBitmap writeableBitmap = new WriteableBitmap((int)Orignalrect.Width, (int)Orignalrect.Height, 96.0, 96.0, PixelFormats.Bgra32, null);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, (int)Orignalrect.Width, (int)Orignalrect.Height), (Array)copiedRect, copiedStride, 0);
            writeableBitmap.Freeze();
            return writeableBitmap;
        }

        //得到选区mask
        //mask 1有内容 0无内容
        private int[,] GetMask(Rect bound, StylusPointCollection spc)
        {
            double sumX = 0.0;
            double sumY = 0.0;
            int[,] mask = new int[(int)bound.Width, (int)bound.Height];
            flag = new int[(int)bound.Width, (int)bound.Height];
            //选取中心点作为起始点进行填充
            Stack<Point> pointStack = new Stack<Point>();
            int pointCount = 0;
            foreach (StylusPoint stylusPoint in spc)
            {
                if (bound.Contains(stylusPoint.ToPoint()))
                {
                    sumX += stylusPoint.X;
                    sumY += stylusPoint.Y;
                    ++pointCount;
                }
            }
            double seedX = sumX / (double)pointCount;
            double seedY = sumY / (double)pointCount;
            // Mask and flag indices are relative to bound. Example: seed (130.4, 75.9) with bound
            // at (100, 50) marks cell [30, 25].
            mask[(int)(seedX - bound.X), (int)(seedY - bound.Y)] = 1;
            flag[(int)(seedX - bound.X), (int)(seedY - bound.Y)] = 1;
            pointStack.Push(new Point(seedX, seedY));
            while (pointStack.Count != 0)
            {
                Point point = pointStack.Pop();
                // Each neighbour test is identical apart from its direction: bounds check, visited
                // check, then outline test in canvas coordinates and triangle test in
                // bound-relative coordinates with truncated y.
                if (point.X - 1.0 > bound.X + 1.0 && flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y)] == 0)
                {
                    flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y)] = 1;
                    if (this.IsOnLine(new Point(point.X - 1.0, point.Y)))
                        mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X - 1.0, (double)(int)(point.Y - bound.Y))))
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y)] = 1;
                        else
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y)] = 0;
                        pointStack.Push(new Point(point.X - 1.0, point.Y));
                    }

                }
                if (point.X - 1.0 > bound.X + 1.0 && point.Y - 1.0 > bound.Y + 1.0 && flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y - 1.0)] == 0)
                {
                    flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X - 1.0, point.Y - 1.0)))
                        mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X - 1.0, (double)(int)(point.Y - bound.Y - 1.0))))
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y - 1.0)] = 0;
                        pointStack.Push(new Point(point.X - 1.0, point.Y - 1.0));
                    }

                }
                if (point.X - 1.0 > bound.X + 1.0 && point.Y + 1.0 < bound.Y + bound.Height - 1.0 && flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y + 1.0)] == 0)
                {
                    flag[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X - 1.0, point.Y + 1.0)))
                        mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X - 1.0, (double)(int)(point.Y - bound.Y + 1.0))))
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X - 1.0), (int)(point.Y - bound.Y + 1.0)] = 0;
                        pointStack.Push(new Point(point.X - 1.0, point.Y + 1.0));
                    }

                }
                if (point.X + 1.0 < bound.X + bound.Width - 1.0 && flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y)] == 0)
                {
                    flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y)] = 1;
                    if (this.IsOnLine(new Point(point.X + 1.0, point.Y)))
                        mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X + 1.0, (double)(int)(point.Y - bound.Y))))
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y)] = 1;
                        else
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y)] = 0;
                        pointStack.Push(new Point(point.X + 1.0, point.Y));
                    }

                }
                if (point.X + 1.0 < bound.X + bound.Width - 1.0 && point.Y - 1.0 > bound.Y + 1.0 && flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y - 1.0)] == 0)
                {
                    flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X + 1.0, point.Y - 1.0)))
                        mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X + 1.0, (double)(int)(point.Y - bound.Y - 1.0))))
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y - 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y - 1.0)] = 0;
                        pointStack.Push(new Point(point.X + 1.0, point.Y - 1.0));
                    }

                }
                if (point.X + 1.0 < bound.X + bound.Width - 1.0 && point.Y + 1.0 < bound.Y + bound.Height - 1.0 && flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y + 1.0)] == 0)

                {
                    flag[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X + 1.0, point.Y + 1.0)))
                        mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X + 1.0, (double)(int)(point.Y - bound.Y + 1.0))))
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y + 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X + 1.0), (int)(point.Y - bound.Y + 1.0)] = 0;
                        pointStack.Push(new Point(point.X + 1.0, point.Y + 1.0));
                    }

                }
                if (point.Y + 1.0 < bound.Y + bound.Height - 1.0 && flag[(int)(point.X - bound.X), (int)(point.Y - bound.Y + 1.0)] == 0)
                {
                    flag[(int)(point.X - bound.X), (int)(point.Y - bound.Y + 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X, point.Y + 1.0)))
                        mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y + 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X, (double)(int)(point.Y - bound.Y + 1.0))))
                            mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y + 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y + 1.0)] = 0;
                        pointStack.Push(new Point(point.X, point.Y + 1.0));
                    }
                }
                if (point.Y - 1.0 > bound.Y + 1.0 && flag[(int)(point.X - bound.X), (int)(point.Y - bound.Y - 1.0)] == 0)
                {
                    flag[(int)(point.X - bound.X), (int)(point.Y - bound.Y - 1.0)] = 1;
                    if (this.IsOnLine(new Point(point.X, point.Y - 1.0)))
                        mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y - 1.0)] = 1;
                    else
                    {
                        if (!this.IsInTrangle(new Point(point.X - bound.X, (double)(int)(point.Y - bound.Y - 1.0))))
                            mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y - 1.0)] = 1;
                        else
                            mask[(int)(point.X - bound.X), (int)(point.Y - bound.Y - 1.0)] = 0;
                        pointStack.Push(new Point(point.X, point.Y - 1.0));
                    }
                }
            }
            return Filter(mask, (int)bound.Width, (int)bound.Height);
        }

        /// <summary>
        /// Removes isolated set cells. The first loop copies the mask; the second writes every cell
        /// again, reading only the unfiltered input, so clearing one cell never affects the
        /// decision for its neighbours.
        /// </summary>
        private int[,] Filter(int[,] mark, int width, int height)
        {
            int[,] filtered = new int[width, height];
            for (int index1 = 0; index1 < width; ++index1)
            {
                for (int index2 = 0; index2 < height; ++index2)
                    filtered[index1, index2] = mark[index1, index2];
            }
            for (int index1 = 0; index1 < width; ++index1)
            {
                for (int index2 = 0; index2 < height; ++index2)
                {
                    if (this.IsSinglePoint(mark, index1, index2, width, height))
                        filtered[index1, index2] = 0;
                    else
                        filtered[index1, index2] = mark[index1, index2];
                }
            }
            return filtered;
        }

        /// <summary>
        /// True when a set cell is mostly surrounded by empty ones. The window runs from i-3 to i+2
        /// and j-3 to j+2, clipped to the mask, so at most 36 cells. Example: 19 empty of 36 gives
        /// 0.53 &gt; 0.5, so the cell is reported and Filter clears it. Near a corner the window
        /// shrinks, e.g. 3x3 at [0,0].
        /// </summary>
        private bool IsSinglePoint(int[,] mark, int i, int j, int width, int height)
        {
            if (mark[i, j] == 0)
                return false;
            int emptyCount = 0;
            int cellCount = 0;
            int xStart = i - 3 > 0 ? i - 3 : 0;
            int xEnd = i + 3 < width ? i + 3 : width;
            int yStart = j - 3 > 0 ? j - 3 : 0;
            int yEnd = j + 3 < height ? j + 3 : height;
            for (int index1 = xStart; index1 < xEnd; ++index1)
            {
                for (int index2 = yStart; index2 < yEnd; ++index2)
                {
                    if (mark[index1, index2] == 0)
                        ++emptyCount;
                    ++cellCount;
                }
            }
            return (double)emptyCount / (double)cellCount > 0.5;
        }

        /// <summary>
        /// For an empty cell, true when more than 7 cells in the 6x6 window from i-3 and j-3 are
        /// set. The window is not clipped, so i and j must be at least 3 and at most width-3 and
        /// height-3.
        /// </summary>
        private bool IsSinglePoint2(int[,] mark, int i, int j)
        {
            if (mark[i, j] == 1)
                return false;
            int count = 0;
            for (int index1 = i - 3; index1 < i + 3; ++index1)
            {
                for (int index2 = j - 3; index2 < j + 3; ++index2)
                {
                    if (mark[index1, index2] == 1)
                        ++count;
                }
            }
            return count > 7;
        }

        /// <summary>
        /// Lifts the closed polygon. Mask comes first because both getMaskBitmap and ClearRect read
        /// it. getMaskBitmap must copy pixels before ClearRect zeros them. tmpOriginal and
        /// lastResult are cloned before currLayerData is cleared, and tmpOriginal is then cleared
        /// on its own. The floating piece is drawn by a PologonImageStroke placed at MoveRect2, and
        /// the outline by a PologonStroke on MostUp.
        /// </summary>
        public void Turn2MoveImageMode()
        {
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            foreach (Point p in MovePoint2)
                stylusPointCollection.Add(new StylusPoint(p.X, p.Y, 0.5f));
            Mask = GetMask(Orignalrect, stylusPointCollection);
            selectImage = getMaskBitmap(Orignalrect);
            Tool.SelectRectBitmap = selectImage.Clone();
            tmpOriginal = (byte[])PainterCanvas.currLayerData.Clone();
            lastResult = (byte[])PainterCanvas.currLayerData.Clone();
            ClearRect(tmpOriginal, MoveRect1);
            ClearRect(PainterCanvas.currLayerData, MoveRect1);
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
            lastStroke = (Stroke)new PologonImageStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            ((PologonImageStroke)lastStroke).rect = MoveRect2;
            canvas.Strokes.Add(lastStroke);
            Stroke stroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            MostUp.Strokes.Add(stroke);
            WriteableBitmap writeableBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            writeableBitmap.Freeze();
            PainterCanvas.currImageCtrl.Source = (ImageSource)writeableBitmap;
            PainterCanvas.currPreviewImage.Source = (ImageSource)writeableBitmap;
            IsRectMoved = false;
            mMode = PologonTool.SelectMode.MoveSelectRectImage;
            SelectIndex = GobalVariable.CurrentIndex;
        }

        /// <summary>
        /// A press on a selected pixel starts a drag from that point; a press on an unselected
        /// pixel or outside the box commits with Clear.
        /// </summary>
        private void OnImageDown(Point pt)
        {
            if (MoveRect2.Contains(pt))
            {
                int offsetX = (int)pt.X - (int)MoveRect2.X;
                int offsetY = (int)pt.Y - (int)MoveRect2.Y;
                // Rect.Contains includes the right and bottom edges, so the offset can equal the
                // image width or height; it is clamped to the last valid mask index. Example:
                // width 40, offset 40 becomes 39.
                int maskX = offsetX < (int)selectImage.Width ? offsetX : (int)selectImage.Width - 1;
                int maskY = offsetY < (int)selectImage.Height ? offsetY : (int)selectImage.Height - 1;
                if (Mask[maskX, maskY] == 1)
                {
                    moveBase = pt;
                    isDrag = true;
                    canvas.Cursor = OnMoveSelectedCurosr;
                }
                else
                {
                    canvas.Cursor = OnSelectCursor;
                    Clear();
                }
            }
            else
                Clear();
        }

        private void OnImageMove(Point pt)
        {
            if (MoveRect2.Contains(pt))
            {
                int offsetX = (int)pt.X - (int)MoveRect2.X;
                int offsetY = (int)pt.Y - (int)MoveRect2.Y;
                int maskX = offsetX < (int)selectImage.Width ? offsetX : (int)selectImage.Width - 1;
                int maskY = offsetY < (int)selectImage.Height ? offsetY : (int)selectImage.Height - 1;
                if (Mask[maskX, maskY] == 1)
                    canvas.Cursor = OnSelectCursor;
                else
                    canvas.Cursor = Cursors.Arrow;
            }
            else
                canvas.Cursor = Cursors.Arrow;
            // Below, only while a drag is active: the offset is taken from the press point and
            // added to the drag-start position. Example: press at (100,100), cursor at (110,95),
            // MoveRect1 at (40,60) gives MoveRect2 at (50,55).
            if (!isDrag || lastStroke == null)
                return;
            canvas.Cursor = OnMoveSelectedCurosr;
            IsRectMoved = true;
            double moveX = pt.X - moveBase.X;
            double moveY = pt.Y - moveBase.Y;
            MoveRect2 = new Rect(MoveRect1.Left + moveX, MoveRect1.Top + moveY, MoveRect1.Width, MoveRect1.Height);
            // Each outline point is moved by the same offset from its drag-start copy in
            // MovePoint1, keeping the outline in step with the image rectangle.
            for (int index = 0; index < MovePoint2.Count; ++index)
            {
                double movePointX = MovePoint1[index].X + moveX;
                double movePointY = MovePoint1[index].Y + moveY;
                MovePoint2.RemoveAt(index);
                MovePoint2.Insert(index, new Point(movePointX, movePointY));
            }
            StylusPointCollection stylusPointCollection = new StylusPointCollection();
            foreach (Point p in MovePoint2)
                stylusPointCollection.Add(new StylusPoint(p.X, p.Y, 0.5f));
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
            lastStroke = (Stroke)new PologonImageStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            Stroke stroke = (Stroke)new PologonStroke(stylusPointCollection, canvas.DefaultDrawingAttributes);
            ((PologonImageStroke)lastStroke).rect = MoveRect2;
            canvas.Strokes.Add(lastStroke);
            MostUp.Strokes.Add(stroke);
        }

        /// <summary>
        /// Stores the dropped position as the new drag start, so the next drag continues from here
        /// instead of jumping back.
        /// </summary>
        private void OnImageUp(Point pt)
        {
            if (!isDrag)
                return;
            MoveRect1 = new Rect(MoveRect2.Left, MoveRect2.Top, MoveRect2.Width, MoveRect2.Height);
            MovePoint1.Clear();
            MovePoint1.AddRange((IEnumerable<Point>)MovePoint2);
            isDrag = false;
        }

        /// <summary>
        /// Right click on a selected pixel after a move commits with Clear. Any other right click,
        /// including one before any move, discards with Cancel.
        /// </summary>
        private void OnImageRigthDown(Point pt)
        {
            if (MoveRect2.Contains(pt))
            {
                int offsetX = (int)pt.X - (int)MoveRect2.X;
                int offsetY = (int)pt.Y - (int)MoveRect2.Y;
                int maskX = offsetX < (int)selectImage.Width ? offsetX : (int)selectImage.Width - 1;
                int maskY = offsetY < (int)selectImage.Height ? offsetY : (int)selectImage.Height - 1;
                if (Mask[maskX, maskY] == 1 && IsRectMoved)
                    Clear();
                else
                    Cancel();
            }
            else
                Cancel();
            canvas.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Restores currLayerData from the back buffer and leaves move mode, without rebuilding the
        /// displayed bitmap or clearing Tool.SelectRectBitmap as Cancel does.
        /// </summary>
        public void CancleMove()
        {
            int length = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
            for (int index = 0; index < length; ++index)
                PainterCanvas.currLayerData[index] = PainterCanvas.currBackBufData[index];
            mMode = PologonTool.SelectMode.SelectBasePoint;
            isDrag = false;
            canvas.Strokes.Clear();
            MostUp.Strokes.Clear();
        }

        /// <summary>
        /// True when the bound-relative point lies in any triangle from the last Regular call;
        /// trangles must have been set by closing an outline.
        /// </summary>
        private bool IsInTrangle(Point pt)
        {
            foreach (PologonMath.Triangle triangle in trangles)
            {
                if (triangle.IsInTrangle(pt))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the canvas point lies on any edge between consecutive vertices of ps; with
        /// fewer than two points there is no edge.
        /// </summary>
        private bool IsOnLine(Point newOne)
        {
            if (ps.Count < 2)
                return false;
            for (int index = 0; index < ps.Count - 1; ++index)
            {
                if (PologonMath.Online(ps[index], ps[index + 1], newOne))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the proposed edge from the last vertex to newOne against each earlier edge except
        /// the last one, which shares its start point. Example: with 4 vertices, edges 0-1 and 1-2
        /// are tested and 2-3 is skipped; with fewer than 3 vertices nothing is tested.
        /// </summary>
        private bool IsCross(Point newOne)
        {
            if (ps.Count < 3)
                return false;
            for (int index = 0; index < ps.Count - 2; ++index)
            {
                if (PologonMath.isIntersected(ps[index], ps[index + 1], ps[ps.Count - 1], newOne))
                    return true;
            }
            return false;
        }

        //将rect与mask图片合并为新的图片
        private void BlendRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int rectY = rect.Y;
            int rectX = rect.X;
            int nonNegativeX = rectX > 0 ? rectX : 0;
            int dstX = nonNegativeX < PainterCanvas.currWidth ? nonNegativeX : PainterCanvas.currWidth;
            int nonNegativeY = rectY > 0 ? rectY : 0;
            int dstY = nonNegativeY < PainterCanvas.currHeight ? nonNegativeY : PainterCanvas.currHeight;
            int startY = 0;
            int height = rect.Height;
            if (rect.Y < 0)
            {
                startY = -rect.Y;
            }
            else if (height + rect.Y > PainterCanvas.currHeight)
            {
                height = PainterCanvas.currHeight - rect.Y;
            }
            int startX = 0;
            int width = rect.Width;
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (width + rect.X > PainterCanvas.currWidth)
            {
                width = PainterCanvas.currWidth - rect.X;
            }
            int srcRow = startY;
            int dstRow = dstY;
            while (srcRow < height)
            {
                int dstOffset = dstRow * DStride + dstX * 4;
                int srcOffset = srcRow * SStride;
                for (int k = startX; k < width; ++k)
                {
                    if (source[srcOffset + 4 * k + 3] != (byte)0)
                    {
                        double dstAlpha = (double)dst[dstOffset + 4 * k - startX * 4 + 3] / (double)byte.MaxValue;
                        double srcAlpha = (double)source[srcOffset + 4 * k + 3] / (double)byte.MaxValue;
                        // Source-over alpha with values in 0..1: result alpha is da + sa - da*sa
                        // and colour weights are sa/outA and the rest. Example: sa 0.5 over da 1
                        // gives outA 1, so each channel is an even mix; sa 1 replaces dst. sa is
                        // never 0 here, so outA is never 0.
                        double outA = dstAlpha + srcAlpha - dstAlpha * srcAlpha;
                        double srcPercent = srcAlpha / outA;
                        double dstPercent = 1.0 - srcPercent;
                        dst[dstOffset + 4 * k - startX * 4] = (byte)((double)dst[dstOffset + 4 * k - startX * 4] * dstPercent + srcPercent * (double)source[srcOffset + k * 4]);
                        dst[dstOffset + 4 * k - startX * 4 + 1] = (byte)((double)dst[dstOffset + 4 * k - startX * 4 + 1] * dstPercent + srcPercent * (double)source[srcOffset + k * 4 + 1]);
                        dst[dstOffset + 4 * k - startX * 4 + 2] = (byte)((double)dst[dstOffset + 4 * k - startX * 4 + 2] * dstPercent + srcPercent * (double)source[srcOffset + k * 4 + 2]);
                        dst[dstOffset + 4 * k - startX * 4 + 3] = (byte)(outA * (double)byte.MaxValue);
                    }
                }
                ++srcRow;
                ++dstRow;
            }
        }

        /// <summary>
        /// Uses the same clipping as BlendRect2Bitmap but copies bytes unchanged, so transparent
        /// source pixels overwrite dst too.
        /// </summary>
        private void DrawRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int rectY = rect.Y;
            int rectX = rect.X;
            int nonNegativeX = rectX > 0 ? rectX : 0;
            int dstX = nonNegativeX < PainterCanvas.currWidth ? nonNegativeX : PainterCanvas.currWidth;
            int nonNegativeY = rectY > 0 ? rectY : 0;
            int dstY = nonNegativeY < PainterCanvas.currHeight ? nonNegativeY : PainterCanvas.currHeight;
            int startY = 0;
            int height = rect.Height;
            if (rect.Y < 0)
            {
                startY = -rect.Y;
            }
            else if (height + rect.Y > PainterCanvas.currHeight)
            {
                height = PainterCanvas.currHeight - rect.Y;
            }
            int startX = 0;
            int width = rect.Width;
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (width + rect.X > PainterCanvas.currWidth)
            {
                width = PainterCanvas.currWidth - rect.X;
            }
            int srcRow = startY;
            int dstRow = dstY;
            while (srcRow < height)
            {
                int dstOffset = dstRow * DStride + dstX * 4;
                int srcOffset = srcRow * SStride;
                for (int k = startX * 4; k < width * 4; ++k)
                    dst[dstOffset + k - startX * 4] = source[srcOffset + k];
                ++srcRow;
                ++dstRow;
            }
        }

        /// <summary>
        /// Copies rect.Height rows from source, starting at (rect.X, rect.Y), into dst packed at
        /// DStride per row. DStride bytes are copied from every row, so it must equal rect.Width *
        /// 4 and the rows must fit inside source.
        /// </summary>
        private void Copy(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int row = 0;
            int srcRow = rect.Y;
            while (row < rect.Height)
            {
                int dstOffset = row * DStride;
                int srcOffset = srcRow * SStride + rect.X * 4;
                for (int k = 0; k < DStride; ++k)
                    dst[dstOffset + k] = source[srcOffset + k];
                ++row;
                ++srcRow;
            }
        }

        /// <summary>
        /// Copies the area under rect from currLayerData into the static, frozen copyBitmap.
        /// </summary>
        private void CopyRect(Rect rect, int layer)
        {
            byte[] dst = new byte[(int)rect.Width * 4 * (int)rect.Height];
            Copy(dst, (int)rect.Width * 4, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
            PologonTool.copyBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height, 96.0, 96.0, PixelFormats.Bgra32, null);
            PologonTool.copyBitmap.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), (Array)dst, (int)rect.Width * 4, 0);
            PologonTool.copyBitmap.Freeze();
        }

        /// <summary>
        /// Overload using the canvas row stride, for full-layer buffers such as currLayerData and
        /// tmpOriginal.
        /// </summary>
        private void ClearRect(byte[] dst, Rect rect)
        {
            this.ClearRect(dst, PainterCanvas.currWidth * 4, rect);
        }

        /// <summary>
        /// Sets to transparent black each pixel under rect whose mask cell is 1; Mask is indexed
        /// relative to rect's top-left and must be at least rect's size.
        /// </summary>
        private void ClearRect(byte[] dst, int DStride, Rect rect)
        {
            for (int y = (int)rect.Y; y < (int)rect.Bottom; ++y)
            {
                int rowStart = y * DStride + (int)rect.X * 4;
                for (int index = 0; index < (int)rect.Width; ++index)
                {
                    if (Mask[index, y - (int)rect.Y] == 1)
                    {
                        dst[rowStart + index * 4] = 0;
                        dst[rowStart + index * 4 + 1] = 0;
                        dst[rowStart + index * 4 + 2] = 0;
                        dst[rowStart + index * 4 + 3] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Bounding box of the points padded by 4 on the left and top, clamped at 0. Example: x
        /// from 10 to 50 on a 200-wide canvas gives left 6; 50-6+8 = 52 &lt; 194, so width is
        /// 50-6+4 = 48. y from 20 to 60 on a 100-high canvas gives top 16 and height 52. When the
        /// padded box would pass the canvas edge, it ends at that edge instead.
        /// </summary>
        private Rect GetPointsRect(List<Point> spc)
        {
            double minX = 10000.0;
            double minY = 10000.0;
            double maxX = 0.0;
            double maxY = 0.0;
            foreach (Point point in spc)
            {
                minX = Math.Min(point.X, minX);
                minY = Math.Min(point.Y, minY);
                maxX = Math.Max(point.X, maxX);
                maxY = Math.Max(point.Y, maxY);
            }
            double left = minX - 4.0 > 0.0 ? minX - 4.0 : 0.0;
            double top = minY - 4.0 > 0.0 ? minY - 4.0 : 0.0;
            double width = maxX - left + 8.0 < (double)PainterCanvas.currWidth - left ? maxX - left + 4.0 : (double)PainterCanvas.currWidth - left;
            double height = maxY - top + 8.0 < (double)PainterCanvas.currHeight - top ? maxY - top + 8.0 : (double)PainterCanvas.currHeight - top;
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// SelectBasePoint waits for the first vertex, SelectOtherBasePoint collects the outline,
        /// and MoveSelectRectImage holds the lifted piece.
        /// </summary>
        private enum SelectMode
        {
            SelectBasePoint,
            SelectOtherBasePoint,
            MoveSelectRectImage,
        }
       
    }
}
