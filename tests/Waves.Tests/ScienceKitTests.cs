using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using ScienceKit;
using ScienceKit.Display;
using Xunit;

namespace Waves.Tests
{
    public class ScienceKitTests
    {
        /// <summary>
        /// Model a0 * exp(-((x - a1) / a2)²), with dyda set to its partial derivatives with respect
        /// to a0, a1 and a2.
        /// </summary>
        private static double Gauss(double x, double[] a, ref double[] dyda)
        {
            double arg = (x - a[1]) / a[2], ex = Math.Exp(-arg * arg);
            dyda[0] = ex;
            dyda[1] = a[0] * ex * 2 * arg / a[2];
            dyda[2] = a[0] * ex * 2 * arg * arg / a[2];
            return a[0] * ex;
        }

        [Fact]
        public void LinearFamilyFitsRecoverExactData()
        {
            LinearFit lin = new LinearFit();
            lin.SetData(new double[] { 0, 1, 2 }, new double[] { 1, 3, 5 });
            // The data lie on y = 2x + 1, so y = 5 inverts to x = 2.
            Assert.Equal(new[] { 1.0, 2.0, 2.0 }, new[] { lin.Coeff(0), lin.Coeff(1), lin.InverseFitValue(5) });

            ProportionalFit prop = new ProportionalFit();
            // With x = 0 skipped, the result 2.5 equals the mean of y/x over the kept points: (2/1
            // + 6/2) / 2.
            prop.SetData(new float[] { 0, 1, 2 }, new float[] { 7, 2, 6 });   // x = 0 is skipped
            Assert.Equal(2, prop.NumPoints);
            Assert.Equal(2.5, prop.Slope);

            PowerLawFit pow = new PowerLawFit();
            pow.SetData(new double[] { -1, 1, 2, 4 }, new double[] { 5, 3, 12, 48 });   // 3x², x <= 0 skipped
            Assert.Equal(3, pow.Factor, 9);
            Assert.Equal(2, pow.Exponent, 9);

            QuadraticFit quad = new QuadraticFit(0);
            quad.SetData(new double[] { -1, 0, 1, 2 }, new double[] { 6, 1, 0, 3 });   // 2x² - 3x + 1
            // Coeff(k) is the factor of x^k.
            Assert.Equal(new[] { 1.0, -3.0, 2.0 }, new[] { quad.Coeff(0), quad.Coeff(1), quad.Coeff(2) });
        }

        [Fact]
        public void CubicFitSolvesOverAndUnderdeterminedData()
        {
            CubicFit fit = new CubicFit(5);
            foreach (double x in new double[] { 100, 400, 900, 1500, 2000 })
                fit.AddPoint(x, 350 + 0.2 * x - 1e-5 * x * x + 2e-9 * x * x * x);
            Assert.Equal(350, fit.Coeff(0), 6);
            // The cubic coefficient is compared as a ratio. At 2e-9 an absolute check to 6 places
            // would pass for any small value.
            Assert.Equal(1, fit.Coeff(3) / 2e-9, 6);
            Assert.Equal(0, fit.StdDev(), 6);
            Assert.Equal(1, fit.RSquared(), 9);

            // Three points leave the cubic term undetermined; the quadratic through them is used.
            fit.Reset();
            fit.SetData(new double[] { 1, 2, 3 }, new double[] { 2, 5, 10 });
            Assert.Equal(0, fit.Coeff(3));
            // The quadratic through the three points is x² + 1, and x² + 1 at 4 is 17.
            Assert.Equal(17, fit.FitValue(4), 9);

            // Unstored points still enter the fit; only the residual statistics need them.
            CubicFit unstored = new CubicFit(0);
            unstored.SetData(new double[] { 0, 1, 2, 3 }, new double[] { 1, 0, 5, 22 });   // x³ - 2x + 1
            Assert.Equal(new[] { 1.0, -2.0, 0.0, 1.0 }, new[] { 0, 1, 2, 3 }.Select(k => Math.Round(unstored.Coeff(k), 9)));
            Assert.Throws<Exception>(() => unstored.StdDev());
        }

