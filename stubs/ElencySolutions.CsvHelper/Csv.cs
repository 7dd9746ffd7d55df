// Stand-in for ElencySolutions.CsvHelper, which no registry serves: the reader, writer and file
// model that CSVWorker uses, handing the CSV work on to the served CsvHelper package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ElencySolutions.CsvHelper
{
    public class CsvRecord
    {
        public List<string> Fields { get; } = new List<string>();
    }

    public class CsvFile
    {
        public List<string> Headers { get; } = new List<string>();
        public List<CsvRecord> Records { get; } = new List<CsvRecord>();
    }

    /// <summary>
    /// Reads one row a call into Fields; the header row, when there is one, is the first read.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly StreamReader _Reader;
        private readonly global::CsvHelper.CsvParser _Parser;

        public CsvReader(Stream stream, Encoding encoding)
        {
            _Reader = new StreamReader(stream, encoding);
            _Parser = new global::CsvHelper.CsvParser(_Reader);
        }

        public bool HasHeaderRow { get; set; }
        public List<string> Fields { get; private set; } = new List<string>();

        public bool ReadNextRecord()
        {
            var row = _Parser.Read();
            if (row == null) return false;
            Fields = row.ToList();
            return true;
        }

        public void Dispose()
        {
            _Parser.Dispose();
            _Reader.Dispose();
        }
    }

    public class CsvWriter : IDisposable
    {
        /// <summary>
        /// Writes the headers, then each record, a row each.
        /// </summary>
        public void WriteCsv(CsvFile file, Stream stream, Encoding encoding)
        {
            using (var writer = new StreamWriter(stream, encoding))
            using (var csv = new global::CsvHelper.CsvWriter(writer))
            {
                foreach (var row in new[] { file.Headers }.Concat(file.Records.Select(r => r.Fields)))
                {
                    foreach (var field in row)
                        csv.WriteField(field);
                    csv.NextRecord();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
