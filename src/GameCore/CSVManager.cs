/*
 * Loads comma-separated text into a table whose first row names the columns, then lets callers
 * fetch a data row by its first cell and read typed values from it by column name. CsvParser turns
 * the text into jagged string rows. CSVTable keeps those rows, maps each header name to its column
 * index and wraps each data row in a CSVTableElement that holds the table and a row index. Element
 * getters find the column, read the cell and convert it with the invariant culture. The Get
 * variants log problems, while the TryGet variants pass logError false and stay silent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameCore
{
    public class CSVTableElement
    {
        /// <summary>
        /// Shared by all elements of the same table; cells are read through it on each access.
        /// </summary>
        private CSVTable table;
        /// <summary>
        /// Index into table.rows, where 0 is the header row, so data elements start at 1.
        /// </summary>
        public int rowIndex;
        public string[] row { get { return table?.rows[rowIndex]; } }
        public string firstCell
        {
            get
            {
                // This first cell is the key CSVTable uses for its element lookup.
                if (row == null) return null;
                return row[0];
            }
        }

        /// <summary>
        /// Pairs each cell with the header at the same position; cells past the last header, e.g.
        /// from a trailing delimiter, have no header and are skipped.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetHeaderValuePairs()
        {
            // A row shorter than the header row yields only as many pairs as it has cells.
            for (int i = 0; i < row.Length && i < table.headerRow.Length; i++)
            {
                var header = table.headerRow[i];
                var value = row[i];
                yield return new KeyValuePair<string, string>(header, value);
            }
        }
        public CSVTableElement(CSVTable table, int row)
        {
            this.table = table;
            this.rowIndex = row;
        }
        public Vector3 GetVector(string header)
        {
            // The cell must have been quoted in the file, since the parser splits unquoted commas
            // into separate cells. Two parts give z = 0, e.g. "1.5,2" becomes (1.5, 2, 0); other
            // counts give zero. Unlike TryGetVector, a bad number throws out of Convert.
            string[] values = GetString(header).Split(',');
            if (values.Length == 2)
                return new Vector2(Convert<float>(values[0]), Convert<float>(values[1]));
            else if (values.Length == 3)
                return new Vector3(Convert<float>(values[0]), Convert<float>(values[1]), Convert<float>(values[2]));
            else
                return Vector3.zero;
        }

        public Rect GetRect(string header)
        {
            // Needs exactly four parts in Rect constructor order (x, y, width, height), e.g.
            // "0,0,10,5" is a 10-by-5 rect at the origin.
            string[] values = GetString(header).Split(',');
            if (values.Length == 4)
                return new Rect(Convert<float>(values[0]), Convert<float>(values[1]), Convert<float>(values[2]), Convert<float>(values[3]));
            else
                return Rect.zero;
        }

        public string GetString(string header)
        {
            return GetValue(header, true);
        }

        public float GetFloat(string header)
        {
            return GetValue<float>(header, true);
        }

        public bool GetBool(string header)
        {
            return GetValue<bool>(header, true);
        }

        public int GetInt(string header)
        {
            return GetValue<int>(header, true);
        }

        /// <summary>
        /// Same as GetVector but swallows conversion errors; a missing header gives zero too.
        /// </summary>
        public Vector3 TryGetVector(string header)
        {
            try
            {
                string[] values = TryGetString(header).Split(',');
                if (values.Length == 2)
                    return new Vector2(Convert<float>(values[0]), Convert<float>(values[1]));
                else if (values.Length == 3)
                    return new Vector3(Convert<float>(values[0]), Convert<float>(values[1]), Convert<float>(values[2]));
            }
            catch (Exception e)
            {
            }
            return Vector3.zero;
        }

        public string TryGetString(string header)
        {
            return GetValue(header, false);
        }

        public float TryGetFloat(string header)
        {
            return GetValue<float>(header, false);
        }

        public bool TryGetBool(string header)
        {
            return GetValue<bool>(header, false);
        }

        public int TryGetInt(string header)
        {
            return GetValue<int>(header, false);
        }


        /// <summary>
        /// A failed conversion returns default(T), e.g. GetInt on an empty or non-numeric cell
        /// gives 0. For value types a missing header also ends here, since converting null throws,
        /// so both error messages are logged.
        /// </summary>
        public T GetValue<T>(string header, bool logError = true)
        {
            var valueStr = GetValue(header, logError);
            try
            {
                return Convert<T>(valueStr);
            }
            catch (Exception e)
            {
                if (logError)
                    Debug.LogError($"failed convert '{valueStr}' to '{typeof(T)}' at '{header}' key:'{firstCell}'");
            }
            return default(T);
        }

        /// <summary>
        /// An unknown header returns null, logging the error when logError is set.
        /// </summary>
        private string GetValue(string header, bool logError = true)
        {
            if (table == null)
                return null;
            string value = null;
            // The parser keeps short rows short, so a cell past the row's end reads as empty.
            if (table.headerToCellIndex.TryGetValue(header, out var cell))
                value = cell < row.Length ? row[cell] : "";
            // The hint lists the header row as parsed, including the empty and repeated names that
            // the lookup leaves out.
            if (value == null && logError)
                Debug.LogError("Invalid header: " + header + ". All headers:" + table.rows[0].JoinStrings(", "));
            return value;
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads the same everywhere; "true"/"false"
        /// work for bool, "1" does not.
        /// </summary>
        private T Convert<T>(object value)
        {
            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) { throw e; }
        }
    }

    /// <summary>
    /// The lookups are built only in the constructor, from the whole CSV text.
    /// </summary>
    public class CSVTable
    {
        public string[] headerRow;
        public string[][] rows;
        public List<CSVTableElement> elements = new List<CSVTableElement>();
        public Dictionary<string, CSVTableElement> elementLookup = new Dictionary<string, CSVTableElement>();
        public Dictionary<string, int> headerToCellIndex = new Dictionary<string, int>();


        public CSVTable(string table)
        {
            rows = CsvParser.Parse(table, ',', '\"');
            // Empty input leaves headerRow null and the collections empty.
            if (rows.Length == 0) return;
            headerRow = rows[0];
            // Empty header names get no entry, and a repeated name maps to its first column; e.g.
            // headers "id,,name,id" give id→0 and name→2.
            headerToCellIndex = headerRow.Select((x, i) => new { x, i }).Where(x => x.x.IsNullOrEmpty() == false).GroupBy(x => x.x).Select(x => x.First()).ToDictionary(x => x.x, x => x.i);
            // Indexes are taken before Skip, so element rowIndex values match positions in rows
            // and start at 1.
            elements = rows.Select((x, i) => new CSVTableElement(this, i)).Skip(1).ToList();
            // Rows sharing a first cell keep only the earliest. The parser never yields a row
            // without cells, so firstCell is never null here.
            elementLookup = elements.GroupBy(x => x.firstCell).Select(x => x.First()).ToDictionary(x => x.firstCell, x => x);
        }

        public CSVTableElement GetElement(string key)
        {
            return elementLookup.TryGetValue(key);
        }
    }

    public static class CsvParser
    {
        public static string[][] Parse(string content, char delimiter, char qualifier)
        {
            // ToArray runs the lazy parser to the end before the using block disposes the reader.
            using (var reader = new StringReader(content))
                return Parse(reader, delimiter, qualifier).ToArray();
        }
        private static IEnumerable<string[]> Parse(TextReader reader, char delimiter, char qualifier)
        {
            // inQuote is true between an opening qualifier and its closing one; record gathers the
            // current row's finished cells, and sb holds the cell being read.
            bool inQuote = false;
            List<string> record = new List<string>();
            StringBuilder sb = new StringBuilder();

            while (reader.Peek() != -1)
            {
                var readChar = (char)reader.Read();

                // A line ends at \n or \r\n; a lone \r is ordinary text.
                if (readChar == '\n' || (readChar == '\r' && (char)reader.Peek() == '\n'))
                {
                    // If it's a \r\n combo consume the \n part and throw it away.
                    if (readChar == '\r')
                        reader.Read();

                    // Inside quotes the line break is kept in the cell as written.
                    if (inQuote)
                    {
                        if (readChar == '\r')
                            sb.Append('\r');
                        sb.Append('\n');
                    }
                    else
                    {
                        // Flushes the last cell; a trailing delimiter leaves an empty final cell,
                        // e.g. "a,b," gives three cells.
                        if (record.Count > 0 || sb.Length > 0)
                        {
                            record.Add(sb.ToString());
                            sb.Clear();
                        }

                        // A blank or all-whitespace line has no cells and is skipped rather than
                        // yielded as an empty row.
                        if (record.Count > 0)
                            yield return record.ToArray();

                        // Capacity hint sized to the previous row's width.
                        record = new List<string>(record.Count);
                    }
                }
                else if (sb.Length == 0 && !inQuote)
                {
                    // At the start of an unquoted cell, a qualifier opens quoting, a delimiter
                    // closes an empty cell and leading whitespace is dropped. Trailing spaces are
                    // kept, so "a ,b" gives "a ".
                    if (readChar == qualifier)
                        inQuote = true;
                    else if (readChar == delimiter)
                    {
                        record.Add(sb.ToString());
                        sb.Clear();
                    }
                    // trim spaces
                    else if (!char.IsWhiteSpace(readChar))
                        sb.Append(readChar);
                }
                else if (readChar == delimiter)
                {
                    // Quoted delimiters belong to the cell text.
                    if (inQuote)
                        sb.Append(delimiter);
                    else
                    {
                        record.Add(sb.ToString());
                        sb.Clear();
                    }
                }
                else if (readChar == qualifier)
                {
                    // Outside quotes, a qualifier in the middle of a cell is plain text, e.g. ab"c
                    // stays as written.
                    if (inQuote)
                    {
                        // A doubled qualifier inside quotes is one literal qualifier, e.g. "a""b"
                        // reads a"b. A single one closes the quote, and any later characters keep
                        // adding to the same cell.
                        if ((char)reader.Peek() == qualifier)
                        {
                            reader.Read();
                            sb.Append(qualifier);
                        }
                        else
                            inQuote = false;
                    }
                    else
                        sb.Append(readChar);
                }
                else
                    sb.Append(readChar);
            }
            // Flushes the final row when the text does not end in a line break.
            if (record.Count > 0 || sb.Length > 0)
                record.Add(sb.ToString());

            if (record.Count > 0)
                yield return record.ToArray();
        }
    }
}
