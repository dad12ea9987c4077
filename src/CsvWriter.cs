/*
 * Writes fully quoted CSV: fields are joined by a quote-comma-quote separator, then each line is
 * wrapped in quotes.
 */
namespace Telbemex
{
    class CsvWriter : OutputWriter
    {
        public CsvWriter(string filename)
        {
            base.Separator = "\",\"";
            FilePath = filename;
        }
        
        override protected string Format(string input)
        {
            return "\""+input+"\"";
        }
    }
}
