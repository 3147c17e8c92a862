using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SerialPorts;

//
// Terminal class -- This is the primary window / form class in
// the Serial Communicator application.  All user interface code
// for Serial Communicator is defined here.
//
// All SerialPorts .NET functionality and interface definitions
// are defined in separate classes that are used in Serial 
// Communicator.
//

namespace Serial_Communicator
{
	public class Terminal : System.Windows.Forms.Form
	{
		//
		// Constants
		//
		private const int MAX_PORTS = 32;					// There may only be a maximum of 32 ports

		//
		// Window Controls
		//
		private System.Windows.Forms.MainMenu mainMenu1;
		//
		// The SerialPort class - the main class of the SerialPorts .NET interface
		//
		private SerialPort Port;
		//
		// User interface controls...
		//
		private System.Windows.Forms.TextBox rxTextBox;
		private System.Windows.Forms.MenuItem File;
		private System.Windows.Forms.MenuItem Exit;
		private System.Windows.Forms.Label txLabel;
		private System.Windows.Forms.Label rxLabel;
		private System.Windows.Forms.TextBox txTextBox;
		private System.Windows.Forms.Button SendTx;
		private System.Windows.Forms.MenuItem PortMenu;
		private System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.TextBox Status;
		private System.Windows.Forms.MenuItem HelpMenu;
		private System.Windows.Forms.MenuItem AboutMenu;
		private System.Windows.Forms.MenuItem Configure;
		private System.Windows.Forms.MenuItem OpenPort;
		private System.Windows.Forms.MenuItem ClosePort;
		private System.Windows.Forms.Button rxCLR;
		private System.Windows.Forms.CheckBox txContinuous;
		//
		// Required for any form...
		//
		private System.ComponentModel.Container components = null;
		private WithEvents Func;
		private bool UseDefaultConfig = false;
		private int txLength = 0;							// Transmit text length at its last change

