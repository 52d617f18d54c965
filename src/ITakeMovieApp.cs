using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of ITakeMovieApp.
	/// </summary>
	[Guid( "9DA851EC-3F53-49d1-9372-C2FDD267B601" )]
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsDual )]
	public interface ITakeMovieApp
	{
		/// <summary>
		/// The filename for the localized strings to use.
		/// </summary>
		string StringsFilename { get; set; }
		/// <summary>
		/// The output filename of the movie.
		/// </summary>
		string OutputFilename { get; set; }

		/// <summary>
		/// Shows the take movie app.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		bool Show( IntPtr ownerWindow );
	}
}
