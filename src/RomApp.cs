using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of IRomApp.
	/// </summary>
	[Guid("AAE39A07-9009-4c81-8CAB-77688C2EF64E")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IRomApp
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
		/// Shows the RoM app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the application successfully ran to completion, 
		/// and false if canceled or otherwise not completed.</returns>
		bool Show( IntPtr ownerWindow );

		/// <summary>
		/// Sets the sound filenames for the individual tests.
		/// </summary>
		/// <param name="filenames">The 9 sound filenames, or NULL.</param>
		void SetTrialSounds( ref string[] filenames );
	}

	/// <summary>
	/// COM-visible implementation of IRomApp interface.
	/// </summary>
	[Guid("AAE39A15-9009-4c81-8CAB-77688C2EF64E")]
	[ComVisible(true)]
	[ClassInterface( ClassInterfaceType.None )]
	public class RomApp : IRomApp
	{
		/// <summary>
		/// The filename for the localized strings to use.
		/// </summary>
		public string StringsFilename { get; set; }
		/// <summary>
		/// The configuration image made by the Configurator.
		/// </summary>
		public string Configuration { get; set; }
		/// <summary>
		/// The output filename to store transcribed data in.
		/// </summary>
		public string OutputFilename { get; set; }
		/// <summary>
		/// The number of trials to perform per test.
		/// </summary>
		public int Trials { get; set; }
		/// <summary>
		/// The sound to play immediately when the test is about to start.
		/// </summary>
		public string InitialSound { get; set; }
		/// <summary>
		/// Sounds for each individual test.
		/// </summary>
		public string[] TrialSounds { get; private set; }

		/// <summary>
		/// Sets the sound filenames for the individual tests.
		/// </summary>
		/// <param name="filenames">The 9 sound filenames, or NULL.</param>
		public void SetTrialSounds( ref string[] filenames )
		{
			// A null argument resets to nine empty slots rather than storing null, so TrialSounds
			// is never null once the constructor has run.
			if ( filenames == null )
			{
				// Nine slots, one per RomSoundIndexes member; every element starts as null.
				this.TrialSounds = new string[ 9 ];
			}
			else
			{
				// Exactly nine are required, so indexing by any RomSoundIndexes value stays in
				// range; a wrong length throws and leaves the previous sounds in place.
				if ( filenames.Length != 9 )
				{
					throw new ArgumentException( "TrialSounds must contain nine elements." );
				}
				// The array is cloned, so later changes to the caller's array do not alter the
				// stored sounds.
				this.TrialSounds = (string[])filenames.Clone();
			}
		}

		/// <summary>
		/// The sound to play when the test is completed.
		/// </summary>
		public string FinalSound { get; set; }
		/// <summary>
		/// The sound to play when the test is canceled.
		/// </summary>
		public string CanceledSound { get; set; }
		/// <summary>
		/// The sound to play when a particular trial is complete.
		/// </summary>
		public string TrialCompleteSound { get; set; }
		/// <summary>
		/// The sound to play when a particular trial is failed.
		/// </summary>
		public string TrialFailedSound { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public RomApp()
		{
			// The method takes its argument by ref, so null has to go through a local; this gives
			// nine null entries.
			string[] names = null;
			SetTrialSounds( ref names );
		}

		/// <summary>
		/// Shows the RoM app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the application successfully ran to completion, and false if canceled
		/// or otherwise not completed.</returns>
		public bool Show( IntPtr ownerWindow )
		{
			// The strings file is loaded on every call, so a changed StringsFilename takes effect
			// on the next Show.
			using ( RomForm form = new RomForm(
				Strings.Load( StringsFilename ) ) )
			{
				form.App = this;
				// Only OK counts as success; Cancel, closing the window or any other result returns
				// false.
				return System.Windows.Forms.DialogResult.OK == 
					form.ShowDialog( new Win32Window( ownerWindow ) );
			}
		}
	}

	/// <summary>
	/// Index constants for the sounds array to be set in IRomApp.SetTrialSounds.
	/// </summary>
	[ComVisible( true )]
	public enum RomSoundIndexes
	{
		/// <summary>
		/// Declaration order fixes the array positions: rear is 0 to 2, side is 3 to 5 and top is 6
		/// to 8. Reordering changes which file plays for each test.
		/// </summary>
		RearInit,
		Rear1,
		Rear2,
		SideInit,
		Side1,
		Side2,
		TopInit,
		Top1,
		Top2,
	}
}
