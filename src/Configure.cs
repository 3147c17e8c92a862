/*
 * Lets the user pick a line speed and writes a fixed-format config file for one COM port. The
 * constructor stores the file name and fills the baud list from the LineSpeed enum. Save writes
 * the port name and chosen rate, plus fixed defaults for every other setting, then closes the
 * form. The port number is cut from the file name, so that name must follow the caller's pattern.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using SerialPorts;


namespace Serial_Communicator
{
	//
	// The Configure window is a very simple form that generates a default config file
	// for a COM port with the specified speed.
	//
	public class Configure : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button SaveBtn;
		private System.Windows.Forms.Button CancelBtn;
		private System.Windows.Forms.TextBox TextBox;
		private System.Windows.Forms.ComboBox BaudList;
		private System.Windows.Forms.Label label1;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Path of the config file to write; Save also takes the port number from it.
		/// </summary>
		private string fname;

		public Configure(string fname)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			// Initialize form variables
			//
			this.fname = fname;
			this.TextBox.Text = "Config file: '" + fname + "'";
			//
			// Set the available selections in the Baud rate box...
			//
			try
			{
				string[] s = System.Enum.GetNames ( typeof ( LineSpeed ) );
				
				for ( int i = 0; i < s.Length; i++ )
					BaudList.Items.Add ( System.Enum.Parse ( typeof ( LineSpeed ), s[i] ) );
				// If LineSpeed has no names, this throws and the empty catch leaves the list
				// empty.
				this.BaudList.SelectedIndex = 0;
			}
			catch
			{} //... Or don't...
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent() 
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Configure));
			this.SaveBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.TextBox = new System.Windows.Forms.TextBox();
			this.BaudList = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// SaveBtn
			// 
			this.SaveBtn.Location = new System.Drawing.Point(48, 73);
			this.SaveBtn.Name = "SaveBtn";
			this.SaveBtn.Size = new System.Drawing.Size(48, 24);
			this.SaveBtn.TabIndex = 0;
			this.SaveBtn.Text = "Save";
			this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
			// 
			// CancelBtn
			// 
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.Location = new System.Drawing.Point(112, 73);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(48, 23);
			this.CancelBtn.TabIndex = 1;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
			// 
			// TextBox
			// 
			this.TextBox.Location = new System.Drawing.Point(8, 8);
			this.TextBox.Name = "TextBox";
			this.TextBox.ReadOnly = true;
			this.TextBox.Size = new System.Drawing.Size(192, 20);
			this.TextBox.TabIndex = 2;
			this.TextBox.Text = "";
			this.TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// BaudList
			// 
			this.BaudList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BaudList.Location = new System.Drawing.Point(80, 40);
			this.BaudList.Name = "BaudList";
			this.BaudList.Size = new System.Drawing.Size(121, 21);
			this.BaudList.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 43);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Baud Rate";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Configure
			// 
			this.AcceptButton = this.SaveBtn;
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(208, 107);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.BaudList);
			this.Controls.Add(this.TextBox);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.SaveBtn);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Configure";
			this.ShowInTaskbar = false;
			this.Text = "Configure Port";
			this.ResumeLayout(false);

		}

		//
		// Button::Save Click Event
		// When the user hits save, create a config file with the following
		// serial port configuration information (borrowed prematurely from
		// SerialPorts.cs)...
		//
		private void SaveBtn_Click(object sender, EventArgs e)
		{
			// FileMode.Create replaces any existing file of this name.
			FileStream f = new FileStream(this.fname, FileMode.Create, FileAccess.Write);
			StreamWriter w = new StreamWriter(f);

			w.BaseStream.Seek(0, SeekOrigin.Begin);
			// Drops the first four characters of the bare file name, so the "Port3.cfg" that
			// Terminal passes becomes "3" and is written as COM3. A shorter name throws here.
			w.WriteLine( "<Port Name>      :COM{0}:", Path.GetFileNameWithoutExtension ( fname ).Substring ( 4 ) );
			// Keeps only the selected speed name after its first five characters. With nothing
			// selected, Text is empty and this throws.
			w.WriteLine( "<Baud Rate>      :{0}", this.BaudList.Text.Substring ( 5 ) );
			w.WriteLine( "<CTS Flow>       :False" );
			w.WriteLine( "<DSR Flow>       :False" );
			w.WriteLine( "<DTR Ctrl>       :0" );
			w.WriteLine( "<DSR Sense>      :False" );
			w.WriteLine( "<TX Continue>    :True" );
			w.WriteLine( "<TX Xoff Flow>   :False" );
			w.WriteLine( "<RX Xoff Flow>   :False" );
			w.WriteLine( "<Error Replace>  :False" );
			w.WriteLine( "<Null Discard>   :False" );
			w.WriteLine( "<RTS Control>    :0" );
			w.WriteLine( "<Abort On Error> :False" );
			w.WriteLine( "<Xon Limit>      :0" );
			w.WriteLine( "<Xoff Limit>     :0" );
			w.WriteLine( "<Bits/Byte>      :8" );
			w.WriteLine( "<Parity>         :0" );
			w.WriteLine( "<Stop Bits>      :0" );
			w.WriteLine( "<Xon Char>       :17" );
			w.WriteLine( "<Xoff Char>      :19" );
			w.WriteLine( "<Error Char>     :63" );
			w.WriteLine( "<EOF Char>       :26" );
			w.WriteLine( "<Event Char>     :0" );
			w.WriteLine( "<Handshaking>    :0" );
			w.WriteLine( "<RX Q Length>    :0" );
			w.WriteLine( "<TX Q Length>    :0" );
			w.WriteLine( "<TX Timeout(M)>  :0" );
			w.WriteLine( "<TX Timeout(C)>  :0" );
			w.WriteLine( "<Receive Mode>   :True" );
			// The writer buffers its text, and closing the FileStream directly would not write
			// that buffer, so Flush must come first.
			w.Flush();
			f.Close();
			this.Close();	// Bye...
		}

		private void CancelBtn_Click(object sender, EventArgs e)
		{
			this.Close();		// Scram!
		}
	}
}
