/*
 * Defines an ink stroke that draws PologonTool.selectImage into its bounds instead of ink, and
 * draws nothing while that image is null. The bounds are taken once at construction, so later
 * point changes don't move the image.
 */
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;

namespace DiaryNameSpace
{
    class PologonImageStroke:Stroke
    {
        public Rect rect;
        private StylusPointCollection spc;

        public PologonImageStroke(StylusPointCollection points, DrawingAttributes da):base(points,da)
        {
            this.spc = points;
            rect = GetBounds();
        }

        protected override void DrawCore(DrawingContext drawingContext,
          DrawingAttributes drawingAttributes)
        {
            if (PologonTool.selectImage != null)
            {
                drawingContext.DrawImage(PologonTool.selectImage, rect);
            }
            
            
        }
    }
}
