using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// These methods map to the native vtable by position, so reordering or inserting a method
	/// breaks every call after it.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13370-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMCameraControl
	{
		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check for
		/// negative failure codes themselves.
		/// </summary>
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
		[PreserveSig]
		int Progress( int iProgress );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "C6E13340-30AC-11d0-A18C-00A0C9118956" )]
	public interface IAMStreamConfig
	{
		[PreserveSig]
		int SetFormat( [In, MarshalAs( UnmanagedType.LPStruct )] AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int GetFormat( out AM_MEDIA_TYPE pmt );

		[PreserveSig]
		int GetNumberOfCapabilities( out int piCount, out int piSize );

		/// <summary>
		/// pSCC must point to a caller-allocated buffer of at least piSize bytes, as reported by
		/// GetNumberOfCapabilities.
		/// </summary>
		[PreserveSig]
		int GetStreamCaps(
			[In] int iIndex,
			out AM_MEDIA_TYPE ppmt,
			[In] IntPtr pSCC );
	}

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

		[PreserveSig]
		int put_WindowSize( [In] long WindowSize );

		[PreserveSig]
		int get_WindowSize( out long pWindowSize );

		/// <summary>
		/// The StringBuilders are passed as native buffers, so their capacity must cover the text
		/// written into them.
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
		/// The value is a frame duration in 100-nanosecond units, not frames per second.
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
		/// FrameRates points to a native array allocated by the callee, which the caller frees with
		/// Marshal.FreeCoTaskMem.
		/// </summary>
		[PreserveSig]
		int GetFrameRateList(
			[In] IPin pPin,
			[In] int iIndex,
			[In] Size Dimensions,
			out int ListSize,
			out IntPtr FrameRates );
	}
}
