/*
 * Starts Telbemex.exe under mono, answers its licence prompt on standard input, and checks the
 * output and exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Telbemex.Tests
{
	public class StartTests
	{
		[Theory]
		[InlineData ("ABCD-1234-EFGH\n", true)]
		[InlineData ("trle-1234\n", true)]
		[InlineData ("", false)]
		public void TheLicencePromptRefusesTheKeyAndEndsTheProgram (string input, bool refused)
		{
			var start = new ProcessStartInfo ("mono", Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "Telbemex.exe")) {
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			using (var program = Process.Start (start)) {
				// With empty input the prompt reads end of input, so no key is tried.
				program.StandardInput.Write (input);
				program.StandardInput.Close ();
				// Reading before waiting keeps a full pipe from blocking the program.
				var output = program.StandardOutput.ReadToEndAsync ();
				if (!program.WaitForExit (60000))
					program.Kill ();

				Assert.Contains ("Please enter Telbemex license key", output.Result);
				Assert.Equal (refused, output.Result.Contains ("The product key is invalid"));
				Assert.Equal (0, program.ExitCode);
			}
		}
	}
}
