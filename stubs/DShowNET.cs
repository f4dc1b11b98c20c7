// Stand-in for DirectShow.NET (DShowNET, DShowNET.Device), the wrapper of Windows' DirectShow used
// for the camera, a device that is not here: DsDev.GetDevicesOfCat finds no camera, so the program
// takes its own no-camera path; the graph interfaces are declared but nothing implements them.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace DShowNET
{
    public interface IMediaSample
    {
    }

    public interface IBaseFilter
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int RenderStream(ref Guid pCategory, ref Guid pType, IBaseFilter pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool OneShot);
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetBufferSamples(bool BufferThem);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
    }

    public interface IMediaEventEx
    {
        int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        int FreeEventParams(DsEvCode lEvCode, int lParam1, int lParam2);
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    public interface IVideoWindow
    {
        int put_Visible(int visibility);
        int put_Owner(IntPtr owner);
        int put_WindowStyle(int windowStyle);
        int SetWindowPosition(int left, int top, int width, int height);
    }

    public enum DsEvCode
    {
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public int ImageSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    public static class Clsid
    {
        public static readonly Guid FilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid CaptureGraphBuilder2 = new Guid("bf87b6e1-8c27-11d0-b3f0-00aa003761c5");
        public static readonly Guid SampleGrabber = new Guid("c1f400a0-3f08-11d3-9f0b-006008039e37");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public static class DsHlp
    {
        public const int OATRUE = -1;
        public const int OAFALSE = 0;
    }

    public static class DsUtils
    {
        public static bool IsCorrectDirectXVersion()
        {
            // Always true here, unlike DirectShow.NET, which checks the installed DirectX.
            return true;
        }
    }

    public static class DsBugWO
    {
        public static object CreateDsInstance(ref Guid clsid, ref Guid riid)
        {
            // Always throws here, whereas DirectShow.NET creates the COM object.
            throw new COMException("DirectShow is not present.", unchecked((int)0x80040154));
        }
    }
}

namespace DShowNET.Device
{
    public static class DsDev
    {
        /// <summary>
        /// No camera is here: finds no device of any category.
        /// </summary>
        public static bool GetDevicesOfCat(Guid cat, out ArrayList devs)
        {
            devs = null;
            return false;
        }
    }

#pragma warning disable 618
    public class DsDevice : IDisposable
    {
        public UCOMIMoniker Mon;

        public void Dispose()
        {
            Mon = null;
        }
    }
#pragma warning restore 618
}
