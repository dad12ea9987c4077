/*
 * Drives the main window. On load it checks activation through TurboActivate, falls back to a
 * trial or asks for a key, and quits when none works; trial users also have their clock compared
 * with network time. The user picks two input lists and an output path with file panels. Start
 * validates these into an Options object, runs Engine.Start on a background task and posts the
 * outcome back to the main thread. Engine's progress event feeds the progress label, and the
 * returned output path is kept in result for the open-file and open-folder buttons.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.IO;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Telbemex
{
	[Register("MainWindowController")]
	public partial class MainWindowController : MonoMac.AppKit.NSWindowController
	{
		/// <summary>
		/// One Engine instance serves every run; its progress event is wired once in Initialize.
		/// </summary>
		Engine engine = new Engine();
		/// <summary>
		/// Path of the last generated file. It is empty until a run succeeds and reset to empty on
		/// failure, which makes the open buttons do nothing.
		/// </summary>
		string result = string.Empty;

		#region Constructors
		
		// Called when created from unmanaged code
		public MainWindowController (IntPtr handle) : base (handle)
		{
			// Every constructor routes through Initialize, so the progress handler is attached
			// once per controller.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
			engine.ProgressChanged += HandleProgressChanged;
		}

		void HandleProgressChanged (object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// The label shows the engine's UserState through ToString; a null UserState would
			// throw here.
			progressLabel.StringValue = e.UserState.ToString ();
		}
		
		#endregion
		
		//strongly typed window accessor
		public new MainWindow Window {
			get {
				// Casts to the MainWindow subclass, so the window loaded from the XIB must be of
				// that class.
				return (MainWindow)base.Window;
			}
		}
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// The activation data is loaded from the app bundle and the version ID is set before
			// CheckEngine makes any licensing query.
			var datPath = NSBundle.MainBundle.PathForResource ("TurboActivate", "dat");
			wyDay.TurboActivate.TurboActivate.PDetsFromPath (datPath);

			wyDay.TurboActivate.TurboActivate.VersionGUID = "YOUR-VERSION-GUID";

			CheckEngine ();
		}

		/// <summary>
		/// Check engine with TurboActivate
		/// </summary>
		void CheckEngine ()
		{
			bool activated = false;
			try 
			{
				var result = wyDay.TurboActivate.TurboActivate.IsGenuine (2, 2, true, true);
				// An internet error also counts as activated, so a failed online check does not
				// start the trial or key path.
				activated = (result == wyDay.TurboActivate.IsGenuineResult.Genuine) 
					|| (result == wyDay.TurboActivate.IsGenuineResult.GenuineFeaturesChanged)
					|| (result == wyDay.TurboActivate.IsGenuineResult.InternetError);
			} 
			catch (wyDay.TurboActivate.TurboActivateException x) {
				// After a licensing exception, activated stays false and the trial or key path
				// below runs.
				ShowAlert ("Failed to check if activated: " + x.Message, string.Empty);
			}

			// When not activated, a per-user trial is used; while days remain, a background clock
			// check runs and the window stays usable.
			if (!activated) 
			{
				//attempt to use a trial
				wyDay.TurboActivate.TurboActivate.UseTrial(wyDay.TurboActivate.TurboActivate.TA_Flags.TA_USER);

				//While the trial period is still running.
				if(wyDay.TurboActivate.TurboActivate.TrialDaysRemaining() > 0)
				{
					//Check internet date
					Task.Factory.StartNew (()=>
						{
							try
							{
								DateTime nistDate;
								// Network time comes from the daytime servers, then the web page,
								// then the local clock. The local-clock fallback makes the
								// difference zero, so an unreachable network never trips the
								// check.
								nistDate = GetNistDate() ?? GetNistDateWeb() ?? DateTime.Now;

								// Only a local clock at least one whole day ahead triggers the
								// exit: 30 hours ahead gives Days 1, while a clock that is behind
								// gives a negative value and passes.
								if((DateTime.Now - nistDate).Days >= 1)
								{
									return true;
								}
							}
							catch(Exception)
							{
							}

							return false;
						}).ContinueWith(task=>
						                {
											// A faulted task is ignored, since reading Result on
											// it would rethrow.
											if (task.Exception != null) return;

											if (task.Result)
											{
												// The alert and termination are UI calls, so they
												// are posted to the main thread.
												BeginInvokeOnMainThread (()=>
													{
														ShowAlert("Your system clock is not correct", string.Empty);

														NSApplication.SharedApplication.Terminate(this);
													});
											}
						                });
				}
				else
				{
					//ask for product key
					var inputField = new NSTextField (new RectangleF (0, 0, 300, 24));

					// With no trial days left, the key is asked for in a modal alert that has a
					// text field as its accessory view.
					var alert = new NSAlert ();
					alert.AddButton ("OK");
					alert.AddButton ("Cancel");


					alert.InformativeText = "Telbemex license key:";
					alert.MessageText = "Please enter Telbemex license key which was emailed to you when you purchased license.";
					alert.AccessoryView = inputField;

					var input = alert.RunModal ();

					// 1000 is the return code of the first button added (OK); Cancel or any other
					// return quits.
					if (input == 1000) 
					{
						try {
							var pKey = inputField.StringValue.Trim ();

							// A key with a case-insensitive "trle-" prefix extends the trial with
							// the text after it, so "TRLE-abc" passes "abc". Any other input is
							// saved as a product key and then activated.
							if (pKey.ToLower ().StartsWith ("trle-"))
							{
								// extends the trial
								wyDay.TurboActivate.TurboActivate.ExtendTrial (pKey.Substring (5));
							}
							else
							{
								// validates and saves product key
								wyDay.TurboActivate.TurboActivate.CheckAndSavePKey (pKey, wyDay.TurboActivate.TurboActivate.TA_Flags.TA_USER);

								// activate
								wyDay.TurboActivate.TurboActivate.Activate ();
							}
						} 
						catch (wyDay.TurboActivate.InvalidProductKeyException) 
						{
							// Each failure shows an alert and quits; return skips the final
							// activation check.
							ShowAlert ("The product key is invalid", string.Empty);
							NSApplication.SharedApplication.Terminate (this);
							return;
						}
						catch (wyDay.TurboActivate.InternetException) 
						{
							ShowAlert ("You are not connected to the internet", string.Empty);
							NSApplication.SharedApplication.Terminate (this);
							return;
						} 
						catch (Exception x) 
						{
							ShowAlert (x.Message, string.Empty);
							NSApplication.SharedApplication.Terminate (this);
							return;
						}

						// Even after the calls succeed, the app quits unless it is activated or
						// the extension left trial days.
						if (!wyDay.TurboActivate.TurboActivate.IsActivated () && wyDay.TurboActivate.TurboActivate.TrialDaysRemaining () <= 0) 
						{
							ShowAlert ("Application is not activated", string.Empty);
							NSApplication.SharedApplication.Terminate (this);
						}
					} 
					else 
					{
						NSApplication.SharedApplication.Terminate (this);
					}
				}
			}
		}

		/// <summary>
		/// Queries the daytime service on TCP port 13 of each server in turn. It returns the first
		/// reply that parses, as local time, or null when every server fails.
		/// </summary>
		public static DateTime? GetNistDate()
		{
			DateTime? utcDate = null;
			String NISTReturnedTime = String.Empty;

			string[] nistServers = { "time.nist.gov", "ntp-nist.ldsbc.edu", "time-a.nist.gov", "nist1-chi.ustiming.org" };

			for (int i = 0; i < 4; i++)
			{
				try
				{
					String Server = nistServers[i];
					// The whole stream is read, which relies on the server closing the connection
					// after its reply.
					var sr = new StreamReader(new System.Net.Sockets.TcpClient(Server, 13).GetStream());
					NISTReturnedTime = sr.ReadToEnd();

					sr.Close();

					//NIST Valid Reply Format
					// JJJJJ YR-MO-DA HH:MM:SS TT L H msADV UTC(NIST) OTM
					// JJJJJ Modified Julian Date (MJD)
					// UTC Universal Time
					if (NISTReturnedTime.Length > 47 && NISTReturnedTime.Substring(38, 9).Equals("UTC(NIST)"))
					{
						// Offsets start one character before the MJD field: MJD at 1 to 5, then
						// year, month, day, hour, minute and second as two-digit fields, with
						// "UTC(NIST)" at 38.
						int jd = int.Parse(NISTReturnedTime.Substring(1, 5));
						int yr = int.Parse(NISTReturnedTime.Substring(7, 2));
						int mo = int.Parse(NISTReturnedTime.Substring(10, 2));
						int dy = int.Parse(NISTReturnedTime.Substring(13, 2));
						int hr = int.Parse(NISTReturnedTime.Substring(16, 2));
						int mm = int.Parse(NISTReturnedTime.Substring(19, 2));
						int sec = int.Parse(NISTReturnedTime.Substring(22, 2));

						// The two-digit year is widened by MJD. For example, MJD 60000 with yr 24
						// is above 51544, so the year is 2024.
						if (jd > 51544)
						{
							yr = 2000 + yr;
						}
						else
						{
							yr = 1999 + yr;
						}

						// The new DateTime has Unspecified kind, which ToLocalTime treats as UTC.
						utcDate = new DateTime(yr, mo, dy, hr, mm, sec).ToLocalTime();
						break;
					}
				}
				catch(Exception)
				{
				}
			}

			// Per-server exceptions are swallowed so the loop moves on; null means no server gave
			// a valid reply.
			return utcDate;
		}

		/// <summary>
		/// Fetches a time page with caching off and the system proxy and default credentials. It
		/// then takes the time and date out of the uppercased HTML with regexes. Exceptions are not
		/// caught here and reach the caller's try block; a non-OK status returns null.
		/// </summary>
		public static DateTime? GetNistDateWeb()
		{
			DateTime? dateTime = null;

			var request = (HttpWebRequest)WebRequest.Create("http://nist.time.gov/timezone.cgi?UTC/s/0");

			//proxy
			request.Proxy = WebRequest.DefaultWebProxy;
			request.Credentials = CredentialCache.DefaultCredentials;
			request.Proxy.Credentials = CredentialCache.DefaultCredentials;

			request.Method = "GET";
			request.Accept = "text/html, application/xhtml+xml, */*";
			request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)";
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			
			var response = (HttpWebResponse)request.GetResponse();
			
			if (response.StatusCode == HttpStatusCode.OK)
			{
				using (var stream = new StreamReader(response.GetResponseStream()))
				{
					//<TITLE>UTC Webclock</TITLE></HEAD>
					//<BODY BGCOLOR="#FFFFFF"><CENTER><H2>UTC TIME</H2>
					//Your most recent request<P>
					//<H1>6:59:59</H1> is at<P>
					//<H1>Saturday, July 6, 2013</H1>
					var tmpdata = stream.ReadToEnd().ToUpper();
					var tmptime = System.Text.RegularExpressions.Regex.Match(tmpdata, @">\d+:\d+:\d+<").Value;
					var tmpdate = System.Text.RegularExpressions.Regex.Match(tmpdata, @">\w+,\s\w+\s\d+,\s\d+<").Value;
					
					// The angle brackets are stripped and the date and time are joined for
					// DateTime.Parse. An empty match makes the parse throw, and the Unspecified
					// result is treated as UTC by ToLocalTime.
					DateTime utcDate = DateTime.Parse((tmpdate + " " + tmptime).Replace(">",string.Empty).Replace("<",string.Empty));
					dateTime = utcDate.ToLocalTime();
				}
			}			

			return dateTime;
		}

		partial void firstButtonClicked (NSButton sender)
		{
			// Both list pickers accept txt, csv or zip. RunModal returns 1 for OK, so cancelling
			// leaves the field as it was.
			var dlg = new NSOpenPanel ();
			dlg.Prompt = "Select file";
			dlg.ReleasedWhenClosed = true;
			dlg.AllowedFileTypes = new string [] {"txt", "csv","zip"};

			int ret = dlg.RunModal ();
			if (ret == 1) 
			{
				firstListTextBox.StringValue = dlg.Url.Path;
			}
		}

		partial void secondButtonClicked (NSButton sender)
		{
			var dlg = new NSOpenPanel ();
			dlg.Prompt = "Select file";
			dlg.ReleasedWhenClosed = true;
			dlg.AllowedFileTypes = new string [] {"txt", "csv","zip"};

			int ret = dlg.RunModal ();
			if (ret == 1) {
				secondListTextBox.StringValue = dlg.Url.Path;
			}
		}

		partial void saveButtonClicked (NSButton sender)
		{
			var dlg = new NSSavePanel ();
			dlg.Prompt = "Select file";
			dlg.ReleasedWhenClosed = true;
			// The output may be only txt or csv.
			dlg.AllowedFileTypes = new string [] {"txt", "csv"};

			int ret = dlg.RunModal ();
			if (ret == 1) 
			{
				outputFileTextBox.StringValue = dlg.Url.Path;
			}
		}

		partial void openFileClicked (NSButton sender)
		{
			// The guard does nothing when no run has succeeded or the output file has since been
			// removed.
			if (File.Exists (result)) 
			{
				NSWorkspace.SharedWorkspace.OpenFile (result);
			}
		}

		partial void openFolderClicked (NSButton sender)
		{
			if (File.Exists (result)) 
			{
				// SelectFile with an empty root reveals the file in its folder.
				NSWorkspace.SharedWorkspace.SelectFile (result, string.Empty);
			}
		}

		/// <summary>
		/// Handles the start button click event.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		partial void startButtonClicked (NSButton sender)
		{
			// Disabled before validation so a second run can't start. It is re-enabled on
			// validation failure and after each task completes.
			startButton.Enabled = false;

			#region options

			// Zip is on for any nonzero checkbox state; Match only when the matching radio cell's
			// value is 1.
			var current = new Options 
			{
				ListA = firstListTextBox.StringValue,
				ListB = secondListTextBox.StringValue,
				Output = outputFileTextBox.StringValue,
				Zip = zipOutput.IntValue == 0 ? false : true,
				Match = matchingCell.IntValue == 1 ? true : false
			};

			try {
				Validate(current);
			} catch(Exception x) {
				startButton.Enabled = true;
				ShowAlert (x.Message, "Please make sure you have selected correct files.");
				return;
			}
			#endregion

			#region processing

			Task
				.Factory
					.StartNew (()=>
						{
							// Engine.Start runs off the UI thread and its return value becomes the
							// output path.
							return engine.Start(current);
						})
					.ContinueWith (arg=>
						{
							// The continuation runs on a pool thread, so UI updates go through
							// BeginInvokeOnMainThread.
							BeginInvokeOnMainThread(()=>
								{
									startButton.Enabled = true;
									if (arg.Exception == null) 
									{
										result = arg.Result;
										progressLabel.StringValue = "File Generated";
										openFile.Hidden = openFolder.Hidden = false;
									} 
									else 
									{
										result = string.Empty;
										// arg.Exception is an AggregateException; its
										// InnerException holds the engine's error.
										ShowAlert (arg.Exception.InnerException.ToString (), string.Empty);
										progressLabel.StringValue = arg.Exception.InnerException.ToString ();
									}
								});
						});

			#endregion
		}

		/// <summary>
		/// Validates the specified options.
		/// </summary>
		/// <param name='options'>
		/// Options.
		/// </param>
		void Validate (Options current)
		{
			// Collects every problem before throwing, so a single alert lists them all, one per
			// line.
			var validationError = new System.Text.StringBuilder (256);
			if (string.IsNullOrEmpty (current.ListA)) 
			{
				validationError.AppendLine ("No file selected for your list");
			} 
			else 
			{
				if (!File.Exists (current.ListA)) 
				{
					validationError.AppendLine ("File for your list does not exists");
				} 
				else 
				{
					if (Path.GetExtension (current.ListA) == ".zip") 
					{
						// A zip list must hold exactly one entry, and that entry must have a .csv
						// or .txt extension.
						using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read (current.ListA))
						{
							if (zip.Entries.Count != 1) {
								validationError.AppendLine ("The zip file for your list should contain only one file");
							} 
							else 
							{
								foreach (var entry in zip.Entries) 
								{
									if (Path.GetExtension (entry.FileName) != ".csv" && Path.GetExtension (entry.FileName) != ".txt") 
									{
										validationError.AppendLine ("The zip file for your list does not contain csv or text file");
									}
								}
							}
						}
					}
				}
			}

			if (string.IsNullOrEmpty (current.ListB)) 
			{
				validationError.AppendLine ("No file selected for suppression list");
			} 
			else 
			{
				if (!File.Exists (current.ListB)) 
				{
					validationError.AppendLine ("File for suppression list does not exists");
				} 
				else 
				{
					if (Path.GetExtension (current.ListB) == ".zip") 
					{
						// The suppression list gets the same zip checks as the first list.
						using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read (current.ListB))
						{
							if (zip.Entries.Count != 1) {
								validationError.AppendLine ("The zip file for suppression list should contain only one file");
							} 
							else 
							{
								foreach (var entry in zip.Entries) 
								{
									if (Path.GetExtension (entry.FileName) != ".csv" && Path.GetExtension (entry.FileName) != ".txt") 
									{
										validationError.AppendLine ("The zip file for suppression list does not contain csv or text file");
									}
								}
							}
						}
					}
				}
			}

			// For the output, only an empty value is rejected.
			if (string.IsNullOrEmpty (current.Output)) 
			{
				validationError.AppendLine ("No file specified for output");
			}

			// The combined message is shown by startButtonClicked's catch.
			if (validationError.Length > 0)
				throw new ArgumentException (validationError.ToString ());
		}

		/// <summary>
		/// Shows a modal critical alert with a single OK button and blocks until it is dismissed.
		/// </summary>
		void ShowAlert (string message, string text)
		{
			NSAlert alert = new NSAlert ();

			alert.MessageText = message;
			alert.InformativeText = text;
			alert.AlertStyle = NSAlertStyle.Critical;
			alert.AddButton ("OK");

			alert.RunModal ();
		}
	}
}
