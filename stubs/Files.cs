// Stand-ins for Windows' DirectShow filters that these machines lack: the AVI file writer that
// SetOutputFileName gives (real RIFF AVI files: MJPG, or uncompressed 24-bit), the AVI source
// that AddSourceFilter gives, the MJPEG compressor (MJPGEnc) and the sample grabber.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PelriTix.PositionSense.DirectShow
{
	/// <summary>
	/// Writes each frame it receives into an AVI file; the headers are completed when the graph
	/// stops. Frames that MJPGEnc encoded are written as MJPG, others as uncompressed 24-bit DIBs.
	/// </summary>
	internal class AviWriter : StubFilter, IFileSinkFilter
	{
		private readonly string _filename;
		private readonly List<int[]> _index = new List<int[]>();
		private BinaryWriter _file;
		private bool _closed;
		private bool _mjpg;
		private long _moviStart;
		private int _largest;

		public AviWriter( string filename )
		{
			_filename = filename;
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
		}

		protected override Frame Process( Frame frame )
		{
			lock ( _index )
			{
				if ( _closed )
					return null;
				if ( _file == null )
				{
					_mjpg = frame.Jpeg != null;
					_file = new BinaryWriter( new FileStream( _filename, FileMode.Create, FileAccess.Write, FileShare.Read ) );
					_WriteHeaders( frame );
					_moviStart = _file.BaseStream.Position - 4;
				}
				byte[] data = _mjpg ? frame.Jpeg : frame.Pixels;
				_index.Add( new[] { (int)( _file.BaseStream.Position - _moviStart ), data.Length } );
				_largest = Math.Max( _largest, data.Length );
				_file.Write( Encoding.ASCII.GetBytes( _mjpg ? "00dc" : "00db" ) );
				_file.Write( data.Length );
				_file.Write( data );
				if ( data.Length % 2 == 1 )
					_file.Write( (byte)0 );
			}
			return null;
		}

		/// <summary>
		/// Writes the index and fills in the sizes and frame counts.
		/// </summary>
		public override void Halt()
		{
			lock ( _index )
			{
				if ( _closed || _file == null )
					return;
				_closed = true;
				long moviEnd = _file.BaseStream.Position;
				_file.Write( Encoding.ASCII.GetBytes( "idx1" ) );
				_file.Write( _index.Count * 16 );
				foreach ( int[] entry in _index )
				{
					_file.Write( Encoding.ASCII.GetBytes( _mjpg ? "00dc" : "00db" ) );
					_file.Write( 0x10 );
					_file.Write( entry[ 0 ] );
					_file.Write( entry[ 1 ] );
				}
				long end = _file.BaseStream.Position;
				_Patch( 4, (int)( end - 8 ) );
				_Patch( _moviStart - 4, (int)( moviEnd - _moviStart ) );
				_Patch( 48, _index.Count );
				_Patch( 60, _largest );
				_Patch( 140, _index.Count );
				_Patch( 144, _largest );
				_file.Close();
			}
		}

		private void _Patch( long offset, int value )
		{
			_file.Seek( (int)offset, SeekOrigin.Begin );
			_file.Write( value );
			_file.Seek( 0, SeekOrigin.End );
		}

		private void _Chunk( string id, int size )
		{
			_file.Write( Encoding.ASCII.GetBytes( id ) );
			_file.Write( size );
		}

		private void _WriteHeaders( Frame frame )
		{
			int compression = _mjpg ? BitConverter.ToInt32( Encoding.ASCII.GetBytes( "MJPG" ), 0 ) : 0;
			_Chunk( "RIFF", 0 );
			_file.Write( Encoding.ASCII.GetBytes( "AVI " ) );
			_Chunk( "LIST", 4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40 );
			_file.Write( Encoding.ASCII.GetBytes( "hdrl" ) );
			_Chunk( "avih", 56 );
			_file.Write( (int)( frame.TimePerFrame / 10 ) );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( 0x10 );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( 1 );
			_file.Write( 0 );
			_file.Write( frame.Width );
			_file.Write( frame.Height );
			_file.Write( new byte[ 16 ] );
			_Chunk( "LIST", 4 + 8 + 56 + 8 + 40 );
			_file.Write( Encoding.ASCII.GetBytes( "strl" ) );
			_Chunk( "strh", 56 );
			_file.Write( Encoding.ASCII.GetBytes( "vids" ) );
			_file.Write( compression );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( (int)frame.TimePerFrame );
			_file.Write( (int)TimeSpan.TicksPerSecond );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( 0 );
			_file.Write( -1 );
			_file.Write( 0 );
			_file.Write( (short)0 );
			_file.Write( (short)0 );
			_file.Write( (short)frame.Width );
			_file.Write( (short)frame.Height );
			_Chunk( "strf", 40 );
			_file.Write( 40 );
			_file.Write( frame.Width );
			_file.Write( frame.Height );
			_file.Write( (short)1 );
			_file.Write( (short)24 );
			_file.Write( compression );
			_file.Write( frame.Pixels.Length );
			_file.Write( new byte[ 16 ] );
			_Chunk( "LIST", 0 );
			_file.Write( Encoding.ASCII.GetBytes( "movi" ) );
		}
	}

	/// <summary>
	/// Reads back the AVI files that AviWriter writes: frames 1 to FrameCount.
	/// </summary>
	internal class AviSource : SourceFilter
	{
		private readonly string _filename;
		private readonly List<long[]> _chunks = new List<long[]>();
		private long _timePerFrame;
		private int _width;
		private int _height;
		private bool _mjpg;

		private AviSource( string filename )
		{
			_filename = filename;
			Pins.Add( new StubPin( PIN_DIRECTION.OUTPUT, Guid.Empty ) );
		}

		/// <summary>
		/// Null when the file is missing, is not an AVI or holds no frames.
		/// </summary>
		public static AviSource Open( string filename )
		{
			AviSource source = new AviSource( filename );
			try
			{
				using ( BinaryReader reader = new BinaryReader( File.OpenRead( filename ) ) )
				{
					if ( _Id( reader ) != "RIFF" || reader.ReadInt32() < 0 || _Id( reader ) != "AVI " )
						return null;
					source._ReadList( reader, reader.BaseStream.Length );
				}
			}
			catch ( IOException )
			{
				return null;
			}
			catch ( UnauthorizedAccessException )
			{
				return null;
			}
			return source._chunks.Count > 0 && source._width > 0 ? source : null;
		}

		private static string _Id( BinaryReader reader )
		{
			return Encoding.ASCII.GetString( reader.ReadBytes( 4 ) );
		}

		private void _ReadList( BinaryReader reader, long end )
		{
			while ( reader.BaseStream.Position + 8 <= end )
			{
				string id = _Id( reader );
				long size = reader.ReadUInt32();
				long next = reader.BaseStream.Position + size + ( size % 2 );
				if ( id == "LIST" )
				{
					_Id( reader );
					_ReadList( reader, Math.Min( next, end ) );
				}
				else if ( id == "strh" )
				{
					reader.ReadBytes( 20 );
					_timePerFrame = reader.ReadInt32() * TimeSpan.TicksPerSecond / Math.Max( 1, reader.ReadInt32() );
				}
				else if ( id == "strf" )
				{
					reader.ReadInt32();
					_width = reader.ReadInt32();
					_height = reader.ReadInt32();
					reader.ReadInt32();
					_mjpg = Encoding.ASCII.GetString( reader.ReadBytes( 4 ) ) == "MJPG";
				}
				else if ( id == "00dc" || id == "00db" )
				{
					_chunks.Add( new[] { reader.BaseStream.Position, size } );
				}
				else if ( id == "idx1" )
				{
					return;
				}
				reader.BaseStream.Position = next;
			}
		}

		public override long FrameCount
		{
			get { return _chunks.Count; }
		}

		public override long TimePerFrame
		{
			get { return _timePerFrame; }
		}

		public override Frame Read( long number )
		{
			long[] chunk = _chunks[ (int)Math.Max( 0, Math.Min( number - 1, _chunks.Count - 1 ) ) ];
			byte[] data;
			using ( FileStream file = File.OpenRead( _filename ) )
			{
				file.Position = chunk[ 0 ];
				data = new byte[ chunk[ 1 ] ];
				file.Read( data, 0, data.Length );
			}
			if ( _mjpg )
			{
				using ( MemoryStream stream = new MemoryStream( data ) )
				using ( Image image = Image.FromStream( stream ) )
					return Frame.FromImage( image, number, _width, _height, _timePerFrame );
			}
			Frame frame = new Frame( number, _width, Math.Abs( _height ), _timePerFrame );
			Buffer.BlockCopy( data, 0, frame.Pixels, 0, Math.Min( data.Length, frame.Pixels.Length ) );
			return frame;
		}
	}

	/// <summary>
	/// Stands in for the MJPEG compressor: encodes each frame as a JPEG at the quality set through
	/// IAMVideoCompression on its output pin.
	/// </summary>
	internal class MJPGEnc : StubFilter
	{
		private static readonly ImageCodecInfo JpegCodec = ImageCodecInfo.GetImageEncoders().First( c => c.FormatID == ImageFormat.Jpeg.Guid );

		private readonly CompressionPin _output = new CompressionPin();

		public MJPGEnc()
		{
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
			Pins.Add( _output );
		}

		protected override Frame Process( Frame frame )
		{
			using ( Bitmap bmp = frame.ToBitmap() )
			using ( MemoryStream stream = new MemoryStream() )
			using ( EncoderParameters parameters = new EncoderParameters( 1 ) )
			{
				parameters.Param[ 0 ] = new EncoderParameter( System.Drawing.Imaging.Encoder.Quality, (long)Math.Round( _output.Quality * 100 ) );
				bmp.Save( stream, JpegCodec, parameters );
				frame.Jpeg = stream.ToArray();
			}
			return frame;
		}

		private class CompressionPin : StubPin, IAMVideoCompression
		{
			private const int E_NOTIMPL = unchecked( (int)0x80004001 );

			public double Quality = 0.75;

			public CompressionPin()
				: base( PIN_DIRECTION.OUTPUT, Guid.Empty )
			{
			}

			public int put_Quality( double quality )
			{
				Quality = Math.Max( 0, Math.Min( 1, quality ) );
				return 0;
			}

			public int get_Quality( out double pQuality )
			{
				pQuality = Quality;
				return 0;
			}

			public int put_KeyFrameRate( int KeyFrameRate ) { return E_NOTIMPL; }
			public int get_KeyFrameRate( out int pKeyFrameRate ) { pKeyFrameRate = 0; return E_NOTIMPL; }
			public int put_PFramesPerKeyFrame( int PFramesPerKeyFrame ) { return E_NOTIMPL; }
			public int get_PFramesPerKeyFrame( out int pPFramesPerKeyFrame ) { pPFramesPerKeyFrame = 0; return E_NOTIMPL; }
			public int put_WindowSize( long WindowSize ) { return E_NOTIMPL; }
			public int get_WindowSize( out long pWindowSize ) { pWindowSize = 0; return E_NOTIMPL; }
			public int GetInfo( StringBuilder pszVersion, out int pcbVersion, StringBuilder pszDescription, out int pcbDescription, out int pDefaultKeyFrameRate, out int pDefaultPFramesPerKey, out double pDefaultQuality, out CompressionCaps pCapabilities )
			{
				pcbVersion = pcbDescription = pDefaultKeyFrameRate = pDefaultPFramesPerKey = 0;
				pDefaultQuality = 0;
				pCapabilities = CompressionCaps.None;
				return E_NOTIMPL;
			}
			public int OverrideKeyFrame( int FrameNumber ) { return E_NOTIMPL; }
			public int OverrideFrameSize( int FrameNumber, int Size ) { return E_NOTIMPL; }
		}
	}

	/// <summary>
	/// Stands in for the sample grabber: passes frames on and keeps the last one.
	/// </summary>
	internal class SampleGrabber : StubFilter, ISampleGrabber
	{
		private const int E_NOTIMPL = unchecked( (int)0x80004001 );
		private const int VFW_E_WRONG_STATE = unchecked( (int)0x80040227 );

		private bool _buffer;
		private byte[] _last;

		public SampleGrabber()
		{
			Pins.Add( new StubPin( PIN_DIRECTION.INPUT, Guid.Empty ) );
			Pins.Add( new StubPin( PIN_DIRECTION.OUTPUT, Guid.Empty ) );
		}

		protected override Frame Process( Frame frame )
		{
			if ( _buffer )
			{
				lock ( this )
					_last = (byte[])frame.Pixels.Clone();
			}
			return frame;
		}

		public int SetBufferSamples( bool bufferThem )
		{
			_buffer = bufferThem;
			return 0;
		}

		/// <summary>
		/// A null buffer asks for the size only.
		/// </summary>
		public int GetCurrentBuffer( ref int pBufferSize, IntPtr pBuffer )
		{
			// A too-small buffer here gets the first pBufferSize bytes and a return of 0, unlike
			// DirectShow's sample grabber, which returns E_OUTOFMEMORY. After
			// SetBufferSamples(false), this stub still hands out the last kept frame, where
			// DirectShow returns E_INVALIDARG because samples are not being buffered.
			lock ( this )
			{
				if ( _last == null )
					return VFW_E_WRONG_STATE;
				if ( pBuffer != IntPtr.Zero )
					Marshal.Copy( _last, 0, pBuffer, Math.Min( pBufferSize, _last.Length ) );
				pBufferSize = pBuffer == IntPtr.Zero ? _last.Length : Math.Min( pBufferSize, _last.Length );
				return 0;
			}
		}

		/// <summary>
		/// These three return E_NOTIMPL in this stub. DirectShow's sample grabber implements them:
		/// SetOneShot makes the grabber stop the graph after the first sample, SetMediaType sets
		/// the media type the grabber accepts when it connects, and GetConnectedMediaType returns
		/// the type of the current connection.
		/// </summary>
		public int SetOneShot( bool oneShot ) { return E_NOTIMPL; }
		public int SetMediaType( AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
		public int GetConnectedMediaType( AM_MEDIA_TYPE pmt ) { return E_NOTIMPL; }
	}
}
