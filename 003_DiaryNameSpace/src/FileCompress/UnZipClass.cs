using System.IO.Compression;

namespace FileCompress
{
    /// <summary>
    /// 解压: writes every entry of the zip file under destDir, keeping the entries' paths.
    /// </summary>
    public class UnZipClass
    {
        public void UnZip(string zipFile, string destDir)
        {
            ZipFile.ExtractToDirectory(zipFile, destDir);
        }
    }
}
