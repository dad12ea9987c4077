/*
 * Holds one run's settings: the two input list paths, the output path, whether to zip the output
 * and whether to keep matching or non-matching rows; Engine.UnzipFiles overwrites ListA and ListB
 * with extracted paths.
 */
namespace Telbemex
{
	internal class Options
	{
		string listA;
		string listB;
		string output;
		bool zip;
		bool match;
		
		public string ListA
		{
			get { return this.listA; }
			set { this.listA = value; }
		}
		
		public string ListB
		{
			get { return this.listB; }
			set { this.listB = value; }
		}
		
		public string Output
		{
			get { return this.output; }
			set { this.output = value; }
		}
		
		public bool Zip
		{
			get { return this.zip; }
			set { this.zip = value; }
		}
		
		public bool Match 
		{
			get { return this.match; }
			set { this.match = value; }
		}


	}
}
