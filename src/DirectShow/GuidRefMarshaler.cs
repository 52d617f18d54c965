using System;

using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	internal class GuidRefMarshaler : ICustomMarshaler
	{
		private GCHandle _gch;

		public GuidRefMarshaler(string cookie)
		{

		}

		#region ICustomMarshaler Members

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			// An empty Guid is passed as a null pointer, so the native side sees an omitted
			// optional argument.
			if (Guid.Empty == ((GuidRef)managedObj).Value)
			{
				return (IntPtr.Zero);
			}

			// Pinning keeps the boxed Guid from moving while native code holds its address; the
			// handle is freed in CleanUpNativeData once the call returns.
			this._gch = GCHandle.Alloc(((GuidRef)managedObj).Value, GCHandleType.Pinned);

			return (this._gch.AddrOfPinnedObject());
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			throw new NotSupportedException();
		}


		public int GetNativeDataSize()
		{
			return (Marshal.SizeOf(typeof(Guid)));
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if (this._gch.IsAllocated)
			{
				this._gch.Free();
			}
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return (new GuidRefMarshaler(cookie));
		}

		#endregion
	}
}
