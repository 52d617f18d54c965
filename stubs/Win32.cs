// Stand-in for the ole32/oleaut32 functions that Tracker calls (these machines have no COM):
// display-name parsing for the test camera's moniker, and a small property frame that shows the
// camera's settings and writes them back on OK.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace PelriTix.PositionSense.DirectShow
{
	public static partial class Win32
	{
		private const int MK_E_SYNTAX = unchecked( (int)0x800401E4 );

		/// <summary>
		/// Hands back null: the bind context is not used.
		/// </summary>
		public static int CreateBindCtx( int reserved, out IBindCtx ppbc )
		{
			ppbc = null;
			return 0;
		}

		/// <summary>
		/// Knows the test camera's display name only.
		/// </summary>
		public static int MkParseDisplayName( IBindCtx pbc, string szUserName, out int pchEaten, out IMoniker ppmk )
		{
			bool known = szUserName == DeviceMoniker.DisplayName;
			pchEaten = known ? szUserName.Length : 0;
			ppmk = known ? new DeviceMoniker() : null;
			return known ? 0 : MK_E_SYNTAX;
		}

		/// <summary>
		/// Shows a modal dialog with a box for each camera and video setting of the object; OK
		/// writes the values back.
		/// </summary>
		public static int OleCreatePropertyFrame( IntPtr hwndOwner, int x, int y, string lpszCaption, int cObjects, ref object ppUnk, uint cPages, IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved )
		{
			IAMCameraControl camera = ppUnk as IAMCameraControl;
			IAMVideoProcAmp video = ppUnk as IAMVideoProcAmp;
			List<KeyValuePair<NumericUpDown, Action<int>>> boxes = new List<KeyValuePair<NumericUpDown, Action<int>>>();
			using ( Form form = new Form() )
			{
				form.Text = lpszCaption + " Properties";
				form.Name = "PropertyFrame";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ShowInTaskbar = false;
				int top = 12;
				Action<string, int, int, int, Action<int>> add = ( name, min, max, value, set ) =>
				{
					form.Controls.Add( new Label { Text = name, Location = new Point( 12, top + 3 ), AutoSize = true } );
					NumericUpDown box = new NumericUpDown { Name = name, Minimum = min, Maximum = max, Value = value, Location = new Point( 150, top ), Width = 80 };
					form.Controls.Add( box );
					boxes.Add( new KeyValuePair<NumericUpDown, Action<int>>( box, set ) );
					top += 28;
				};
				for ( CameraControlProperty p = CameraControlProperty.Pan; camera != null && p < CameraControlProperty.MAX; p++ )
				{
					int min, max, step, def, value;
					CameraControlFlags flags;
					CameraControlProperty property = p;
					if ( camera.GetRange( p, out min, out max, out step, out def, out flags ) == 0 && camera.Get( p, out value, out flags ) == 0 )
						add( p.ToString(), min, max, value, v => camera.Set( property, v, CameraControlFlags.Manual ) );
				}
				for ( VideoProcAmpProperty p = VideoProcAmpProperty.Brightness; video != null && p <= VideoProcAmpProperty.Gain; p++ )
				{
					int min, max, step, def, value;
					VideoProcAmpFlags flags;
					VideoProcAmpProperty property = p;
					if ( video.GetRange( p, out min, out max, out step, out def, out flags ) == 0 && video.Get( p, out value, out flags ) == 0 )
						add( p.ToString(), min, max, value, v => video.Set( property, v, VideoProcAmpFlags.Manual ) );
				}
				Button ok = new Button { Text = "OK", Name = "okButton", DialogResult = DialogResult.OK, Location = new Point( 74, top + 8 ) };
				Button cancel = new Button { Text = "Cancel", Name = "cancelButton", DialogResult = DialogResult.Cancel, Location = new Point( 155, top + 8 ) };
				form.Controls.Add( ok );
				form.Controls.Add( cancel );
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.ClientSize = new Size( 244, top + 44 );
				Control owner = Control.FromHandle( hwndOwner );
				if ( form.ShowDialog( owner == null ? null : owner.FindForm() ) == DialogResult.OK )
				{
					foreach ( KeyValuePair<NumericUpDown, Action<int>> box in boxes )
						box.Value( (int)box.Key.Value );
				}
			}
			return 0;
		}
	}
}
