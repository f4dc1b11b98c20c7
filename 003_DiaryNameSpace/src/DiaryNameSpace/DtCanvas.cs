/*
 * Turns an InkCanvas into a raster painting surface. The renderer stamps pen dabs on screen and
 * also writes them straight into the current layer's BGRA byte buffer, while the canvas passes
 * mouse input to an optional tool object and otherwise lets ink flow. Static state (isDrawing,
 * dirtyRect, lastDrawPt, lastSp and the erase-mask fields) links the renderer's OnDraw calls to
 * the canvas's pen-up handling. When IsDrawing goes from true to false, ProcessPenUp applies any
 * erase mask and rebuilds and shows a frozen bitmap of the layer. With no tool active, it also
 * records the stroke's region for undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace DiaryNameSpace
{
    /// <summary>
    /// Collected strokes are never kept as ink: OnStrokeCollected removes each one, because the
    /// renderer has already written its pixels into the layer buffer.
    /// </summary>
    public class DtCanvas : InkCanvas
    {
        /// <summary>
        /// When a tool's handler returns true, LastTool, if set, becomes current again and is
        /// cleared. Otherwise, in most handlers, the canvas falls back to drawing mode. Only the
        /// InsertImage methods set LastTool to a tool.
        /// </summary>
        public Tool CurrentTool;
        public Tool LastTool;
        /// <summary>
        /// Stays null until the first OnDraw creates a default pen. ProcessPenUp and
        /// Turn2DrawingMode call it without a null check.
        /// </summary>
        public static LanriRo.PaintPen currPen = null;
        public ScrollViewer sv;
        public DtCanvas()
        {
            DynamicRenderer = new MilkDynamicRenderer { DrawingAttributes = this.DefaultDrawingAttributes };
            UseCustomCursor = true;
        }
        /// <summary>
        /// These static fields are shared by every DtCanvas and written from
        /// MilkDynamicRenderer.OnDraw.
        /// </summary>
        public static bool isDrawing = false;
        /// <summary>
        /// The setter runs ProcessPenUp only on a true-to-false change. Mouse-up and stylus-up can
        /// both set false for the same stroke, but only the first of them processes it.
        /// </summary>
        public bool IsDrawing
        {
            get
            {
                return isDrawing;
            }
            set
            {
                if (isDrawing && !value)
                    ProcessPenUp();
                isDrawing = value;
            }
        }
        /// <summary>
        /// Grows by each dab's rectangle during a stroke and is clipped to the layer at pen-up to
        /// give the undo region.
        /// </summary>
        public static Rect dirtyRect;
        /// <summary>
        /// The last stamped dab: new dabs closer than 0.5 px to it are skipped, and lastSp carries
        /// its position and pressure into the next OnDraw call so segments join.
        /// </summary>
        public static Point lastDrawPt;
        public static int lastDrawPres;
        public static StylusPoint lastSp;
        public enum CanvasMode
        {
            Paint,
            TextInput,
            SeletRetangle,
            PaintLine,
            PaintRetangle,
            ImageInput, LockSet, Pologon, InserImage
        }
        /// <summary>
        /// Within this code it is only ever set to InserImage, by the InsertImage methods.
        /// </summary>
        public static CanvasMode canvasMode = CanvasMode.Paint;

        /// <summary>
        /// The tool sees the press first, then base InkCanvas handling runs. Capturing the mouse
        /// afterwards keeps moves and the release reaching the canvas when the pointer leaves it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if(CurrentTool!=null)
                if(CurrentTool.OnDown(e.GetPosition(this)))
                {
                    if(LastTool!=null)
                    {
                        CurrentTool = LastTool;
                        LastTool = null;
                    }
                }
            base.OnPreviewMouseLeftButtonDown(e); 

            this.CaptureMouse();
        }

        public bool IsNoCapture = false;
        public static Point lastPoint;

        /// <summary>
        /// While a lock-set or polygon tool reports it is locking, base handling is skipped
        /// entirely and capture is kept, so the pointer stays with the tool.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (CurrentTool!=null )
            {
                if (CurrentTool.OnMove( e.GetPosition(this)))
                {
                    if (LastTool != null)
                    {
                        CurrentTool = LastTool;
                        LastTool = null;
                    }
                    else
                        this.Turn2DrawingMode();
                }
                if (CurrentTool is LockSetTool && (CurrentTool as LockSetTool).isLocking())
                {
                    if (!this.IsMouseCaptured)
                        this.CaptureMouse();
                    return;
                }
                else
                    if (CurrentTool is PologonTool && (CurrentTool as PologonTool).isLocking())
                    {
                        if (!this.IsMouseCaptured)
                            this.CaptureMouse();
                        return;
                    }
            }
            base.OnPreviewMouseMove(e);
            // The position is measured against the main window's scroll viewer. A point outside
            // its viewport with the button up releases capture, so other controls get the mouse
            // again.
            Point currentPoint = e.GetPosition((IInputElement)MainWindow.sv);
            if (currentPoint.X < 0 || currentPoint.Y < 0 || currentPoint.X > MainWindow.sv.ViewportWidth || currentPoint.Y > MainWindow.sv.ViewportHeight)
            {
                if (e.LeftButton == MouseButtonState.Released)
                {
                    if (this.IsMouseCaptured)
                    {
                        this.ReleaseMouseCapture();
                        return;
                    }
                }
            }
            // IsNoCapture stops the canvas from taking capture back on a move.
            if (IsNoCapture)
                return;
            if (!this.IsMouseCaptured)
                this.CaptureMouse();
        }

        /// <summary>
        /// Turns the finished stroke into the layer's committed state. It first applies an eraser
        /// mask, if any, then republishes the layer bytes as a bitmap, and with no tool active it
        /// saves undo and syncs the back buffer.
        /// </summary>
        private void ProcessPenUp()
        {
            // Only pens whose blend type is not the zero value take part in the mask step.
            if (currPen.GetBlendType() != 0)
            {
                if (MilkDynamicRenderer.renderImageBrush != null)
                {
                    // If the mask context cannot be closed, the method returns at once, so no
                    // bitmap rebuild, undo record or preview update happens for this stroke.
                    try
                    {
                        MilkDynamicRenderer.ImageDrawingContext.Close();
                    }
                    catch
                    {
                        return;
                    }
                    RenderTargetBitmap rRenderTargetBitmap;
                    // The mask is rendered at layer size and converted to Bgra32, so its bytes
                    // line up one-for-one with currLayerData.
                    rRenderTargetBitmap = new RenderTargetBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Pbgra32);
                    rRenderTargetBitmap.Render(MilkDynamicRenderer.ImageDrawingVisual);
                    WriteableBitmap bmpTime = new WriteableBitmap(new FormatConvertedBitmap(rRenderTargetBitmap, PixelFormats.Bgra32, null, 0));
                    // At 32 bits per pixel, a layer 800 px wide has a stride of 3200 bytes. At 600
                    // px high that gives 1,920,000 bytes.
                    int stride = bmpTime.PixelWidth * bmpTime.Format.BitsPerPixel / 8;
                    int bytes = stride * bmpTime.PixelHeight;
                    MilkDynamicRenderer.EraseResult = new byte[bytes];
                    bmpTime.CopyPixels(MilkDynamicRenderer.EraseResult, stride, 0);
                    // Nulling the context makes dabs still queued by GatherErase find no context
                    // and drop out.
                    MilkDynamicRenderer.ImageDrawingContext = null;
                    MilkDynamicRenderer.ImageDrawingVisual = null;
                    MilkDynamicRenderer.renderImageBrush = null;
                }
                if (MilkDynamicRenderer.EraseResult != null)
                {
                    int j = MilkDynamicRenderer.EraseResult.Length;
                    // The index walks the alpha byte of each BGRA pixel (offsets 3, 7, 11 and so
                    // on). Mask alpha 255 zeroes all four bytes of the layer pixel; a partial
                    // alpha above 1 changes only the layer's alpha byte.
                    for (int i = 3; i < j - 1; i = i + 4)
                    {
                        if ((i + 1) % 4 == 0 && i != 0)
                        {

                            if (MilkDynamicRenderer.EraseResult[i] == 255)
                            {
                                PainterCanvas.currLayerData[i] = 0;
                                PainterCanvas.currLayerData[i - 1] = 0;
                                PainterCanvas.currLayerData[i - 2] = 0;
                                PainterCanvas.currLayerData[i - 3] = 0;
                            }
                            else if (MilkDynamicRenderer.EraseResult[i] > 1)
                            {
                                PainterCanvas.currLayerData[i] = (byte)((MilkDynamicRenderer.EraseResult[i] + (255 - MilkDynamicRenderer.EraseResult[i]) * PainterCanvas.currLayerData[i]) / 255);
                            }
                        }
                    }
                    MilkDynamicRenderer.EraseResult = null;
                }
            }

            if (PainterCanvas.currWidth > 0 && PainterCanvas.currHeight > 0 && PainterCanvas.currLayerData != null)
            {
                // A new bitmap is built from the layer bytes on each pen-up and frozen, then shown
                // in both the layer image and the preview.
                PainterCanvas.currBitmap = new WriteableBitmap(
                   PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
                PainterCanvas.currBitmap.WritePixels(
                    new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight),
                    PainterCanvas.currLayerData,
                    PainterCanvas.currBitmap.BackBufferStride,
                    0);
                PainterCanvas.currBitmap.Freeze();
                PainterCanvas.currImageCtrl.Source = PainterCanvas.currBitmap;
                PainterCanvas.currPreviewImage.Source = PainterCanvas.currBitmap;

                GC.Collect();
            }
            // Undo is recorded only in plain drawing mode. The dirty region is clipped to the
            // layer, so (-10,5,40,40) on an 800×600 layer becomes (0,5,30,40).
            if (CurrentTool == null)
            {
                DtCanvas.dirtyRect.Intersect(new System.Windows.Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight));
                System.Windows.Int32Rect DrawReg = new System.Windows.Int32Rect((int)(DtCanvas.dirtyRect.X), (int)(DtCanvas.dirtyRect.Y),
                        (int)(DtCanvas.dirtyRect.Width), (int)(DtCanvas.dirtyRect.Height));
                // History receives the back buffer (before the stroke) and the layer (after it)
                // for the region. The copy that follows must come second, so the back buffer
                // matches the layer before the next stroke starts.
                GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex,PainterCanvas.currBackBufData, PainterCanvas.currLayerData, DrawReg, PainterCanvas.CurrLayerIdx);
                PaintTools.GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, DrawReg);
               
            }
            if (GobalVariable.EditingDiary != null)
            {
                GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex, -1);
            }
            
        }

        /// <summary>
        /// The tool gets the release first. A text tool then refreshes the main window's text
        /// state. Setting IsDrawing to false ends any stroke in progress through ProcessPenUp.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (CurrentTool!=null)
                if(CurrentTool.OnUp(e.GetPosition(this)))
                {
                    if (LastTool != null)
                    {
                        CurrentTool = LastTool;
                        LastTool = null;
                        this.UpdateHandShape();
                    }
                    else
                        this.Turn2DrawingMode();
                }
            if(CurrentTool is TextTool)
            {
                (Application.Current.MainWindow as MainWindow).UpdateTextState();
            }
            IsDrawing = false;
            this.ReleaseMouseCapture();

        }
        /// <summary>
        /// Right press goes to the tool only; the same restore-or-draw switch applies when it
        /// returns true.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (CurrentTool != null)
                if (CurrentTool.OnRightDown(e.GetPosition(this)))
                {
                    if (LastTool != null)
                    {
                        CurrentTool = LastTool;
                        LastTool = null;
                        this.UpdateHandShape();
                    }
                    else
                        this.Turn2DrawingMode();
                }
            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>
        /// A tool may claim the lost capture. Otherwise the canvas takes capture back, unless the
        /// pointer is outside the viewport with the button up, or IsNoCapture is set.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (CurrentTool != null && CurrentTool.OnLostMouseCapture())
                return;
            Point currentPoint = e.GetPosition((IInputElement)MainWindow.sv);
            if (currentPoint.X < 0 || currentPoint.Y < 0 || currentPoint.X > MainWindow.sv.ViewportWidth || currentPoint.Y > MainWindow.sv.ViewportHeight)
            {
                if (e.LeftButton == MouseButtonState.Released)
                {
                    return;
                }
            }
            if (IsNoCapture)
                return;
            this.CaptureMouse();
        }

        /// <summary>
        /// Stylus capture keeps the pen's points coming to this canvas while a stroke is drawn.
        /// </summary>
        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            base.OnPreviewStylusDown(e);

            this.CaptureStylus();
        }

        /// <summary>
        /// Lifting the stylus ends the stroke, just as a mouse release does.
        /// </summary>
        protected override void OnPreviewStylusUp(StylusEventArgs e)
        {
            base.OnPreviewStylusUp(e);
            this.ReleaseStylusCapture();
            IsDrawing = false;
        }

        /// <summary>
        /// A stylus leaving range also ends the stroke, so a pen that goes away without a clean up
        /// event still commits its pixels.
        /// </summary>
        protected override void OnPreviewStylusOutOfRange(StylusEventArgs e)
        {
            base.OnPreviewStylusOutOfRange(e);
            IsDrawing = false;
        }

        protected override void OnPreviewStylusInAirMove(StylusEventArgs e)
        {
            base.OnPreviewStylusInAirMove(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // The stylus is captured whenever the canvas gains focus.
            Stylus.Capture(this);
        }

        public void ChangeLayer(int layer)
        {
            if (CurrentTool != null)
                CurrentTool.OnLayerChanged(layer);
        }

        public void Cut()
        {
            if (CurrentTool != null)
                CurrentTool.CutSelected();
        }

        /// <summary>
        /// Restores painting and drops any tool. The cursor follows the pen's name: "pen" is tested
        /// first, so a name containing both words gets the pen cursor, and other names leave the
        /// cursor unchanged.
        /// </summary>
        public void Turn2DrawingMode()
        {
            LastTool = null;
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable = true;
            if (currPen.GetPenName().ToLower().Contains("pen"))
                this.Cursor = CursorFactory.GetPenCursor();
            else if (currPen.GetPenName().ToLower().Contains("eraser"))
                this.Cursor = CursorFactory.GetEraserCursor();

            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = null;
            UpdateHandShape();
        }

        /// <summary>
        /// Each mode switch below clears the old tool before replacing it and disables the
        /// renderer, so the tool's input does not also paint.
        /// </summary>
        public void Turn2LockSetMode(InkCanvas MostTop)
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new LockSetTool(this, MostTop, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        public void Turn2PologonMode(InkCanvas MostTop)
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new PologonTool(this, MostTop, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        public void Turn2TextMode()
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new TextTool(this, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        public void Turn2SelectMode()
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new RetangleTool(this, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        /// <summary>
        /// The outgoing tool is kept in LastTool before it is cleared. That same cleared object
        /// becomes current again when the insert tool reports it is done.
        /// </summary>
        public void InsertImage(string fileName, InkCanvas mostTop)
        {
            LastTool = CurrentTool;
            canvasMode = CanvasMode.InserImage;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new ImageInsertTool(fileName, this, mostTop, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        /// <summary>
        /// Works the same as the file-name overload, but starts from a bitmap already in memory.
        /// </summary>
        public void InsertImage(WriteableBitmap bitmap, InkCanvas mostTop)
        {
            LastTool = CurrentTool;
            canvasMode = CanvasMode.InserImage;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new ImageInsertTool(bitmap, this, mostTop, PainterCanvas.CurrLayerIdx);
            (this.DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        /// <summary>
        /// True means the renderer is stamping dabs; every Turn2 tool mode sets it false.
        /// </summary>
        public bool getDrawingState()
        {
            return (DynamicRenderer as MilkDynamicRenderer).PaintEnable;
        }

        public void SetDrawingState(bool val)
        {
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable= val;
        }
       

        /// <summary>
        /// Unlike the other mode switches, this one leaves LastTool as it was.
        /// </summary>
        public void Turn2FillMode(System.Windows.Media.Color color)
        {
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new FillingTool(this,PainterCanvas.CurrLayerIdx,color);
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }

        public void Turn2HandMoveMode(ScrollViewer viewer)
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            // UpdateHandShape checks the hand indicator only for this tool.
            CurrentTool = new ScoviewMoveTool(this, viewer);
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable = false;
            UpdateHandShape();
        }



        public void Turn2ColorPickMode()
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            // The picker reports its colour through OnColorPicked, which pushes it to two colour
            // controls on the main window.
            CurrentTool = new ColorPickerTool(this,PainterCanvas.CurrLayerIdx,OnColorPicked);
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable=false;
            UpdateHandShape();
        }

        public void OnColorPicked(Color color)
        {
            MainWindow.mdc.SetSelectedColor(color);
            MainWindow.dsc.SelectedColor = color;
        }

        public void Turn2LineMode(Color color, int penWidth)
        {
            LastTool = null;
            if (CurrentTool != null)
                CurrentTool.Clear();
            CurrentTool = new LineTool(this,PainterCanvas.CurrLayerIdx,penWidth,color);
            (DynamicRenderer as MilkDynamicRenderer).PaintEnable=false;
            UpdateHandShape();
        }

        /// <summary>
        /// The hand indicator is on only while the scroll-move tool is current, and off for every
        /// other tool or no tool.
        /// </summary>
        private void UpdateHandShape()
        {
            if (CurrentTool != null)
            {
                if (CurrentTool is ScoviewMoveTool)
                {
                    GobalVariable.CheckHand(true);
                    
                }
                else
                {
                    GobalVariable.CheckHand(false);

                }
            }
            else
            {
                GobalVariable.CheckHand(false);
            }
        }

        public void Clear()
        {
            if (CurrentTool != null)
                CurrentTool.Clear();
        }

        /// <summary>
        /// Base handling is not called and the stroke is removed. The ink exists only as pixels
        /// already written by the renderer.
        /// </summary>
        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            Strokes.Remove(e.Stroke);
        }

        public void SetBackGroud(WriteableBitmap bitmap)
        {
            // Freezing makes the caller's bitmap read-only from here on, and any later write to it
            // throws.
            bitmap.Freeze();
            this.Background = new ImageBrush(bitmap);
        }

        /// <summary>
        /// Colour changes reach only the current tool; drawing mode ignores them.
        /// </summary>
        public void OnColorChanged(System.Windows.Media.Color color)
        {
            if (this.CurrentTool!=null)
            {
                this.CurrentTool.OnColorChanged(color);                
            }
        }
    }


    /// <summary>
    /// Replaces the default live ink drawing: each call stamps pen dabs along the new points, on
    /// screen and into the layer bytes, and keeps stroke state in DtCanvas's static fields.
    /// </summary>
    class MilkDynamicRenderer : System.Windows.Input.StylusPlugIns.DynamicRenderer
    {
        /// <summary>
        /// When false, OnDraw returns at once, so tool modes draw no ink.
        /// </summary>
        public bool PaintEnable = true;
        /// <summary>
        /// The erase mask of the stroke in progress. An eraser's dabs are gathered into
        /// ImageDrawingVisual through ImageDrawingContext with renderImageBrush; ProcessPenUp
        /// closes and renders it into EraseResult and clears the layer by its alpha.
        /// </summary>
        public static System.Windows.Media.Brush renderImageBrush;
        public static System.Windows.Media.DrawingContext ImageDrawingContext;
        public static System.Windows.Media.DrawingVisual ImageDrawingVisual;
        public static byte[] EraseResult;
        /// <summary>
        /// Frozen so the render thread may use it; null while a pigment pen draws.
        /// </summary>
        private System.Windows.Media.Brush eraseBrush;

        public MilkDynamicRenderer()
            : base()
        {

        }
        /// <summary>
        /// Blends a square ink patch, centred on the point, into the layer bytes. Pixels outside
        /// the layer and ink pixels with zero alpha are skipped. Each uint is read byte by byte as
        /// blue, green, red and alpha in memory order.
        /// </summary>
        unsafe private void DrawByte(Point pt, int width, int height, int stride, byte[] imageData, uint[,] ink)
        {
            int len = ink.GetLength(0);
            // A 21-wide patch at (50,50) starts at (40,40) and covers 40 to 60 on both axes. Only
            // the first dimension is read, so the patch is treated as square.
            int originX = (int)pt.X - len / 2;
            int originY = (int)pt.Y - len / 2;
            int x, y;
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; j < len; j++)
                {
                    x = originX + j;
                    y = originY + i;
                    if (x >= 0 && x < width && y >= 0 && y < height)
                    {
                        uint c = ink[i, j];
                        byte* pc = (byte*)(&c);
                        uint alpha = *(pc + 3);

                        if (alpha != (uint)0)
                        {

                            // Offset is row times stride plus four bytes per pixel. OnDraw passes
                            // width*4 as the stride.
                            int off = y * stride + x * sizeof(int);
                            uint orAlpha = imageData[off + 3];
                            // Standard over blend: ink alpha 128 with ink blue 200 over layer blue
                            // 100 gives (128*200+127*100)/255 = 150.
                            imageData[off + 0] = (byte)(((alpha * (*pc) + (255 - alpha) * imageData[off + 0])) / 255);      //blue
                            imageData[off + 1] = (byte)(((alpha * (*(pc + 1)) + (255 - alpha) * imageData[off + 1])) / 255);     //green
                            imageData[off + 2] = (byte)(((alpha * (*(pc + 2)) + (255 - alpha) * imageData[off + 2])) / 255);     //red
                            // Coverage accumulates. A transparent pixel under alpha 128 becomes
                            // 128, and an opaque pixel stays 255.
                            imageData[off + 3] = (byte)(orAlpha + ((255 - orAlpha) * alpha) / 255);    //alpha
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The visual lives on the UI thread, where ProcessPenUp closes and renders it, and the
        /// renderer may run on its own thread, so the mask is made and drawn there, in order,
        /// through the dispatcher. The brush is white at the eraser's strength; only its alpha
        /// counts in the mask, and the soft eraser's fades to the rim.
        /// </summary>
        private void StartEraseMask()
        {
            eraseBrush = null;
            // Pigment pens keep eraseBrush null, so GatherErase draws nothing for them.
            if (DtCanvas.currPen.GetBlendType() == LanriRo.BlendType.Pigment)
                return;
            // Strength is a percentage: 100 gives alpha 255, and 50 gives 50*255/100 = 127 after
            // integer division.
            Color c = Color.FromArgb((byte)(DtCanvas.currPen.GetLastConc() * 255 / 100), 255, 255, 255);
            Brush brush = DtCanvas.currPen.GetBlendType() == LanriRo.BlendType.SoftErase
                ? (Brush)new RadialGradientBrush(c, Color.FromArgb(0, 255, 255, 255)) : new SolidColorBrush(c);
            brush.Freeze();
            eraseBrush = brush;
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                ImageDrawingVisual = new DrawingVisual();
                ImageDrawingContext = ImageDrawingVisual.RenderOpen();
                renderImageBrush = brush;
            }));
        }

        /// <summary>
        /// Draws an eraser's dab on screen and into the mask. Dabs arriving after ProcessPenUp
        /// has taken the mask are dropped.
        /// </summary>
        private void GatherErase(DrawingContext dc, Rect dab)
        {
            if (eraseBrush == null)
                return;
            // The dab is drawn as the ellipse inscribed in its rectangle, first on the live
            // drawing context.
            dc.DrawEllipse(eraseBrush, null, new Point(dab.X + dab.Width / 2, dab.Y + dab.Height / 2), dab.Width / 2, dab.Height / 2);
            // The same ellipse goes into the mask on the UI thread. Send priority keeps it queued
            // in order after the mask creation from StartEraseMask.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                if (ImageDrawingContext != null)
                    ImageDrawingContext.DrawEllipse(renderImageBrush, null, new Point(dab.X + dab.Width / 2, dab.Y + dab.Height / 2), dab.Width / 2, dab.Height / 2);
            }));
        }

        /// <summary>
        /// The first call of a stroke sets isDrawing and starts a new region and mask. Later calls
        /// prepend lastSp so the stroke continues from the last dab. Both paths interpolate the
        /// points, fit pressures, smooth them, and stamp dabs spaced more than 0.5 px apart.
        /// </summary>
        protected override void OnDraw(System.Windows.Media.DrawingContext dc, StylusPointCollection ps, System.Windows.Media.Geometry geo, System.Windows.Media.Brush b)
        {
            if (!this.PaintEnable)
                return;
            // With no pen chosen yet, a default black pen is created on the first draw.
            if (DtCanvas.currPen == null)
            {
                DtCanvas.currPen = LanriRo.PenFactory.CreatePen("BrushPen", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), 20, 0.25, 0, 1023, 1023);
                // A debug picture of the pen; where the path cannot be written, drawing goes on.
                try
                {
                    System.IO.FileStream file = new System.IO.FileStream("F:\\test.png", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(DtCanvas.currPen.GetBmp(1023)));
                    encoder.Save(file);
                    file.Close();
                }
                catch
                {
                }
            }

            Point startPt = new Point();
            Point endPt = new Point();
            if (DtCanvas.isDrawing)
            {
                #region Good stroke
                List<Point> allpt = new List<Point>();
                List<int> allPres = new List<int>();
                System.Windows.Input.StylusPoint sp = ps[0];

                // Pressure is scaled to 0..1023. Here a factor of 0.5 truncates to 511, while the
                // rounded values used per segment below give 512.
                int currPressure = (int)(sp.PressureFactor * 1023);
                // Inserting the last dab's point into the passed collection makes the first
                // segment run from where the previous call stopped to this call's first point.
                ps.Insert(0, DtCanvas.lastSp);
                for (int i = 0; i < ps.Count - 1; i++)
                {
                    allpt.AddRange(PaintTools.GraphicUtils.BresenhamLine(ps[i].ToPoint(), ps[i + 1].ToPoint()));
                    // Only this segment's points: allPres still ends where the previous segment did.
                    int ptCnt = allpt.Count - allPres.Count;
                    currPressure = (int)Math.Round(ps[i].PressureFactor * 1023);
                    int nextPressure = (int)Math.Round(ps[i + 1].PressureFactor * 1023);
                    int[] pressures = PaintTools.GraphicUtils.FitPressure(currPressure, nextPressure, ptCnt);
                    allPres.AddRange(pressures);
                }
                PaintTools.GraphicUtils.SmoothFilter(ref allpt, ref allPres);
                double dist;
                for (int i = 0; i < allpt.Count; i++)
                {
                    dist = PaintTools.GraphicUtils.CalcDist(DtCanvas.lastDrawPt, allpt[i]);
                    // Dabs within 0.5 px of the last one are skipped, which drops repeated points
                    // after interpolation and smoothing.
                    if (dist > 0.5)
                    {
                        uint[,] ink;
                        WriteableBitmap bmp;
                        DtCanvas.currPen.GetInk(allPres[i], allpt[i].X, allpt[i].Y, out ink, out bmp);
                        // The dab rectangle is a square sized by the bitmap's width. A 21-px
                        // bitmap at (100,100) covers (90,90) to (111,111).
                        startPt.X = (int)(allpt[i].X) - bmp.PixelWidth / 2;
                        startPt.Y = (int)(allpt[i].Y) - bmp.PixelWidth / 2;
                        endPt.X = startPt.X + bmp.PixelWidth;
                        endPt.Y = startPt.Y + bmp.PixelWidth;
                        dc.DrawImage(bmp, new System.Windows.Rect(startPt, endPt));
                        this.GatherErase(dc, new System.Windows.Rect(startPt, endPt));
                        DtCanvas.dirtyRect.Union(new System.Windows.Rect(startPt, endPt));

                        // The on-screen dab is temporary; these bytes are what ProcessPenUp later
                        // republishes and records for undo.
                        this.DrawByte(allpt[i], PainterCanvas.currWidth, PainterCanvas.currHeight, PainterCanvas.currWidth * 4, PainterCanvas.currLayerData, ink);

                        DtCanvas.lastDrawPt = allpt[i];
                        DtCanvas.lastDrawPres = allPres[i];
                    }
                }
                // The point keeps ps[0]'s layout but takes the last dab's position and pressure,
                // so the next call resumes exactly there.
                DtCanvas.lastSp = ps[0];
                DtCanvas.lastSp.X = DtCanvas.lastDrawPt.X;
                DtCanvas.lastSp.Y = DtCanvas.lastDrawPt.Y; 
                // Pressure goes back to a factor: 512 becomes about 0.5.
                DtCanvas.lastSp.PressureFactor = DtCanvas.lastDrawPres / 1023.0f;
                #endregion
                return;
            }
            else
            {
                // Setting the flag routes later calls of this stroke to the continuing branch.
                // Pen-up clears it through DtCanvas.IsDrawing.
                DtCanvas.isDrawing = true;
                // The stroke's region starts at its first point and grows by each dab's rectangle;
                // pen-up records it in the undo history.
                DtCanvas.dirtyRect = new System.Windows.Rect(ps[0].ToPoint(), new Size());
                // An eraser starts a new mask for this stroke.
                this.StartEraseMask();
                #region Good stroke
                List<Point> allpt = new List<Point>();
                List<int> allPres = new List<int>();
                System.Windows.Input.StylusPoint sp = ps[0];

                int currPressure = (int)(sp.PressureFactor * 1023);

                for (int i = 0; i < ps.Count - 1; i++)
                {
                    allpt.AddRange(PaintTools.GraphicUtils.BresenhamLine(ps[i].ToPoint(), ps[i + 1].ToPoint()));
                    // Only this segment's points: allPres still ends where the previous segment did.
                    int ptCnt = allpt.Count - allPres.Count;
                    currPressure = (int)Math.Round(ps[i].PressureFactor * 1023);
                    int nextPressure = (int)Math.Round(ps[i + 1].PressureFactor * 1023);
                    int[] pressures = PaintTools.GraphicUtils.FitPressure(currPressure,nextPressure,ptCnt);
                   
              
                    allPres.AddRange(pressures);
                    
                }
                #region penDown
                // A single point yields no segments, so it is added directly and a tap still
                // stamps one dab.
                if (allpt.Count == 0)//add this condition in case it crashes when there is only a single point
                {
                    allpt.Add(ps[0].ToPoint());
                    allPres.Add((int)Math.Round(ps[0].PressureFactor * 1023));
                }
                #endregion

                PaintTools.GraphicUtils.SmoothFilter(ref allpt, ref allPres);
                double dist;
                for (int i = 0; i < allpt.Count; i++)
                {
                    dist = PaintTools.GraphicUtils.CalcDist(DtCanvas.lastDrawPt, allpt[i]);
                    if (dist > 0.5)
                    {
                        uint[,] ink;
                        WriteableBitmap bmp;
                        DtCanvas.currPen.GetInk(allPres[i], allpt[i].X, allpt[i].Y, out ink, out bmp);
                        startPt.X = (int)(allpt[i].X) - bmp.PixelWidth / 2;
                        startPt.Y = (int)(allpt[i].Y) - bmp.PixelWidth / 2;
                        endPt.X = startPt.X + bmp.PixelWidth;
                        endPt.Y = startPt.Y + bmp.PixelWidth;
                        dc.DrawImage(bmp, new System.Windows.Rect(startPt, endPt));
                        this.GatherErase(dc, new System.Windows.Rect(startPt, endPt));
                        DtCanvas.dirtyRect.Union(new System.Windows.Rect(startPt, endPt));
               
                        this.DrawByte(allpt[i], PainterCanvas.currWidth, PainterCanvas.currHeight, PainterCanvas.currWidth * 4, PainterCanvas.currLayerData, ink);
                        DtCanvas.lastDrawPt = allpt[i];
                        DtCanvas.lastDrawPres = allPres[i];
                    }
                }
                // Same handoff as the continuing branch: the next call starts from the last
                // stamped dab.
                DtCanvas.lastSp = ps[0];
                DtCanvas.lastSp.X = DtCanvas.lastDrawPt.X;
                DtCanvas.lastSp.Y = DtCanvas.lastDrawPt.Y;
                DtCanvas.lastSp.PressureFactor = DtCanvas.lastDrawPres / 1023.0f;
                #endregion
            }
        }
    }
}
