// Stand-in for Windows' DirectShow filter graph (a host and renderer that these machines lack):
// FilterGraph, CaptureGraphBuilder2, the video window, and the frame, filter and pin plumbing
// that the other stand-ins in stubs/ share. Frames are real pixels moved on a thread of the
// graph's own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// One video frame: 24-bit rows, bottom-up, blue-green-red, each padded to 4 bytes.
	/// </summary>
	internal class Frame
	{
		public long Number;
		public int Width;
		public int Height;
		public byte[] Pixels;
		/// <summary>
		/// In 100-nanosecond units, as the source gives it.
		/// </summary>
		public long TimePerFrame;
		/// <summary>
		/// The compressed picture, once MJPGEnc has encoded the frame.
		/// </summary>
		public byte[] Jpeg;

		public Frame( long number, int width, int height, long timePerFrame )
		{
			Number = number;
			Width = width;
			Height = height;
			TimePerFrame = timePerFrame;
			Pixels = new byte[ Stride * height ];
		}

		public int Stride
		{
			get { return ( Width * 3 + 3 ) & ~3; }
		}

		/// <summary>
		/// Offset of pixel (x, y), counted from the top-left corner.
		/// </summary>
		public int Offset( int x, int y )
		{
			return ( Height - 1 - y ) * Stride + x * 3;
		}

		public Frame Clone()
		{
			Frame copy = (Frame)MemberwiseClone();
			copy.Pixels = (byte[])Pixels.Clone();
			return copy;
		}

		public Bitmap ToBitmap()
		{
			Bitmap bmp = new Bitmap( Width, Height, PixelFormat.Format24bppRgb );
			BitmapData data = bmp.LockBits( new Rectangle( 0, 0, Width, Height ), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb );
			for ( int y = 0; y < Height; y++ )
			{
				Marshal.Copy( Pixels, Offset( 0, y ), data.Scan0 + y * data.Stride, Width * 3 );
			}
			bmp.UnlockBits( data );
			return bmp;
		}

		/// <summary>
		/// The image scaled to width x height.
		/// </summary>
		public static Frame FromImage( Image image, long number, int width, int height, long timePerFrame )
		{
			Frame frame = new Frame( number, width, height, timePerFrame );
			using ( Bitmap bmp = new Bitmap( width, height, PixelFormat.Format24bppRgb ) )
			{
				using ( Graphics g = Graphics.FromImage( bmp ) )
				{
					g.InterpolationMode = InterpolationMode.Bilinear;
					g.DrawImage( image, new Rectangle( 0, 0, width, height ) );
				}
				BitmapData data = bmp.LockBits( new Rectangle( 0, 0, width, height ), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb );
				for ( int y = 0; y < height; y++ )
				{
					Marshal.Copy( data.Scan0 + y * data.Stride, frame.Pixels, frame.Offset( 0, y ), width * 3 );
				}
				bmp.UnlockBits( data );
			}
			return frame;
		}
	}

	/// <summary>
	/// A pin: its direction, its category (answered through IKsPropertySet) and the filter its
	/// output goes to.
	/// </summary>
	internal class StubPin : IPin, IKsPropertySet
	{
		private const int E_NOTIMPL = unchecked( (int)0x80004001 );
		private const int E_PROP_ID_UNSUPPORTED = unchecked( (int)0x80070490 );

		public readonly PIN_DIRECTION Direction;
		public readonly Guid Category;
		public StubFilter Target;

		public StubPin( PIN_DIRECTION direction, Guid category )
		{
			Direction = direction;
			Category = category;
		}

		public int QueryDirection( out PIN_DIRECTION pPinDir )
		{
			pPinDir = Direction;
			return 0;
		}

		public int Get( Guid guidPropSet, int dwPropID, IntPtr pInstanceData, int cbInstanceData, IntPtr pPropData, int cbPropData, out int pcbReturned )
		{
			pcbReturned = 0;
			if ( guidPropSet != Ids.AMPROPSETID_Pin || dwPropID != 0 || Category == Guid.Empty )
				return E_PROP_ID_UNSUPPORTED;
			Marshal.StructureToPtr( Category, pPropData, false );
			pcbReturned = Marshal.SizeOf( typeof( Guid ) );
			return 0;
		}

		public int Set( Guid guidPropSet, int dwPropID, IntPtr pInstanceData, int cbInstanceData, IntPtr pPropData, int cbPropData ) { return E_NOTIMPL; }
		public int Connect( IPin pReceivePin, AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
		public int ReceiveConnection( IPin pReceivePin, AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
		public int Disconnect() { return E_NOTIMPL; }
		public int ConnectedTo( out IPin ppPin ) { ppPin = null; return E_NOTIMPL; }
		public int ConnectionMediaType( AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
		public int QueryPinInfo( IntPtr pInfo ) { return E_NOTIMPL; }
	}

	internal class PinEnumerator : IEnumPins
	{
		private readonly List<StubPin> _pins;
		private int _next;

		public PinEnumerator( List<StubPin> pins )
		{
			_pins = pins;
		}

		public int Next( int cPins, IPin[] ppPins, IntPtr pcFetched )
		{
			int fetched = 0;
			while ( fetched < cPins && _next < _pins.Count )
				ppPins[ fetched++ ] = _pins[ _next++ ];
			if ( pcFetched != IntPtr.Zero )
				Marshal.WriteInt32( pcFetched, fetched );
			return fetched == cPins ? 0 : 1;
		}
	}

	/// <summary>
	/// A filter: Process gets each frame and returns what goes on through the output pins (null:
	/// nothing), a copy for each pin but the last.
	/// </summary>
	internal abstract class StubFilter : IBaseFilter
	{
		private const int E_NOTIMPL = unchecked( (int)0x80004001 );

		public readonly List<StubPin> Pins = new List<StubPin>();

		protected abstract Frame Process( Frame frame );

		/// <summary>
		/// Called when the graph stops.
		/// </summary>
		public virtual void Halt()
		{
		}

		public void Deliver( Frame frame )
		{
			Frame output = Process( frame );
			if ( output == null )
				return;
			List<StubPin> outputs = Pins.Where( p => p.Direction == PIN_DIRECTION.OUTPUT && p.Target != null ).ToList();
			for ( int i = 0; i < outputs.Count; i++ )
				outputs[ i ].Target.Deliver( i == outputs.Count - 1 ? output : output.Clone() );
		}

		public int EnumPins( out IEnumPins ppEnum )
		{
			ppEnum = new PinEnumerator( Pins );
			return 0;
		}

		public int GetClassID( out Guid pClassID ) { pClassID = GetType().GUID; return 0; }
		public int Stop() { return E_NOTIMPL; }
		public int Pause() { return E_NOTIMPL; }
		public int Run( long tStart ) { return E_NOTIMPL; }
		public int GetState( int dwMilliSecsTimeout, out FILTER_STATE filtState ) { filtState = FILTER_STATE.Stopped; return E_NOTIMPL; }
		public int SetSyncSource( IntPtr pClock ) { return E_NOTIMPL; }
		public int GetSyncSource( out IntPtr pClock ) { pClock = IntPtr.Zero; return E_NOTIMPL; }
	}

	/// <summary>
	/// A filter that makes frames: live (FrameCount 0) or from a file (frames 1 to FrameCount).
	/// </summary>
	internal abstract class SourceFilter : StubFilter
	{
		public abstract long FrameCount { get; }
		public abstract long TimePerFrame { get; }
		public abstract Frame Read( long number );

		protected override Frame Process( Frame frame )
		{
			return frame;
		}
	}

	/// <summary>
	/// Stands in for the filter graph manager. Run starts a thread that reads the source (live at
	/// its rate, files as their header says) and delivers each frame down the chains that
	/// RenderStream connected; chains without a sink end in the graph's video window.
	/// </summary>
	internal class FilterGraph : IGraphBuilder, IMediaControl, IMediaEvent, IMediaSeeking, IVideoWindow
	{
		private const int E_NOTIMPL = unchecked( (int)0x80004001 );
		private const int E_ABORT = unchecked( (int)0x80004004 );
		private const int VFW_E_NOT_FOUND = unchecked( (int)0x80040216 );

		private static readonly MethodInfo OnMouseDown = typeof( Control ).GetMethod( "OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic );

		private readonly List<StubFilter> _filters = new List<StubFilter>();
		private readonly Queue<int> _events = new Queue<int>();
		private readonly ManualResetEvent _halt = new ManualResetEvent( false );
		private Thread _thread;
		private FILTER_STATE _state = FILTER_STATE.Stopped;
		private long _liveFrame;
		private long _current = 1;
		private long _stop;
		private bool _shown;

		private VideoRenderer _renderer;
		private VideoSurface _surface;
		private Control _drain;

		internal StubFilter Renderer
		{
			get { return _renderer ?? ( _renderer = new VideoRenderer( this ) ); }
		}

		private SourceFilter Source
		{
			get { return _filters.OfType<SourceFilter>().FirstOrDefault(); }
		}

		#region IGraphBuilder

		public int AddFilter( IBaseFilter pFilter, string pName )
		{
			StubFilter filter = (StubFilter)pFilter;
			if ( !_filters.Contains( filter ) )
				_filters.Add( filter );
			return 0;
		}

		public int AddSourceFilter( string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter )
		{
			ppFilter = null;
			AviSource source = AviSource.Open( lpcwstrFileName );
			if ( source == null )
				return VFW_E_NOT_FOUND;
			AddFilter( source, lpcwstrFilterName );
			_current = 1;
			_stop = source.FrameCount;
			ppFilter = source;
			return 0;
		}

		public int RemoveFilter( IBaseFilter pFilter ) { return E_NOTIMPL; }
		public int EnumFilters( out IntPtr ppEnum ) { ppEnum = IntPtr.Zero; return E_NOTIMPL; }
		public int FindFilterByName( string pName, out IBaseFilter ppFilter ) { ppFilter = null; return E_NOTIMPL; }
		public int ConnectDirect( IPin ppinOut, IPin ppinIn, AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
		public int Reconnect( IPin ppin ) { return E_NOTIMPL; }
		public int Disconnect( IPin ppin ) { return E_NOTIMPL; }
		public int SetDefaultSyncSource() { return E_NOTIMPL; }
		public int Connect( IPin ppinOut, IPin ppinIn ) { return E_NOTIMPL; }
		public int Render( IPin ppinOut ) { return E_NOTIMPL; }
		public int RenderFile( string lpcwstrFile, string lpcwstrPlayList ) { return E_NOTIMPL; }

		#endregion

		#region IMediaControl

		public int Run()
		{
			if ( _state != FILTER_STATE.Running )
			{
				_StopThread();
				_state = FILTER_STATE.Running;
				_StartThread( false );
			}
			return 0;
		}

		public int Stop()
		{
			_StopThread();
			_state = FILTER_STATE.Stopped;
			foreach ( StubFilter filter in _filters.ToArray() )
				filter.Halt();
			return 0;
		}

		/// <summary>
		/// Shows the frame at the current position and pauses there.
		/// </summary>
		public int StopWhenReady()
		{
			_StopThread();
			_StartThread( true );
			_thread.Join();
			_state = FILTER_STATE.Paused;
			return 0;
		}

		public int GetState( int msTimeout, out FILTER_STATE pfs )
		{
			pfs = _state;
			return 0;
		}

		int IMediaControl.Pause() { return E_NOTIMPL; }
		int IMediaControl.RenderFile( string strFilename ) { return E_NOTIMPL; }
		int IMediaControl.AddSourceFilter( string strFilename, out object ppUnk ) { ppUnk = null; return E_NOTIMPL; }
		int IMediaControl.get_FilterCollection( out object ppUnk ) { ppUnk = null; return E_NOTIMPL; }
		int IMediaControl.get_RegFilterCollection( out object ppUnk ) { ppUnk = null; return E_NOTIMPL; }

		#endregion

		#region IMediaEvent

		public int GetEvent( out int lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout )
		{
			lParam1 = IntPtr.Zero;
			lParam2 = IntPtr.Zero;
			lock ( _events )
			{
				if ( _events.Count == 0 )
					Monitor.Wait( _events, msTimeout );
				if ( _events.Count == 0 )
				{
					lEventCode = 0;
					return E_ABORT;
				}
				lEventCode = _events.Dequeue();
				return 0;
			}
		}

		public int FreeEventParams( int lEvCode, IntPtr lParam1, IntPtr lParam2 ) { return 0; }
		public int GetEventHandle( out IntPtr hEvent ) { hEvent = IntPtr.Zero; return E_NOTIMPL; }
		public int WaitForCompletion( int msTimeout, out int pEvCode ) { pEvCode = 0; return E_NOTIMPL; }
		public int CancelDefaultHandling( int lEvCode ) { return E_NOTIMPL; }
		public int RestoreDefaultHandling( int lEvCode ) { return E_NOTIMPL; }

		private void _PostEvent( DsEvCode code )
		{
			lock ( _events )
			{
				_events.Enqueue( (int)code );
				Monitor.PulseAll( _events );
			}
		}

		#endregion

		#region IMediaSeeking

		/// <summary>
		/// Positions are frame numbers from 1, whatever the time format.
		/// </summary>
		public int SetTimeFormat( Guid pFormat )
		{
			return 0;
		}

		public int SetPositions( ref long pCurrent, AM_SEEKING_SeekingFlags dwCurrentFlags, ref long pStop, AM_SEEKING_SeekingFlags dwStopFlags )
		{
			long count = Source == null ? 0 : Source.FrameCount;
			if ( ( dwCurrentFlags & AM_SEEKING_SeekingFlags.PositioningBitsMask ) == AM_SEEKING_SeekingFlags.AbsolutePositioning )
			{
				_current = Math.Max( 1, Math.Min( pCurrent, count ) );
				_shown = false;
			}
			if ( ( dwStopFlags & AM_SEEKING_SeekingFlags.PositioningBitsMask ) == AM_SEEKING_SeekingFlags.AbsolutePositioning )
				_stop = Math.Min( pStop, count );
			return 0;
		}

		/// <summary>
		/// The frame shown last (live: the frame number) and the stop frame (live: 0).
		/// </summary>
		public int GetPositions( out long pCurrent, out long pStop )
		{
			bool live = Source == null || Source.FrameCount == 0;
			pCurrent = live ? _liveFrame : _current;
			pStop = live ? 0 : _stop;
			return 0;
		}

		public int GetCapabilities( out AM_SEEKING_SeekingCapabilities pCapabilities ) { pCapabilities = AM_SEEKING_SeekingCapabilities.None; return E_NOTIMPL; }
		public int CheckCapabilities( ref AM_SEEKING_SeekingCapabilities pCapabilities ) { return E_NOTIMPL; }
		public int IsFormatSupported( Guid pFormat ) { return E_NOTIMPL; }
		public int QueryPreferredFormat( out Guid pFormat ) { pFormat = Guid.Empty; return E_NOTIMPL; }
		public int GetTimeFormat( out Guid pFormat ) { pFormat = Guid.Empty; return E_NOTIMPL; }
		public int IsUsingTimeFormat( Guid pFormat ) { return E_NOTIMPL; }
		public int GetDuration( out long pDuration ) { pDuration = 0; return E_NOTIMPL; }
		public int GetStopPosition( out long pStop ) { pStop = 0; return E_NOTIMPL; }
		public int GetCurrentPosition( out long pCurrent ) { pCurrent = 0; return E_NOTIMPL; }
		public int ConvertTimeFormat( out long pTarget, IntPtr pTargetFormat, long Source, IntPtr pSourceFormat ) { pTarget = 0; return E_NOTIMPL; }

		#endregion

		#region IVideoWindow

		/// <summary>
		/// The video window is a child control of the owner's control; IntPtr.Zero takes it away.
		/// </summary>
		public int put_Owner( IntPtr owner )
		{
			if ( _surface != null )
			{
				_surface.Dispose();
				_surface = null;
			}
			Control parent = Control.FromHandle( owner );
			if ( parent != null )
			{
				_surface = new VideoSurface( this );
				_surface.Visible = false;
				parent.Controls.Add( _surface );
				_surface.BringToFront();
			}
			return 0;
		}

		public int put_MessageDrain( IntPtr drain )
		{
			_drain = Control.FromHandle( drain );
			return 0;
		}

		public int put_Visible( bool visible )
		{
			if ( _surface != null )
				_surface.Visible = visible;
			return 0;
		}

		public int SetWindowPosition( int left, int top, int width, int height )
		{
			if ( _surface != null )
				_surface.Bounds = new Rectangle( left, top, width, height );
			return 0;
		}

		public int put_WindowStyle( Win32.WS windowStyle ) { return 0; }
		public int put_Caption( string caption ) { return E_NOTIMPL; }
		public int get_Caption( out string caption ) { caption = null; return E_NOTIMPL; }
		public int get_WindowStyle( out Win32.WS windowStyle ) { windowStyle = 0; return E_NOTIMPL; }
		public int put_WindowStyleEx( int windowStyleEx ) { return E_NOTIMPL; }
		public int get_WindowStyleEx( out int windowStyleEx ) { windowStyleEx = 0; return E_NOTIMPL; }
		public int put_AutoShow( int autoShow ) { return E_NOTIMPL; }
		public int get_AutoShow( out int autoShow ) { autoShow = 0; return E_NOTIMPL; }
		public int put_WindowState( int windowState ) { return E_NOTIMPL; }
		public int get_WindowState( out int windowState ) { windowState = 0; return E_NOTIMPL; }
		public int put_BackgroundPalette( int backgroundPalette ) { return E_NOTIMPL; }
		public int get_BackgroundPalette( out int backgroundPalette ) { backgroundPalette = 0; return E_NOTIMPL; }
		public int get_Visible( out bool visible ) { visible = false; return E_NOTIMPL; }
		public int put_Left( int left ) { return E_NOTIMPL; }
		public int get_Left( out int left ) { left = 0; return E_NOTIMPL; }
		public int put_Width( int width ) { return E_NOTIMPL; }
		public int get_Width( out int width ) { width = 0; return E_NOTIMPL; }
		public int put_Top( int top ) { return E_NOTIMPL; }
		public int get_Top( out int top ) { top = 0; return E_NOTIMPL; }
		public int put_Height( int height ) { return E_NOTIMPL; }
		public int get_Height( out int height ) { height = 0; return E_NOTIMPL; }
		public int get_Owner( out IntPtr owner ) { owner = IntPtr.Zero; return E_NOTIMPL; }
		public int get_MessageDrain( out IntPtr drain ) { drain = IntPtr.Zero; return E_NOTIMPL; }
		public int get_BorderColor( out int color ) { color = 0; return E_NOTIMPL; }
		public int put_BorderColor( int color ) { return E_NOTIMPL; }
		public int get_FullScreenMode( out int fullScreenMode ) { fullScreenMode = 0; return E_NOTIMPL; }
		public int put_FullScreenMode( int fullScreenMode ) { return E_NOTIMPL; }
		public int SetWindowForeground( int focus ) { return E_NOTIMPL; }
		public int NotifyOwnerMessage( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam ) { return E_NOTIMPL; }

		#endregion

		#region Streaming

		private void _StartThread( bool once )
		{
			_halt.Reset();
			_thread = new Thread( () => _Pump( once ) );
			_thread.IsBackground = true;
			_thread.Start();
		}

		private void _StopThread()
		{
			if ( _thread != null )
			{
				_halt.Set();
				_thread.Join();
				_thread = null;
			}
		}

		/// <summary>
		/// Delivers frames at the source's rate until halted; a file stops after the stop frame and
		/// posts EC_COMPLETE. once delivers the current frame only.
		/// </summary>
		private void _Pump( bool once )
		{
			SourceFilter source = Source;
			if ( source == null )
				return;
			bool live = source.FrameCount == 0;
			Stopwatch clock = Stopwatch.StartNew();
			long interval = source.TimePerFrame;
			long position = once || !_shown ? _current : _current + 1;
			for ( long sent = 1; ; sent++ )
			{
				if ( live )
				{
					source.Deliver( source.Read( ++_liveFrame ) );
				}
				else
				{
					if ( !once && position > _stop )
					{
						_PostEvent( DsEvCode.Complete );
						return;
					}
					source.Deliver( source.Read( position ) );
					_current = position++;
					_shown = true;
				}
				long wait = ( sent * interval - clock.Elapsed.Ticks ) / TimeSpan.TicksPerMillisecond;
				if ( once || _halt.WaitOne( (int)Math.Max( 0, wait ) ) )
					return;
			}
		}

		/// <summary>
		/// Hands the frame to the video window from the streaming thread.
		/// </summary>
		internal void Present( Frame frame )
		{
			VideoSurface surface = _surface;
			if ( surface != null )
				surface.Show( frame.ToBitmap() );
		}

		/// <summary>
		/// A mouse-down on the video window goes on to the message drain at the same point.
		/// </summary>
		internal void ForwardMouseDown( MouseEventArgs e )
		{
			if ( _drain != null )
				OnMouseDown.Invoke( _drain, new object[] { e } );
		}

		#endregion

		/// <summary>
		/// The end of every chain that has no sink of its own.
		/// </summary>
		private class VideoRenderer : StubFilter
		{
			private readonly FilterGraph _graph;

			public VideoRenderer( FilterGraph graph )
			{
				_graph = graph;
			}

			protected override Frame Process( Frame frame )
			{
				_graph.Present( frame );
				return null;
			}
		}

		/// <summary>
		/// The video window: shows the latest frame scaled to its size.
		/// </summary>
		private class VideoSurface : Control
		{
			private readonly FilterGraph _graph;
			private Bitmap _image;

			public VideoSurface( FilterGraph graph )
			{
				_graph = graph;
				BackColor = Color.Black;
				// No OptimizedDoubleBuffer: under Mono it turns an unscaled frame black.
				SetStyle( ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true );
			}

			public void Show( Bitmap image )
			{
				Bitmap old;
				lock ( this )
				{
					old = _image;
					_image = image;
				}
				if ( old != null )
					old.Dispose();
				try
				{
					if ( IsHandleCreated && !IsDisposed )
						BeginInvoke( new MethodInvoker( Invalidate ) );
				}
				catch ( InvalidOperationException )
				{
				}
			}

			protected override void OnPaint( PaintEventArgs e )
			{
				lock ( this )
				{
					if ( _image != null )
					{
						e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
						e.Graphics.DrawImage( _image, ClientRectangle );
					}
				}
			}

			protected override void OnMouseDown( MouseEventArgs e )
			{
				base.OnMouseDown( e );
				_graph.ForwardMouseDown( e );
			}

			protected override void Dispose( bool disposing )
			{
				base.Dispose( disposing );
				lock ( this )
				{
					if ( _image != null )
						_image.Dispose();
					_image = null;
				}
			}
		}
	}

	/// <summary>
	/// Stands in for DirectShow's capture graph builder: connects the chains on the graph's
	/// filters, creates the AVI file writer and finds interfaces on pins.
	/// </summary>
	internal class CaptureGraphBuilder2 : ICaptureGraphBuilder2
	{
		private const int E_FAIL = unchecked( (int)0x80004005 );
		private const int E_NOINTERFACE = unchecked( (int)0x80004002 );
		private const int E_INVALIDARG = unchecked( (int)0x80070057 );

		private FilterGraph _graph;

		public int SetFiltergraph( IGraphBuilder pfg )
		{
			_graph = (FilterGraph)pfg;
			return 0;
		}

		public int GetFiltergraph( out IGraphBuilder ppfg )
		{
			ppfg = _graph;
			return 0;
		}

		public int SetOutputFileName( Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink )
		{
			ppbf = null;
			ppSink = null;
			if ( pType != Ids.MEDIASUBTYPE_Avi || _graph == null )
				return E_INVALIDARG;
			AviWriter writer = new AviWriter( lpstrFile );
			_graph.AddFilter( writer, "File Writer" );
			ppbf = writer;
			ppSink = writer;
			return 0;
		}

		/// <summary>
		/// Looks on the filter's output pins of that category, then on the filter itself.
		/// </summary>
		public int FindInterface( Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint )
		{
			StubFilter filter = (StubFilter)pbf;
			IEnumerable<object> candidates = filter.Pins
				.Where( p => p.Direction == PIN_DIRECTION.OUTPUT && ( pCategory == Guid.Empty || p.Category == pCategory ) )
				.Cast<object>()
				.Concat( new object[] { filter } );
			ppint = candidates.FirstOrDefault( c => c.GetType().GetInterfaces().Any( i => i.GUID == riid ) );
			return ppint == null ? E_NOINTERFACE : 0;
		}

		/// <summary>
		/// Connects the source's output pin of that category (any output pin for Empty) to the
		/// intermediate filter, and that to the sink; without a sink the chain ends in the video
		/// window.
		/// </summary>
		public int RenderStream( GuidRef PinCategory, GuidRef MediaType, IBaseFilter pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer )
		{
			if ( _graph == null )
				return E_FAIL;
			List<StubFilter> chain = new List<StubFilter> { (StubFilter)pSource };
			if ( pfCompressor != null )
				chain.Add( (StubFilter)pfCompressor );
			chain.Add( pfRenderer != null ? (StubFilter)pfRenderer : _graph.Renderer );
			for ( int i = 0; i + 1 < chain.Count; i++ )
			{
				Guid category = i == 0 ? PinCategory.Value : Guid.Empty;
				StubPin pin = chain[ i ].Pins.FirstOrDefault( p => p.Direction == PIN_DIRECTION.OUTPUT && ( category == Guid.Empty || p.Category == category ) );
				if ( pin == null )
					return E_FAIL;
				_graph.AddFilter( chain[ i + 1 ], null );
				pin.Target = chain[ i + 1 ];
			}
			return 0;
		}
	}
}
