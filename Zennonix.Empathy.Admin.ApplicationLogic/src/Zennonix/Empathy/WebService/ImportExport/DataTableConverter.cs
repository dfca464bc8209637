/*
 * Converts DataTables to semicolon-separated CSV text, either whole or in chunks, and parses such
 * text back through CsvParser. Both writers put the column names on a header line and format each
 * cell with the given culture. A cell is wrapped in double quotes, with any inner quotes doubled,
 * when it holds a semicolon, a quote or a line break. The chunked writer repeats the header at the
 * start of every chunk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Zennonix.Empathy.WebService.ImportExport.Csv;

namespace Zennonix.Empathy.WebService.ImportExport
{
    public class DataTableConverter
    {
        /// <summary>
        /// The same character is used by the writers and by the parser in ConvertToDataTable.
        /// </summary>
        private const char separatorChar = ';';

        /// <summary>
        /// Converts a System.Data.DataTable to a semicolon-separated string of csv records
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static string ConvertToCsv(DataTable dataTable, CultureInfo cultureInfo)
        {
            if (dataTable == null) throw new ArgumentNullException("dataTable");

            using (StringWriter sw = new StringWriter())
            {
                int columnCounter = 0;
                foreach (DataColumn column in dataTable.Columns)
                {
                    if (columnCounter > 0)
                    {
                        sw.Write(separatorChar);
                    }
                    // Column names are written unquoted, unlike cell values.
                    sw.Write(column.ColumnName);

                    columnCounter++;
                }
                sw.WriteLine();

                foreach (DataRow row in dataTable.Rows)
                {
                    columnCounter = 0;
                    foreach (object item in row.ItemArray)
                    {
                        if (columnCounter > 0)
                        {
                            sw.Write(separatorChar);
                        }

                        // The culture decides number and date formats; for example, 1.5 becomes
                        // "1,5" under German culture. A DBNull cell becomes an empty string.
                        string itemString = Convert.ToString(item, cultureInfo);

                        // Escape when there is a semicolon, a citation mark or a line break
                        if (itemString.Contains(separatorChar) || itemString.Contains('"') || itemString.Contains('\n') || itemString.Contains('\r'))
                        {
                            // For example, He said "hi" is written as "He said ""hi""".
                            itemString = "\"" + itemString.Replace("\"", "\"\"") + "\"";
                        }

                        sw.Write(itemString);

                        columnCounter++;
                    }
                    sw.WriteLine();
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Converts a System.Data.DataTable to a chunks of semicolon-separated string of csv records with defult chunk size
        /// </summary>
        /// <param name="table">Table to be converted to chunks</param>
        /// <param name="cultureInfo"></param>
        public static IList<String> ConvertToCsvChunk(DataTable table, CultureInfo cultureInfo)
        {
            // With Int32.MaxValue as the limit, the row count never closes a chunk, leaving only
            // the size limit.
            return ConvertToCsvChunk(table, cultureInfo, Int32.MaxValue);
        }

        /// <summary>
        /// Converts a System.Data.DataTable to a chunks of semicolon-separated string of csv records
        /// </summary>
        /// <param name="table">Table to be converted to chunks</param>
        /// <param name="cultureInfo"></param>
        /// <param name="maxRowsPerChunk"></param>
        public static IList<String> ConvertToCsvChunk(DataTable table, CultureInfo cultureInfo, int maxRowsPerChunk)
        {
            List<String> result = new List<string>();

            // The initial capacity sits just above the 80,000-character limit that closes a chunk.
            StringWriter sw = new StringWriter(new System.Text.StringBuilder(84000));
            int chunkRowsCount = 0;
            // An empty table yields an empty list, without even a header chunk.
            for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
            {
                // An empty buffer means a new chunk has started, so the header is written first.
                if (sw.GetStringBuilder().Length == 0)
                {
                    int colIndex = 0;
                    foreach (DataColumn column in table.Columns)
                    {
                        if (colIndex > 0)
                        {
                            sw.Write(separatorChar);
                        }
                        sw.Write(column.ColumnName);

                        colIndex++;
                    }
                    sw.WriteLine();
                }


                int col = 0;
                DataRow row = table.Rows[rowIndex];
                foreach (object item in row.ItemArray)
                {

                    if (col > 0)
                    {
                        sw.Write(separatorChar);
                    }
                    string itemString = Convert.ToString(item, cultureInfo);
                    if (itemString.Contains(separatorChar) || itemString.Contains('"') || itemString.Contains('\n') || itemString.Contains('\r'))
                    {
                        itemString = '"' + itemString.Replace("\"", "\"\"") + '"';
                    }
                    sw.Write(itemString);

                    col++;
                }
                sw.WriteLine();

                chunkRowsCount++;

                // A chunk closes after the row that takes it past 80,000 characters, so a chunk
                // can exceed that by up to one row, or when the row count reaches maxRowsPerChunk.
                // With a limit of 100 and short rows, 250 rows give chunks of 100, 100 and 50. A
                // limit of 0 or less never matches the count.
                if (sw.GetStringBuilder().Length > 1000 * 80 || chunkRowsCount == maxRowsPerChunk)
                {
                    result.Add(sw.GetStringBuilder().ToString());
                    // Setting Length to 0 empties the buffer, so the next row starts a new chunk
                    // with its own header.
                    sw.GetStringBuilder().Length = 0;
                    chunkRowsCount = 0;
                }
            }

            // Keeps the rows left over after the last full chunk.
            if (sw.GetStringBuilder().Length > 0)
            {
                result.Add(sw.GetStringBuilder().ToString());
            }

            return result;
        }

        /// <summary>
        /// Converts Csv formatted string to a System.Data.DataTable
        /// </summary>
        /// <param name="csvData"></param>
        public static DataTable ConvertToDataTable(string csvData)
        {
            CsvParser parser = new CsvParser() { Separator = separatorChar.ToString(), Source = csvData };
            if (parser.Parse())
            {
                return parser.DataTable;
            }
            // A failed parse surfaces as an ArgumentException carrying the parser's error text.
            throw new ArgumentException(parser.ErrorText, "csvData");
        }
    }
}
