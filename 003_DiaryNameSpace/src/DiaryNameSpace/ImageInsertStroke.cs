using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DiaryNameSpace
{
    /// <summary>
    /// Preview of an image being inserted: draws the image scaled into destRect instead of ink.
    /// ImageInsertTool makes a new one for every move or resize.
    /// </summary>
    public class ImageInsertStroke : Stroke
    {
        private WriteableBitmap image;
        private Rect destRect;

        public ImageInsertStroke(StylusPointCollection points, DrawingAttributes da, WriteableBitmap image, Rect destRect)
            : base(points, da)
        {
            this.image = image;
            this.destRect = destRect;
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (image != null)
            {
                drawingContext.DrawImage(image, destRect);
            }
        }
    }
}
