/*
 * Reads plain text as one-field records, one per line, with the same calls as the CSV reader.
 */
using System.IO;

namespace Telbemex
{
	class TxtReader:Reader
	{
		readonly TextReader reader;

		string current = string.Empty;

		public TxtReader (TextReader reader, bool hasHeaders)
		{
			this.reader = reader;
		}

		#region Reader implementation

		public override bool ReadNextRecord ()
		{
			// Peek returns -1 at end of stream, so a trailing empty line still counts as a record.
			if (reader.Peek() >= 0)
			{
				current = reader.ReadLine ();
				return true;
			}

			return false;
		}

		public override string[] GetFieldHeaders ()
		{
			// Consumes a line from the stream, so calling this before the first ReadNextRecord
			// treats that line as the header.
			return new string[] { reader.ReadLine() };
		}

		public override void CopyCurrentRecordTo (string[] target)
		{
			target[0] = current;
		}

		public override void Dispose ()
		{
			reader.Dispose ();
		}

		public override int FieldCount
		{
			get {
				// Each record has one field, the whole line, whatever index is asked for.
				return 1;
			}
		}

		public override string this [int index]
		{
			get {
				return current;
			}
		}
		#endregion
	}
	
}
