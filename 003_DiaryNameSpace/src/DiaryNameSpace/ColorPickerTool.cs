using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DiaryNameSpace
{
    /// <summary>
    /// Colour picker (吸色管). A click reads the pixel under the pointer from the tool's layer and
    /// hands its colour to the callback; the layer itself is not changed.
    /// </summary>
    public class ColorPickerTool : Tool
    {
        private DtCanvas canvas;
        private int layer;
        private Action<Color> colorPicked;
        private Cursor pickerCursor = CursorFactory.GetColorPickerToolCursor();

        public ColorPickerTool(DtCanvas canvas, int layer, Action<Color> colorPicked)
        {
            this.canvas = canvas;
            this.layer = layer;
            this.colorPicked = colorPicked;
        }

        public override bool OnDown(Point pt)
        {
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                // Layer 0 is the top layer, 1 the bottom one; both are Bgra32 with row stride
                // width*4.
                byte[] data = layer == 0 ? PainterCanvas.paintLayerData1 : PainterCanvas.paintLayerData2;
                int off = (int)pt.Y * PainterCanvas.currWidth * 4 + (int)pt.X * 4;
                colorPicked(Color.FromArgb(data[off + 3], data[off + 2], data[off + 1], data[off]));
            }
            return base.OnDown(pt);
        }

        public override bool OnMove(Point pt)
        {
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Cursor = pickerCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }
            return base.OnMove(pt);
        }

        public override void OnLayerChanged(int layer)
        {
            this.layer = layer;
        }
    }
}
