/*
 * Shows an icon in the Windows notification area through Shell_NotifyIcon and turns the shell's
 * callback messages into .NET events. A hidden, minimized nested Form owns the window handle that
 * the shell sends WM_TRAY callbacks to. Its WndProc decodes the lParam into mouse and balloon
 * notifications, records the cursor position on presses, and raises its own events, which the
 * outer component re-raises with itself as sender. Every shell call goes through the one shared
 * NOTIFYICONDATA field, uNIF. _IconDisplayed records whether the shell holds the icon, and a
 * balloon asked for while the icon is hidden adds a temporary icon that is removed when the
 * balloon ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RAD.Windows.Forms.Win32API;

namespace RAD.Windows
{
	/// <summary>
	/// Displays an icon, tooltip, context menu and balloon messages in the Notification Area.
	/// </summary>
	public partial class NotificationAreaIcon : Component, IDisposable
	{
		#region Win32 API

		/// <summary>
		/// WM_USER + 1: the private message id the shell posts to the handler window; WndProc
		/// matches this constant directly.
		/// </summary>
		private const int WM_TRAY						= 0x0400 + 0x001;
		
		/// <summary>
		/// Mirrors the shell's NOTIFYICONDATA layout. The ByValTStr fields marshal as fixed inline
		/// buffers of 128, 256 and 64 characters, so longer text is cut to fit.
		/// </summary>
		protected struct NOTIFYICONDATA
		{
			public Int32				cbSize;
			public IntPtr				hwnd;
			public Int32				uID;
			public NOTIFYICONuFlags    	uFlags;
			public IntPtr				uCallbackMessage;
			public IntPtr				hIcon;
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string				szTip;
			public NOTIFYICONdwState	dwState;
			public Int32				dwStateMask;
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string				szInfo;
			/// <summary>
			/// The methods that build a request write NOTIFYICON_VERSION here before calling the
			/// shell.
			/// </summary>
			public NOTIFYICONuVersion	uVersion;
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string				szInfoTitle;
			public NOTIFYICONdwInfoFlags	dwInfoFlags;
		}
	
		
		/// <summary>
		/// Command passed as the first Shell_NotifyIcon argument; this class uses only NIM_ADD,
		/// NIM_MODIFY and NIM_DELETE.
		/// </summary>
		[Flags]
		protected enum NOTIFYICONdwMessage
		{
			NIM_ADD					= 0x00000000,
			NIM_MODIFY				= 0x00000001,
			NIM_DELETE				= 0x00000002,
			NIM_SETFOCUS			= 0x00000004,
			NIM_SETVERSION			= 0x00000005
		};
	
		/// <summary>
		/// Tells the shell which struct fields to read. ToolTipSet, IconSet and BalloonDisplay each
		/// set one flag alone, so a modify changes only that part and the shell ignores the rest.
		/// </summary>
		[Flags]
		protected enum NOTIFYICONuFlags
		{
			NIF_ICON				= 0x00000002,
			NIF_MESSAGE				= 0x00000001,
			NIF_TIP					= 0x00000004,
			NIF_STATE				= 0x00000008,
			NIF_INFO				= 0x00000010,
			NIF_GUID				= 0x00000005
		};
	
		[Flags]
		protected enum NOTIFYICONdwState
		{
			NIS_HIDDEN				= 0x00000001,
			NIS_SHAREDICON			= 0x00000002
		};
	
		/// <summary>
		/// Public because BalloonDisplay takes it. NIIF_NOSOUND is ORed in when BalloonsUseSound is
		/// false, e.g. NIIF_WARNING 0x02 | 0x10 = 0x12.
		/// </summary>
		[Flags]
		public enum NOTIFYICONdwInfoFlags
		{
			NIIF_ERROR				= 0x00000003,
			NIIF_INFO				= 0x00000001,
			NIIF_NONE				= 0x00000000,
			NIIF_WARNING			= 0x00000002,
			NIIF_NOSOUND			= 0x00000010
		}

		[Flags]
		protected enum NOTIFYICONuVersion
		{
			NOTIFYICON_NORMAL		= 0x00000000,
			NOTIFYICON_VERSION		= 0x00000005
		};


		/// <summary>
		/// hwnd and uID, set in IconAdd, identify the icon for later modify and delete calls. Each
		/// method overwrites only the fields it changes, so earlier text such as szTip stays in the
		/// struct and goes out again whenever its flag is set.
		/// </summary>
		protected NOTIFYICONDATA	uNIF;

	
		// This is the API function we need to use in order to display an icon in a system tray.  
		// It returns FALSE if anything goes wrong.  The first parameter is used to indicate what 
		// type of notification we are giving.  Since we need to add an icon, we use the NIM_ADD 
		// member of the NOTIFYICONdwMessage enumeration.  The second parameter is a reference 
		// to our NOTIFYICONDATA structure. 

		[DllImport("shell32.dll", EntryPoint="Shell_NotifyIconA", ExactSpelling=true, CharSet=CharSet.Ansi)]
		protected static extern bool Shell_NotifyIcon(NOTIFYICONdwMessage dwMessage,
			ref NOTIFYICONDATA lpData);

		#endregion
	
		#region Events

		/// <summary>
		/// Re-raised from the handler form's events with this component as sender.
		/// </summary>
		public event MouseEventHandler			IconClick;
		public event MouseEventHandler			IconDoubleClick;
		public event MouseEventHandler			IconMouseDown;
		public event MouseEventHandler			IconMouseUp;
		public event MouseEventHandler			IconMouseMove;
		public event EventHandler				BalloonShow;
		public event EventHandler				BalloonHide;
		public event EventHandler				BalloonClick;
		public event EventHandler				BalloonTimeout;

		#endregion

		protected ContextMenu					_ContextMenu;
		protected Boolean						_DisplayMenuOnLeftClick = false;
		protected Boolean						_DisplayMenuOnRightClick = true;
		protected Icon							_Icon;
		protected string						_ToolTip = string.Empty;
		protected bool							_BalloonsUseSound = true;
		/// <summary>
		/// _IconVisible is the requested visibility; _IconVisibleForBalloonOnly marks an icon added
		/// only to carry a balloon; _IconDisplayed becomes true after a successful NIM_ADD and
		/// false after a successful NIM_DELETE.
		/// </summary>
		protected bool							_IconVisible = false;
		protected bool							_IconVisibleForBalloonOnly = false;
		protected bool							_IconDisplayed = false;
		
		protected frmMessageHandler				frmMsgHandler;
		/// <summary>
		/// Return value of the last shell call; only IconAdd and IconRemove act on it.
		/// </summary>
		protected bool							Result;
		#region ContextMenu

		[Description("The context menu to display when the icon is clicked.")]
		[Category("Behavior")]
		public ContextMenu						ContextMenu
		{
			get
			{
				return _ContextMenu;
			}

			set
			{
				_ContextMenu = value;
			}
		}

		#endregion

		#region BalloonsUseSound

		[DefaultValue(true)]
		[Category("Behavior")]
		[Description("Set to false to disable the notification sound when a notification balloon is displayed")]
		public bool BalloonsUseSound
		{
			get
			{
				return _BalloonsUseSound;
			}

			set
			{
				_BalloonsUseSound = value;
			}
		}

		#endregion

		#region Visible

		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("True if the Icon is Visible in the Notification Area")]
		public bool								Visible
		{
			get
			{
				return _IconVisible;
			}

			set
			{
				_IconVisible = value;

				// In design mode only the flag is stored. Turning visibility off also clears the
				// balloon-only mark through IconRemove, so a temporary balloon icon goes away as
				// well.
				if(!DesignMode)
					if(_IconVisible)
						IconAdd();
					else
						IconRemove();
			}
		}

		#endregion

		#region DisplayMenuOnLeftClick

		[Description("If true the Context Menu will be displayed when the Icon is left clicked")]
		[DefaultValue(false)]
		[Category("Behavior")]
		public bool								DisplayMenuOnLeftClick
		{
			get
			{
				return _DisplayMenuOnLeftClick;
			}

			set
			{
				_DisplayMenuOnLeftClick = value;
			}
		}

		#endregion

		#region DisplayMenuOnRightClick

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("If true the Context Menu will be displayed when the Icon is right clicked")]
		public bool								DisplayMenuOnRightClick
		{
			get
			{
				return _DisplayMenuOnRightClick;
			}

			set
			{
				_DisplayMenuOnRightClick = value;
			}
		}

		#endregion

		#region Icon

		[Category("Appearance")]
		[Description("The Icon to display in the Notification Area")]
		public Icon								Icon
		{
			get
			{
				return _Icon;
			}
		
			set
			{
				
				_Icon = value;
				// When the icon is not yet displayed, nothing is sent; IconAdd later reads _Icon
				// itself.
				IconSet();
			}
		}

		#endregion

		#region ToolTip

		[Category("Appearance")]
		[Description("The Tooltip to display when the Cursor hovers over the Icon")]
		public string							Tooltip
		{
			get
			{
				return _ToolTip;
			}
		
			set
			{
				_ToolTip = value;
				ToolTipSet();
			}
		}

		#endregion

		#region IconPosition

		[Description("The position of the Icon in screen co-ordinates")]
		public Point							IconPosition
		{
			get
			{
				// The screen position recorded by the handler at the last button press or
				// double-click; it is (0,0) until the first one.
				return frmMsgHandler.IconPosition;
			}
		}

		#endregion

		#region Boilerplate (TM)

		public NotificationAreaIcon() 
		{
			InitializeComponent();
			ConstructorInternal();
		}

		public NotificationAreaIcon(System.ComponentModel.IContainer container)
		{
			// Registering with the container lets the container dispose this component, which
			// reaches the Dispose below through IDisposable.
			container.Add(this);
			InitializeComponent();
			ConstructorInternal();
		}

		/// <summary>
		/// Must run after the handler form exists, because IconAdd reads its Handle. With the
		/// defaults, Visible and the balloon mark are both false, so this IconAdd returns without
		/// adding; the icon appears once Visible is set to true.
		/// </summary>
		private void ConstructorInternal()
		{
			frmMsgHandler						= new frmMessageHandler();

			frmMsgHandler.WindowMessageCustom	= WM_TRAY;
			frmMsgHandler.IconClick				+= new MouseEventHandler(frmMsgHandler_IconClick);
			frmMsgHandler.IconDoubleClick		+= new MouseEventHandler(frmMsgHandler_IconDoubleClick);
			frmMsgHandler.IconMouseDown			+= new MouseEventHandler(frmMsgHandler_IconMouseDown);
			frmMsgHandler.IconMouseUp			+= new MouseEventHandler(frmMsgHandler_IconMouseUp);
			frmMsgHandler.IconMouseMove			+= new MouseEventHandler(frmMsgHandler_IconMouseMove);
			frmMsgHandler.BalloonShow			+= new EventHandler(frmMsgHandler_BalloonShow);
			frmMsgHandler.BalloonHide			+= new EventHandler(frmMsgHandler_BalloonHide);
			frmMsgHandler.BalloonClick			+= new EventHandler(frmMsgHandler_BalloonClick);
			frmMsgHandler.BalloonTimeout		+= new EventHandler(frmMsgHandler_BalloonTimeout);
			// Closing the hidden window disposes the component, which removes the icon.
			frmMsgHandler.Closing				+= new CancelEventHandler(frmMsgHandler_Closing);

			if(!DesignMode)
				IconAdd();
		}
		#endregion

		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#region Helper Functions

		/// <summary>
		/// Clicks arrive on button release. Each button is checked on its own setting; the middle
		/// button never opens the menu. The menu is shown before IconClick subscribers run.
		/// </summary>
		private void frmMsgHandler_IconClick(object sender, MouseEventArgs mea)
		{
			if((mea.Button == MouseButtons.Left) && _DisplayMenuOnLeftClick)
				ContextMenuDisplay();

			if((mea.Button == MouseButtons.Right) && _DisplayMenuOnRightClick)
				ContextMenuDisplay();

			if(IconClick != null)
				IconClick(this, mea);
		}

		private void frmMsgHandler_IconDoubleClick(object sender, MouseEventArgs mea)
		{
			if(IconDoubleClick != null)
				IconDoubleClick(this, mea);
		}


		private void frmMsgHandler_IconMouseDown(object sender, MouseEventArgs mea)
		{
			if(IconMouseDown != null)
				IconMouseDown(this, mea);
		}

		private void frmMsgHandler_IconMouseUp(object sender, MouseEventArgs mea)
		{
			if(IconMouseUp != null)
				IconMouseUp(this, mea);
		}

		private void frmMsgHandler_IconMouseMove(object sender, MouseEventArgs mea)
		{
			if(IconMouseMove != null)
				IconMouseMove(this, mea);
		}

		private void frmMsgHandler_BalloonShow(object sender, EventArgs e)
		{
			if(BalloonShow != null)
				BalloonShow(this, e);
		}

		/// <summary>
		/// A balloon on an icon added only for it has ended, so the temporary icon is removed
		/// before subscribers run.
		/// </summary>
		private void frmMsgHandler_BalloonHide(object sender, EventArgs e)
		{
			if(_IconVisibleForBalloonOnly)
				IconRemove();

			if(BalloonHide != null)
				BalloonHide(this, e);
		}

		/// <summary>
		/// Same cleanup when the user clicks the balloon.
		/// </summary>
		private void frmMsgHandler_BalloonClick(object sender, EventArgs e)
		{
			if(_IconVisibleForBalloonOnly)
				IconRemove();

			if(BalloonClick != null)
				BalloonClick(this, e);
		}

		/// <summary>
		/// Same cleanup when the balloon times out.
		/// </summary>
		private void frmMsgHandler_BalloonTimeout(object sender, EventArgs e)
		{
			if(_IconVisibleForBalloonOnly)
				IconRemove();

			if(BalloonTimeout != null)
				BalloonTimeout(this, e);
		}

		/// <summary>
		/// Subscribed as a CancelEventHandler; method-group contravariance lets the EventArgs
		/// parameter accept CancelEventArgs. The close is not cancelled.
		/// </summary>
		private void frmMsgHandler_Closing(object sender, EventArgs e)
		{
			this.Dispose();
		}

		#endregion

		#region Use Win32 API to do stuff

		/// <summary>
		/// Flags only NIF_TIP, so a modify changes the tooltip and leaves the icon and the callback
		/// as they are.
		/// </summary>
		protected void ToolTipSet()
		{
			uNIF.uFlags							= NOTIFYICONuFlags.NIF_TIP;
			uNIF.uVersion						= NOTIFYICONuVersion.NOTIFYICON_VERSION;
			uNIF.szTip							= _ToolTip;
			uNIF.cbSize							= Marshal.SizeOf(uNIF);

			// While the icon is not yet shown the tooltip is only stored in the structure; the
			// shell call is skipped, and IconAdd sends it with the icon.
			if(_IconDisplayed)
				Result = Shell_NotifyIcon(NOTIFYICONdwMessage.NIM_MODIFY, ref uNIF);
		}


		/// <summary>
		/// Flags only NIF_ICON, so the shell swaps the image and keeps the tooltip.
		/// </summary>
		protected void IconSet()
		{
			uNIF.uFlags							= NOTIFYICONuFlags.NIF_ICON;
			uNIF.uVersion						= NOTIFYICONuVersion.NOTIFYICON_VERSION;
			// Setting Icon to null sends no icon handle.
			uNIF.hIcon							= _Icon == null ? IntPtr.Zero : _Icon.Handle;
			uNIF.cbSize							= Marshal.SizeOf(uNIF);

			if(_IconDisplayed)
			{
				Result = Shell_NotifyIcon(NOTIFYICONdwMessage.NIM_MODIFY, ref uNIF);
			}
		}

		/// <summary>
		/// If the icon is not shown yet, it is marked balloon-only and added; the balloon end
		/// handlers then remove it. hwnd, uID and the callback are set again so that the modify
		/// targets the icon IconAdd registered. For example, (NIIF_INFO, "Done", "Copied") with
		/// sound off sends dwInfoFlags 0x01 | 0x10 = 0x11, and the title and text fill the 64- and
		/// 256-character buffers.
		/// </summary>
		public void BalloonDisplay(NOTIFYICONdwInfoFlags pIconType, string pstrTitle, string pstrMessage)
		{
			if(!_IconDisplayed)
			{
				_IconVisibleForBalloonOnly		= true;
				IconAdd();
			}
			
			uNIF.hwnd							= frmMsgHandler.Handle;
			uNIF.uID							= 1;
			// Without an Icon the balloon shows on the icon added without one.
			uNIF.hIcon							= _Icon == null ? IntPtr.Zero : _Icon.Handle;
			uNIF.uCallbackMessage				= (IntPtr)WM_TRAY;
			uNIF.uFlags							= NOTIFYICONuFlags.NIF_INFO;
			uNIF.uVersion						= NOTIFYICONuVersion.NOTIFYICON_VERSION;
			uNIF.szInfoTitle					= pstrTitle;
			uNIF.szInfo							= pstrMessage;
			if(_BalloonsUseSound) {
				uNIF.dwInfoFlags				= pIconType;				
			} else {
				uNIF.dwInfoFlags				= pIconType | NOTIFYICONdwInfoFlags.NIIF_NOSOUND;
			}
			uNIF.cbSize							= Marshal.SizeOf(uNIF);

			Result = Shell_NotifyIcon(NOTIFYICONdwMessage.NIM_MODIFY, ref uNIF);
		}
		#endregion


		#region Context Menu

		/// <summary>
		/// ContextMenu.Show takes a point relative to the given control, so the screen position is
		/// converted to the hidden form's client coordinates. Nothing happens without a menu or
		/// while the icon is not displayed.
		/// </summary>
		public void ContextMenuDisplay()
		{
			if(ContextMenu != null)
				if(_IconDisplayed)
					ContextMenu.Show(frmMsgHandler, frmMsgHandler.PointToClient(IconPosition));
		}

		#endregion


		#region Icon Add/Remove

		public void IconAdd()
		{
			// Adding twice is a no-op, so repeated Visible = true does not create a second icon; a
			// temporary icon that is now wanted permanently loses its balloon-only mark.
			if(_IconDisplayed)
			{
				if(_IconVisible)
					_IconVisibleForBalloonOnly	= false;
				return;
			}

			// Nothing to add unless Visible or a pending balloon asked for it.
			if(!_IconVisible && !_IconVisibleForBalloonOnly)
				return;

			// The shell checks cbSize against the structure version, so it is recomputed from the
			// marshaled size before each call.
			uNIF.cbSize							= Marshal.SizeOf(uNIF);
			uNIF.hwnd							= frmMsgHandler.Handle;
			uNIF.uID							= 1;
			// NIF_TIP is included so a tooltip stored earlier by ToolTipSet goes out with the add.
			uNIF.uFlags							= NOTIFYICONuFlags.NIF_ICON | NOTIFYICONuFlags.NIF_MESSAGE | NOTIFYICONuFlags.NIF_TIP;
			uNIF.uCallbackMessage				= (IntPtr)WM_TRAY;
			uNIF.uVersion						= NOTIFYICONuVersion.NOTIFYICON_VERSION;

			// With no Icon, hIcon keeps whatever the struct already holds: zero at first, or the
			// value left by IconSet or an earlier add.
			if(_Icon != null)
				uNIF.hIcon						= _Icon.Handle;

			Result = Shell_NotifyIcon(NOTIFYICONdwMessage.NIM_ADD, ref uNIF);
			// On failure _IconDisplayed stays false, so IconSet and ToolTipSet keep skipping the
			// shell and a later IconAdd can try again.
			if(Result)
			{
				_IconDisplayed					= true;

				// If Visible is true while the balloon mark is set, the mark is cleared so that
				// the end of the balloon does not remove a wanted icon.
				if(_IconVisible && _IconVisibleForBalloonOnly)
					_IconVisibleForBalloonOnly	= false;
			}
		}

		/// <summary>
		/// NIM_DELETE reuses the hwnd and uID left in uNIF by IconAdd. The flags are cleared only
		/// on success, so a failed delete can be retried.
		/// </summary>
		public void IconRemove()
		{
			if(!_IconDisplayed)
				return;

			uNIF.cbSize							= Marshal.SizeOf(uNIF);
			Result = Shell_NotifyIcon(NOTIFYICONdwMessage.NIM_DELETE, ref uNIF);
			if(Result)
			{
				_IconDisplayed					= false;
				_IconVisibleForBalloonOnly		= false;
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Because the class lists IDisposable again, this new method becomes the interface's
		/// implementation, so container disposal also runs it. The icon is removed before the
		/// window whose handle identifies it is closed.
		/// </summary>
		public new void Dispose()
		{
			IconRemove();
			frmMsgHandler.Close();
			frmMsgHandler.Dispose();
			base.Dispose();
		}

		#endregion

		#region frmMessageHandler Class

		public partial class frmMessageHandler : Form
		{
			/// <summary>
			/// Set by the owner to WM_TRAY.
			/// </summary>
			public int							WindowMessageCustom;
			private Point						_pointIcon;

			#region Win32 API
			/// <summary>
			/// Returns the cursor position, in screen coordinates, for the last message retrieved,
			/// packed into one int.
			/// </summary>
			[DllImport("user32", CharSet = CharSet.Auto)]
			public static extern int GetMessagePos();
			#endregion

			#region Events
			public event MouseEventHandler		IconClick;
			public event MouseEventHandler		IconDoubleClick;
			public event MouseEventHandler		IconMouseDown;
			public event MouseEventHandler		IconMouseUp;
			public event MouseEventHandler		IconMouseMove;
			public event EventHandler			BalloonShow;
			public event EventHandler			BalloonHide;
			public event EventHandler			BalloonClick;
			public event EventHandler			BalloonTimeout;
			#endregion

			public frmMessageHandler()
			{

				this.StartPosition				= FormStartPosition.Manual;
				this.WindowState				= FormWindowState.Minimized;
				this.Text						= "NotificationAreaIcon";
				this.ShowInTaskbar				= false;


				this.Location					= new Point(100, 100);
				this.Size						= new Size(200, 50);

				// Showing the window creates its handle, which uNIF.hwnd needs and to which the
				// shell posts callbacks. It stays minimized and out of the taskbar.
				this.Show();
			}

			public Point						IconPosition
			{
				get
				{
					return _pointIcon;
				}
			}

			/// <summary>
			/// Stores the cursor position of the current message: x in the low word, y in the high
			/// word, each a signed 16-bit value.
			/// </summary>
			private void SetIconLocation()
			{
				int pos							= GetMessagePos();
				// For example, pos 0x01900320 gives (800, 400); a low word of 0xFFF6 casts to -10,
				// for a monitor left of the primary one.
				_pointIcon						= new Point((short)(pos & 0xFFFF), (short)(pos >> 16));
			}

			/// <summary>
			/// For WM_TRAY the lParam carries either a mouse message or a balloon code. The balloon
			/// codes are cast to the same enum so one switch handles both. Every message, including
			/// WM_TRAY, still goes on to base.WndProc.
			/// </summary>
			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				switch(m.Msg)
				{
					case WM_TRAY:

						WindowMessage mouseEvent	= (WindowMessage) m.LParam.ToInt32();
						switch (mouseEvent)
						{
							case (WindowMessage) BalloonMessages.NIN_BALLOONUSERCLICK:
								Console.WriteLine("!{0} NIN_BALLOONUSERCLICK", DateTime.Now);
								OnBalloonClick();
							    break;
							case (WindowMessage) BalloonMessages.NIN_BALLOONTIMEOUT:
								Console.WriteLine("!{0} NIN_BALLOONTIMEOUT", DateTime.Now);
								OnBalloonTimeout();
							    break;
							case (WindowMessage) BalloonMessages.NIN_BALLOONHIDE:
								Console.WriteLine("!{0} NIN_BALLOONHIDE", DateTime.Now);
								OnBalloonHide();
							    break;
							case (WindowMessage) BalloonMessages.NIN_BALLOONSHOW:
								Console.WriteLine("!{0} NIN_BALLOONSHOW", DateTime.Now);
								OnBalloonShow();
							    break;
							// Moves do not read the cursor; they report the position stored at the
							// last press.
							case WindowMessage.WM_MOUSEMOVE:
								OnIconMouseMove(MouseButtons.None, 0, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_RBUTTONDOWN:
								SetIconLocation();
								Console.WriteLine("!{0} WM_RBUTTONDOWN", DateTime.Now);
								OnIconMouseDown(MouseButtons.Right, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							// A release raises MouseUp and then Click, reusing the position from
							// the matching press. The left and middle buttons follow the same
							// pattern.
							case WindowMessage.WM_RBUTTONUP:
								Console.WriteLine("!{0} WM_RBUTTONUP", DateTime.Now);
								OnIconMouseUp(MouseButtons.Right, 1, _pointIcon.X, _pointIcon.Y, 0);
								OnIconClick(MouseButtons.Right, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							// Double-clicks refresh the position and report a click count of 2.
							case WindowMessage.WM_RBUTTONDBLCLK:
								SetIconLocation();
								Console.WriteLine("!{0} WM_RBUTTONDBLCLK", DateTime.Now);
								OnIconDoubleClick(MouseButtons.Right, 2, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_LBUTTONDOWN:
								SetIconLocation();
								Console.WriteLine("!{0} WM_LBUTTONDOWN", DateTime.Now);
								OnIconMouseDown(MouseButtons.Left, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_LBUTTONUP:
								OnIconMouseUp(MouseButtons.Left, 1, _pointIcon.X, _pointIcon.Y, 0);
								OnIconClick(MouseButtons.Left, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_LBUTTONDBLCLK:
								SetIconLocation();
								Console.WriteLine("!{0} WM_LBUTTONDBLCLK", DateTime.Now);
								OnIconDoubleClick(MouseButtons.Left, 2, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_MBUTTONDOWN:
								SetIconLocation();
								Console.WriteLine("!{0} WM_MBUTTONDOWN", DateTime.Now);
								OnIconMouseDown(MouseButtons.Middle, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_MBUTTONUP:
								Console.WriteLine("!{0} WM_MBUTTONUP", DateTime.Now);
								OnIconMouseUp(MouseButtons.Middle, 1, _pointIcon.X, _pointIcon.Y, 0);
								OnIconClick(MouseButtons.Middle, 1, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							case WindowMessage.WM_MBUTTONDBLCLK:
								SetIconLocation();
								Console.WriteLine("!{0} WM_MBUTTONDBLCLK", DateTime.Now);
								OnIconDoubleClick(MouseButtons.Middle, 2, _pointIcon.X, _pointIcon.Y, 0);
							    break;
							default:
								// Any other callback code is only written to the console.
								Console.WriteLine("!{0} 0x0500 wParam: {1} lParam: {2}", DateTime.Now, m.WParam, m.LParam);
							break;
						}
						
						break;

					default:
						break;
				}

				base.WndProc(ref m);
			}

			#region Fire Events

			/// <summary>
			/// Each On method builds MouseEventArgs from its arguments and does nothing when no
			/// handler is attached; the outer component's handlers re-raise them.
			/// </summary>
			public void OnIconClick(MouseButtons button, int clicks, int x, int y, int delta)
			{
				if(IconClick != null)
				{
					IconClick(this, new MouseEventArgs(button, clicks, x, y, delta));
				}
			}

			public void OnIconDoubleClick(MouseButtons button, int clicks, int x, int y, int delta)
			{
				if(IconDoubleClick != null)
				{
					IconDoubleClick(this, new MouseEventArgs(button, clicks, x, y, delta));
				}
			}

			public void OnIconMouseDown(MouseButtons button, int clicks, int x, int y, int delta)
			{
				if(IconMouseDown != null)
				{
					IconMouseDown(this, new MouseEventArgs(button, clicks, x, y, delta));
				}
			}

			public void OnIconMouseUp(MouseButtons button, int clicks, int x, int y, int delta)
			{
				if(IconMouseUp != null)
				{
					IconMouseUp(this, new MouseEventArgs(button, clicks, x, y, delta));
				}
			}

			public void OnIconMouseMove(MouseButtons button, int clicks, int x, int y, int delta)
			{
				if(IconMouseMove != null)
				{
					IconMouseMove(this, new MouseEventArgs(button, clicks, x, y, delta));
				}
			}

			/// <summary>
			/// The balloon On methods pass fresh empty EventArgs; the outer handlers may remove a
			/// temporary icon before re-raising.
			/// </summary>
			public void OnBalloonShow()
			{
				if(BalloonShow != null)
				{
					BalloonShow(this, new EventArgs());
				}
			}

			public void OnBalloonHide()
			{
				if(BalloonHide != null)
				{
					BalloonHide(this, new EventArgs());
				}
			}

			public void OnBalloonClick()
			{
				if(BalloonClick != null)
				{
					BalloonClick(this, new EventArgs());
				}
			}

			public void OnBalloonTimeout()
			{
				if(BalloonTimeout != null)
				{
					BalloonTimeout(this, new EventArgs());
				}
			}

			#endregion
		}
		#endregion
	}
}
