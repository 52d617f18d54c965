using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	public struct CAUUIDS
	{
		public uint cElems;
		public IntPtr pElems;
	}

	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	public struct FILTER_INFO
	{
		/// <summary>
		/// The buffer is fixed at 128 UTF-16 characters including the terminator; longer names are
		/// cut short.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
		public string achName;
		[MarshalAs( UnmanagedType.Interface )]
		public IFilterGraph pGraph;
	}
}
