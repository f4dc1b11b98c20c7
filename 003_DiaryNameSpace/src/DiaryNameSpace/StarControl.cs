using System.Windows.Media;
using System.Windows.Shapes;

namespace DiaryNameSpace
{
    /// <summary>
    /// 五角星: one star of StarTabControl. Fill is Shape's; the control sets it to SelectFill or
    /// Fill by the rank.
    /// </summary>
    public class StarControl : Shape
    {
        private static readonly Geometry star = CreateStar();

        private static Geometry CreateStar()
        {
            Geometry g = Geometry.Parse("M 12,0 L 15,9 24,9 17,14.5 19.5,23 12,18 4.5,23 7,14.5 0,9 9,9 Z");
            g.Freeze();
            return g;
        }

        protected override Geometry DefiningGeometry
        {
            get { return star; }
        }
    }
}