        [Fact]
        public void NonlinearFitConvergesFromStartValues()
        {
            // 41 samples from 400 to 600 of a Gaussian with amplitude 80, centre 500 and width 30.
            double[] x = new double[41], y = new double[41];
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = 400 + 5 * i;
                y[i] = 80 * Math.Exp(-Math.Pow((x[i] - 500) / 30, 2));
            }
            NonlinearFit fit = new NonlinearFit(0, new NonlinearFit.FitFunction(Gauss), 3);
            for (int k = 0; k < 3; k++)
                fit.SetInitialCoeff(k, new[] { 70, 520, 50 }[k]);
            fit.SetData(x, y);
            fit.Solve();
            Assert.Equal(41, fit.NumPoints);
            // The width enters only squared, so its sign is not determined and only its magnitude
            // is checked.
            Assert.Equal(new[] { 80.0, 500.0, 30.0 }, new[] { 0, 1, 2 }.Select(k => Math.Round(Math.Abs(fit.Coeff(k)), 6)));
            Assert.Equal(80, fit.FitValue(500), 6);
        }

        [Fact]
        public void SavitzkyGolayKeepsPolynomialsAndSmoothsSpikes()
        {
            double[] data = new double[9], output = new double[9], slope = new double[9];
            for (int i = 0; i < data.Length; i++)
                data[i] = 3 * i * i - 2 * i + 1;
            // Smoothing keeps a quadratic exactly, and the slope filter gives its derivative per
            // sample, 6i - 2.
            new SavitzkyGolay(5, 0, 2).Apply(data, output);
            new SavitzkyGolay(5, 1, 2).Apply(data, slope);
            for (int i = 0; i < data.Length; i++)
            {
                Assert.Equal(data[i], output[i], 9);   // also at the ends, where the window is off centre
                Assert.Equal(6 * i - 2, slope[i], 9);
            }

            double[] spike = new double[9];
            spike[4] = 35;
            new SavitzkyGolay(5, 0, 2).Apply(spike, output);
            // A spike of 35 shows the five-point weights: -3, 12, 17, 12, -3 over 35.
            Assert.Equal(new[] { -3.0, 12, 17, 12, -3 }, new[] { 2, 3, 4, 5, 6 }.Select(i => Math.Round(output[i], 9)));
        }

        [Fact]
        public void TablesAreParsedAndInterpolated()
        {
            AsciiTable table = new AsciiTable();
            // This input mixes \n, \r and \r\n line ends. A short row leaves NaN in its last
            // column, and "6,5" is read as 6.5. Data is indexed [column, row].
            table.LoadText("Title\n  x   y   z\n 1 2 3\r2 4\r\n3 6,5 9\n\nfooter");
            Assert.Equal(' ', table.ColumnDelimiter);
            Assert.Equal(new[] { "x", "y", "z" }, table.ColumnHeaders);
            Assert.Equal(new[] { 3, 3 }, new[] { table.NumDataColumns, table.NumDataLines });
            Assert.Equal(new[] { 1, 4, double.NaN, 6.5 }, new[] { table.Data[0, 0], table.Data[1, 1], table.Data[2, 1], table.Data[1, 2] });
            Assert.Equal(new[] { "Title", "  x   y   z" }, table.HeaderLines);
            // The blank line after the data already counts as footer.
            Assert.Equal(new[] { "", "footer" }, table.FooterLines);

            string path = Path.GetTempFileName();
            File.WriteAllText(path, "Calibration\r\nLambda\tFactor\r\n400\t1\r\n500\t2\r\n600\t4\r\n");
            Interpolation ip = new Interpolation(1);
            ip.LoadFile(path, 0, 1);
            File.Delete(path);
            // 300 and 650 lie outside the table and follow the end segments. 1 - 100/100 = 0, and
            // 4 + 50 * 2/100 = 5.
            Assert.Equal(new[] { 0.0, 1.5, 3, 5 }, new[] { ip.CalcY(300), ip.CalcY(450), ip.CalcY(550), ip.CalcY(650) });
            // Text without numeric lines is rejected.
            Assert.Throws<Exception>(() => ip.LoadText("no numbers\r\nhere", 0, 1));
        }

        [Fact]
        public void IniFileWritesThroughKernel32AndReadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // Includes a comment line, a blank line and a duplicated key, which must all survive a
            // rewrite.
            File.WriteAllText(path, "; settings\r\n[Laser]\r\nPower = 10\r\n\r\n[Other]\r\nA=1\r\nNote =\r\nNote =\r\n");
            IniFile ini = new IniFile(path);
            // Sections and keys match regardless of case.
            Assert.Equal(10, ini.ReadInt("laser", "POWER", 0));
            // A key that is present but empty gives "", not the default.
            Assert.Equal("", ini.ReadString("Other", "note", "none"));
            ini.WriteInt("Laser", "power", 20);
            ini.WriteFloat("Laser", "Wavelength", 532.5f);
            ini.WriteString("Device", "Name", "Q1");
            Assert.Equal(20, ini.ReadInt("Laser", "Power", 0));

