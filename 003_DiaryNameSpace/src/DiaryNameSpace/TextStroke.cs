/*
 * Draws a text label as an ink stroke. The constructor stores the string, drawing position, font
 * family, size and the bold and XieTi flags. DrawCore renders that text at the stored point
 * instead of drawing ink, and the stylus points and drawing attributes only go to the base Stroke.
 */
#pragma warning disable 1570

using System;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using PaintTools;

namespace DiaryNameSpace
{
    public class TextStroke : Stroke
    {
        private String txt;

        private String family;

        private Point postion = new Point();

        private float size;

        private bool Bold;

        private bool XieTi;

        public TextStroke(StylusPointCollection points, DrawingAttributes da, String txt, Point p, String fontFamily, float fontSize, bool Bold, bool XieTi)
            :
            base(points, da)
        {
            this.txt = txt;
            this.postion = p;
            this.family = fontFamily;
            this.size = fontSize;
            this.Bold = Bold;
            this.XieTi = XieTi;
        }

        protected override void DrawCore(System.Windows.Media.DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            // Text is always opaque black; the drawingAttributes passed to DrawCore are not used.
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb((byte)255, (byte)0, (byte)0, (byte)0));
            brush.Opacity = 1.0f;
            // Culture and flow direction are fixed to en-us and left to right. XieTi selects the
            // italic style and Bold selects the bold weight.
            FormattedText ft = new FormattedText(txt, new System.Globalization.CultureInfo("en-us"),
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(new FontFamily(String.IsNullOrEmpty(this.family) ? "this.family" : this.family),
                    XieTi ? FontStyles.Italic : FontStyles.Normal,
                    Bold ? FontWeights.Bold : FontWeights.Normal,
                    new FontStretch()),
                size, brush);

            drawingContext.DrawText(ft, postion);
        }



    }

}
