using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// The overlays that the tracker can draw on the preview.
	/// </summary>
	[ComVisible( true )]
	[Flags]
	public enum OverlayFlags
	{
		/// <summary>
		/// Bit flags, so several overlays can be combined with bitwise OR.
		/// </summary>
		ShowCenters = 0x01,
		ShowProfileGood = 0x02,
		ShowProfileBad = 0x04,
		ShowSecretLife = 0x08,
		ShowProfilingTargets = 0x10,
		ShowLatency = 0x20,
	}
}
