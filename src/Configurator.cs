using System;
using System.Windows.Forms;

namespace PelriTix.PositionSense
{
	/// <summary>
	/// COM-visible interface declaration of IConfigurator.
	/// </summary>
	[System.Runtime.InteropServices.Guid( "AAE39A02-9009-4c81-8CAB-77688C2EF64E" )]
	[System.Runtime.InteropServices.ComVisible( true )]
	[System.Runtime.InteropServices.InterfaceType( System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual )]
	public interface IConfigurator
	{
		/// <summary>
		/// The filename for the localized strings to use.
		/// </summary>
		string StringsFilename { get; set; }

		/// <summary>
		/// The configuration information for the tracker.
		/// </summary>
		string Configuration { get; set; }

		/// <summary>
		/// Shows the configuration dialog.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <returns>Returns true if the dialog was validly and fully configured and shown.</returns>
		bool Show( IntPtr ownerWindow );

		/// <summary>
		/// Shows the configuration dialog.
		/// </summary>
		/// <param name="ownerWindow">The window to own the dialog, or NULL.</param>
		/// <param name="extraTitle">Used for displaying whatever message or title
		/// you may want based on the hosting application.</param>
		/// <returns>Returns true if the dialog was validly and fully configured and shown.</returns>
		bool Show( IntPtr ownerWindow, string extraTitle );
	}

	/// <summary>
	/// COM-visible implementation of IConfigurator for dot tracking; LineConfigurator is its
	/// headband counterpart.
	/// </summary>
	[System.Runtime.InteropServices.Guid( "AAE39A12-9009-4c81-8CAB-77688C2EF64E" )]
	[System.Runtime.InteropServices.ComVisible( true )]
	[System.Runtime.InteropServices.ClassInterface( System.Runtime.InteropServices.ClassInterfaceType.None )]
	public class Configurator : IConfigurator
	{
		public string StringsFilename { get; set; }
		public string Configuration { get; set; }

		public bool Show( IntPtr ownerWindow )
		{
			return Show( ownerWindow, null );
		}

		/// <summary>
		/// Configuration is replaced only when the dialog returns OK.
		/// </summary>
		public bool Show( IntPtr ownerWindow, string extraTitle )
		{
			using ( ConfigurationForm form = new ConfigurationForm(
				TrackerMode.Dots,
				Strings.Load( StringsFilename ),
				extraTitle ) )
			{
				form.Configuration = Configuration;
				if ( DialogResult.OK != form.ShowDialog( new Win32Window( ownerWindow ) ) )
				{
					return false;
				}
				Configuration = form.Configuration;
				return true;
			}
		}
	}

	/// <summary>
	/// The modes that the tracker can operate under.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( true )]
	public enum TrackerMode
	{
		/// <summary>
		/// Tracking using dots.
		/// </summary>
		Dots,
		/// <summary>
		/// Tracking using lines.
		/// </summary>
		Line,
	}
}
