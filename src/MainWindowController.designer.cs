using MonoMac.Foundation;

namespace Telbemex
{
	partial class MainWindowController
	{
		[Outlet]
		MonoMac.AppKit.NSTextField progressLabel { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField firstListTextBox { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField secondListTextBox { get; set; }

		[Outlet]
		MonoMac.AppKit.NSTextField outputFileTextBox { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton startButton { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton zipOutput { get; set; }

		[Outlet]
		MonoMac.AppKit.NSMatrix radioMatrix { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButtonCell matchingCell { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButtonCell nonMatchingCell { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton openFile { get; set; }

		[Outlet]
		MonoMac.AppKit.NSButton openFolder { get; set; }

		[Action ("firstButtonClicked:")]
		partial void firstButtonClicked (MonoMac.AppKit.NSButton sender);

		[Action ("secondButtonClicked:")]
		partial void secondButtonClicked (MonoMac.AppKit.NSButton sender);

		[Action ("saveButtonClicked:")]
		partial void saveButtonClicked (MonoMac.AppKit.NSButton sender);

		[Action ("openFileClicked:")]
		partial void openFileClicked (MonoMac.AppKit.NSButton sender);

		[Action ("openFolderClicked:")]
		partial void openFolderClicked (MonoMac.AppKit.NSButton sender);

		[Action ("startButtonClicked:")]
		partial void startButtonClicked (MonoMac.AppKit.NSButton sender);

		void ReleaseDesignerOutlets ()
		{
			if (progressLabel != null) {
				progressLabel.Dispose ();
				progressLabel = null;
			}

			if (firstListTextBox != null) {
				firstListTextBox.Dispose ();
				firstListTextBox = null;
			}

			if (secondListTextBox != null) {
				secondListTextBox.Dispose ();
				secondListTextBox = null;
			}

			if (outputFileTextBox != null) {
				outputFileTextBox.Dispose ();
				outputFileTextBox = null;
			}

			if (startButton != null) {
				startButton.Dispose ();
				startButton = null;
			}

			if (zipOutput != null) {
				zipOutput.Dispose ();
				zipOutput = null;
			}

			if (radioMatrix != null) {
				radioMatrix.Dispose ();
				radioMatrix = null;
			}

			if (matchingCell != null) {
				matchingCell.Dispose ();
				matchingCell = null;
			}

			if (nonMatchingCell != null) {
				nonMatchingCell.Dispose ();
				nonMatchingCell = null;
			}

			if (openFile != null) {
				openFile.Dispose ();
				openFile = null;
			}

			if (openFolder != null) {
				openFolder.Dispose ();
				openFolder = null;
			}
		}
	}
}
