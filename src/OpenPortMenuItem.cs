using System;
using System.Windows.Forms;

namespace Serial_Communicator
{
	//
	// OpenPortEventArgs
	// This class is used to pass COM port objects to the OpenPortEventHandler,
	// where port events can then interact with other objects (like the Port menu)
	//
	public class OpenPortEventArgs : EventArgs
	{
		//
		// Private member variables for the class
		//
		private int portNum;
		private MenuItem parent;

		//
		// PortNum returns an integer after the "COM" in the port name (COM1, COM2 ...)
		// Parent returns a handle to the 'parent' menu (for compare-ability)
		//
		public int PortNum { get { return portNum; } }
		/// <summary>
		/// Handlers compare this by reference to tell which menu, Open or Configure, the item
		/// belongs to.
		/// </summary>
		public MenuItem Parent { get { return parent; } }

		public OpenPortEventArgs(int portNum, MenuItem parent)
		{
			this.portNum = portNum;
			this.parent = parent;
		}
	}

	//
	// OpenPortMenuItem : public MenuItem
	// OpenPortMenuItem defines all the data and behaviour required for
	// a MenuItem to handle events ineratcting with the COM port menu, i.e.
	// a custom class to handle COM menu events.
	//
	public class OpenPortMenuItem : MenuItem
	{
		//
		// Delegates for the Parent (OpenPort) class.
		//
		public delegate void OpenPortEventHandler(object o, OpenPortEventArgs e);
		public event OpenPortEventHandler PortClick;
		//
		// The COM port number
		//
		private int portNum;
		//
		// A reference to the parent object (OpenPort menu)
		//
		private MenuItem parent;

		/// <summary>
		/// portNum is the COM number, not the item's position in the menu.
		/// </summary>
		public OpenPortMenuItem(int portNum, MenuItem parentMenu) : base()
		{
			this.portNum = portNum;
			this.parent = parentMenu;
			// The item subscribes to its own event, so PortClick is never null unless that handler
			// is removed. Its handler passes OpenPortEventArgs into the base OnClick, which raises
			// Click with those args.
			this.PortClick += new OpenPortEventHandler(this.OnPortClick);
		}

		protected override void OnClick(EventArgs e)
		{
			if(PortClick != null)
			{
				OpenPortEventArgs ev = new OpenPortEventArgs(this.portNum, this.parent);
				// Click subscribers run from inside this call and receive an OpenPortEventArgs as
				// their EventArgs.
				PortClick(this, ev);
			}
		}

		protected void OnPortClick(object sender, OpenPortEventArgs e)
		{
			base.OnClick ( e );
		}
	}
}
