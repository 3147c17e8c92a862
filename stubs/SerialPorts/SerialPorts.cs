//
// Stand-in for the SerialPorts library, which is not in the repo and no registry serves.
// It holds only the members that Serial Communicator calls.  Port COMn is the file (device
// or link) named COMn in the folder that SERIALPORTS_DIR names (/dev when it is unset); a
// FileStream on that file does the I/O, so a pty serves as the device.  Open(n) reads the
// PortN.cfg that the Configure window writes, from the current folder.
//
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SerialPorts
{
	public delegate void StrnFunc( string s );
	public delegate void ByteFunc( byte[] b );
	public delegate void BoolFunc( bool b );

	//
	// The handlers a SerialPort calls.  A FileStream has no modem lines, so nothing
	// raises CtsSig, DsrSig, RlsdSig or RingSig.
	//
	public class WithEvents
	{
		public StrnFunc Error;
		public ByteFunc RxChar;
		public BoolFunc CtsSig;
		public BoolFunc DsrSig;
		public BoolFunc RlsdSig;
		public BoolFunc RingSig;
	}

	//
	// Each name is five characters and then the rate: Configure writes Substring(5).
	// A pty has no line speed, so the rate is only written to the config file.
	//
	public enum LineSpeed
	{
		Baud_110 = 110, Baud_300 = 300, Baud_600 = 600, Baud_1200 = 1200, Baud_2400 = 2400,
		Baud_4800 = 4800, Baud_9600 = 9600, Baud_14400 = 14400, Baud_19200 = 19200,
		Baud_38400 = 38400, Baud_57600 = 57600, Baud_115200 = 115200
	}

	public class SerialCnfg
	{
		public string PortName = "";
	}

	public class SerialPort
	{
		[StructLayout( LayoutKind.Sequential )]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport( "libc" )]
		private static extern int poll( [In, Out] PollFd[] fds, uint nfds, int timeout );

		private WithEvents func;
		private FileStream stream;
		private Thread reader;
		private volatile bool reading;
		private SynchronizationContext context;

		public SerialCnfg Cnfg = new SerialCnfg();

		public SerialPort( WithEvents func )
		{
			this.func = func;
		}

		public bool IsOpen { get { return this.stream != null; } }

		private static string PortPath( string name )
		{
			string dir = Environment.GetEnvironmentVariable( "SERIALPORTS_DIR" );
			return Path.Combine( string.IsNullOrEmpty( dir ) ? "/dev" : dir, name );
		}

		public bool Available( string name )
		{
			return File.Exists( PortPath( name ) );
		}

		//
		// Reads PortN.cfg, opens the port it names and starts reading it.  False when there
		// is no config file or the port cannot be opened.
		//
		public bool Open( int portNum )
		{
			string cfg = "Port" + portNum.ToString() + ".cfg";
			if ( !File.Exists( cfg ) )
				return false;
			foreach ( string line in File.ReadAllLines( cfg ) )
				if ( line.StartsWith( "<Port Name>" ) )
					this.Cnfg.PortName = line.Substring( line.IndexOf( ':' ) + 1 ).TrimEnd( ':' );
			try
			{
				this.stream = new FileStream( PortPath( this.Cnfg.PortName ), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1 );
			}
			catch ( Exception )
			{
				return false;
			}
			this.context = SynchronizationContext.Current;
			this.reading = true;
			this.reader = new Thread( new ThreadStart( this.Read ) );
			this.reader.IsBackground = true;
			this.reader.Start();
			return true;
		}

		public void Close()
		{
			if ( this.stream == null )
				return;
			this.reading = false;
			this.reader.Join();
			this.stream.Close();
			this.stream = null;
		}

		public void SendI( byte b )
		{
			this.stream.WriteByte( b );
			this.stream.Flush();
		}

		//
		// The reading thread: polls the port so that Close can end it, and hands each block
		// that arrives to RxChar, a failed read's message to Error.
		//
		private void Read()
		{
			PollFd[] fds = new PollFd[1];
			fds[0].fd = this.stream.SafeFileHandle.DangerousGetHandle().ToInt32();
			fds[0].events = 1;					// POLLIN
			byte[] buf = new byte[4096];
			try
			{
				while ( this.reading )
				{
					if ( poll( fds, 1, 50 ) <= 0 )
						continue;
					int n = this.stream.Read( buf, 0, buf.Length );
					if ( n == 0 )
						return;
					byte[] b = new byte[n];
					Array.Copy( buf, b, n );
					if ( this.func != null )
						this.Raise( this.func.RxChar, b );
				}
			}
			catch ( Exception e )
			{
				if ( this.func != null )
					this.Raise( this.func.Error, e.Message );
			}
		}

		//
		// Calls a handler on the thread that opened the port, or here where it had none.
		//
		private void Raise( Delegate handler, object arg )
		{
			if ( handler == null )
				return;
			if ( this.context == null )
				handler.DynamicInvoke( arg );
			else
				this.context.Post( delegate( object a ) { handler.DynamicInvoke( a ); }, arg );
		}
	}
}
