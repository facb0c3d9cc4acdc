using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ScienceKit;
using Xunit;

namespace Waves.Tests
{
    public class DiagramTests
    {
        /// <summary>
        /// Subclassed only to reach the protected mouse handlers.
        /// </summary>
        private class DraggedDiagram : DiagramControl
        {
            /// <summary>
            /// Presses the button at y1 and moves to y2 with it still held. No button-up is sent.
            /// </summary>
            public void Drag(int x, int y1, int y2)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y1, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y2, 0));
            }
        }

        /// <summary>
        /// For x &lt;= 8 the points lie on y = x + 1, and the curve is flat at 9 from x = 8 to 10.
        /// So (3, 4) and (9, 9) are on it and (3, 6) is not.
        /// </summary>
        private static readonly float[] xs = { 0, 2, 4, 6, 8, 10 }, ys = { 1, 3, 5, 7, 9, 9 };

        /// <summary>
        /// The grid goes first so the curve covers it. Axes and label come after the curve.
        /// </summary>
        private static void Draw(DiagramControl d)
        {
            d.DrawGrid();
            d.DrawLinesFromArray(Pens.Red, xs, ys, 0, xs.Length, CurveStyle.Lines);
            d.DrawAxes();
            d.DrawLabel(Brushes.Blue, d.MinX, d.MaxY, 10, 15, LabelPosition.TopLeft, LabelOrientation.Horizontal, "Curve");
        }

        [Fact]
        public void CurveIsDrawnWhereCoordToScreenSays()
        {
            DiagramControl d = new DiagramControl { Size = new Size(300, 200), MinX = 0, MaxX = 10, MinY = 0, MaxY = 10, BackColor = Color.White };
            d.Start();
            Draw(d);
            d.Finish();
            Bitmap bm = new Bitmap(300, 200);
            // The control is rendered only after Finish, so the bitmap holds the finished drawing.
            d.DrawToBitmap(bm, new Rectangle(0, 0, 300, 200));
            Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(d.CoordToScreenX(3), d.CoordToScreenY(4)).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(d.CoordToScreenX(9), d.CoordToScreenY(9)).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bm.GetPixel(d.CoordToScreenX(3), d.CoordToScreenY(6)).ToArgb());
        }

        [Fact]
        public void PdfRendersCurveAndText()
        {
            string dir = Path.Combine(Path.GetTempPath(), "diagramtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "d.pdf");
            DiagramControlPDF d = new DiagramControlPDF { MinX = 0, MaxX = 10, MinY = 0, MaxY = 10, AxisLabelX = "Wavelength" };
            d.Start(600, 450);
            Draw(d);
            d.FinishPDF(file);

            // At 144 dpi a page of 600 points is rendered 1200 pixels wide. Screen coordinates are
            // therefore doubled when reading the page image.
            Process.Start(new ProcessStartInfo("pdftoppm", "-png -r 144 -singlefile d.pdf page") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
            Bitmap page = new Bitmap(Path.Combine(dir, "page.png"));
            Assert.Equal(1200, page.Width);
            // (5, 6) lies on y = x + 1. The check is loose on colour because the rendered line is
            // antialiased.
            Color c = page.GetPixel(2 * d.CoordToScreenX(5), 2 * d.CoordToScreenY(6));
            Assert.True(c.R > 200 && c.G < 100 && c.B < 100, c.ToString());
            // The "-" argument makes pdftotext write to standard output.
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "d.pdf -") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            string text = p.StandardOutput.ReadToEnd();
            Assert.Contains("Wavelength", text);
            Assert.Contains("Curve", text);
        }

        [Fact]
        public void LogAxisMapsDecadesEvenlyAndDragZoomsIt()
        {
            DraggedDiagram d = new DraggedDiagram { Size = new Size(300, 200), LogY = true, MinY = 1, MaxY = 100, DragAxisY = DiagramControl.DragAxisStyle.Zoom };
            d.Start();
            // On a log axis 10 is the geometric mean of 1 and 100, so it sits halfway between them
            // on screen.
            Assert.Equal((d.CoordToScreenY(1) + d.CoordToScreenY(100)) / 2.0, d.CoordToScreenY(10), 0);
            Assert.Equal(10, d.ScreenToCoordY(d.CoordToScreenY(10)), 1);
            int dragged = 0;
            d.AxisDraggedY += (s, e) => dragged++;
            int y10 = d.CoordToScreenY(10);
            // Grabs the axis at the value 10 and drags it 30 pixels up.
            d.Drag(20, y10, y10 - 30);
            Assert.Equal(1, dragged);
            // Zooming in around the grabbed value 10: the range shrinks on both sides in log scale.
            Assert.True(d.MinY > 1 && d.MaxY < 100, d.MinY + " " + d.MaxY);
            // log10(MinY) + log10(MaxY) = 2 means MinY * MaxY = 100, so the range stays centred on
            // 10 in log scale.
            Assert.Equal(2, Math.Log10(d.MinY) + Math.Log10(d.MaxY), 2);
        }
    }
}
