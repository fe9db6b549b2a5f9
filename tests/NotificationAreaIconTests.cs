/*
 * Tests for NotificationAreaIcon that read its protected shell state through the Probe subclass
 * and drive real mouse input with the xdotool command. Events arrive as window messages on the
 * test thread, so each test pumps that thread with PumpUntil until its condition holds or five
 * seconds pass. The assembly attribute runs the tests one at a time, and almost every test
 * disposes its container when it ends.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RAD.Windows;
using Xunit;

// The tests share one screen and one stand-in shell.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NotificationAreaIconTests
{
	// Reads what the shell answered from the component's own state.
	class Probe : NotificationAreaIcon
	{
		public Probe(IContainer container) : base(container) { }
		/// <summary>
		/// Each property exposes a protected member of the base class; ShellResult can also be set,
		/// so a test can reset it before a call and see whether that call changed it.
		/// </summary>
		public bool Displayed { get { return _IconDisplayed; } }
		public bool ForBalloonOnly { get { return _IconVisibleForBalloonOnly; } }
		public bool ShellResult { get { return Result; } set { Result = value; } }
		public IntPtr ShellIcon { get { return uNIF.hIcon; } }
		public string ShellTip { get { return uNIF.szTip; } }
		public int ShellInfoFlags { get { return (int)uNIF.dwInfoFlags; } }
		public int ShellFlags { get { return (int)uNIF.uFlags; } }
		public Form Handler { get { return frmMsgHandler; } }
	}

	/// <summary>
	/// Returns a probe that already shows the application icon, which most tests start from.
	/// </summary>
	static Probe Shown(IContainer container)
	{
		Probe icon = new Probe(container);
		icon.Icon = SystemIcons.Application;
		icon.Visible = true;
		return icon;
	}

	/// <summary>
	/// Runs xdotool and waits for it to exit; its exit code is not checked.
	/// </summary>
	static void Xdotool(string arguments)
	{
		using (Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
			p.WaitForExit();
	}

	static void Click(string window, string button)
	{
		// --sync waits until a visible window with this name exists, and %1 refers to the first
		// window found; the pointer moves 5,5 inside it and clicks. The button argument can carry
		// extra click options, such as --repeat 2.
		Xdotool("search --sync --onlyvisible --name \"" + window + "\" mousemove --window %1 5 5 click " + button);
	}

	/// <summary>
	/// Calls DoEvents every 10 ms so queued messages reach the component and raise its events; done
	/// is checked once more after the loop, so a condition met right at the deadline still passes.
	/// </summary>
	static bool PumpUntil(Func<bool> done)
	{
		DateTime deadline = DateTime.Now.AddSeconds(5);
		while (!done() && DateTime.Now < deadline)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return done();
	}

	[Fact]
	public void VisibleAddsTheIconOnceAndHidingRemovesIt()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			Assert.True(icon.Displayed);
			// Visible starts false, so the designer must write Visible = true.
			Assert.True(TypeDescriptor.GetProperties(icon)["Visible"].ShouldSerializeValue(icon));

			// Showing an icon that is already shown and adding it again must still leave
			// ShellResult true.
			icon.Visible = true;
			icon.IconAdd();
			Assert.True(icon.ShellResult);

			// Once Visible is false, IconAdd must not bring the icon back.
			icon.Visible = false;
			Assert.False(icon.Displayed);
			icon.IconAdd();
			Assert.False(icon.Displayed);
		}
	}

	[Fact]
	public void DisposingOrClosingTheHandlerWindowRemovesTheIcon()
	{
		// There is no using block here, because disposing the container is what the first case
		// tests; in the second case only closing the handler form removes the icon.
		Container container = new Container();
		Probe disposed = Shown(container);
		container.Dispose();
		Assert.False(disposed.Displayed);

		Probe closed = Shown(new Container());
		closed.Handler.Close();
		Assert.False(closed.Displayed);
	}

	[Fact]
	public void TooltipAndIconReachTheShellOnlyWhileShown()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			// ShellResult is reset to false before each change, so the asserts show that the
			// setter made a new shell call.
			icon.ShellResult = false;
			icon.Tooltip = "shown";
			Assert.True(icon.ShellResult);
			icon.ShellResult = false;
			icon.Icon = SystemIcons.Warning;
			Assert.True(icon.ShellResult);
			Assert.Equal(SystemIcons.Warning.Handle, icon.ShellIcon);

			// While the icon is hidden, the tooltip is only stored; once the icon is shown again,
			// the flags must include NIF_TIP (0x04).
			icon.Visible = false;
			icon.ShellResult = true;
			icon.Tooltip = "hidden";
			Assert.True(icon.ShellResult);
			Assert.Equal("hidden", icon.ShellTip);
			icon.Visible = true;
			Assert.Equal(0x04, icon.ShellFlags & 0x04);
		}
	}

	[Fact]
	public void BalloonWithoutIconAddsATemporaryOneUntilItTimesOut()
	{
		// The test sets this variable to 300 so its balloon ends sooner, and it is cleared in
		// finally even when an assert fails.
		Environment.SetEnvironmentVariable("BALLOON_TIMEOUT_MS", "300");
		try
		{
			using (Container container = new Container())
			{
				Probe icon = new Probe(container);
				icon.Icon = SystemIcons.Application;
				icon.BalloonsUseSound = false;
				bool shown = false, timedOut = false;
				icon.BalloonShow += delegate { shown = true; };
				icon.BalloonTimeout += delegate { timedOut = true; };

				icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_WARNING, "title", "text");
				Assert.True(icon.Displayed);
				Assert.True(icon.ShellResult);
				// 0x12 is NIIF_WARNING (0x02) combined with NIIF_NOSOUND (0x10), because
				// BalloonsUseSound was set to false.
				Assert.Equal(0x12, icon.ShellInfoFlags);

				Assert.True(PumpUntil(() => timedOut));
				Assert.True(shown);
				Assert.False(icon.Displayed);

				// Made visible while its balloon shows, the icon stays after the balloon.
				timedOut = false;
				// This time Visible is set while the balloon shows, so the icon must not be
				// removed when the timeout comes.
				icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_INFO, "title", "text");
				icon.Visible = true;
				Assert.True(PumpUntil(() => timedOut));
				Assert.True(icon.Displayed);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("BALLOON_TIMEOUT_MS", null);
		}
	}

	[Fact]
	public void ClickedBalloonRemovesTheTemporaryIcon()
	{
		using (Container container = new Container())
		{
			Probe icon = new Probe(container);
			icon.Icon = SystemIcons.Application;
			bool clicked = false;
			icon.BalloonClick += delegate { clicked = true; };

			icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_INFO, "title", "text");
			// 0x01 is NIIF_INFO alone, because sound was not turned off here.
			Assert.Equal(0x01, icon.ShellInfoFlags);
			Click("tray balloon", "1");

			Assert.True(PumpUntil(() => clicked));
			Assert.False(icon.Displayed);
		}
	}

	[Fact]
	public void BalloonOnAShownIconKeepsItAndAReplacedOneRaisesHide()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			int shows = 0;
			bool hidden = false;
			icon.BalloonShow += delegate { shows++; };
			icon.BalloonHide += delegate { hidden = true; };

			// The second balloon replaces the first, which raises BalloonHide, and both balloons
			// count as shows.
			icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_INFO, "first", "text");
			icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_INFO, "second", "text");

			Assert.True(PumpUntil(() => hidden && shows == 2));
			Assert.False(icon.ForBalloonOnly);
			Assert.True(icon.Displayed);
		}
	}

	[Fact]
	public void ClicksRaiseMouseEventsWithTheButtonAndThePressPosition()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			string seen = "";
			MouseEventArgs click = null;
			icon.IconMouseMove += delegate { seen += "move "; };
			icon.IconMouseDown += delegate(object sender, MouseEventArgs e) { seen += "down " + e.Button + " "; };
			icon.IconMouseUp += delegate(object sender, MouseEventArgs e) { seen += "up " + e.Button + " "; };
			icon.IconClick += delegate(object sender, MouseEventArgs e) { seen += "click " + e.Button; click = e; };

			foreach (MouseButtons button in new[] { MouseButtons.Left, MouseButtons.Middle, MouseButtons.Right })
			{
				seen = "";
				click = null;
				// Parking the pointer at 0,0 makes its move onto the icon raise IconMouseMove
				// before the press, which the expected sequence begins with.
				Xdotool("mousemove 0 0");
				Click("tray icon", button == MouseButtons.Left ? "1" : button == MouseButtons.Middle ? "2" : "3");

				Assert.True(PumpUntil(() => click != null), seen);
				Assert.Equal("move down " + button + " up " + button + " click " + button, seen);
				// IconPosition must match the cursor, and the click must report that same position
				// as its location.
				Assert.Equal(Cursor.Position, icon.IconPosition);
				Assert.Equal(icon.IconPosition, click.Location);
			}
		}
	}

	[Fact]
	public void SecondPressRaisesIconDoubleClick()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			MouseEventArgs doubleClick = null;
			icon.IconDoubleClick += delegate(object sender, MouseEventArgs e) { doubleClick = e; };

			// Two left clicks 80 ms apart must arrive as one IconDoubleClick with Clicks equal to
			// 2.
			Click("tray icon", "--repeat 2 --delay 80 1");

			Assert.True(PumpUntil(() => doubleClick != null));
			Assert.Equal(MouseButtons.Left, doubleClick.Button);
			Assert.Equal(2, doubleClick.Clicks);
		}
	}

	[Fact]
	public void ContextMenuPopsUpOnRightClickAndOnLeftClickOnlyWhenAsked()
	{
		using (Container container = new Container())
		{
			Probe icon = Shown(container);
			int popups = 0, clicks = 0, chosen = 0;
			bool open = false;
			icon.ContextMenu = new ContextMenu(new[] { new MenuItem("item", delegate { chosen++; }) });
			// Show does not return until the menu closes: its item is clicked, where it is shown,
			// again until it closes (a click that comes too early is lost).
			icon.ContextMenu.Popup += delegate
			{
				popups++;
				open = true;
				// A background thread clicks the menu window every 0.3 s, up to 20 times, until
				// the IconClick handler sets open to false.
				new Thread(() =>
				{
					for (int i = 0; i < 20 && open; i++)
						Xdotool("search --onlyvisible --name \"Menu PopUp\" sleep 0.3 mousemove --window %1 5 5 click 1");
				}) { IsBackground = true }.Start();
			};
			icon.IconClick += delegate { open = false; clicks++; };

			// A right click must pop up the menu once, raise IconClick and choose the item.
			Click("tray icon", "3");
			Assert.True(PumpUntil(() => clicks == 1));
			Assert.Equal(1, popups);
			Assert.True(PumpUntil(() => chosen == 1));

			// A left click raises IconClick but shows no menu until DisplayMenuOnLeftClick is
			// true.
			Click("tray icon", "1");
			Assert.True(PumpUntil(() => clicks == 2));
			Assert.Equal(1, popups);

			icon.DisplayMenuOnLeftClick = true;
			Click("tray icon", "1");
			Assert.True(PumpUntil(() => clicks == 3));
			Assert.Equal(2, popups);

			// ContextMenuDisplay on a hidden icon must not pop up the menu.
			icon.Visible = false;
			icon.ContextMenuDisplay();
			Assert.Equal(2, popups);
		}
	}
}
