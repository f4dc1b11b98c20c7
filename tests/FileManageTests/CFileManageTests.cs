using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using FileManage;
using SixLabors.ImageSharp.Formats.Gif;
using ImageSharp = SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace FileManageTests
{
    public class CFileManageTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "FileManageTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> progress = new List<string>();

        public CFileManageTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // This recursively removes the temp folder along with every file a test wrote into it.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each frame is a solid 8×8 bitmap, so the pixel at [4,4] gives that frame's colour.
        /// Color.Lime is (0,255,0), while Color.Green would be (0,128,0).
        /// </summary>
        private static List<Image> Frames(params Color[] colors)
        {
            List<Image> list = new List<Image>();
            foreach (Color c in colors)
            {
                Bitmap bmp = new Bitmap(8, 8);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(c);
                }
                list.Add(bmp);
            }
            return list;
        }

        private CFileManage Manager()
        {
            CFileManage cfm = new CFileManage();
            cfm.onExportProgress += (total, current) => progress.Add(total + "/" + current);
            return cfm;
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public void ExportToGif_WritesTheFramesWithDelayAndRepeat(bool repeat, int repeatCount)
        {
            string gif = Path.Combine(dir, "a.gif");
            Manager().ExportToGif(Frames(Color.Red, Color.Lime, Color.Blue), gif, 120, repeat);

            // The expected events are one per frame out of 3, then a final 1/2 event.
            Assert.Equal(new[] { "3/1", "3/2", "3/3", "1/2" }, progress);
            using (var image = ImageSharp.Image.Load<Rgba32>(gif))
            {
                Assert.Equal(3, image.Frames.Count);
                Assert.Equal(new Rgba32(255, 0, 0), image.Frames[0][4, 4]);
                Assert.Equal(new Rgba32(0, 255, 0), image.Frames[1][4, 4]);
                Assert.Equal(new Rgba32(0, 0, 255), image.Frames[2][4, 4]);
                // GIF frame delays are in hundredths of a second, so 120 ms becomes 12.
                Assert.All<ImageSharp.ImageFrame<Rgba32>>(image.Frames, f => Assert.Equal(12, f.Metadata.GetFormatMetadata(GifFormat.Instance).FrameDelay));
                // A GIF repeat count of 0 loops forever. So repeat=true expects 0, and
                // repeat=false expects 1.
                Assert.Equal(repeatCount, image.Metadata.GetFormatMetadata(GifFormat.Instance).RepeatCount);
            }
        }

        [Fact]
        public void ExportToGif_CancelStopsAddingFrames()
        {
            string gif = Path.Combine(dir, "b.gif");
            CFileManage cfm = Manager();
            // This handler is added after the one in Manager(), so each event is recorded before
            // Cancel runs. Only the first frame should be written, followed by a 0/2 event.
            cfm.onExportProgress += (total, current) => cfm.Cancel(true);
            cfm.ExportToGif(Frames(Color.Red, Color.Lime, Color.Blue), gif, 100, true);

            Assert.Equal(new[] { "3/1", "0/2" }, progress);
            using (var image = ImageSharp.Image.Load<Rgba32>(gif))
            {
                Assert.Equal(1, image.Frames.Count);
            }
        }

        [Fact]
        public void ImportFromGuee_UnpacksTheFilesIntoANewFolder()
        {
            string src = Path.Combine(dir, "diary");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "1.p"), "frame one");
            File.WriteAllBytes(Path.Combine(src, "sub", "fg.wav"), new byte[] { 1, 2, 3 });
            string ugf = Path.Combine(dir, "diary.ugf");
            ZipFile.CreateFromDirectory(src, ugf);

            string dest = Path.Combine(dir, "imported");
            new CFileManage().ImportFromGuee(ugf, dest);

            Assert.Equal("frame one", File.ReadAllText(Path.Combine(dest, "1.p")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dest, "sub", "fg.wav")));
            // The count of 2 shows that nothing beyond the two packed files is unpacked.
            Assert.Equal(2, Directory.GetFiles(dest, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void ZipDir_ThenImport_GivesBackTheDiary()
        {
            string src = Path.Combine(dir, "diary");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "1.p"), "frame one");
            File.WriteAllText(Path.Combine(src, "sub", "2.p"), "frame two");
            string ugf = Path.Combine(dir, "out.ugf");

            FileCompress.ZipClass zip = new FileCompress.ZipClass();
            zip.OnProgressChange += (total, current) => progress.Add(total + "/" + current);
            zip.ZipDir(src, ugf, 6);
            new CFileManage().ImportFromGuee(ugf, Path.Combine(dir, "back"));

            // The ZipDir progress gives one event per file out of the 2 in the folder.
            Assert.Equal(new[] { "2/1", "2/2" }, progress);
            Assert.Equal("frame one", File.ReadAllText(Path.Combine(dir, "back", "1.p")));
            Assert.Equal("frame two", File.ReadAllText(Path.Combine(dir, "back", "sub", "2.p")));
        }
    }
}
