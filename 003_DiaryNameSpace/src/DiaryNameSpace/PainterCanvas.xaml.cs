/*
 * Hosts a two-layer paint surface whose layers are BGRA byte arrays, four bytes per pixel and
 * width*height*4 bytes each, shown through frozen WriteableBitmaps in the TopImage and BottomImage
 * controls. ChangeLayer points a set of static "current" fields at the active layer's array, back
 * buffer, bitmap and image controls. Flips, layer swaps and display refreshes then work through
 * those fields. SetContent loads a frame's layer arrays, and Clear drops every reference. Strokes,
 * modes and tools go to RenderCanvas, and pen creation goes to DtCanvas.currPen through
 * PenFactory.
 */
using static Management.Diary;
using PaintTools;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanriRo;
namespace DiaryNameSpace
{
    /// <summary>
    /// PainterCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class PainterCanvas :UserControl
    {
        /// <summary>
        /// Pixel array of the active layer, and the same array object as paintLayerData1 or
        /// paintLayerData2 after ChangeLayer, so writes through it change that layer.
        /// </summary>
        public static byte[] currLayerData = null;
        /// <summary>
        /// Back buffer of the active layer. XFilp and YFilp copy the edited pixels into it as their
        /// last step.
        /// </summary>
        public static byte[] currBackBufData = null;
        /// <summary>
        /// Bitmap shown for the active layer. It is frozen once displayed, so the flip methods
        /// build a new one instead of writing into it.
        /// </summary>
        public static WriteableBitmap currBitmap = null;
        /// <summary>
        /// Image control of the active layer, either TopImage or BottomImage. It is set by
        /// ChangeLayer from UserControl_Initialized onward, and Clear and UpdateDisplay use it
        /// without a null check.
        /// </summary>
        public static Image currImageCtrl = null;
        public static Image currPreviewImage = null;
        public static WriteableBitmap backgroundBmp = null;
        public static byte[] bgBmpData = null;
        public static byte[] blendBmp = null;
        /// <summary>
        /// Unscaled canvas size in pixels, kept in step with CanvasWidth and CanvasHeight by their
        /// setters. All pixel index arithmetic uses these values.
        /// </summary>
        public static int currWidth;
        public static int currHeight;
        /// <summary>
        /// 当前画布感应压力模式
        /// <para/>
        /// <value>true:使用压力感应模式</value>
        /// <para/>
        /// <value>false:使用均匀压力模式</value>
        /// </summary>
        public static bool isFeelPressure = true;
        /// <summary>
        /// Visibility flags for the two layers. When one is false, UpdateDisplay and
        /// ForceUpdateDisplay leave that layer's main image control empty.
        /// </summary>
        public static bool isTopVisual = true;
        public static bool isBottomVisual = true;
        /// <summary>
        /// Layer 0 (top) and layer 1 (bottom) pixel arrays. SetContent assigns the frame's own
        /// arrays here without copying, so edits land in the frame.
        /// </summary>
        public static byte[] paintLayerData1;
        public static byte[] paintLayerData2;
        public WriteableBitmap paintImage1;
        public WriteableBitmap paintImage2;
        public byte[] backLayerBufData1;
        public byte[] backLayerBufData2;
        private Tool currentTool;
        public static int CurrLayerIdx = 0;
        /// <summary>
        /// Preview controls set by SetPreviewImage. UpdateDisplay assigns to both without a null
        /// check, so they must be set before it runs.
        /// </summary>
        public static Image ImagePreviewTop;
        public static Image ImagePreviewBottom;
        private int canvasWidth;
        private int canvasHeight;
        /// <summary>
        /// Forwards to RenderCanvas, which holds the active tool.
        /// </summary>
        public Tool CurrentTool
        {
            get
            {
                return this.RenderCanvas.CurrentTool;
            }
            set
            {
                this.RenderCanvas.CurrentTool = value;
            }
        }

        public Color currPenColor = Color.FromArgb(255,0,0,0);

        private double currZoomScale=1;
        /// <summary>
        /// Setting the scale immediately reapplies it through Zooming.
        /// </summary>
        public double CurrZoomScale
        {
            get { return currZoomScale; }
            set { currZoomScale= value;Zooming(); }
        }
        public int CanvasWidth
        {
            get { return canvasWidth; }
            // Sets Width to the unscaled size. SetSize follows these setters with Zooming, which
            // applies the current scale again.
            set { canvasWidth = value;this.Width= (double)canvasWidth;currWidth = canvasWidth; }
        }
        public int CanvasHeight
        {
            get { return canvasHeight; }
            set { canvasHeight = value; this.Height= (double)canvasHeight;currHeight = canvasHeight; }
        }
        public PainterCanvas()
        {
            InitializeComponent();
        }
        public void SetPreviewImage(Image top,Image bottom)
        {
            ImagePreviewTop = top;
            ImagePreviewBottom = bottom;
        }
        /// <summary>
        /// Replaces the canvas contents with a frame. The order matters: the layer arrays and new
        /// bitmaps must exist before ChangeLayer, so the current-layer fields point at them and not
        /// at the previous frame's objects.
        /// </summary>
        public void SetContent(OneFrame frame)
        {
            if (frame == null)
                return;
            this.RenderCanvas.Clear();
            frame.IsClear = false;
            SetSize(frame.width, frame.height);
            paintLayerData1 = frame.paintLayerBmp1;
            paintLayerData2 = frame.paintLayerBmp2;
            // Back buffers start as copies of the loaded pixels, unlike the layer arrays, which
            // are shared with the frame.
            backLayerBufData1 = (byte[])paintLayerData1.Clone();
            backLayerBufData2 = (byte[])paintLayerData2.Clone();
            paintImage1 = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
            paintImage2 = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
            currBitmap = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
                // After this call, currBitmap refers to paintImage1 or paintImage2, so the next
                // WritePixels fills the active layer's bitmap. The stride is width*4 for Bgra32,
                // for example 40 bytes per row at width 10.
                ChangeLayer(CurrLayerIdx);
                currBitmap.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), currLayerData, currBitmap.BackBufferStride, 0);
                paintImage1.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), paintLayerData1, paintImage1.BackBufferStride, 0);
                paintImage2.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), paintLayerData2, paintImage2.BackBufferStride, 0);
            // Freezes and shows the freshly filled bitmaps, which makes them read-only from here
            // on.
            UpdateDisplay();
            DtCanvas.isDrawing = false;
        }

        /// <summary>
        /// Releases all pixel data, bitmaps and image sources, including the static renderer
        /// objects in MilkDynamicRenderer. ImagePreviewBottom is cleared only when ImagePreviewTop
        /// is set, because SetPreviewImage assigns the two together.
        /// </summary>
        public void Clear()
        {
            this.RenderCanvas.Clear();
            this.TopImage.Source = null;
            this.BottomImage.Source = null;
            currImageCtrl.Source = null;
            if (currPreviewImage != null)
            {
                currPreviewImage.Source = null;
            }
            if (ImagePreviewTop != null)
            {
                ImagePreviewTop.Source = null;
                ImagePreviewBottom.Source = null;
            }
            currLayerData = null;
            currBackBufData = null;
            currBitmap = null;
            backgroundBmp = null;
            bgBmpData = null;
            blendBmp = null;
            
            
            paintLayerData1 = null;
            paintLayerData2 = null;
            paintImage1 = null;
            paintImage2 = null;
            backLayerBufData1 = null;
            backLayerBufData2 = null;
            MilkDynamicRenderer.ImageDrawingContext = null;
            MilkDynamicRenderer.renderImageBrush = null;
            MilkDynamicRenderer.ImageDrawingVisual = null;
            MilkDynamicRenderer.EraseResult  = null;
        }
        /// <summary>
        /// Runs before any content exists. It selects the top layer so the current-layer control
        /// fields are non-null, and sets a 10x10 placeholder size; the layer arrays are still null
        /// at this point.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            ChangeLayer(0);
            SetSize(10, 10);
        }

        //=============================界面刷新操作================================
        public void UpdateDisplay()
        {
            if (isTopVisual && paintImage1 != null)
            {
                paintImage1.Freeze();
                this.TopImage.Source = paintImage1;
            }
            else
            {
                this.TopImage.Source = null;
            }
            ImagePreviewTop.Source = paintImage1;

            if (isBottomVisual && paintImage2 != null)
            {
                paintImage2.Freeze();
                this.BottomImage.Source = paintImage2;
            }
            else
            {
                this.BottomImage.Source = null;
            }
            ImagePreviewBottom.Source = paintImage2;
            if (currBitmap != null)
            {
                currBitmap.Freeze();
                currImageCtrl.Source = currBitmap;
            }
        }
        /// <summary>
        /// Rebuilds each shown bitmap from its byte array, for use after the arrays were changed in
        /// place. The frozen bitmaps cannot be updated, so new ones are allocated. A hidden or null
        /// layer keeps its existing bitmap object.
        /// </summary>
        public void ForceUpdateDisplay()
        {
            if (isTopVisual && paintImage1 != null)
            {
                paintImage1 = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
                paintImage1.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), paintLayerData1, paintImage1.BackBufferStride, 0);
                paintImage1.Freeze();
                this.TopImage.Source = paintImage1;
            }
            else
            {
                this.TopImage.Source = null;
            }
            if (ImagePreviewTop != null&& paintImage1 != null)
            {
                ImagePreviewTop.Source = paintImage1;
            }

            if (isBottomVisual && paintImage2 != null)
            {
                paintImage2 = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
                paintImage2.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), paintLayerData2, paintImage2.BackBufferStride, 0);
                paintImage2.Freeze();
                this.BottomImage.Source = paintImage2;
            }
            else
            {
                this.BottomImage.Source = null;
            }
            if (ImagePreviewBottom != null && paintImage2 != null)
            {
                ImagePreviewBottom.Source = paintImage2;
            }
            if (currBitmap != null)
            {
                currBitmap = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
                currBitmap.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), currLayerData, currBitmap.BackBufferStride, 0);
                currBitmap.Freeze();
                currImageCtrl.Source = currBitmap;
            }
        }

        /// <summary>
        /// Only 0 and 1 are handled; any other index leaves every current-layer field unchanged.
        /// The RenderCanvas Z-index is 3 for the top layer and 1 for the bottom, so the live
        /// drawing surface is stacked according to the active layer.
        /// </summary>
        public void ChangeLayer(int layerIdx)//0为上；1为下
        {
            switch (layerIdx)
            {
                case 0:
                    CurrLayerIdx = 0;
                    this.RenderCanvas.ChangeLayer(0);
                    currLayerData = paintLayerData1;
                    currBackBufData = backLayerBufData1;
                    currImageCtrl = TopImage;
                    currPreviewImage = ImagePreviewTop;
                    currBitmap = paintImage1;
                    Canvas.SetZIndex(this.RenderCanvas, 3);
                    break;
                case 1:
                    CurrLayerIdx = 1;
                    this.RenderCanvas.ChangeLayer(1);
                    currLayerData = paintLayerData2;
                    currBackBufData = backLayerBufData2;
                    currImageCtrl = BottomImage;
                    currPreviewImage = ImagePreviewBottom;
                    currBitmap = paintImage2;
                    Canvas.SetZIndex(this.RenderCanvas, 1);
                    break;
                default:
                    break;
            }
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // Capturing on every move keeps mouse events going to RenderCanvas even when the
            // pointer leaves its bounds mid-stroke.
            this.RenderCanvas.CaptureMouse();
        }
        /// <summary>
        /// Scales the control's own layout size so containers see the zoomed extent. The children
        /// keep their unscaled size and are scaled by RenderTransform. For example, 800x600 at
        /// scale 1.5 gives a 1200x900 layout size.
        /// </summary>
        public void Zooming()
        {
            this.Width = CanvasWidth * currZoomScale;
            this.Height = CanvasHeight * currZoomScale;
            RenderCanvas.RenderTransform = new ScaleTransform(currZoomScale, currZoomScale);
            TopImage.RenderTransform = new ScaleTransform(currZoomScale, currZoomScale);
            BottomImage.RenderTransform = new ScaleTransform(currZoomScale, currZoomScale);
            BackgroundImage.RenderTransform = new ScaleTransform(currZoomScale, currZoomScale);
            MostUpCanvas.RenderTransform = new ScaleTransform(currZoomScale, currZoomScale);
        }
        /// <summary>
        /// Resets the transform on RenderCanvas and TopImage only. BottomImage, BackgroundImage and
        /// MostUpCanvas keep their scale.
        /// </summary>
        public void DisableZooming()
        {
             RenderCanvas.RenderTransform=null;
             TopImage.RenderTransform =null;
        }

        /// <summary>
        /// Gives every stacked child the same unscaled pixel size so the layers line up, then
        /// reapplies the zoom on top.
        /// </summary>
        public void SetSize(int width ,int height)
        {
            CanvasWidth = width;
            CanvasHeight = height;
            TopImage.Width = width;
            TopImage.Height = height;
            BottomImage.Width = width;
            BottomImage.Height = height;

            BackgroundImage.Width = width;
            BackgroundImage.Height = height;

            RenderCanvas.Width = width;
            RenderCanvas.Height = height;

            MostUpCanvas.Width = width;
            MostUpCanvas.Height = height;
            Zooming();
        }

        /// <summary>
        /// Composites the color over opaque white and returns a fully opaque result, truncating
        /// each channel to a byte. For example, black at A=128 gives 0*128/255 + (127/255)*255 =
        /// 127 for R, G and B.
        /// </summary>
        private Color FlattenOnWhite(Color color)
        {
            double alpha = (double)color.A / 255;
            return new Color() { A = 255, B = (byte)((double)color.B * alpha + (1 - alpha) * 255), G = (byte)((double)color.G * alpha + (1 - alpha) * 255), R = (byte)((double)color.R * alpha + (1 - alpha) * 255) };
        }

        /// <summary>
        /// 更改笔刷
        /// </summary>
        /// <param name="brushName">笔刷的名称标识符字符串</param>
        /// <param name="brushColor">笔刷的颜色</param>
        /// <param name="brushWid">笔刷的大小，[1,100],35是标准大小</param>
        /// <param name="concentration">笔刷的浓度,[0,100]</param>
        /// <param name="minPresBound">压力下限</param>
        /// <param name="maxPresBound">压力上限</param>
        /// <param name="maxPres">满压压力值</param>
        public void ChangePen(string brushName, Color brushColor, int? brushWid, int? concentration, int minPresBound, int maxPresBound, int maxPres)
        {
            // Concentration 0..100 becomes a 0..1 fraction, for example 35 becomes 0.35. Null
            // stays null and is passed to the factory as such.
            this.Cursor = CursorFactory.GetPenCursor();
            double? con = concentration == null ? null : ((double?)concentration / 100);
            // An empty name keeps the current pen's kind, or falls back to "Pencil" when no pen
            // exists yet.
            if (brushName == "")
            {
                if (DtCanvas.currPen != null)
                {
                    brushName = DtCanvas.currPen.GetPenName();
                }
                else
                {
                    brushName = "Pencil";
                }
            }
            DtCanvas.currPen = PenFactory.CreatePen(brushName, FlattenOnWhite(brushColor), brushWid, con, minPresBound, maxPresBound, maxPres);
            // Only Pigment pens update the stroke demo image, using the bitmap returned by GetInk;
            // the ink array is not used here.
            if (DtCanvas.currPen.GetBlendType() == BlendType.Pigment)
            {
                uint[,] arr;
                WriteableBitmap wbmp;
                DtCanvas.currPen.GetInk(1023, 0, 0, out arr, out wbmp);
                DrawingShortcut.StrokeDemoImage.Source = wbmp;
            }
        }

        /// <summary>
        /// Each mode switch below resets the cursor to an arrow and hands the mode to RenderCanvas.
        /// Modes that draw overlays receive MostUpCanvas as their surface.
        /// </summary>
        public void Turn2TextMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2TextMode();
        }
        public void Turn2BrushMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2DrawingMode();
        }
        public void Turn2MoveSelectMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2SelectMode();
        }
        public void Turn2LockSetMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2LockSetMode(this.MostUpCanvas);
        }
        public void Turn2PologonMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2PologonMode(this.MostUpCanvas);
        }
        public void InsertImage(string fileName)
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.InsertImage(fileName,this.MostUpCanvas);
        }
        public void InsertImage(WriteableBitmap bitmap)
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.InsertImage(bitmap, this.MostUpCanvas);
        }
        public void Turn2ColorPickMode()
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2ColorPickMode();
        }
        public void Turn2FillMode(Color color)
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2FillMode(color);
        }
        public void Turn2HandMoveMode(ScrollViewer viewer)
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2HandMoveMode(viewer);
        }
        public void Turn2LineMode(Color color, int penWidth)
        {
            this.RenderCanvas.Cursor = Cursors.Arrow;
            this.RenderCanvas.Turn2LineMode(color, penWidth);
        }
        public void OnColorChanged(Color color)
        {
            this.RenderCanvas.OnColorChanged(color);
        }
        /// <summary>
        /// Mirrors the active layer left to right in place by swapping 4-byte pixels j and
        /// width-1-j in each row. At width 5, j runs over 0 and 1, swapping 0 with 4 and 1 with 3,
        /// and the middle pixel stays.
        /// </summary>
        public void XFilp()
        {
            if (currLayerData == null || currHeight <= 0 || currWidth <= 0)
                return;
            for (int i = 0; i < currHeight; i++) 
            {
                for (int j = 0; j < currWidth/ 2; j++) 
                {
                    byte temptB = currLayerData[i * currWidth * 4 + j * 4];
                    byte temptG = currLayerData[i * currWidth * 4 + j * 4 + 1];
                    byte temptR = currLayerData[i * currWidth * 4 + j * 4 + 2];
                    byte temptA = currLayerData[i * currWidth * 4 + j * 4 + 3];
                    currLayerData[i * currWidth * 4 + j * 4] = currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4];
                    currLayerData[i * currWidth * 4 + j * 4+1] = currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+1];
                    currLayerData[i * currWidth * 4 + j * 4+2] = currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+2];
                    currLayerData[i * currWidth * 4 + j * 4+3] = currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+3];
                    currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4]= temptB ;
                    currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+1] = temptG;
                    currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+2] = temptR;
                    currLayerData[i * currWidth * 4 + (currWidth - j-1) * 4+3] = temptA;
                }
            }
            // A new bitmap is required because the shown one is frozen. currPreviewImage is used
            // without a null check, so SetPreviewImage must have run before the layer was chosen.
            currBitmap = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
            currBitmap.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), currLayerData, currBitmap.BackBufferStride, 0);
            currBitmap.Freeze();
            currImageCtrl.Source = currBitmap;
            currPreviewImage.Source = currBitmap;
            GC.Collect();
            if (GobalVariable.EditingDiary!=null)
            {
                GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex,-1);
            }
            // The flag true marks this as the horizontal flip in the history record; YFilp passes
            // false.
            GobalVariable.undoredo.SaveXYFilpHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, CurrLayerIdx, true);
            // Brings the back buffer in line with the flipped pixels. It runs after the history
            // entry is saved.
            GraphicUtils.CopyPixelData(currBackBufData, currLayerData, currWidth*4, new Int32Rect(0, 0, currWidth, currHeight));
        }
        /// <summary>
        /// Mirrors the active layer top to bottom by swapping whole rows i and height-1-i through a
        /// one-row temporary. At height 5, rows 0 and 4 swap, rows 1 and 3 swap, and row 2 stays.
        /// </summary>
        public void YFilp() 
        {
            if (currLayerData == null || currHeight <= 0 || currWidth <= 0)
                return;
            byte[] tempt = new byte[currWidth*4];
            for (int i = 0; i < currHeight / 2; i++) 
            {
                int index1 = i * currWidth *4;
                int index2 = (currHeight-i-1) *currWidth *4;
                for (int k = 0; k < currWidth * 4; k++) 
                {
                    tempt[k] = currLayerData[index1 + k];
                }
                for (int k = 0; k < currWidth * 4; k++) 
                {
                    currLayerData[index1 + k] = currLayerData[index2 + k];
                }
                for (int k = 0; k < currWidth * 4; k++)
                {
                    currLayerData[index2 + k] =tempt[k];
                }
            }
            currBitmap = new WriteableBitmap(currWidth, currHeight, 96, 96, PixelFormats.Bgra32, null);
            currBitmap.WritePixels(new Int32Rect(0, 0, currWidth, currHeight), currLayerData, currBitmap.BackBufferStride, 0);
            currBitmap.Freeze();
            currImageCtrl.Source = currBitmap;
            currPreviewImage.Source = currBitmap;
            GC.Collect();
            if (GobalVariable.EditingDiary!=null)
            {
                GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex,-1);
            }
            GobalVariable.undoredo.SaveXYFilpHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, CurrLayerIdx, false);
            GraphicUtils.CopyPixelData(currBackBufData, currLayerData, currWidth*4, new Int32Rect(0, 0, currWidth, currHeight));
        }
        /// <summary>
        /// Exchanges the contents, not the references, of the two layer arrays and their back
        /// buffers byte by byte. Any holder of these arrays, such as the loaded frame, sees the
        /// swap. The loop assumes all four arrays have the same length.
        /// </summary>
        public void LayerSwitch()
        {
            if (currLayerData == null || currHeight <= 0 || currWidth <= 0)
                return;
            for (int i = 0; i < paintLayerData1.Length; i++) 
            {
                byte temp= paintLayerData1[i];
                paintLayerData1[i] = paintLayerData2[i];
                paintLayerData2[i] = temp;

                temp = backLayerBufData1[i];
                backLayerBufData1[i] = backLayerBufData2[i];
                backLayerBufData2[i] = temp;
            }
            // The arrays changed while their bitmaps stayed frozen, so the display must be rebuilt
            // from the bytes.
            ForceUpdateDisplay();
            GC.Collect();
            if (GobalVariable.EditingDiary != null)
            {
                GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex, -1);
            }
            GobalVariable.undoredo.SaveSwitchLayerHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex);
        }
        /// <summary>
        /// Forwards the cut operation to RenderCanvas.
        /// </summary>
        public void Cut() 
        {
            this.RenderCanvas.Cut();
        }
    }
}
