using System;
using System.Collections.Generic;

namespace ScienceKit
{
    public partial class AsciiTable
    {
        /// <summary>
        /// Parses an Ascii Table from a text block. The column delimiter is TAB if the text
        /// contains one, otherwise SPACE. The data part is the first run of lines whose first
        /// column is a number; the lines before it are the header (its last line gives the
        /// column headers), the lines after it the footer.
        /// </summary>
        /// <param name="Text">The text of the table</param>
        public void LoadText(string Text)
        {
            // Start and length of every line; CRLF, CR and LF all end a line.
            List<int> start = new List<int>();
            List<int> length = new List<int>();
            for (int i = 0; i < Text.Length; i++)
            {
                start.Add(i);
                while (i < Text.Length && Text[i] != '\r' && Text[i] != '\n')
                    i++;
                length.Add(i - start[start.Count - 1]);
                if (i < Text.Length - 1 && Text[i] == '\r' && Text[i + 1] == '\n')
                    i++;
            }
            int numLines = start.Count;

            columnDelimiter = Text.IndexOf('\t') >= 0 ? '\t' : ' ';
            numDataColumns = 0;
            int first = 0;
            while (first < numLines && double.IsNaN(ParseFirstColumn(Text, start[first], length[first])))
                first++;
            int end = first;
            while (end < numLines && !double.IsNaN(ParseFirstColumn(Text, start[end], length[end])))
            {
                numDataColumns = Math.Max(numDataColumns, CountColumns(Text, start[end], length[end]));
                end++;
            }
            numDataLines = end - first;

            HeaderLines = new string[first];
            for (int i = 0; i < first; i++)
                HeaderLines[i] = Text.Substring(start[i], length[i]);
            FooterLines = new string[numLines - end];
            for (int i = end; i < numLines; i++)
                FooterLines[i - end] = Text.Substring(start[i], length[i]);
            ColumnHeaders = first > 0 ? SplitLine(HeaderLines[first - 1]) : new string[0];

            // Missing columns of shorter lines are NaN.
            Data = new double[numDataColumns, numDataLines];
            for (int row = 0; row < numDataLines; row++)
            {
                double[] values = ParseLine(Text, start[first + row], length[first + row]);
                for (int column = 0; column < numDataColumns; column++)
                    Data[column, row] = column < values.Length ? values[column] : double.NaN;
            }
            log.AppendLine(numDataLines + " data lines with " + numDataColumns + " columns, "
                + first + " header lines, " + FooterLines.Length + " footer lines read.");
        }
    }
}
