using System.IO;
using System.Threading;
using Microsoft.DirectX.DirectSound;

namespace DSoundRecord
{
    public delegate void DataArriveHandler(object sender, DataArriveEventArgs e);

    /// <summary>
    /// 录音: records PCM mono 8-bit at 11025 Hz from the first capture device into a WAV file.
    /// Every chunk read from the capture buffer is also handed to dataArriveEvent, on the
    /// recording thread.
    /// </summary>
    public class SoundRecord
    {
        private const int recordFrequency = 11025;
        private const int cNotifyNum = 10;          //每秒读取缓冲区的次数

        public event DataArriveHandler dataArriveEvent;

        private WaveFormat mWavFormat;
        private string mFileName;
        private CaptureBuffer mRecBuffer;
        private int mBufferSize;
        private int mNextCaptureOffset;
        private int mSampleCount;
        private BinaryWriter mWriter;
        private Thread mRecThread;
        private volatile bool mRecording;

        public SoundRecord()
        {
            mWavFormat = new WaveFormat();
            mWavFormat.FormatTag = WaveFormatTag.Pcm;
            mWavFormat.Channels = 1;
            mWavFormat.SamplesPerSecond = recordFrequency;
            mWavFormat.BitsPerSample = 8;
            // 1 channel × 8 bits / 8 = 1 byte per sample, so 11025 bytes per second.
            mWavFormat.BlockAlign = (short)(mWavFormat.Channels * mWavFormat.BitsPerSample / 8);
            mWavFormat.AverageBytesPerSecond = mWavFormat.BlockAlign * mWavFormat.SamplesPerSecond;
        }

        public void SetFileName(string filename)
        {
            mFileName = filename;
        }

        /// <summary>
        /// Opens the capture device with a one-second ring buffer, writes the WAV header and
        /// starts reading the buffer cNotifyNum times a second.
        /// </summary>
        public void RecStart()
        {
            CaptureDevicesCollection devices = new CaptureDevicesCollection();
            Capture capture = new Capture(devices[0].DriverGuid);
            CaptureBufferDescription desc = new CaptureBufferDescription();
            desc.Format = mWavFormat;
            // The ring holds one second of audio: 11025 bytes.
            mBufferSize = mWavFormat.AverageBytesPerSecond;
            desc.BufferBytes = mBufferSize;
            mRecBuffer = new CaptureBuffer(desc, capture);
            mNextCaptureOffset = 0;
            mSampleCount = 0;

            mWriter = new BinaryWriter(new FileStream(mFileName, FileMode.Create));
            WriteSoundFileHead(mWriter);

            mRecording = true;
            // true makes the buffer loop, so capture wraps back to offset 0 at the end.
            mRecBuffer.Start(true);
            mRecThread = new Thread(new ThreadStart(RecordLoop));
            mRecThread.IsBackground = true;
            mRecThread.Start();
        }

        /// <summary>
        /// Saves what is left in the buffer and writes the RIFF and data sizes into the header.
        /// </summary>
        public void RecStop()
        {
            mRecording = false;
            // Joining before the last read keeps the loop thread and this thread from writing
            // mWriter at the same time.
            mRecThread.Join();
            mRecBuffer.Stop();
            RecordCapturedData();

            mWriter.Seek(4, SeekOrigin.Begin);
            // The RIFF size is the data plus the 36 header bytes after this field. 2 s of audio
            // gives 22050 + 36 = 22086.
            mWriter.Write(mSampleCount + 36);
            mWriter.Seek(40, SeekOrigin.Begin);
            // Offset 40 is the data length field, the last 4 of the 44 header bytes.
            mWriter.Write(mSampleCount);
            mWriter.Close();
            mWriter = null;
            mRecBuffer = null;
        }

        /// <summary>
        /// 创建只有44字节文件头、没有数据的wav文件
        /// </summary>
        public void CreateSoundFileHead(string wav)
        {
            using (BinaryWriter writer = new BinaryWriter(new FileStream(wav, FileMode.Create)))
            {
                WriteSoundFileHead(writer);
            }
        }

        private void WriteSoundFileHead(BinaryWriter writer)
        {
            // 12 bytes of RIFF header, 24 bytes of fmt chunk and 8 bytes of data header: 44 in
            // all.
            writer.Write("RIFF".ToCharArray());
            writer.Write(36);                                   //文件长度-8，数据长度为0
            writer.Write("WAVE".ToCharArray());
            writer.Write("fmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)mWavFormat.FormatTag);
            writer.Write(mWavFormat.Channels);
            writer.Write(mWavFormat.SamplesPerSecond);
            writer.Write(mWavFormat.AverageBytesPerSecond);
            writer.Write(mWavFormat.BlockAlign);
            writer.Write(mWavFormat.BitsPerSample);
            writer.Write("data".ToCharArray());
            writer.Write(0);                                    //数据长度，RecStop时补写
        }

        private void RecordLoop()
        {
            while (mRecording)
            {
                // About 1103 bytes arrive per 100 ms pass, far less than the one-second ring.
                Thread.Sleep(1000 / cNotifyNum);
                RecordCapturedData();
            }
        }

        /// <summary>
        /// 把上次读到的位置与当前可读位置之间的数据写入文件，并通知数据到达
        /// </summary>
        private void RecordCapturedData()
        {
            int capturePos, readPos;
            mRecBuffer.GetCurrentPosition(out capturePos, out readPos);
            int lockSize = readPos - mNextCaptureOffset;
            // When the read position has wrapped past the buffer end, add the size. Offset 10000
            // and readPos 1000 give 1000 - 10000 + 11025 = 2025 bytes.
            if (lockSize < 0)
            {
                lockSize += mBufferSize;
            }
            // Equal positions mean nothing new has arrived since the last read.
            if (lockSize == 0)
            {
                return;
            }
            byte[] data = (byte[])mRecBuffer.Read(mNextCaptureOffset, typeof(byte), LockFlag.None, lockSize);
            mWriter.Write(data, 0, data.Length);
            mSampleCount += data.Length;
            mNextCaptureOffset = (mNextCaptureOffset + data.Length) % mBufferSize;

            // Copied first, so a handler removed on another thread between the check and the call
            // cannot leave it null. Handlers run on the recording thread, and once more on
            // RecStop's thread.
            DataArriveHandler handler = dataArriveEvent;
            if (handler != null)
            {
                handler(this, new DataArriveEventArgs(ref data));
            }
        }
    }
}
