using System.IO;
using System.IO.Compression;

namespace FileCompress
{
    /// <summary>
    /// 压缩文件夹: every file under srcDir, with its path relative to srcDir, goes into one zip
    /// file. OnProgressChange gets (file count, files done) after each file.
    /// </summary>
    public class ZipClass
    {
        public delegate void dProgress(int total, int current);
        public event dProgress OnProgressChange;

        /// <summary>
        /// level is the zip level 0-9: 0 stores, 1-5 favour speed, 6-9 favour size.
        /// </summary>
        public void ZipDir(string srcDir, string zipFile, int level)
        {
            CompressionLevel compression = level == 0 ? CompressionLevel.NoCompression
                : (level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal);
            string root = Path.GetFullPath(srcDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            using (ZipArchive zip = new ZipArchive(new FileStream(zipFile, FileMode.Create), ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string entryName = files[i].Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                    zip.CreateEntryFromFile(files[i], entryName, compression);
                    if (OnProgressChange != null)
                    {
                        OnProgressChange(files.Length, i + 1);
                    }
                }
            }
        }
    }
}
