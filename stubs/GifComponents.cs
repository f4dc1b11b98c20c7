// Replacement for Gif.Components' AnimatedGifEncoder (the NGif-based GIF writer, not served here):
// collects the frames and hands the encoding of the animated GIF on to SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private string file;
        private int delay;          // 1/100 s, as GIF stores it
        private ushort repeat = 1;  // ImageSharp: 0 loops forever, 1 plays once
        private Image<Rgba32> gif;

        public void Start(string file)
        {
            this.file = file;
            gif = null;
        }

        /// <summary>
        /// Delay in milliseconds for the frames added after this call.
        /// </summary>
        public void SetDelay(int ms)
        {
            delay = (int)Math.Round(ms / 10f);
        }

        /// <summary>
        /// 0 loops forever, -1 plays once, n loops n times.
        /// </summary>
        public void SetRepeat(int iter)
        {
            repeat = iter < 0 ? (ushort)1 : (ushort)iter;
        }

        public void AddFrame(System.Drawing.Image im)
        {
            Image<Rgba32> frame;
            using (MemoryStream ms = new MemoryStream())
            {
                im.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                frame = SixLabors.ImageSharp.Image.Load<Rgba32>(ms);
            }
            frame.Frames.RootFrame.Metadata.GetGifMetadata().FrameDelay = delay;
            if (gif == null)
            {
                gif = frame;
                return;
            }
            gif.Frames.AddFrame(frame.Frames.RootFrame);
            frame.Dispose();
        }

        /// <summary>
        /// Writes the file; with no frame added nothing is written.
        /// </summary>
        public void Finish()
        {
            if (gif == null)
            {
                return;
            }
            gif.Metadata.GetGifMetadata().RepeatCount = repeat;
            gif.SaveAsGif(file);
            gif.Dispose();
            gif = null;
        }
    }
}
