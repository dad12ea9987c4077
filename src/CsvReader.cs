/*
 * Adapts the LumenWorks CSV parser to the app's Reader abstraction by forwarding each record,
 * header and field call to it. Malformed lines are skipped rather than raising errors, because the
 * parser is set to advance to the next line on a parse error.
 */
using LumenWorks.Framework.IO.Csv;
using System.IO;

namespace Telbemex
{
	class CsvReader:Reader
	{
		LumenWorks.Framework.IO.Csv.CsvReader reader;

		public CsvReader (TextReader reader, bool hasHeaders)
		{
			this.reader = new LumenWorks.Framework.IO.Csv.CsvReader(reader, hasHeaders)
			{
				DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine
			};
		}
		#region Reader implementation
	
		public override bool ReadNextRecord ()
		{
			return reader.ReadNextRecord ();
		}

		public override string[] GetFieldHeaders ()
		{
			return reader.GetFieldHeaders ();
		}

		public override void CopyCurrentRecordTo (string[] target)
		{
			reader.CopyCurrentRecordTo (target);
		}

		public override void Dispose ()
		{
			reader.Dispose ();
		}

		public override int FieldCount
		{
			get {
				return reader.FieldCount;
			}
		}

		public override string this [int index]
		{
			get {
				return reader [index];
			}
		}
		#endregion

	}
}
