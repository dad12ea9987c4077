// Stand-in for MonoMac.Foundation (Cocoa, macOS only): the types and members that src/ uses, with no
// screen and no run loop behind them.
using System;
using System.IO;

namespace MonoMac.Foundation
{
	public delegate void NSAction ();

	public class NSObject : IDisposable
	{
		public NSObject ()
		{
		}

		/// <summary>
		/// There is no run loop here, so the action runs at once on the calling thread.
		/// </summary>
		public void BeginInvokeOnMainThread (NSAction action)
		{
			action ();
		}

		public virtual void AwakeFromNib ()
		{
		}

		public virtual void Dispose ()
		{
		}
	}

	public class NSCoder : NSObject
	{
	}

	public class NSAutoreleasePool : NSObject
	{
	}

	public class NSUrl : NSObject
	{
		public NSUrl (string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}

	/// <summary>
	/// The main bundle is the program's own folder, which stands for a Mac bundle's Resources folder.
	/// </summary>
	public class NSBundle : NSObject
	{
		public static readonly NSBundle MainBundle = new NSBundle ();

		public string ResourcePath {
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public string PathForResource (string name, string type)
		{
			var path = System.IO.Path.Combine (ResourcePath, name + "." + type);
			return File.Exists (path) ? path : null;
		}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector)
		{
		}
	}

	public class OutletAttribute : Attribute
	{
	}

	public class ActionAttribute : Attribute
	{
		public ActionAttribute (string selector)
		{
		}
	}
}
