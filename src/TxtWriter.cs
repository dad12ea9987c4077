/*
 * Writes plain text: fields are joined by bare commas and lines are written unchanged.
 */
namespace Telbemex
{
    class TxtWriter : OutputWriter
    {
        public TxtWriter(string filename)
        {
            base.Separator = ",";
            FilePath = filename;
        }

        override protected string Format(string input)
        {
            return input;
        }
    }
}
