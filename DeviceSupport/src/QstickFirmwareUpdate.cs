/*
 * Flashes an Intel HEX firmware image to a Qstick-type device through QstickBootloader.
 * LoadFirmwareStream parses the image into a HexFirmwareFile, and FlashFirmwareContinued then
 * opens the bootloader, checks its version, erases flash, sends the records in frames of up to ten
 * and compares the CRC the device reports with one computed locally by
 * HexFirmwareFile.VerifyFlash. After starting the new firmware, it polls for up to about 25
 * seconds until Qstick.SearchDevices finds the device again.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RgbDriverKit;

namespace DeviceSupport
{
    /// <summary>
    /// Contains all the functionality to update a Qstick firmware
    /// </summary>
    public class QstickFirmwareUpdate : FirmwareUpdate
    {
        /// <summary>
        /// The device type is passed to the bootloader and also decides how the wait after flashing
        /// behaves.
        /// </summary>
        private DeviceType type;
        private HexFirmwareFile hex = new HexFirmwareFile();

        public QstickFirmwareUpdate(DeviceType Type)
        {
            type = Type;
        }

        public override void LoadFirmwareStream(System.IO.Stream FirmwareStream)
        {
            hex.Load(FirmwareStream);
        }

        public override void LoadFirmwareFile(string Filename)
        {
            if (Path.GetExtension(Filename).ToLower() != ".hex")
            {
                throw new ArgumentException("The firmware file extension must be '.hex'.");
            }
            base.LoadFirmwareFile(Filename);
        }

        public override void FlashFirmwareContinued()
        {
            // Use the bootloader instance as if we were reading a file.
            QstickBootloader bl = new QstickBootloader(type);

            AddLog("Waiting for bootloader ... ", 2);
            DoProcessMessages();

            // The bootloader is closed in the finally block below, even when a step throws.
            bl.Open();
            bool version1_0 = false;
            try
            {
            AddLogNewLine("OK", 6);
            DoProcessMessages();

            // Get bootloader version.
            byte[] readBuffer = bl.SendCommand(QstickBootloader.Command.ReadBootInfo, null);
            AddLogNewLine("Bootloader version " + readBuffer[1] + "." + readBuffer[2], 7);

            // If it is version 1.0 display message to user
            version1_0 = (readBuffer[1] == 1) && (readBuffer[2] == 0);
            // Only versions 1.0 to 1.2 pass; version 1.0 is noted so the reconnect message can be
            // shown after the bootloader is closed.
            if ((readBuffer[1] != 1) || (readBuffer[2] > 2))
            {
                throw new InvalidOperationException("Bootloader firmware version not supported.");
            }

            // Set just before erasing, the first step that changes the device's flash.
            firmwareModified = true;

            AddLog("Erasing flash memory ... ", 7);
            bl.SendCommand(QstickBootloader.Command.EraseFlash, null);
            AddLogNewLine("OK", 7);

            AddLogNewLine("Size of new firmware: " + hex.NumLines.ToString() + " hex lines", 7);
            AddLog("Writing new firmware ", 8);

            // Write Flash.
            List<byte> dataFrame = new List<byte>(1000);
            int dataLinesInFrame = 0;

            for (int i = 0; i < hex.NumLines; i++)
            {
                // A progress dot is logged every 200 records, with a value rising from 8 toward
                // 70.
                if (i % 200 == 0)
                {
                    AddLog(".", 8 + i * 62 / hex.NumLines);
                }
                byte[] record = hex.BinaryRecords[i];

                // Records are sent whole, length, address and type bytes included, just as parsed
                // from the hex lines.
                for (int j = 0; j < record.Length; j++)
                {
                    dataFrame.Add(record[j]);
                }

                dataLinesInFrame++;

                // A frame is sent after ten records or at the last record; for example, 25 records
                // go out as frames of 10, 10 and 5.
                if (dataLinesInFrame == 10 || i == hex.NumLines - 1)
                {
                    bl.SendCommand(QstickBootloader.Command.ProgramFlash, dataFrame.ToArray());
                    dataFrame.Clear();
                    dataLinesInFrame = 0;
                    DoProcessMessages();
                }
            }
            AddLogNewLine(" OK", 70);

            AddLog("Verifying new firmware ... ", 70);
            bl.HexFile = hex;
            readBuffer = bl.SendCommand(QstickBootloader.Command.ReadCRC, null);
            // The device's CRC arrives low byte first, in bytes 1 and 2.
            ushort backCrc = (ushort)(readBuffer[2] * 256 + readBuffer[1]);
            uint progLen, binStart;
            ushort crc;
            hex.VerifyFlash(out binStart, out progLen, out crc);
            // A mismatch throws, so JumpToApp is sent only after the CRCs match.
            if (backCrc == crc)
            {
                AddLogNewLine(" OK", 95);
            }
            else
            {
                throw new InvalidOperationException("Firmware verify failed.");
            }
            AddLog("Restarting new firmware ... ", 95);
            bl.SendCommand(QstickBootloader.Command.JumpToApp, null);
            }
            finally
            {
                bl.Close();
            }
            if (version1_0)
            {
                MessageBox.Show("Please disconnect, reconnect and turn on the device.",
                                       "Bootloader 1.0", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            
            Thread.Sleep(500);
            DateTime swStart = DateTime.Now;
            bool done = false;

            // Checks every 500 ms and ends when the device is found or after 25 seconds; a timeout
            // is only logged, not thrown.
            while (true)
            {
                // Give the driver time and check if new firmware is running
                DoProcessMessages();
                Thread.Sleep(500);

                // Device types not listed here never set done, so for them the loop always runs
                // until the timeout.
                switch (type)
                {
                    case DeviceType.Qstick:
                        if (Qstick.SearchDevices().Length > 0)
                        {
                            done = true;
                        }
                        break;
                    case DeviceType.TalvoRoHandheld2:
                    case DeviceType.JalnovelHandheld2:
                        if (Qstick.SearchDevices().Length > 0)
                        {
                            done = true;
                            // Even after device is found the firmware may not allow IO operations yet. Wait a little bit.
                            Thread.Sleep(2000);
                        }
                        break;
                }
                if (done)
                {
                    AddLogNewLine("OK", 95);
                    break;
                }
                else
                {

                    DateTime swEnd = DateTime.Now;
                    if ((swEnd - swStart) > TimeSpan.FromSeconds(25))
                    {
                        AddLogNewLine("Timeout", 95);
                        break;
                    }
                }

                DoProcessMessages();
            }
        }
    }
}
