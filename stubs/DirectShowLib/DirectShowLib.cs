// Stand-in for DirectShow (Windows COM, through DirectShowLib), one analog TV capture card with a tuner
// and a crossbar, and a webcam enumerated after it, with neither: only the members that AVControl calls.
// Each device's filter is a real COM object (CaptureFilter.c); the graphs, the tuner and the crossbar are
// managed objects. The card keeps its routing for the life of the process, as a device does, and writes
// each Route to standard output.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    [ComImport, Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
    }

    public interface IMediaControl
    {
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int FindInterface(object pCategory, object pType, IBaseFilter pf, Guid riid, out object ppint);
    }

    [Guid("211A8766-03AC-11D1-8D13-00AA00BD8339")]
    public interface IAMTVTuner
    {
    }

    [Guid("C6E13380-30AC-11D0-A18C-00A0C9118956")]
    public interface IAMCrossbar
    {
        int get_PinCounts(out int OutputPinCount, out int InputPinCount);
        int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType);
        int get_IsRoutedTo(int OutputPinIndex, out int InputPinIndex);
        int Route(int OutputPinIndex, int InputPinIndex);
    }

    public enum PhysicalConnectorType
    {
        Video_Tuner,
        Video_Composite,
        Video_SVideo,
        Video_VideoDecoder,
        Audio_Tuner,
        Audio_Line,
        Audio_AudioDecoder
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                throw new COMException("DirectShow failed", hr);
        }
    }

    public class DsDevice
    {
        private static readonly DsDevice[] VideoInputDevices = {
            new DsDevice(@"\\?\pci#ven_0000&dev_0000#tvcard", "Analog TV Capture Card", true),
            new DsDevice(@"\\?\usb#vid_0000&pid_0000#webcam", "USB Video Camera", false) };

        private DsDevice(string devicePath, string name, bool card)
        {
            DevicePath = devicePath;
            Name = name;
            Mon = new Moniker(card);
        }

        public string DevicePath { get; private set; }
        public string Name { get; private set; }
        public Moniker Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            // Any other category gives an empty array here. DirectShow enumerates the devices
            // registered under that category.
            return category == FilterCategory.VideoInputDevice ? VideoInputDevices : new DsDevice[0];
        }
    }

    public class Moniker
    {
        // The moniker that bound each filter: only the card's filters have the tuner and the crossbar.
        internal static readonly ConditionalWeakTable<object, Moniker> Bound = new ConditionalWeakTable<object, Moniker>();
        internal readonly bool Card;

        [DllImport("CaptureFilter")]
        private static extern IntPtr CreateFilter(ref Guid iid);

        internal Moniker(bool card)
        {
            Card = card;
        }

        // Hands back a new filter of this moniker's device, answering riidResult.
        public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            IntPtr filter = CreateFilter(ref riidResult);
            ppvResult = Marshal.GetObjectForIUnknown(filter);
            Marshal.Release(filter);
            Bound.Remove(ppvResult);
            Bound.Add(ppvResult, this);
        }
    }

    public class FilterGraph : IGraphBuilder, IMediaControl
    {
        internal readonly List<IBaseFilter> Filters = new List<IBaseFilter>();

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            Filters.Add(pFilter);
            return 0;
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private static readonly Tuner CardTuner = new Tuner();
        private static readonly Crossbar CardCrossbar = new Crossbar();
        private FilterGraph graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            graph = (FilterGraph)pfg;
            return 0;
        }

        // The card's tuner or crossbar, for the card's filter in this builder's graph.
        public int FindInterface(object pCategory, object pType, IBaseFilter pf, Guid riid, out object ppint)
        {
            Moniker moniker;
            ppint = null;
            if (graph == null || !graph.Filters.Contains(pf))
                return E_FAIL;
            if (!Moniker.Bound.TryGetValue(pf, out moniker) || !moniker.Card)
                return E_NOINTERFACE;
            if (riid == typeof(IAMTVTuner).GUID)
                ppint = CardTuner;
            else if (riid == typeof(IAMCrossbar).GUID)
                ppint = CardCrossbar;
            return ppint == null ? E_NOINTERFACE : 0;
        }
    }

    internal class Tuner : IAMTVTuner
    {
    }

    // Outputs: 0 video decoder, 1 audio decoder. Inputs: video 0-4 (tuner, composite, S-Video, composite, S-Video),
    // each related to the audio input 5 above it (tuner, then line). It starts routed to the tuner.
    internal class Crossbar : IAMCrossbar
    {
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int VideoInputs = 5;

        private static readonly PhysicalConnectorType[] Outputs = {
            PhysicalConnectorType.Video_VideoDecoder, PhysicalConnectorType.Audio_AudioDecoder };
        private static readonly PhysicalConnectorType[] Inputs = {
            PhysicalConnectorType.Video_Tuner, PhysicalConnectorType.Video_Composite, PhysicalConnectorType.Video_SVideo,
            PhysicalConnectorType.Video_Composite, PhysicalConnectorType.Video_SVideo,
            PhysicalConnectorType.Audio_Tuner, PhysicalConnectorType.Audio_Line, PhysicalConnectorType.Audio_Line,
            PhysicalConnectorType.Audio_Line, PhysicalConnectorType.Audio_Line };

        private readonly int[] routedTo = { 0, VideoInputs };

        public int get_PinCounts(out int OutputPinCount, out int InputPinCount)
        {
            OutputPinCount = Outputs.Length;
            InputPinCount = Inputs.Length;
            return 0;
        }

        public int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType)
        {
            PhysicalConnectorType[] pins = IsInputPin ? Inputs : Outputs;
            int half = pins.Length / 2;
            PinIndexRelated = -1;
            PhysicalType = default(PhysicalConnectorType);
            if (PinIndex < 0 || PinIndex >= pins.Length)
                return E_INVALIDARG;
            PinIndexRelated = PinIndex < half ? PinIndex + half : PinIndex - half;
            PhysicalType = pins[PinIndex];
            return 0;
        }

        public int get_IsRoutedTo(int OutputPinIndex, out int InputPinIndex)
        {
            InputPinIndex = -1;
            if (OutputPinIndex < 0 || OutputPinIndex >= Outputs.Length)
                return E_INVALIDARG;
            InputPinIndex = routedTo[OutputPinIndex];
            return 0;
        }

        // The video output takes a video input, the audio output an audio input.
        public int Route(int OutputPinIndex, int InputPinIndex)
        {
            bool video = OutputPinIndex == 0;
            if (OutputPinIndex < 0 || OutputPinIndex >= Outputs.Length || InputPinIndex < 0 || InputPinIndex >= Inputs.Length
                || video != (InputPinIndex < VideoInputs))
                return E_INVALIDARG;
            routedTo[OutputPinIndex] = InputPinIndex;
            // A real crossbar writes nothing. VideoTests reads these lines from standard output.
            Console.WriteLine("Crossbar: output " + OutputPinIndex + " routed to input " + InputPinIndex);
            return 0;
        }
    }
}
