using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of IHtApp.
	/// </summary>
	[Guid( "AAE39A05-9009-4c81-8CAB-77688C2EF64E" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface IHtApp
	{
		/// <summary>
		/// The filename for the localized strings to use.
		/// </summary>
		string StringsFilename { get; set; }
		/// <summary>
		/// The configuration image made by the Configurator.
		/// </summary>
		string Configuration { get; set; }
		/// <summary>
		/// The output filename to store transcribed data in.
		/// </summary>
		string OutputFilename { get; set; }
		/// <summary>
		/// The number of trials to perform per test.
		/// </summary>
		int Trials { get; set; }
		/// <summary>
		/// The sound to play immediately when the test is about to start.
		/// </summary>
		string InitialSound { get; set; }
		/// <summary>
		/// Sounds for each individual test.
		/// </summary>
		string[] TrialSounds { get; }
		/// <summary>
		/// The sound to play when the test is completed.
		/// </summary>
		string FinalSound { get; set; }
		/// <summary>
		/// The sound to play when the test is canceled.
		/// </summary>
		string CanceledSound { get; set; }
		/// <summary>
		/// The sound to play when a particular trial is complete.
		/// </summary>
		string TrialCompleteSound { get; set; }
		/// <summary>
		/// The sound to play when a particular trial is failed.
		/// </summary>
		string TrialFailedSound { get; set; }
		/// <summary>
		/// The number of dots to track.
		/// </summary>
		int DotsToTrack { get; set; }

		/// <summary>
		/// Shows the HT app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the application successfully ran to completion, 
		/// and false if canceled or otherwise not completed.</returns>
		bool Show( IntPtr ownerWindow );

		/// <summary>
		/// Sets the sound filenames for the individual tests.
		/// </summary>
		/// <param name="filenames">The sound filenames, or NULL.</param>
		void SetTrialSounds( ref string[] filenames );
	}
}
