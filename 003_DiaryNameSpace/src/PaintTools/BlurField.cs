using System.Windows;

namespace PaintTools
{
    /// <summary>
    /// 模糊核: the weights Field[y, x], its Size (width, height) and the Centre cell it is laid on.
    /// </summary>
    class BlurField
    {
        public Point Centre { get; set; }
        public float[,] Field { get; set; }
        public Size Size { get; set; }
    }
}
