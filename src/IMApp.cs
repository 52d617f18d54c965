using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of IMApp.
	/// </summary>
	[Guid( "AAE39A06-9009-4c81-8CAB-77688C2EF64E" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface IMApp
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
		/// The video filename.
		/// </summary>
		string VideoFilename { get; set; }
		/// <summary>
		/// The video width.
		/// </summary>
		int VideoWidth { get; set; }
		/// <summary>
		/// The video quality.
		/// </summary>
		double VideoQuality { get; set; }

		/// <summary>
		/// Shows the M app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the application successfully ran to completion, 
		/// and false if canceled or otherwise not completed.</returns>
		bool Show( IntPtr ownerWindow );
	}
}
