/*
 * Manages the recording tab's whole-diary playback and the raw WAV file work behind it. A toggle
 * button starts or stops frame playback together with optional background and foreground WAV
 * files, and the audio is resampled so that it keeps pace with the chosen playback speed. The
 * byte-level helpers zero, mix, overwrite, resize or create 44-byte-header WAV files, patching the
 * RIFF size at offset 4 and the data size at offset 40. The turn2* methods put the controls into
 * one exclusive working mode and record it in PlayerRelationShip. The rest keeps the play-range
 * spinners and progress bar in step with GobalVariable.EditingDiary.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DSoundRecord;
using Management;
using Microsoft.DirectX.DirectSound;
using Button = System.Windows.Controls.Button;
using Point = System.Windows.Point;

#endregion

namespace DiaryNameSpace
{
    public partial class MainWindow
    {
        #region 控件相关
        /// <summary>
        /// Acts as a start/stop toggle, and IsPlayWholeBeginning decides which half runs. Starting
        /// locks the other tabs, starts the selected audio tracks and the frame player, and
        /// remembers the selected frame in lastIndex. Stopping undoes all of this and resets
        /// PlayerRelationShip.
        /// </summary>
        private void btnPlayWhole_Click(object sender, RoutedEventArgs e)
        {
             
            // A missing or empty diary is rejected, and the toggle is unchecked so it does not
            // stay pressed.
            if (GobalVariable.EditingDiary == null || GobalVariable.EditingDiary.Length == 0)
                {
                    btnPlayWhole.IsChecked = false;
                    return; //异常处理
                }

            // Flipping the flag first means one click starts playback and the next click stops it.
            IsPlayWholeBeginning = !IsPlayWholeBeginning;//按钮时的锁定作用

            if (IsPlayWholeBeginning)
            {
                EnableTabitems(false);

                btnPlayWhole.IsChecked = true;
                turn2PlayWholeStateInRecord(); //设置控件的状态

                int playSpeed = Index2Speed(Convert.ToInt32(PlayEditingSpeedBtn.Tag));
                int frameRate = GobalVariable.EditingDiary.RecordingFrameRate;
                // The audio sample rate is scaled by the ratio of playback speed to recording
                // frame rate. For example, a playSpeed of 20 with a frameRate of 10 doubles
                // recordFrequency, so the sound speeds up along with the frames. A frameRate of 0
                // would throw here.
                int newFreqency = (playSpeed * recordFrequency) / frameRate;//计算新的播放频率

                if (checkboxBg.IsChecked == true && File.Exists(strAbsBgWavFile))
                {
                    BgAudioPlayer.SetPlayParameters(strAbsBgWavFile);//设置背景声音播放文件名
                    // Errors from setting the frequency or starting playback are swallowed, so
                    // frame playback still starts without this track.
                    try
                    {
                        BgAudioPlayer.sound.Frequency = newFreqency;//设置新的播放频率
                        BgAudioPlayer.Play(0, BufferPlayFlags.Default);//playdefault为0
                    }
                    catch (Exception)
                    {
                    }
                }

                // The foreground track follows the same rules as the background track: it plays
                // only when its checkbox is ticked and its file exists, and it uses the same
                // scaled frequency.
                if (checkboxFg.IsChecked == true && File.Exists(strAbsFgWavFile))
                {
                    FgAudioPlayer.SetPlayParameters(strAbsFgWavFile);

                    try
                    {
                        FgAudioPlayer.sound.Frequency = newFreqency;
                        FgAudioPlayer.Play(0, BufferPlayFlags.Default); //playdefault为0
                    }
                    catch (Exception)
                    {
                    }
                }

                playerForRecord.SetPlayParameters(playSpeed, RecordPreviewsBox, tbCurrentFrame);
                playerForRecord.Play();
                lastIndex = FrameListViewInRecord.FrameList.SelectedIndex;
            }
            else
            {
                EnableTabitems(true);
                btnPlayWhole.IsChecked = false;
                playerForRecord.Stop();
                // Stop is only called under the same checkbox and file conditions that started
                // each track.
                if (checkboxBg.IsChecked == true && File.Exists(strAbsBgWavFile))
                {
                    BgAudioPlayer.Stop();
                }
                if (checkboxFg.IsChecked == true && File.Exists(strAbsFgWavFile))
                {
                    FgAudioPlayer.Stop();
                }
                UpdateMode(GobalVariable.EditingDiary);
                PlayerRelationShip = SliderPlayerRelationShip.NoRelationShip;
            }
        }

        //清0
        private bool ClearFileData(string strTargetFile, long m_lBeginPosInFile, int length)
        {
            // Writes length zero bytes starting at m_lBeginPosInFile, silencing that stretch of a
            // WAV file. Writing past the current end grows the file. On failure the exception text
            // is shown and false is returned.
            try
            {
                FileStream fs = new FileStream(strTargetFile, FileMode.Open);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.BaseStream.Seek(m_lBeginPosInFile, SeekOrigin.Begin);

                byte[] byTemp = new byte[length]; //创建全零字节数组
                bw.Write(byTemp, 0, length);
                bw.Close();
                fs.Close();
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
                return false;
            }
        }
        
        /// <summary>
        /// The range is accepted when start ≤ end, start ≥ 0 and end ≤ Length + 1. With a 10-frame
        /// diary, an end value of 11 still passes.
        /// </summary>
        private bool IsPlayRangeValid()
        {
            if (PlayNumericUpDown1.Value > PlayNumericUpDown2.Value)
                return false;
            if (PlayNumericUpDown2.Value > GobalVariable.EditingDiary.Length + 1)
                return false;
            if (PlayNumericUpDown1.Value < 0)
                return false;
            return true;
        }

        //把两个wav文件融合在一起。
        /*1.首先拷贝操作
           2.更新文件头中的文件大小
          3.找出更大的文件大小，并以此为范围进行扫描，相加。
            */
        private bool MergeFile(string strFirstAbsolutePath, string strSecondAbsolutePath, string strFinalFileAbsolutePath)
        {
            // Both files are read whole into buffers sized to the longer file. The header is
            // copied from the first file, and samples are mixed by averaging up to the shorter
            // length. The rest of the longer file is copied unchanged, and the header size fields
            // are then patched to the merged length. Exceptions are passed on to the caller.
            try
            {
               
                FileStream fsFirstFile = new FileStream(strFirstAbsolutePath, System.IO.FileMode.Open);
                BinaryReader brFirstFile = new BinaryReader(fsFirstFile);

                FileStream fsSecondFile = new FileStream(strSecondAbsolutePath, FileMode.Open);
                BinaryReader brSecondFile = new BinaryReader(fsSecondFile);

                FileStream fsFinalFile = new FileStream(strFinalFileAbsolutePath, FileMode.Create);
                BinaryWriter bwFinalFile = new BinaryWriter(fsFinalFile);

                bool bFirstBiger = false;
                long lBigFilelength = -1;
                long lSmallFilelength = -1; 
                // When the lengths are equal, the first file counts as the bigger one.
                if (fsFirstFile.Length >= fsSecondFile.Length)
                {
                    bFirstBiger = true;
                    lBigFilelength = fsFirstFile.Length;
                    lSmallFilelength = fsSecondFile.Length;
                }
                else
                {
                    lBigFilelength = fsSecondFile.Length;
                    lSmallFilelength = fsFirstFile.Length;
                }

                byte[] byTempFirst = new byte[lBigFilelength];
                brFirstFile.Read(byTempFirst, 0, (int)fsFirstFile.Length);

                byte[] byTempSecond = new byte[lBigFilelength];
                brSecondFile.Read(byTempSecond, 0, (int)fsSecondFile.Length);

                byte[] byTargetCopy = new byte[lBigFilelength];

                if (bFirstBiger)
                {
                    for (int i = (int) (fsSecondFile.Length); i < lBigFilelength; i++)
                    {
                        byTempSecond[i] = 255;
                    }
                }
                else
                {
                    for (int i = (int) (fsFirstFile.Length); i < lBigFilelength; i++)
                    {
                        byTempFirst[i] = 255;
                    }
                }

                // The first 44 bytes are the WAV header, and they always come from the first file,
                // even when the second file is longer.
                for (int i = 0; i < 44; i++)
                {
                    byTargetCopy[i] = byTempFirst[i];
                }

                for (int i = 44; i < lSmallFilelength; i++)
                {
                    // Each byte is halved before adding so the sum stays within 0–255. Integer
                    // division truncates: 200 and 101 give 100 + 50 = 150.
                    byTargetCopy[i] = (byte) ((byTempFirst[i]/2) + (byTempSecond[i]/2));
                }

                // Past the shorter file, output bytes come only from the longer file's buffer, so
                // the padded tail of the shorter buffer is never read.
                if (bFirstBiger)
                {
                    for (long i = lSmallFilelength; i < lBigFilelength; i++)
                    {
                        byTargetCopy[i] = byTempFirst[i];
                    }
                }
                else
                {
                    for (long i = lSmallFilelength; i < lBigFilelength; i++)
                    {
                        byTargetCopy[i] = byTempSecond[i];
                    }
                }
                
                bwFinalFile.Write(byTargetCopy, 0, (int) (lBigFilelength));
                // The RIFF chunk size at offset 4 is the total length minus 8. For a 1044-byte
                // result it is 1036.
                bwFinalFile.BaseStream.Seek(4, SeekOrigin.Begin);
                bwFinalFile.Write((int) (lBigFilelength - 8));

                // The data chunk size at offset 40 is the total length minus the 44-byte header.
                // For a 1044-byte result it is 1000.
                bwFinalFile.BaseStream.Seek(40, SeekOrigin.Begin);
                bwFinalFile.Write((int) lBigFilelength - 44);

                brFirstFile.Close();
                brSecondFile.Close();
                bwFinalFile.Close();

                fsFirstFile.Close();
                fsSecondFile.Close();
                fsFinalFile.Close();
                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Copies the source's audio samples, skipping its 44-byte header, into the target starting
        /// at lBeginPosInTargetFile. The target grows if the copy runs past its end. The target's
        /// header sizes are left as they were; AdjustFileLength is the helper here that rewrites
        /// them.
        /// </summary>
        private bool OverwriteFileData(string strTargeFile, string strSrcFile, long lBeginPosInTargetFile)
        {
            try
            {
                FileStream fsTargetFile = new FileStream(strTargeFile, System.IO.FileMode.Open);
                BinaryWriter bwTargetFile = new BinaryWriter(fsTargetFile);
                bwTargetFile.BaseStream.Seek(lBeginPosInTargetFile, SeekOrigin.Begin);

                FileStream fsSrcFile = new FileStream(strSrcFile, FileMode.Open, FileAccess.Read);
                BinaryReader brSrcFile = new BinaryReader(fsSrcFile);
                brSrcFile.BaseStream.Seek(44, SeekOrigin.Begin); //跳过文件头，读取音频信号

                // A source shorter than 44 bytes gives a negative count, and the array allocation
                // then throws into the catch below.
                int iNum = (int)fsSrcFile.Length - 44;
                var byTemp = new byte[iNum];

                brSrcFile.Read(byTemp, 0, iNum); //读取信号

                fsSrcFile.Close();
                brSrcFile.Close();

                bwTargetFile.Write(byTemp, 0, iNum);
                bwTargetFile.Close();
                fsTargetFile.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
                return false;
            }
            return true;
        }

        //调整文件的变化
        //FileMode.Open
        //如果目标文件比较大，那么自动调整文件大小，文件的头部的调整：4； 40
        private bool AdjustFileLength(string strTargeFile, long newLength)
        {
            // Truncates or zero-extends the file to newLength, then rewrites both header size
            // fields. For example, newLength 1044 gives 1036 at offset 4 and 1000 at offset 40.
            bool bSuccessed = true;
            FileStream fsTargetFile = null;
            BinaryWriter bwTargetFile = null;

            try
            {
                fsTargetFile = new FileStream(strTargeFile, System.IO.FileMode.Open);
                bwTargetFile = new BinaryWriter(fsTargetFile);

                fsTargetFile.SetLength(newLength);
                bwTargetFile.BaseStream.Seek(4, SeekOrigin.Begin);
                bwTargetFile.Write((int) (newLength - 8));

                bwTargetFile.BaseStream.Seek(40, SeekOrigin.Begin);
                bwTargetFile.Write((int) (newLength - 44));

                bwTargetFile.Close();
                fsTargetFile.Close();
            }
            catch (Exception)
            {
                bSuccessed = false;
                MessageBox.Show("调整文件" + strTargeFile + "的大小时失败");
            }
            finally
            {
                // This covers an exception thrown before the normal Close calls. Closing streams
                // that are already closed is permitted.
                if (bwTargetFile != null)
                    bwTargetFile.Close();
                if (fsTargetFile != null)
                    fsTargetFile.Close();
            }
            return bSuccessed;
        }

        /// <summary>
        /// 通过速度和此记录的帧数。
        /// </summary>
        private bool CreatWavFileByDiaryAndSpeed(Diary globalDiary, string fileName, int FrameRate)
        {
            // Builds a silent WAV file whose data length matches the diary's frames at FrameRate.
            // The header comes from CreateSoundFileHead; zero bytes are then appended from offset
            // 44, and the two size fields are patched.
            try
            {
                var soundRecord = new SoundRecord();
                soundRecord.CreateSoundFileHead(fileName);
                soundRecord = null;

                //extend the size of wave file  
                int frameCount = globalDiary.Length;

                // The number of data bytes is recordFrequency × frames ÷ FrameRate, truncated. For
                // example, 8000 × 30 ÷ 10 gives 24000. A FrameRate of 0 throws and lands in the
                // catch.
                int lExtendedSize = recordFrequency*frameCount/FrameRate;

                var fsTarget = new FileStream(fileName, System.IO.FileMode.Open);
                var bwTarget = new BinaryWriter(fsTarget);

                bwTarget.BaseStream.Seek(44, SeekOrigin.Begin);
                // With BinaryWriter's default UTF-8 encoding, each '\0' char is written as one
                // byte.
                for (int i = 0; i < lExtendedSize; i++)
                    bwTarget.Write('\0');

                bwTarget.Seek(4, SeekOrigin.Begin);
                // The RIFF size equals the data size plus the 36 header bytes after offset 8,
                // which is the total file length minus 8.
                bwTarget.Write(lExtendedSize + 36);

                bwTarget.Seek(40, SeekOrigin.Begin);
                bwTarget.Write(lExtendedSize);
                bwTarget.Close();
                fsTarget.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
                return false;
            }
            return true;
        }

        #endregion
        #region 播放相关
        /// <summary>
        /// Switches the other tabs and the Quit control as a group, so the user cannot leave the
        /// recording tab while playback is running.
        /// </summary>
        private void EnableTabitems(bool enableFlag)
        {
            if (enableFlag)
            {
                CalenderTab.IsEnabled = true;
                DiaryClassifyTab.IsEnabled = true;
                PaintTab.IsEnabled = true;
                VideoTab.IsEnabled = true;
                SettingTab.IsEnabled = true;
                Quit.IsEnabled = true;
            }
            else
            {
                CalenderTab.IsEnabled = false;
                DiaryClassifyTab.IsEnabled = false;
                PaintTab.IsEnabled = false;
                VideoTab.IsEnabled = false;
                SettingTab.IsEnabled = false;
                Quit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each turn2* method enables only its own button among btnPlay, btnFgRec, btnBgRec and
        /// btnPlayWhole, so that button can still stop the mode. It then disables the editing
        /// controls and records the mode in PlayerRelationShip.
        /// </summary>
        private void turn2PlayWholeStateInRecord()
        {
            btnPlay.IsEnabled = false;
            btnFgRec.IsEnabled = false;
            btnBgRec.IsEnabled = false;
            btnPlayWhole.IsEnabled = true;
            DisableControlsWhenWorking();
            PlayerRelationShip = SliderPlayerRelationShip.PlayWholeWav;
        }

        private void turn2PlayPartStateInRecord()
        {
            btnPlay.IsEnabled = true;
            btnFgRec.IsEnabled = false;
            btnBgRec.IsEnabled = false;
            btnPlayWhole.IsEnabled = false;
            DisableControlsWhenWorking();
            PlayerRelationShip = SliderPlayerRelationShip.PlayPartWav;
        }

        private void turn2FgRecStateInRecord()
        {
            btnPlay.IsEnabled = false;
            btnFgRec.IsEnabled = true;
            btnBgRec.IsEnabled = false;
            btnPlayWhole.IsEnabled = false;
            DisableControlsWhenWorking();
            PlayerRelationShip = SliderPlayerRelationShip.FgRecorder;
        }

        private void turn2BgRecStateInRecord()
        {
            btnPlay.IsEnabled = false;
            btnFgRec.IsEnabled = false;
            btnBgRec.IsEnabled = true;
            btnPlayWhole.IsEnabled = false;
            DisableControlsWhenWorking();
            PlayerRelationShip = SliderPlayerRelationShip.BgRecorder;
        }

        private void DisableControlsWhenWorking()
        {
            FrameAdd_Record_Btn.IsEnabled = false;
            FrameDelete_Record_Btn.IsEnabled = false;
            FrameMovePrevious_Record_Btn.IsEnabled = false;
            FrameMoveNext_Record_Btn.IsEnabled = false;
            FramePaste_Record_Btn.IsEnabled = false;
            FrameCopy_Record_Btn.IsEnabled = false;
            FrameCut_Record_Btn.IsEnabled = false;
            FrameListViewInRecord.IsEnabled = false;
            btnFgDel.IsEnabled = false;
            btnBgDel.IsEnabled = false;
            EditingSpeedBtn.IsEnabled = false;
            checkboxFg.IsEnabled = false;
            checkboxBg.IsEnabled = false;
            PlayNumericUpDown1.IsEnabled = false;
            PlayNumericUpDown2.IsEnabled = false;
            myPlayProgressBar.IsEnabled = false;
            PlayEditingSpeedBtn.IsEnabled = false;
            // The loop toggle is the only control here left enabled while working.
            btnIsCircle.IsEnabled = true;
        }

        /// <summary>
        /// 更新播放进度条
        /// </summary>
        private void UpdateProgressBarAndCurFrame()
        {
            // An empty diary collapses every range to 0 and disables the progress bar. Otherwise
            // the spinners and bar use the 1-based range 1..Length.
            if (GobalVariable.EditingDiary.Length == 0)
            {
//注意设置的初始顺序
//播放条初始化
                PlayNumericUpDown1.Minimum = 0;
                PlayNumericUpDown1.Maximum = GobalVariable.EditingDiary.Length;
                PlayNumericUpDown2.Maximum = GobalVariable.EditingDiary.Length;
                PlayNumericUpDown2.Minimum = 0;
                myPlayProgressBar.ExMaximum = GobalVariable.EditingDiary.Length;
                myPlayProgressBar.ExMinimum = 0;
                myPlayProgressBar.Maximum = GobalVariable.EditingDiary.Length;
                myPlayProgressBar.Minimum = 0;
                myPlayProgressBar.Value = 0;
                myPlayProgressBar.IsEnabled = false;
//显示帧数
                tbCurrentFrame.Text = 0.ToString();
                tbAllFrame.Text = 0.ToString();
            }
            else
            {

//注意设置的初始顺序
//播放条初始化
                PlayNumericUpDown1.Minimum = 1;
                PlayNumericUpDown1.Maximum = GobalVariable.EditingDiary.Length;
                PlayNumericUpDown2.Maximum = GobalVariable.EditingDiary.Length;
                PlayNumericUpDown2.Minimum = 1;
                myPlayProgressBar.ExMaximum = GobalVariable.EditingDiary.Length;
                myPlayProgressBar.ExMinimum = 1;
                myPlayProgressBar.Maximum = GobalVariable.EditingDiary.Length;
                myPlayProgressBar.Minimum = 1;
                myPlayProgressBar.Value = 1;
                myPlayProgressBar.IsEnabled = true;
                // If nothing is selected, the first frame is selected so the current-frame display
                // and indexOfFramelist always have a valid index.
                if (FrameListViewInRecord.FrameList.SelectedIndex == -1)
                    FrameListViewInRecord.FrameList.SelectedIndex = 0;


//显示帧数
                tbCurrentFrame.Text = (FrameListViewInRecord.FrameList.SelectedIndex + 1).ToString();
                tbAllFrame.Text = GobalVariable.EditingDiary.Length.ToString();
                indexOfFramelist = FrameListViewInRecord.FrameList.SelectedIndex;
            }
        }

        /// <summary>
        /// Selects the first frame and seeds both speed buttons' Tag with a speed index: from the
        /// diary's recording frame rate when a recording exists, otherwise 1. btnPlayWhole later
        /// reads PlayEditingSpeedBtn.Tag back through Index2Speed.
        /// </summary>
        public void InitSpeedBtn()
        {
            //选中第一帧
            FrameListViewInRecord.FrameList.SelectedIndex = 0;
            //速度控制
            if (GobalVariable.IsRecordExist(GobalVariable.EditingDiary))
            {
                EditingSpeedBtn.Tag = Speed2Index(GobalVariable.EditingDiary.RecordingFrameRate);
                PlayEditingSpeedBtn.Tag = Speed2Index(GobalVariable.EditingDiary.RecordingFrameRate);
            }
            else
            {
                EditingSpeedBtn.Tag = 1;
                PlayEditingSpeedBtn.Tag = 1;
            }
            updateSpeedBtnWithoutIncrement(EditingSpeedBtn);
            updateSpeedBtnWithoutIncrement(PlayEditingSpeedBtn);
        }

        //确保2大于1，最大值及最小值的控制在XAML中已完成。
        private void PlayNumericUpDown1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // The start is clamped down to the end, so setting the start to 7 while the end is 5
            // leaves the start at 5.
            if (PlayNumericUpDown1.Value > PlayNumericUpDown2.Value)
                PlayNumericUpDown1.Value = PlayNumericUpDown2.Value;
        }

        private void PlayNumericUpDown2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // The end is raised to the start when it is moved below it, keeping start ≤ end from
            // either side.
            if (PlayNumericUpDown1.Value > PlayNumericUpDown2.Value)
                PlayNumericUpDown2.Value = PlayNumericUpDown1.Value;
        }

        #endregion

        #region 声明变量

        #endregion
    }
}
