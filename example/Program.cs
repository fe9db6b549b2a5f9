// Example: an icon in the notification area with a tooltip, a context menu and a balloon,
// printing each of the component's events.
// Usage: Example.exe [tooltip] [balloon title] [balloon text]
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RAD.Windows;

/// <summary>
/// Shows a notification-area icon with a tooltip, a two-item context menu and an info balloon, and
/// writes each mouse and balloon event it raises to the console until Exit is chosen.
/// </summary>
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		// Each optional argument falls back to its own default, so running with no arguments still
		// shows a tooltip and a balloon; a balloon title needs at least two arguments.
		string tooltip = args.Length > 0 ? args[0] : "NotificationAreaIcon example";
		string title = args.Length > 1 ? args[1] : "Hello";
		string text = args.Length > 2 ? args[2] : "A balloon from the example.";

		Container container = new Container();
		NotificationAreaIcon icon = new NotificationAreaIcon(container);
		icon.Icon = SystemIcons.Application;
		icon.Visible = true;
		icon.Tooltip = tooltip;
		// The Show balloon item reuses the title and text read at startup and always asks for the
		// info style.
		icon.ContextMenu = new ContextMenu(new MenuItem[] {
			new MenuItem("Show balloon", delegate { icon.BalloonDisplay(NotificationAreaIcon.NOTIFYICONdwInfoFlags.NIIF_INFO, title, text); }),
			new MenuItem("Exit", delegate { Application.Exit(); })
		});

		icon.IconMouseDown += delegate(object sender, MouseEventArgs e) { Print("IconMouseDown", e); };
		icon.IconMouseUp += delegate(object sender, MouseEventArgs e) { Print("IconMouseUp", e); };
		icon.IconClick += delegate(object sender, MouseEventArgs e) { Print("IconClick", e); };
		icon.IconDoubleClick += delegate(object sender, MouseEventArgs e) { Print("IconDoubleClick", e); };
		icon.IconMouseMove += delegate(object sender, MouseEventArgs e) { Print("IconMouseMove", e); };
		icon.BalloonShow += delegate { Console.WriteLine("BalloonShow"); };
		icon.BalloonHide += delegate { Console.WriteLine("BalloonHide"); };
		icon.BalloonClick += delegate { Console.WriteLine("BalloonClick"); };
		icon.BalloonTimeout += delegate { Console.WriteLine("BalloonTimeout"); };

		// With no form passed, Run keeps pumping messages until Application.Exit, which only the
		// Exit menu item calls here; the icon, created with this container, is disposed only after
		// the loop ends.
		Application.Run();
		container.Dispose();
	}

	/// <summary>
	/// Prints the event name with the button, the click count and the X,Y position carried by the
	/// event arguments.
	/// </summary>
	static void Print(string name, MouseEventArgs e)
	{
		Console.WriteLine("{0} button={1} clicks={2} at {3},{4}", name, e.Button, e.Clicks, e.X, e.Y);
	}
}
