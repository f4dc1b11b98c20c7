// Stand-in for the AviFile library (AviManager, VideoStream), which wraps Windows' Video for Windows
// to write AVI files; that is not here and no served package writes AVI. It does not write a real
// AVI: the file keeps the frame rate, the frames (as PNG) and any added wave files, so that
// reopening it (open = true) counts the frames.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace AviFile
{
    public class AviManager
    {
        private const string Mark = "AviFile stand-in";
        private readonly string fileName;
        private VideoStream videoStream;
        private readonly List<KeyValuePair<int, byte[]>> audio = new List<KeyValuePair<int, byte[]>>();

        /// <summary>
        /// open = false starts a new file; open = true reads an existing one for editing.
        /// </summary>
        public AviManager(string fileName, bool open)
        {
            this.fileName = fileName;
            if (!open)
            {
                return;
            }
            using (BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (r.ReadString() != Mark)
                {
                    throw new InvalidDataException(fileName + " is not a video file.");
                }
                videoStream = new VideoStream(r.ReadDouble());
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    videoStream.frames.Add(r.ReadBytes(r.ReadInt32()));
                }
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    int start = r.ReadInt32();
                    audio.Add(new KeyValuePair<int, byte[]>(start, r.ReadBytes(r.ReadInt32())));
                }
            }
        }

        public VideoStream AddVideoStream(bool isCompressed, double frameRate, Bitmap firstFrame)
        {
            videoStream = new VideoStream(frameRate);
            videoStream.AddFrame(firstFrame);
            return videoStream;
        }

        public VideoStream GetVideoStream()
        {
            return videoStream;
        }

        public void AddAudioStream(string waveFileName, int startAtFrame)
        {
            audio.Add(new KeyValuePair<int, byte[]>(startAtFrame, File.ReadAllBytes(waveFileName)));
        }

        public void Close()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write(Mark);
                w.Write(videoStream.frameRate);
                w.Write(videoStream.frames.Count);
                foreach (byte[] frame in videoStream.frames)
                {
                    w.Write(frame.Length);
                    w.Write(frame);
                }
                w.Write(audio.Count);
                foreach (KeyValuePair<int, byte[]> a in audio)
                {
                    w.Write(a.Key);
                    w.Write(a.Value.Length);
                    w.Write(a.Value);
                }
            }
        }
    }

    public class VideoStream
    {
        internal readonly double frameRate;
        internal readonly List<byte[]> frames = new List<byte[]>();

        internal VideoStream(double frameRate)
        {
            this.frameRate = frameRate;
        }

        public int CountFrames
        {
            get { return frames.Count; }
        }

        public void AddFrame(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                frames.Add(ms.ToArray());
            }
        }
    }
}
