using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	public struct CAUUIDS
	{
		public uint cElems;
		public IntPtr pElems;
	}

	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	public struct FILTER_INFO
	{
		/// <summary>
		/// The buffer is fixed at 128 UTF-16 characters including the terminator; longer names are
		/// cut short.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
		public string achName;
		[MarshalAs( UnmanagedType.Interface )]
		public IFilterGraph pGraph;
	}

	/// <summary>
	/// A class, so a missing media type is null. pbFormat and pUnk belong to the structure and
	/// are released by DsHelp.FreeAM_MEDIA_TYPE.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public class AM_MEDIA_TYPE
	{
		public Guid majortype;
		public Guid subtype;
		[MarshalAs( UnmanagedType.Bool )]
		public bool bFixedSizeSamples;
		[MarshalAs( UnmanagedType.Bool )]
		public bool bTemporalCompression;
		public int lSampleSize;
		public Guid formattype;
		public IntPtr pUnk;
		public int cbFormat;
		public IntPtr pbFormat;
	}

	[StructLayout( LayoutKind.Sequential, Pack = 2 )]
	public struct BITMAPINFOHEADER
	{
		public int biSize;
		public int biWidth;
		/// <summary>
		/// Positive for a bottom-up image, negative for a top-down one.
		/// </summary>
		public int biHeight;
		public short biPlanes;
		public short biBitCount;
		public int biCompression;
		public int biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public int biClrUsed;
		public int biClrImportant;
	}

	/// <summary>
	/// A class, so Marshal.PtrToStructure can fill an existing instance.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public class VIDEOINFOHEADER
	{
		public Win32.RECT rcSource = new Win32.RECT();
		public Win32.RECT rcTarget = new Win32.RECT();
		public int dwBitRate;
		public int dwBitErrorRate;
		/// <summary>
		/// In 100-nanosecond units.
		/// </summary>
		public long AvgTimePerFrame;
		public BITMAPINFOHEADER bmiHeader;
	}

	/// <summary>
	/// 128 bytes, the size IAMStreamConfig.GetNumberOfCapabilities reports for video.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public class VIDEO_STREAM_CONFIG_CAPS
	{
		public Guid guid;
		public AnalogVideoStandard VideoStandard;
		public Size InputSize;
		public Size MinCroppingSize;
		public Size MaxCroppingSize;
		public int CropGranularityX;
		public int CropGranularityY;
		public int CropAlignX;
		public int CropAlignY;
		public Size MinOutputSize;
		public Size MaxOutputSize;
		public int OutputGranularityX;
		public int OutputGranularityY;
		public int StretchTapsX;
		public int StretchTapsY;
		public int ShrinkTapsX;
		public int ShrinkTapsY;
		/// <summary>
		/// In 100-nanosecond units; the shortest interval is the highest frame rate.
		/// </summary>
		public long MinFrameInterval;
		public long MaxFrameInterval;
		public int MinBitsPerSecond;
		public int MaxBitsPerSecond;
	}

	/// <summary>
	/// What a tracking filter reports for each frame. detections points to detectionCount pairs
	/// of 32-bit x, y values in frame pixels from the top-left corner.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct TrackingFilterFrameReport
	{
		public long frame;
		/// <summary>
		/// FrameReportFlags; bit 0 is set when the profile changed.
		/// </summary>
		public int flags;
		public uint latencyMicroseconds;
		public int detectionCount;
		public IntPtr detections;
	}
}
