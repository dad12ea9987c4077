/*
 * Writes query results to FilePath, creating or overwriting it. A header line, joined with plain
 * commas regardless of Separator, comes first when headers are given; then each row's first column
 * is passed through the subclass's Format. With zip set, the file is packed at the root of a
 * same-named .zip, deleted, and the zip path is returned; otherwise FilePath is returned. Engine
 * reads Separator to join fields before storage.
 */
using System.IO;
using System.Data;
using Ionic.Zip;

namespace Telbemex
{
    abstract class OutputWriter
    {
        /// <summary>
        /// Assigned only inside Write, so WriteHeader and WriteBody work only during that call.
        /// </summary>
        StreamWriter rw;
        string separator;
        protected string FilePath = string.Empty;
        
        abstract protected string Format(string input);
        
        public virtual string Separator
        {
            get { return separator; }
            protected set { separator = value; }
        }
        
        void WriteHeader(string[] headers)
        {
            if (headers!= null)
                rw.WriteLine(string.Join(",", headers));
        }

        void WriteBody(IDataReader dataReader)
        {
           while(dataReader.Read())
           {
                rw.WriteLine(Format(dataReader.GetString(0)));
           }
        }
        
        public string Write(string[] headers, IDataReader dataReader, bool zip)
        {
            using(StreamWriter writer = rw = new StreamWriter(FilePath, false))
            {    
	            WriteHeader(headers);
	            WriteBody(dataReader);
            }
            if (zip) {
                string zipPath = Path.ChangeExtension(FilePath, ".zip");
                using (var archive = new ZipFile())
            	{
                    archive.AddFile(FilePath, string.Empty);
                    archive.Save(zipPath);
                }
                File.Delete(FilePath);
                return zipPath;
            }
            return FilePath;
        }
    }
}
