// Windows API wrapper types
namespace RAD.Windows.Forms
{
	namespace Win32API
	{


		/// <summary>
		/// Codes the shell passes in the callback's lParam for balloon events, offset from WM_USER;
		/// WndProc matches them.
		/// </summary>
		public enum BalloonMessages{NIN_BALLOONSHOW = 0x0400 + 2,
			NIN_BALLOONHIDE = 0x0400 + 3,
			NIN_BALLOONTIMEOUT = 0x0400 + 4,
			NIN_BALLOONUSERCLICK = 0x0400 + 5
			}
	}
}
