using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of ITracker2, including methods designed for taking still-shots.
	/// </summary>
	[Guid( "61D0460F-8CC0-4a24-8D05-F95907B62336" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface ITracker2
	{
		/// <summary>
		/// Returns the cameras limited by minimum and maximum width. Use 0,0 for no limit.
		/// </summary>
		/// <param name="minWidth">The minimum width of the camera. </param>
		/// <param name="maxWidth">The maximum width to match. Use 0 for no limit.</param>
		/// <returns></returns>
		ITrackerCameraId[] GetSystemCameraIds2( int minWidth, int maxWidth );

		/// <summary>
		/// Starts saving video to the provided filename while tracking.
		/// </summary>
		/// <param name="filename">The video filename.</param>
		/// <param name="compression">The quality. 1.0 is highest quality, 0.0 lowest.</param>
		void StartSave2( string filename, double compression );

		/// <summary>
		/// Begins capture for photo saving from a higher resolution than the camera configuration, so
		/// that low- and high-resolution settings are not in conflict.
		/// </summary>
		/// <param name="hostWindow">The window handle for the host window.</param>
		void CaptureForGrab( IntPtr hostWindow, int rotationAngle );

		/// <summary>
		/// Grabs the current frame and saves to a JPG file.
		/// </summary>
		/// <param name="filename">The filename without an extension.</param>
		void Grab( string filename );
	}
}
