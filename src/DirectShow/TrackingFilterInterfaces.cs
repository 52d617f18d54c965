using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// The tracking filters' own interface. Colours are RGB555 values; diameters are fractions of
	/// the frame width.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "e9cec6d9-ae9b-4903-b85f-b572ea9635e5" )]
	public interface ITrackingFilter
	{
		void SetOverlayFlags( [In] uint flags );

		void SetFrameReportSink( [In] ITrackingFilterFrameReportSink sink );

		/// <summary>
		/// rgb555 points to count 16-bit colours, read before the call returns.
		/// </summary>
		[PreserveSig]
		int SetProfile(
			[In] double minDiameter,
			[In] double maxDiameter,
			[In] double maxDeviation,
			[In] int count,
			[In] IntPtr rgb555 );

		/// <summary>
		/// rgb555 is allocated with CoTaskMemAlloc; the caller frees it.
		/// </summary>
		void GetProfile(
			out double minDiameter,
			out double maxDiameter,
			out double maxDeviation,
			out int count,
			out IntPtr rgb555 );

		/// <summary>
		/// x and y are frame pixels from the top-left corner.
		/// </summary>
		void BeginProfiling( [In] int x, [In] int y );

		void EndProfiling();

		/// <summary>
		/// xyPairs points to count pairs of 32-bit x, y values, read before the call returns.
		/// </summary>
		void SetProfilingTargets( [In] int count, [In] IntPtr xyPairs );
	}

	/// <summary>
	/// Receives one report per processed frame, on the filter's streaming thread.
	/// </summary>
	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "ec7bb3f4-5bf5-417d-9a68-dae6c3566e55" )]
	public interface ITrackingFilterFrameReportSink
	{
		/// <summary>
		/// The detections buffer is valid only until the call returns.
		/// </summary>
		[PreserveSig]
		int Report( ref TrackingFilterFrameReport report );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "98e32000-a52d-4de6-bf7e-25d6bb07ff30" )]
	public interface IRotateFilter
	{
		/// <summary>
		/// angle is 0, 90 (counter-clockwise) or -90 (clockwise) degrees.
		/// </summary>
		void Init( [In] int angle );
	}

	[ComImport]
	[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	[SuppressUnmanagedCodeSecurity]
	[Guid( "d78a3850-459c-4a22-a0fc-c557d05b56e8" )]
	public interface IResizeFilter
	{
		/// <summary>
		/// Scales frames to width, keeping the aspect, and passes only frames firstFrame to
		/// lastFrame.
		/// </summary>
		void Init( [In] int width, [In] long firstFrame, [In] long lastFrame );
	}
}
