/*
 * Maps a pen name to a new PaintPen subtype, passing colour, optional width and concentration, and
 * the pressure bounds to its constructor unchanged.
 */
using System;
using System.Windows.Media;

namespace LanriRo
{
    class PenFactory
    {
        public static PaintPen CreatePen(string penName,
                                         Color penColor ,
                                         int ? penWidth ,
                                         double ? concentration ,
                                         int minPresBound,
                                         int maxPresBound,
                                         int maxPressure)
        {    
            // Forces a full collection and waits for finalizers before every pen is built, so each
            // call pays that cost.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Names match exactly and case-sensitively; a null name falls through to default.
            switch(penName)
            {
                case "FountainPen": return new FountainPen(penColor,penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "BrushPen": return new BrushPen(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "SoftEraser": return new SoftEraser(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "HardEraser": return new HardEraser(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "CrayonPen": return new CrayonPen(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "Pencil": return new Pencil(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                case "HardPencil": return new HardPencil(penColor,  penWidth, concentration, minPresBound, maxPresBound, maxPressure);
                // Any unrecognised name raises a plain Exception instead of returning null.
                default:
                    throw new Exception("未知的笔刷种类!");
            }
        }
    }
}
