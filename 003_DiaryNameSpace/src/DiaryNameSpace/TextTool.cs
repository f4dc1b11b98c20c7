using System;
using System.Globalization;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PaintTools;

namespace DiaryNameSpace
{
    /// <summary>
    /// Text tool. A click on the canvas opens TextInputDialog with its top-left corner at the
    /// click; while it is open the text is previewed as a TextStroke, and when it closes the text
    /// is drawn into the current layer data in the chosen colour and recorded for undo.
    /// </summary>
    internal class TextTool : Tool
    {
        private DtCanvas canvas;
        private int layer;
        private Cursor textCursor = CursorFactory.GetTextToolCursor();
        private Point basePoint;    //文字的左上角

        public TextTool(DtCanvas canvas, int layer)
        {
            this.canvas = canvas;
            this.layer = layer;
        }

        public override bool OnMove(Point pt)
        {
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Cursor = textCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }
            return base.OnMove(pt);
        }

        /// <summary>
        /// The dialog is modal, so DtCanvas syncs the shortcut panel with the dialog's choices
        /// right after this returns. Capture is released and blocked meanwhile, as for the other
        /// dialogs over the canvas.
        /// </summary>
        public override bool OnUp(Point pt)
        {
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                basePoint = new Point((int)pt.X, (int)pt.Y);
                canvas.IsNoCapture = true;
                canvas.ReleaseMouseCapture();
                TextInputDialog dialog = new TextInputDialog(OnTextChanged, OnTextClosed);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
                canvas.IsNoCapture = false;
            }
            return base.OnUp(pt);
        }

        public override void OnLayerChanged(int layer)
        {
            this.layer = layer;
        }

        //预览文字；position 为 -1 时显示光标
        private void OnTextChanged(string text, string fontFamily, float fontSize, bool Bold, bool XieTi, Color color, int position)
        {
            canvas.Strokes.Clear();
            // Stroke rejects an empty point collection; TextStroke draws from basePoint instead.
            StylusPointCollection collection = new StylusPointCollection();
            collection.Add(new StylusPoint(basePoint.X, basePoint.Y));
            canvas.Strokes.Add(new TextStroke(collection, canvas.DefaultDrawingAttributes, position == -1 ? text + "|" : text,
                basePoint, fontFamily, fontSize, Bold, XieTi));
        }

        //关闭对话框时把文字画入图层
        private void OnTextClosed(string text, string fontFamily, float fontSize, bool Bold, bool XieTi, Color color, int position)
        {
            canvas.Strokes.Clear();
            if (String.IsNullOrEmpty(text))
            {
                return;
            }
            // Laid out at 1 pixel per DIP, as it is rendered into a 96 dpi bitmap.
            FormattedText ft = new FormattedText(text, new CultureInfo("en-us"), FlowDirection.LeftToRight,
                new Typeface(new FontFamily(fontFamily), XieTi ? FontStyles.Italic : FontStyles.Normal,
                    Bold ? FontWeights.Bold : FontWeights.Normal, new FontStretch()),
                fontSize, new SolidColorBrush(color), 1.0);

            // The text's box, one column wider for an italic overhang, clipped to the layer.
            Rect box = new Rect(basePoint.X, basePoint.Y, Math.Ceiling(ft.WidthIncludingTrailingWhitespace) + 1, Math.Ceiling(ft.Height));
            box.Intersect(new Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight));
            Int32Rect destRect = new Int32Rect((int)box.X, (int)box.Y, (int)box.Width, (int)box.Height);
            if (destRect.Width == 0 || destRect.Height == 0)
            {
                return;
            }

            // As in LineTool: the layer pixels under the box are drawn first, the text over them,
            // and the Pbgra32 result is turned back into Bgra32 bytes for the layer.
            int stride = destRect.Width * 4;
            byte[] area = new byte[stride * destRect.Height];
            for (int y = 0; y < destRect.Height; y++)
            {
                Buffer.BlockCopy(PainterCanvas.currLayerData, ((destRect.Y + y) * PainterCanvas.currWidth + destRect.X) * 4, area, y * stride, stride);
            }
            WriteableBitmap under = new WriteableBitmap(destRect.Width, destRect.Height, 96, 96, PixelFormats.Bgra32, null);
            under.WritePixels(new Int32Rect(0, 0, destRect.Width, destRect.Height), area, stride, 0);
            under.Freeze();

            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            dc.DrawImage(under, new Rect(0, 0, destRect.Width, destRect.Height));
            dc.DrawText(ft, new Point(basePoint.X - destRect.X, basePoint.Y - destRect.Y));
            dc.Close();
            RenderTargetBitmap target = new RenderTargetBitmap(destRect.Width, destRect.Height, 96, 96, PixelFormats.Pbgra32);
            target.Render(dv);
            new FormatConvertedBitmap(target, PixelFormats.Bgra32, null, 0).CopyPixels(area, stride, 0);
            for (int y = 0; y < destRect.Height; y++)
            {
                Buffer.BlockCopy(area, y * stride, PainterCanvas.currLayerData, ((destRect.Y + y) * PainterCanvas.currWidth + destRect.X) * 4, stride);
            }

            WriteableBitmap change = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
            change.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            change.Freeze();
            PainterCanvas.currImageCtrl.Source = change;
            PainterCanvas.currPreviewImage.Source = change;

            //保存图像修改记录，再同步缓冲buffer
            GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, destRect, layer);
            GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, destRect);
            GobalVariable.EditingDiary.UpdatePreview(GobalVariable.CurrentIndex, -1);
        }
    }
}
