/*
 * Drives the Serial Communicator window through its menus and controls, with a socat pty pair
 * standing in for the serial line. One PortPair is shared by every test in the class, and each
 * test starts with no PortN.cfg files. Modal windows are handled by registering a WhenShown action
 * before the click that opens them. Data is checked at COM2, the pty end the program does not
 * open, or in the window after pumping messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serial_Communicator;
using Xunit;

namespace SerialCommunicator.Tests
{
	//
	// A socat pty pair in a temp folder stands in for the serial device: COM1 and COM2 are
	// its two ends.  The folder is SERIALPORTS_DIR and the current folder, where the
	// PortN.cfg files go.
	//
	public class PortPair : IDisposable
	{
		public readonly string Dir = Path.Combine( Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString( "N" ) );
		private Process socat;

		public PortPair()
		{
			Directory.CreateDirectory( this.Dir );
			ProcessStartInfo psi = new ProcessStartInfo( "socat", "pty,link=" + this.Dir + "/COM1,raw,echo=0 pty,link=" + this.Dir + "/COM2,raw,echo=0" );
			psi.UseShellExecute = false;
			this.socat = Process.Start( psi );
			// Waits up to 100 rounds of 50 ms, about five seconds, for socat to create the second
			// link.
			for ( int i = 0; i < 100 && !File.Exists( this.Dir + "/COM2" ); i++ )
				Thread.Sleep( 50 );
			// Both settings are process-wide, so every test shares them: SerialPort looks for COMn
			// in this folder, and its Open reads PortN.cfg from the current folder.
			Environment.SetEnvironmentVariable( "SERIALPORTS_DIR", this.Dir );
			Environment.CurrentDirectory = this.Dir;
		}

		public void Dispose()
		{
			this.socat.Kill();
			this.socat.WaitForExit();
			Directory.Delete( this.Dir, true );
		}
	}

	public class TerminalTests : IClassFixture<PortPair>, IDisposable
	{
		private PortPair pair;
		private Terminal term;

		public TerminalTests( PortPair pair )
		{
			this.pair = pair;
			// The fixture is shared, so a config left by an earlier test would let an Open succeed
			// that this test expects to fail.
			foreach ( string f in Directory.GetFiles( pair.Dir, "*.cfg" ) )
				File.Delete( f );
		}

		public void Dispose()
		{
			// Skipped when the test already ended the window, as the Main and Exit tests do.
			if ( this.term != null && !this.term.IsDisposed )
				this.term.Close();
		}

		// The window as Main makes it, shown so that its buttons click.
		private void Start()
		{
			this.term = new Terminal();
			this.term.Show();
		}

		private Control C( string name ) { return this.term.Controls[name]; }
		private MenuItem PortMenu( int item ) { return this.term.Menu.MenuItems[1].MenuItems[item]; }	// 0 Configure, 1 Open, 2 Close

		// Runs act on the first open form titled title once the modal loop that shows it idles.
		private static void WhenShown( string title, Action<Form> act )
		{
			EventHandler h = null;
			h = delegate
			{
				foreach ( Form f in Application.OpenForms )
					if ( f.Text == title && f.Visible )
					{
						// The handler removes itself before acting, so it runs only once even if
						// act opens another window.
						Application.Idle -= h;
						act( f );
						return;
					}
			};
			Application.Idle += h;
		}

		// Port > Create Config File... > COMn, then Save with the baud list at index, or Cancel.
		private void Configure( int port, int index, bool save )
		{
			// The action must be registered first because the test reads the saved file as soon as
			// the menu click returns.
			WhenShown( "Configure Port", delegate( Form f )
			{
				( (ComboBox)f.Controls["BaudList"] ).SelectedIndex = index;
				( (Button)f.Controls[save ? "SaveBtn" : "CancelBtn"] ).PerformClick();
			} );
			// Submenu item n - 1 is COMn, as the listing "COM1 COM2 " in the first test shows.
			PortMenu( 0 ).MenuItems[port - 1].PerformClick();
		}

		private void OpenPort( int port ) { PortMenu( 1 ).MenuItems[port - 1].PerformClick(); }

		private void StartWithCom1Open()
		{
			Start();
			Configure( 1, 0, true );
			OpenPort( 1 );
		}

		private static void Pump( Func<bool> until )
		{
			// Received bytes are posted to the window's thread, so they appear only while its
			// messages are processed; this gives up after about five seconds.
			for ( int i = 0; i < 100 && !until(); i++ )
			{
				Application.DoEvents();
				Thread.Sleep( 50 );
			}
		}

		private FileStream OtherEnd()
		{
			return new FileStream( this.pair.Dir + "/COM2", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1 );
		}

		private static string Read( FileStream s, int count )
		{
			byte[] buf = new byte[count];
			// A pty may hand over fewer bytes than asked, so reads repeat until count bytes
			// arrive, each waiting at most 5 s.
			for ( int got = 0; got < count; )
			{
				Task<int> t = s.ReadAsync( buf, got, count - got );
				Assert.True( t.Wait( 5000 ), "nothing arrived at the other end" );
				got += t.Result;
			}
			return Encoding.ASCII.GetString( buf );
		}

		private bool PortIsOpen()
		{
			// Reads the window's private Port field by reflection to ask the SerialPort itself
			// whether it is open.
			return ( (SerialPorts.SerialPort)typeof( Terminal ).GetField( "Port", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( this.term ) ).IsOpen;
		}

		[Fact]
		public void MainOpensTheWindowWithThePortsListedAndControlsDisabled()
		{
			string status = null, open = null, configure = null;
			// Starts true so the assertion fails if the action never ran.
			bool anyEnabled = true;
			WhenShown( "Serial Communicator", delegate( Form f )
			{
				this.term = (Terminal)f;
				status = C( "Status" ).Text;
				anyEnabled = C( "txTextBox" ).Enabled || C( "SendTx" ).Enabled || C( "txContinuous" ).Enabled || C( "rxCLR" ).Enabled;
				foreach ( MenuItem m in PortMenu( 1 ).MenuItems ) open += m.Text + " ";
				foreach ( MenuItem m in PortMenu( 0 ).MenuItems ) configure += m.Text + " ";
				f.Close();
			} );
			// The action closes the window after reading it, so this call can finish and the
			// assertions run.
			typeof( Terminal ).GetMethod( "Main", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, null );

			Assert.Equal( "Program loaded: Configure and open port from menu above", status );
			Assert.False( anyEnabled );
			Assert.Equal( "COM1 COM2 ", open );
			Assert.Equal( "COM1 COM2 ", configure );
		}

		[Fact]
		public void ConfigureSaveWritesTheChosenRateAndCancelWritesNothing()
		{
			Start();
			Configure( 2, 0, false );
			Assert.False( File.Exists( "Port2.cfg" ) );

			// Index 6 gives 9600, the seventh rate counting up from 110.
			Configure( 2, 6, true );
			string[] lines = File.ReadAllLines( "Port2.cfg" );
			// Open takes the text after the first colon and trims the trailing one, giving COM2.
			Assert.Equal( "<Port Name>      :COM2:", lines[0] );
			Assert.Equal( "<Baud Rate>      :9600", lines[1] );

			// The baud list takes no typed text, so a short one cannot fail Save.
			WhenShown( "Configure Port", delegate( Form f )
			{
				f.Controls["BaudList"].Text = "96";
				( (Button)f.Controls["SaveBtn"] ).PerformClick();
			} );
			PortMenu( 0 ).MenuItems[1].PerformClick();
			Assert.Equal( "<Baud Rate>      :110", File.ReadAllLines( "Port2.cfg" )[1] );
		}

		[Fact]
		public void OpenNeedsAConfigAndClosesThePortAlreadyOpen()
		{
			Start();
			OpenPort( 1 );
			Assert.Equal( "Port COM1 failed to open!  Have you configured the port?", C( "Status" ).Text );
			Assert.False( C( "txTextBox" ).Enabled );

			Configure( 1, 0, true );
			OpenPort( 1 );
			Assert.Equal( "Port COM1 opened.", C( "Status" ).Text );
			Assert.True( C( "txTextBox" ).Enabled );
			// Continuous transmit starts on, so Send stays disabled while each keystroke goes out
			// at once.
			Assert.True( ( (CheckBox)C( "txContinuous" ) ).Checked );
			Assert.False( C( "SendTx" ).Enabled );

			Configure( 2, 0, true );
			OpenPort( 2 );
			Assert.Equal( "Port COM1 closed and Port COM2 opened.", C( "Status" ).Text );
		}

		[Fact]
		public void TransmitSendsEachTypedCharacterOrTheWholeTextOnSend()
		{
			StartWithCom1Open();
			using ( FileStream other = OtherEnd() )
			{
				C( "txTextBox" ).Text = "h";
				C( "txTextBox" ).Text = "hi";
				C( "txTextBox" ).Text = "hi there";			// a paste sends all it adds
				C( "txTextBox" ).Text = "hi ther";			// a delete sends nothing
				C( "txTextBox" ).Text = "hi ther\u20ac";		// above 255 goes as '?'
				// The five edits send "h", "i", " there", nothing and "?", nine bytes in all.
				Assert.Equal( "hi there?", Read( other, 9 ) );

				// A click on Continuously Transmit unchecks it and enables Send.
				typeof( Control ).GetMethod( "OnClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( C( "txContinuous" ), new object[] { EventArgs.Empty } );
				// The click above invokes CheckBox's protected OnClick by reflection, as a
				// CheckBox has no public PerformClick.
				Assert.True( C( "SendTx" ).Enabled );
				// With continuous transmit off this edit sends nothing; Send then writes the whole
				// text, the euro again as '?', six bytes.
				C( "txTextBox" ).Text = "hello\u20ac";
				( (Button)C( "SendTx" ) ).PerformClick();
				Assert.Equal( "hello?", Read( other, 6 ) );
			}
		}

		[Fact]
		public void ReceivedShowsWhatArrivesAndClearEmptiesIt()
		{
			StartWithCom1Open();
			using ( FileStream other = OtherEnd() )
				other.Write( Encoding.ASCII.GetBytes( "ping" ), 0, 4 );
			Pump( delegate { return C( "rxTextBox" ).Text == "ping"; } );
			Assert.Equal( "ping", C( "rxTextBox" ).Text );

			( (Button)C( "rxCLR" ) ).PerformClick();
			Assert.Equal( "", C( "rxTextBox" ).Text );
		}

		[Fact]
		public void CloseDisablesTheControls()
		{
			StartWithCom1Open();
			// Focus is set first so the test can see that closing the port takes it away.
			C( "txTextBox" ).Focus();
			PortMenu( 2 ).PerformClick();
			Assert.Equal( "Port COM1 closed.", C( "Status" ).Text );
			Assert.False( C( "txTextBox" ).Enabled );
			Assert.False( C( "txTextBox" ).Focused );			// else typing sends on the closed port
			Assert.False( PortIsOpen() );
		}

		[Fact]
		public void AboutShowsItsMessageBox()
		{
			Start();
			string text = null;
			WhenShown( "About Serial Communicator", delegate( Form f ) { text = f.Text; f.Close(); } );
			// The MessageBox is modal, so the action closes it and lets this click return.
			this.term.Menu.MenuItems[2].MenuItems[0].PerformClick();
			Assert.Equal( "About Serial Communicator", text );
		}

		[Fact]
		public void ExitClosesThePortAndTheWindow()
		{
			StartWithCom1Open();
			this.term.Menu.MenuItems[0].MenuItems[0].PerformClick();
			Assert.False( PortIsOpen() );
			Assert.True( this.term.IsDisposed );
		}
	}
}
