/*
 * Lets a COM client edit the camera configuration string in RomConfigurationForm, using strings
 * loaded from StringsFilename.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelriTix.PositionSense
{
	[Guid("AAE39A17-9009-4c81-8CAB-77688C2EF64E")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class RomConfigurator : IConfigurator
	{
		#region IConfigurator Members
		public string StringsFilename
		{
			get; set;
		}

		public string Configuration
		{
			get;
			set;
		}

		public bool Show(IntPtr ownerWindow)
		{
			return (this.Show(ownerWindow, null));
		}

		public bool Show(IntPtr ownerWindow, string extraTitle)
		{
			bool doneBtnPressed = false;

			using (RomConfigurationForm dlg = new RomConfigurationForm(Strings.Load(this.StringsFilename)))
			{
				dlg.Configuration = this.Configuration;

				if (DialogResult.OK == dlg.ShowDialog(new Win32Window(ownerWindow)))
				{
					// The edited string is copied back only when the dialog closes with OK.
					// Otherwise Configuration keeps its earlier value and Show returns false.
					this.Configuration = dlg.Configuration;
					doneBtnPressed = true;
				}
			}
			return (doneBtnPressed);
		}
		#endregion
	}
}
