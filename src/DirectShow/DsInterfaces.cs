/*
 * Declares the DirectShow COM interfaces used through runtime-callable wrappers. COM interop calls
 * each method by its vtable slot, not by its name, so the methods in each interface must stay in
 * their native order. A new method can go only at its native position. Every method is
 * [PreserveSig], so a failure comes back as an HRESULT int instead of an exception, and each
 * caller must check for negative values itself. 0 is S_OK and 1 is S_FALSE, which is also a
 * success.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using IEnumMoniker = System.Runtime.InteropServices.ComTypes.IEnumMoniker;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// GetRange reports the minimum, maximum, step and default of one property, and whether it
	/// supports Auto and Manual. Set takes a value in that range together with a mode, and Get
	/// reads back the current value and mode.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13370-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMCameraControl
	{
		[PreserveSig]
		int GetRange(
			[In] CameraControlProperty Property,
			out int pMin,
			out int pMax,
			out int pSteppingDelta,
			out int pDefault,
			out CameraControlFlags pCapsFlags );

		[PreserveSig]
		int Set(
			[In] CameraControlProperty Property,
			[In] int lValue,
			[In] CameraControlFlags Flags );

		[PreserveSig]
		int Get(
			[In] CameraControlProperty Property,
			out int lValue,
			out CameraControlFlags Flags );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "670d1d20-a068-11d0-b3f0-00aa003761c5" )]
	public interface IAMCopyCaptureFileProgress
	{
		/// <summary>
		/// iProgress is the percent complete, from 0 to 100.
		/// </summary>
		[PreserveSig]
		int Progress( int iProgress );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13340-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMStreamConfig
	{
		/// <summary>
		/// LPStruct passes the class as a pointer to AM_MEDIA_TYPE. Some filters accept a null pmt,
		/// which resets the pin to its default format.
		/// </summary>
		[PreserveSig]
		int SetFormat( [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int GetFormat( out AM_MEDIA_TYPE pmt );

		/// <summary>
		/// piCount gives the valid GetStreamCaps indices, 0 to piCount-1. piSize is the byte size
		/// of one caps structure, so pSCC must point to at least that many bytes.
		/// </summary>
		[PreserveSig]
		int GetNumberOfCapabilities( out int piCount, out int piSize );

		/// <summary>
		/// pSCC is a raw pointer: the caller allocates piSize bytes and reads them back with
		/// Marshal.PtrToStructure. The returned ppmt owns its pbFormat and must be released with
		/// DsHelp.FreeAM_MEDIA_TYPE.
		/// </summary>
		[PreserveSig]
		int GetStreamCaps(
			[In] int iIndex,
			out AM_MEDIA_TYPE ppmt,
			[In] IntPtr pSCC );
	}

	/// <summary>
	/// Quality runs from 0.0 (lowest) to 1.0 (highest), and a negative value requests the codec
	/// default.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13343-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMVideoCompression
	{
		[PreserveSig]
		int put_KeyFrameRate( [In] int KeyFrameRate );

		[PreserveSig]
		int get_KeyFrameRate( out int pKeyFrameRate );

		[PreserveSig]
		int put_PFramesPerKeyFrame( [In] int PFramesPerKeyFrame );

		[PreserveSig]
		int get_PFramesPerKeyFrame( out int pPFramesPerKeyFrame );

		[PreserveSig]
		int put_Quality( [In] double Quality );

		[PreserveSig]
		int get_Quality( out double pQuality );

		/// <summary>
		/// WindowSize is a 64-bit value in the native signature, so the C# long keeps the argument
		/// the right width for this slot.
		/// </summary>
		[PreserveSig]
		int put_WindowSize( [In] long WindowSize );

		[PreserveSig]
		int get_WindowSize( out long pWindowSize );

		/// <summary>
		/// pCapabilities reports which put_ methods the codec honors. For example, CanQuality |
		/// CanKeyFrame is 0x5, meaning quality and key-frame rate can be set but not the window
		/// size.
		/// </summary>
		[PreserveSig]
		int GetInfo(
			[MarshalAs( UnmanagedType.LPWStr )] StringBuilder pszVersion,
			out int pcbVersion,
			[MarshalAs( UnmanagedType.LPWStr )] StringBuilder pszDescription,
			out int pcbDescription,
			out int pDefaultKeyFrameRate,
			out int pDefaultPFramesPerKey,
			out double pDefaultQuality,
			out CompressionCaps pCapabilities );

		[PreserveSig]
		int OverrideKeyFrame( [In] int FrameNumber );

		[PreserveSig]
		int OverrideFrameSize( [In] int FrameNumber, [In] int Size );
	}

	/// <summary>
	/// Each method takes the output pin it applies to, because the settings are kept per pin.
	/// </summary>
	[ComImport]
	[SuppressUnmanagedCodeSecurity]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[Guid( "6a2e0670-28e4-11d0-a18c-00a0c9118956" )]
	public interface IAMVideoControl
	{
		[PreserveSig]
		int GetCaps( [In] IPin pPin, out VideoControlFlags pCapsFlags );

		[PreserveSig]
		int SetMode( [In] IPin pPin, [In] VideoControlFlags Mode );

		[PreserveSig]
		int GetMode( [In] IPin pPin, out VideoControlFlags Mode );

		/// <summary>
		/// Frame rates in this interface are frame durations in 100-nanosecond units. For example,
		/// 333333 gives 10,000,000 / 333,333, which is about 30 frames per second.
		/// </summary>
		[PreserveSig]
		int GetCurrentActualFrameRate( [In] IPin pPin, out long ActualFrameRate );

		[PreserveSig]
		int GetMaxAvailableFrameRate(
			[In] IPin pPin,
			[In] int iIndex,
			[In] Size Dimensions,
			out long MaxAvailableFrameRate );

		/// <summary>
		/// iIndex selects the format, as in IAMStreamConfig.GetStreamCaps. FrameRates receives a
		/// CoTaskMem array of ListSize 64-bit durations; the caller reads it with Marshal.ReadInt64
		/// and frees it with Marshal.FreeCoTaskMem.
		/// </summary>
		[PreserveSig]
		int GetFrameRateList(
			[In] IPin pPin,
			[In] int iIndex,
			[In] Size Dimensions,
			out int ListSize,
			out IntPtr FrameRates );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13360-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMVideoProcAmp
	{
		/// <summary>
		/// Works the same way as IAMCameraControl, keyed by VideoProcAmpProperty and using
		/// VideoProcAmpFlags for the Auto and Manual modes.
		/// </summary>
		[PreserveSig]
		int GetRange(
			[In] VideoProcAmpProperty Property,
			out int pMin,
			out int pMax,
			out int pSteppingDelta,
			out int pDefault,
			out VideoProcAmpFlags pCapsFlags );

		[PreserveSig]
		int Set(
			[In] VideoProcAmpProperty Property,
			[In] int lValue,
			[In] VideoProcAmpFlags Flags );

		[PreserveSig]
		int Get(
			[In] VideoProcAmpProperty Property,
			out int lValue,
			out VideoProcAmpFlags Flags );
	}

	/// <summary>
	/// The methods before EnumPins belong to IPersist and IMediaFilter; they are declared only to
	/// keep EnumPins at its vtable position.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a86895-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IBaseFilter
	{
		[PreserveSig]
		int GetClassID( out Guid pClassID );

		[PreserveSig]
		int Stop();

		[PreserveSig]
		int Pause();

		/// <summary>
		/// tStart is a reference time in 100-nanosecond units.
		/// </summary>
		[PreserveSig]
		int Run( [In] long tStart );

		[PreserveSig]
		int GetState( [In] int dwMilliSecsTimeout, out FILTER_STATE filtState );

		[PreserveSig]
		int SetSyncSource( [In] IntPtr pClock );

		[PreserveSig]
		int GetSyncSource( out IntPtr pClock );

		/// <summary>
		/// Each pin handed out by the enumerator carries its own COM reference, which the caller
		/// has to release.
		/// </summary>
		[PreserveSig]
		int EnumPins( out IEnumPins ppEnum );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a86891-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IPin
	{
		/// <summary>
		/// pmt may be null, which lets the two pins negotiate the media type between themselves.
		/// </summary>
		[PreserveSig]
		int Connect( [In] IPin pReceivePin, [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int ReceiveConnection( [In] IPin pReceivePin, [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int Disconnect();

		/// <summary>
		/// When the pin is not connected, this returns a failure HRESULT and ppPin is null.
		/// </summary>
		[PreserveSig]
		int ConnectedTo( out IPin ppPin );

		/// <summary>
		/// [Out] on a class lets the callee fill an AM_MEDIA_TYPE the caller created. The caller
		/// then owns its pbFormat and frees it with DsHelp.FreeAM_MEDIA_TYPE.
		/// </summary>
		[PreserveSig]
		int ConnectionMediaType( [Out, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		/// <summary>
		/// pInfo points to a caller-allocated PIN_INFO.
		/// </summary>
		[PreserveSig]
		int QueryPinInfo( [In] IntPtr pInfo );

		[PreserveSig]
		int QueryDirection( out PIN_DIRECTION pPinDir );
	}

	/// <summary>
	/// pcFetched is a raw pointer so that IntPtr.Zero can be passed, which COM allows only when
	/// cPins is 1. With cPins of 1, a return of 0 means ppPins[0] holds a pin, and 1 means the
	/// enumeration is over.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a86892-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IEnumPins
	{
		/// <summary>
		/// Returns 0 (S_OK) only when all cPins pins were fetched; 1 (S_FALSE) at the end.
		/// </summary>
		[PreserveSig]
		int Next(
			[In] int cPins,
			[Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 0 )] IPin[] ppPins,
			[In] IntPtr pcFetched );
	}

	/// <summary>
	/// Only named by FILTER_INFO; none of its methods are called.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a8689f-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IFilterGraph
	{
	}

	/// <summary>
	/// The IFilterGraph methods come first, in their vtable order.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a868a9-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IGraphBuilder
	{
		/// <summary>
		/// A null name lets the graph generate one. If the name is already in use, the graph
		/// changes it and returns VFW_S_DUPLICATE_NAME, which is a success code.
		/// </summary>
		[PreserveSig]
		int AddFilter( [In] IBaseFilter pFilter, [In, MarshalAs( UnmanagedType.LPWStr )] string pName );

		[PreserveSig]
		int RemoveFilter( [In] IBaseFilter pFilter );

		/// <summary>
		/// The enumerator comes back as a raw pointer, so the caller must wrap it with
		/// Marshal.GetObjectForIUnknown or release it with Marshal.Release.
		/// </summary>
		[PreserveSig]
		int EnumFilters( out IntPtr ppEnum );

		[PreserveSig]
		int FindFilterByName( [In, MarshalAs( UnmanagedType.LPWStr )] string pName, out IBaseFilter ppFilter );

		/// <summary>
		/// Joins the two pins directly, with no intermediate filters. Connect, declared below, may
		/// insert converter filters between them.
		/// </summary>
		[PreserveSig]
		int ConnectDirect( [In] IPin ppinOut, [In] IPin ppinIn, [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int Reconnect( [In] IPin ppin );

		[PreserveSig]
		int Disconnect( [In] IPin ppin );

		[PreserveSig]
		int SetDefaultSyncSource();

		[PreserveSig]
		int Connect( [In] IPin ppinOut, [In] IPin ppinIn );

		/// <summary>
		/// Builds the rest of the graph downstream of ppinOut, adding whatever filters are needed
		/// to reach a renderer.
		/// </summary>
		[PreserveSig]
		int Render( [In] IPin ppinOut );

		/// <summary>
		/// lpcwstrPlayList is reserved and must be null.
		/// </summary>
		[PreserveSig]
		int RenderFile( [In, MarshalAs( UnmanagedType.LPWStr )] string lpcwstrFile, [In, MarshalAs( UnmanagedType.LPWStr )] string lpcwstrPlayList );

		[PreserveSig]
		int AddSourceFilter(
			[In, MarshalAs( UnmanagedType.LPWStr )] string lpcwstrFileName,
			[In, MarshalAs( UnmanagedType.LPWStr )] string lpcwstrFilterName,
			out IBaseFilter ppFilter );
	}

	/// <summary>
	/// Acts on the IGraphBuilder given to SetFiltergraph; the capture calls below add filters to
	/// that graph and connect them.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "93E5A4E0-2D50-11d2-ABFA-00A0C9C6E38D" )]
	public interface ICaptureGraphBuilder2
	{
		[PreserveSig]
		int SetFiltergraph( [In] IGraphBuilder pfg );

		[PreserveSig]
		int GetFiltergraph( out IGraphBuilder ppfg );

		/// <summary>
		/// pType is the output file type. The multiplexer comes back in ppbf and the file writer's
		/// IFileSinkFilter in ppSink, and both have already been added to the graph.
		/// </summary>
		[PreserveSig]
		int SetOutputFileName(
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid pType,
			[In, MarshalAs( UnmanagedType.LPWStr )] string lpstrFile,
			out IBaseFilter ppbf,
			out IFileSinkFilter ppSink );

		/// <summary>
		/// Searches from pbf along pins that match pCategory and pType for a filter or pin that
		/// exposes riid. ppint is an IUnknown, so the caller casts it to the requested interface.
		/// </summary>
		[PreserveSig]
		int FindInterface(
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid pCategory,
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid pType,
			[In] IBaseFilter pbf,
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid riid,
			[MarshalAs( UnmanagedType.IUnknown )] out object ppint );

		/// <summary>
		/// GuidRef.Empty goes to the native side as a null GUID pointer, and a null filter as a
		/// null interface pointer.
		/// </summary>
		[PreserveSig]
		int RenderStream(
			[In, MarshalAs( UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof( GuidRefMarshaler ) )] GuidRef PinCategory,
			[In, MarshalAs( UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof( GuidRefMarshaler ) )] GuidRef MediaType,
			[In, MarshalAs( UnmanagedType.IUnknown )] IBaseFilter pSource,
			[In] IBaseFilter pfCompressor,
			[In] IBaseFilter pfRenderer );
	}

	/// <summary>
	/// Each moniker from the enumerator names one device in the category. Binding the moniker gives
	/// that device's IBaseFilter, and binding to its storage gives an IPropertyBag describing it.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "29840822-5B84-11D0-BD3B-00A0C911CE86" )]
	public interface ICreateDevEnum
	{
		/// <summary>
		/// Returns 1 (S_FALSE) with a null enumerator when the category has no devices.
		/// </summary>
		[PreserveSig]
		int CreateClassEnumerator(
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid clsidDeviceClass,
			out IEnumMoniker ppEnumMoniker,
			[In] CDEF dwFlags );
	}

	/// <summary>
	/// pVar comes back as a VARIANT converted to an object, for example a string for a text
	/// property. pErrorLog may be IntPtr.Zero.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "55272A00-42CB-11CE-8135-00AA004BB851" )]
	public interface IPropertyBag
	{
		[PreserveSig]
		int Read(
			[In, MarshalAs( UnmanagedType.LPWStr )] string pszPropName,
			[MarshalAs( UnmanagedType.Struct )] out object pVar,
			[In] IntPtr pErrorLog );
	}

	/// <summary>
	/// Both buffers are raw pointers paired with byte counts, so callers must allocate or pin them.
	/// Get writes the number of bytes it filled into pcbReturned.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "31EFAC30-515C-11d0-A9AA-00AA0061BE93" )]
	public interface IKsPropertySet
	{
		[PreserveSig]
		int Set(
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid guidPropSet,
			[In] int dwPropID,
			[In] IntPtr pInstanceData,
			[In] int cbInstanceData,
			[In] IntPtr pPropData,
			[In] int cbPropData );

		[PreserveSig]
		int Get(
			[In, MarshalAs( UnmanagedType.LPStruct )] Guid guidPropSet,
			[In] int dwPropID,
			[In] IntPtr pInstanceData,
			[In] int cbInstanceData,
			[In] IntPtr pPropData,
			[In] int cbPropData,
			out int pcbReturned );
	}

	/// <summary>
	/// A dual interface: the CLR supplies the four IDispatch slots ahead of these.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a868b1-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IMediaControl
	{
		/// <summary>
		/// Run can return S_FALSE (1) while filters are still changing state; GetState can then
		/// wait for the change to finish.
		/// </summary>
		[PreserveSig]
		int Run();

		[PreserveSig]
		int Pause();

		[PreserveSig]
		int Stop();

		/// <summary>
		/// Returns VFW_S_STATE_INTERMEDIATE (0x00040237) when the state was still changing at the
		/// timeout.
		/// </summary>
		[PreserveSig]
		int GetState( [In] int msTimeout, out FILTER_STATE pfs );

		[PreserveSig]
		int RenderFile( [In, MarshalAs( UnmanagedType.BStr )] string strFilename );

		[PreserveSig]
		int AddSourceFilter( [In, MarshalAs( UnmanagedType.BStr )] string strFilename, [MarshalAs( UnmanagedType.IDispatch )] out object ppUnk );

		[PreserveSig]
		int get_FilterCollection( [MarshalAs( UnmanagedType.IDispatch )] out object ppUnk );

		[PreserveSig]
		int get_RegFilterCollection( [MarshalAs( UnmanagedType.IDispatch )] out object ppUnk );

		/// <summary>
		/// Pauses the graph until every filter has cued data, then stops it, so the video window
		/// keeps showing a frame.
		/// </summary>
		[PreserveSig]
		int StopWhenReady();
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a868b6-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IMediaEvent
	{
		/// <summary>
		/// The handle belongs to the graph and is signaled while events are queued. The caller must
		/// not close it.
		/// </summary>
		[PreserveSig]
		int GetEventHandle( out IntPtr hEvent );

		/// <summary>
		/// Returns E_ABORT (0x80004004) when no event arrives within msTimeout.
		/// </summary>
		[PreserveSig]
		int GetEvent( out int lEventCode, out IntPtr lParam1, out IntPtr lParam2, [In] int msTimeout );

		/// <summary>
		/// A msTimeout of -1 waits without limit and blocks the calling thread. pEvCode receives
		/// codes such as DsEvCode.Complete (1).
		/// </summary>
		[PreserveSig]
		int WaitForCompletion( [In] int msTimeout, out int pEvCode );

		/// <summary>
		/// Makes the graph pass the event to GetEvent instead of handling it itself.
		/// </summary>
		[PreserveSig]
		int CancelDefaultHandling( [In] int lEvCode );

		[PreserveSig]
		int RestoreDefaultHandling( [In] int lEvCode );

		/// <summary>
		/// Must follow each successful GetEvent, called with the same three values, or the event
		/// parameters are not freed.
		/// </summary>
		[PreserveSig]
		int FreeEventParams( [In] int lEvCode, [In] IntPtr lParam1, [In] IntPtr lParam2 );
	}

	/// <summary>
	/// Positions are in the current time format, which by default is 100-nanosecond units. Working
	/// in frames needs SetTimeFormat, and that call succeeds only while the graph is stopped.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "36b73880-c2c8-11cf-8b46-00805f6cef60" )]
	public interface IMediaSeeking
	{
		/// <summary>
		/// The result combines AM_SEEKING_SeekingCapabilities bits. For example, 0x007 means
		/// absolute seeking plus seeking forwards and backwards.
		/// </summary>
		[PreserveSig]
		int GetCapabilities( out AM_SEEKING_SeekingCapabilities pCapabilities );

		[PreserveSig]
		int CheckCapabilities( ref AM_SEEKING_SeekingCapabilities pCapabilities );

		[PreserveSig]
		int IsFormatSupported( [In, MarshalAs( UnmanagedType.LPStruct )] Guid pFormat );

		[PreserveSig]
		int QueryPreferredFormat( out Guid pFormat );

		[PreserveSig]
		int GetTimeFormat( out Guid pFormat );

		[PreserveSig]
		int IsUsingTimeFormat( [In, MarshalAs( UnmanagedType.LPStruct )] Guid pFormat );

		[PreserveSig]
		int SetTimeFormat( [In, MarshalAs( UnmanagedType.LPStruct )] Guid pFormat );

		[PreserveSig]
		int GetDuration( out long pDuration );

		[PreserveSig]
		int GetStopPosition( out long pStop );

		[PreserveSig]
		int GetCurrentPosition( out long pCurrent );

		/// <summary>
		/// The format arguments are raw pointers so that IntPtr.Zero can stand for the current time
		/// format.
		/// </summary>
		[PreserveSig]
		int ConvertTimeFormat( out long pTarget, [In] IntPtr pTargetFormat, [In] long Source, [In] IntPtr pSourceFormat );

		/// <summary>
		/// Both positions are passed by ref. Adding ReturnTime to a flag writes back the actual
		/// position. NoPositioning leaves that position alone, so a seek of the current position
		/// alone passes NoPositioning for the stop.
		/// </summary>
		[PreserveSig]
		int SetPositions(
			ref long pCurrent,
			[In] AM_SEEKING_SeekingFlags dwCurrentFlags,
			ref long pStop,
			[In] AM_SEEKING_SeekingFlags dwStopFlags );

		[PreserveSig]
		int GetPositions( out long pCurrent, out long pStop );
	}

	/// <summary>
	/// A dual interface. Every property before SetWindowPosition is declared, in vtable order,
	/// although only the owner, message drain, style and visibility setters are called.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "56a868b4-0ad4-11ce-b03a-0020af0ba770" )]
	public interface IVideoWindow
	{
		[PreserveSig]
		int put_Caption( [In, MarshalAs( UnmanagedType.BStr )] string caption );

		[PreserveSig]
		int get_Caption( [MarshalAs( UnmanagedType.BStr )] out string caption );

		[PreserveSig]
		int put_WindowStyle( [In] Win32.WS windowStyle );

		[PreserveSig]
		int get_WindowStyle( out Win32.WS windowStyle );

		[PreserveSig]
		int put_WindowStyleEx( [In] int windowStyleEx );

		[PreserveSig]
		int get_WindowStyleEx( out int windowStyleEx );

		[PreserveSig]
		int put_AutoShow( [In] int autoShow );

		[PreserveSig]
		int get_AutoShow( out int autoShow );

		[PreserveSig]
		int put_WindowState( [In] int windowState );

		[PreserveSig]
		int get_WindowState( out int windowState );

		[PreserveSig]
		int put_BackgroundPalette( [In] int backgroundPalette );

		[PreserveSig]
		int get_BackgroundPalette( out int backgroundPalette );

		[PreserveSig]
		int put_Visible( [In, MarshalAs( UnmanagedType.Bool )] bool visible );

		[PreserveSig]
		int get_Visible( [MarshalAs( UnmanagedType.Bool )] out bool visible );

		[PreserveSig]
		int put_Left( [In] int left );

		[PreserveSig]
		int get_Left( out int left );

		[PreserveSig]
		int put_Width( [In] int width );

		[PreserveSig]
		int get_Width( out int width );

		[PreserveSig]
		int put_Top( [In] int top );

		[PreserveSig]
		int get_Top( out int top );

		[PreserveSig]
		int put_Height( [In] int height );

		[PreserveSig]
		int get_Height( out int height );

		/// <summary>
		/// Once an owner is set, the video window draws inside it. DirectShow expects the window to
		/// be hidden and the owner set back to zero before the graph is released.
		/// </summary>
		[PreserveSig]
		int put_Owner( [In] IntPtr owner );

		[PreserveSig]
		int get_Owner( out IntPtr owner );

		/// <summary>
		/// Mouse and keyboard messages on the video window are posted to this window instead.
		/// </summary>
		[PreserveSig]
		int put_MessageDrain( [In] IntPtr drain );

		[PreserveSig]
		int get_MessageDrain( out IntPtr drain );

		/// <summary>
		/// Unlike the other properties, the getter comes before the setter here, and likewise for
		/// FullScreenMode, because that is their native slot order.
		/// </summary>
		[PreserveSig]
		int get_BorderColor( out int color );

		[PreserveSig]
		int put_BorderColor( [In] int color );

		[PreserveSig]
		int get_FullScreenMode( out int fullScreenMode );

		[PreserveSig]
		int put_FullScreenMode( [In] int fullScreenMode );

		[PreserveSig]
		int SetWindowForeground( [In] int focus );

		/// <summary>
		/// The owner window forwards its system messages here, such as display and palette changes,
		/// so the video window can react to them.
		/// </summary>
		[PreserveSig]
		int NotifyOwnerMessage( [In] IntPtr hwnd, [In] int msg, [In] IntPtr wParam, [In] IntPtr lParam );

		/// <summary>
		/// When an owner is set, the coordinates are in the owner's client area.
		/// </summary>
		[PreserveSig]
		int SetWindowPosition( [In] int left, [In] int top, [In] int width, [In] int height );
	}

	/// <summary>
	/// Only passed around; none of its methods are called.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "a2104830-7c70-11cf-8bce-00aa00a3f1a6" )]
	public interface IFileSinkFilter
	{
	}

	/// <summary>
	/// SetMediaType only limits connections made after it, so it has to be called before the
	/// grabber's pins connect. GetConnectedMediaType then reports the type that was agreed.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "6B652FFF-11FE-4fce-92AD-0266B5D7C78F" )]
	public interface ISampleGrabber
	{
		/// <summary>
		/// Passing true stops the graph after the first sample arrives.
		/// </summary>
		[PreserveSig]
		int SetOneShot( [In, MarshalAs( UnmanagedType.Bool )] bool oneShot );

		[PreserveSig]
		int SetMediaType( [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int GetConnectedMediaType( [Out, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		/// <summary>
		/// GetCurrentBuffer has data to copy only after this is set to true and at least one sample
		/// has passed through.
		/// </summary>
		[PreserveSig]
		int SetBufferSamples( [In, MarshalAs( UnmanagedType.Bool )] bool bufferThem );

		/// <summary>
		/// pBufferSize holds the buffer's size on the way in and the bytes copied on the way out.
		/// </summary>
		[PreserveSig]
		int GetCurrentBuffer( ref int pBufferSize, [In] IntPtr pBuffer );
	}

	/// <summary>
	/// pElems holds cElems CLSIDs of 16 bytes each. For example, two pages take 32 bytes, read as
	/// Guid values at offsets 0 and 16.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "B196B28B-BAB4-101A-B69C-00AA00341D07" )]
	public interface ISpecifyPropertyPages
	{
		/// <summary>
		/// pPages.pElems is allocated by the callee; the caller frees it with
		/// Marshal.FreeCoTaskMem.
		/// </summary>
		[PreserveSig]
		int GetPages( out CAUUIDS pPages );
	}
}
