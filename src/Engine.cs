/*
 * Runs a list-suppression job on a temporary SQLite copy of a bundled model database. List B's
 * lines go into table b, and list A's rows go into table a, keyed by their first field. Rows of A
 * are then kept or dropped by whether that key appears in b. Start stores the options and calls
 * DoWork, which fixes the order: choose the writer, unpack zipped inputs, reset the database,
 * import B (which picks the key transformer), import A (which uses that transformer and the
 * writer's separator), index b, then query and write. Progress text is limited to one message per
 * 200 ms unless marked important, and is posted to the main thread.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;
using Mono.Data.Sqlite;
using Ionic.Zip;
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Telbemex
{
    class Engine
    {
        /// <summary>
        /// Header fields of list A, or null when its first record looked like data; the writer
        /// prints them as the first line when present.
        /// </summary>
        string[] headers;
        /// <summary>
        /// Time of the last progress message actually posted; both ReportProgress overloads compare
        /// against it to throttle.
        /// </summary>
        DateTime previous;
        /// <summary>
        /// SQLite connection string for the temp copy, set by CleanUp; every method opens its own
        /// connection with it, so CleanUp must run before any import.
        /// </summary>
        static string database = string.Empty;
        /// <summary>
        /// Chosen in DoWork before the imports, because ImportListA joins each record with its
        /// Separator.
        /// </summary>
        OutputWriter writer;
        
		public event ProgressChangedEventHandler ProgressChanged;      
		
        Options param = new Options();
        /// <summary>
        /// Replaced by ImportListB's result before ImportListA applies it to build every key of A.
        /// </summary>
        ITransformer transformer = new EmptyTransformer();
        /// <summary>
        /// Minimum gap between unimportant progress messages.
        /// </summary>
        readonly TimeSpan duration = new TimeSpan(0, 0, 0, 0, 200);
        /// <summary>
        /// Used only for BeginInvokeOnMainThread, so progress handlers run on the main thread.
        /// </summary>
        NSObject ns = new NSObject();
		
        public Engine()
        {
        }
        
		string DoWork(object sender, DoWorkEventArgs e)
		{
			try 
			{
				previous = DateTime.UtcNow;
				// A .csv output gets the quoting writer; any other extension gets the plain one.
				writer = Path.GetExtension(param.Output) == ".csv" ? (OutputWriter) new CsvWriter(param.Output) : new TxtWriter(param.Output);
				// Unzip first so both imports read the extracted files rather than the archives.
				UnzipFiles();
				CleanUp();
				// B must come before A, because the transformer it returns is applied to every key
				// of A.
				transformer = ImportListB();
				headers = ImportListA();
				// Index b only after both imports, so the bulk inserts do not also maintain the
				// index.
				CreateIndexes();
				return MatchData();
			} 
			finally
			{
				// Recopying the model here leaves the temp database without this run's rows,
				// whether MatchData returned or threw; by then the output file is already written.
				CleanUp();
			}
		}
		
		void NotifyProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Raised synchronously on the calling thread; ReportProgress reaches it only from the
			// main-thread callback.
			this.ProgressChanged(this, e);
		}
		
        void CleanUp()
        {
            using(new NSAutoreleasePool())
            {
                var source = Path.Combine(NSBundle.MainBundle.ResourcePath, "model.db");
                var temp = Path.GetTempPath();
                var destination = Path.Combine(temp, "data.db");

                // Delete, then copy with overwrite, so each run starts from an untouched copy of
                // model.db and rows from an earlier run do not carry over.
                if(File.Exists(destination))
                    File.Delete(destination);

                File.Copy(source, destination, true);

                // synchronous=Off skips waiting for the disk on each commit; the file is a
                // throwaway copy rebuilt every run.
                database = String.Format("synchronous=Off;page size=4096;cache size=40000;data source={0}", destination);
            }
        }

        string MatchData()
        {
            ReportProgress("Processing data", true);
            
            string content = string.Empty;
            
            // Match keeps rows of A whose key is in B; otherwise keeps rows of A whose key is
            // absent from B.
            string command = param.Match ? "SELECT a1 FROM a WHERE a.a0 in (select value from b)" : "SELECT a1 FROM a WHERE a.a0 not in (select value from b)";
            using(SqliteConnection connection = new SqliteConnection(database))
            {
                connection.Open();
                using(SqliteTransaction transaction = connection.BeginTransaction())
                {
                    using(SqliteCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = command;
                        // The reader stays open while Write consumes it row by row, so matches are
                        // streamed to the file rather than collected first.
                        using(SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            ReportProgress("Writing results", true);
                            content = writer.Write(headers, reader, param.Zip);
                        }
                    }

                    // The transaction only wraps the read; committing ends it before the output
                    // path is returned.
                    transaction.Commit();
                    return content;
                }
            }
        }

        /// <summary>
        /// A zipped list is extracted to the local application data folder, list B to its ListB
        /// subfolder, and its path is replaced by the extracted file. With several files, the last
        /// one wins.
        /// </summary>
        void UnzipFiles()
        {
            ReportProgress("Extracting files", true);
            if(Path.GetExtension(param.ListA) == ".zip")
            {
                using (ZipFile zip = ZipFile.Read(param.ListA))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        ExtractEntry(entry, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                        // Entry names may contain subfolders; the path combines the folder with
                        // that relative name, matching where Extract put the file.
                        if (!entry.IsDirectory)
                            param.ListA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), entry.FileName);
                    }   
                }   
            }
            
            if(Path.GetExtension(param.ListB) == ".zip")
            {
                var listBFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ListB");
                using (ZipFile zip = ZipFile.Read(param.ListB))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        ExtractEntry(entry, listBFolder);
                        if (!entry.IsDirectory)
                            param.ListB = Path.Combine(listBFolder, entry.FileName);
                    }   
                }   
            }
        }

        /// <summary>
        /// Extracts one entry only if its resolved path lies inside folder. GetFullPath collapses
        /// ".." segments, so for root /data/ListB an entry named ../x resolves to /data/x and
        /// throws InvalidDataException before anything of it is written. The prefix gets a trailing
        /// separator so a sibling such as /data/ListB2/x is not accepted either. Entries extracted
        /// earlier in the same archive stay on disk.
        /// </summary>
        private static void ExtractEntry(ZipEntry entry, string folder)
        {
            var root = Path.GetFullPath(folder);
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(root, entry.FileName));
            if (!target.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Zip entry path is outside the extraction folder: " + entry.FileName);
            }
            entry.Extract(folder, ExtractExistingFileAction.OverwriteSilently);
        }
        
        void CreateIndexes()
        {
            using(SqliteConnection connection = new SqliteConnection(database))
            {
                connection.Open();
                using(SqliteTransaction transaction = connection.BeginTransaction())
                {
                    using(SqliteCommand cmd = connection.CreateCommand())
                    {
                        ReportProgress("Indexing suppression list", true);
                        cmd.CommandText = "create index ixb On b (value);";
                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reads list A twice. A first pass decides from the first record whether it is a header,
        /// then a second reader is opened with that flag. Each record becomes a key and the full
        /// record joined with the writer's separator, inserted into table a in multi-row statements
        /// of 200 rows inside one transaction. Returns the header fields, or null when there is no
        /// header.
        /// </summary>
        string[] ImportListA()
        {
            bool headerExist;

			Reader reader = Path.GetExtension(param.ListA) == ".csv" ? (Reader) new CsvReader(new StreamReader(param.ListA), false) : new TxtReader(new StreamReader(param.ListA), false);
			using (reader)
            {
                reader.ReadNextRecord();
				// Only the first record's first field is inspected: one containing @ is taken as a
				// data row, anything else as a header.
				headerExist = !reader[0].Contains("@");
			}
			
			// Reopened from the start because the first pass already consumed the first record.
			reader = Path.GetExtension(param.ListA) == ".csv" ? (Reader) new CsvReader(new StreamReader(param.ListA), headerExist) : new TxtReader(new StreamReader(param.ListA), headerExist);
            using(reader)
            {

                string[] currentHeaders = null;                
                if (headerExist)
                {
                    currentHeaders = reader.GetFieldHeaders();
                }
                
                using(SqliteConnection connection = new SqliteConnection(database))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        using (var cmd = connection.CreateCommand())
                        {
        
                            try
                            {
                                // 200 rows per INSERT; each row uses two parameters, the key and
                                // the joined record.
                                var batchSize = 200;
                                var columnsCount = reader.FieldCount;
                                var culture = CultureInfo.CurrentCulture;
                                cmd.CommandText = GetCommandForListA(batchSize);
                                
                                //add the parameters
                                for(int i = 0; i < batchSize * 2; ++i)
                                {
                                    cmd.Parameters.Add(String.Format("@a{0}", i * 2), DbType.String);
                                    cmd.Parameters.Add(String.Format("@a{0}", i * 2 + 1), DbType.String);
                                }
    
                                var total = 0;
                                while(true)
                                {
                                    var keyVals = new List<string>(batchSize * 2);
                                    // Counted before reading, so the message shows the batch's
                                    // upper bound, e.g. 400 while rows 201 to 400 are read.
                                    total += batchSize;
                                    ReportProgress("Importing row ", total, " from List A", false);

                                    // get the next 200 rows 
                                    while (keyVals.Count < batchSize * 2 && reader.ReadNextRecord())
                                    {
                                        var record = new string[columnsCount];
                                        reader.CopyCurrentRecordTo(record);
                                        //get the value.
                                        string matchValue = transformer.Transform(reader[0].Trim().ToLower(culture));
                                        // merge the rows and atach to the key
                                        string row = String.Join(writer.Separator, record);
                                        /// key
                                        keyVals.Add(matchValue);
                                        /// value
                                        keyVals.Add(row);
                                    }
    
                                    // if can still read insert batch
                                    if (keyVals.Count == batchSize * 2)
                                    {
                                        // Full batch: the prepared 200-row statement is reused and
                                        // only the values change, set by position, with index 2i
                                        // holding the key and 2i+1 the row.
                                        for (int i = 0; i < batchSize ; ++i)
                                        {
                                            cmd.Parameters[i * 2].Value = keyVals[i * 2];     // key
                                            cmd.Parameters[i * 2 + 1].Value = keyVals[i * 2 + 1]; // value
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    else 
                                    {
                                        // Short final batch: the statement is rebuilt for exactly
                                        // this many rows and its parameters are recreated, so 450
                                        // rows give two full batches and then one of 50. When the
                                        // row count is a multiple of 200, the last pass reads
                                        // nothing and inserts nothing.
                                        if (keyVals.Count > 0)
                                        {
                                            cmd.CommandText = GetCommandForListA(keyVals.Count / 2);
                                            cmd.Parameters.Clear();
                                            for (int i = 0; i < keyVals.Count / 2; ++i)
                                            {
                                                cmd.Parameters.Add(String.Format("@a{0}", i * 2), DbType.String).Value = keyVals[i * 2];
                                                cmd.Parameters.Add(String.Format("@a{0}", i * 2 + 1), DbType.String).Value = keyVals[i * 2 + 1];
                                            }
                                            cmd.ExecuteNonQuery();
                                        }
                                        break;
                                    }
                                }
                                transaction.Commit();
                            }
                            catch (Exception)
                            {
                                // Any failure rolls back all of list A's rows; the exception then
                                // reaches DoWork, whose finally resets the database.
                                transaction.Rollback();
                                throw;
                            }
                            return headerExist ? currentHeaders : null;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Loads list B one line per value, trimmed and lowercased like the keys of A, into table b
        /// and returns a transformer picked from the first value of the last batch inserted.
        /// </summary>
        ITransformer ImportListB()
        {
            ReportProgress("Importing row 0 from List B", true);
            using(SqliteConnection connection = new SqliteConnection(database))
            {
                connection.Open();
                using(SqliteTransaction transaction = connection.BeginTransaction())
                {
                    using(SqliteCommand cmd = connection.CreateCommand())
                    {
                        try 
                        {
                            using(StreamReader sr = new StreamReader(param.ListB))
                            {
                                // index grows by 200 per pass for the progress text, so it is an
                                // upper bound on the lines read.
                                int index = 0;
                                var batchSize = 200;
                                cmd.CommandText = GetCommandForListB(batchSize);
                                
                                //add the parameters
                                for(int i = 0; i < batchSize; ++i)
                                {
                                    cmd.Parameters.Add(String.Format("@v{0}", i), DbType.String);
                                }

                                // A batch can be shorter than 200 only at end of file, since the
                                // inner loop skips blank lines and stops early only when ReadLine
                                // returns null.
                                while(!sr.EndOfStream)
                                {
                                    index += batchSize;
                                    
                                    ReportProgress("Importing row ", index, " from List B", false);
                                    var lines = new List<string>(batchSize);

                                    // try get 200 lines
                                    while(lines.Count < batchSize)
                                    {
                                        string line = sr.ReadLine();
                                
                                        // nothing else to read.
                                        if(line == null)
                                        {
                                            break;
                                        }
                                        
                                        // nothing useful here.
                                        if (line == String.Empty || line.Trim() == String.Empty)
                                        {
                                            continue;
                                        }

                                        lines.Add(line.Trim().ToLower(CultureInfo.CurrentCulture));
                                    }
                                    
                                    //if you have enough to call it a 200 batch call it.
                                    if(lines.Count == batchSize)
                                    {
                                        // Full batch reuses the 200-row statement, setting its @v
                                        // parameters by position.
                                        for(int i = 0; i < lines.Count; ++i)
                                        {
                                            cmd.Parameters[i].Value = lines[i];
                                        }
                                        
                                        cmd.ExecuteNonQuery();
                                    }
                                    // if you don't have a batch, put whatever you found and jump out of the loop.
                                    else if(lines.Count > 0)
                                    {
                                        // Short final batch: rebuilding the statement and
                                        // recreating the parameters also makes Parameters[0] this
                                        // batch's first value.
                                        cmd.CommandText = GetCommandForListB(lines.Count);
                                        cmd.Parameters.Clear();
                                        for(int i = 0; i < lines.Count; ++i)
                                        {
                                            cmd.Parameters.Add(String.Format("@v{0}", i), DbType.String).Value = lines[i];
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            
                            transaction.Commit();
                            return TransformerFactory.Get(Convert.ToString(cmd.Parameters[0].Value));
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
        }
        
        string GetCommandForListB(int batchSize)
        {
            var sb = new StringBuilder(batchSize * 24);
            sb.AppendLine("Insert into b select @v0 as value ");
            for(int i = 0; i < batchSize - 1; ++i)
            {
                sb.AppendFormat("Union all select @v{0} ", i+1);
            }
            return sb.ToString();
        }
        
        string GetCommandForListA(int batchSize)
        {
            var sb = new StringBuilder(batchSize * 32);
            sb.AppendLine("Insert into a select @a0 as value, @a1 as line ");
            for(int i = 0; i < batchSize - 1; ++i)
            {
                sb.AppendFormat("Union all select @a{0}, @a{1} ", (i+1) * 2, (i+1) * 2 + 1);
            }
            return sb.ToString();
        }

		/// <summary>
		/// Runs the whole job synchronously on the caller's thread and returns the written file's
		/// path, which is the .zip path when Zip is set.
		/// </summary>
		public string Start(Options parameters)
		{
			this.param = parameters;
			return this.DoWork(this, new DoWorkEventArgs(0));
		}
		
		void OnReportProgress(string message)
		{
			NotifyProgressChanged(this, new ProgressChangedEventArgs(0, message));
		}
		
        /// <summary>
        /// Concatenates its three parts on the main thread, e.g. "Importing row " + 400 + " from
        /// List A". An unimportant message is dropped unless more than 200 ms have passed since the
        /// last posted one; an important one always posts and restarts the interval.
        /// </summary>
        void ReportProgress(string partOne, object partTwo, string partThree, bool important)
        {
	        var now = DateTime.UtcNow;	
        
			if (previous.Add(this.duration) < now || important)
			{
				this.ns.BeginInvokeOnMainThread(delegate
				{
					this.OnReportProgress(partOne + partTwo + partThree);
				});
				
                previous = now;
			}        
        }

        /// <summary>
        /// Same throttling as the three-part overload, for a ready-made message.
        /// </summary>
        void ReportProgress(string message, bool important)
        {
	        var now = DateTime.UtcNow;	
        
			if (previous.Add(this.duration) < now || important)
			{
				this.ns.BeginInvokeOnMainThread(delegate
				{
					this.OnReportProgress(message);
				});
				
				previous = now;
			}        
        }
    }
}
