/*
 * Entry point that initializes the Cocoa application and runs its main loop.
 */
namespace Telbemex
{
	class MainClass
	{
		static void Main (string[] args)
		{
			MonoMac.AppKit.NSApplication.Init ();
			MonoMac.AppKit.NSApplication.Main (args);
		}
	}
}
