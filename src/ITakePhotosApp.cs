using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of ITakePhotosApp.
	/// </summary>
	[Guid( "6FA79F37-EA86-48e7-8218-70CB196F7AE1" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface ITakePhotosApp
	{
		/// <summary>
		/// The filename for the localized strings to use.
		/// </summary>
		string StringsFilename { get; set; }
		/// <summary>
		/// The folder in which the photos are stored.
		/// </summary>
		string OutputFolderName { get; set; }
		/// <summary>
		/// The number of photos to take.
		/// </summary>
		int PhotosToTake { get; set; }

		/// <summary>
		/// Shows the take photos app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		bool Show( IntPtr ownerWindow );
	}
}
