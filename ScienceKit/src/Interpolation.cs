/*
 * A piecewise-linear lookup table. AddPoint appends points and records each segment's slope. CalcY
 * interpolates between neighbouring points, or extends the first or last segment beyond the table.
 * The loaders parse text through AsciiTable, grow the capacity to the row count, clear the table
 * and add one point per row. Points are expected in ascending x; AddPoint only rejects an x equal
 * to the previous one.
 */
using System;
using System.IO;

namespace ScienceKit
{
    public class Interpolation
    {
        private double[] tableX;
        private double[] tableY;
        /// <summary>
        /// For k ≥ 1, slope[k] is the slope of the segment ending at point k. slope[0] copies
        /// slope[1] for extrapolation below the first point.
        /// </summary>
        private double[] slope;
        private int numPoints;
        private int numPoints1;
        private int maxPoints;

        public Interpolation(int MaxPoints)
        {
            maxPoints= MaxPoints;
            Clear();
        }

        public void Clear()
        {
            numPoints = 0;
            tableX = new double[maxPoints];
            tableY = new double[maxPoints];
            slope = new double[maxPoints + 1];
        }

        public void AddPoint(double x, double y)
        {
            // Capacity is fixed by the constructor or raised by LoadTable.
            if (numPoints == maxPoints)
                throw new Exception("Too many points in interpolation");
            tableX[numPoints] = x;
            tableY[numPoints] = y;
            if (numPoints > 0)
            {
                double dx = tableX[numPoints] - tableX[numPoints - 1];
                if (dx == 0) 
                    throw new Exception("Interpolation table contains identical x values");
                slope[numPoints] = (tableY[numPoints] - tableY[numPoints - 1]) / dx;
                if (numPoints == 1) slope[0] = slope[1];
                // Pre-fills the next slot, so slope always has an entry one past the last point.
                slope[numPoints + 1] = slope[numPoints];
            }
            numPoints++;
            numPoints1 = numPoints - 1;
        }

        public void SetTable(double[] xArray, double[] yArray)
        {

        }

        /// <summary>
        /// Scans for the first point at or above x, stopping at the last point. With points (0,0),
        /// (2,4), (4,0): x = 3 stops at index 2 and gives 4 + 1 × (-2) = 2. x = 5 also stops at
        /// index 2 and extends the last segment to -2. x = -1 gives 0 + (-1) × 2 = -2. A table of
        /// one point returns its y for any x.
        /// </summary>
        public double CalcY(double x)
        {
            if (numPoints < 2)
            {
                if(numPoints==0) throw new Exception("No points in interpolation table");
                return tableY[0];
            }

            int index = 0;
            while ((x > tableX[index]) && (index < numPoints1)) index++;
            if (index == 0)
                return tableY[0] + (x - tableX[0]) * slope[0];
            else
                return tableY[index - 1] + (x - tableX[index - 1]) * slope[index];
        }


        public void LoadStream(Stream stream, int xColumn, int yColumn)
        {
            StreamReader sr = new StreamReader(stream);
            string Text = sr.ReadToEnd();
           LoadText(Text, xColumn, yColumn);
        }

        public void LoadFile(string Filename, int xColumn, int yColumn)
        {
            LoadText(File.ReadAllText(Filename), xColumn, yColumn);
        }


        public void LoadText(string Text, int xColumn, int yColumn)
        {
            AsciiTable table = new AsciiTable();
            table.LoadText(Text);
            LoadTable(table, xColumn, yColumn);
        }

        public void LoadTable(AsciiTable table, int xColumn, int yColumn)
        {
            int n = table.NumDataLines;
            if (table.NumDataColumns < 2 || n < 2)
            {
                throw new Exception("No suitable data found in interpolation table file");
            }

            if (xColumn < 0 || xColumn >= table.NumDataColumns)
            {
                throw new Exception("xColumn value out of range");
            }
            if (yColumn< 0 || yColumn >= table.NumDataColumns)
            {
                throw new Exception("yColumn value out of range");
            }

            // Growing maxPoints before Clear lets a file larger than the initial capacity load in
            // full.
            if (n>maxPoints) maxPoints = n;

            Clear();
            double[,] Data= table.Data;
            for (int i=0; i<n; i++)
	            {
                    // Data is indexed by column first, then by row.
                    AddPoint(Data[xColumn, i], Data[yColumn, i]);
	            }
        }
    }
}
