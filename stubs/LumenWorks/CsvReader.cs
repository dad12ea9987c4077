// Stand-in for LumenWorks.Framework.IO.Csv, which NuGet does not serve here: the members that
// src/CsvReader.cs calls, with the parsing handed on to CsvHelper's CsvParser.
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
	public enum ParseErrorAction
	{
		AdvanceToNextLine
	}

	public class CsvReader : IDisposable
	{
		readonly CsvParser parser;
		readonly bool hasHeaders;
		bool started;
		bool badData;
		int fieldCount;
		string[] headers;
		string[] pending;
		string[] current;

		public CsvReader (TextReader reader, bool hasHeaders)
		{
			this.hasHeaders = hasHeaders;
			parser = new CsvParser (reader, new CsvConfiguration (CultureInfo.InvariantCulture) { BadDataFound = args => badData = true });
		}

		public ParseErrorAction DefaultParseErrorAction { get; set; }

		/// <summary>
		/// Taken from the first record, which is read ahead and, without headers, kept for the
		/// first ReadNextRecord.
		/// </summary>
		public int FieldCount {
			get {
				Start ();
				return fieldCount;
			}
		}

		public string this [int index] {
			get { return current [index]; }
		}

		public string[] GetFieldHeaders ()
		{
			Start ();
			return headers;
		}

		/// <summary>
		/// A record that can't be parsed, or whose field count differs from FieldCount, is a parse
		/// error, which AdvanceToNextLine skips.
		/// </summary>
		public bool ReadNextRecord ()
		{
			Start ();
			if (pending != null) {
				current = pending;
				pending = null;
				return true;
			}
			for (var record = Next (); record != null; record = Next ()) {
				if (!badData && record.Length == fieldCount) {
					current = record;
					return true;
				}
			}
			return false;
		}

		public void CopyCurrentRecordTo (string[] array)
		{
			current.CopyTo (array, 0);
		}

		public void Dispose ()
		{
			parser.Dispose ();
		}

		void Start ()
		{
			if (started)
				return;
			started = true;
			var first = Next ();
			fieldCount = first == null ? 0 : first.Length;
			if (hasHeaders)
				headers = first;
			else
				pending = first;
		}

		string[] Next ()
		{
			badData = false;
			return parser.Read () ? parser.Record : null;
		}
	}
}
