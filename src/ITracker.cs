using System;
using System.Runtime.InteropServices;
using System.Drawing;
using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// The states that the tracker can be in.
	/// </summary>
	[ComVisible( true )]
	public enum TrackerState
	{
		/// <summary>
		/// No video.
		/// </summary>
		Closed,
		/// <summary>
		/// Paused. Seeking in file.
		/// </summary>
		Paused,
		/// <summary>
		/// Tracking using a camera or a file.
		/// </summary>
		Running,
	}

	/// <summary>
	/// COM-visible interface declaration of ITracker.
	/// </summary>
	[Guid( "AAE39A03-9009-4c81-8CAB-77688C2EF64E" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface ITracker
	{
		/// <summary>
		/// Raised when new detections are available.
		/// </summary>
		event EventHandler FrameComplete;
		/// <summary>
		/// Raised when the running completes, either by cancel or stop.
		/// </summary>
		event EventHandler RunComplete;
		/// <summary>
		/// Raised when there is a mouse click.
		/// </summary>
		event MouseClickHandler MouseClick;

		/// <summary>
		/// What are we detecting (Dots or Line)
		/// </summary>
		TrackerMode DetectionMode { get; set; }

		/// <summary>
		/// The configuration for the camera.
		/// </summary>
		ITrackerCameraId CameraId { get; set; }
		/// <summary>
		/// The minimum diameter to allow for dot detections.
		/// </summary>
		double MinDotDiameter { get; set; }
		/// <summary>
		/// The maximum diameter to allow for dot detections.
		/// </summary>
		double MaxDotDiameter { get; set; }
		/// <summary>
		/// The colors to detect in the Hue spectrum.
		/// </summary>
		short[] Colors { get; set; }
		/// <summary>
		/// Show overlays?
		/// </summary>
		OverlayFlags Overlays { get; set; }
		/// <summary>
		/// Determines if the camera is running.
		/// </summary>
		bool IsRunning { get; }
		/// <summary>
		/// The host position in the window.
		/// </summary>
		RECT HostPosition { get; set; }

		/// <summary>
		/// Begins capture.
		/// </summary>
		/// <param name="hostWindow">The window handle for the host window.</param>
		void Capture( IntPtr hostWindow );
		/// <summary>
		/// Closes the camera capture.
		/// </summary>
		void Close();
		/// <summary>
		/// Paints the captured image to the window.
		/// </summary>
		/// <param name="hwnd">The host window.</param>
		/// <param name="hdc">The device context to paint to.</param>
		void Repaint( IntPtr hwnd, IntPtr hdc );

		/// <summary>
		/// Starts saving video to the provided filename while tracking.
		/// </summary>
		/// <param name="filename">The video filename.</param>
		void StartSave( string filename );

		/// <summary>
		/// Determines if the tracker is in preview, application, or closed mode.
		/// </summary>
		TrackerState State { get; }

		/// <summary>
		/// Opens a file and plays through, notifying the FrameComplete event
		/// until the end of the file is reached or a position is hit. Only valid in Paused state.
		/// </summary>
		/// <param name="filename">The file to open and play.</param>
		/// <param name="hostWindow">The owner window to render to.</param>
		void PreviewFile(
			string filename,
			IntPtr hostWindow,
			out long minPos,
			out long maxPos );

		/// <summary>
		/// Runs the file until a certain position. Only valid when called from Paused state.
		/// </summary>
		/// <param name="toPosition">1-based position in file or -1 for don't care.</param>
		void RunFile( long toPosition );

		/// <summary>
		/// Pauses the file on the next frame.
		/// </summary>
		void PauseFile();

		/// <summary>
		/// Seeks to a new position.
		/// </summary>
		/// <param name="position">The 1-based position.</param>
		void SeekFile(long position);

		/// <summary>
		/// Long the current position in a file during opening or playing.
		/// </summary>
		long Position { get; }

		/// <summary>
		/// Transcribes the input file and the input movie into the output file.
		/// </summary>
		/// <param name="inputFilename">The input file.</param>
		/// <param name="videoFilename">The input movie file, from the camera.</param>
		/// <param name="outputFilename">The output file.</param>
		/// <param name="videoWidth">The video width.</param>
		/// <param name="firstFrame">The first frame desired.</param>
		/// <param name="lastFrame">The last frame desired.</param>
		/// <param name="videoQuality">An indication of the MPEG2 quality. 1.0 will generate huge
		/// MPEG2 files, as much as 150MB per minute of video, but will be of the maximum possible quality.
		/// 0.0 will generate small MPEG2 files of the worst possible quality. It is recommended that you
		/// use a value near 0.7 for typical purposes.</param>
		void TranscribeFile( 
			string inputFilename,
			string videoFilename, 
			string outputFilename,
			int videoWidth,
			long firstFrame, 
			long lastFrame, 
			double videoQuality );

		/// <summary>
		/// Initializes the system cameras.
		/// </summary>
		/// <returns>An array of displayable objects.</returns>
		ITrackerCameraId[] GetSystemCameraIds();

		/// <summary>
		/// Shows the camera properties dialog.
		/// </summary>
		/// <param name="ownerWindow">The owner window of the dialog.</param>
		void ShowCameraProperties( IntPtr ownerWindow );

		/// <summary>
		/// Profiles the colors of a region around the point provided, or resets
		/// if the values are negative.
		/// </summary>
		/// <param name="x">The X coordinate of the desired profile center.</param>
		/// <param name="y">The Y coordinate of the desired profile center.</param>
		/// <returns>Returns true if profile was modified or the profiling state was updated.</returns>
		bool ProfileFromPoint(int x, int y);

		/// <summary>
		/// Stops profiling.
		/// </summary>
		void StopProfiling();

		/// <summary>
		/// Sets the targets into which the profiling should focus.
		/// </summary>
		/// <param name="points">The points that the profiler should center around.</param>
		void SetTargets( Point[] points );

		/// <summary>
		/// Clears the profile information.
		/// </summary>
		void ClearProfile();

		/// <summary>
		/// Gets the frame number.
		/// </summary>
		long ReportFrameNumber { get; }

		/// <summary>
		/// Gets the average latency in microseconds.
		/// </summary>
		int ReportAverageLatency { get; }

		/// <summary>
		/// Gets the average FPS.
		/// </summary>
		int ReportAverageFps { get; }

		/// <summary>
		/// Gets the detected center points.
		/// </summary>
		Point[] ReportDetections { get; }

		/// <summary>
		/// Determines if the profile changed since the last time this property was read,
		/// including if the current profile state has been completed.
		/// </summary>
		bool ReportProfileChanged { get; }

		/// <summary>
		/// Determines if the tracker is fully configured.
		/// </summary>
		bool IsFullyConfigured { get; }

		/// <summary>
		/// Saves the configuration into a string configuration.
		/// </summary>
		/// <returns>The configuration string.</returns>
		string SaveConfiguration();

		/// <summary>
		/// Loads from the provided configuration string.
		/// </summary>
		/// <param name="configuration">The configuration string.</param>
		/// <exception cref="System.ArgumentException">If the configuration is invalid.</exception>
		/// <returns>Returns true if fully configured.</returns>
		bool LoadConfiguration( string configuration );
	}

	/// <summary>
	/// A delegate for MouseClick.
	/// </summary>
	/// <param name="x">X coord.</param>
	/// <param name="y">Y coord.</param>
	public delegate void MouseClickHandler( 
		int x,
		int y );


}
