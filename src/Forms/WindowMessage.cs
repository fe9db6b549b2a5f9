// Windows API wrapper types
namespace RAD.Windows.Forms
{
	namespace Win32API
	{


		/// <summary>
		/// Mouse messages the shell reports in lParam of the tray callback.
		/// </summary>
		public enum WindowMessage{WM_MOUSEMOVE = 0x0200,
			WM_LBUTTONDOWN = 0x0201,
			WM_LBUTTONUP = 0x0202,
			WM_LBUTTONDBLCLK = 0x0203,
			WM_RBUTTONDOWN = 0x0204,
			WM_RBUTTONUP = 0x0205,
			WM_RBUTTONDBLCLK = 0x0206,
			WM_MBUTTONDOWN = 0x0207,
			WM_MBUTTONUP = 0x0208,
			WM_MBUTTONDBLCLK = 0x0209
			}
	}
}
