using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	public static class DsHelp
	{
		/// <summary>
		/// Frees the format block and the unknown pointer and zeroes them, so a second call on the
		/// same media type does nothing.
		/// </summary>
		public static void FreeAM_MEDIA_TYPE( AM_MEDIA_TYPE mt )
		{
			if ( mt.pbFormat != IntPtr.Zero )
			{
				Marshal.FreeCoTaskMem( mt.pbFormat );
				mt.pbFormat = IntPtr.Zero;
				mt.cbFormat = 0;
			}
			if ( mt.pUnk != IntPtr.Zero )
			{
				Marshal.Release( mt.pUnk );
				mt.pUnk = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Releases a COM wrapper; a managed object that is not one has nothing to release.
		/// </summary>
		public static void ReleaseComObject( object o )
		{
			if ( Marshal.IsComObject( o ) )
			{
				Marshal.ReleaseComObject( o );
			}
		}
	}
}