            IniFile reread = new IniFile(path);
            Assert.Equal(532.5f, reread.ReadFloat("Laser", "Wavelength", 0));
            Assert.Equal("Q1", reread.ReadString("Device", "Name", ""));
            // Keys come back in lower case, although the file holds "Wavelength".
            Assert.Equal(new[] { "power", "wavelength" }, reread.GetKeysInSection("Laser"));
            // The rewritten key takes the spelling of the write and loses the spaces around "=".
            // New keys go at the end of their section, and new sections go at the end of the file.
            Assert.Equal("; settings\r\n[Laser]\r\npower=20\r\nWavelength=532.5\r\n\r\n[Other]\r\nA=1\r\nNote =\r\nNote =\r\n[Device]\r\nName=Q1\r\n", File.ReadAllText(path));
            File.Delete(path);

            // The path lies under a file, so the write cannot succeed.
            IniFile unwritable = new IniFile(Path.Combine(path, "x.ini"));
            Assert.Equal("Cannot write ini file.", Assert.Throws<Exception>(() => unwritable.WriteInt("A", "B", 1)).Message);
        }

        [Fact]
        public void NumberConversionFormatsAndParses()
        {
            // The culture is fixed so that "." is the decimal separator in the expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Func<float, int, string> format = NumberConversion.FormatFloat;
            Assert.Equal(new[] { "0.01", "5E-3", "1.23E6", "12.3457", "2.50", "n/a" },
                new[] { format(0.0123f, 4), format(0.005f, 4), format(1234567f, 6), format(12.345678f, 6), format(2.5f, -2), format(float.NaN, 6) });
            // Values are scaled to an SI prefix, and the unit's own prefix is taken into account:
            // 2200 mV becomes 2.2 V. Zero and 3600 s get no prefix but keep the trailing space.
            Assert.Equal(new[] { "2.2 V", "48 m", "0 ", "3600 ", "5 m" },
                new[] { NumberConversion.FormatFloatEngUnits(2200, "mV"), NumberConversion.FormatFloatEngUnits(0.048f), NumberConversion.FormatFloatEngUnits(0),
                    NumberConversion.FormatFloatEngUnitsTime(3600), NumberConversion.FormatFloatEngUnitsTime(0.005f) });
            Assert.Equal(0x01020304, NumberConversion.SoftwareVersionToInt("1.2.3.4"));
            Assert.Equal("1.2.3.4", NumberConversion.IntToSoftwareVersion(0x01020304));
            Assert.Throws<ArgumentException>(() => NumberConversion.SoftwareVersionToInt("1.2.3.4.5"));
        }

        [Fact]
        public void StatisticsCountsAndSelects()
        {
            // C(20, 4) = 4845, and k > n gives 0.
            Assert.Equal(4845, Statistics.BinominalCoefficient(20, 4));
            Assert.Equal(0, Statistics.BinominalCoefficient(3, 5));
            // For an even count the lower of the two middle values is returned: 1, 2, 4, 5 gives
            // 2, not 3.
            Assert.Equal(2, new List<int> { 5, 1, 4, 2 }.Median());
            // The index is zero-based on the sorted values 1, 3, 5, 7, 9, so 4 gives the largest.
            Assert.Equal(9, new[] { 9, 3, 7, 1, 5 }.NthOrderStatistic(4));
        }

        [Fact]
        public void ColorScaleMapsValuesToColours()
        {
            ColorScale scale = new ColorScale { Maximum = 10 };
            // Values map onto grey from Minimum to Maximum: 5 of 10 gives 128. Below the range is
            // black and at the maximum white.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), scale.GetColor(5).ToArgb());   // grey by default
            Assert.Equal(new[] { 0, 0xFFFFFF }, new[] { scale.GetColorAsInt(-1), scale.GetColorAsInt(10) });
            scale.Type = ColorScaleType.AllColors;
            Assert.Equal(0x80E400, scale.GetColorAsInt(5));
            scale.Type = ColorScaleType.BlueGreenRed;
            Assert.Equal(0x007F80, scale.GetColorAsInt(2.5));
            scale.Minimum = 20;
            // A minimum above the maximum pushes the maximum to minimum + 1.
            Assert.Equal(21, scale.Maximum);
        }

        [Fact]
        public void DeviceSelectFormListsFoundDevicesWithTheOpenOneFirst()
        {
            SimulatedPowermeter open = new SimulatedPowermeter();
            open.Open();
            using (DeviceSelectForm form = new DeviceSelectForm(typeof(SimulatedPowermeter), typeof(SimulatedPowermeter)))
            {
                form.UpdateList();
                Assert.Null(form.SelectedDevice);   // only simulated devices: nothing is preselected
                form.CurrentDevice = open;
                form.UpdateList();
                Assert.Same(open, form.SelectedDevice);
                // Simulated devices do not count as real ones.
                Assert.Equal(0, form.RealDevicesFound);
            }
            // Only device types are accepted.
            Assert.Throws<ArgumentException>(() => new DeviceSelectForm(typeof(string)));
        }

        /// <summary>
        /// The device side of a serial line: the master of a pseudo-terminal pair, whose slave the
        /// port under test uses.
        /// </summary>
        private sealed class PseudoTerminal : IDisposable
        {
            [DllImport("libc")] private static extern int posix_openpt(int flags);
            [DllImport("libc")] private static extern int grantpt(int fd);
            [DllImport("libc")] private static extern int unlockpt(int fd);
            [DllImport("libc")] private static extern IntPtr ptsname(int fd);
            [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int close(int fd);

            private readonly int master = posix_openpt(0x902);   // O_RDWR | O_NOCTTY | O_NONBLOCK

            /// <summary>
            /// Opens the port on the slave the way Mono's SerialPort.Open does, except for setting
            /// DTR and RTS, which a pty has not.
            /// </summary>
            public void Attach(SerialPort port)
            {
                // grantpt and unlockpt must come before the slave can be opened by its name.
                grantpt(master);
                unlockpt(master);
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
                Type type = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
                // Created without its constructor, whose open would also set DTR and RTS. The
                // fields it would set are filled in below.
                object stream = FormatterServices.GetUninitializedObject(type);
                int fd = (int)type.GetMethod("open_serial", flags).Invoke(null, new object[] { Marshal.PtrToStringAnsi(ptsname(master)) });
                type.GetMethod("set_attributes", flags).Invoke(null, new object[] { fd, port.BaudRate, port.Parity, port.DataBits, port.StopBits, port.Handshake });
                type.GetField("fd", flags).SetValue(stream, fd);
                type.GetField("read_timeout", flags).SetValue(stream, port.ReadTimeout);
                type.GetField("write_timeout", flags).SetValue(stream, port.WriteTimeout);
                // The port now uses the prepared stream and counts as open without calling Open.
                typeof(SerialPort).GetField("stream", flags).SetValue(port, stream);
                typeof(SerialPort).GetField("is_open", flags).SetValue(port, true);
            }

            /// <summary>
            /// Sends the bytes once the port has written its request, as a device answers; the
            /// ports drop what came before their request.
            /// </summary>
            public void Reply(params byte[] bytes)
            {
                responder = new Thread(() =>
                {
                    // The master is non-blocking, so this polls for up to 40 x 50 ms, about 2 s.
                    // The reply is written even if no request came.
                    for (int i = 0; i < 40 && request.Length == 0; i++)
                        request = Read();
                    write(master, bytes, (IntPtr)bytes.Length);
                });
                responder.Start();
            }

            public void Reply(string text) { Reply(Encoding.ASCII.GetBytes(text)); }

            private Thread responder;
            private byte[] request = new byte[0];

            /// <summary>
            /// Returns everything the port has written so far.
            /// </summary>
            public byte[] Received()
            {
                // Waits for the responder so that request is not read while it is still being
                // filled.
                responder?.Join();
                byte[] written = request;
                request = new byte[0];
                // Adds whatever the port wrote after the responder's last read.
                return written.Concat(Read()).ToArray();
            }

            private byte[] Read()
            {
                byte[] buffer = new byte[512];
                // The pause gives the port's bytes time to arrive before the non-blocking read.
                Thread.Sleep(50);
                // With nothing to read, read returns -1, which counts as 0 bytes here.
                int n = Math.Max(0, (int)read(master, buffer, (IntPtr)buffer.Length));
                Array.Resize(ref buffer, n);
                return buffer;
            }

            public void Dispose() { close(master); }
        }

        [Fact]
        public void ModbusPortFramesRequestsAndChecksReplies()
        {
            using (PseudoTerminal device = new PseudoTerminal())
            using (ModbusPort port = new ModbusPort())
            {
                device.Attach(port);
                // Modbus reply: unit 1, function 3, 4 data bytes, then the words 0x1234 and 0xABCD
                // and the CRC.
                device.Reply(0x01, 0x03, 0x04, 0x12, 0x34, 0xAB, 0xCD, 0x00, 0x20);
                Assert.Equal(new ushort[] { 0x1234, 0xABCD }, port.ModbusReadWords(1, 0x10, 2));
                Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x10, 0x00, 0x02, 0xC5, 0xCE }, device.Received());

                device.Reply(0x01, 0x10, 0x00, 0x20, 0x00, 0x02, 0x40, 0x02);
                // 1.5f is 0x3FC00000 in IEEE 754 and is sent as two big-endian registers.
                port.ModbusWriteFloat(1, 0x20, 1.5f);
                Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x20, 0x00, 0x02, 0x04, 0x3F, 0xC0, 0x00, 0x00, 0xFD, 0x9F }, device.Received());

                // 127 words, the most a request takes
                device.Reply(0x01, 0x10, 0x00, 0x20, 0x00, 0x7F, 0x80, 0x23);
                port.ModbusWriteWords(1, 0x20, new ushort[127], 127);
                // 9 frame bytes: unit, function, start address (2), word count (2), byte count and
                // CRC (2), plus 2 per word.
                Assert.Equal(9 + 2 * 127, device.Received().Length);

                // Function 0x83 is function 3 with the exception bit set, and code 2 means illegal
                // data address.
                device.Reply(0x01, 0x83, 0x02, 0xC0, 0xF1);
                Assert.Equal("Modbus: illegal data address", Assert.Throws<Exception>(() => port.ModbusReadWords(1, 0x10, 2)).Message);
                // Clears the request bytes so the next call sees a silent line.
                device.Received();
                // With no reply at all, the device counts as not found.
                Assert.Throws<RgbDriverKit.DeviceNotFoundException>(() => port.ModbusReadWords(1, 0x10, 2));
            }
        }

        [Fact]
        public void BisynchPortFramesRequestsAndChecksReplies()
        {
            using (PseudoTerminal device = new PseudoTerminal())
            using (BisynchPort port = new BisynchPort())
            {
                device.Attach(port);
                // The integer 31 arrives as "1F".
                device.Reply("\x02PV>1F\x03\x4C");
                Assert.Equal(31, port.BisynchReadInteger(7, "PV"));
                // The literal is split because \x takes up to four hex digits: "\x040077" would
                // read as U+0400 followed by "77".
                Assert.Equal("\x04" + "0077PV\x05\x06", Encoding.ASCII.GetString(device.Received()));

                device.Reply("\x0F");
                // A single-byte reply that the port reports as a negative acknowledge.
                Assert.Equal("Bisynch: negative acknowledge", Assert.Throws<Exception>(() => port.BisynchWrite(7, "SP", 12.5f)).Message);
                Assert.Equal("\x04" + "0077\x02SP12.5\x03\x18", Encoding.ASCII.GetString(device.Received()));

                device.Reply("\x02PV1\x03\x00");
                Assert.Equal("Bisynch: wrong checksum", Assert.Throws<Exception>(() => port.BisynchReadFloat(7, "PV")).Message);
            }
        }

        [Fact]
        public void NumberBoxesParseInputAndRejectBadEntries()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            FloatTextBox box = new FloatTextBox { Maximum = 100 };
            int byUser = 0;
            box.ValueChangedByUser += (s, e) => byUser++;
            // "12,5" is read as 12.5 even under the invariant culture. "abc" is rejected and
            // restores the previous text without raising ValueChangedByUser.
            foreach (string entry in new[] { "12,5", "abc" })
            {
                box.Text = entry;
                box.Evaluate();
            }
            Assert.Equal(new object[] { 12.5f, "12.5", 1 }, new object[] { box.Value, box.Text, byUser });
            box.Text = "500";
            box.Evaluate();
            // Entries above Maximum are clamped.
            Assert.Equal(100, box.Value);

            IntToolStripTextBox intBox = new IntToolStripTextBox { Maximum = 50 };
            intBox.Text = "42";
            intBox.Evaluate();
            intBox.Text = "4.5";
            intBox.Evaluate();
            // A fractional entry is rejected, and the integer box keeps 42.
            Assert.Equal(new object[] { 42, "42" }, new object[] { intBox.Value, intBox.Text });
            intBox.Text = "1,000";
            intBox.Evaluate();
            // "1,000" parses to more than 50 and is clamped to Maximum.
            Assert.Equal(50, intBox.Value);
        }
    }
}
