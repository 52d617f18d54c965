// Stand-in for a camera (a device these machines lack) and for DirectShow's system device
// enumerator: one video input device, "Test Camera", whose capture filter draws a moving scene
// in code from the frame number, or plays the image files of the folder that the environment
// variable POSITIONSENSE_CAMERA names, looping, in name order.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// Lists the test camera in the video input device category.
	/// </summary>
	internal class SystemDeviceEnum : ICreateDevEnum
	{
		public int CreateClassEnumerator( Guid clsidDeviceClass, out IEnumMoniker ppEnumMoniker, CDEF dwFlags )
		{
			ppEnumMoniker = null;
			if ( clsidDeviceClass != Ids.CLSID_VideoInputDeviceCategory )
				return 1;
			ppEnumMoniker = new DeviceEnumerator();
			return 0;
		}

		private class DeviceEnumerator : IEnumMoniker
		{
			private bool _done;

			public int Next( int celt, IMoniker[] rgelt, IntPtr pceltFetched )
			{
				int fetched = 0;
				if ( !_done && celt > 0 )
				{
					rgelt[ fetched++ ] = new DeviceMoniker();
					_done = true;
				}
				if ( pceltFetched != IntPtr.Zero )
					Marshal.WriteInt32( pceltFetched, fetched );
				return fetched == celt ? 0 : 1;
			}

			public int Skip( int celt ) { _done |= celt > 0; return 0; }
			public void Reset() { _done = false; }
			public void Clone( out IEnumMoniker ppenum ) { ppenum = new DeviceEnumerator { _done = _done }; }
		}
	}

	/// <summary>
	/// The test camera's moniker: binds to its capture filter and to its property bag.
	/// </summary>
	internal class DeviceMoniker : IMoniker
	{
		public const string DisplayName = @"@device:pnp:\\?\stub#test-camera#0#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";

		/// <summary>
		/// The requested interface id is ignored, and any riidResult yields a new CaptureFilter. A
		/// real device moniker returns an object only for an interface it supports and otherwise
		/// fails with E_NOINTERFACE.
		/// </summary>
		public void BindToObject( IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult )
		{
			ppvResult = new CaptureFilter();
		}

		/// <summary>
		/// riid is ignored here too: every request gets a new PropertyBag, unlike a real device
		/// moniker, which fails for a storage interface it doesn't support.
		/// </summary>
		public void BindToStorage( IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj )
		{
			ppvObj = new PropertyBag();
		}

		public void GetDisplayName( IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName )
		{
			ppszDisplayName = DisplayName;
		}

		/// <summary>
		/// From here on every moniker call throws NotImplementedException in this stub. A real
		/// device moniker answers them with HRESULTs.
		/// </summary>
		public void GetClassID( out Guid pClassID ) { throw new NotImplementedException(); }
		public int IsDirty() { throw new NotImplementedException(); }
		public void Load( IStream pStm ) { throw new NotImplementedException(); }
		public void Save( IStream pStm, bool fClearDirty ) { throw new NotImplementedException(); }
		public void GetSizeMax( out long pcbSize ) { throw new NotImplementedException(); }
		public void Reduce( IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced ) { throw new NotImplementedException(); }
		public void ComposeWith( IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite ) { throw new NotImplementedException(); }
		public void Enum( bool fForward, out IEnumMoniker ppenumMoniker ) { throw new NotImplementedException(); }
		public int IsEqual( IMoniker pmkOtherMoniker ) { throw new NotImplementedException(); }
		public void Hash( out int pdwHash ) { throw new NotImplementedException(); }
		public int IsRunning( IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning ) { throw new NotImplementedException(); }
		public void GetTimeOfLastChange( IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime ) { throw new NotImplementedException(); }
		public void Inverse( out IMoniker ppmk ) { throw new NotImplementedException(); }
		public void CommonPrefixWith( IMoniker pmkOther, out IMoniker ppmkPrefix ) { throw new NotImplementedException(); }
		public void RelativePathTo( IMoniker pmkOther, out IMoniker ppmkRelPath ) { throw new NotImplementedException(); }
		public void ParseDisplayName( IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut ) { throw new NotImplementedException(); }
		public int IsSystemMoniker( out int pdwMksys ) { throw new NotImplementedException(); }

		/// <summary>
		/// Answers FriendlyName only; a real device has no Description.
		/// </summary>
		private class PropertyBag : IPropertyBag
		{
			public int Read( string pszPropName, out object pVar, IntPtr pErrorLog )
			{
				pVar = pszPropName == "FriendlyName" ? "Test Camera" : null;
				return pVar != null ? 0 : unchecked( (int)0x80070002 );
			}
		}
	}

	/// <summary>
	/// The test camera's capture filter: preview and capture pins with RGB24 formats, camera and
	/// video settings kept for the device, and one property page.
	/// </summary>
	internal class CaptureFilter : SourceFilter, IAMCameraControl, IAMVideoProcAmp, ISpecifyPropertyPages
	{
		private const int E_INVALIDARG = unchecked( (int)0x80070057 );
		private const int E_PROP_ID_UNSUPPORTED = unchecked( (int)0x80070490 );
		private const int VFW_E_INVALIDMEDIATYPE = unchecked( (int)0x80040200 );
		private const long Interval = 333333;

		public static readonly Guid PropertyPageId = new Guid( "5c1f3b2e-6a4d-4f0e-9b8a-2d7c1e3f4a50" );
		public static readonly Size[] Sizes = { new Size( 320, 240 ), new Size( 640, 480 ), new Size( 800, 600 ) };

		/// <summary>
		/// The device's settings: minimum, maximum, step, default, value, flags.
		/// </summary>
		private static readonly Dictionary<CameraControlProperty, int[]> CameraSettings = new Dictionary<CameraControlProperty, int[]>
		{
			{ CameraControlProperty.Zoom, new[] { 100, 400, 10, 100, 100, 2 } },
			{ CameraControlProperty.Exposure, new[] { -11, -1, 1, -6, -6, 2 } },
			{ CameraControlProperty.Focus, new[] { 0, 255, 5, 128, 128, 1 } },
		};
		private static readonly Dictionary<VideoProcAmpProperty, int[]> VideoSettings = new Dictionary<VideoProcAmpProperty, int[]>
		{
			{ VideoProcAmpProperty.Brightness, new[] { 0, 255, 1, 128, 128, 2 } },
			{ VideoProcAmpProperty.Contrast, new[] { 0, 255, 1, 128, 128, 2 } },
			{ VideoProcAmpProperty.Saturation, new[] { 0, 255, 1, 128, 128, 2 } },
			{ VideoProcAmpProperty.Gain, new[] { 0, 255, 1, 0, 0, 2 } },
		};

		private readonly string[] _files;

		public Size FrameSize = new Size( 640, 480 );

		public CaptureFilter()
		{
			Pins.Add( new CapturePin( this, Ids.PIN_CATEGORY_CAPTURE ) );
			Pins.Add( new CapturePin( this, Ids.PIN_CATEGORY_PREVIEW ) );
			string folder = Environment.GetEnvironmentVariable( "POSITIONSENSE_CAMERA" );
			if ( !string.IsNullOrEmpty( folder ) )
			{
				string[] kinds = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
				_files = Directory.GetFiles( folder )
					.Where( f => kinds.Contains( Path.GetExtension( f ).ToLowerInvariant() ) )
					.OrderBy( f => Path.GetFileName( f ), StringComparer.Ordinal )
					.ToArray();
			}
		}

		public override long FrameCount
		{
			get { return 0; }
		}

		public override long TimePerFrame
		{
			get { return Interval; }
		}

		public override Frame Read( long number )
		{
			if ( _files == null || _files.Length == 0 )
			{
				Frame frame = new Frame( number, FrameSize.Width, FrameSize.Height, Interval );
				TestScene.Draw( frame, (double)number * Interval / TimeSpan.TicksPerSecond );
				return frame;
			}
			using ( Image file = Image.FromFile( _files[ ( number - 1 ) % _files.Length ] ) )
				return Frame.FromImage( file, number, FrameSize.Width, FrameSize.Height, Interval );
		}

		internal static AM_MEDIA_TYPE MediaType( Size size )
		{
			int stride = ( size.Width * 3 + 3 ) & ~3;
			VIDEOINFOHEADER vih = new VIDEOINFOHEADER();
			vih.AvgTimePerFrame = Interval;
			vih.bmiHeader.biSize = 40;
			vih.bmiHeader.biWidth = size.Width;
			vih.bmiHeader.biHeight = size.Height;
			vih.bmiHeader.biPlanes = 1;
			vih.bmiHeader.biBitCount = 24;
			vih.bmiHeader.biSizeImage = stride * size.Height;
			AM_MEDIA_TYPE mt = new AM_MEDIA_TYPE();
			mt.majortype = Ids.MEDIATYPE_Video;
			mt.subtype = Ids.MEDIASUBTYPE_RGB24;
			mt.bFixedSizeSamples = true;
			mt.lSampleSize = vih.bmiHeader.biSizeImage;
			mt.formattype = Ids.FORMAT_VideoInfo;
			mt.cbFormat = Marshal.SizeOf( typeof( VIDEOINFOHEADER ) );
			mt.pbFormat = Marshal.AllocCoTaskMem( mt.cbFormat );
			Marshal.StructureToPtr( vih, mt.pbFormat, false );
			return mt;
		}

		#region Settings

		private static int _GetRange<T>( Dictionary<T, int[]> settings, T property, out int min, out int max, out int step, out int def, out int caps )
		{
			int[] s;
			bool known = settings.TryGetValue( property, out s );
			min = known ? s[ 0 ] : 0;
			max = known ? s[ 1 ] : 0;
			step = known ? s[ 2 ] : 0;
			def = known ? s[ 3 ] : 0;
			caps = known ? 3 : 0;
			return known ? 0 : E_PROP_ID_UNSUPPORTED;
		}

		private static int _Set<T>( Dictionary<T, int[]> settings, T property, int value, int flags )
		{
			int[] s;
			if ( !settings.TryGetValue( property, out s ) )
				return E_PROP_ID_UNSUPPORTED;
			if ( value < s[ 0 ] || value > s[ 1 ] )
				return E_INVALIDARG;
			lock ( settings )
			{
				s[ 4 ] = value;
				s[ 5 ] = flags;
			}
			return 0;
		}

		private static int _Get<T>( Dictionary<T, int[]> settings, T property, out int value, out int flags )
		{
			int[] s;
			bool known = settings.TryGetValue( property, out s );
			value = known ? s[ 4 ] : 0;
			flags = known ? s[ 5 ] : 0;
			return known ? 0 : E_PROP_ID_UNSUPPORTED;
		}

		public int GetRange( CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags )
		{
			int caps;
			int hr = _GetRange( CameraSettings, Property, out pMin, out pMax, out pSteppingDelta, out pDefault, out caps );
			pCapsFlags = (CameraControlFlags)caps;
			return hr;
		}

		public int Set( CameraControlProperty Property, int lValue, CameraControlFlags Flags )
		{
			return _Set( CameraSettings, Property, lValue, (int)Flags );
		}

		public int Get( CameraControlProperty Property, out int lValue, out CameraControlFlags Flags )
		{
			int flags;
			int hr = _Get( CameraSettings, Property, out lValue, out flags );
			Flags = (CameraControlFlags)flags;
			return hr;
		}

		public int GetRange( VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags )
		{
			int caps;
			int hr = _GetRange( VideoSettings, Property, out pMin, out pMax, out pSteppingDelta, out pDefault, out caps );
			pCapsFlags = (VideoProcAmpFlags)caps;
			return hr;
		}

		public int Set( VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags )
		{
			return _Set( VideoSettings, Property, lValue, (int)Flags );
		}

		public int Get( VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags )
		{
			int flags;
			int hr = _Get( VideoSettings, Property, out lValue, out flags );
			Flags = (VideoProcAmpFlags)flags;
			return hr;
		}

		public int GetPages( out CAUUIDS pPages )
		{
			pPages.cElems = 1;
			pPages.pElems = Marshal.AllocCoTaskMem( 16 );
			Marshal.StructureToPtr( PropertyPageId, pPages.pElems, false );
			return 0;
		}

		#endregion

		/// <summary>
		/// Both pins offer the filter's formats; setting one sets the filter's frame size. A format
		/// whose image size is not that of its RGB24 rows is refused, as a device refuses it.
		/// </summary>
		private class CapturePin : StubPin, IAMStreamConfig
		{
			private readonly CaptureFilter _filter;

			public CapturePin( CaptureFilter filter, Guid category )
				: base( PIN_DIRECTION.OUTPUT, category )
			{
				_filter = filter;
			}

			public int SetFormat( AM_MEDIA_TYPE pmt )
			{
				VIDEOINFOHEADER vih = new VIDEOINFOHEADER();
				Marshal.PtrToStructure( pmt.pbFormat, vih );
				Size size = new Size( vih.bmiHeader.biWidth, Math.Abs( vih.bmiHeader.biHeight ) );
				if ( pmt.subtype != Ids.MEDIASUBTYPE_RGB24 || !Sizes.Contains( size )
					|| vih.bmiHeader.biSizeImage != ( ( size.Width * 3 + 3 ) & ~3 ) * size.Height )
					return VFW_E_INVALIDMEDIATYPE;
				_filter.FrameSize = size;
				return 0;
			}

			public int GetFormat( out AM_MEDIA_TYPE pmt )
			{
				pmt = MediaType( _filter.FrameSize );
				return 0;
			}

			public int GetNumberOfCapabilities( out int piCount, out int piSize )
			{
				piCount = Sizes.Length;
				piSize = Marshal.SizeOf( typeof( VIDEO_STREAM_CONFIG_CAPS ) );
				return 0;
			}

			public int GetStreamCaps( int iIndex, out AM_MEDIA_TYPE ppmt, IntPtr pSCC )
			{
				ppmt = null;
				if ( iIndex < 0 || iIndex >= Sizes.Length )
					return E_INVALIDARG;
				Size size = Sizes[ iIndex ];
				VIDEO_STREAM_CONFIG_CAPS caps = new VIDEO_STREAM_CONFIG_CAPS();
				caps.guid = Ids.FORMAT_VideoInfo;
				caps.InputSize = caps.MinCroppingSize = caps.MaxCroppingSize = size;
				caps.MinOutputSize = caps.MaxOutputSize = size;
				caps.MinFrameInterval = caps.MaxFrameInterval = Interval;
				caps.MinBitsPerSecond = caps.MaxBitsPerSecond = size.Width * size.Height * 24 * 30;
				Marshal.StructureToPtr( caps, pSCC, false );
				ppmt = MediaType( size );
				return 0;
			}
		}
	}

	/// <summary>
	/// The scene the test camera films: a grey background, two red dots and a blue band moving
	/// slowly round a loop through the nine profiling targets (a lap takes 40 s for the dots and
	/// 50 s for the band), the band tilting up to 30 degrees either way.
	/// </summary>
	internal static class TestScene
	{
		public static void Draw( Frame frame, double seconds )
		{
			int w = frame.Width;
			int h = frame.Height;
			for ( int i = 0; i < frame.Pixels.Length; i++ )
				frame.Pixels[ i ] = 128;

			double length = w / 5.0;
			double thickness = w / 80.0;
			PointF band = _OnLoop( seconds / 50.0, w, h, length + thickness );
			double angle = Math.PI / 6 * Math.Sin( 2 * Math.PI * seconds / 12.0 );
			double dx = Math.Cos( angle ) * length / 2;
			double dy = Math.Sin( angle ) * length / 2;
			_Capsule( frame, band.X - dx, band.Y - dy, band.X + dx, band.Y + dy, thickness / 2, 220, 80, 40 );

			double radius = w / 64.0;
			foreach ( double phase in new[] { 0.0, 0.4 } )
			{
				PointF dot = _OnLoop( seconds / 40.0 + phase, w, h, 2 * radius + 1 );
				_Capsule( frame, dot.X, dot.Y, dot.X, dot.Y, radius, 40, 40, 220 );
			}
		}

		/// <summary>
		/// The point a fraction lap along the loop through the 3x3 grid inset by margin.
		/// </summary>
		private static PointF _OnLoop( double lap, int w, int h, double margin )
		{
			float lo = (float)margin, midX = w / 2f, hiX = (float)( w - margin ), midY = h / 2f, hiY = (float)( h - margin );
			PointF[] points =
			{
				new PointF( lo, lo ), new PointF( midX, lo ), new PointF( hiX, lo ),
				new PointF( hiX, midY ), new PointF( midX, midY ), new PointF( lo, midY ),
				new PointF( lo, hiY ), new PointF( midX, hiY ), new PointF( hiX, hiY ),
			};
			double[] legs = new double[ points.Length ];
			for ( int i = 0; i < points.Length; i++ )
			{
				PointF a = points[ i ], b = points[ ( i + 1 ) % points.Length ];
				legs[ i ] = Math.Sqrt( ( b.X - a.X ) * ( b.X - a.X ) + ( b.Y - a.Y ) * ( b.Y - a.Y ) );
			}
			double s = ( lap - Math.Floor( lap ) ) * legs.Sum();
			int leg = 0;
			while ( s > legs[ leg ] && leg < legs.Length - 1 )
				s -= legs[ leg++ ];
			PointF from = points[ leg ], to = points[ ( leg + 1 ) % points.Length ];
			float t = (float)( s / legs[ leg ] );
			return new PointF( from.X + ( to.X - from.X ) * t, from.Y + ( to.Y - from.Y ) * t );
		}

		/// <summary>
		/// Fills the points within radius of the segment (x1, y1)-(x2, y2).
		/// </summary>
		private static void _Capsule( Frame frame, double x1, double y1, double x2, double y2, double radius, byte b, byte g, byte r )
		{
			int left = Math.Max( 0, (int)( Math.Min( x1, x2 ) - radius ) );
			int right = Math.Min( frame.Width - 1, (int)( Math.Max( x1, x2 ) + radius ) + 1 );
			int top = Math.Max( 0, (int)( Math.Min( y1, y2 ) - radius ) );
			int bottom = Math.Min( frame.Height - 1, (int)( Math.Max( y1, y2 ) + radius ) + 1 );
			double vx = x2 - x1, vy = y2 - y1, lengthSquared = vx * vx + vy * vy;
			for ( int y = top; y <= bottom; y++ )
			{
				for ( int x = left; x <= right; x++ )
				{
					double t = lengthSquared == 0 ? 0 : Math.Max( 0, Math.Min( 1, ( ( x - x1 ) * vx + ( y - y1 ) * vy ) / lengthSquared ) );
					double ex = x - ( x1 + t * vx ), ey = y - ( y1 + t * vy );
					if ( ex * ex + ey * ey <= radius * radius )
					{
						int o = frame.Offset( x, y );
						frame.Pixels[ o ] = b;
						frame.Pixels[ o + 1 ] = g;
						frame.Pixels[ o + 2 ] = r;
					}
				}
			}
		}
	}
}
