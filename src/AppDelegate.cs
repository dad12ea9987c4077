/*
 * Creates the main window controller when launching finishes, shows its window in front and
 * centers it, and quits the application once its last window is closed.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Telbemex
{
	[Register ("AppDelegate")]
	public partial class AppDelegate : NSApplicationDelegate
	{
		MainWindowController mainWindowController;
		
		public AppDelegate ()
		{
		}
		
		public override void FinishedLaunching (NSObject notification)
		{
			// The controller is kept in a field so it stays referenced while the app runs.
			mainWindowController = new MainWindowController ();
			mainWindowController.Window.MakeKeyAndOrderFront (this);
			mainWindowController.Window.Center();
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}
	}
}
