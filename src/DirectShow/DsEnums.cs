/*
 * Declares the flag and value enumerations used by the DirectShow interop interfaces and
 * structures. Each member must keep the numeric value of the native constant it mirrors. The
 * [Flags] types combine with bitwise OR, and the mask members let a caller pull one field out of a
 * combined value.
 */
using System;

namespace PelriTix.PositionSense.DirectShow
{
	[Flags]
	public enum AM_MEDIAEVENT_FLAGS
	{
		None = 0x0,
		AM_MEDIAEVENT_NONOTIFY = 0x01,
	}

	[Flags]
	public enum AM_SEEKING_SeekingCapabilities
	{
		None = 0,
		CanSeekAbsolute = 0x001,
		CanSeekForwards = 0x002,
		CanSeekBackwards = 0x004,
		CanGetCurrentPos = 0x008,
		CanGetStopPos = 0x010,
		CanGetDuration = 0x020,
		CanPlayBackwards = 0x040,
		CanDoSegments = 0x080,
		Source = 0x100,
	}

	[Flags]
	public enum AM_SEEKING_SeekingFlags
	{
		NoPositioning = 0x00,
		AbsolutePositioning = 0x01,
		RelativePositioning = 0x02,
		/// <summary>
		/// IncrementalPositioning equals PositioningBitsMask, so it is a two-bit field value and
		/// not its own bit. Test it with (flags &amp; PositioningBitsMask) ==
		/// IncrementalPositioning. HasFlag(AbsolutePositioning) is also true for 0x03, because 0x03
		/// &amp; 0x01 is 0x01.
		/// </summary>
		IncrementalPositioning = 0x03,
		PositioningBitsMask = 0x03,
		/// <summary>
		/// Modifier bits sit above the positioning field. For example, AbsolutePositioning |
		/// SeekToKeyFrame is 0x05, and masking it with PositioningBitsMask gives back 0x01.
		/// </summary>
		SeekToKeyFrame = 0x04,
		ReturnTime = 0x08,
		Segment = 0x10,
		NoFlush = 0x20,
	}

	[Flags]
	public enum AnalogVideoStandard
	{
		None = 0x00000000,
		NTSC_M = 0x00000001,
		NTSC_M_J = 0x00000002,
		NTSC_433 = 0x00000004,
		PAL_B = 0x00000010,
		PAL_D = 0x00000020,
		PAL_G = 0x00000040,
		PAL_H = 0x00000080,
		PAL_I = 0x00000100,
		PAL_M = 0x00000200,
		PAL_N = 0x00000400,
		PAL_60 = 0x00000800,
		SECAM_B = 0x00001000,
		SECAM_D = 0x00002000,
		SECAM_G = 0x00004000,
		SECAM_H = 0x00008000,
		SECAM_K = 0x00010000,
		SECAM_K1 = 0x00020000,
		SECAM_L = 0x00040000,
		SECAM_L1 = 0x00080000,
		PAL_N_COMBO = 0x00100000,
		/// <summary>
		/// NTSCMask 0x7 is the OR of the three NTSC bits. PALMask is PAL_B through PAL_60 (0x10 to
		/// 0x800, giving 0xFF0) plus PAL_N_COMBO. SECAMMask is SECAM_B through SECAM_L1.
		/// </summary>
		NTSCMask = 0x00000007,
		PALMask = 0x00100FF0,
		SECAMMask = 0x000FF000,
	}

	[Flags]
	public enum CDEF
	{
		None = 0,
		CLASS_DEFAULT = 0x0001,
		BYPASS_CLASS_MANAGER = 0x0002,
		MERIT_ABOVE_DO_NOT_USE = 0x0008,
		DEVMON_CMGR_DEVICE = 0x0010,
		DEVMON_DMO = 0x0020,
		DEVMON_PNP_DEVICE = 0x0040,
		DEVMON_FILTER = 0x0080,
		/// <summary>
		/// DEVMON_SELECTIVE_MASK 0xF0 is the OR of the four DEVMON bits above it.
		/// </summary>
		DEVMON_SELECTIVE_MASK = 0x00F0,
	}

	[Flags]
	public enum CameraControlFlags
	{
		None = 0x0,
		Auto = 0x0001,
		Manual = 0x0002,
	}

	public enum CameraControlProperty
	{
		Pan = 0,
		Tilt,
		Roll,
		Zoom,
		Exposure,
		Iris,
		Focus,
		/// <summary>
		/// MAX is 7, the count of the properties before it, and is not itself a property.
		/// </summary>
		MAX,
	}

	[Flags]
	public enum CompressionCaps
	{
		None = 0x0,
		CanQuality = 0x1,
		CanCrunch = 0x2,
		CanKeyFrame = 0x4,
		CanBFrame = 0x8,
		CanWindow = 0x10,
	}

	public enum FILTER_STATE
	{
		/// <summary>
		/// These values, 0 to 2, match the native filter states that IBaseFilter.GetState and
		/// IMediaControl.GetState report.
		/// </summary>
		Stopped,
		Paused,
		Running,
	}

	/// <summary>
	/// Flags reported with each processed frame.
	/// </summary>
	[Flags]
	public enum FrameReportFlags
	{
		ProfileChanged = 0x1,
	}

	public enum PIN_DIRECTION
	{
		INPUT,
		OUTPUT,
	}

	[Flags]
	public enum VideoControlFlags
	{
		None = 0x0,
		FlipHorizontal = 0x0001,
		FlipVertical = 0x0002,
		ExternalTriggerEnable = 0x0004,
		Trigger = 0x0008,
	}

	public enum VideoProcAmpProperty
	{
		Brightness = 0,
		Contrast,
		Hue,
		Saturation,
		Sharpness,
		Gamma,
		ColorEnable,
		WhiteBalance,
		BacklightCompensation,
		Gain,
	}

	[Flags]
	public enum VideoProcAmpFlags
	{
		None = 0x0,
		Auto = 0x0001,
		Manual = 0x0002,
	}

	/// <summary>
	/// Event codes read from IMediaEvent.
	/// </summary>
	public enum DsEvCode
	{
		/// <summary>
		/// Compare this with the event code from IMediaEvent.GetEvent or WaitForCompletion.
		/// </summary>
		Complete = 0x01,
	}
}
