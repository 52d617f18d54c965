using System;
using System.Drawing;
using System.Runtime.InteropServices;
using PelriTix.PositionSense.DirectShow;
using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of ITrackerCameraId.
	/// </summary>
	[Guid( "AAE39A01-9009-4c81-8CAB-77688C2EF64E" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface ITrackerCameraId
	{
		/// <summary>
		/// Returns the display name of the camera.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Returns the processing frame size of the camera.
		/// </summary>
		Size FrameSize { get; }

		/// <summary>
		/// Returns the frames per second of the camera.
		/// </summary>
		int FrameRate { get; }

		/// <summary>
		/// The camera orientation in degrees prior to tracking.
		/// </summary>
		int Orientation { get; }

		/// <summary>
		/// The Moniker of this camera id.
		/// </summary>
		string Moniker { get; }
	}
}
