/*
 * Abstract record source for the CSV and plain-text readers: callers advance with ReadNextRecord,
 * then read the current record's fields by index or by copying them.
 */
using System;

namespace Telbemex
{
	abstract class Reader:IDisposable
	{
		public abstract int FieldCount { get; }

		public abstract string this [int index] { get; }

		public abstract bool ReadNextRecord ();

		public abstract string[] GetFieldHeaders ();

		public abstract void CopyCurrentRecordTo (string[] target);

		public abstract void Dispose ();
	}
}
