/*
 * Runs Engine jobs end to end on small lists in a fresh temporary folder and checks the files they
 * produce. Each test writes list A and list B as plain files or as one-entry zips, starts a job
 * through Start, which also records every progress message, and compares the output with the
 * expected text. xUnit builds a new instance for each test, so each test gets its own folder,
 * which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Telbemex.Tests
{
	/// <summary>
	/// One class, so the jobs run one at a time: each of them uses the same data.db in the temp folder.
	/// </summary>
	public class EngineTests : IDisposable
	{
		const string CsvListA = "email,name\na@x.com,Ann\nb@x.com,Bob\n C@X.com ,Cy\n";
		const string TxtListA = "a@x.com\nb@x.com\nc@x.com\n";

		readonly string folder = Path.Combine (Path.GetTempPath (), "telbemex-tests-" + Guid.NewGuid ().ToString ("N"));
		readonly List<string> progress = new List<string> ();

		public EngineTests ()
		{
			Directory.CreateDirectory (folder);
		}

		public void Dispose ()
		{
			Directory.Delete (folder, true);
		}

		string Write (string name, string content)
		{
			var path = Path.Combine (folder, name);
			File.WriteAllText (path, content);
			return path;
		}

		string Zip (string name, string entryName, string content)
		{
			var path = Path.Combine (folder, name);
			using (var archive = ZipFile.Open (path, ZipArchiveMode.Create))
			using (var writer = new StreamWriter (archive.CreateEntry (entryName).Open ()))
				writer.Write (content);
			return path;
		}

		/// <summary>
		/// Engine.Start's result is treated as the path of the written output, which is always
		/// placed in the test folder.
		/// </summary>
		string Start (string listA, string listB, string output, bool match, bool zip = false)
		{
			var engine = new Engine ();
			engine.ProgressChanged += (sender, e) => progress.Add (e.UserState.ToString ());
			return engine.Start (new Options { ListA = listA, ListB = listB, Output = Path.Combine (folder, output), Zip = zip, Match = match });
		}

		/// <summary>
		/// Lowercase hex of the UTF-8 digest, two characters per byte: 32 for MD5, 64 for SHA-256.
		/// </summary>
		static string Hash (HashAlgorithm algorithm, string input)
		{
			return string.Concat (algorithm.ComputeHash (Encoding.UTF8.GetBytes (input)).Select (b => b.ToString ("x2")));
		}

		[Fact]
		public void AJobWritesTheMatchingRowsOfListA ()
		{
			// List B holds a blank line; the CSV output keeps list A's header bare but quotes
			// every field of the rows.
			var result = Start (Write ("a.csv", CsvListA), Write ("b.txt", "a@x.com\n\nc@x.com\n"), "out.csv", true);

			Assert.Equal (Path.Combine (folder, "out.csv"), result);
			Assert.Equal (new [] { "email,name", "\"a@x.com\",\"Ann\"", "\" C@X.com \",\"Cy\"" }, File.ReadAllLines (result));
			Assert.Contains ("Writing results", progress);
		}

		[Fact]
		public void WithoutMatchTheRowsAbsentFromListBAreWrittenAsStoredInTxt ()
		{
			var result = Start (Write ("a.csv", CsvListA), Write ("b.txt", "a@x.com\nc@x.com\n"), "out.txt", false);

			// Without Match, list A's rows missing from list B are kept, and a .txt output writes
			// them unquoted.
			Assert.Equal (new [] { "email,name", "b@x.com,Bob" }, File.ReadAllLines (result));
		}

		[Theory]
		[InlineData ("plain")]
		[InlineData ("md5")]
		[InlineData ("sha256")]
		[InlineData ("plain, in capitals and spaced")]
		public void ListBIsComparedInTheFormOfItsFirstLine (string form)
		{
			Func<string, string> transform = value => value;
			if (form == "plain, in capitals and spaced")
				transform = value => " " + value.ToUpperInvariant () + " ";
			if (form == "md5")
				transform = value => Hash (MD5.Create (), value);
			if (form == "sha256")
				transform = value => Hash (SHA256.Create (), value);

			var listB = Write ("b.txt", transform ("b@x.com") + "\n" + transform ("c@x.com") + "\n");
			var result = Start (Write ("a.txt", TxtListA), listB, "out.txt", false);

			Assert.Equal (new [] { "a@x.com" }, File.ReadAllLines (result));
		}

		[Theory]
		[InlineData ("zipped-a.csv", "zipped-b.txt")]
		[InlineData ("lists/listed-a.csv", "zipped-b.txt")]
		[InlineData ("zipped.csv", "zipped.csv")]
		public void ZippedListsAreReadAndTheOutputIsZipped (string entryA, string entryB)
		{
			// The third case gives both entries the same name.
			var result = Start (Zip ("a.zip", entryA, CsvListA), Zip ("b.zip", entryB, "b@x.com\n"), "out.csv", true, true);

			Assert.Equal (Path.Combine (folder, "out.zip"), result);
			// With Zip set, out.zip replaces out.csv and holds one entry of that name.
			Assert.False (File.Exists (Path.Combine (folder, "out.csv")));
			using (var archive = ZipFile.OpenRead (result)) {
				Assert.Equal ("out.csv", archive.Entries.Single ().FullName);
				// Line endings are normalised, so either newline style passes.
				using (var reader = new StreamReader (archive.Entries.Single ().Open ()))
					Assert.Equal ("email,name\n\"b@x.com\",\"Bob\"\n", reader.ReadToEnd ().Replace ("\r\n", "\n"));
			}
		}

		[Fact]
		public void AZipEntryLeadingOutsideTheExtractionFolderIsRefused ()
		{
			// The entry's relative path climbs out of the extraction folder, so the job is
			// expected to throw.
			var listA = Zip ("a.zip", "../telbemex-escaped.csv", CsvListA);

			Assert.Throws<InvalidDataException> (() => Start (listA, Write ("b.txt", "a@x.com\n"), "out.csv", true));
		}
	}
}
