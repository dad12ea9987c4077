// Stand-in for MonoMac.AppKit (Cocoa, macOS only): the types and members that src/ uses. There is no
// screen here, so alerts and file panels talk on the console, and nibs are read from the .xib files
// beside the program.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication { get; private set; }

		public NSApplicationDelegate Delegate { get; set; }

		public static void Init ()
		{
			SharedApplication = new NSApplication ();
		}

		/// <summary>
		/// Loads the nib that Info.plist names as NSMainNibFile, with the application as its File's
		/// Owner, tells the delegate that launching finished, and runs until Terminate.
		/// </summary>
		public static void Main (string[] args)
		{
			var plist = XDocument.Load (Path.Combine (NSBundle.MainBundle.ResourcePath, "Info.plist"));
			var key = plist.Descendants ("key").First (element => element.Value == "NSMainNibFile");
			Nib.Load (((XElement)key.NextNode).Value, SharedApplication);
			SharedApplication.Delegate.FinishedLaunching (SharedApplication);
			Thread.Sleep (Timeout.Infinite);
		}

		public void Terminate (NSObject sender)
		{
			Environment.Exit (0);
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void FinishedLaunching (NSObject notification)
		{
		}

		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return false;
		}
	}

	public class NSWindow : NSObject
	{
		public NSWindow (IntPtr handle)
		{
		}

		public NSWindow (NSCoder coder)
		{
		}

		public void MakeKeyAndOrderFront (NSObject sender)
		{
		}

		public void Center ()
		{
		}
	}

	public class NSWindowController : NSObject
	{
		string windowNibName;
		NSWindow window;

		public NSWindowController (IntPtr handle)
		{
		}

		public NSWindowController (NSCoder coder)
		{
		}

		public NSWindowController (string windowNibName)
		{
			this.windowNibName = windowNibName;
		}

		/// <summary>
		/// The nib is loaded on the first use, as in Cocoa.
		/// </summary>
		public NSWindow Window {
			get {
				if (window == null && windowNibName != null) {
					var name = windowNibName;
					windowNibName = null;
					Nib.Load (name, this);
				}
				return window;
			}
			internal set { window = value; }
		}
	}

	public class NSView : NSObject
	{
		public bool Hidden { get; set; }
	}

	public class NSControl : NSView
	{
		bool enabled = true;
		string stringValue = string.Empty;

		public bool Enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		public string StringValue {
			get { return stringValue; }
			set { stringValue = value; }
		}

		public int IntValue {
			get {
				int value;
				int.TryParse (stringValue, out value);
				return value;
			}
			set { stringValue = value.ToString (); }
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField ()
		{
		}

		public NSTextField (RectangleF frameRect)
		{
		}
	}

	public class NSButton : NSControl
	{
	}

	public class NSMatrix : NSControl
	{
	}

	public class NSCell : NSObject
	{
		public int IntValue { get; set; }
	}

	public class NSButtonCell : NSCell
	{
	}

	public enum NSAlertStyle
	{
		Critical
	}

	public class NSAlert : NSObject
	{
		public string MessageText { get; set; }

		public string InformativeText { get; set; }

		public NSAlertStyle AlertStyle { get; set; }

		public NSView AccessoryView { get; set; }

		public void AddButton (string title)
		{
		}

		/// <summary>
		/// Writes the texts; a text field as accessory view takes one line of standard input. Answers
		/// 1000 for the first button, or 1001 for the second at the end of input.
		/// </summary>
		public int RunModal ()
		{
			Console.WriteLine (MessageText);
			Console.WriteLine (InformativeText);
			var field = AccessoryView as NSTextField;
			if (field == null)
				return 1000;
			var line = Console.ReadLine ();
			if (line == null)
				return 1001;
			field.StringValue = line;
			return 1000;
		}
	}

	public class NSSavePanel : NSObject
	{
		public string Prompt { get; set; }

		public bool ReleasedWhenClosed { get; set; }

		public string[] AllowedFileTypes { get; set; }

		public NSUrl Url { get; private set; }

		/// <summary>
		/// Reads the chosen path from standard input: 1 when one is given, 0 on an empty line or at the
		/// end of input.
		/// </summary>
		public int RunModal ()
		{
			Console.WriteLine (Prompt);
			var line = Console.ReadLine ();
			if (string.IsNullOrEmpty (line))
				return 0;
			Url = new NSUrl (line);
			return 1;
		}
	}

	public class NSOpenPanel : NSSavePanel
	{
	}

	public class NSWorkspace : NSObject
	{
		public static readonly NSWorkspace SharedWorkspace = new NSWorkspace ();

		public bool OpenFile (string fullPath)
		{
			Console.WriteLine (fullPath);
			return true;
		}

		public bool SelectFile (string fullPath, string rootFullPath)
		{
			Console.WriteLine (fullPath);
			return true;
		}
	}

	/// <summary>
	/// Reads a .xib beside the program: creates its objects, sets the outlets of File's Owner, then
	/// sends AwakeFromNib to each object and to the owner.
	/// </summary>
	static class Nib
	{
		static readonly Dictionary<string, Type> Kinds = new Dictionary<string, Type> {
			{ "window", typeof (NSWindow) },
			{ "textField", typeof (NSTextField) },
			{ "button", typeof (NSButton) },
			{ "matrix", typeof (NSMatrix) },
			{ "buttonCell", typeof (NSButtonCell) },
			{ "customObject", null },
		};

		public static void Load (string name, NSObject owner)
		{
			var path = Path.Combine (NSBundle.MainBundle.ResourcePath, name + ".xib");
			if (!File.Exists (path))
				throw new FileNotFoundException ("Could not load the nib " + name, path);

			var document = XDocument.Load (path);
			var objects = new Dictionary<string, NSObject> ();
			foreach (var element in document.Descendants ()) {
				var created = Create (element);
				if (created != null)
					objects [(string)element.Attribute ("id")] = created;
			}

			foreach (var outlet in document.Descendants ("outlet").Where (o => (string)o.Parent.Parent.Attribute ("id") == "-2"))
				SetOutlet (owner, (string)outlet.Attribute ("property"), objects [(string)outlet.Attribute ("destination")]);

			foreach (var created in objects.Values)
				created.AwakeFromNib ();
			owner.AwakeFromNib ();
		}

		static NSObject Create (XElement element)
		{
			Type type;
			var customClass = (string)element.Attribute ("customClass");
			// A cell under its control's "cell" key is part of that control; negative ids are the
			// placeholders: File's Owner, First Responder and Application.
			if (!Kinds.TryGetValue (element.Name.LocalName, out type) || element.Attribute ("key") != null || ((string)element.Attribute ("id")).StartsWith ("-"))
				return null;
			if (customClass != null)
				type = typeof (Nib).Assembly.GetTypes ().First (t => t.GetCustomAttributes (typeof (RegisterAttribute), false).Cast<RegisterAttribute> ().Any (r => r.Name == customClass));

			var fromCoder = type.GetConstructor (new [] { typeof (NSCoder) });
			var created = (NSObject)(fromCoder != null ? fromCoder.Invoke (new object [] { new NSCoder () }) : Activator.CreateInstance (type));

			var cell = element.Elements ().FirstOrDefault (e => (string)e.Attribute ("key") == "cell") ?? element;
			var on = (string)cell.Attribute ("state") == "on" ? 1 : 0;
			if (created is NSView)
				((NSView)created).Hidden = (string)element.Attribute ("hidden") == "YES";
			if (created is NSTextField)
				((NSTextField)created).StringValue = (string)cell.Attribute ("title") ?? string.Empty;
			else if (created is NSControl)
				((NSControl)created).IntValue = on;
			if (created is NSCell)
				((NSCell)created).IntValue = on;
			return created;
		}

		static void SetOutlet (NSObject owner, string name, NSObject value)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase;
			for (var type = owner.GetType (); type != null; type = type.BaseType) {
				var property = type.GetProperty (name, flags);
				if (property != null && property.CanWrite) {
					property.SetValue (owner, value, null);
					return;
				}
			}
			throw new InvalidOperationException (owner.GetType ().Name + " has no outlet " + name);
		}
	}
}
