// Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound (the sound card; not here): playback
// plays nothing; capture delivers silence at the format asked for, in step with the clock.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Priority }

    [Flags]
    public enum BufferDescriptionFlags { ControlEffects = 1, ControlFrequency = 2, ControlPan = 4, ControlVolume = 8, GlobalFocus = 16 }

    public enum BufferPlayFlags { Default = 0 }

    public enum LockFlag { None = 0 }

    public enum WaveFormatTag : short { Pcm = 1 }

    public class DeviceInformation
    {
        public Guid DriverGuid { get; internal set; }
    }

    /// <summary>
    /// The sound devices present: one default device.
    /// </summary>
    public class DevicesCollection
    {
        private readonly DeviceInformation[] devices = { new DeviceInformation { DriverGuid = Guid.Empty } };

        public DeviceInformation this[int index]
        {
            get { return devices[index]; }
        }
    }

    public class CaptureDevicesCollection : DevicesCollection
    {
    }

    public class Device
    {
        public Device(Guid driverGuid)
        {
        }

        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level)
        {
        }
    }

    public class BufferDescription
    {
        public BufferDescriptionFlags Flags { get; set; }
    }

    public class BufferStatus
    {
        public bool Playing { get; internal set; }
    }

    public class SecondaryBuffer
    {
        public SecondaryBuffer(string fileName, BufferDescription desc, Device parent)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Sound file not found.", fileName);
            }
        }

        public int Frequency { get; set; }

        // Nothing is played, so the buffer is never heard playing.
        public BufferStatus Status
        {
            get { return new BufferStatus(); }
        }

        public void SetCurrentPosition(int newPosition)
        {
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
        }

        public void Stop()
        {
        }
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public short BitsPerSample;
        public short BlockAlign;
        public int AverageBytesPerSecond;
    }

    public class Capture
    {
        public Capture(Guid driverGuid)
        {
        }
    }

    public class CaptureBufferDescription
    {
        public WaveFormat Format;
        public int BufferBytes;
    }

    /// <summary>
    /// A ring buffer of BufferBytes that fills with silence at the format's byte rate while started.
    /// </summary>
    public class CaptureBuffer
    {
        private readonly WaveFormat format;
        private readonly byte[] data;
        private readonly Stopwatch clock = new Stopwatch();

        public CaptureBuffer(CaptureBufferDescription desc, Capture parent)
        {
            format = desc.Format;
            data = new byte[desc.BufferBytes];
            if (format.BitsPerSample == 8)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0x80;     // 8-bit PCM silence
                }
            }
        }

        public void Start(bool looping)
        {
            clock.Start();
        }

        public void Stop()
        {
            clock.Stop();
        }

        /// <summary>
        /// Capture and read positions are always equal here. On a real DirectSound device the
        /// capture position runs ahead of the read position.
        /// </summary>
        public void GetCurrentPosition(out int capturePosition, out int readPosition)
        {
            long bytes = clock.ElapsedTicks * format.AverageBytesPerSecond / Stopwatch.Frequency;
            bytes -= bytes % format.BlockAlign;
            capturePosition = readPosition = (int)(bytes % data.Length);
        }

        /// <summary>
        /// This always returns a byte array and ignores returnedDataType. Managed DirectX returns
        /// an array of the type asked for.
        /// </summary>
        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            byte[] result = new byte[ranks[0]];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = data[(bufferStartingLocation + i) % data.Length];
            }
            return result;
        }
    }
}
