// Working replacement of the product's native filter library, which is not part of this C#
// code: the dot and line tracking filters, and the resize and rotate filters, on RGB24 frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// Finds the pixels whose RGB555 colour is in the profile, groups them into 8-connected blobs,
	/// keeps the blobs whose diameter (their extent along their main axis, as a fraction of the
	/// frame width) lies within the profile's limits widened by maxDeviation, reports them to the
	/// sink and draws the overlays into the frame.
	/// </summary>
	internal abstract class TrackingFilter : StubFilter, ITrackingFilter
	{
		/// <summary>
		/// How far, summed over red, green and blue, a pixel may differ from the seed colour to
		/// belong to a profiled region.
		/// </summary>
		private const int Similarity = 60;

		private readonly object _lock = new object();
		private ITrackingFilterFrameReportSink _sink;
		private OverlayFlags _overlays;
		private double _min = 1;
		private double _max;
		private double _maxDeviation;
		private readonly bool[] _profile = new bool[ 32768 ];
		private Point[] _targets = new Point[ 0 ];
		private Point? _click;
		private bool _profiling;
		private PointF _tracked;
		private int[] _labels = new int[ 0 ];
		private int[] _order = new int[ 0 ];

		protected class Blob
		{
			public int Start;
			public int Count;
			public double CenterX;
			public double CenterY;
			public double AxisX;
			public double AxisY;
			public double Low;
			public double High;
			public bool Kept;

			public double Diameter
			{
				get { return High - Low + 1; }
			}
		}

		protected TrackingFilter()
		{
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
			Pins.Add( new StubPin( PIN_DIRECTION.OUTPUT, Guid.Empty ) );
		}

		/// <summary>
		/// The points reported for a kept blob.
		/// </summary>
		protected abstract IEnumerable<Point> Detections( Blob blob );

		#region ITrackingFilter

		public void SetOverlayFlags( uint flags )
		{
			lock ( _lock )
				_overlays = (OverlayFlags)flags;
		}

		public void SetFrameReportSink( ITrackingFilterFrameReportSink sink )
		{
			lock ( _lock )
				_sink = sink;
		}

		public int SetProfile( double minDiameter, double maxDiameter, double maxDeviation, int count, IntPtr rgb555 )
		{
			short[] colors = new short[ count ];
			if ( count > 0 )
				Marshal.Copy( rgb555, colors, 0, count );
			lock ( _lock )
			{
				_min = minDiameter;
				_max = maxDiameter;
				_maxDeviation = maxDeviation;
				Array.Clear( _profile, 0, _profile.Length );
				foreach ( short color in colors )
					_profile[ color & 0x7fff ] = true;
			}
			return 0;
		}

		public void GetProfile( out double minDiameter, out double maxDiameter, out double maxDeviation, out int count, out IntPtr rgb555 )
		{
			lock ( _lock )
			{
				short[] colors = Enumerable.Range( 0, _profile.Length ).Where( c => _profile[ c ] ).Select( c => (short)c ).ToArray();
				minDiameter = _min;
				maxDiameter = _max;
				maxDeviation = _maxDeviation;
				count = colors.Length;
				rgb555 = Marshal.AllocCoTaskMem( Math.Max( 1, colors.Length ) * 2 );
				Marshal.Copy( colors, 0, rgb555, colors.Length );
			}
		}

		public void BeginProfiling( int x, int y )
		{
			lock ( _lock )
				_click = new Point( x, y );
		}

		public void EndProfiling()
		{
			lock ( _lock )
			{
				_click = null;
				_profiling = false;
			}
		}

		public void SetProfilingTargets( int count, IntPtr xyPairs )
		{
			Point[] targets = new Point[ count ];
			for ( int i = 0; i < count; i++ )
				targets[ i ] = new Point( Marshal.ReadInt32( xyPairs, i * 8 ), Marshal.ReadInt32( xyPairs, i * 8 + 4 ) );
			lock ( _lock )
				_targets = targets;
		}

		#endregion

		protected override Frame Process( Frame frame )
		{
			Stopwatch clock = Stopwatch.StartNew();
			lock ( _lock )
			{
				int flags = 0;
				if ( _click != null )
				{
					Point click = _click.Value;
					_click = null;
					if ( click.X >= 0 && click.Y >= 0 && click.X < frame.Width && click.Y < frame.Height )
					{
						Array.Clear( _profile, 0, _profile.Length );
						Blob region = _Region( frame, click, true );
						_min = _max = region.Diameter / frame.Width;
						_tracked = new PointF( (float)region.CenterX, (float)region.CenterY );
						_profiling = true;
						flags |= (int)FrameReportFlags.ProfileChanged;
					}
				}
				else if ( _profiling && _Widen( frame ) )
				{
					flags |= (int)FrameReportFlags.ProfileChanged;
				}

				List<Blob> blobs = _FindBlobs( frame );
				List<Point> detections = new List<Point>();
				foreach ( Blob blob in blobs )
				{
					double diameter = blob.Diameter / frame.Width;
					blob.Kept = diameter >= _min * ( 1 - _maxDeviation ) && diameter <= _max * ( 1 + _maxDeviation );
					if ( blob.Kept )
						detections.AddRange( Detections( blob ) );
				}
				_DrawOverlays( frame, blobs, detections );
				uint latency = (uint)( clock.Elapsed.Ticks / 10 );
				if ( ( _overlays & OverlayFlags.ShowLatency ) != 0 )
					_DrawText( frame, string.Format( "{0} us", latency ) );
				_Report( frame.Number, flags, latency, detections );
			}
			return frame;
		}

		private void _Report( long number, int flags, uint latency, List<Point> detections )
		{
			if ( _sink == null )
				return;
			TrackingFilterFrameReport report = new TrackingFilterFrameReport();
			report.frame = number;
			report.flags = flags;
			report.latencyMicroseconds = latency;
			report.detectionCount = detections.Count;
			report.detections = Marshal.AllocHGlobal( Math.Max( 1, detections.Count ) * 8 );
			try
			{
				for ( int i = 0; i < detections.Count; i++ )
				{
					Marshal.WriteInt32( report.detections, i * 8, detections[ i ].X );
					Marshal.WriteInt32( report.detections, i * 8 + 4, detections[ i ].Y );
				}
				_sink.Report( ref report );
			}
			finally
			{
				Marshal.FreeHGlobal( report.detections );
			}
		}

		#region Blobs

		private static int _Rgb555( Frame frame, int offset )
		{
			byte[] p = frame.Pixels;
			return ( ( p[ offset + 2 ] >> 3 ) << 10 ) | ( ( p[ offset + 1 ] >> 3 ) << 5 ) | ( p[ offset ] >> 3 );
		}

		/// <summary>
		/// Labels the 8-connected groups of pixels that match (a label per blob, from 1) and
		/// measures each: centre, main axis and extent along it.
		/// </summary>
		private List<Blob> _FindBlobs( Frame frame )
		{
			int w = frame.Width, h = frame.Height;
			if ( _labels.Length != w * h )
			{
				_labels = new int[ w * h ];
				_order = new int[ w * h ];
			}
			for ( int y = 0; y < h; y++ )
				for ( int x = 0; x < w; x++ )
					_labels[ y * w + x ] = _profile[ _Rgb555( frame, frame.Offset( x, y ) ) ] ? -1 : 0;

			List<Blob> blobs = new List<Blob>();
			int filled = 0;
			for ( int i = 0; i < _labels.Length; i++ )
			{
				if ( _labels[ i ] != -1 )
					continue;
				Blob blob = new Blob { Start = filled };
				_labels[ i ] = blobs.Count + 1;
				_order[ filled++ ] = i;
				for ( int next = blob.Start; next < filled; next++ )
				{
					int px = _order[ next ] % w, py = _order[ next ] / w;
					for ( int ny = Math.Max( 0, py - 1 ); ny <= Math.Min( h - 1, py + 1 ); ny++ )
						for ( int nx = Math.Max( 0, px - 1 ); nx <= Math.Min( w - 1, px + 1 ); nx++ )
							if ( _labels[ ny * w + nx ] == -1 )
							{
								_labels[ ny * w + nx ] = blobs.Count + 1;
								_order[ filled++ ] = ny * w + nx;
							}
				}
				blob.Count = filled - blob.Start;
				_Measure( blob, _order, w );
				blobs.Add( blob );
			}
			return blobs;
		}

		private static void _Measure( Blob blob, int[] pixels, int width )
		{
			double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
			for ( int i = blob.Start; i < blob.Start + blob.Count; i++ )
			{
				int x = pixels[ i ] % width, y = pixels[ i ] / width;
				sx += x;
				sy += y;
				sxx += (double)x * x;
				syy += (double)y * y;
				sxy += (double)x * y;
			}
			int n = blob.Count;
			blob.CenterX = sx / n;
			blob.CenterY = sy / n;
			double cxx = sxx / n - blob.CenterX * blob.CenterX;
			double cyy = syy / n - blob.CenterY * blob.CenterY;
			double cxy = sxy / n - blob.CenterX * blob.CenterY;
			double angle = 0.5 * Math.Atan2( 2 * cxy, cxx - cyy );
			blob.AxisX = Math.Cos( angle );
			blob.AxisY = Math.Sin( angle );
			blob.Low = double.MaxValue;
			blob.High = double.MinValue;
			for ( int i = blob.Start; i < blob.Start + blob.Count; i++ )
			{
				double along = ( pixels[ i ] % width - blob.CenterX ) * blob.AxisX + ( pixels[ i ] / width - blob.CenterY ) * blob.AxisY;
				blob.Low = Math.Min( blob.Low, along );
				blob.High = Math.Max( blob.High, along );
			}
		}

		#endregion

		#region Profiling

		/// <summary>
		/// The 8-connected region of pixels close in colour to the seed pixel; its colours join
		/// the profile. Returns the region measured as a blob.
		/// </summary>
		private Blob _Region( Frame frame, Point seed, bool addColors )
		{
			int w = frame.Width, h = frame.Height;
			int so = frame.Offset( seed.X, seed.Y );
			byte[] p = frame.Pixels;
			int[] pixels = new int[ w * h ];
			bool[] seen = new bool[ w * h ];
			int filled = 0;
			pixels[ filled++ ] = seed.Y * w + seed.X;
			seen[ seed.Y * w + seed.X ] = true;
			for ( int next = 0; next < filled; next++ )
			{
				int px = pixels[ next ] % w, py = pixels[ next ] / w;
				int o = frame.Offset( px, py );
				if ( addColors )
					_profile[ _Rgb555( frame, o ) ] = true;
				for ( int ny = Math.Max( 0, py - 1 ); ny <= Math.Min( h - 1, py + 1 ); ny++ )
					for ( int nx = Math.Max( 0, px - 1 ); nx <= Math.Min( w - 1, px + 1 ); nx++ )
					{
						int i = ny * w + nx;
						if ( seen[ i ] )
							continue;
						int no = frame.Offset( nx, ny );
						if ( Math.Abs( p[ no ] - p[ so ] ) + Math.Abs( p[ no + 1 ] - p[ so + 1 ] ) + Math.Abs( p[ no + 2 ] - p[ so + 2 ] ) <= Similarity )
						{
							seen[ i ] = true;
							pixels[ filled++ ] = i;
						}
					}
			}
			Blob region = new Blob { Start = 0, Count = filled };
			_Measure( region, pixels, w );
			return region;
		}

		/// <summary>
		/// Follows the profiled target to the nearest matching blob, adds its colours and widens
		/// the diameter limits to its size. True when the profile changed.
		/// </summary>
		private bool _Widen( Frame frame )
		{
			Blob nearest = null;
			double best = double.MaxValue;
			foreach ( Blob blob in _FindBlobs( frame ) )
			{
				double dx = blob.CenterX - _tracked.X, dy = blob.CenterY - _tracked.Y;
				if ( dx * dx + dy * dy < best )
				{
					best = dx * dx + dy * dy;
					nearest = blob;
				}
			}
			if ( nearest == null )
				return false;
			int seed = _order[ nearest.Start ];
			double seedDistance = double.MaxValue;
			for ( int i = nearest.Start; i < nearest.Start + nearest.Count; i++ )
			{
				double dx = _order[ i ] % frame.Width - nearest.CenterX, dy = _order[ i ] / frame.Width - nearest.CenterY;
				if ( dx * dx + dy * dy < seedDistance )
				{
					seedDistance = dx * dx + dy * dy;
					seed = _order[ i ];
				}
			}
			int colors = _profile.Count( c => c );
			Blob region = _Region( frame, new Point( seed % frame.Width, seed / frame.Width ), true );
			_tracked = new PointF( (float)region.CenterX, (float)region.CenterY );
			double diameter = region.Diameter / frame.Width;
			bool changed = colors != _profile.Count( c => c ) || diameter < _min || diameter > _max;
			_min = Math.Min( _min, diameter );
			_max = Math.Max( _max, diameter );
			return changed;
		}

		#endregion

		#region Overlays

		private static void _Put( Frame frame, int x, int y, byte b, byte g, byte r )
		{
			if ( x < 0 || y < 0 || x >= frame.Width || y >= frame.Height )
				return;
			int o = frame.Offset( x, y );
			frame.Pixels[ o ] = b;
			frame.Pixels[ o + 1 ] = g;
			frame.Pixels[ o + 2 ] = r;
		}

		private void _DrawOverlays( Frame frame, List<Blob> blobs, List<Point> detections )
		{
			int w = frame.Width;
			foreach ( Blob blob in blobs )
			{
				for ( int i = blob.Start; i < blob.Start + blob.Count; i++ )
				{
					int x = _order[ i ] % w, y = _order[ i ] / w;
					if ( ( _overlays & OverlayFlags.ShowProfileBad ) != 0 && !blob.Kept )
						_Put( frame, x, y, 255, 0, 255 );
					else if ( ( _overlays & OverlayFlags.ShowProfileGood ) != 0 )
						_Put( frame, x, y, 0, 255, 255 );
				}
			}
			if ( ( _overlays & OverlayFlags.ShowSecretLife ) != 0 )
			{
				foreach ( Blob blob in blobs )
				{
					for ( int i = blob.Start; i < blob.Start + blob.Count; i++ )
					{
						int x = _order[ i ] % w, y = _order[ i ] / w, label = _labels[ _order[ i ] ];
						bool edge = x == 0 || y == 0 || x == w - 1 || y == frame.Height - 1 ||
							_labels[ _order[ i ] - 1 ] != label || _labels[ _order[ i ] + 1 ] != label ||
							_labels[ _order[ i ] - w ] != label || _labels[ _order[ i ] + w ] != label;
						if ( edge )
							_Put( frame, x, y, 255, 255, 255 );
					}
				}
			}
			if ( ( _overlays & OverlayFlags.ShowCenters ) != 0 )
			{
				foreach ( Point p in detections )
					for ( int d = -6; d <= 6; d++ )
					{
						_Put( frame, p.X + d, p.Y, 0, 255, 0 );
						_Put( frame, p.X, p.Y + d, 0, 255, 0 );
					}
			}
			if ( ( _overlays & OverlayFlags.ShowProfilingTargets ) != 0 && frame.Number / 10 % 2 == 0 )
			{
				foreach ( Point t in _targets.Where( t => t != Point.Empty ) )
					for ( int d = -8; d <= 8; d++ )
					{
						_Put( frame, t.X + d, t.Y - 8, 0, 255, 255 );
						_Put( frame, t.X + d, t.Y + 8, 0, 255, 255 );
						_Put( frame, t.X - 8, t.Y + d, 0, 255, 255 );
						_Put( frame, t.X + 8, t.Y + d, 0, 255, 255 );
					}
			}
		}

		/// <summary>
		/// Writes the text in white at the frame's top-left corner.
		/// </summary>
		private static void _DrawText( Frame frame, string text )
		{
			using ( Bitmap label = new Bitmap( 120, 16, PixelFormat.Format24bppRgb ) )
			{
				using ( Graphics g = Graphics.FromImage( label ) )
				{
					g.Clear( Color.Black );
					g.DrawString( text, SystemFonts.DefaultFont, Brushes.White, 2, 1 );
				}
				for ( int y = 0; y < label.Height && y < frame.Height; y++ )
					for ( int x = 0; x < label.Width && x < frame.Width; x++ )
						if ( label.GetPixel( x, y ).G > 128 )
							_Put( frame, x, y, 255, 255, 255 );
			}
		}

		#endregion
	}

	/// <summary>
	/// Reports the centre of each kept blob.
	/// </summary>
	internal class DotTrackingFilter : TrackingFilter
	{
		protected override IEnumerable<Point> Detections( Blob blob )
		{
			yield return new Point( (int)Math.Round( blob.CenterX ), (int)Math.Round( blob.CenterY ) );
		}
	}

	/// <summary>
	/// Reports the two end points of each kept blob, a pair per band.
	/// </summary>
	internal class LineTrackingFilter : TrackingFilter
	{
		protected override IEnumerable<Point> Detections( Blob blob )
		{
			foreach ( double along in new[] { blob.Low, blob.High } )
				yield return new Point( (int)Math.Round( blob.CenterX + along * blob.AxisX ), (int)Math.Round( blob.CenterY + along * blob.AxisY ) );
		}
	}

	/// <summary>
	/// Scales frames to the given width, keeping the aspect, and passes only the frames from
	/// first to last.
	/// </summary>
	internal class ResizeFilter : StubFilter, IResizeFilter
	{
		private int _width;
		private long _first;
		private long _last;

		public ResizeFilter()
		{
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
			Pins.Add( new StubPin( PIN_DIRECTION.OUTPUT, Guid.Empty ) );
		}

		public void Init( int width, long firstFrame, long lastFrame )
		{
			_width = width;
			_first = firstFrame;
			_last = lastFrame;
		}

		protected override Frame Process( Frame frame )
		{
			if ( frame.Number < _first || frame.Number > _last )
				return null;
			int height = Math.Max( 1, (int)Math.Round( (double)frame.Height * _width / frame.Width ) );
			using ( Bitmap bmp = frame.ToBitmap() )
				return Frame.FromImage( bmp, frame.Number, _width, height, frame.TimePerFrame );
		}
	}

	/// <summary>
	/// Turns frames by 90 degrees counter-clockwise (angle 90) or clockwise (-90); width and
	/// height swap. Angle 0 passes them unchanged.
	/// </summary>
	internal class RotateFilter : StubFilter, IRotateFilter
	{
		private int _angle;

		public RotateFilter()
		{
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
			Pins.Add( new StubPin( PIN_DIRECTION.OUTPUT, Guid.Empty ) );
		}

		public void Init( int angle )
		{
			_angle = angle;
		}

		protected override Frame Process( Frame frame )
		{
			if ( _angle == 0 )
				return frame;
			Frame turned = new Frame( frame.Number, frame.Height, frame.Width, frame.TimePerFrame );
			for ( int y = 0; y < turned.Height; y++ )
			{
				for ( int x = 0; x < turned.Width; x++ )
				{
					int from = _angle > 0 ? frame.Offset( frame.Width - 1 - y, x ) : frame.Offset( y, frame.Height - 1 - x );
					int to = turned.Offset( x, y );
					turned.Pixels[ to ] = frame.Pixels[ from ];
					turned.Pixels[ to + 1 ] = frame.Pixels[ from + 1 ];
					turned.Pixels[ to + 2 ] = frame.Pixels[ from + 2 ];
				}
			}
			return turned;
		}
	}
}
