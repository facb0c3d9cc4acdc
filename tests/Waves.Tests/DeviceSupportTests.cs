using System;
using System.IO;
using System.Text;
using DeviceSupport;
using RgbDriverKit;
using ScienceKit;
using Xunit;

namespace Waves.Tests
{
    public class DeviceSupportTests
    {
        /// <summary>
        /// Builds one Intel HEX record: ":", byte count, 16-bit address, record type, data, then
        /// the checksum.
        /// </summary>
        private static string HexRecord(int address, int type, params byte[] data)
        {
            // The byte cast keeps only the low byte of the address, so the high byte is added
            // separately. For example, HexRecord(0, 1) sums to 1 and ends in FF, giving
            // ":00000001FF".
            byte sum = (byte)(data.Length + (address >> 8) + address + type);
            StringBuilder sb = new StringBuilder(":" + data.Length.ToString("X2") + address.ToString("X4") + type.ToString("X2"));
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
                sum += b;
            }
            // Two's complement of the sum, so that all bytes of the record, checksum included, add
            // up to 0 modulo 256.
            return sb.Append(((byte)-sum).ToString("X2")).ToString();
        }

        [Fact]
        public void HexFileGivesFlashRangeAndCrc()
        {
            // the configuration word in boot flash (0x1FC02FF0) stays out of the buffer and the CRC
            string hex = HexRecord(0, 4, 0x1D, 0x00) + "\r\n" + HexRecord(0x10, 0, 1, 2, 3, 4) + "\r\n"
                + HexRecord(0, 4, 0x1F, 0xC0) + "\r\n" + HexRecord(0x2FF0, 0, 0xD9, 0xFF) + "\r\n" + HexRecord(0, 1);
            // Type 4 records set the upper 16 bits of the address. The data therefore sits at
            // 0x1D000010, which VerifyFlash reports as 0x9D000010.
            HexFirmwareFile file = new HexFirmwareFile();
            file.Load(new MemoryStream(Encoding.ASCII.GetBytes(hex)));
            uint start, length;
            ushort crc;
            file.VerifyFlash(out start, out length, out crc);

            // NumLines counts every record, including the address and end-of-file records.
            Assert.Equal(5, file.NumLines);
            Assert.Equal(0x9D000010u, start);
            Assert.Equal(4u, length);
            Assert.Equal(QstickBootloader.CalculateCrc(new byte[] { 1, 2, 3, 4 }, 0, 4), crc);
            // The data record carries a correct checksum (E2), so this load fails only because the
            // record follows the end-of-file record. Lines count from 1.
            Exception ex = Assert.ThrowsAny<Exception>(() => file.Load(new MemoryStream(Encoding.ASCII.GetBytes(":00000001FF\r\n0400100001020304E2"))));
            Assert.Contains("Line 2", ex.Message);
        }

        [Fact]
        public void FirmwareFileExtensionsAreChecked()
        {
            // The LPC update rejects a .hex file and the Qstick update rejects a .bin file.
            Assert.Throws<ArgumentException>(() => new LpcFirmwareUpdate("", "123").LoadFirmwareFile("firmware.hex"));
            Assert.Throws<ArgumentException>(() => new QstickFirmwareUpdate(DeviceType.Qstick).LoadFirmwareFile("firmware.bin"));
        }

        [Fact]
        public void LpcUpdateWithoutDeviceFailsBeforeWriting()
        {
            string file = Path.Combine(Path.GetTempPath(), "WavesTest" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(file, new byte[1024]);
            try
            {
                LpcFirmwareUpdate update = new LpcFirmwareUpdate("", "FT000001");
                update.LoadFirmwareFile(file);
                // With no matching device, the update must fail before flashing and say that
                // nothing was written.
                InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() => update.FlashFirmware());
                Assert.Contains("not found", ex.Message);
                Assert.Contains("No data has been written", ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RgbSpectrometerSettingsIniRoundTrip()
        {
            string file = Path.Combine(Path.GetTempPath(), "WavesTest" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                RgbSpectrometer device = new RgbSpectrometer(@"\\?\usb#vid_0403&pid_6001#1");
                RgbSpectrometerSettings settings = new RgbSpectrometerSettings(device);
                // The file does not exist yet, and loading it must not throw.
                settings.LoadFromFile(file);
                settings.SetItem("FWHM", 42);
                settings[(int)RgbSpectrometerSettings.Items.SerialNumber] = 1234;
                settings.SaveToFile(file);

                RgbSpectrometerSettings loaded = new RgbSpectrometerSettings(device);
                loaded.LoadFromFile(file);
                Assert.Equal(42, loaded.GetItem("FWHM"));
                // Index 0 is the serial number set through the Items enum above.
                Assert.Equal(1234, loaded[0]);
                Assert.Throws<ArgumentException>(() => loaded.GetItem("NoSuchItem"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LaserSettingsIniRoundTripSkipsFirstItems()
        {
            string file = Path.Combine(Path.GetTempPath(), "WavesTest" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                LaserSettings settings = new LaserSettings();
                // Reading an item before any load throws.
                Assert.Throws<InvalidOperationException>(() => settings[0]);
                settings.LoadFromIniFile(new IniFile(file), "Laser");
                // An item missing from the file loads as -1.
                Assert.Equal(-1, settings.GetItem("MaxPower"));
                settings.SetItem("MaxPower", 50);
                settings[(int)LaserSettingsItems.SerialNumber] = 7;
                settings.PartNumber = "L-532";
                settings.LoopControlType = "APC";
                settings.SaveToIniFile(new IniFile(file), "Laser");

                LaserSettings loaded = new LaserSettings();
                loaded.LoadFromIniFile(new IniFile(file), "Laser");
                Assert.Equal(50, loaded[(int)LaserSettingsItems.MaxPower]);
                // The serial number is not saved to or loaded from the file, so it comes back as
                // 0.
                Assert.Equal(0, loaded[(int)LaserSettingsItems.SerialNumber]);
                Assert.Equal("L-532", loaded.PartNumber);
                Assert.Equal("APC", loaded.LoopControlType);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void QstickSettingsNeedTheDevice()
        {
            QstickSettings settings = new QstickSettings(new Qstick(@"\\?\usb#vid_276e&pid_a0cd#1"));
            // Loading from a file is not supported at all. Saving and reading need an open device.
            Assert.Throws<NotSupportedException>(() => settings.LoadFromFile("settings.ini"));
            Assert.Throws<InvalidOperationException>(() => settings.SaveToFile("settings.ini"));
            Assert.Throws<InvalidOperationException>(() => settings.ReadFromDevice());
        }
    }
}
