using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace ScienceKit
{
    /// <summary>
    /// A class to parse an ASCII table as is written by the simple table in LabView,
    /// other Multistat Science Suite Programs, and programs written by ourself. 
    /// Features of the Table:
    /// * Different lines may contain a different number of columns up to the Maximum.
    /// * Different Column Delimiters: TAB, SPACE.
    /// * Different Line Delimiters: CRLF, CR NL.
    /// </summary>
    /// <remarks>
    /// Does not work yet:
    /// * No handling of non-numeric data
    /// </remarks>
    public partial class AsciiTable
    {
        /// <summary>
        /// Lines within the Header part of the table. 
        /// </summary>
        public string[] HeaderLines;
        public string[] FooterLines;
        public string[] ColumnHeaders;
        private char columnDelimiter;
        private int numDataColumns ;
        private int numDataLines ;

        /// <summary>
        /// The data read from the table.
        /// </summary>
        public double[,] Data;

        /// <summary>
        /// The column delimiter, that was last used. 
        /// </summary>
        public char ColumnDelimiter { get { return columnDelimiter; } }
        /// <summary>
        /// The number of columns in the data part.
        /// </summary>
        public int NumDataColumns { get { return numDataColumns; } }
        /// <summary>
        /// The number of lines (rows) in the data part.
        /// </summary>
        public int NumDataLines { get { return numDataLines; } }
        /// <summary>
        /// Returns a string containing a logs messages, that occured
        /// while loading and parsing the data.
        /// </summary>
        public string Log { get { return log.ToString(); } }
        /// <summary>
        /// Messages accumulate across loads; nothing shown here clears them.
        /// </summary>
        StringBuilder log = new StringBuilder(512);

        /// <summary>
        /// Loads and parses an Ascii Table from a data stream.
        /// </summary>
        /// <param name="stream">the Stream to read the Ascii Table from</param>
        public void LoadStream(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            string text = reader.ReadToEnd();
            LoadText(text);
        }
        /// <summary>
        /// Loads and parses the Ascii Table from a file. 
        /// </summary>
        /// <param name="Filename">Path an name of the file</param>
        public void LoadFile(string Filename)
        {
            LoadText(File.ReadAllText(Filename));
        }

        /// <summary>
        /// Read a line within the Data part Text block.
        /// If any columns cannot be parsed as a number it returns double.NaN
        /// </summary>
        /// <param name="Line">Line to be read</param>
        /// <returns>A double array containing the values read.</returns>
        private double[] ParseLine(string Line, int Start, int Length)
        {
            string[] m_DataRow = SplitLine(Line, Start, Length);
            double[] result = new double[m_DataRow.Length];
            for (int i = 0; i < m_DataRow.Length; i++)
            {
                if (!double.TryParse(m_DataRow[i].Replace(',', '.'), NumberStyles.Any,
                    NumberFormatInfo.InvariantInfo, out result[i]))
                    result[i] = double.NaN;
            }
            return result;
        }

        /// <summary>
        /// Split a line into single columns.
        /// </summary>
        /// <param name="line">the line to be split</param>
        /// <returns>an array of individual columns</returns>
        public string[] SplitLine(string line)
        {
            return SplitLine(line, 0, line.Length);
        }

        private string[] SplitLine(string Text, int Start, int Length)
        {
            // Pre-sizes the list to the known column count, or 128 before columns are known.
            int num = numDataColumns;
            if (num == 0)
                num = 128;
            List<string> result = new System.Collections.Generic.List<string>(num);
            int iChar = Start;
            int beginOfEntry;
            // Start plus Length bounds the scan, so the line can be a slice of a larger text.
            int iEnd = Start + Length; // subsequent EOLNs should be treated as single,
            // to get a last column with evaluating any content. 
            bool requiresSepcialEvaluation = false;
            while (iChar < iEnd)
            {
                // With space delimiters subsequent spaces should be treated as a single one.
                if (columnDelimiter == ' ')
                    while (iChar < iEnd && Text[iChar] == ' ')
                        iChar++;
                beginOfEntry = iChar;
                while (iChar < iEnd && Text[iChar] != columnDelimiter)
                {
                    // Quote marks
                    if (Text[iChar] == '"' && iChar < iEnd - 1)
                    {
                        requiresSepcialEvaluation = true;
                        // search for the next quote mark.
                        do
                        {
                            iChar++;
                        } while (Text[iChar] != '"' && iChar < iEnd - 1);
                    }
                    iChar++;
                }
                if (requiresSepcialEvaluation)
                {   // Quote marks inside the entry are double as well. 
                    StringBuilder entryText = new StringBuilder(iChar - beginOfEntry);
                    // A doubled quote mark becomes one literal quote; single quote marks are
                    // dropped.
                    for (int i = beginOfEntry; i < iChar - 1; i++)
                    {
                        if (Text[i] != '"')
                            entryText.Append(Text[i]);
                        else if (Text[i + 1] == '"')
                        {
                            entryText.Append('"');
                            i++;
                        }
                    }
                    // The last character is handled on its own, since the loop above stops before
                    // it to keep i + 1 inside the entry.
                    if (Text[iChar - 1] != '"')
                        entryText.Append(Text[iChar - 1]);
                    result.Add(entryText.ToString());
                }
                else
                    result.Add(Text.Substring(beginOfEntry, iChar - beginOfEntry));
                // Skips the delimiter that ended the entry.
                iChar++;
                requiresSepcialEvaluation = false;
                // The next character is EOL (If the last column is empty, 
                // the reading process would stop without evaluating if it were empty)
                if (iChar == iEnd)
                    result.Add("");
            }

            return result.ToArray();
        }

        /// <summary>
        /// Count the columns in a given line by counting the column delimiters.
        /// It is assumed that this line is repeated in all other lines.
        /// </summary>
        /// <param name="Text">a text block</param>
        /// <param name="Start">the begin of a line to be counted</param>
        /// <param name="Length">the length of the line to be counted</param>
        /// <returns>number of columns in the block</returns>
        private int CountColumns(string Text, int Start, int Length)
        {
            int result = 0;
            int iChar = Start;
            int iEnd = Start + Length;
            while (iChar < iEnd)
            {
                // Multiple spaces as column delimiter
                if (columnDelimiter == ' ')
                    while (iChar < iEnd && Text[iChar] == ' ')
                        iChar++;
                while (iChar < iEnd && Text[iChar] != columnDelimiter)
                {
                    // Quote marks
                    if (Text[iChar] == '"' && iChar < iEnd - 1)
                        do
                        {
                            iChar++;
                        } while (Text[iChar] != '"' && iChar < iEnd - 1);

                    iChar++;
                }
                // Counts entries the same way as SplitLine, so both agree on trailing delimiters
                // and quoted text.
                result++;
                iChar++;
                // The next character is EOL (If the last column is empty, 
                // the reading process would stop without evaluating if it were empty)
                if (iChar == iEnd)
                    result++;
            }

            return result;
        }

        /// <summary>
        /// Only the first column is parsed, without splitting the whole line; text that is no
        /// number gives NaN.
        /// </summary>
        private double ParseFirstColumn(string Text, int Start, int Length)
        {
            int iChar = Start;
            int iEnd = Start + Length;
            bool isQuoted = false;
            // Multiple spaces as column delimiter
            if (columnDelimiter == ' ')
                while (iChar < iEnd && Text[iChar] == ' ')
                    iChar++;
            while (iChar < iEnd && Text[iChar] != columnDelimiter)
            {
                // Quote marks
                if (Text[iChar] == '"' && iChar < iEnd - 1)
                {
                    isQuoted = true;
                    // search the next quote mark.
                    do
                    {
                        iChar++;
                    } while (Text[iChar] != '"' && iChar < iEnd - 1);
                }
                iChar++;
            }

            string entryText;
            if (isQuoted)
            {
                // Quote handling matches SplitLine, including doubled quotes.
                StringBuilder entryBuilder = new StringBuilder(iChar - Start);
                // Quote marks inside the entry are double as well. 
                for (int i = Start; i < iChar - 1; i++)
                {
                    if (Text[i] != '"')
                        entryBuilder.Append(Text[i]);
                    else if (Text[i + 1] == '"')
                    {
                        entryBuilder.Append('"');
                        i++;
                    }
                }
                if (Text[iChar - 1] != '"')
                    entryBuilder.Append(Text[iChar - 1]);
                entryText = entryBuilder.ToString();
            }
            else
            {
                entryText = Text.Substring(Start, iChar - Start);
            }
            double result;
            if (!double.TryParse(entryText.Replace(',', '.'), NumberStyles.Any,
                NumberFormatInfo.InvariantInfo, out result))
                result = double.NaN;
            return result;
        }

    }
}
