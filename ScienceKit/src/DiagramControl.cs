using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ScienceKit
{
    /// <summary>
    /// Diagram with linear or logarithmic axes. Drawing starts with Start, which takes the axis
    /// ranges, and ends with Finish, which shows the picture. All drawing goes through the
    /// protected Graphics and the virtual primitives, so that DiagramControlGraphic and
    /// DiagramControlPDF can send it elsewhere.
    /// </summary>
    public class DiagramControl : UserControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// What dragging the mouse along an axis does to the range of that axis
        /// </summary>
        public enum DragAxisStyle
        {
            None,
            /// <summary>Scales the range around the grabbed value; dragging towards the upper end zooms in</summary>
            Zoom,
            /// <summary>Grabbed in its outer thirds, the grabbed end follows the mouse; grabbed in the middle, the range shifts</summary>
            ShiftAndScale,
            /// <summary>The upper end moves so that the grabbed value follows the mouse</summary>
            RightSide
        }

        protected Graphics gr;
        protected int bmWidth, bmHeight;
        protected float borderLeft = 40, borderRight = 10, borderTop = 10, borderBottom = 40;
        protected Font diagramFont = new Font("Microsoft Sans Serif", 9F);
        protected Pen axisPen = new Pen(Color.Black);
        protected Brush axisBrush = new SolidBrush(Color.Black);
        protected Brush selectionBoxBrush = new SolidBrush(Color.FromArgb(60, Color.RoyalBlue));
        protected string axisLabelX = "", axisLabelY = "";
        // Boxes of the labels drawn since Start, so that later labels can avoid them.
        protected int labelsCount;
        protected float[] labelsTop = new float[100], labelsBottom = new float[100], labelsLeft = new float[100], labelsRight = new float[100];

        private Bitmap bm;
        private Color axisColor = Color.Black, gridColor = Color.FromArgb(230, 230, 230);
        private Pen gridPen = new Pen(Color.FromArgb(230, 230, 230));
        // Screen position = offset + scale * value, with the value as log10 on a logarithmic axis.
        private double scaleX, offsetX, scaleY, offsetY;
        private Point lastPixel;
        // Axis being dragged (0 none, 1 x, 2 y), the fraction of the axis grabbed and the range at
        // that moment.
        private int dragAxis;
        private float dragStart, dragMin, dragMax;

        public DiagramControl()
        {
            DoubleBuffered = true;
        }

        /// <summary>The form designers bracket the property settings with these; nothing waits for them</summary>
        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>Raised while the x range is dragged with the mouse; the owner redraws</summary>
        public event EventHandler AxisDraggedX;
        /// <summary>Raised while the y range is dragged with the mouse; the owner redraws</summary>
        public event EventHandler AxisDraggedY;

        /// <summary>Value at the left end of the x axis</summary>
        public float MinX { get; set; } = -1;
        /// <summary>Value at the right end of the x axis</summary>
        public float MaxX { get; set; } = 1;
        /// <summary>Value at the bottom of the y axis</summary>
        public float MinY { get; set; } = -1;
        /// <summary>Value at the top of the y axis</summary>
        public float MaxY { get; set; } = 1;
        /// <summary>Logarithmic x axis</summary>
        public bool LogX { get; set; }
        /// <summary>Logarithmic y axis</summary>
        public bool LogY { get; set; }
        public DragAxisStyle DragAxisX { get; set; }
        public DragAxisStyle DragAxisY { get; set; }
        /// <summary>Background of the plot area; the margins take BackColor</summary>
        public Color DiagramColor { get; set; } = Color.White;

        /// <summary>Margin left of the plot area, in pixels</summary>
        public float BorderLeft
        {
            get { return borderLeft; }
            set { borderLeft = value; }
        }

        public float BorderRight
        {
            get { return borderRight; }
            set { borderRight = value; }
        }

        public float BorderTop
        {
            get { return borderTop; }
            set { borderTop = value; }
        }

        public float BorderBottom
        {
            get { return borderBottom; }
            set { borderBottom = value; }
        }

        /// <summary>Colour of frame, ticks and axis labels</summary>
        public Color AxisColor
        {
            get { return axisColor; }
            set
            {
                axisColor = value;
                axisPen = new Pen(value);
                axisBrush = new SolidBrush(value);
            }
        }

        public Color GridColor
        {
            get { return gridColor; }
            set
            {
                gridColor = value;
                gridPen = new Pen(value);
            }
        }

        /// <summary>Font of tick labels, axis labels and DrawLabel</summary>
        public Font DiagramFont
        {
            get { return diagramFont; }
            set { diagramFont = value; }
        }

        /// <summary>Title under the x axis; "" for none</summary>
        public string AxisLabelX
        {
            get { return axisLabelX; }
            set { axisLabelX = value; }
        }

        /// <summary>Title left of the y axis, reading upwards; "" for none</summary>
        public string AxisLabelY
        {
            get { return axisLabelY; }
            set { axisLabelY = value; }
        }

        /// <summary>
        /// Starts drawing on a new picture of the control's size, cleared, with the current axis ranges
        /// </summary>
        public virtual void Start()
        {
            if (gr != null)
                gr.Dispose();
            if (bm != null)
                bm.Dispose();
            bmWidth = Math.Max(ClientSize.Width, 1);
            bmHeight = Math.Max(ClientSize.Height, 1);
            bm = new Bitmap(bmWidth, bmHeight);
            gr = Graphics.FromImage(bm);
            gr.Clear(BackColor == Color.Transparent ? Color.White : BackColor);
            using (Brush br = new SolidBrush(DiagramColor))
                gr.FillRectangle(br, borderLeft, borderTop, bmWidth - borderLeft - borderRight, bmHeight - borderTop - borderBottom);
            labelsCount = 0;
            lastPixel = new Point(int.MaxValue, 0);
            SetCoordTransformation();
        }

        /// <summary>
        /// Ends drawing and shows the picture, which stays until the next Finish
        /// </summary>
        public virtual void Finish()
        {
            if (gr != null)
                gr.Dispose();
            gr = null;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (bm != null)
                e.Graphics.DrawImageUnscaled(bm, 0, 0);
        }

        /// <summary>
        /// Computes the mapping of data to drawing units from the axis ranges, scales and borders
        /// </summary>
        protected void SetCoordTransformation()
        {
            double x0 = LogX ? Math.Log10(MinX) : MinX, x1 = LogX ? Math.Log10(MaxX) : MaxX;
            double y0 = LogY ? Math.Log10(MinY) : MinY, y1 = LogY ? Math.Log10(MaxY) : MaxY;
            scaleX = (bmWidth - borderLeft - borderRight) / (x1 - x0);
            offsetX = borderLeft - x0 * scaleX;
            scaleY = -(bmHeight - borderTop - borderBottom) / (y1 - y0);
            offsetY = bmHeight - borderBottom - y0 * scaleY;
        }

        // Far-off values are held within a million units, so that lines towards them stay drawable.
        private static int Round(double p)
        {
            return (int)Math.Round(Math.Max(-1e6, Math.Min(1e6, p)));
        }

        public int CoordToScreenX(float xd)
        {
            return Round(offsetX + scaleX * (LogX ? Math.Log10(xd) : xd));
        }

        public int CoordToScreenY(float yd)
        {
            return Round(offsetY + scaleY * (LogY ? Math.Log10(yd) : yd));
        }

        public float ScreenToCoordX(int xs)
        {
            double v = (xs - offsetX) / scaleX;
            return (float)(LogX ? Math.Pow(10, v) : v);
        }

        public float ScreenToCoordY(int ys)
        {
            double v = (ys - offsetY) / scaleY;
            return (float)(LogY ? Math.Pow(10, v) : v);
        }

        /// <summary>
        /// Tick positions of an axis, with a label for major ticks and null for minor ones.
        /// Linear axes step by 1, 2 or 5 times a power of ten, at least spacing units apart;
        /// logarithmic axes tick at 1 to 9 times each power of ten and label the decades.
        /// </summary>
        private static List<KeyValuePair<float, string>> Ticks(float min, float max, bool log, float length, float spacing)
        {
            List<KeyValuePair<float, string>> ticks = new List<KeyValuePair<float, string>>();
            if (log)
            {
                double a = Math.Log10(min), b = Math.Log10(max);
                if (!(b > a))
                    return ticks;
                for (int k = (int)Math.Floor(a); k <= (int)Math.Ceiling(b); k++)
                    for (int m = 1; m < 10; m++)
                    {
                        double v = m * Math.Pow(10, k);
                        // Less than two decades also get labels at 2 and 5.
                        if (v >= min * 0.9999 && v <= max * 1.0001)
                            ticks.Add(new KeyValuePair<float, string>((float)v,
                                m == 1 || (b - a < 2 && (m == 2 || m == 5)) ? v.ToString("G4") : null));
                    }
                return ticks;
            }
            double range = max - min;
            if (!(range > 0))
                return ticks;
            double rough = range / Math.Max(length / spacing, 1);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double r = rough / mag;
            int digit = r <= 1 ? 1 : r <= 2 ? 2 : r <= 5 ? 5 : 10;
            double step = digit * mag;
            int sub = digit == 2 ? 4 : 5;
            int decimals = Math.Max(0, (int)-Math.Floor(Math.Log10(step) + 1e-6));
            for (long i = (long)Math.Ceiling(min * sub / step - 1e-6); i <= max * sub / step + 1e-6; i++)
            {
                double v = i * step / sub;
                ticks.Add(new KeyValuePair<float, string>((float)v, i % sub == 0 ? v.ToString("F" + decimals) : null));
            }
            return ticks;
        }

        /// <summary>
        /// Draws grid lines at the major ticks of both axes
        /// </summary>
        public void DrawGrid()
        {
            foreach (KeyValuePair<float, string> t in Ticks(MinX, MaxX, LogX, bmWidth - borderLeft - borderRight, 70))
                if (t.Value != null)
                    DrawVerticalLine(t.Key, gridPen);
            foreach (KeyValuePair<float, string> t in Ticks(MinY, MaxY, LogY, bmHeight - borderTop - borderBottom, 30))
                if (t.Value != null)
                    DrawHorizontalLine(t.Key, gridPen);
        }

        /// <summary>
        /// Draws margins, frame, axis titles and the ticks with their labels
        /// </summary>
        public void DrawAxes()
        {
            // The margins are painted first, because the tick labels lie in them.
            DrawAxisLabelsAndBorder();
            foreach (KeyValuePair<float, string> t in Ticks(MinX, MaxX, LogX, bmWidth - borderLeft - borderRight, 70))
                DrawXAxisTick(t.Key, t.Value == null ? 3 : 6, t.Value);
            foreach (KeyValuePair<float, string> t in Ticks(MinY, MaxY, LogY, bmHeight - borderTop - borderBottom, 30))
                DrawYAxisTick(t.Key, t.Value == null ? 3 : 6, t.Value);
        }

        /// <summary>
        /// Draws a tick inward from the bottom and the top border, with its label centred below
        /// </summary>
        protected virtual void DrawXAxisTick(float xd, float TickLength, string TickLabel)
        {
            int xp = CoordToScreenX(xd);
            gr.DrawLine(axisPen, xp, bmHeight - borderBottom, xp, bmHeight - borderBottom - TickLength);
            gr.DrawLine(axisPen, xp, borderTop, xp, borderTop + TickLength);
            if (TickLabel != null)
                gr.DrawString(TickLabel, diagramFont, axisBrush, xp - gr.MeasureString(TickLabel, diagramFont).Width / 2, bmHeight - borderBottom + 3);
        }

        /// <summary>
        /// Draws a tick inward from the left and the right border, with its label left of the axis
        /// </summary>
        protected virtual void DrawYAxisTick(float yd, float TickLength, string TickLabel)
        {
            int yp = CoordToScreenY(yd);
            gr.DrawLine(axisPen, borderLeft + TickLength, yp, borderLeft, yp);
            gr.DrawLine(axisPen, bmWidth - borderRight - TickLength, yp, bmWidth - borderRight, yp);
            if (TickLabel != null)
            {
                SizeF si = gr.MeasureString(TickLabel, diagramFont);
                gr.DrawString(TickLabel, diagramFont, axisBrush, borderLeft - 3 - si.Width, yp - si.Height / 2);
            }
        }

        /// <summary>
        /// Paints the margins over whatever reaches into them, draws the frame and the axis titles
        /// </summary>
        protected virtual void DrawAxisLabelsAndBorder()
        {
            using (Brush br = new SolidBrush(BackColor == Color.Transparent ? Color.White : BackColor))
            {
                gr.FillRectangle(br, 0, 0, bmWidth, borderTop);
                gr.FillRectangle(br, 0, bmHeight - borderBottom, bmWidth, borderBottom);
                gr.FillRectangle(br, 0, borderTop, borderLeft, bmHeight - borderTop - borderBottom);
                gr.FillRectangle(br, bmWidth - borderRight, borderTop, borderRight, bmHeight - borderTop - borderBottom);
            }
            gr.DrawRectangle(axisPen, borderLeft, borderTop, bmWidth - borderLeft - borderRight, bmHeight - borderTop - borderBottom);
            if (axisLabelX != "")
                gr.DrawString(axisLabelX, diagramFont, axisBrush,
                    (bmWidth - borderRight + borderLeft - gr.MeasureString(axisLabelX, diagramFont).Width) / 2, bmHeight - borderBottom + 19);
            if (axisLabelY != "")
            {
                GraphicsState state = gr.Save();
                gr.RotateTransform(270);
                gr.DrawString(axisLabelY, diagramFont, axisBrush,
                    (-bmHeight + borderBottom - borderTop - gr.MeasureString(axisLabelY, diagramFont).Width) / 2, 0);
                gr.Restore(state);
            }
        }

        /// <summary>
        /// Draws a line over the full height of the plot area; red without a pen
        /// </summary>
        public virtual void DrawVerticalLine(float xd, Pen pen)
        {
            int xp = CoordToScreenX(xd);
            gr.DrawLine(pen ?? Pens.Red, xp, borderTop, xp, bmHeight - borderBottom);
        }

        /// <summary>
        /// Draws a line over the full width of the plot area; green without a pen
        /// </summary>
        public virtual void DrawHorizontalLine(float yd, Pen pen)
        {
            int yp = CoordToScreenY(yd);
            gr.DrawLine(pen ?? Pens.Green, borderLeft, yp, bmWidth - borderRight, yp);
        }

        /// <summary>
        /// Draws a transparent box over the x range from xd1 to xd2, the full height of the plot area
        /// </summary>
        public virtual void DrawSelectionBox(float xd1, float xd2)
        {
            int xp1 = CoordToScreenX(xd1), xp2 = CoordToScreenX(xd2);
            gr.FillRectangle(selectionBoxBrush, Math.Min(xp1, xp2), borderTop, Math.Abs(xp2 - xp1) + 1, bmHeight - borderTop - borderBottom);
        }

        /// <summary>
        /// Draws a curve one pixel column at a time: joins the point given by the previous call
        /// to the point at column xs and value yd. A column not right of the previous one starts a new curve.
        /// </summary>
        public virtual void DrawVerticalPixelLine(Pen pen, int xs, float yd)
        {
            Point p = new Point(xs, CoordToScreenY(yd));
            if (xs > lastPixel.X)
                gr.DrawLine(pen, lastPixel, p);
            lastPixel = p;
        }

        public virtual void DrawLine(Pen pen, float xd1, float yd1, float xd2, float yd2)
        {
            gr.DrawLine(pen, CoordToScreenX(xd1), CoordToScreenY(yd1), CoordToScreenX(xd2), CoordToScreenY(yd2));
        }

        /// <summary>
        /// Draws a 5 by 5 square centred on the point
        /// </summary>
        public virtual void DrawPoint(Brush brush, float xd, float yd)
        {
            DrawPoint(brush, xd, yd, 5);
        }

        /// <summary>
        /// Draws a square of size by size pixels centred on the point
        /// </summary>
        public virtual void DrawPoint(Brush brush, float xd, float yd, int size)
        {
            gr.FillRectangle(brush, CoordToScreenX(xd) - (size - 1) / 2f, CoordToScreenY(yd) - (size - 1) / 2f, size, size);
        }

        /// <summary>
        /// Draws Count points of the arrays from StartIndex on, as lines, points or both
        /// </summary>
        public virtual void DrawLinesFromArray(Pen pen, double[] ArrayX, double[] ArrayY, int StartIndex, int Count, CurveStyle style)
        {
            float[] x = new float[Count], y = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                x[i] = (float)ArrayX[i + StartIndex];
                y[i] = (float)ArrayY[i + StartIndex];
            }
            DrawLinesFromArray(pen, x, y, 0, Count, style);
        }

        /// <summary>
        /// Draws Count points of the arrays from StartIndex on, as lines, points or both
        /// </summary>
        public virtual void DrawLinesFromArray(Pen pen, float[] ArrayX, float[] ArrayY, int StartIndex, int Count, CurveStyle style)
        {
            if (Count == 0)
                return;
            bool step = style == CurveStyle.Step;
            Point[] points = new Point[step ? 2 * Count - 1 : Count];
            for (int i = 0; i < Count; i++)
            {
                Point p = new Point(CoordToScreenX(ArrayX[i + StartIndex]), CoordToScreenY(ArrayY[i + StartIndex]));
                if (!step)
                    points[i] = p;
                else
                {
                    // The corner point keeps the previous value up to this x.
                    if (i > 0)
                        points[2 * i - 1] = new Point(p.X, points[2 * i - 2].Y);
                    points[2 * i] = p;
                }
            }
            if (style != CurveStyle.Points && points.Length > 1)
                gr.DrawLines(pen, points);
            if (style == CurveStyle.Points || style == CurveStyle.PointsAndLines)
                using (Brush br = new SolidBrush(pen.Color))
                    foreach (Point p in points)
                        gr.FillRectangle(br, p.X - 2, p.Y - 2, 5, 5);
        }

        /// <summary>
        /// Draws one line of text at a data point, moved by ShiftX and ShiftY drawing units (down is
        /// positive) and placed by Position. Horizontal labels are remembered, and labels of the
        /// collision orientations move up or down until they overlap none of them.
        /// </summary>
        public virtual void DrawLabel(Brush TextBrush, float xd, float yd, float ShiftX, float ShiftY,
            LabelPosition Position, LabelOrientation Orientation, string LabelText)
        {
            SizeF si = gr.MeasureString(LabelText, diagramFont);
            float x = CoordToScreenX(xd) + ShiftX;
            float y = CoordToScreenY(yd) + ShiftY;
            // Offset of the text's centre from the anchor, along and across the text.
            float dx = 0, dy = 0;
            switch (Position)
            {
                case LabelPosition.Above: dy = -si.Height / 2; break;
                case LabelPosition.Below: dy = si.Height / 2; break;
                case LabelPosition.Left: dx = -si.Width / 2; break;
                case LabelPosition.Right: dx = si.Width / 2; break;
                case LabelPosition.BottomRight: dx = si.Width / 2; dy = si.Height / 2; break;
                case LabelPosition.BottomLeft: dx = -si.Width / 2; dy = si.Height / 2; break;
                case LabelPosition.TopRight: dx = si.Width / 2; dy = -si.Height / 2; break;
            }
            if (Orientation == LabelOrientation.Slanted || Orientation == LabelOrientation.VerticalUp)
            {
                GraphicsState state = gr.Save();
                gr.TranslateTransform(x, y);
                gr.RotateTransform(Orientation == LabelOrientation.Slanted ? 315 : 270);
                gr.DrawString(LabelText, diagramFont, TextBrush, dx - si.Width / 2, dy - si.Height / 2);
                gr.Restore(state);
                return;
            }
            float left = x + dx - si.Width / 2, top = y + dy - si.Height / 2;
            if (Orientation != LabelOrientation.Horizontal)
                for (int j = 0; j < labelsCount; j++)
                    if (top + si.Height > labelsTop[j] && top < labelsBottom[j] && left + si.Width > labelsLeft[j] && left < labelsRight[j])
                    {
                        top = Orientation == LabelOrientation.HorizontalCollMoveUp ? labelsTop[j] - si.Height - 1 : labelsBottom[j] + 1;
                        // The new place is checked against all labels again.
                        j = -1;
                    }
            gr.DrawString(LabelText, diagramFont, TextBrush, left, top);
            labelsLeft[labelsCount] = left;
            labelsRight[labelsCount] = left + si.Width;
            labelsTop[labelsCount] = top;
            labelsBottom[labelsCount] = top + si.Height;
            // When the list is full, the last entry is overwritten.
            if (labelsCount < 99)
                labelsCount++;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The x axis is grabbed below the plot area, the y axis left of it.
            if (DragAxisX != DragAxisStyle.None && e.Y > bmHeight - borderBottom && e.X > borderLeft && e.X < bmWidth - borderRight)
            {
                dragAxis = 1;
                dragStart = (e.X - borderLeft) / (bmWidth - borderLeft - borderRight);
                dragMin = MinX;
                dragMax = MaxX;
            }
            else if (DragAxisY != DragAxisStyle.None && e.X < borderLeft && e.Y > borderTop && e.Y < bmHeight - borderBottom)
            {
                dragAxis = 2;
                dragStart = (bmHeight - borderBottom - e.Y) / (bmHeight - borderTop - borderBottom);
                dragMin = MinY;
                dragMax = MaxY;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragAxis = 0;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            float min, max;
            if (dragAxis == 1 && DragRange(DragAxisX, LogX, (e.X - borderLeft) / (bmWidth - borderLeft - borderRight), out min, out max))
            {
                MinX = min;
                MaxX = max;
                if (AxisDraggedX != null)
                    AxisDraggedX(this, EventArgs.Empty);
            }
            else if (dragAxis == 2 && DragRange(DragAxisY, LogY, (bmHeight - borderBottom - e.Y) / (bmHeight - borderTop - borderBottom), out min, out max))
            {
                MinY = min;
                MaxY = max;
                if (AxisDraggedY != null)
                    AxisDraggedY(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// New range of a dragged axis, from the range and the fraction of the axis grabbed at the
        /// mouse press and the fraction where the mouse is now. False if the range would not be
        /// increasing.
        /// </summary>
        private bool DragRange(DragAxisStyle style, bool log, float pos, out float min, out float max)
        {
            double a = log ? Math.Log10(dragMin) : dragMin, b = log ? Math.Log10(dragMax) : dragMax;
            double g = a + dragStart * (b - a);
            if (style == DragAxisStyle.Zoom)
            {
                double f = Math.Exp(3 * (dragStart - pos));
                a = g - (g - a) * f;
                b = g + (b - g) * f;
            }
            else if (style == DragAxisStyle.RightSide || dragStart > 2 / 3f)
                b = a + (g - a) / Math.Max(pos, 0.05);
            else if (dragStart < 1 / 3f)
                a = b - (b - g) / Math.Max(1 - pos, 0.05);
            else
            {
                double shift = (dragStart - pos) * (b - a);
                a += shift;
                b += shift;
            }
            min = (float)(log ? Math.Pow(10, a) : a);
            max = (float)(log ? Math.Pow(10, b) : b);
            return max > min;
        }
    }
}
