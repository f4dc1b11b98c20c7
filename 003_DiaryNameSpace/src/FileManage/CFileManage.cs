/*
 * Exports diary frames to an animated GIF, or to an AVI with optional WAV audio, and packs or
 * unpacks a diary folder with the zip classes from FileCompress. All exports report through the
 * single onExportProgress event and share one CancelFlag, which Cancel sets; the GIF and AVI loops
 * check it before each frame. The work runs synchronously on the calling thread, so Cancel can
 * stop an export midway only when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using Gif.Components;
using AviFile;
using FileCompress;

namespace FileManage
{
    /// <summary>
    /// After the work, onExportProgress gets (1, 2) on completion or (0, 2) on cancellation or a
    /// failed ExportToGuee; during the work it gets (total, current). CancelFlag is never reset
    /// here, so it stays set for later exports until Cancel(false).
    /// </summary>
    public class CFileManage
    {
        public delegate void dExportProgress(int total, int current);
        public event dExportProgress onExportProgress;

        /// <summary>
        /// speed goes straight to SetDelay and applies to every frame; toPath is opened by Start
        /// before any frame is added.
        /// </summary>
        public void ExportToGif(List<Image> list, string toPath, int speed, bool bRepeat)
        {
            AnimatedGifEncoder e = new AnimatedGifEncoder();
            e.Start(toPath);
            e.SetDelay(speed);
            //-1:不循环,0:总是循环 播放

            if (bRepeat == true)
            {
                e.SetRepeat(0);
            }
            else
            {
                e.SetRepeat(-1);
            }
            int total = list.Count;
            int current = 0;
            foreach (Image frame in list)
            {
                // After a cancel the encoder is still finished, so toPath holds only the frames
                // added up to that point.
                if (CancelFlag)
                {
                    break;
                }
                e.AddFrame(frame);
                current++;
                if (onExportProgress != null)
                {
                    // Example: 5 frames report (5,1) through (5,5), followed by the final (1,2).
                    onExportProgress(total, current);
                }
            }
            e.Finish();
            if (onExportProgress != null)
            {
                if (CancelFlag)
                {
                    onExportProgress(0, 2);
                    return;
                }
                onExportProgress(1, 2);
            }
        }

        /// <summary>
        /// Zip progress is forwarded as it arrives. A failure is shown in a message box and then
        /// reported like a cancellation, (0, 2).
        /// </summary>
        public void ExportToGuee(string fromPath, string toPath)
        {
            //开始压缩日记中的数据到.5DI文件中(通过FileCompress.dll)
            try
            {
                string streamFileName = string.Empty, strDirName = string.Empty;
                streamFileName = fromPath.ToString();       //*Path
                strDirName = toPath.ToString();             //*.5DI文件所在的文件夹的路径(文件夹同名.5DI)                       

                ZipClass zip1 = new ZipClass();
                zip1.OnProgressChange += new ZipClass.dProgress(OnZipProgressChange);
                // ZipDir runs to completion here; its progress reaches listeners through
                // OnZipProgressChange, and CancelFlag is read only after it returns.
                zip1.ZipDir(streamFileName, strDirName, 6);

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message.Trim());
                if (onExportProgress != null)
                {
                    onExportProgress(0, 2);
                }
                return;
            }
            if (onExportProgress != null)
            {
                if (CancelFlag)
                {
                    onExportProgress(0, 2);
                    return;
                }
                onExportProgress(1, 2);
            }
        }
        /// <summary>
        /// Creates the target folder first when it is missing; unlike the exports, it raises no
        /// progress events and catches no exceptions.
        /// </summary>
        public void ImportFromGuee(string fromPath, string toPath)
        {
            if (!Directory.Exists(toPath))
            {
                Directory.CreateDirectory(toPath);
            }
            UnZipClass zip1 = new UnZipClass();
            zip1.UnZip(fromPath, toPath);
        }

        public void ExportToAvi(List<Bitmap> bmpList, string toPath, double frameRate, string soundPath)
        {
            // An empty list writes no file and raises no progress events.
            if (bmpList.Count > 0)
            {
                AviManager aviManager = new AviManager(toPath.ToString(), false);
                // The first bitmap sets up the stream and becomes frame 0, so the loop starts at
                // 1. Example: 4 bitmaps report (4,1), (4,2), (4,3) and then (1,2).
                VideoStream aviStream = aviManager.AddVideoStream(true, frameRate, bmpList[0]);

                for (int n = 1; n < bmpList.Count; n++)
                {
                    if (CancelFlag)
                    {
                        break;
                    }
                    aviStream.AddFrame(bmpList[n]);
                    if (onExportProgress != null)
                    {
                        onExportProgress(bmpList.Count, n);
                    }
                }
                // The AVI is closed before audio is added because AddWavToAvi opens the same file
                // again.
                aviManager.Close();

                if (!CancelFlag)
                {
                    // Audio is skipped after a cancel or when no file exists at soundPath.
                    if (File.Exists(soundPath))
                    {
                        AddWavToAvi(soundPath, toPath, 0);
                    }
                }

                if (onExportProgress != null)
                {
                    if (CancelFlag)
                    {
                        onExportProgress(0, 2);
                        return;
                    }
                    onExportProgress(1, 2);
                }
            }
        }

        /// <summary>
        /// Opens the AVI at aviPath and adds the WAV starting at atFrame only when the video has
        /// more frames than atFrame. Otherwise, or when adding throws, a message box is shown, and
        /// the file is closed in every case.
        /// </summary>
        public void AddWavToAvi(string wavPath, string aviPath, int atFrame)
        {
            AviManager aviManager = new AviManager(aviPath, true);
            try
            {
                int count = aviManager.GetVideoStream().CountFrames;
                if (count > atFrame)
                {
                    aviManager.AddAudioStream(wavPath, atFrame);
                }
                else
                {
                    System.Windows.MessageBox.Show("Frame %d" + atFrame + " does not exists. The video stream contains frame from 0 to " + (count - 1) + ".");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("The file does not accept the new wave audio stream.\r\n" + ex.ToString());
            }
            aviManager.Close();
        }

        /// <summary>
        /// Forwards zip progress to onExportProgress unchanged.
        /// </summary>
        void OnZipProgressChange(int total, int current)
        {
            if (onExportProgress != null)
            {
                onExportProgress(total, current);
            }
        }

        bool CancelFlag;
        /// <summary>
        /// Passing true stops the GIF and AVI loops at their next frame check.
        /// </summary>
        public void Cancel(bool flag)
        {
            CancelFlag = flag;
        }
    }
}
