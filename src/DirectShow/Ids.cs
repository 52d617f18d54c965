using System;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// DirectShow's category, media type, format, property set and time format identifiers.
	/// </summary>
	public static class Ids
	{
		public static readonly Guid CLSID_VideoInputDeviceCategory = new Guid( "860BB310-5D01-11d0-BD3B-00A0C911CE86" );
		public static readonly Guid PIN_CATEGORY_CAPTURE = new Guid( "fb6c4281-0353-11d1-905f-0000c0cc16ba" );
		public static readonly Guid PIN_CATEGORY_PREVIEW = new Guid( "fb6c4282-0353-11d1-905f-0000c0cc16ba" );
		public static readonly Guid MEDIATYPE_Video = new Guid( "73646976-0000-0010-8000-00AA00389B71" );
		public static readonly Guid FORMAT_VideoInfo = new Guid( "05589f80-c356-11ce-bf01-00aa0055595a" );
		public static readonly Guid MEDIASUBTYPE_RGB24 = new Guid( "e436eb7d-524f-11ce-9f53-0020af0ba770" );
		public static readonly Guid MEDIASUBTYPE_Avi = new Guid( "e436eb88-524f-11ce-9f53-0020af0ba770" );
		public static readonly Guid AMPROPSETID_Pin = new Guid( "9b00f101-1567-11d1-b3f1-00aa003761c5" );
		public static readonly Guid TIME_FORMAT_FRAME = new Guid( "7b785570-8c82-11cf-bc0c-00aa00ac74f6" );

		public static readonly GuidRef REF_PIN_CATEGORY_PREVIEW = new GuidRef( PIN_CATEGORY_PREVIEW );
		public static readonly GuidRef REF_PIN_CATEGORY_CAPTURE = new GuidRef( PIN_CATEGORY_CAPTURE );
	}

	/// <summary>
	/// A Guid passed by reference to native code, where Empty stands for a null pointer (see
	/// GuidRefMarshaler).
	/// </summary>
	public class GuidRef
	{
		public static readonly GuidRef Empty = new GuidRef( Guid.Empty );

		public readonly Guid Value;

		public GuidRef( Guid value )
		{
			Value = value;
		}
	}
}
