using System.Reflection;
using FileManage;
using Xunit;

namespace FileManageTests
{
    public class UtilsTests
    {
        [Fact]
        public void CubicZoom_AtScaleOne_GivesBackOpaquePixels()
        {
            uint[,] src = new uint[6, 6];
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                    src[i, j] = 0xFF336699;
            // Reflection lookups by name break if the type or method is renamed.
            MethodInfo zoom = typeof(CFileManage).Assembly.GetType("DiaryNameSpace.Utils")
                .GetMethod("Zoom_cubic_interp", BindingFlags.NonPublic | BindingFlags.Static);
            object[] args = { src, null, 1f, 1f };
            // Invoke writes the out argument back into args, so the result is read from args[1].
            zoom.Invoke(null, args);

            Assert.Equal(src, (uint[,])args[1]);
        }
    }
}
