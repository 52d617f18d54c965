using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible implementation for IConfigurator interface.
	/// </summary>
	[Guid( "AAE39A16-9009-4c81-8CAB-77688C2EF64E" )]
	[ComVisible( true )]
	[ClassInterface( ClassInterfaceType.None )]
	public class LineConfigurator : IConfigurator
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
		/// Shows the configuration dialog.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the dialog was validly and fully configured and shown.</returns>
		public bool Show( IntPtr ownerWindow )
		{
			return Show( ownerWindow, null );
		}

		/// <summary>
		/// Shows the configuration dialog.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <param name="extraTitle">Used for displaying whatever message or title
		/// you may want based on the hosting application.</param>
		/// <returns>Returns true if the dialog was validly and fully configured and shown.</returns>
		public bool Show( 
			IntPtr ownerWindow, 
			string extraTitle )
		{
			// Stays false unless the dialog returns OK.
			bool result = false;
			using ( ConfigurationForm form = new ConfigurationForm( 
				TrackerMode.Line,
				Strings.Load( StringsFilename ),
				extraTitle ) )
			{
				// The form starts from the current configuration, so an existing setup can be edited.
				form.Configuration = Configuration;
				if ( DialogResult.OK == form.ShowDialog( new Win32Window( ownerWindow ) ) )
				{
					// Configuration is replaced only on OK; Cancel or closing the window leaves the
					// previous value unchanged.
					Configuration = form.Configuration;
					result = true;
				}
			}
			return result;
		}

	}
}
