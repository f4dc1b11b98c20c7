/*
 * Runs the recording tab of the diary editor: it builds a DirectShow capture graph for a video
 * device, and it records, plays, deletes and merges foreground and background WAV tracks over
 * frame ranges of GobalVariable.EditingDiary. SetupGraph relies on the fields that GetInterfaces
 * and CreateCaptureDevice fill in, so those two must run first. For audio, each record or play
 * button is a toggle: the same click handler starts the operation and, on the next call, stops and
 * finalizes it. playerForRecord steps through the frames. When it stops by itself,
 * playerForRecord_evtStop reads PlayerRelationShip and re-invokes the matching click handler to
 * end the operation. Audio byte positions are derived from recordFrequency divided by the frame
 * rate, plus a 44-byte WAV header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using DShowNET;
using Microsoft.DirectX.DirectSound;
using ZendeRex;

namespace DiaryNameSpace
{
    public partial class MainWindow : Window, ISampleGrabberCB
    {
        #region

        /// <summary>
        /// Each HRESULT below is checked, and a negative value is turned into an exception. Any
        /// exception is caught at the end, shown in a message box, and reported as false. The
        /// capture pin is routed into the sample grabber, while the preview pin goes to a default
        /// renderer. The negotiated video format is then copied into videoInfoHeader.
        /// </summary>
        private bool SetupGraph()
        {
            try
            {
                int hr;

                //graph builder
                hr = capGraph.SetFiltergraph(graphBuilder);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = graphBuilder.AddFilter(capFilter, "Ds.NET Video Capture Device");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Setting the grabber's media type before it is connected limits the connection to
                // RGB24 video with a VideoInfo format block.
                AMMediaType media = new AMMediaType();
                media.majorType = MediaType.Video;
                media.subType = MediaSubType.RGB24;
                media.formatType = FormatType.VideoInfo;
                hr = sampGrabber.SetMediaType(media);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                hr = graphBuilder.AddFilter(baseGrabFlt, "Ds.NET Grabber");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                Guid cat = PinCategory.Preview;
                Guid med = MediaType.Video;
                // Passing a null sink lets the capture graph builder choose a default renderer for
                // the preview pin.
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, null, null);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                cat = PinCategory.Capture;
                med = MediaType.Video;
                // The capture pin ends at the sample grabber filter, so captured frames pass
                // through it.
                hr = capGraph.RenderStream(ref cat, ref med, capFilter, null, baseGrabFlt);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // retrieve the media type of sample grabber
                media = new AMMediaType();
                // A fresh AMMediaType receives the type that was actually negotiated, which may
                // differ in size details from the one requested.
                hr = sampGrabber.GetConnectedMediaType(media);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // Only a VideoInfo format with a non-null block can be marshalled as a
                // VideoInfoHeader.
                if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
                    throw new NotSupportedException("Unknown Grabber Media Format");

                // Grab the size info
                videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
                // The format block is COM task memory, so it is freed once it has been copied into
                // the managed struct. The pointer is zeroed so the struct no longer refers to
                // freed memory.
                Marshal.FreeCoTaskMem(media.formatPtr); media.formatPtr = IntPtr.Zero;

                // The chain goes on only while each call returns exactly 0. A positive success
                // code skips the remaining calls without throwing. SetCallback(null, 0) registers
                // no callback.
                hr = sampGrabber.SetBufferSamples(false);
                if (hr == 0)
                    hr = sampGrabber.SetOneShot(false);
                if (hr == 0)
                    hr = sampGrabber.SetCallback(null, 0);
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not setup graph\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Creates the filter graph and the sample grabber through their CLSIDs, and the capture
        /// graph builder through DsBugWO.CreateDsInstance. The graph object is then cast to its
        /// control, window and event interfaces. comObj is reset to null right after each
        /// successful cast, so the finally block releases an object only when its cast failed.
        /// </summary>
        private bool GetInterfaces()
        {
            Type comType = null;
            object comObj = null;

            try
            {
                comType = Type.GetTypeFromCLSID(Clsid.FilterGraph);
                // A null type throws here, and the catch below turns that into a message box and a
                // false result.
                if (comType == null)
                    throw new NotImplementedException(@"DirectShow FilterGraph not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                graphBuilder = (IGraphBuilder)comObj; comObj = null;

                Guid clsid = Clsid.CaptureGraphBuilder2;
                Guid riid = typeof(ICaptureGraphBuilder2).GUID;
                comObj = DsBugWO.CreateDsInstance(ref clsid, ref riid);
                capGraph = (ICaptureGraphBuilder2)comObj; comObj = null;

                comType = Type.GetTypeFromCLSID(Clsid.SampleGrabber);
                if (comType == null)
                    throw new NotImplementedException(@"DirectShow SampleGrabber not installed/registered!");
                comObj = Activator.CreateInstance(comType);
                sampGrabber = (ISampleGrabber)comObj; comObj = null;

                // These casts query the same COM graph object for further interfaces. An
                // unsupported interface throws InvalidCastException, which is handled by the
                // catch.
                mediaCtrl = (IMediaControl)graphBuilder;
                videoWin = (IVideoWindow)graphBuilder;
                mediaEvt = (IMediaEventEx)graphBuilder;
                baseGrabFlt = (IBaseFilter)sampGrabber;

                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not get interfaces\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            finally
            {
                // comObj is non-null here only if an object was created but not yet stored in a
                // field.
                if (comObj != null)
                    Marshal.ReleaseComObject(comObj); comObj = null;
            }
        }

        /// <summary>
        /// Binds the device moniker to its IBaseFilter and stores it in capFilter. On failure it
        /// uses the same message-box-and-false pattern, and the finally block releases a bound
        /// object that was never stored.
        /// </summary>
        private bool CreateCaptureDevice(UCOMIMoniker mon)
        {
            object capObj = null;
            try
            {
                Guid gbf = typeof(IBaseFilter).GUID;
                mon.BindToObject(null, null, ref gbf, out capObj);
                capFilter = (IBaseFilter)capObj; capObj = null;
                return true;
            }
            catch (Exception ee)
            {
                MessageBox.Show("Could not create capture device\r\n" + ee.Message, "DirectShow.NET", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            finally
            {
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj); capObj = null;
            }
        }
        /// <summary>
        /// Keeps the video window fitted to the WPF window whenever its size changes.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeVideoWindow();
        }
        #endregion

        #region 导出时的文件合成函数

        /// <summary>
        /// 该方法使得可以背景的背景录音文件和前景录音文件合并到一个文件，主要用于导出程序
        /// </summary>
        public bool MergeFile4Export()
        {
            // Checks are made in priority order: both tracks are merged, a single track is copied
            // over the merged path with overwrite enabled, and no track at all returns false
            // without a message.
            if (File.Exists(strAbsBgWavFile) && File.Exists(strAbsFgWavFile))
            {
                //当两个文件都存在时
                try
                {
                    // Unlike the overload below, this merges the files as they are, without first
                    // fitting their lengths to the diary.
                    MergeFile(strAbsBgWavFile, strAbsFgWavFile, strAbsMergedWavFile);
                }
                catch (Exception ee)
                {
                    //Error
                    MessageBox.Show("合并前景录音和背景录音文件时失败");
                    return false;
                }
                return true;
            }
            else if (File.Exists(strAbsBgWavFile))
            {
                //当只有背景文件时
                try
                {
                    File.Copy(strAbsBgWavFile, strAbsMergedWavFile, true);
                }
                catch (Exception)
                {
                    MessageBox.Show("复制背景录音文件失败");
                    return false;
                }
                return true;
            }
            else if (File.Exists(strAbsFgWavFile))
            {
                //当只有前景文件时
                try
                {
                    File.Copy(strAbsFgWavFile, strAbsMergedWavFile, true);
                }
                catch (Exception)
                {
                    MessageBox.Show("复制前景录音文件失败");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 该方法使得可以背景的背景录音文件和前景录音文件合并到一个文件，主要用于导出程序
        /// </summary>
        /// <param name="strAbsMergedFileName">导出所用的文件</param>
        public bool MergeFile4Export(ref string strAbsMergedFileName)
        {
            // The out path is cleared first, so a caller gets an empty string whenever false is
            // returned.
            strAbsMergedFileName = string.Empty;
            //判断是否都存在
            if (checkboxBg.IsChecked == true && checkboxFg.IsChecked == true && File.Exists(strAbsBgWavFile) && File.Exists(strAbsFgWavFile))
            {
                //当两个文件都存在时
                try
                {
                    // Merging needs both tracks to be exactly the length the diary implies. Each
                    // file is fitted to recordFrequency * frameCount / speed + 44 bytes, using
                    // integer division. For example, with a hypothetical recordFrequency of 8000,
                    // 25 frames and a speed of 5, both files become 40000 + 44 = 40044 bytes.
                    int speed = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));
                    //取得背景录音文件长度
                    FileStream bgFileStream = new FileStream(strAbsBgWavFile, FileMode.Open);
                    Int64 bgFileLength = bgFileStream.Length;

                    //该场景的帧数
                    int frameCount = GobalVariable.EditingDiary.Length;

                    int length = recordFrequency * frameCount / speed;
                    //加上wav标志的44个字节
                    length += 44;

                    // The stream is closed before AdjustFileLength runs, so this method holds no
                    // open handle on the file while it is resized.
                    bgFileStream.Close();

                    if (length != bgFileLength)
                    {
                        //调整该文件长度
                        AdjustFileLength(strAbsBgWavFile, length);
                    }

                    //取得前景录音文件长度
                    FileStream fgFileStream = new FileStream(strAbsFgWavFile, FileMode.Open);
                    Int64 fgFileLength = fgFileStream.Length;

                    fgFileStream.Close();

                    if (length != fgFileLength)
                    {
                        //调整该文件长度
                        AdjustFileLength(strAbsFgWavFile, length);
                    }
                    MergeFile(strAbsBgWavFile, strAbsFgWavFile, strAbsMergedWavFile);
                    // The path is handed back only after MergeFile succeeds. If an exception
                    // occurs, it stays empty.
                    strAbsMergedFileName = strAbsMergedWavFile;
                }
                catch (Exception ee)
                {
                    //Error
                    MessageBox.Show("合并前景录音和背景录音文件时失败");
                    return false;
                }
                Console.WriteLine("export success");
                return true;
            }
            else if (checkboxBg.IsChecked == true && File.Exists(strAbsBgWavFile))
            {
                //只导出背景文件
                strAbsMergedFileName = strAbsBgWavFile;
                Console.WriteLine("export bg success");
                return true;
            }
            else if (checkboxFg.IsChecked == true && File.Exists(strAbsFgWavFile))
            {
                //只导出前景文件
                strAbsMergedFileName = strAbsFgWavFile;
                Console.WriteLine("export fg success");
                return true;
            }
            Console.WriteLine("export failed");
            return false;
        }

        #endregion


        #region 录制操作

        /// <summary>
        /// 播放录制结束
        /// </summary>
        private void playerForRecord_evtStop(object sender, EventArgs e)
        {
            // Raised when the slider player stops by itself. PlayerRelationShip records which
            // operation was running. For a record or play mode, the matching click handler is
            // invoked on the UI thread, where it flips its toggle back to stopped and finalizes.
            // The relationship is then reset so a later stop does nothing.
            switch (PlayerRelationShip)
            {
                case SliderPlayerRelationShip.BgRecorder:
                    btnBgRec.Dispatcher.Invoke(new OnStopDelegate(btnBgRec_Click), new object(), new RoutedEventArgs());
                    PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                    break;
                case SliderPlayerRelationShip.FgRecorder:
                    btnFgRec.Dispatcher.Invoke(new OnStopDelegate(btnFgRec_Click), new object(), new RoutedEventArgs());
                    PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                    break;
                case SliderPlayerRelationShip.PlayPartWav:
                    btnPlay.Dispatcher.Invoke(new OnStopDelegate(btnPlay_Click), new object(), new RoutedEventArgs());
                    PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                    break;
                case SliderPlayerRelationShip.PlayWholeWav:
                    // In loop mode, the whole-track playback restarts on the UI thread, and the
                    // method returns early. The relationship therefore stays PlayWholeWav, and the
                    // UI refresh at the end is skipped.
                    if (IsCircleInRecord)
                    {
                        checkboxBg.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                        {
                            playerForRecord.Play();

                            int speed = Index2Speed(Convert.ToInt32(PlayEditingSpeedBtn.Tag));
                            //使徒播放速度一致，需要调整音频速度
                            //播放速度
                            int gobalRecordFrameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                            //音频播放频率
                            int frequency = speed * recordFrequency / gobalRecordFrameRate;

                            if (checkboxBg.IsChecked.Value && File.Exists(strAbsBgWavFile))
                            {
                                //当背景文件存在时设置播放参数
                                BgAudioPlayer.SetPlayParameters(strAbsBgWavFile);
                                try
                                {
                                    //进行播放
                                    BgAudioPlayer.sound.Frequency = frequency;
                                    BgAudioPlayer.Play(0, BufferPlayFlags.Default);
                                }
                                catch (Exception ee)
                                {
                                }

                            }
                            if (checkboxFg.IsChecked.Value && File.Exists(strAbsFgWavFile))
                            {
                                //当前景文件存在时设置播放参数
                                FgAudioPlayer.SetPlayParameters(strAbsFgWavFile);
                                try
                                {
                                    //进行播放
                                    FgAudioPlayer.sound.Frequency = frequency;
                                    FgAudioPlayer.Play(0, BufferPlayFlags.Default);
                                }
                                catch (Exception ee)
                                {
                                }
                            }
                        }));
                        return;
                    }
                    else
                    {
                        btnBgRec.Dispatcher.Invoke(new OnStopDelegate(btnPlayWhole_Click), new object(), new RoutedEventArgs());
                        PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                    }
                    break;
                case SliderPlayerRelationShip.NoRelationShip:
                   break;
            }
            // This refresh runs at ApplicationIdle, after the click handler invoked above has
            // finished. It restores the selection saved in lastIndex and shows the counter as
            // 1-based.
            this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() =>
           {
               UpdateMode(GobalVariable.EditingDiary);
               FrameListViewInRecord.FrameList.SelectedIndex = lastIndex;

               tbCurrentFrame.Text = (FrameListViewInRecord.FrameList.SelectedIndex + 1).ToString();
               tbAllFrame.Text = GobalVariable.EditingDiary.Length.ToString();

               RecordPreviewsBox.Source = GobalVariable.EditingDiary.GetOneFrame(FrameListViewInRecord.FrameList.SelectedIndex).GetDisplayImage();
           }));
        }

        /// <summary>
        /// 录音过程中每当接收到数据时，绘制音频波形
        /// </summary>
        void temSoundRecorder_dataArriveEvent(object sender, DSoundRecord.DataArriveEventArgs e)
        {
            // Runs for every captured chunk. The chunk is processed in place by _audioFrame, and
            // the waveform is drawn with BeginInvoke so the recorder's thread does not wait for
            // the UI.
            byte[] data = e.getData;
            _audioFrame.Process(ref data);
            imageWave.Dispatcher.BeginInvoke(new RenderTimeDomainDelegate(_audioFrame.RenderTimeDomain), new object[] { imageWave });
        }


        #endregion

        #region Item List

        /// <summary>
        /// When no diary is being edited, nothing happens. Otherwise the frame list, its preview
        /// and the player source are all re-pointed to the current diary.
        /// </summary>
        private void OnDiaryChangedInRecord()
        {
            if (GobalVariable.EditingDiary != null)
            {
                FrameListViewInRecord.SetDilay(GobalVariable.EditingDiary);

                FrameListViewInRecord.InvalidatePreview();
                this.playerForRecord.SetSource(GobalVariable.EditingDiary);
            }
        }

        /// <summary>
        /// Cycles the button's Tag through 1..7, wrapping from 7 back to 1, and fills the bar
        /// shapes as a level meter. For example, Tag 3 becomes 4, and the Paths tagged 1 to 4 turn
        /// black while the rest turn white. Every child of the button's Grid must be a Path,
        /// because the foreach casts each one.
        /// </summary>
        private void updateSpeedButtonInRecord(object sender)
        {
            Button button = sender as Button;
            Grid grid = button.Content as Grid;
            int tag = Convert.ToInt32(button.Tag);

            int new_tag;
            if (tag == 7)
                new_tag = 1;
            else
                new_tag = tag + 1;

            button.Tag = new_tag;
            foreach (System.Windows.Shapes.Path p in grid.Children)
            {
                if (Convert.ToInt32(p.Tag) <= new_tag)
                {
                    p.Fill = Brushes.Black;
                }
                else
                {
                    p.Fill = Brushes.White;
                }
            }
        }
        /// <summary>
        /// Redraws the same meter from the current Tag without changing it, which brings the
        /// display back in line with a Tag set elsewhere.
        /// </summary>
        private void updateSpeedBtnWithoutIncrement(object sender)
        {
            Button button = sender as Button;
            Grid grid = button.Content as Grid;
            int tag = Convert.ToInt32(button.Tag);

            foreach (System.Windows.Shapes.Path p in grid.Children)
            {
                if (Convert.ToInt32(p.Tag) <= tag)
                {
                    p.Fill = Brushes.Black;
                }
                else
                {
                    p.Fill = Brushes.White;
                }
            }
        }
        /// <summary>
        /// 录制时播放当前帧索引
        /// </summary>
        private void playerForRecord_evtCurrentIndex(object sender, EventArgs e)
        {
            // Moves the progress bar to the frame the player reports. Send priority makes the
            // update run ahead of other queued UI work.
            CSilderPlayer.PlayerCurrIndexEventArgs p = e as CSilderPlayer.PlayerCurrIndexEventArgs;
            int frameIndex = p.CurrIndex;

            myPlayProgressBar.Dispatcher.Invoke(DispatcherPriority.Send, new System.Action(() =>
           {
               myPlayProgressBar.Value = frameIndex;
           }       
               )
             );
        }

        /// <summary>
        /// A negative index means nothing is selected, so the counter shows 0 and the preview is
        /// cleared. The total frame count is shown in both cases.
        /// </summary>
        private void FrameListViewInRecord_SelectionChanged(int selectedIdx)
        {
            if (selectedIdx >= 0)
            {
                RecordPreviewsBox.Source = GobalVariable.EditingDiary.GetOneFrame(selectedIdx).GetDisplayImage();

                tbCurrentFrame.Text = FrameListViewInRecord.SelectIndex.ToString();
                tbAllFrame.Text = FrameListViewInRecord.Count.ToString();
            }
            else
            {
                tbCurrentFrame.Text = 0.ToString();
                tbAllFrame.Text = FrameListViewInRecord.Count.ToString();

                RecordPreviewsBox.Source = null;
            }
        }

        #endregion

        #region 播放已选取区域声音

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // A missing or empty diary unchecks the button and returns before the toggle flag
            // flips.
            if (GobalVariable.EditingDiary == null || GobalVariable.EditingDiary.Length == 0)
            {
                btnPlay.IsChecked = false;
                return;
            }

            //判定区间合法性
            if (!IsPlayRangeValid())
            {
                MessageBox.Show("录音区段设置错误", "Warn");
                btnPlay.IsChecked = !btnPlay.IsChecked;
                return;
            }

            //判定当前状态
            IsPlayBeginning = !IsPlayBeginning;

            //true时说明从刚刚的stop状态变到Play状态，这时应该进行播放，否则停止录制，保存声音
            if (IsPlayBeginning == true)
            {
                EnableTabitems(false);

                btnPlay.IsChecked = true;

                turn2PlayPartStateInRecord();

                //获取播放的区间
                int startFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                int endFrame = Convert.ToInt32(PlayNumericUpDown2.Value);
                //该次录制时的速度
                int speed = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));
                //一帧长度（byte）
                long bytesPerFrame = recordFrequency / speed;
                //文件指针的偏移量（byte）
                long pointerOffset = (startFrame - 1) * bytesPerFrame;

                playerForRecord.SetPlayParameters(speed, RecordPreviewsBox, tbCurrentFrame);
                // Subscribed on start and removed on stop, so repeated toggles do not stack
                // handlers on the progress bar.
                playerForRecord.evtCurrentIndex += playerForRecord_evtCurrentIndex;
                // The player takes a 0-based start frame but the 1-based end value from the
                // control.
                playerForRecord.Play(startFrame - 1, endFrame);

                indexOfFramelist = FrameListViewInRecord.FrameList.SelectedIndex;

                //如果存在背景录音文件时播放
                if (checkboxBg.IsChecked.Value && File.Exists(strAbsBgWavFile))
                {
                    BgAudioPlayer.SetPlayParameters(strAbsBgWavFile);
                    BgAudioPlayer.Play((int)pointerOffset, BufferPlayFlags.Default);
                }
                //如果存在前景录音文件时播放
                if (checkboxFg.IsChecked.Value && File.Exists(strAbsFgWavFile))
                {
                    FgAudioPlayer.SetPlayParameters(strAbsFgWavFile);
                    FgAudioPlayer.Play((int)pointerOffset, BufferPlayFlags.Default);
                }
            }
            else
            {
                EnableTabitems(true);

                //设置按钮为未选中状态
                btnPlay.IsChecked = false;

                playerForRecord.Stop();

                playerForRecord.evtCurrentIndex -= playerForRecord_evtCurrentIndex;

                //停止背景声音播放
                if (checkboxBg.IsChecked.Value && File.Exists(strAbsBgWavFile))
                {
                    BgAudioPlayer.Stop();
                }
                //停止前景声音播放
                if (checkboxFg.IsChecked.Value && File.Exists(strAbsFgWavFile))
                {
                    FgAudioPlayer.Stop();
                }
                //更新状态
                UpdateMode(GobalVariable.EditingDiary);

                PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;

                // Saved so that the refresh in playerForRecord_evtStop can restore this selection.
                lastIndex = FrameListViewInRecord.FrameList.SelectedIndex;
            }
        }

        #endregion

        #region 连续声音录制

        /// <summary>
        /// On start, the foreground file is made to span the whole diary. It is either created as
        /// silence or fitted to the expected length, and then the range is recorded into a
        /// temporary WAV while the frames play. On stop, the temporary take is written over the
        /// file at the byte offset of the range's first frame. Any exception is shown as its full
        /// text.
        /// </summary>
        private void btnFgRec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GobalVariable.EditingDiary == null || GobalVariable.EditingDiary.Length == 0)
                {
                    btnFgRec.IsChecked = false;
                    return;
                }
                //判定区间合法性
                if (!IsPlayRangeValid())
                {
                    MessageBox.Show("录音区段设置错误", "Warn");
                    btnFgRec.IsChecked = false;
                    return;
                }

                //状态刷新
                IsFgRecBtnBeginning = !IsFgRecBtnBeginning;
                if (IsFgRecBtnBeginning == true)
                {


                    EnableTabitems(false);

                    btnFgRec.IsChecked = true;

                    turn2FgRecStateInRecord();

                    int speed = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));

                    if (!File.Exists(strAbsFgWavFile))
                    {
                        //文件不存在则新建并以无声初始化
                        CreatWavFileByDiaryAndSpeed(GobalVariable.EditingDiary, strAbsFgWavFile, speed);
                    }
                    else
                    {
                        //取得原始文件长度
                        FileStream fileStream = new FileStream(strAbsFgWavFile, FileMode.Open);
                        Int64 orginlFileLength = fileStream.Length;

                        //该场景的帧数
                        int frameCount = GobalVariable.EditingDiary.Length;

                        // The expected length is recordFrequency * frameCount / speed + 44. A file
                        // recorded at another speed, or for a diary with a different frame count,
                        // is resized to this length before the take is placed into it.
                        int length = recordFrequency * frameCount / speed;
                        //加上wav标志的44个字节
                        length += 44;

                        fileStream.Close();

                        if (length != orginlFileLength)
                        {
                            //调整该文件长度
                            AdjustFileLength(strAbsFgWavFile, length);
                        }
                    }
                    //进行该次录制
                    int startFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                    int endFrame = Convert.ToInt32(PlayNumericUpDown2.Value);

                    // The temporary file is deleted so the new take starts from an empty file.
                    if (File.Exists(strAbsTemWavFile)) File.Delete(strAbsTemWavFile);
                    temSoundRecorder = new DSoundRecord.SoundRecord();
                    temSoundRecorder.dataArriveEvent += new DSoundRecord.DataArriveHandler(temSoundRecorder_dataArriveEvent);

                    // The speed used to size the file is stored on the diary. The stop branch
                    // reads it back to compute the offset, so the sizing and the placement use the
                    // same bytes-per-frame value.
                    GobalVariable.EditingDiary.RecordingFrameRate = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));

                    playerForRecord.SetPlayParameters(GobalVariable.EditingDiary.RecordingFrameRate, RecordPreviewsBox, tbCurrentFrame);
                    playerForRecord.evtCurrentIndex += playerForRecord_evtCurrentIndex;
                    playerForRecord.Play(startFrame - 1, endFrame);
                    lastIndex = FrameListViewInRecord.FrameList.SelectedIndex;

                    temSoundRecorder.SetFileName(strAbsTemWavFile);
                    temSoundRecorder.RecStart();
                }
                else
                {
                    EnableTabitems(true);

                    btnFgRec.IsChecked = false;

                    // The data event is removed before recording stops, so late chunks cannot
                    // redraw the waveform after it is cleared below.
                    temSoundRecorder.dataArriveEvent -= temSoundRecorder_dataArriveEvent;
                    playerForRecord.Stop();
                    temSoundRecorder.RecStop();
                    playerForRecord.evtCurrentIndex -= playerForRecord_evtCurrentIndex;

                    imageWave.Source = null;

                    //存储日记文件，使得日记文件总时长可以更改
                    GobalVariable.EditingDiary.SaveDialyToDescriptionFile();

                    int iStart = Convert.ToInt32(PlayNumericUpDown1.Value);
                    int iEnd = Convert.ToInt32(PlayNumericUpDown2.Value);

                    int frameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                    long bytesPerFrame = recordFrequency / frameRate;
                    // The offset skips the 44-byte header. For example, with a hypothetical
                    // recordFrequency of 8000 and a frame rate of 10, a take starting at frame 3
                    // is written from byte 44 + 2 * 800 = 1644.
                    long pointerOffset = 44 + (iStart - 1) * bytesPerFrame;

                    //将temp.wav的文件替换掉前景原来的startFrame到endFrame的部分
                    OverwriteFileData(strAbsFgWavFile, strAbsTemWavFile, pointerOffset);

                    //更新状态
                    UpdateMode(GobalVariable.EditingDiary);

                    PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }
        }

        /// <summary>
        /// Works like btnFgRec_Click, but on the background track. Its toggle flag is
        /// IsBgRecBtnBeginning, and the take ends up in strAbsBgWavFile.
        /// </summary>
        private void btnBgRec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GobalVariable.EditingDiary == null || GobalVariable.EditingDiary.Length == 0)
                {
                    btnBgRec.IsChecked = false;
                    return;
                }
                //判定区间合法性
                if (!IsPlayRangeValid())
                {
                    MessageBox.Show("录音区段设置错误", "Warn");
                    btnBgRec.IsChecked = false;
                    return;
                }

                //切换录制状态
                IsBgRecBtnBeginning = !IsBgRecBtnBeginning;
                if (IsBgRecBtnBeginning)
                {
                    EnableTabitems(false);
                    btnBgRec.IsChecked = true;
                    turn2BgRecStateInRecord();

                    int speed = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));

                    if (!File.Exists(strAbsBgWavFile))
                    {
                        //新建以无声填充的背景文件
                        CreatWavFileByDiaryAndSpeed(GobalVariable.EditingDiary, strAbsBgWavFile, speed);
                    }
                    else
                    {
                        FileStream bgStream = new FileStream(strAbsBgWavFile, FileMode.Open);
                        long currentLength = bgStream.Length;
                        bgStream.Close();

                        //应有长度：全部帧的音频数据加上44字节的wav头
                        int expectedLength = recordFrequency * GobalVariable.EditingDiary.Length / speed + 44;
                        if (expectedLength != currentLength)
                        {
                            AdjustFileLength(strAbsBgWavFile, expectedLength);
                        }
                    }

                    int firstFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                    int lastFrame = Convert.ToInt32(PlayNumericUpDown2.Value);

                    if (File.Exists(strAbsTemWavFile)) File.Delete(strAbsTemWavFile);
                    temSoundRecorder = new DSoundRecord.SoundRecord();
                    temSoundRecorder.dataArriveEvent += new DSoundRecord.DataArriveHandler(temSoundRecorder_dataArriveEvent);

                    // The rate is stored on the diary so that the stop branch computes the offset
                    // with the same bytes-per-frame value that sized the file.
                    GobalVariable.EditingDiary.RecordingFrameRate = Index2Speed(Convert.ToInt32(EditingSpeedBtn.Tag));

                    playerForRecord.SetPlayParameters(GobalVariable.EditingDiary.RecordingFrameRate, RecordPreviewsBox, tbCurrentFrame);
                    playerForRecord.evtCurrentIndex += playerForRecord_evtCurrentIndex;
                    playerForRecord.Play(firstFrame - 1, lastFrame);
                    lastIndex = FrameListViewInRecord.FrameList.SelectedIndex;

                    temSoundRecorder.SetFileName(strAbsTemWavFile);
                    temSoundRecorder.RecStart();
                }
                else
                {
                    EnableTabitems(true);
                    btnBgRec.IsChecked = false;

                    // The event is removed and the player and recorder are stopped before the
                    // waveform is cleared and the take is placed.
                    temSoundRecorder.dataArriveEvent -= temSoundRecorder_dataArriveEvent;
                    playerForRecord.Stop();
                    temSoundRecorder.RecStop();
                    playerForRecord.evtCurrentIndex -= playerForRecord_evtCurrentIndex;

                    imageWave.Source = null;

                    GobalVariable.EditingDiary.SaveDialyToDescriptionFile();

                    int firstFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                    int frameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                    long bytesPerFrame = recordFrequency / frameRate;
                    long offset = 44 + (firstFrame - 1) * bytesPerFrame;

                    //用本次录音覆盖背景文件中对应的区段
                    OverwriteFileData(strAbsBgWavFile, strAbsTemWavFile, offset);

                    UpdateMode(GobalVariable.EditingDiary);

                    PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }
        }

        #endregion

        #region 声音删除

        /// <summary>
        /// The bytes per frame come from the diary's stored RecordingFrameRate, not from the speed
        /// button. This way they match the rate the track was recorded at.
        /// </summary>
        private void btnFgDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int frameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                long bytesPerFrame = recordFrequency / frameRate;

                int startFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                int endFrame = Convert.ToInt32(PlayNumericUpDown2.Value);
                // When the range covers every frame from 1 to Length, the file is removed instead
                // of silenced, and its checkbox is unchecked.
                if (startFrame == 1 && GobalVariable.EditingDiary.Length == endFrame)
                {
                    if (File.Exists(strAbsFgWavFile))
                    {
                        File.Delete(strAbsFgWavFile);
                        checkboxFg.IsChecked = false;
                    }

                    // Once neither track remains, the diary's rate goes back to Index2Speed(1) and
                    // is saved, so the next recording can choose any speed.
                    if (!File.Exists(strAbsFgWavFile) && !File.Exists(strAbsBgWavFile))
                    {
                        GobalVariable.EditingDiary.RecordingFrameRate = Index2Speed(1);
                        GobalVariable.EditingDiary.SaveDialyToDescriptionFile();
                    }
                }
                else
                {
                    //将前景对应元素设为0x0080
                    ClearFileData(strAbsFgWavFile, 44 + (startFrame - 1) * bytesPerFrame,
                    (endFrame - startFrame + 1) * recordFrequency / frameRate);
                }

                //更新状态
                UpdateMode(GobalVariable.EditingDiary);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }
        }

        /// <summary>
        /// Works like btnFgDel_Click, but on the background file and checkbox.
        /// </summary>
        private void btnBgDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int frameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                long bytesPerFrame = recordFrequency / frameRate;

                int firstFrame = Convert.ToInt32(PlayNumericUpDown1.Value);
                int lastFrame = Convert.ToInt32(PlayNumericUpDown2.Value);
                if (firstFrame == 1 && GobalVariable.EditingDiary.Length == lastFrame)
                {
                    //整段删除时直接删掉背景文件
                    if (File.Exists(strAbsBgWavFile))
                    {
                        File.Delete(strAbsBgWavFile);
                        checkboxBg.IsChecked = false;
                    }

                    // The rate is reset only when neither file is left, so the remaining
                    // foreground track keeps its stored frame rate.
                    if (!File.Exists(strAbsFgWavFile) && !File.Exists(strAbsBgWavFile))
                    {
                        GobalVariable.EditingDiary.RecordingFrameRate = Index2Speed(1);
                        GobalVariable.EditingDiary.SaveDialyToDescriptionFile();
                    }
                }
                else
                {
                    //清除背景文件中选中的区段
                    ClearFileData(strAbsBgWavFile, 44 + (firstFrame - 1) * bytesPerFrame,
                    (lastFrame - firstFrame + 1) * recordFrequency / frameRate);
                }

                UpdateMode(GobalVariable.EditingDiary);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }
        }

        #endregion

        #region 其他按钮

        /// <summary>
        /// Export is delegated to the shared save-as routine.
        /// </summary>
        private void btnOut_Click(object sender, RoutedEventArgs e)
        {
            OnFileSaveAsBtnClick();
        }

        /// <summary>
        /// Each click advances the editing speed level by one, wrapping from 7 back to 1.
        /// </summary>
        private void EditindSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            updateSpeedButtonInRecord(sender);
        }

        /// <summary>
        /// IsCircleInRecord is read by playerForRecord_evtStop to decide whether whole-track
        /// playback restarts. The button's check state is set from the flag so the two cannot drift
        /// apart.
        /// </summary>
        private void btnIsCircle_Click(object sender, RoutedEventArgs e)
        {
            //切换循环播放状态
            IsCircleInRecord = !IsCircleInRecord;
            btnIsCircle.IsChecked = IsCircleInRecord;
        }

        #endregion

    }

    
}
