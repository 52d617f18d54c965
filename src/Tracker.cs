/*
 * Wraps a DirectShow filter graph that takes video from a capture device or a file and shows it
 * inside a host window. Except in CaptureForGrab, the video also passes through a dot or line
 * tracking filter. Each start method (Capture, CaptureForGrab, PreviewFile, TranscribeFile) builds
 * a new graph, starts _MediaEventThread to watch for completion, and relies on Close to tear it
 * down. A non-null _filterGraph is the shared "open" flag that the properties, the guards and the
 * event thread all read. The tracking filter hands frame reports to _eventsForm, and Report takes
 * a LatestFrameReport, sorts its detections, appends them to a text file and raises FrameComplete.
 * Tracking settings live in a serializable Config that SaveConfiguration and LoadConfiguration
 * turn into and out of Base64 text.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

using PelriTix.PositionSense.DirectShow;
using Ids = PelriTix.PositionSense.DirectShow.Ids;
using IBindCtx = System.Runtime.InteropServices.ComTypes.IBindCtx;
using IMoniker = System.Runtime.InteropServices.ComTypes.IMoniker;
using IEnumMoniker = System.Runtime.InteropServices.ComTypes.IEnumMoniker;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// this object only through ITracker and ITracker2.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("AAE39A11-9009-4c81-8CAB-77688C2EF64E")]
    public class Tracker : ITracker, ITracker2
    {
        #region Constants/fields

        #region Events
        /// <summary>
        /// Raised at the end of each Report call, including the Report(null) made when a new graph
        /// starts; exceptions thrown by handlers are swallowed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler FrameComplete;
        /// <summary>
        /// Raised from ReportMouseClick with the click divided by the current display scale, so
        /// handlers get image coordinates rather than window pixels.
        /// </summary>
        [field: NonSerialized]
        public event MouseClickHandler MouseClick;
        /// <summary>
        /// Raised by NotifyComplete, which swallows exceptions thrown by handlers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler RunComplete;

        #endregion

        #region Config

        private const double MaxDeviation = .2;
        /// <summary>
        /// Everything SaveConfiguration serializes; LoadConfiguration replaces the whole instance.
        /// Any field added here travels in saved configurations, and its type must get past
        /// ConfigBinder when one is read back.
        /// </summary>
        [Serializable]
        internal class Config
        {
            /// <summary>
            /// Compared by reference in the CameraId setter; its Moniker string is what Capture
            /// parses to rebind the device, and its FrameSize and Orientation shape the format
            /// requested in _SetCaptureResolution.
            /// </summary>
            public ITrackerCameraId CameraId;
            /// <summary>
            /// Flat (property, value, flags) triples read from IAMCameraControl. Null means nothing
            /// has been captured for this camera yet, which makes the next Capture save settings
            /// instead of applying them.
            /// </summary>
            public List<Int32> CameraSettings;
            /// <summary>
            /// Same triple layout as CameraSettings, for IAMVideoProcAmp properties. It is applied
            /// only when CameraSettings is also non-null, because Capture chooses between saving
            /// and loading from CameraSettings alone.
            /// </summary>
            public List<Int32> VideoSettings;
            public TrackerMode DetectionMode;

            /// <summary>
            /// Diameter bounds that the setters keep in [0, 1]. The defaults Min 1 and Max 0 form
            /// an inverted range, which IsFullyConfigured reports as not configured.
            /// </summary>
            public double MinDiameter = 1;
            public double MaxDiameter = 0;
            /// <summary>
            /// Sent to the tracking filter with each profile; the deviation that Report reads back
            /// through GetProfile is not stored here.
            /// </summary>
            public double MaxDeviation = .2;
            /// <summary>
            /// Colours in 16-bit RGB555 form. Kept non-null (the setter and ClearProfile use an
            /// empty array) because _UpdateTrackingFilter pins this array and reads its Length.
            /// </summary>
            public Int16[] Rgb555Colors = new Int16[0];
        }
        /// <summary>
        /// LoadConfiguration replaces this whole object, so code should not hold on to it or to its
        /// lists across that call.
        /// </summary>
        private Config _config = new Config();
        /// <summary>
        /// Kept outside Config, so overlay choices are not saved with the configuration.
        /// </summary>
        private OverlayFlags _overlays = OverlayFlags.ShowCenters;

        #endregion

        #region Host components

        /// <summary>
        /// Target rectangle in the host window; _ApplyHostPosition centres the scaled video inside
        /// it.
        /// </summary>
        private Win32.RECT _hostPosition;
        /// <summary>
        /// Factor from image pixels to window pixels, set by _ApplyHostPosition. ReportMouseClick
        /// divides by it to map clicks back to image coordinates.
        /// </summary>
        private double _hostPositionScale;

        #endregion

        #region Report/output file

        /// <summary>
        /// Inclusive frame range for the detection text file. Report writes only frames inside it
        /// and only while _outputFilename is set; Close resets all three.
        /// </summary>
        private long _firstOutputFrame;
        private long _lastOutputFrame;
        private string _outputFilename;

        #endregion

        #region Filters

        /// <summary>
        /// Non-null while a graph is open. IsRunning, State, the property guards and
        /// _MediaEventThread's loop all test it, and Close clears it before anything else.
        /// </summary>
        private IGraphBuilder _filterGraph;
        /// <summary>
        /// Connects pins by category. Start methods attach it to _filterGraph, and Close saves
        /// camera settings only when it exists.
        /// </summary>
        private ICaptureGraphBuilder2 _captureGraph;
        /// <summary>
        /// Dot or line filter chosen by DetectionMode. It is null when closed and in
        /// CaptureForGrab, which is why the profile methods check it before pushing values.
        /// </summary>
        private ITrackingFilter _trackingFilter;
        private IBaseFilter _captureFilter;

        /// <summary>
        /// Receives frame reports from the tracking filter and, through the video window's message
        /// drain, the window's mouse and keyboard messages.
        /// </summary>
        EventsForm _eventsForm;
        /// <summary>
        /// Polls graph events. Close joins it after nulling _filterGraph so that its loop ends.
        /// </summary>
        Thread _mediaEventsThread;
        #endregion

        #endregion

        #region Life and death

        /// <summary>
        /// AssemblyResolve handler attached only for the duration of LoadConfiguration. It matches
        /// a requested assembly to one already loaded by short name alone, so a configuration
        /// naming another version of a loaded assembly still resolves. Returns null when no loaded
        /// assembly matches.
        /// </summary>
        private static Assembly _AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly retval = null;

            string shortName = args.Name.Split(new[] { ',' })[0];
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly assembly in loaded)
            {
                string shortLoadedName = assembly.FullName.Split(new[] { ',' })[0];
                if (shortName == shortLoadedName)
                {
                    retval = assembly;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// ClearProfile sets the inverted diameter range and an empty colour list; with no tracking
        /// filter yet, its _UpdateTrackingFilter call does nothing.
        /// </summary>
        public Tracker()
        {
            _eventsForm = new EventsForm(this);
            ClearProfile();
        }
        #endregion

        #region Simple Properties

        /// <summary>
        /// Changeable only while closed, because the mode picks which tracking filter class
        /// _CreateAppropriateTrackingFilter builds when a graph starts. Assigning the current value
        /// is accepted even while open.
        /// </summary>
        public TrackerMode DetectionMode
        {
            get { return _config.DetectionMode; }
            set
            {
                if (_config.DetectionMode != value)
                {
                    if (_filterGraph != null)
                        throw new ApplicationException("Cannot change detection mode while tracker is open");
                    _config.DetectionMode = value;
                }
            }
        }

        /// <summary>
        /// Changing the camera is rejected while open. Saved camera settings are dropped when the
        /// new id's Moniker differs from the old one, or when either id is null. The next Capture
        /// then records the new device's settings instead of applying another device's.
        /// </summary>
        public ITrackerCameraId CameraId
        {
            get { return _config.CameraId; }
            set
            {
                ITrackerCameraId oldId = _config.CameraId;
                if (oldId != value)
                {
                    if (_filterGraph != null)
                        throw new ApplicationException("Cannot change camera while tracker is open");
                    if (oldId == null || value == null || oldId.Moniker != value.Moniker)
                        _config.CameraSettings = null;
                    _config.CameraId = value;
                }
            }
        }

        /// <summary>
        /// Clamps to [0, 1] (1.5 becomes 1, -0.2 becomes 0) and raises MaxDiameter if needed: Min
        /// 0.3 with Max 0.1 gives Max 0.3. A running filter receives the new profile.
        /// </summary>
        public double MinDotDiameter
        {
            get { return _config.MinDiameter; }
            set
            {
                double diameter = Math.Max(Math.Min(value, 1), 0);
                if (_config.MinDiameter != diameter)
                {
                    _config.MinDiameter = diameter;
                    if (_config.MinDiameter > _config.MaxDiameter)
                        _config.MaxDiameter = _config.MinDiameter;
                    _UpdateTrackingFilter();
                }
            }
        }
        /// <summary>
        /// Mirror of MinDotDiameter: it clamps to [0, 1] and lowers MinDiameter to match, so Max
        /// 0.2 with Min 0.5 gives Min 0.2.
        /// </summary>
        public double MaxDotDiameter
        {
            get { return _config.MaxDiameter; }
            set
            {
                double diameter = Math.Max(Math.Min(value, 1), 0);
                if (_config.MaxDiameter != diameter)
                {
                    _config.MaxDiameter = diameter;
                    if (_config.MinDiameter > _config.MaxDiameter)
                        _config.MinDiameter = _config.MaxDiameter;
                    _UpdateTrackingFilter();
                }
            }
        }
        /// <summary>
        /// The getter returns the stored array itself. The setter stores a copy, so later changes
        /// to the caller's array do not reach the config, and null becomes an empty array.
        /// </summary>
        public Int16[] Colors
        {
            get { return _config.Rgb555Colors; }
            set
            {
                if (value == null)
                {
                    _config.Rgb555Colors = new Int16[0];
                }
                else
                {
                    _config.Rgb555Colors = (Int16[])value.Clone();
                }
                _UpdateTrackingFilter();
            }
        }
        /// <summary>
        /// Stored even while closed; each start method that builds a tracking filter pushes
        /// _overlays to it.
        /// </summary>
        public OverlayFlags Overlays
        {
            get { return _overlays; }
            set
            {
                _overlays = value;
                if (_trackingFilter != null)
                    _trackingFilter.SetOverlayFlags((UInt32)_overlays);
            }
        }


        /// <summary>
        /// Reports whether a graph exists. A start method that fails calls Close, so this is false
        /// afterwards.
        /// </summary>
        public bool IsRunning
        {
            get { return _filterGraph != null; }
        }
        /// <summary>
        /// Applied at once when a graph is open. Otherwise it is stored, and the start methods call
        /// _ApplyHostPosition themselves.
        /// </summary>
        public Win32.RECT HostPosition
        {
            get { return _hostPosition; }
            set
            {
                _hostPosition = value;
                if (_filterGraph != null)
                    _ApplyHostPosition();
            }
        }
        #endregion

        #region Getting capture devices/resolutions
        /// <summary>
        /// Lists capture formats at least 640 pixels wide, with no upper limit.
        /// </summary>
        public ITrackerCameraId[] GetSystemCameraIds()
        {
            return GetSystemCameraIds2(640, 0);
        }
        /// <summary>
        /// Enumerates video input devices and returns one entry per RGB24 VideoInfo capability
        /// whose width lies in [minWidth, maxWidth], so a device with several sizes appears several
        /// times. maxWidth 0 means no upper limit. Each entry holds the device name, size,
        /// orientation, highest frame rate and moniker display name.
        /// </summary>
        public ITrackerCameraId[] GetSystemCameraIds2(int minWidth, int maxWidth)
        {
            if (maxWidth == 0)
                maxWidth = int.MaxValue;

            List<ITrackerCameraId> cameras = new List<ITrackerCameraId>();

            ICreateDevEnum sysDevEnum = null;
            IEnumMoniker devEnum = null;
            // A one-element array because IEnumMoniker.Next fills an array; Next returns 0 only
            // while it has delivered a moniker.
            IMoniker[] devMoniker = new IMoniker[1];
            Object tempObj = null;
            IPropertyBag nameBag = null;
            IAMStreamConfig streamConfig = null;
            IntPtr vscc = IntPtr.Zero;
            AM_MEDIA_TYPE mt = null;
            IBaseFilter captureFilter = null;
            IPin outputPin = null;


            try
            {
                sysDevEnum = (ICreateDevEnum)new SystemDeviceEnum();
                HR.Check(sysDevEnum.CreateClassEnumerator(Ids.CLSID_VideoInputDeviceCategory, out devEnum, CDEF.None), "enumerating video input devices");
                if (devEnum != null)
                {
                    Guid bagID = typeof(IPropertyBag).GUID;
                    while (devEnum.Next(1, devMoniker, IntPtr.Zero) == 0)
                    {
                        devMoniker[0].BindToStorage(null, null, ref bagID, out tempObj);
                        if (tempObj is IPropertyBag)
                        {
                            nameBag = (IPropertyBag)tempObj;
                            object val = null;
                            // skip unsupported/unnamed video input devices
                            if (HR.Failed(nameBag.Read("Description", out val, IntPtr.Zero)))
                            {
                                // Only devices whose Description read fails get past the check
                                // above. FriendlyName supplies the name, with a fixed fallback
                                // when the value is not a string.
                                nameBag.Read("FriendlyName", out val, IntPtr.Zero);
                                string deviceName = (val is string ? val.ToString() : "no-name device");
                                string devicePath = null;
                                // The display name is stored in the camera id, and Capture later
                                // parses it back through _GetCaptureFilterFromMoniker.
                                devMoniker[0].GetDisplayName(null, null, out devicePath);
                                captureFilter = _GetCaptureFilterFromMoniker(devicePath);
                                outputPin = _FindPinByCategory(captureFilter, PIN_DIRECTION.OUTPUT, Ids.PIN_CATEGORY_CAPTURE);
                                
                                // use the streaming information to get our formats
                                streamConfig = outputPin as IAMStreamConfig;
                                int capCount, capSize;
                                
                                // Capabilities are read only when the pin exposes IAMStreamConfig
                                // and its caps size matches VIDEO_STREAM_CONFIG_CAPS, since each
                                // GetStreamCaps call writes capSize bytes into vscc.
                                if(streamConfig != null &&
                                    HR.Succeeded(streamConfig.GetNumberOfCapabilities(out capCount, out capSize)) && 
                                        Marshal.SizeOf(typeof(VIDEO_STREAM_CONFIG_CAPS)) == capSize)
                                {
                                    VIDEOINFOHEADER videoInfo = new VIDEOINFOHEADER();
                                    VIDEO_STREAM_CONFIG_CAPS vscCaps = new VIDEO_STREAM_CONFIG_CAPS();
                                    // One buffer is reused for every capability index and freed
                                    // after the loop.
                                    vscc = Marshal.AllocHGlobal(capSize);
                                    for(int i = 0; i < capCount; i++)
                                    {
                                        if (HR.Succeeded(streamConfig.GetStreamCaps(i, out mt, vscc)) &&
                                            mt.formattype == Ids.FORMAT_VideoInfo && mt.subtype == Ids.MEDIASUBTYPE_RGB24)
                                        {
                                            Marshal.PtrToStructure(vscc, vscCaps);
                                            Marshal.PtrToStructure(mt.pbFormat, videoInfo);
                                            // The sign of biHeight carries the row order (positive
                                            // bottom-up, negative top-down). The size uses its
                                            // absolute value and Math.Sign keeps the direction:
                                            // -480 gives height 480 and orientation -1.
                                            Size size = new Size(videoInfo.bmiHeader.biWidth, Math.Abs(videoInfo.bmiHeader.biHeight));
                                            // MinFrameInterval is in 100-nanosecond units, so
                                            // 333333 gives 10000000 / 333333 = 30 frames per
                                            // second, the fastest rate the capability allows.
                                            if (size.Width >= minWidth
                                                && size.Width <= maxWidth)
                                                cameras.Add(new TrackerCameraId(deviceName, 
                                                    size,
                                                    Math.Sign(videoInfo.bmiHeader.biHeight),
                                                    (int)(10000000 / vscCaps.MinFrameInterval),
                                                    devicePath));
                                        }
                                        // Each media type from GetStreamCaps is freed whether or
                                        // not it matched.
                                        if (mt != null)
                                            DsHelp.FreeAM_MEDIA_TYPE(mt);
                                    }
                                    Marshal.FreeHGlobal(vscc);
                                    vscc = IntPtr.Zero;
                                }
                            }
                        }
                        DsHelp.ReleaseComObject(nameBag);
                        nameBag = null;
                        // The next device's filter, pin and moniker take these variables.
                        if (outputPin != null)
                            DsHelp.ReleaseComObject(outputPin);
                        if (captureFilter != null)
                            DsHelp.ReleaseComObject(captureFilter);
                        DsHelp.ReleaseComObject(devMoniker[0]);
                        outputPin = null;
                        streamConfig = null;
                        captureFilter = null;
                        devMoniker[0] = null;
                    }
                    DsHelp.ReleaseComObject(tempObj);
                    tempObj = null;
                }
            }
            finally
            {
                // Reached also when HR.Check or a COM call throws; it releases whatever the loop
                // still held.
                if (sysDevEnum != null)
                    DsHelp.ReleaseComObject(sysDevEnum);
                if (devEnum != null)
                    DsHelp.ReleaseComObject(devEnum);
                if (devMoniker[0] != null)
                    DsHelp.ReleaseComObject(devMoniker[0]);
                if (tempObj != null)
                    DsHelp.ReleaseComObject(tempObj);
                if (nameBag != null)
                    DsHelp.ReleaseComObject(nameBag);
                if (streamConfig != null)
                    DsHelp.ReleaseComObject(streamConfig);
                if (vscc != IntPtr.Zero)
                    Marshal.FreeHGlobal(vscc);
                if (mt != null)
                    DsHelp.FreeAM_MEDIA_TYPE(mt);
                if (captureFilter != null)
                    DsHelp.ReleaseComObject(captureFilter);
                if (outputPin != null)
                    DsHelp.ReleaseComObject(outputPin);
            }

            
            // finally, return in a standard array instead of a generic container
            ITrackerCameraId[] retval = new ITrackerCameraId[cameras.Count];
            cameras.CopyTo(retval);
            return retval;
        }
        /// <summary>
        /// Returns the first pin of the given direction whose category, read through
        /// IKsPropertySet, equals category; Guid.Empty matches the first pin of that direction. The
        /// caller owns and must release the returned pin. Returns null when no pin matches or an
        /// exception occurs.
        /// </summary>
        private IPin _FindPinByCategory(IBaseFilter filter, PIN_DIRECTION pinDir, Guid category)
        {

            IPin pin = null;
            IEnumPins pinEnum = null;
            IPin[] pinTmp = new IPin[1];
            int guidSize = Marshal.SizeOf(typeof(Guid));
            IKsPropertySet ksPropSet = null;
            // Receives the category GUID that IKsPropertySet.Get writes; freed in finally.
            IntPtr pCategoryGuid = Marshal.AllocCoTaskMem(guidSize);

            try
            {
                if (HR.Succeeded(filter.EnumPins(out pinEnum)))
                {
                    Guid tempGuid = new Guid();
                    // The loop stops as soon as pin is set, so at most one pin is kept.
                    while (pin == null && pinEnum.Next(1, pinTmp, IntPtr.Zero) == 0)
                    {
                        PIN_DIRECTION tempDir;
                        if (HR.Succeeded(pinTmp[0].QueryDirection(out tempDir)) && pinDir == tempDir)
                        {
                            // if we dont have a category to match, we can stop looking
                            if (category == Guid.Empty)
                            {
                                pin = pinTmp[0];
                                // Clearing the slot keeps the release step below from releasing
                                // the pin being returned.
                                pinTmp[0] = null;
                                continue;
                            }

                            // otherwise, check the category
                            ksPropSet = pinTmp[0] as IKsPropertySet;
                            int cbReturned;
                            
                            // Property id 0 of AMPROPSETID_Pin is the pin category. Pins without
                            // IKsPropertySet, or whose Get fails, are skipped.
                            if (ksPropSet != null && HR.Succeeded(ksPropSet.Get(
                                Ids.AMPROPSETID_Pin, 0, IntPtr.Zero, 0, pCategoryGuid,
                                guidSize, out cbReturned)))
                            {
                                tempGuid = (Guid)Marshal.PtrToStructure(pCategoryGuid, typeof(Guid));
                                if (tempGuid == category)
                                {
                                    pin = pinTmp[0];
                                    pinTmp[0] = null;
                                }
                            }
                        }
                        // clean up any non-empty pins
                        if (pinTmp[0] != null)
                        {
                            DsHelp.ReleaseComObject(pinTmp[0]);
                            pinTmp[0] = null;
                        }
                    }
                }
            }
            catch
            {
                // On an exception, a pin already found is released and null is returned; the
                // exception itself is swallowed.
                if (pin != null)
                {
                    DsHelp.ReleaseComObject(pin);
                    pin = null;
                }
            }
            finally
            {
                if (pinEnum != null)
                {
                    DsHelp.ReleaseComObject(pinEnum);
                    pinEnum = null;
                }
                if (pinTmp[0] != null)
                {
                    DsHelp.ReleaseComObject(pinTmp[0]);
                    pinTmp[0] = null;
                }
                if (pCategoryGuid != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pCategoryGuid);
                    pCategoryGuid = IntPtr.Zero;
                }
            }
            return pin;
        }
        /// <summary>
        /// Turns a moniker display name from GetSystemCameraIds2 back into a moniker and binds it
        /// to the device's capture filter. The caller owns the returned filter; the binding context
        /// and moniker are released here.
        /// </summary>
        private IBaseFilter _GetCaptureFilterFromMoniker(string moniker)
        {
            IBaseFilter filter = null;
            IBindCtx bindCtx = null;
            IMoniker captureMoniker = null;
            Object tempFilter = null;


            try
            {
                // setup our moniker parse
                HR.Check(Win32.CreateBindCtx(0, out bindCtx), "creating a binding context");
                // connect our moniker to our actual device
                int chEaten;
                HR.Check(Win32.MkParseDisplayName(bindCtx, moniker, out chEaten, out captureMoniker), "parsing the capture device moniker");

                // bind the moniker to our filter object
                Guid iidIBF = typeof(IBaseFilter).GUID;
                captureMoniker.BindToObject(null, null, ref iidIBF, out tempFilter);
                filter = (IBaseFilter)tempFilter;
            }
            finally
            {
                if (bindCtx != null)
                    DsHelp.ReleaseComObject(bindCtx);
                if (captureMoniker != null)
                    DsHelp.ReleaseComObject(captureMoniker);
            }

            return filter;
        }
        /// <summary>
        /// Walks the capture pin's stream capabilities and sets the first RGB24 VideoInfo one whose
        /// min and max output sizes bracket the camera id's FrameSize, forcing that exact size and
        /// the fastest frame interval. Throws if no capability is accepted. On success, mt holds
        /// the applied media type, which the caller must free.
        /// </summary>
        private void _SetCaptureResolution(out AM_MEDIA_TYPE mt)
        {
            Object tempObj = null;
            IAMStreamConfig asc = null;
            IntPtr vscc = IntPtr.Zero;
            AM_MEDIA_TYPE ms = null;

            mt = null;

            try
            {
                bool done = false;
                Guid category = Ids.PIN_CATEGORY_CAPTURE;
                Guid type = Ids.MEDIATYPE_Video;
                // FindInterface locates IAMStreamConfig on the capture filter's video capture pin.
                if (HR.Succeeded(_captureGraph.FindInterface(category, type, _captureFilter,
                    typeof(IAMStreamConfig).GUID, out tempObj)))
                {
                    asc = (IAMStreamConfig)tempObj;

                    // make sure our capture device is able to provide what we want
                    int capCount, capSize;
                    if (HR.Succeeded(asc.GetNumberOfCapabilities(out capCount, out capSize)) &&
                        Marshal.SizeOf(typeof(VIDEO_STREAM_CONFIG_CAPS)) == capSize)
                    {
                        VIDEO_STREAM_CONFIG_CAPS vscCaps = new VIDEO_STREAM_CONFIG_CAPS();
                        vscc = Marshal.AllocHGlobal(capSize);

                        ITrackerCameraId cameraId = _config.CameraId;
                        Size desiredSize = cameraId.FrameSize;

                        // iterate through our choices until we find one that meets or exceeds our resolution
                        for (int i = 0; !done && i < capCount; i++)
                        {
                            if (HR.Succeeded(asc.GetStreamCaps(i, out ms, vscc)))
                            {
                                if (ms.formattype == Ids.FORMAT_VideoInfo && ms.subtype == Ids.MEDIASUBTYPE_RGB24)
                                {
                                    Marshal.PtrToStructure(vscc, vscCaps);
                                    // Math.Abs lets a capability that reports negative heights
                                    // still match the desired height.
                                    if (vscCaps.MaxOutputSize.Width >= desiredSize.Width &&
                                        vscCaps.MinOutputSize.Width <= desiredSize.Width &&
                                        Math.Abs(vscCaps.MaxOutputSize.Height) >= desiredSize.Height &&
                                        Math.Abs(vscCaps.MinOutputSize.Height) <= desiredSize.Height)
                                    {
                                        // retrieve the video info header
                                        VIDEOINFOHEADER vih = new VIDEOINFOHEADER();
                                        Marshal.PtrToStructure(ms.pbFormat, vih);

                                        // update the structure's height and width to match our desired resolution
                                        vih.bmiHeader.biWidth = desiredSize.Width;
                                        // cameraId.Orientation gives biHeight its sign, so the
                                        // device is asked for the same row order it listed.
                                        vih.bmiHeader.biHeight = desiredSize.Height * cameraId.Orientation;
                                        // update the media type's sample size: 3 bytes a
                                        // pixel, each row padded to a multiple of 4 bytes
                                        int stride = desiredSize.Width * 3;
                                        int remainder = stride % 4;
                                        if (remainder > 0)
                                            stride += 4 - remainder;
                                        // For example, 642 pixels wide is 1926 bytes with
                                        // remainder 2, so the stride is 1928, and 480 rows make a
                                        // 925440-byte sample.
                                        int biSizeImage = stride * desiredSize.Height;
                                        vih.bmiHeader.biSizeImage = biSizeImage;
                                        ms.lSampleSize = biSizeImage;

                                        // The shortest frame interval the capability allows, which
                                        // is its highest frame rate.
                                        vih.AvgTimePerFrame = vscCaps.MinFrameInterval;

                                        // update our new changes into the media type
                                        Marshal.StructureToPtr(vih, ms.pbFormat, false);

                                        // attempt our update
                                        if (HR.Succeeded(asc.SetFormat(ms)))
                                        {
                                            // Ownership of the media type moves to mt; nulling ms
                                            // stops the free below and in finally.
                                            done = true;
                                            mt = ms;
                                            ms = null;
                                        }
                                    }
                                }
                            }
                            // Rejected or mismatched media types are freed before the next index.
                            if (ms != null)
                                DsHelp.FreeAM_MEDIA_TYPE(ms);
                        }
                    }
                }


                // recover if we weren't able to
                if (!done)
                    throw new ApplicationException("Unsupported tracking resolution");
            }
            finally
            {
                if (tempObj != null)
                    DsHelp.ReleaseComObject(tempObj);
                if (asc != null)
                    DsHelp.ReleaseComObject(asc);
                if (vscc != IntPtr.Zero)
                    Marshal.FreeHGlobal(vscc);
                if (ms != null)
                    DsHelp.FreeAM_MEDIA_TYPE(ms);
            }
        }
        #endregion

        #region Starting/stopping capture/playback/saving

        /// <summary>
        /// Builds a live graph, from the capture filter's preview pin through the tracking filter
        /// to the default renderer, shown in hostWindow. A missing camera throws. Any failure after
        /// that is caught and ends in Close, so callers learn of it only through IsRunning.
        /// </summary>
        public void Capture(IntPtr hostWindow)
        {
            // config?
            if (_config.CameraId == null)
                throw new Exception("Specify a camera before opening the Tracker.");

            // we'll finally be ready to go live...
            try
            {
                // check to see if it's running already
                if (_filterGraph != null)
                    throw new ApplicationException("Tracker is already running.");


                // activate device
                _ClearReport();
                // The graph is created before the event thread starts, because _MediaEventThread
                // reads _filterGraph once on entry and loops while it is non-null.
                _filterGraph = (IGraphBuilder)(new FilterGraph());
                _captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                _captureGraph.SetFiltergraph(_filterGraph);

                // start monitoring events
                _mediaEventsThread = new Thread(new ThreadStart(_MediaEventThread));
                _mediaEventsThread.Start();

                // reacquire the capture device from its real moniker and mirror it in our graph
                _captureFilter = _GetCaptureFilterFromMoniker(_config.CameraId.Moniker);
                _filterGraph.AddFilter(_captureFilter, "Video Capture");

                // create our tracking filter and configure it
                _trackingFilter = _CreateAppropriateTrackingFilter(_config.DetectionMode);
                // _UpdateTrackingFilter sends the current diameters, deviation and colours, which
                // may have been set while the tracker was closed.
                _trackingFilter.SetOverlayFlags((UInt32)_overlays);
                _UpdateTrackingFilter();

                // connect the tracking filter directly to our report form
                _trackingFilter.SetFrameReportSink(_eventsForm);
                _filterGraph.AddFilter((IBaseFilter)_trackingFilter, "Tracking Filter");


                // this call will set the capture device's resolution or die trying :)
                AM_MEDIA_TYPE mt = null;
                // The format has to be set on the capture pin before RenderStream connects it; the
                // returned media type is only freed here.
                _SetCaptureResolution(out mt);
                DsHelp.FreeAM_MEDIA_TYPE(mt);


                // render the preview path suggested by our capture helper 
                HR.Check(_captureGraph.RenderStream(Ids.REF_PIN_CATEGORY_PREVIEW,
                    GuidRef.Empty, _captureFilter, (IBaseFilter)_trackingFilter, null), "Rendering preview");

                // setup the host
                IVideoWindow vidWin = (IVideoWindow)_filterGraph;
                // put_Owner makes the renderer's window a child of hostWindow. The message drain
                // forwards that window's mouse and keyboard messages to _eventsForm.
                vidWin.put_Owner(hostWindow);
                vidWin.put_MessageDrain(_eventsForm.Handle);
                vidWin.put_WindowStyle(Win32.WS.CHILD | Win32.WS.CLIPCHILDREN);
                _ApplyHostPosition();
                

                // start playing video
                ((IMediaControl)_filterGraph).Run();
                // The window is shown only after Run. Device settings are then saved if this
                // camera has none stored, or reapplied from the configuration if it does.
                vidWin.put_Visible(true);
                

                // load/save capture settings for the device
                if(_config.CameraSettings == null)
                    _SaveCaptureSettings();
                else
                    _LoadCaptureSettings();
            }
            catch
            {
                // Close tears down whatever part of the graph was built; the exception is not
                // rethrown.
                Close();
            }
        }
        /// <summary>
        /// Builds a graph with no tracking filter: capture preview to RotateFilter to
        /// SampleGrabber, then the grabber's output to a default renderer. The grabber buffers
        /// samples so Grab can copy the latest frame; this mode produces no frame reports.
        /// </summary>
        public void CaptureForGrab(IntPtr hostWindow, int rotationAngle)
        {
            // config?
            if (_config.CameraId == null)
                throw new Exception("Specify a camera before opening the Tracker.");

            // we'll finally be ready to go live...
            try
            {
                // check to see if it's running already
                if (_filterGraph != null)
                    throw new ApplicationException("Tracker is already running.");


                // activate device
                _ClearReport();
                _filterGraph = (IGraphBuilder)(new FilterGraph());
                _captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                _captureGraph.SetFiltergraph(_filterGraph);

                // start monitoring events
                _mediaEventsThread = new Thread(new ThreadStart(_MediaEventThread));
                _mediaEventsThread.Start();

                // reacquire the capture device from its real moniker and mirror it in our graph
                _captureFilter = _GetCaptureFilterFromMoniker(_config.CameraId.Moniker);
                _filterGraph.AddFilter(_captureFilter, "Video Capture");

                // this call will set the capture device's resolution or die trying :)
                AM_MEDIA_TYPE mt = null;
                _SetCaptureResolution(out mt);
                DsHelp.FreeAM_MEDIA_TYPE(mt);

                // The resolution is set before the rotator is added, while the capture pin is
                // still unconnected.
                IRotateFilter rotateFilter = (IRotateFilter)new RotateFilter();
                rotateFilter.Init(rotationAngle);
                _filterGraph.AddFilter((IBaseFilter)rotateFilter, "Rotator");
                // Any nonzero angle marks the frame as rotated; Grab and _ApplyHostPosition then
                // swap width and height.
                _rotated = rotationAngle != 0;

                _grabberFilter = (ISampleGrabber)(new SampleGrabber());
                _filterGraph.AddFilter((IBaseFilter)_grabberFilter, "Grabber");
                // Buffering must be on for GetCurrentBuffer in Grab to return a frame.
                _grabberFilter.SetBufferSamples(true);

                // render the preview path suggested by our capture helper 
                HR.Check(_captureGraph.RenderStream(Ids.REF_PIN_CATEGORY_PREVIEW,
                    GuidRef.Empty, _captureFilter, (IBaseFilter)rotateFilter, (IBaseFilter)_grabberFilter), "Rendering preview");

                // Renders the grabber's output onward with no intermediate filter, so the video is
                // displayed.
                HR.Check(_captureGraph.RenderStream(GuidRef.Empty,
                    GuidRef.Empty, (IBaseFilter)_grabberFilter, null, null), "Rendering preview");

                // setup the host
                IVideoWindow vidWin = (IVideoWindow)_filterGraph;
                vidWin.put_Owner(hostWindow);
                vidWin.put_MessageDrain(_eventsForm.Handle);
                vidWin.put_WindowStyle(Win32.WS.CHILD | Win32.WS.CLIPCHILDREN);

                _ApplyHostPosition();


                // start playing video
                ((IMediaControl)_filterGraph).Run();
                vidWin.put_Visible(true);


                // load/save capture settings for the device
                if (_config.CameraSettings == null)
                    _SaveCaptureSettings();
                else
                    _LoadCaptureSettings();
            }
            catch
            {
                Close();
            }
        }

        /// <summary>
        /// Closed when no graph exists. Otherwise it asks the graph, waiting up to 100 ms, and
        /// folds Stopped into Paused, so a file cued with StopWhenReady also reports Paused. Any
        /// other value throws.
        /// </summary>
        public TrackerState State
        {
            get
            {
                if (_filterGraph == null)
                    return TrackerState.Closed;

                FILTER_STATE state;
                ((IMediaControl)_filterGraph).GetState(100, out state);
                switch (state)
                {
                    case FILTER_STATE.Stopped:
                    case FILTER_STATE.Paused:
                        return TrackerState.Paused;
                    case FILTER_STATE.Running:
                        return TrackerState.Running;
                }
                throw new Exception("Unknown state");
            }
        }
        /// <summary>
        /// Each step checks its own field, so a second call, or a call after a partial start, does
        /// nothing extra. Order matters: _filterGraph is nulled before Stop and Join so that
        /// _MediaEventThread's loop sees null and exits within its 100 ms wait. Capture settings
        /// are saved while _captureFilter is still held.
        /// </summary>
        public void Close()
        {
            // shutdown playing stuff
            if (_filterGraph != null)
            {
                Object tempFilterGraph = _filterGraph;
                _filterGraph = null;
                ((IMediaControl)tempFilterGraph).Stop();
                if (_mediaEventsThread != null)
                {
                    _mediaEventsThread.Join();
                    _mediaEventsThread = null;
                }

                // The video window is hidden, detached from the host and its message drain cleared
                // before the graph reference is released.
                IVideoWindow vidWin = (IVideoWindow)tempFilterGraph;
                
                vidWin.put_Visible(false);
                vidWin.put_Owner(IntPtr.Zero);
                vidWin.put_MessageDrain(IntPtr.Zero);

                DsHelp.ReleaseComObject(tempFilterGraph);
            }

            // shut down capture stuff
            if (_captureGraph != null)
            {
                // Records the device's current settings into the config, where SaveConfiguration
                // can keep them.
                _SaveCaptureSettings();
                DsHelp.ReleaseComObject(_captureGraph);
                _captureGraph = null;
            }
            if (_trackingFilter != null)
            {
                // Unhooks _eventsForm from the filter before the filter is released.
                _trackingFilter.SetFrameReportSink(null);
                DsHelp.ReleaseComObject(_trackingFilter);
                _trackingFilter = null;
            }
            if (_captureFilter != null)
            {
                DsHelp.ReleaseComObject(_captureFilter);
                _captureFilter = null;
            }
            // Grab has nothing to save once the grabber is gone, and the next capture sizes the
            // host unrotated unless CaptureForGrab turns it again.
            if (_grabberFilter != null)
            {
                DsHelp.ReleaseComObject(_grabberFilter);
                _grabberFilter = null;
            }
            _rotated = false;
            
            // Ends any detection text output that TranscribeFile set up.
            _firstOutputFrame = 0;
            _lastOutputFrame = 0;
            _outputFilename = null;
        }

        /// <summary>
        /// Accepts the call and does nothing.
        /// </summary>
        public void Repaint(IntPtr hwnd, IntPtr hdc)
        {
            
        }

        /// <summary>
        /// Saves at quality 1, which skips the MJPEG encoder.
        /// </summary>
        public void StartSave(string filename)
        {
            StartSave2(filename, 1);
        }
        /// <summary>
        /// Needs a running capture graph. The file is first recreated empty to prove it can be
        /// written, and that step throws IOException on failure. The graph is then stopped, an AVI
        /// sink added, the capture pin rendered to it (through an MJPEG encoder when quality &lt;
        /// 1) and the graph run again. Failures in that second stage close the tracker instead of
        /// throwing.
        /// </summary>
        public void StartSave2(string filename, double quality)
        {
            // try to write output file first
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);
                File.Create(filename).Dispose();
            }
            catch(Exception e)
            {
                throw new IOException(String.Format("Cannot write to file '{0}'.",filename), e);
            }

            // add our sink to the filter graph
            IBaseFilter sinkFilter = null;
            IFileSinkFilter fileSink = null;

            try
            {
                if (_captureGraph == null)
                    throw new ApplicationException("Tracker must be running to start saving.");

                IMediaControl mc = (IMediaControl)_filterGraph;
                // The graph is stopped before new filters are added and connected.
                mc.Stop();

                HR.Check(_captureGraph.SetOutputFileName(Ids.MEDIASUBTYPE_Avi,
                    filename, out sinkFilter, out fileSink), "");


                // conditionally include a compression filter
                IBaseFilter compressionFilter = null;
                // For example, 0.75 adds an encoder whose output pin receives put_Quality(0.75); 1
                // or more records the capture stream as it comes.
                if (quality < 1)
                {
                    compressionFilter = (IBaseFilter)new MJPGEnc();
                    _filterGraph.AddFilter(compressionFilter, "MJPEG Compression Filter");

                    // The encoder's first output pin is asked for IAMVideoCompression, since
                    // Guid.Empty matches any category.
                    IAMVideoCompression videoCompression = _FindPinByCategory(compressionFilter, 
                        PIN_DIRECTION.OUTPUT, Guid.Empty) as IAMVideoCompression;
                    if(videoCompression != null)
                        videoCompression.put_Quality(quality);
                }

                // render
                HR.Check(_captureGraph.RenderStream(Ids.REF_PIN_CATEGORY_CAPTURE,
                            GuidRef.Empty, _captureFilter, compressionFilter, sinkFilter), "");
                mc.Run();
            }
            catch
            {
                Close();
            }
            finally
            {
                // The graph holds its own references to the sink, so releasing these locals leaves
                // it connected.
                if (sinkFilter != null)
                    DsHelp.ReleaseComObject(sinkFilter);
                if (fileSink != null)
                    DsHelp.ReleaseComObject(fileSink);
            }
        }
        #endregion

        #region File grabbing
        /// <summary>
        /// Set by CaptureForGrab and reset by Close.
        /// </summary>
        public bool _rotated;
        ISampleGrabber _grabberFilter;
        /// <summary>
        /// Copies the sample grabber's current frame into a JPEG file and does nothing unless
        /// CaptureForGrab is running. The buffer size comes from the camera frame size, swapped
        /// when rotated, with each 24-bit row padded to 4 bytes. At 641 wide a row is 1923 bytes,
        /// padding 1, stride 1924; at 640 wide the padding computes to 4 and is dropped.
        /// </summary>
        public void Grab(string filename)
        {
            if (_grabberFilter != null)
            {
                int rowwidth, height, stride, cbuffer;
                if (_rotated)
                    rowwidth = CameraId.FrameSize.Height;
                else
                    rowwidth = CameraId.FrameSize.Width;
                if (_rotated)
                    height = CameraId.FrameSize.Width;
                else
                    height = CameraId.FrameSize.Height;
                stride = rowwidth * 3;
                int padding = 4 - (rowwidth * 3) % 4;
                if (padding != 4)
                    stride += padding;

                cbuffer = stride * height;
                byte[] pixels = new byte[cbuffer];
                GCHandle pinPixels = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                try
                {
                    // cbuffer passes the array size in. The array is pinned so the grabber writes
                    // straight into it.
                    _grabberFilter.GetCurrentBuffer(ref cbuffer, pinPixels.AddrOfPinnedObject());

                    // The bottom-up rows are copied into a top-down bitmap, last row first; GDI+
                    // under Mono cannot wrap 24-bit pixel memory in a bitmap.
                    Bitmap bmp = new Bitmap(rowwidth, height, PixelFormat.Format24bppRgb);
                    try
                    {
                        BitmapData data = bmp.LockBits(new Rectangle(0, 0, rowwidth, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                        // data.Stride is the bitmap's own row pitch and may differ from stride, so
                        // rows are copied one at a time, rowwidth * 3 bytes each.
                        for (int row = 0; row < height; row++)
                            Marshal.Copy(pixels, (height - 1 - row) * stride, new IntPtr(data.Scan0.ToInt64() + row * data.Stride), rowwidth * 3);
                        bmp.UnlockBits(data);
                        bmp.Save(filename, ImageFormat.Jpeg);
                    }
                    finally
                    {
                        bmp.Dispose();
                    }
                }
                finally
                {
                    pinPixels.Free();
                }
            }
        }
        #endregion

        #region Playback

        /// <summary>
        /// Opens filename with a tracking filter in the path, hosts the video and switches seeking
        /// to frame units. It returns the current and stop positions in frames, then cues the file
        /// with StopWhenReady. Failures close the tracker; minPos and maxPos stay 0 when setup
        /// fails before GetPositions.
        /// </summary>
        public void PreviewFile(string filename, IntPtr hostWindow, out long minPos, out long maxPos)
        {
            minPos = 0;
            maxPos = 0;

            IBaseFilter inputFilter = null;
            try
            {
                if (_filterGraph != null)
                    throw new ApplicationException("Tracker is already running.");
                
                // activate device
                _ClearReport();
                _filterGraph = (IGraphBuilder)(new FilterGraph());
                _captureGraph = (ICaptureGraphBuilder2)(new CaptureGraphBuilder2());
                _captureGraph.SetFiltergraph(_filterGraph);

                // start monitoring events
                _mediaEventsThread = new Thread(new ThreadStart(_MediaEventThread));
                _mediaEventsThread.Start();


                // create our tracking filter and configure it
                _trackingFilter = _CreateAppropriateTrackingFilter(_config.DetectionMode);
                _trackingFilter.SetOverlayFlags((UInt32)_overlays);
                _UpdateTrackingFilter();

                // connect the tracking filter directly to our report form
                _trackingFilter.SetFrameReportSink(_eventsForm);
                _filterGraph.AddFilter((IBaseFilter)_trackingFilter, "Tracking Filter");


                // create the source filter using our own special version of RenderFile
                HR.Check(_filterGraph.AddSourceFilter(filename, "Source Filter", out inputFilter), "Creating source filter for preview file");

                // render the preview path suggested by our capture helper 
                HR.Check(_captureGraph.RenderStream(GuidRef.Empty, GuidRef.Empty, inputFilter, (IBaseFilter)_trackingFilter, null), "Rendering preview");


                // setup the host
                IVideoWindow vidWin = (IVideoWindow)_filterGraph;
                vidWin.put_Owner(hostWindow);
                vidWin.put_MessageDrain(_eventsForm.Handle);
                vidWin.put_WindowStyle(Win32.WS.CHILD | Win32.WS.CLIPCHILDREN);
                _ApplyHostPosition();


                // setup position info
                IMediaSeeking mediaSeeking = (IMediaSeeking)_filterGraph;
                // Frame units make RunFile, SeekFile and Position work in frame numbers rather
                // than time.
                HR.Check(mediaSeeking.SetTimeFormat(Ids.TIME_FORMAT_FRAME), "Setting time format to frames");
                mediaSeeking.GetPositions(out minPos, out maxPos);

                // preview the file (needs to be async or else will block!
                ((IMediaControl)_filterGraph).StopWhenReady();
                vidWin.put_Visible(true);
            }
            catch
            {
                Close();
            }
            finally
            {
                // The graph keeps its own reference to the source filter, so the local one is
                // released in every case.
                if (inputFilter != null)
                {
                    DsHelp.ReleaseComObject(inputFilter);
                }
            }
        }
        /// <summary>
        /// Plays from the current position and stops at frame toPosition. The start is left
        /// unchanged (NoPositioning) and the stop is set absolutely. Reaching the stop produces a
        /// completion event, which _MediaEventThread passes to _eventsForm.
        /// </summary>
        public void RunFile(long toPosition)
        {
            if (_filterGraph == null)
                throw new Exception("Tracker is not running.");

            long start = 0;
            ((IMediaSeeking)_filterGraph).SetPositions(ref start, AM_SEEKING_SeekingFlags.NoPositioning,
                ref toPosition, AM_SEEKING_SeekingFlags.AbsolutePositioning);
            ((IMediaControl)_filterGraph).Run();
        }
        /// <summary>
        /// StopWhenReady pauses first, so the current frame stays shown while the graph comes to a
        /// stop.
        /// </summary>
        public void PauseFile()
        {
            if (_filterGraph == null)
                throw new Exception("Tracker is not running.");

            ((IMediaControl)_filterGraph).StopWhenReady();
        }

        /// <summary>
        /// Current position in the graph's time format, which PreviewFile sets to frames; 0 when
        /// closed. The second value from GetPositions is the stop position and is ignored.
        /// </summary>
        public long Position
        {
            get
            {
                long currentFrame = 0;
                if (_filterGraph != null)
                {
                    IMediaSeeking mediaSeeking = (IMediaSeeking)_filterGraph;
                    long remainingFrames;
                    mediaSeeking.GetPositions(out currentFrame, out remainingFrames);
                }
                return currentFrame;
            }
        }
        /// <summary>
        /// Sets only the current position. Stop followed by StopWhenReady makes the graph render
        /// the frame at the new position and then stop.
        /// </summary>
        public void SeekFile(long position)
        {
            if (_filterGraph == null)
                throw new Exception("Tracker is not running.");

            IMediaSeeking mediaSeeking = (IMediaSeeking)_filterGraph;
            long stop = 0;
            HR.Check(mediaSeeking.SetPositions(ref position,
                AM_SEEKING_SeekingFlags.AbsolutePositioning,
                ref stop,
                AM_SEEKING_SeekingFlags.NoPositioning), "Seeking");
            ((IMediaControl)_filterGraph).Stop();
            ((IMediaControl)_filterGraph).StopWhenReady();
        }
        #endregion

        #region Transcription
        /// <summary>
        /// Processes inputFilename without a display: source, tracking filter, ResizeFilter, MJPEG
        /// encoder, then an AVI file at videoFilename. Report appends detections for frames
        /// firstFrame to lastFrame, inclusive, as text lines to outputFilename. The graph runs
        /// asynchronously and completion arrives through _MediaEventThread; failures close the
        /// tracker without throwing.
        /// </summary>
        public void TranscribeFile(string inputFilename, string videoFilename, 
            string outputFilename, int videoWidth, long firstFrame, long lastFrame, double videoQuality)
        {
            IBaseFilter inputFilter = null;
            IBaseFilter resizeFilter = null;
            IBaseFilter compressionFilter = null;
            IBaseFilter sinkFilter = null;
            IFileSinkFilter fileSinkFilter = null;

            try
            {
                // make sure we're not running
                if (_filterGraph != null)
                    throw new ApplicationException("Tracker is already running.");

                // clear out our current video
                if (File.Exists(videoFilename))
                    File.Delete(videoFilename);

                // store all these track settings now...
                _outputFilename = outputFilename;
                // The range is stored before the graph runs, so Report already filters the first
                // frames.
                _firstOutputFrame = firstFrame;
                _lastOutputFrame = lastFrame;

                // activate device
                _ClearReport();
                _filterGraph = (IGraphBuilder)(new FilterGraph());
                _captureGraph = (ICaptureGraphBuilder2)(new CaptureGraphBuilder2());
                _captureGraph.SetFiltergraph(_filterGraph);

                // start monitoring events
                _mediaEventsThread = new Thread(new ThreadStart(_MediaEventThread));
                _mediaEventsThread.Start();


                // create our tracking filter and configure it
                _trackingFilter = _CreateAppropriateTrackingFilter(_config.DetectionMode);
                _trackingFilter.SetOverlayFlags((UInt32)_overlays);
                _UpdateTrackingFilter();

                // connect the tracking filter directly to our report form
                _trackingFilter.SetFrameReportSink(_eventsForm);
                _filterGraph.AddFilter((IBaseFilter)_trackingFilter, "Tracking Filter");

                // create the compression filter
                compressionFilter = (IBaseFilter)new MJPGEnc();
                _filterGraph.AddFilter(compressionFilter, "MJPEG Compression Filter");
                // Unlike StartSave2, the encoder is always inserted, and the quality is applied
                // when its output pin exposes IAMVideoCompression.
                IAMVideoCompression videoCompression = _FindPinByCategory(compressionFilter, 
                    PIN_DIRECTION.OUTPUT, Guid.Empty) as IAMVideoCompression;
                if (videoCompression != null)
                    videoCompression.put_Quality(videoQuality);

                // create our resizing filter
                resizeFilter = (IBaseFilter)new ResizeFilter();
                // ResizeFilter receives the target width and the same frame range.
                _filterGraph.AddFilter(resizeFilter, "Resize Filter");
                ((IResizeFilter)resizeFilter).Init(videoWidth, firstFrame, lastFrame);

                // create the source filter using our own special version of RenderFile
                HR.Check(_filterGraph.AddSourceFilter(inputFilename, "Source Filter", out inputFilter), "Creating source filter for compressing file");

                // render our sink
                HR.Check(_captureGraph.SetOutputFileName(Ids.MEDIASUBTYPE_Avi,
                    videoFilename, out sinkFilter, out fileSinkFilter), "");


                // build the transcoding path piece by piece...
                HR.Check(_captureGraph.RenderStream(GuidRef.Empty, GuidRef.Empty,
                    inputFilter, (IBaseFilter)_trackingFilter, resizeFilter), "Rendering resizing");
                // Two RenderStream calls fix the order: the first joins source, tracking filter
                // and resizer; the second joins resizer, encoder and sink.
                HR.Check(_captureGraph.RenderStream(GuidRef.Empty, GuidRef.Empty,
                    resizeFilter, compressionFilter, sinkFilter), "Rendering compression");

                // now start things...
                ((IMediaControl)_filterGraph).Run();
            }
            catch
            {
                Close();
            }
            finally
            {
                if (inputFilter != null)
                {
                    DsHelp.ReleaseComObject(inputFilter);
                }
                if (resizeFilter != null)
                {
                    DsHelp.ReleaseComObject(resizeFilter);
                }
                if (compressionFilter != null)
                {
                    DsHelp.ReleaseComObject(compressionFilter);
                }
                if (sinkFilter != null)
                {
                    DsHelp.ReleaseComObject(sinkFilter);
                }
                if (fileSinkFilter != null)
                {
                    DsHelp.ReleaseComObject(fileSinkFilter);
                }
            }
        }
        #endregion

        #region Tracking


        #region Internal Methods

        /// <summary>
        /// Maps TrackerMode to a new COM tracking filter; any other value throws.
        /// </summary>
        private ITrackingFilter _CreateAppropriateTrackingFilter(TrackerMode mode)
        {
            ITrackingFilter filter = null;
            switch (mode)
            {
                case TrackerMode.Dots:
                    filter = (ITrackingFilter)new DotTrackingFilter();
                    break;
                case TrackerMode.Line:
                    filter = (ITrackingFilter)new LineTrackingFilter();
                    break;
                default:
                    throw new ApplicationException("Invalid detection mode specified");
            }
            return filter;
        }
        /// <summary>
        /// Pushes the profile to the running filter and does nothing while closed, so each start
        /// method that creates a filter calls it again. The colour array is pinned only around
        /// SetProfile, so the pointer passed is valid only during that call.
        /// </summary>
        private void _UpdateTrackingFilter()
        {
            if (_trackingFilter != null)
            {
                GCHandle dataPin = GCHandle.Alloc(_config.Rgb555Colors, GCHandleType.Pinned);
                try
                {
                    HR.Check(_trackingFilter.SetProfile(_config.MinDiameter, _config.MaxDiameter,
                        _config.MaxDeviation,
                        _config.Rgb555Colors.Length,
                        Marshal.UnsafeAddrOfPinnedArrayElement(_config.Rgb555Colors, 0)),
                            "Could not apply the profile to the tracking filter.");
                }
                finally
                {
                    if (dataPin.IsAllocated)
                    {
                        dataPin.Free();
                    }
                }
            }

        }
        /// <summary>
        /// Fits the image into _hostPosition while keeping its aspect ratio. A 320×300 window and a
        /// 640×480 image give scales 0.5 and 0.625; the smaller, 0.5, yields 320×240, centred with
        /// a top offset of (300 - 240) / 2 = 30. A window with no area leaves the scale and
        /// position unchanged.
        /// </summary>
        private void _ApplyHostPosition()
        {
            if (_hostPosition != null)
            {
                int windowWidth = _hostPosition.right - _hostPosition.left;
                int windowHeight = _hostPosition.bottom - _hostPosition.top;
                ITrackerCameraId cameraId = _config.CameraId;
                Size imageSize = cameraId.FrameSize;

                // CaptureForGrab's rotation turns the image, so its width and height trade places.
                if (_rotated)
                    imageSize = new Size(imageSize.Height, imageSize.Width);

                if (windowWidth > 0 && windowHeight > 0)
                {
                    // try to allocate space for the image to play in
                    _hostPositionScale = Math.Min((double)windowWidth / (double)imageSize.Width,
                        (double)windowHeight / (double)imageSize.Height);
                    // A scale of 2.03 floors to 2. Below 1 the fractional scale is
                    // kept, so the image can shrink to any size.
                    if (_hostPositionScale > 1) // only scale up in integral chunks
                        _hostPositionScale = Math.Floor(_hostPositionScale);
                    int realizedWidth = (int)(imageSize.Width * _hostPositionScale);
                    int realizedHeight = (int)(imageSize.Height * _hostPositionScale);

                    ((IVideoWindow)_filterGraph).SetWindowPosition(_hostPosition.left + ((windowWidth - realizedWidth) / 2),
                        _hostPosition.top + ((windowHeight - realizedHeight) / 2),
                        realizedWidth, realizedHeight);
                }
            }
        }
        #endregion
        #endregion
        #region News Getters/Setters

        #region Event bubbling
        /// <summary>
        /// Takes each frame report, or null to clear. It sorts detections by squared distance from
        /// the origin: (3,4) scores 25 and comes before (6,0) at 36. In-range frames are appended
        /// to the output file. When the filter flags a changed profile, diameters and colours are
        /// copied back into _config, and then FrameComplete fires.
        /// </summary>
        internal void Report(LatestFrameReport report)
        {
            _latestFrameReport = report;

            if (report != null)
            {
                // sort our detections right here and now - this will cost us alot less than sorting in other places...


                Array.Sort(_latestFrameReport.Detections, delegate(Point a, Point b)
                    {
                        return (a.X * a.X + a.Y * a.Y).CompareTo(b.X * b.X + b.Y * b.Y);
                    });

                // output to the output file
                if (_outputFilename != null &&
                    report.Frame >= _firstOutputFrame && report.Frame <= _lastOutputFrame)
                {
                    try
                    {
                        // Writes one line per frame as x1,y1,x2,y2,... with no frame number; an
                        // empty detection list writes an empty line. Write failures are ignored.
                        StringBuilder outputBuffer = new StringBuilder();
                        bool isFirst = true;
                        foreach (Point p in _latestFrameReport.Detections)
                        {
                            if (isFirst)
                                isFirst = false;
                            else
                                outputBuffer.Append(',');
                            outputBuffer.AppendFormat("{0},{1}", p.X, p.Y);
                        }
                        outputBuffer.AppendLine();
                        File.AppendAllText(_outputFilename, outputBuffer.ToString());
                    }
                    catch
                    {
                    }
                }
                


                if (report.ProfileUpdated)
                {
                    // read the new profile out of the tracking filter
                    IntPtr profileData = IntPtr.Zero;
                    try
                    {
                        if (_trackingFilter != null)
                        {
                            double maxDeviation;
                            int profileCount;
                            // GetProfile writes straight into the config's diameter fields. The
                            // colour buffer it returns is CoTaskMem, which this method frees.
                            _trackingFilter.GetProfile(out _config.MinDiameter, out _config.MaxDiameter,
                                out maxDeviation, out profileCount, out profileData);

                            _config.Rgb555Colors = new Int16[profileCount];
                            Marshal.Copy(profileData, _config.Rgb555Colors, 0, profileCount);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if(profileData != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(profileData);
                    }

                }
            }

            _FireFrameComplete();
        }
        /// <summary>
        /// Clears both the form's stored report and this object's, firing FrameComplete with no
        /// data.
        /// </summary>
        void _ClearReport()
        {
            _eventsForm.ClearReport();
            Report(null);
        }
        /// <summary>
        /// Maps window coordinates to image coordinates: at scale 2, a click at (100, 50) becomes
        /// (50, 25). Handler exceptions are swallowed.
        /// </summary>
        internal void ReportMouseClick(int x, int y)
        {
            try
            {
                if (MouseClick != null)
                {
                    // this should offset our report back to the atual scale

                    MouseClick((int)(x / _hostPositionScale), (int)(y / _hostPositionScale));
                }
            }
            catch
            {
            }
        }
        void _FireFrameComplete()
        {
            try
            {
                if (FrameComplete != null)
                    FrameComplete(this, EventArgs.Empty);
            }
            catch
            {
            }
        }
        #endregion

        #region Report
        LatestFrameReport _latestFrameReport;
        /// <summary>
        /// These report properties read the latest LatestFrameReport and give 0, false or an empty
        /// array before the first report or after _ClearReport.
        /// </summary>
        public long ReportFrameNumber
        {
            get { return _latestFrameReport == null ? 0 : _latestFrameReport.Frame; }
        }
        public int ReportAverageLatency
        {
            get { return _latestFrameReport == null ? 0 : _latestFrameReport.AverageLatency; }
        }
        public int ReportAverageFps
        {
            get { return _latestFrameReport == null ? 0 : _latestFrameReport.AverageFps; }
        }
        /// <summary>
        /// Returns the report's own array, already sorted by Report.
        /// </summary>
        public Point[] ReportDetections
        {
            get { return _latestFrameReport == null ? new Point[0] : _latestFrameReport.Detections; }
        }
        public bool ReportProfileChanged
        {
            get { return _latestFrameReport == null ? false : _latestFrameReport.ProfileUpdated; }
        }

        #endregion
        #endregion

        #region Editing

        /// <summary>
        /// Shows the capture filter's property pages in a modal frame owned by ownerWindow, then
        /// saves the device settings into the config once the frame closes. Throws when closed and
        /// does nothing if the filter offers no property pages.
        /// </summary>
        public void ShowCameraProperties(IntPtr ownerWindow)
        {
            if (_captureFilter == null)
                throw new ApplicationException("The tracker must be running to show the properties dialog.");
            ISpecifyPropertyPages specifyPage = _captureFilter as ISpecifyPropertyPages;
            if (specifyPage != null)
            {
                Object devFilter = _captureFilter;
                CAUUIDS pages;
                if (HR.Succeeded(specifyPage.GetPages(out pages)))
                {
                    Win32.OleCreatePropertyFrame(ownerWindow, 0, 0,
                        _config.CameraId.DisplayName, 1,
                        ref devFilter, pages.cElems, pages.pElems, 0, 0, IntPtr.Zero);
                    // The page GUID array from GetPages is CoTaskMem that the caller frees.
                    Marshal.FreeCoTaskMem(pages.pElems);
                    _SaveCaptureSettings();
                }
            }
        }
        /// <summary>
        /// Starts profiling in the tracking filter at the given point and returns false at once.
        /// The resulting profile arrives later in a frame report with ProfileUpdated set, which
        /// Report copies into the config.
        /// </summary>
        public bool ProfileFromPoint(int x, int y)
        {
            if(_trackingFilter == null)
                throw new ApplicationException("Cannot profile when not running.");

            _trackingFilter.BeginProfiling(x, y);
            return false;
        }
        public void StopProfiling()
        {
            if (_trackingFilter != null)
                _trackingFilter.EndProfiling();
        }
        /// <summary>
        /// Packs the points as consecutive Int32 X, Y pairs, 8 bytes each, so two points use
        /// offsets 0, 4, 8 and 12 of a 16-byte block. The block is freed after SetProfilingTargets
        /// returns; the call is ignored while closed.
        /// </summary>
        public void SetTargets(Point[] points)
        {
            if (_trackingFilter != null)
            {
                // calc our length
                IntPtr data = Marshal.AllocCoTaskMem(points.Length * 8);
                try
                {
                    int offset = 0;
                    foreach (Point p in points)
                    {
                        Marshal.WriteInt32(data, offset, p.X);
                        offset += 4;
                        Marshal.WriteInt32(data, offset, p.Y);
                        offset += 4;
                    }
                    _trackingFilter.SetProfilingTargets(points.Length, data);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(data);
                }

            }
        }
        /// <summary>
        /// Min 1 with Max 0 is the inverted range that IsFullyConfigured treats as unconfigured; a
        /// running filter receives the cleared profile.
        /// </summary>
        public void ClearProfile()
        {
            _config.MinDiameter = 1;
            _config.MaxDiameter = 0;
            _config.Rgb555Colors = new Int16[0];
            _UpdateTrackingFilter();
        }
        #endregion

        #region Configuration

        /// <summary>
        /// True once a camera is chosen and a profile has set MinDiameter no higher than
        /// MaxDiameter.
        /// </summary>
        public bool IsFullyConfigured
        {
            get { return _config.CameraId != null && _config.MinDiameter <= _config.MaxDiameter; }
        }

        /// <summary>
        /// Serializes the whole Config with BinaryFormatter and Base64-encodes only the bytes
        /// written. GetBuffer can be longer than the data, so Position marks the end.
        /// </summary>
        public string SaveConfiguration()
        {
            string config = String.Empty;
            using (MemoryStream output = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(output, _config);
                config = Convert.ToBase64String(output.GetBuffer(), 0, (int)output.Position);
            }
            return config;
        }

        // only lets the configuration's own types through when reading a saved configuration
        private sealed class ConfigBinder : SerializationBinder
        {
            /// <summary>
            /// Apart from primitives and types from this assembly, only these types may appear in a
            /// configuration.
            /// </summary>
            private static readonly Type[] _allowedTypes = new[]
            {
                typeof(String), typeof(List<Int32>), typeof(Int32[]), typeof(Int16[]), typeof(Size), typeof(Point)
            };

            /// <summary>
            /// Types named in this assembly are looked up there by name. Anything else is loaded
            /// only if it is primitive or listed in _allowedTypes, and any other type throws, which
            /// LoadConfiguration turns into a false result.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly own = typeof(Tracker).Assembly;
                string shortName = assemblyName.Split(new[] { ',' })[0];
                Type type = null;
                if (shortName == own.GetName().Name)
                {
                    type = own.GetType(typeName);
                }
                else
                {
                    Type candidate = Type.GetType(typeName + ", " + assemblyName);
                    if (candidate != null && (candidate.IsPrimitive || Array.IndexOf(_allowedTypes, candidate) >= 0))
                        type = candidate;
                }
                if (type == null)
                    throw new SerializationException(String.Format("Type '{0}' is not allowed in a configuration.", typeName));
                return type;
            }
        }

        /// <summary>
        /// Rejected while a capture filter exists. Returns false on any failure and leaves _config
        /// as it was, since the field is assigned only after Deserialize succeeds; on success the
        /// whole Config is replaced. The AssemblyResolve hook is attached only for this call.
        /// </summary>
        public bool LoadConfiguration(string configuration)
        {
            bool retval = false;
            if (_captureFilter != null)
                throw new ApplicationException("Cannot load configuration while the tracker is running.");

            AppDomain.CurrentDomain.AssemblyResolve += _AssemblyResolve;

            try
            {
                using (MemoryStream input = new MemoryStream(Convert.FromBase64String(configuration)))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new ConfigBinder();
                    _config = (Config)bf.Deserialize(input);
                }
                retval = true;
            }
            catch
            {
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= _AssemblyResolve;
            }
            return retval;
        }

        /// <summary>
        /// Reads IAMCameraControl properties from Pan to Focus and IAMVideoProcAmp properties from
        /// Brightness to Gain, storing each one whose Get succeeds as a (property, value, flags)
        /// triple. A camera that reports only Focus = 120 with flags 1 gives [Focus, 120, 1]. A
        /// list that stays empty becomes null; when an interface is missing, its old list is kept.
        /// </summary>
        private void _SaveCaptureSettings()
        {
            IAMCameraControl cameraControl = _captureFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                List<int> settings = new List<int>();
                
                for(CameraControlProperty prop = CameraControlProperty.Pan; prop <= CameraControlProperty.Focus; prop++)
                {
                    int val;
                    CameraControlFlags flags;
                    if (HR.Succeeded(cameraControl.Get(prop, out val, out flags)))
                    {
                        settings.Add((int)prop);
                        settings.Add(val);
                        settings.Add((int)flags);
                    }
                }
                if (settings.Count > 0)
                    _config.CameraSettings = settings;
                else
                    _config.CameraSettings = null;
            }

            IAMVideoProcAmp videoProcAmp = _captureFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                List<int> settings = new List<int>();

                for (VideoProcAmpProperty prop = VideoProcAmpProperty.Brightness; prop <= VideoProcAmpProperty.Gain; prop++)
                {
                    int val;
                    VideoProcAmpFlags flags;
                    if (HR.Succeeded(videoProcAmp.Get(prop, out val, out flags)))
                    {
                        settings.Add((int)prop);
                        settings.Add(val);
                        settings.Add((int)flags);
                    }
                }
                if (settings.Count > 0)
                    _config.VideoSettings = settings;
                else
                    _config.VideoSettings = null;
            }
        }
        /// <summary>
        /// Replays the saved triples; i steps by 3, so p[i], p[i+1] and p[i+2] are property, value
        /// and flags. Camera exposure is never restored.
        /// </summary>
        private void _LoadCaptureSettings()
        {
            // apply capture settings
            IAMCameraControl cameraControl = _captureFilter as IAMCameraControl;
            List<int> p = _config.CameraSettings;
            if (cameraControl != null && p != null)
            {
                for (int i = 0; i < p.Count; i += 3)
                {
                    if (p[i] != (int)CameraControlProperty.Exposure)
                        cameraControl.Set((CameraControlProperty)p[i], p[i + 1], (CameraControlFlags)p[i + 2]);
                }
            }

            IAMVideoProcAmp videoProcAmp = _captureFilter as IAMVideoProcAmp;
            p = _config.VideoSettings;
            if (videoProcAmp != null && p != null)
            {
                for (int i = 0; i < p.Count; i += 3)
                {
                    videoProcAmp.Set((VideoProcAmpProperty)p[i], p[i + 1], (VideoProcAmpFlags)p[i + 2]);
                }
            }
        }
        #endregion

        #region Glue

        /// <summary>
        /// Runs on its own thread for the life of a graph. It takes IMediaEvent once, then waits up
        /// to 100 ms per GetEvent, so it rechecks _filterGraph regularly and ends soon after Close
        /// nulls it. Complete events go to _eventsForm, and each retrieved event's parameters are
        /// freed.
        /// </summary>
        private void _MediaEventThread()
        {
            // extract our interfaces
            IMediaEvent mediaEvent = _filterGraph as IMediaEvent;

            // process messages until the end
            while (_filterGraph != null)
            {
                int eventCode = 0;
                IntPtr evtParam1, evtParam2;
                int hr = mediaEvent.GetEvent(out eventCode, out evtParam1, out evtParam2, 100);
                if (HR.Succeeded(hr))
                {
                    switch (eventCode)
                    {
                        case (int)DsEvCode.Complete:
                            _eventsForm.NotifyComplete();
                            break;
                    }
                    mediaEvent.FreeEventParams(eventCode, evtParam1, evtParam2);
                }
            }
        }
        #endregion Glue
        #region Events
        /// <summary>
        /// Raises RunComplete; handler exceptions are swallowed.
        /// </summary>
        public void NotifyComplete()
        {
            try
            {
                if (RunComplete != null)
                    RunComplete(this, EventArgs.Empty);
            }
            catch
            {
            }
        }
        #endregion
    }
}
