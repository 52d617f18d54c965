/*
 * Marshals an array of AM_MEDIA_TYPE through a native call that fills a caller-allocated array of
 * pointers. MarshalManagedToNative must run first: it stores the managed array in _obj, which
 * GetNativeDataSize and MarshalNativeToManaged read, and returns a zeroed buffer of pointer slots.
 * On return, each non-null slot is copied into the same managed array, and CleanUpNativeData frees
 * the slot buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	internal class AM_MEDIA_TYPE_ArrayMarshaler : ICustomMarshaler
	{
		private object _obj;

		public AM_MEDIA_TYPE_ArrayMarshaler(string cookie)
		{
		}


		#region ICustomMarshaler Members


		public IntPtr MarshalManagedToNative(object managedObj)
		{
			this._obj = managedObj;

			// The +3 and the division by 4 round the slot area up to whole Int32 writes. For
			// example, 3 slots on 64-bit give 24+3=27 bytes, so 6 writes zero 24 bytes.
			int size = this.GetNativeDataSize() + 3;
			IntPtr p = Marshal.AllocCoTaskMem(size);

			for (int x = 0; x < size / 4; x++)
			{
				Marshal.WriteInt32(p, x * 4, 0);
			}
			return p;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			AM_MEDIA_TYPE[] amt = this._obj as AM_MEDIA_TYPE[];

			for (int x = 0; x < amt.Length; x++)
			{
				IntPtr pMediaType = Marshal.ReadIntPtr(pNativeData, x * IntPtr.Size);

				if (pMediaType != IntPtr.Zero)
				{
					amt[x] = (AM_MEDIA_TYPE)Marshal.PtrToStructure(pMediaType, typeof(AM_MEDIA_TYPE));
					// The callee allocated the structure; its copy keeps the format block, which
					// FreeAM_MEDIA_TYPE frees later.
					Marshal.FreeCoTaskMem(pMediaType);
				}
				else
				{
					amt[x] = null;
				}
			}
			return amt;
		}

		public int GetNativeDataSize()
		{
			return (this._obj as AM_MEDIA_TYPE[]).Length * IntPtr.Size;
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			if (pNativeData != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(pNativeData);
			}
		}

		public void CleanUpManagedData(object managedObj)
		{
			this._obj = null;
		}

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return new AM_MEDIA_TYPE_ArrayMarshaler(cookie);
		}

		#endregion
	}
}
