/*
 * Plays a diary's pages as a slideshow in a WPF Image, loading each page's .p file as a bitmap
 * from a worker thread. State moves among PLAYING, STOP and PAUSE: Play starts a new thread only
 * from STOP, resumes from PAUSE and does nothing while already playing, while Stop and Pause only
 * change the shared State field, which the worker reads between frames. SetSource and
 * SetPlayParameters must both succeed before any Play call returns true. Frames are loaded and
 * shown on the image's dispatcher thread; listeners get evtCurrentIndex after each shown frame,
 * evtError for a missing page or a thrown exception, and evtStop when the worker's loop ends
 * normally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Management;
using System.IO;
using System.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZendeRex
{
    public class CSilderPlayer
    {
        /// <summary>
        /// Codes stored in State; only these three values are ever assigned.
        /// </summary>
        public const int PLAYING = 0;
        public const int STOP = 1;
        public const int PAUSE = 2;

        /// <summary>
        /// Sent with evtCurrentIndex; during playback it carries the shown page's index plus one.
        /// </summary>
        public class PlayerCurrIndexEventArgs : EventArgs
        {
            private int currIndex;
            public int CurrIndex
            {
                get { return currIndex; }
                set { currIndex = value; }
            }
            public PlayerCurrIndexEventArgs(int iCurrIndex)
            {
                currIndex = iCurrIndex;
            }
        }

        /// <summary>
        /// Sent with evtError; the shown code always passes 0 and "File not found", even for
        /// exceptions.
        /// </summary>
        public class PlayerErrorEventArgs : EventArgs
        {
            private int errorCode;
            private string errorText;

            public int ErrorCode
            {
                get { return errorCode; }
                set { errorCode = value; }
            }
            public string ErrorText
            {
                get { return errorText; }
                set { errorText = value; }
            }
            public PlayerErrorEventArgs(int errorCode, string errorText)
            {
                ErrorCode = errorCode;
                ErrorText = errorText;
            }
        }

        public event EventHandler evtStop;
        public event EventHandler evtError;
        public event EventHandler evtCurrentIndex;

        private int State = STOP;

        /// <summary>
        /// During playback this is the index of the next page to show, so once a page is shown it
        /// equals that page's index plus one.
        /// </summary>
        private int CurrentIndex;

        private bool IsSettingSourceCorrect;
        /// <summary>
        /// Play range: Play sets BeginIndex to 0 and EndIndex to diary.Length or to the given
        /// endIndex, and the worker stops once CurrentIndex reaches EndIndex.
        /// </summary>
        private int BeginIndex;
        private int EndIndex;
        private Diary diary;

        private bool IsPlayParameterCorrect;
        private int PlayInterval;
        private Image image;
        private TextBlock info;

        /// <summary>
        /// Milliseconds the worker sleeps between checks while paused.
        /// </summary>
        private int PauseInterval = 20;
        public bool IsCircle;
        private DateTime beginTime;
        private int beginIndex;
        /// <summary>
        /// The thread of the latest start. An older thread still sleeping after Stop exits
        /// without touching the state of the new playback.
        /// </summary>
        private Thread playThread;


        #region 构造函数

        public CSilderPlayer()
        {
        }
        ~CSilderPlayer()
        {
            State = STOP;
        }

        #endregion

        /// <summary>
        /// 获得播放器当前状态
        /// </summary>
        public bool IsPlaying()
        {
            return State == PLAYING;
        }


        /// <summary>
        /// A null diary returns false and clears the flag but keeps the previous diary field.
        /// </summary>
        public bool SetSource(Diary diary)
        {
            IsSettingSourceCorrect = false;
            if (diary == null)
            {
                return false;
            }
            this.diary = diary;
            IsSettingSourceCorrect = true;
            return true;
        }
        /// <summary>
        /// Accepts 1 to 50 frames per second. PlayInterval is truncated to whole milliseconds, e.g.
        /// 30 fps gives 33 ms, after which GetPlaySpeed reports about 30.3. An out-of-range rate
        /// returns before PlayInterval changes, but a null image returns after it has changed.
        /// </summary>
        public bool SetPlayParameters(int FramePerSecond, Image image, TextBlock info)
        {
            IsPlayParameterCorrect = false;
            if (FramePerSecond <= 0 || FramePerSecond > 50)
            {
                return false;
            }
            PlayInterval = (int)(1000.0 / FramePerSecond);

            if (image == null)
            {
                return false;
            }
            this.image = image;
            this.info = info;
            IsPlayParameterCorrect = true;
            return true;
        }

        public double GetPlaySpeed()
        {
            return 1000.0 / PlayInterval;
        }
        /// <summary>
        /// Requires SetPlayParameters to have succeeded, then plays from page 0 over the whole
        /// diary.
        /// </summary>
        public bool Play()
        {
            if (IsPlayParameterCorrect)
            {
                return Play(0);
            }
            return false;
        }
        /// <summary>
        /// Every call resets the range to the full diary, including a resume from PAUSE, where
        /// index is ignored.
        /// </summary>
        public bool Play(int index)
        {
            if (diary == null)
            {
                return false;
            }
            if (diary.Length == 0)
            {
                return false;
            }
            BeginIndex = 0;
            EndIndex = diary.Length;

            if (IsSettingSourceCorrect == false || IsPlayParameterCorrect == false)
            {
                return false;
            }
            if (index < BeginIndex && index >= EndIndex)
            {
                return false;
            }
            switch (State)
            {
                case PAUSE:
                    State = PLAYING;
                    break;
                case STOP:
                    // Before a new thread starts, a garbage collection is forced and the diary's
                    // cache is cleared; CurrentIndex then takes the requested start.
                    GC.Collect();
                    diary.ClearCache();
                    State = PLAYING;
                    CurrentIndex = index;

                    // playThread is assigned before Start so that the worker's first loop check
                    // finds itself as the current thread.
                    Thread thread_updater = new Thread(new ThreadStart(NotifyThread));
                    // Only this overload raises the worker to the highest priority; the
                    // two-argument overload keeps the default.
                    thread_updater.Priority = ThreadPriority.Highest;
                    playThread = thread_updater;
                    thread_updater.Start();
                    break;
                case PLAYING:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Like Play(int) but stops before endIndex, which must be positive; when starting from
        /// STOP it also clears the image first.
        /// </summary>
        public bool Play(int index,int endIndex)
        {
            if (diary == null)
            {
                return false;
            }
            if (diary.Length == 0)
            {
                return false;
            }
            if (endIndex <= 0)
            {
                return false;
            }

            BeginIndex = 0;
            EndIndex = endIndex;

            if (IsSettingSourceCorrect == false || IsPlayParameterCorrect == false)
            {
                return false;
            }
            if (index < BeginIndex && index >= EndIndex)
            {
                return false;
            }
            switch (State)
            {
                case PAUSE:
                    State = PLAYING;
                    break;
                case STOP:
                    image.Source = null;
                    GC.Collect();
                    diary.ClearCache();
                    State = PLAYING;
                    CurrentIndex = index;
                    Thread thread_updater = new Thread(new ThreadStart(NotifyThread));
                    playThread = thread_updater;
                    thread_updater.Start();
                    break;
                case PLAYING:
                    break;
            }
            return true;
        }


        /// <summary>
        /// Only sets State and resets CurrentIndex; the worker sees STOP at its next check, then
        /// runs its end-of-play steps and raises evtStop.
        /// </summary>
        public void Stop()
        {
            switch (State)
            {
                case PLAYING:
                    State = STOP;
                    CurrentIndex = 0;
                    break;
                case STOP:
                    break;
                case PAUSE:
                    State = STOP;
                    CurrentIndex = 0;
                    break;
            }
        }
        /// <summary>
        /// Only PLAYING moves to PAUSE; a later Play resumes on the same thread without starting a
        /// new one.
        /// </summary>
        public void Pause()
        {
            switch (State)
            {
                case PLAYING:
                    State = PAUSE;
                    break;
                case STOP:
                    break;
                case PAUSE:
                    break;
            }
        }

        /// <summary>
        /// Shows one page while stopped and returns false while playing or paused. The load is
        /// queued with BeginInvoke, so true means queued: a missing file is reported through
        /// evtError, not the return value, and info shows index itself rather than index plus one.
        /// </summary>
        public bool ShowSlide(int index)
        {
            if (State != STOP)
            {
                return false;
            }
            if (index < EndIndex || index >= 0)
            {
                try
                {
                    Dispatcher disp = image.Dispatcher;
                    DispatcherPriority pri = DispatcherPriority.Send;
                    disp.BeginInvoke(pri, (Action)(() =>
                    {
                        string file = GetBitmapAbsolutePath(index);
                        if (IsFileExist(file))
                        {
                            Uri uriSource = new Uri(file);
                            BitmapImage bitmapImage = new BitmapImage(uriSource);
                            bitmapImage.Freeze();
                            image.Source = bitmapImage;
                            if (info != null)
                            {
                                info.Text = index.ToString();
                            }
                        }
                        else
                        {
                            if (evtError != null)
                            {
                                PlayerErrorEventArgs e = new PlayerErrorEventArgs(0, "File not found");
                                evtError.Invoke(this, e);
                            }
                        }
                    }));
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public int GetCurrentIndex()
        {
            return CurrentIndex;
        }
 
        /// <summary>
        /// Moves forward and wraps: with EndIndex 5, from 4 it goes back to BeginIndex 0. It also
        /// stores the result in CurrentIndex.
        /// </summary>
        public int GetNextIndex()
        {
            return CurrentIndex = (CurrentIndex + 1) >= EndIndex ? BeginIndex : CurrentIndex + 1;
        }
        /// <summary>
        /// Moves back and wraps: with EndIndex 5, from 0 it goes to 4. It also stores the result in
        /// CurrentIndex.
        /// </summary>
        public int GetPreviousIndex()
        {
            return CurrentIndex = (CurrentIndex - 1) < 0 ? EndIndex - 1 : CurrentIndex - 1;
        }

        /// <summary>
        /// Returns the exclusive end of the range, not the last valid index.
        /// </summary>
        public int GetMaxIndex()
        {
            return EndIndex;
        }


        /// <summary>
        /// 枚举指定目录下任何指定的文件
        /// </summary>
        /// <param name="directory"></param>
        private List<string> ParseAllFile(string directory, string format)
        {
            List<string> fileName = new List<string>();
            //目录
            string[] files = Directory.GetFiles(directory);

            foreach (string fileItem in files)
            {
                try
                {
                    if (fileItem.EndsWith(format))
                    {
                        fileName.Add(fileItem);
                    }
                }
                catch (System.Exception)
                {
                    return fileName;
                }
            }
            return fileName;
        }

        /// <summary>
        /// 线程主函数
        /// </summary>
        private void NotifyThread()
        {
            // These anchors pace frames after the first ten, as measured from the start of this
            // thread or the end of the last pause.
            beginTime = DateTime.Now;
            // The worker only reads or writes these anchors, so each start and each pause resets
            // the pacing.
            beginIndex = CurrentIndex;
            // Runs until stopped, until it passes the last page, or until a newer worker replaces
            // it in playThread.
            while (State != STOP && CurrentIndex < EndIndex && playThread == Thread.CurrentThread)
            {
                // The anchors keep moving while paused, so no backlog of frames is rushed through
                // after resuming.
                while (State == PAUSE)
                {
                    Thread.Sleep(PauseInterval);
                    beginTime = DateTime.Now;
                    beginIndex = CurrentIndex;
                };
                try
                {
                    if (State == PLAYING)
                    {
                        // Invoke blocks the worker until the frame is handled on the UI thread, so
                        // CurrentIndex has already been incremented there when the pacing code
                        // reads it.
                        image.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                        {
                            string file = GetBitmapAbsolutePath(CurrentIndex++);
                            if (IsFileExist(file))
                            {
                                Uri uriSource = new Uri(file);
                                BitmapImage bitmapImage = new BitmapImage(uriSource);
                                // Freezing lets the bitmap be used outside the thread that created
                                // it.
                                bitmapImage.Freeze();
                                image.Source = bitmapImage;
                                if (info != null)
                                {
                                    info.Text = CurrentIndex.ToString();
                                }
                                if (evtCurrentIndex != null)
                                {
                                    PlayerCurrIndexEventArgs e = new PlayerCurrIndexEventArgs(CurrentIndex);
                                    evtCurrentIndex.Invoke(this, e);
                                }
                            }
                            else
                            {
                                // A missing page ends playback: the loop then exits, and evtStop
                                // is raised after this evtError.
                                CurrentIndex = 0;
                                State = STOP;
                                if (evtError != null)
                                {
                                    PlayerErrorEventArgs e = new PlayerErrorEventArgs(0, "File not found");
                                    evtError.Invoke(this, e);
                                }
                            }

                        }));
                    }
                }
                catch
                {
                    // An exception, including one thrown through Invoke, stops playback without
                    // raising evtStop and leaves the image as it was.
                    State = STOP;
                    CurrentIndex = 0;
                    if (evtError != null)
                    {
                        PlayerErrorEventArgs e = new PlayerErrorEventArgs(0, "File not found");
                        evtError.Invoke(this, e);
                    }
                    return;
                }
                // For the first ten frames after an anchor the worker sleeps a plain PlayInterval;
                // after that it sleeps until the scheduled time. Example: PlayInterval 40, 20
                // frames since the anchor and 700 ms elapsed give 40*20-700 = 100 ms. When behind
                // schedule it still sleeps 10 ms.
                if (CurrentIndex - beginIndex > 10)
                {
                    int waitTime = (PlayInterval * (CurrentIndex - beginIndex) - (int)(DateTime.Now - beginTime).TotalMilliseconds);
                    if (waitTime > 0)
                        Thread.Sleep(waitTime);
                    else
                        Thread.Sleep(10);
                }
                else
                {
                    Thread.Sleep(PlayInterval);
                }
            }
            // A replaced worker leaves State, CurrentIndex and the image to the newer thread.
            if (playThread != Thread.CurrentThread)
            {
                return;
            }
            //结束时过程
            CurrentIndex = 0;
            State = STOP;
            // Clearing the image is queued on the UI thread, while evtStop is raised on this
            // worker thread, so listeners may run before the image is cleared.
            image.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
            {
                image.Source = null;
                GC.Collect();
            }));
            if (evtStop != null)
            {
                evtStop.Invoke(this, EventArgs.Empty);
            }
        }

        private string GetBitmapAbsolutePath(int i)
        {
            // Page files sit in the diary folder as <number>.p, where the number comes from
            // diary.GetPositionIndex(i) rather than from i directly.
            return diary.directory + "\\" + diary.GetPositionIndex(i).ToString() + ".p";
        }

        /// <summary>
        /// 判断时否存在,false不存
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private bool IsFileExist(string Path)
        {
            FileInfo info = new FileInfo(Path);
            if (!info.Exists)
            {
                return false;
            }
            return true;
        }

    }
}
