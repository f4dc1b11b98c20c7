/*
 * Shows a modal progress window while the frames of the diary being edited are exported on a
 * background thread. Each public Export method stores its arguments in fields, starts a worker
 * thread, and then blocks in ShowDialog. The worker loads the frame files from the diary directory
 * and passes them to a CFileManage. That object's progress event is sent to the UI thread, where
 * updateProgress fills the bar while current is at most total. Any report with current above total
 * stops the worker, deletes the output if total is 0, and closes the window. JPG export runs on
 * the caller's thread with no worker or progress.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using System.IO;
using FileManage;

using System.Threading;

namespace DiaryNameSpace
{
    public partial class ExportProgressForm : Window
    {
        private string m_OutputPath;
        private string m_SoundPath;
        /// <summary>
        /// Frames per second. GIF export limits it to 18.
        /// </summary>
        private double m_NumRate;
        private bool m_bRepeat;
    
        /// <summary>
        /// Worker running the current export. updateProgress aborts and joins it when the export
        /// ends.
        /// </summary>
        private Thread m_ExportThread;
        /// <summary>
        /// Stays null until the worker has loaded all frames, which is how CancelBtnClick tells
        /// whether there is anything to cancel.
        /// </summary>
        private CFileManage m_FileMng;

        public ExportProgressForm()
        {
            InitializeComponent();
        }

        public void ExportToAviFile(string OutputPath, double frameRate, string soundFileName)
        {
            m_OutputPath = OutputPath;
            m_NumRate = frameRate;
            m_SoundPath = soundFileName;
            // The fields are set before Start so that the worker reads this call's values.
            m_ExportThread = new Thread(new ThreadStart(StartExportToAvi));
            m_ExportThread.Start();

            // Blocks the caller until updateProgress closes the window.
            this.ShowDialog();
        }

        private void StartExportToAvi()
        {
            string sDiaryDirectory = GobalVariable.EditingDiary.directory;       

            GobalVariable.EditingDiary.ClearCache();
            List<int> imglist = GobalVariable.EditingDiary.GetFrameListState();
            List<System.Drawing.Bitmap> imageList = new List<System.Drawing.Bitmap>();
            // Frame numbers with no matching ".p" file are skipped, so the output can have fewer
            // frames than the list.
            foreach (int num in imglist)
            {
                if (File.Exists(sDiaryDirectory + @"\" + num.ToString() + ".p"))
                {
                    imageList.Add((System.Drawing.Bitmap)System.Drawing.Image.FromFile(sDiaryDirectory + @"\" + num.ToString() + ".p"));
                }
            }           

            m_FileMng = new CFileManage();
            m_FileMng.onExportProgress += new CFileManage.dExportProgress(fileMng_onExportProgress);
            m_FileMng.ExportToAvi(imageList, m_OutputPath, m_NumRate, m_SoundPath);
        }

        public void ExportToGifFile(string OutputPath, double frameRate, bool bRepeat)
        {
            m_OutputPath = OutputPath;
            m_bRepeat = bRepeat;      
            // A rate of 24 becomes 18, giving a delay of 1000 / 18 ≈ 55.6 ms, which is cast to 55
            // ms in StartExportToGif.
            if (frameRate > 18)
            {
                m_NumRate = 18;
            }
            else
            {
                m_NumRate = frameRate;
            } 
            m_ExportThread = new Thread(new ThreadStart(StartExportToGif));
            m_ExportThread.Start();

            this.ShowDialog();
        }

        private void StartExportToGif()
        {
            string sDiaryDirectory = GobalVariable.EditingDiary.directory;
            // Milliseconds per frame. At 10 fps this is 100.
            double frameDelay = 1000 / m_NumRate;

            GobalVariable.EditingDiary.ClearCache();
            List<int> imglist = GobalVariable.EditingDiary.GetFrameListState();
            List<System.Drawing.Image> imageList = new List<System.Drawing.Image>();
            foreach (int num in imglist)
            {
                if (File.Exists(sDiaryDirectory + @"\" + num.ToString() + ".p"))
                {
                    imageList.Add(System.Drawing.Image.FromFile(sDiaryDirectory + @"\" + num.ToString() + ".p"));
                }
            }

            m_FileMng = new CFileManage();
            m_FileMng.onExportProgress += new CFileManage.dExportProgress(fileMng_onExportProgress);
            m_FileMng.ExportToGif(imageList, m_OutputPath, (int)frameDelay, m_bRepeat);  
        }

        public void ExportToUgfFile(string OutputPath)
        {
            m_OutputPath = OutputPath;        
            m_ExportThread = new Thread(new ThreadStart(StartExportToUgf));
            m_ExportThread.Start();

            this.ShowDialog();
        }

        private void StartExportToUgf()
        {
            string sPath = GobalVariable.EditingDiary.directory;
            m_FileMng = new CFileManage();
            m_FileMng.onExportProgress += new CFileManage.dExportProgress(fileMng_onExportProgress);
            // Here the directory itself is passed, not frames loaded into memory.
            m_FileMng.ExportToGuee(sPath, m_OutputPath);
        }

        public void ExportToJpgFile(string OutputPath)
        {
            // Only the last index of the current frame is written, and no progress is reported.
            int nID = GobalVariable.EditingDiary.actualFrameList[GobalVariable.CurrentIndex].GetLastIndex();
            string filePath = GobalVariable.EditingDiary.directory + @"\" + nID.ToString() + ".p";
            if (System.IO.File.Exists(filePath))
            {
                System.Drawing.Bitmap img = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(filePath);
                img.Save(OutputPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            else
            {
                MessageBox.Show("文件不存在！");
            }
        }

        private void fileMng_onExportProgress(int total, int current)
        {
            // The event is raised on the worker thread. Invoke runs the update on the UI thread,
            // and the worker waits until it has run.
            this.Dispatcher.Invoke(new CFileManage.dExportProgress(updateProgress), total, current);
        }

        private void updateProgress(int total, int current)
        {
            // A report with current greater than total means the export has ended. CancelBtnClick
            // sends (0, 2) for this.
            if (current <= total)
            {
                // With total 40 and current 10, the value is 2.5 × 10 = 25 percent.
                this.exportProgressBar.Value = (100d/total)*current;
            }
            else
            {
                // Stops the worker if it is still running, and waits for it to end before the
                // output file is touched.
                if (m_ExportThread != null && m_ExportThread.IsAlive)
                {
                    m_ExportThread.Abort();
                    m_ExportThread.Join();
                }

                // A total of 0 marks a cancelled export, so its output file is removed.
                if (total == 0 && File.Exists(m_OutputPath))
                {
                    File.Delete(m_OutputPath);
                }

                this.Close();
            }
        }

        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            // While the worker still loads the frames it has no CFileManage to flag, so the export
            // ends here the way a cancelled one reports it.
            if (m_FileMng == null)
            {
                updateProgress(0, 2);
                return;
            }
            // The window stays open until updateProgress gets a report with current above total.
            m_FileMng.Cancel(true);
        }
    }
}
