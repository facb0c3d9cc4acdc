using System;
using System.Drawing;
using System.Drawing.Printing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ScienceKit
{
	/// <summary>
	/// Class DiagramControlPDF belongs to the DiagramControl family.
    /// This class is used to write to a PDF-file
	/// </summary>
    public class DiagramControlPDF : DiagramControl
    {
        /// <summary>
        /// Stays null when drawing onto a caller's XGraphics. Save and dispose of the document
        /// happen only when it is set.
        /// </summary>
        private PdfDocument pdf;
        private XFont font;
        private XGraphics gfx;

        /// <summary>
        /// Give a link to the XGraphics PDF-output object.
        /// </summary>
        public XGraphics XGraphics
        {
            get { return gfx; }
        }

        /// <summary>
        /// Call this to tell the class to calculate its pixel positions. By default the size is 600 by 450 points
        /// </summary>
        public override void Start()
        {
            // Default page of 600 by 450 points.
            Start(600, 450);
        }

        /// <summary>
        /// Call this to tell the class to calculate its pixel positions and to make a PDF-document
        /// </summary>
        /// <param name="width">Width of the page in points</param>
        /// <param name="height">Height of the page in points</param>
        public void Start(float width, float height)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            pdf = new PdfDocument();
            pdf.Info.Title = "Exported diagram";
            PdfPage page = pdf.AddPage();
            page.Orientation = PdfSharp.PageOrientation.Landscape;
            page.Width = width;
            page.Height = height;
            gfx = XGraphics.FromPdfPage(page);
            // Read back from the page after sizing and truncated to whole points; all border and
            // tick arithmetic uses these.
            bmWidth = (int)page.Width;
            bmHeight = (int)page.Height;
            // Label collision checks start empty for every new page.
            labelsCount = 0;
            SetCoordTransformation();
            new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode, PdfSharp.Pdf.PdfFontEmbedding.Default);
            // The diagram font name and size are reused, with the size taken as points.
            font = new XFont(diagramFont.Name, diagramFont.Size);
        }

        /// <summary>
        /// Call this to tell the class to calculate its pixel positions and to draw on an existing PDF-graphic
        /// </summary>
        public void Start(XGraphics graphics)
        {
            // No document is owned here, so FinishPDF will not save anything. Finish and FinishPDF
            // still dispose the graphics passed in.
            pdf = null;
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            gfx = graphics;
            // Requires graphics created from a PDF page, because the size is read from that page.
            bmWidth = (int)gfx.PdfPage.Width;
            bmHeight = (int)gfx.PdfPage.Height;
            labelsCount = 0;
            SetCoordTransformation();
            font = new XFont(diagramFont.Name, diagramFont.Size);
        }

        /// <summary>
        /// Call this to tell the class that we have finished drawing and save the result as an PDF-file
        /// </summary>
        /// <param name="filename">Filename to save</param>
        public void FinishPDF(string filename)
        {
            // Saves only a document that Start(width, height) created.
            if (pdf != null)
            {
                pdf.Save(filename);
                pdf.Dispose();
            }
            // Disposed in both cases, so Start must be called again before further drawing.
            gfx.Dispose();
        }

        /// <summary>
        /// When the target is not PDF but a PDF-graphic. Or any other! Is perform the same as FinishPDF, only without saving.
        /// </summary>
        public override void Finish()
        {
            if (gfx != null)
                gfx.Dispose();
            if (pdf != null)
                pdf.Dispose();
        }

        // System.Drawing pens and solid brushes as their PDFsharp equivalents.
        private static XPen XP(Pen pen)
        {
            return new XPen(XColor.FromArgb(pen.Color.ToArgb()), pen.Width);
        }

        private static XBrush XB(Brush brush)
        {
            return new XSolidBrush(XColor.FromArgb(((SolidBrush)brush).Color.ToArgb()));
        }

        //workaround for PdfSharp.2.0 which does not support the Unicode option 'always_embed'.
        private void DrawStringWorkaround(string s, Brush brush, double x, double y)
        {
            //Unfortunately the coodinate system is a bit difference with regard to regular GDI+ graphics in .NET.
            gfx.DrawString(s, font, XB(brush), x, y + (gfx.MeasureString(s,font).Height * 0.8));        //0.8 for correct scaling of PDF compared to GDI
        }

        /// <summary>
        /// This is a helper function for the class. Don't bother about it
        /// </summary>
        protected override void DrawXAxisTick(float xd, float TickLength, string TickLabel)
        {
            // Ticks are drawn inward from both the bottom and the top border, each TickLength
            // long.
            float xp = CoordToScreenX(xd);
            gfx.DrawLine(XP(axisPen), xp, bmHeight - borderBottom, xp, bmHeight - borderBottom - TickLength);
            gfx.DrawLine(XP(axisPen), xp, borderTop, xp, borderTop + TickLength);
            // Label centred on the tick, 3 points below the bottom border.
            if (TickLabel != null)
                DrawStringWorkaround(TickLabel, axisBrush, xp - gfx.MeasureString(TickLabel, font).Width / 2, bmHeight - borderBottom + 3);
        }

        /// <summary>
        /// This is a helper function for the class. Don't bother about it
        /// </summary>
        protected override void DrawYAxisTick(float yd, float TickLength, string TickLabel)
        {
            float yp = CoordToScreenY(yd);
            // Ticks are drawn inward from both the left and the right border.
            gfx.DrawLine(XP(axisPen), borderLeft + TickLength, yp, borderLeft, yp);
            gfx.DrawLine(XP(axisPen), bmWidth - borderRight - TickLength, yp, bmWidth - borderRight, yp);
            if (TickLabel != null)
            {
                XSize si = gfx.MeasureString(TickLabel, font);
                // Label right-aligned 3 points left of the border and centred vertically on the
                // tick.
                DrawStringWorkaround(TickLabel, axisBrush, borderLeft - 3 - si.Width, yp - si.Height * 0.5);
            }
        }

        /// <summary>
        /// This is a helper function for the class. Don't bother about it
        /// </summary>
        protected override void DrawAxisLabelsAndBorder()
        {
            Brush br;

            // A transparent background is painted white so the border strips still cover what lies
            // under them.
            if (BackColor == Color.Transparent)
                br = Brushes.White;
            else
                br = new SolidBrush(BackColor);
            // The four strips fill everything outside the plot rectangle. Top and bottom span the
            // full width; left and right span only between them.
            gfx.DrawRectangle(XB(br), 0, 0, bmWidth, borderTop);
            gfx.DrawRectangle(XB(br), 0, bmHeight - borderBottom, bmWidth, borderBottom);
            gfx.DrawRectangle(XB(br), 0, borderTop, borderLeft, bmHeight - borderTop - borderBottom);
            gfx.DrawRectangle(XB(br), bmWidth - borderRight, borderTop, borderRight, bmHeight - borderTop - borderBottom);
            gfx.DrawRectangle(XP(axisPen), borderLeft, borderTop, bmWidth - borderLeft - borderRight, bmHeight - borderTop - borderBottom);
            // Centred under the plot area, 19 points below it. With width 600, borders 60 and 20,
            // and a label 100 wide, x = (600 - 20 + 60 - 100) / 2 = 270, so the centre is at 320,
            // midway between 60 and 580.
            if (axisLabelX != "")
                DrawStringWorkaround(axisLabelX, axisBrush,
                    (bmWidth - borderRight + borderLeft - gfx.MeasureString(axisLabelX, font).Width) / 2, bmHeight - borderBottom + 19);
            if (axisLabelY != "")
            {
                // Rotating by 270 makes the text run upward. Rotated x is negative page y: with
                // height 450, top 20, bottom 40 and a label 100 wide, x = -265, so the text spans
                // page y 265 to 165, centred at 215. Save and Restore undo the rotation.
                gfx.Save();
                gfx.RotateTransform(270);
                DrawStringWorkaround(axisLabelY, axisBrush, (-bmHeight +borderBottom - borderTop
                    - gfx.MeasureString(axisLabelY, font).Width) / 2, 0);
                gfx.Restore();
            }
        }

        /// <summary>
        /// Draw a vertical line in the diagram
        /// </summary>
        public override void DrawVerticalLine(float xd, Pen pen)
        {
            // A missing pen falls back to red; the horizontal line falls back to green.
            if (pen == null)
                pen = Pens.Red;
            int xp = CoordToScreenX(xd);
            gfx.DrawLine(XP(pen), xp, borderTop, xp, bmHeight - borderBottom);
        }

        /// <summary>
        /// Draw a horizontal line in the diagram
        /// </summary>
        public override void DrawHorizontalLine(float yd, Pen pen)
        {
            if (pen == null)
                pen = Pens.Green;
            int yp = CoordToScreenY(yd);
            gfx.DrawLine(XP(pen), borderLeft, yp, bmWidth - borderRight, yp);
        }

        /// <summary>
        /// Draw a transparant rectangle over a selected range of the diagram
        /// </summary>
        public override void DrawSelectionBox(float xd1, float xd2)
        {
            int xp1 = CoordToScreenX(xd1);
            int xp2 = CoordToScreenX(xd2);
            // Orders the two edges so the width is positive. The +1 includes both edge columns:
            // 100 and 90 give x 90, width 11.
            if (xp1 < xp2)
                gfx.DrawRectangle(XB(selectionBoxBrush), xp1, borderTop, xp2 - xp1 + 1, bmHeight - borderTop - borderBottom);
            else
                gfx.DrawRectangle(XB(selectionBoxBrush), xp2, borderTop, xp1 - xp2 + 1, bmHeight - borderTop - borderBottom);
        }

        /// <summary>
        /// Draw a (almost) vertical curve
        /// </summary>
        /// <param name="pen">Pen to be used</param>
        /// <param name="xs">x-coordinate in pixels</param>
        /// <param name="yd">y-coordinate</param>
        public override void DrawVerticalPixelLine(Pen pen, int xs, float yd)
        {
        }

        /// <summary>
        /// Draw a line from one point to another
        /// </summary>
        /// <param name="pen">Pen to be used</param>
        /// <param name="xd1">x-coordinate of start point</param>
        /// <param name="yd1">y-coordinate of start point</param>
        /// <param name="xd2">x-coordinate of end point</param>
        /// <param name="yd2">y-coordinate of end point</param>
        public override void DrawLine(Pen pen, float xd1, float yd1, float xd2, float yd2)
        {
            gfx.DrawLine(XP(pen), CoordToScreenX(xd1), CoordToScreenY(yd1), CoordToScreenX(xd2), CoordToScreenY(yd2));
        }

        /// <summary>
        /// Draw a point on the diagram
        /// </summary>
        /// <param name="brush">Brush to be used</param>
        /// <param name="xd">x-coordinate of point</param>
        /// <param name="yd">y-coordinate of point</param>
        public override void DrawPoint(Brush brush, float xd, float yd)
        {
            // A 5-point square centred on the point, spanning two points on each side.
            gfx.DrawRectangle(XB(brush), CoordToScreenX(xd) - 2, CoordToScreenY(yd) - 2, 5, 5);
        }

        /// <summary>
        /// Draw a point on the diagram
        /// </summary>
        /// <param name="brush">Brush to be used</param>
        /// <param name="xd">x-coordinate of point</param>
        /// <param name="yd">y-coordinate of point</param>
        /// <param name="size">Size of point in pixels</param>
        public override void DrawPoint(Brush brush, float xd, float yd, int size)
        {
            // Centres a square of any size: size 5 gives an offset of 2, and size 4 gives 1.5.
            gfx.DrawRectangle(XB(brush), CoordToScreenX(xd) - (size - 1) / 2f, CoordToScreenY(yd) - (size - 1) / 2f, size, size);
        }

        /// <summary>
        /// Draw multiple lines or points from an array of double data type
        /// </summary>
        /// <param name="pen">Pen to be used</param>
        /// <param name="ArrayX">Array containing x-values</param>
        /// <param name="ArrayY">Array containing y-values</param>
        /// <param name="StartIndex">At which array index to start drawing</param>
        /// <param name="Count">Number of points to draw</param>
        /// <param name="style">Whether to draw lines, points, or both</param>
        public override void DrawLinesFromArray(Pen pen, double[] ArrayX, double[] ArrayY, int StartIndex, int Count, CurveStyle style)
        {
            // An empty range draws nothing. Otherwise StartIndex + Count must stay within both
            // arrays.
            if (Count == 0)
                return;
            // Screen positions are whole numbers, so consecutive points can coincide.
            XPoint[] points = new XPoint[Count];
            for (int i = 0; i < Count; i++)
            {
                points[i].X = CoordToScreenX((float)ArrayX[i + StartIndex]);
                points[i].Y = CoordToScreenY((float)ArrayY[i + StartIndex]);
            }
            if ((style == CurveStyle.Lines || style == CurveStyle.PointsAndLines) && Count > 1)
                gfx.DrawLines(XP(pen), points);
            if (style == CurveStyle.Points || style == CurveStyle.PointsAndLines)
            {
                Brush br;
                // Points take the pen colour as a solid fill.
                br = new SolidBrush(pen.Color);
                for (int i = 0; i < Count; i++)
                    gfx.DrawRectangle(XB(br), points[i].X - 2, points[i].Y - 2, 5, 5);
            }
        }

        /// <summary>
        /// Draw multiple lines or points from an array of float data type
        /// </summary>
        /// <param name="pen">Pen to be used</param>
        /// <param name="ArrayX">Array containing x-values</param>
        /// <param name="ArrayY">Array containing y-values</param>
        /// <param name="StartIndex">At which array index to start drawing</param>
        /// <param name="Count">Number of points to draw</param>
        /// <param name="style">Whether to draw lines, points, or both</param>
        public override void DrawLinesFromArray(Pen pen, float[] ArrayX, float[] ArrayY, int StartIndex, int Count, CurveStyle style)
        {
            // Same rules as the double overload.
            if (Count == 0)
                return;
            XPoint[] points = new XPoint[Count];
            for (int i = 0; i < Count; i++)
            {
                points[i].X = CoordToScreenX(ArrayX[i + StartIndex]);
                points[i].Y = CoordToScreenY(ArrayY[i + StartIndex]);
            }
            if ((style == CurveStyle.Lines || style == CurveStyle.PointsAndLines) && Count > 1)
                gfx.DrawLines(XP(pen), points);
            if (style == CurveStyle.Points || style == CurveStyle.PointsAndLines)
            {
                Brush br;
                br = new SolidBrush(pen.Color);
                for (int i = 0; i < Count; i++)
                    gfx.DrawRectangle(XB(br), points[i].X - 2, points[i].Y - 2, 5, 5);
            }
        }

        /// <summary>
        /// Draw a string of text that belongs in the diagram
        /// </summary>
        /// <param name="TextBrush">Brush to be used</param>
        /// <param name="xd">x-coordinate of string</param>
        /// <param name="yd">y-coordinate of string</param>
        /// <param name="ShiftX">Moving the text after calcluating it's position in coordinates</param>
        /// <param name="ShiftY">Moving the text after calcluating it's position in coordinates</param>
        /// <param name="Position">Whether the string is right, left ... to the coordinate</param>
        /// <param name="Orientation">Horizontal, vertical or slanted</param>
        /// <param name="LabelText">One line of text</param>
        public override void DrawLabel(Brush TextBrush, float xd, float yd, float ShiftX, float ShiftY, 
            LabelPosition Position, LabelOrientation Orientation, string LabelText)
        {
            XSize si;

            // Measured first, because both the side offset and the collision box depend on the
            // text size.
            si = gfx.MeasureString(LabelText, font);
            float x = CoordToScreenX(xd) + ShiftX;
            float y = CoordToScreenY(yd) + ShiftY;
            switch (Position)
            {
                // Combined with the centring when drawn, Above puts the text's bottom edge on the
                // anchor and Left puts its right edge there. Below and Right mirror this.
                case LabelPosition.Above: y -= (float)si.Height * 0.5f; break;
                case LabelPosition.Below: y += (float)si.Height * 0.5f; break;
                case LabelPosition.Left: x -= (float)si.Width * 0.5f; break;
                case LabelPosition.Right: x += (float)si.Width * 0.5f; break;
            }


            // Rotated labels are neither moved for collisions nor recorded in the label list.
            if (Orientation == LabelOrientation.Slanted)
            {
                gfx.Save();
                gfx.TranslateTransform(x, y);
                gfx.RotateTransform(315);
                //It appears that in this context the height is equal to the width in GDI+. And the baseline is assumed to be at the bottom of the string.
                gfx.TranslateTransform(-si.Height * 0.3f - 1, -si.Height * 0.5 + 1);
                DrawStringWorkaround(LabelText, TextBrush, 0, 0);
                gfx.Restore();
            }
            else if (Orientation == LabelOrientation.VerticalUp)
            {
                gfx.Save();
                gfx.TranslateTransform(x, y);
                gfx.RotateTransform(270);
                //It appears that in this context the height is equal to the width in GDI+. And the baseline is assumed to be at the bottom of the string.
                gfx.TranslateTransform(-si.Height * 0.3f - 2, -si.Height * 0.5);
                DrawStringWorkaround(LabelText, TextBrush, 0, 0);
                gfx.Restore();
            }
            else
            {
                float left, right, top, bottom;
                left = x;
                right = x + (float)si.Width;
                top = y;
                bottom = y + (float)si.Height;

                // Only the collision orientations are moved. Plain horizontal labels stay put but
                // are still recorded, so later labels avoid them.
                if (Orientation != LabelOrientation.Horizontal)
                {
                    bool flag;
                    // The scan restarts after every move, because the new position may overlap a
                    // label that was already checked.
                    do
                    {
                        flag = false;
                        for (int j = 0; j < labelsCount; j++)
                            if (bottom > labelsTop[j] && top < labelsBottom[j] &&
                                right > labelsLeft[j] && left < labelsRight[j])
                            {
                                if (Orientation == LabelOrientation.HorizontalCollMoveUp)
                                {
                                    // Only the vertical position changes. With height 12, a label
                                    // at 100 to 112 pushes this one to 87 to 99.
                                    top = labelsTop[j] - (float)si.Height - 1;
                                    bottom = labelsBottom[j] - (float)si.Height - 1;
                                }
                                else
                                {
                                    top = labelsTop[j] + (float)si.Height + 1;
                                    bottom = labelsBottom[j] + (float)si.Height + 1;
                                }
                                flag = true;
                                break;
                            }
                    }
                    while (flag);
                }
                DrawStringWorkaround(LabelText, TextBrush,
                    left - si.Width * 0.5, top - si.Height * 0.5);          //Offset so that coordinate is in the center of the string
                // The recorded box is the position before centring, not the drawn one. Every label
                // uses the same offset, so the overlap tests stay consistent.
                labelsTop[labelsCount] = top;
                labelsBottom[labelsCount] = bottom;
                labelsLeft[labelsCount] = left;
                labelsRight[labelsCount] = right;
                labelsCount++;
                // Index 99 is written repeatedly, so the label arrays must hold at least 100
                // entries.
                if (labelsCount > 99)
                    labelsCount = 99;     //When max # of label is reached - just overwrite last
            }
        }
    }
}