		//
		// Functions called upon form creation...
		//
		public Terminal()
		{
			//
			// These functions are called once the expected methods of behaviour of this
			// application are set up.
			//
			InitializeComponent();							// Components
			this.Status.Text = "Checking for available COM ports...";
			// Both menus are filled by the same probe, so each found port appears under Open and
			// under Configure with its own parent reference.
			this.MakeMenu( this.OpenPort );				// Make the OpenPort (open a port) menu
			this.MakeMenu( this.Configure );			// Make the Configure (configure a port) menu
			//
			// Because the Terminal class is stipulated to inherit a Form, even if 
			// user interface code is defined in the InitializeComponent() function,
			// all the event delegates can and should be defined here.
			//
			this.Func = new WithEvents();
			this.Func.Error = new StrnFunc(this.OnError);
			this.Func.RxChar = new ByteFunc(this.OnRecvI);
			this.Func.CtsSig = new BoolFunc(this.OnCts);
			this.Func.DsrSig = new BoolFunc(this.OnDsr);
			this.Func.RlsdSig = new BoolFunc(this.OnRlsd);
			this.Func.RingSig = new BoolFunc(this.OnRing);
			//
			// Initialize the port object `Port' with the port func. object `Func'.
			//
			Port = new SerialPort(Func);
			this.Status.Text = "Program loaded: Configure and open port from menu above";
			// Clearing the selection keeps the status text from showing highlighted when the box
			// gets focus.
			this.Status.Select(0, 0);						// For safety, use the SelectAll() method if
			this.Status.Focus();								// there is a source code modification
			//
			// Disallow user interaction with this app until the port is configured and
			// opened.
			//
			this.EnableComponents ( false );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			//
			// Initializes the form.
			//
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Terminal));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.File = new System.Windows.Forms.MenuItem();
			this.Exit = new System.Windows.Forms.MenuItem();
			this.PortMenu = new System.Windows.Forms.MenuItem();
			this.Configure = new System.Windows.Forms.MenuItem();
			this.OpenPort = new System.Windows.Forms.MenuItem();
			this.ClosePort = new System.Windows.Forms.MenuItem();
			this.HelpMenu = new System.Windows.Forms.MenuItem();
			this.AboutMenu = new System.Windows.Forms.MenuItem();
			this.txLabel = new System.Windows.Forms.Label();
			this.rxLabel = new System.Windows.Forms.Label();
			this.txTextBox = new System.Windows.Forms.TextBox();
			this.rxTextBox = new System.Windows.Forms.TextBox();
			this.SendTx = new System.Windows.Forms.Button();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.Status = new System.Windows.Forms.TextBox();
			this.rxCLR = new System.Windows.Forms.Button();
			this.txContinuous = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.File,
																				 this.PortMenu,
																				 this.HelpMenu});
			// 
			// File
			// 
			this.File.Index = 0;
			this.File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																			   this.Exit});
			this.File.Text = "File";
			// 
			// Exit
			// 
			this.Exit.Index = 0;
			this.Exit.Text = "Exit";
			this.Exit.Click += new System.EventHandler(this.Exit_Click);
			// 
			// PortMenu
			// 
			this.PortMenu.Index = 1;
			this.PortMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.Configure,
																					this.OpenPort,
																					this.ClosePort});
			this.PortMenu.Text = "Port";
			// 
			// Configure
			// 
			this.Configure.Index = 0;
			this.Configure.Text = "Create Config File...";
			this.Configure.Click += new System.EventHandler(this.Configure_Click);
			// 
			// OpenPort
			// 
			this.OpenPort.Index = 1;
			this.OpenPort.Text = "Open";
			this.OpenPort.Click += new System.EventHandler(this.OpenPort_Click);
			// 
			// ClosePort
			// 
			this.ClosePort.Index = 2;
			this.ClosePort.Text = "Close";
			this.ClosePort.Click += new System.EventHandler(this.ClosePort_Click);
			// 
			// HelpMenu
			// 
			this.HelpMenu.Index = 2;
			this.HelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.AboutMenu});
			this.HelpMenu.Text = "Help";
			// 
			// AboutMenu
			// 
			this.AboutMenu.Index = 0;
			this.AboutMenu.Text = "About Serial Communicator...";
			this.AboutMenu.Click += new System.EventHandler(this.AboutMenu_Click);
			// 
			// txLabel
			// 
			this.txLabel.Location = new System.Drawing.Point(8, 32);
			this.txLabel.Name = "txLabel";
			this.txLabel.Size = new System.Drawing.Size(64, 16);
			this.txLabel.TabIndex = 0;
			this.txLabel.Text = "Transmit";
			// 
			// rxLabel
			// 
			this.rxLabel.Location = new System.Drawing.Point(8, 160);
			this.rxLabel.Name = "rxLabel";
			this.rxLabel.Size = new System.Drawing.Size(64, 16);
			this.rxLabel.TabIndex = 1;
			this.rxLabel.Text = "Received";
			// 
			// txTextBox
			// 
			this.txTextBox.AutoSize = false;
			this.txTextBox.Enabled = false;
			this.txTextBox.Location = new System.Drawing.Point(48, 48);
			this.txTextBox.Multiline = true;
			this.txTextBox.Name = "txTextBox";
			this.txTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txTextBox.Size = new System.Drawing.Size(296, 88);
			this.txTextBox.TabIndex = 2;
			this.txTextBox.Text = "";
			this.txTextBox.TextChanged += new System.EventHandler(this.txTextBox_TextChanged);
			// 
			// rxTextBox
			// 
			this.rxTextBox.AutoSize = false;
			this.rxTextBox.Location = new System.Drawing.Point(48, 176);
			this.rxTextBox.Multiline = true;
			this.rxTextBox.Name = "rxTextBox";
			this.rxTextBox.ReadOnly = true;
			this.rxTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.rxTextBox.Size = new System.Drawing.Size(296, 88);
			this.rxTextBox.TabIndex = 3;
			this.rxTextBox.Text = "";
			// 
			// SendTx
			// 
			this.SendTx.Enabled = false;
			this.SendTx.Location = new System.Drawing.Point(160, 144);
			this.SendTx.Name = "SendTx";
			this.SendTx.Size = new System.Drawing.Size(64, 24);
			this.SendTx.TabIndex = 4;
			this.SendTx.Text = "Send";
			this.SendTx.Click += new System.EventHandler(this.SendTx_Click);
			// 
			// StatusLabel
			// 
			this.StatusLabel.Location = new System.Drawing.Point(8, 8);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(64, 16);
			this.StatusLabel.TabIndex = 5;
			this.StatusLabel.Text = "Status";
			// 
			// Status
			// 
			this.Status.BackColor = System.Drawing.SystemColors.Info;
			this.Status.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Status.Enabled = false;
			this.Status.Location = new System.Drawing.Point(48, 6);
			this.Status.Name = "Status";
			this.Status.ReadOnly = true;
			this.Status.Size = new System.Drawing.Size(312, 20);
			this.Status.TabIndex = 6;
			this.Status.Text = "";
			this.Status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// rxCLR
			// 
			this.rxCLR.Location = new System.Drawing.Point(144, 272);
			this.rxCLR.Name = "rxCLR";
			this.rxCLR.Size = new System.Drawing.Size(96, 24);
			this.rxCLR.TabIndex = 7;
			this.rxCLR.Text = "Clear Received";
			this.rxCLR.Click += new System.EventHandler(this.rxCLR_Click);
			// 
			// txContinuous
			// 
			this.txContinuous.Location = new System.Drawing.Point(240, 144);
			this.txContinuous.Name = "txContinuous";
			this.txContinuous.Size = new System.Drawing.Size(136, 24);
			this.txContinuous.TabIndex = 8;
			this.txContinuous.Text = "Continuously Transmit";
			this.txContinuous.Click += new System.EventHandler(this.txContinuous_Click);
			// 
			// Terminal
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 297);
			this.Controls.Add(this.txContinuous);
			this.Controls.Add(this.rxCLR);
			this.Controls.Add(this.Status);
			this.Controls.Add(this.rxTextBox);
			this.Controls.Add(this.txTextBox);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.SendTx);
			this.Controls.Add(this.rxLabel);
			this.Controls.Add(this.txLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "Terminal";
			this.Text = "Serial Communicator";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Terminal_Closing);
			this.ResumeLayout(false);

		}

		//
		// MakeMenu : private void
		// If ports with the name "COMx" are available (x is a number from 1 to 32),
		// then a menu item is created with that name starting from the top of the list.
		//
		private void MakeMenu(MenuItem parentMenu)
		{
			OpenPortMenuItem oprtMenuItem;
			string name;
			//
			// These are necessary for the Port menu event handles and for counting when
			// the List uses the Add() method.
			//
			int i = 0;
			//
			// Server object:
			//
			SerialPort tmpPort = new SerialPort(this.Func);

			//
			// List the available ports first
			//
			for ( int j = 1; j <= MAX_PORTS; j++ )
			{
				// Every name from COM1 to COM32 is probed in turn. The status line shows each
				// probe while the window is still being built.
				this.Status.Text = "Checking for COM" + j.ToString() + "...";
				name = "COM" + j.ToString();
				if ( tmpPort.Available ( name ) )		// May check any port...
				{
					this.Status.Text = "COM" + j.ToString() + " exists, adding to Port menu...";
					oprtMenuItem = new OpenPortMenuItem ( j, parentMenu );
					oprtMenuItem.Text = name;
					// i counts only the ports found, so items go in at ascending positions and COM
					// numbers stay in order even when some are missing.
					parentMenu.MenuItems.Add ( i, oprtMenuItem );
					// This handler depends on the OpenPortEventArgs raised by OpenPortMenuItem. A
					// plain MenuItem would give it none.
					parentMenu.MenuItems[i].Click += new EventHandler( this.COM_Click );
					i ++;
				}
			}
		}

		//
		// EnableComponent: Enables and/or disables all
		// user interaction
		//
		private void EnableComponents ( bool enable )
		{
			this.txTextBox.Enabled = enable;
			this.SendTx.Enabled = enable;
			this.rxTextBox.Enabled = enable;
			this.rxCLR.Enabled = enable;
			this.txContinuous.Enabled = enable;
			if ( !enable )
				this.Focus();							// Under mono a disabled box keeps the keys
		}

		//
		// The main function:  Run the application
		//
		[STAThread]
		static void Main() 
		{
			Application.Run(new Terminal ());
		}

		//
		// Terminal Event handlers:
		//
		internal void OnError(string fault)
		{
		}

		internal void OnCts(bool cts)
		{
		}

		internal void OnDsr(bool dsr)
		{
		}

		internal void OnRlsd(bool rlsd)
		{
		}

		internal void OnRing(bool ring)
		{
		}

		internal void OnRecvI(byte[] b)
		{
			// Each received block is decoded as ASCII, so bytes above 127 show as '?'. The whole
			// text is rebuilt on every call.
			this.rxTextBox.Text = this.rxTextBox.Text + System.Text.Encoding.ASCII.GetString(b);
		}

		//
		// UI event handers
		//
		private void Exit_Click(object sender, System.EventArgs e)
		{
			// The port is closed before Dispose so the device is released while the form still
			// exists.
			this.Port.Close();			// Close our COM port before we go...
			this.Dispose();
		}

		private void OpenPort_Click(object sender, System.EventArgs e)
		{
			// Nothing here, all in COM menu click..
		}

		private void ClosePort_Click(object sender, System.EventArgs e)
		{
			// The name is read before Close so the message can still report it.
			string pname = Port.Cnfg.PortName;
			this.Status.Text = "Closing Port " + pname + "...";
			this.Port.Close();
			this.Status.Text = "Port " + pname + " closed.";
			this.EnableComponents ( false );
		}

		private void AboutMenu_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show( "Serial Communicator v0.1.1\n\n" +
								  "This program was written to communicate through the serial port\n" + 
								  "using as simple an interface as possible.\n\n" +
								  "Created by Pat Example on 07/12/2004", "About Serial Communicator" );
		}

		private void Configure_Click(object sender, System.EventArgs e)
		{
			// Nothing here...
		}

		//
		// The COM menu click handler
		//
		private void COM_Click(object sender, System.EventArgs e)
		{
			// "as" gives null when the args are not OpenPortEventArgs.
			OpenPortEventArgs b = e as OpenPortEventArgs;			// Necessary information to open a connection
			if ( b.Parent == this.OpenPort )
			{
				if ( b != null )
					if ( Port.IsOpen )
					{
							//
							// Check if the is already a port open
							//
						string pname = Port.Cnfg.PortName;
						// The old name is kept for the status message because Close comes before
						// the new Open.
						this.Status.Text = "Closing Port " + pname;	// Yet another place for errors to occur
						Port.Close();
						if ( !Port.Open ( b.PortNum ) )
						{
							this.Status.Text = "Port COM" + b.PortNum + " failed to open!  Have you configured the port?";
							this.EnableComponents ( false );							// The old port is closed
						}
						else 
						{
							this.Status.Text = "Port " + pname + " closed and Port COM" + b.PortNum + " opened.";
							this.EnableComponents ( true );								// Enable user interaction
							// Setting Checked from code does not raise Click, so the Send button
							// is disabled here by hand to match continuous mode.
							this.txContinuous.Checked = true;						// Continuously send TX
							this.SendTx.Enabled = false;
						}
					}
					else if ( !Port.Open ( b.PortNum ) )
						this.Status.Text = "Port COM" + b.PortNum + " failed to open!  Have you configured the port?";
					else
					{
						this.Status.Text = "Port COM" + b.PortNum + " opened.";
						this.EnableComponents ( true );
						this.txContinuous.Checked = true;
						this.SendTx.Enabled = false;
					}
			}
			else if ( b.Parent == this.Configure )
			{
				//
				// The configure window is a win32 MessageBox-like window that creates a
				// configuration file instantaneously based on the information you input...
				//
				Configure defCfgW = new Configure ( "Port" + b.PortNum.ToString() + ".cfg" );
				defCfgW.ShowDialog();				// Show the window in modal mode
			}
		}

		//
		// SendTx click event handler:
		// Sends the transmit text one byte per character.
		//
		private void SendTx_Click(object sender, System.EventArgs e)
		{
			// Convert.ToByte(char) throws OverflowException for characters above 255, so each
			// of those is sent as '?'.
			for ( int i = 0; i < this.txTextBox.Text.Length; i++ )
				this.Port.SendI ( System.Convert.ToByte(this.txTextBox.Text[i] > 255 ? '?' : this.txTextBox.Text[i] ) );
		}

		//
		// Terminal.Closing event handler...
		//
		private void Terminal_Closing(object sender, CancelEventArgs e)
		{
			Port.Close();		// Close the serial port...
		}

		private void rxCLR_Click(object sender, System.EventArgs e)
		{
			this.rxTextBox.Text = "";
		}

		private void txContinuous_Click(object sender, System.EventArgs e)
		{
			// Send is usable only when continuous mode is off, so text is never sent both per
			// keystroke and by the button.
			this.SendTx.Enabled = ! this.txContinuous.Checked;
		}

		private void txTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Each change sends the characters it added at the end, so a paste sends all of them
			// and deleting text sends nothing. Characters above 255 go as '?', as in SendTx_Click.
			if ( this.txContinuous.Checked && ( this.txTextBox.TextLength > 0 ) )
				for ( int i = this.txLength; i < this.txTextBox.TextLength; i++ )
					this.Port.SendI ( System.Convert.ToByte(this.txTextBox.Text[i] > 255 ? '?' : this.txTextBox.Text[i] ) );
			this.txLength = this.txTextBox.TextLength;
		}
	}
}
