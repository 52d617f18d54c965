using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// Win32 types; the functions are declared in the other part of this class.
	/// </summary>
	public static partial class Win32
	{
		/// <summary>
		/// A class, so an unset position is null.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public class RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[Flags]
		public enum WS
		{
			CLIPCHILDREN = 0x02000000,
			CHILD = 0x40000000,
		}
	}
}
