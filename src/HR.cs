using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
	internal static class HR
	{
		/// <summary>
		/// Tests whether a HRESULT is successful.
		/// </summary>
		/// <remarks>
		/// Succeeded is a macro in the Win32 API.  It's not defined in .NET because
		/// it doesn't quite make sense in the language.
		/// </remarks>
		public static bool Succeeded(int hr)
		{
			// Any HRESULT with the sign bit clear counts as success, so S_FALSE (1) passes too.
			return (hr >= 0);
		}

		/// <summary>
		/// Tests whether a HRESULT is a failure..
		/// </summary>
		/// <remarks>
		/// Failed is a macro in the Win32 API.  It's not defined in .NET because
		/// it doesn't quite make sense in the language.
		/// </remarks>
		public static bool Failed(int hr)
		{
			return (hr < 0);
		}

		/// <summary>
		/// Checks a HRESULT to see if it is failure.  If it is
		/// failure, it is translated into a .NET Runtime Exception
		/// and thrown.
		/// </summary>
		public static int Check(int hr, string action)
		{
			// Failures become exceptions; success codes, including positive ones, are returned for
			// the caller to inspect.
			if (Failed(hr)) Marshal.ThrowExceptionForHR(hr);
			return hr;
		}
	}
}
