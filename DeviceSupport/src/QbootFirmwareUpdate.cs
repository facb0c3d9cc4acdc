/*
 * Flashes a raw binary firmware image to a Qseries device through its HID bootloader.
 * LoadFirmwareStream reads the whole image into memory, and FlashFirmwareContinued then waits for
 * the bootloader to appear over USB, checks its version and chip ID, unlocks it, erases flash,
 * sends the image in 512-byte chunks and finally tells the device to start the new application.
 * Each step writes one command report and reads a reply, whose third byte carries the status.
 * Progress goes through AddLog and AddLogNewLine, with DoProcessMessages called between steps.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using RgbDriverKit;

namespace DeviceSupport
{
    /// <summary>
    /// Contains all the functionality to update a Qseries device firmware
    /// </summary>
    public class QbootFirmwareUpdate : FirmwareUpdate
    {
        public QbootFirmwareUpdate()
        {
        }

        /// <summary>
        /// First byte of each report sent to the bootloader; a ReadBootInfo reply echoes it in its
        /// first byte.
        /// </summary>
        public enum Command
        {
            ReadBootInfo = 0x01,
            Unlock = 0x02,
            EraseFlash = 0x03,
            ProgramFlash = 0x04,
            JumpToApp = 0x05
        }

        /// <summary>
        /// Device paths are filtered by this vendor and product pair.
        /// </summary>
        private static string VendorProductID = "Vid_276E&Pid_FF02";

        /// <summary>
        /// Holds the whole image set by LoadFirmwareStream; FlashFirmwareContinued reads from it,
        /// so it must be loaded first.
        /// </summary>
        byte[] newFirmware;
        /// <summary>
        /// Chip ID values compared against bytes 4 to 7 of the boot info reply.
        /// </summary>
        private uint LPC1769 = 638664503;
        private uint LPC1857 = 4026652720;
        /// <summary>
        /// Sent as two bytes in the Unlock report.
        /// </summary>
        private ushort UpdateLegitimation = 12125;

        public override void LoadFirmwareStream(System.IO.Stream FirmwareStream)
        {
            MemoryStream ms = new MemoryStream();
            // The full stream is copied so the image length is known before flashing starts.
            CopyStream(FirmwareStream, ms);
            newFirmware = ms.ToArray();
        }

        public override void LoadFirmwareFile(string Filename)
        {
            // The extension test ignores case, so '.BIN' passes; any other extension throws before
            // the base class sees the file.
            if (Path.GetExtension(Filename).ToLower() != ".bin")
            {
                throw new ArgumentException("The firmware file extension must be '.bin'.");
            }
            base.LoadFirmwareFile(Filename);
        }

        public override void FlashFirmwareContinued()
        {
            AddLog("Waiting for bootloader ... ", 2);
            DoProcessMessages();

            // Wait for the maximum time a bootloader device needs to detect a firmware crash and switch
            // to USB bootloader mode.
            Guid guid;
            Win32.HidD_GetHidGuid(out guid);
            string[] paths;
            // Polls every 500 ms for up to about 30 seconds and leaves early as soon as any
            // matching HID path appears.
            DateTime swStart = DateTime.Now;

            do
            {
                paths = WinUsbInterface.GetUsbDevicePaths(VendorProductID, guid);
                if (paths.Length > 0)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            while (DateTime.Now - swStart <= TimeSpan.FromSeconds(30));
            
            // Zero matches and more than one match both stop the update before any command is
            // sent.
            if (paths.Length == 0)
            {
                throw new DeviceNotFoundException("No device with activated bootloader found.");
            }
            if (paths.Length > 1)
            {
                throw new DeviceNotFoundException(paths.Length + " bootloader devices found. Make sure only one is connected.");
            }

            // The handle is closed in the finally block below, so it is released even when a later
            // step throws.
            HidInterface hidWriter = new HidInterface(paths[0]);
            hidWriter.Open();
            AddLogNewLine("OK", 6);
            DoProcessMessages();
            try
            {
                byte[] readBuffer = new byte[64];

                // Check Bootloader Version
                hidWriter.Purge();
                // The boot info request is a single command byte.
                readBuffer[0] = Convert.ToByte(Command.ReadBootInfo);
                hidWriter.Write(readBuffer, 1);
                if (hidWriter.Read(readBuffer) > 0)
                {
                    if (readBuffer[0] == Convert.ToByte(Command.ReadBootInfo))
                    {
                        AddLogNewLine("Qboot version: " + readBuffer[2] + "." + readBuffer[3], 3);
                    }
                    // The major version must be 0 and the minor at most 2; for example, 0.3 and
                    // 1.0 are both rejected.
                    if ((readBuffer[2] != 0) || (readBuffer[3] > 2))
                    {
                        throw new InvalidOperationException("Bootloader firmware version not supported.");
                    }
                    // The chip ID is read from bytes 4 to 7 with BitConverter, that is, in the
                    // host's byte order.
                    uint chipId = BitConverter.ToUInt32(readBuffer, 4);
                    // Only the LPC1769 and LPC1857 IDs are accepted.
                    if (chipId != LPC1857 && chipId != LPC1769)
                    {
                        throw new InvalidOperationException("Microcontroller is not a LPC1769 or LPC1857. Probably your device is not a Qseries device.");
                    }
                }
                // Unlock device
                AddLog("Unlocking device for update ... ", 4);
                readBuffer[0] = Convert.ToByte(Command.Unlock);
                byte[] legitimation = BitConverter.GetBytes(UpdateLegitimation);
                // Byte 1 holds the payload length, 2, and is followed by the two legitimation
                // bytes, so the report is 4 bytes long.
                readBuffer[1] = 2;
                Array.Copy(legitimation, 0, readBuffer, 2, legitimation.Length);
                hidWriter.Write(readBuffer, 4);
                if (hidWriter.Read(readBuffer) > 0)
                {
                    // Status byte 1 means unlocked; any other value aborts the update.
                    if (readBuffer[2] == 1)
                    {
                        AddLogNewLine("OK", 4);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unlocking device failed. Wrong legitimation");
                    }
                }
                DoProcessMessages();
                // The size limit is checked before erasing, so an oversized image leaves flash
                // untouched.
                if (newFirmware.Length > 448000)
                {
                    throw new InvalidOperationException("New firmware is too large.");
                }
                // Set just before the erase, the first command that changes the device's flash.
                firmwareModified = true;

                AddLog("Erasing flash memory ... ", 5);
                readBuffer[0] = Convert.ToByte(Command.EraseFlash);
                hidWriter.Write(readBuffer, 1);
                if (hidWriter.Read(readBuffer) > 0)
                {
                    // Status 0 and status 1 both continue, while 2 aborts.
                    if (readBuffer[2] == 0)
                    {
                        AddLogNewLine("Sectors already blank", 6);
                    }
                    else if (readBuffer[2] == 1)
                    {
                        AddLogNewLine("OK", 6);
                    }
                    else if (readBuffer[2] == 2)
                    {
                        throw new InvalidOperationException("Erasing flash not successful.");
                    }
                }
                DoProcessMessages();

                int firmwareSize = newFirmware.Length;
                AddLogNewLine("Size of new firmware: " + firmwareSize.ToString() + " / 0x" + firmwareSize.ToString("X") + " bytes", 7);

                int programChunks = 512;
                AddLogNewLine("Writing chunks of " + programChunks.ToString() + " bytes", 7);
                AddLog("Writing new firmware ", 7);

                // One frame is nine 64-byte reports, each starting with the ProgramFlash byte and
                // a payload length: 0x3E (62) for the first eight and 0x10 (16) for the ninth, so
                // 8×62+16 = 512 payload bytes per frame.
                byte[] writeBuffer = new byte[576];
                DateTime swStart2 = DateTime.Now;
                int firmwareRest = firmwareSize % programChunks;
                // Example: a 1000-byte image gives chunks = 1 and firmwareRest = 488, so extend =
                // 1 and two frames are sent, the second holding the last 488 bytes.
                int chunks = (firmwareSize - firmwareSize % programChunks) / programChunks;
                int extend = 0;

                if (firmwareRest != 0)
                {
                    extend = 1;
                }

                // Counts the header bytes written so far in the current frame, so j - correctBin
                // is the payload offset; at j = 66, for example, four header bytes come first,
                // giving offset 62.
                int correctBin = 0;

                for (int i = 0; i < chunks + extend; i++)
                {
                    for (int j = 0; j < 576; ++j)
                    {
                        if (j % 64 == 0)
                        {
                            writeBuffer[j] = Convert.ToByte(Command.ProgramFlash);
                            correctBin++;
                        }
                        else if (j % 64 == 1)
                        {
                            if (j < 512)
                            {
                                writeBuffer[j] = 0x3E;
                            }
                            else
                            {
                                writeBuffer[j] = 0x10;
                            }
                            correctBin++;
                        }
                        else if (i < chunks)
                        {
                            // In the ninth report j - correctBin runs from 496 to 557, and offsets
                            // from 512 onward are the padding after its 16 payload bytes.
                            if (j - correctBin < 512)
                            {
                                writeBuffer[j] = newFirmware[i * programChunks + j - correctBin];
                            }
                            else
                            {
                                writeBuffer[j] = 0xFF;
                            }
                        }
                        else if (i == chunks)
                        {
                            // In the final partial chunk, bytes past the end of the image are
                            // filled with 0xFF.
                            if (j - correctBin < firmwareRest)
                            {
                                writeBuffer[j] = newFirmware[i * programChunks + j - correctBin];
                            }
                            else
                            {
                                writeBuffer[j] = 0xFF;
                            }
                        }
                        else
                        {
                            int binIndex = i * programChunks + j - correctBin;
                            AddLogNewLine("Error in building frame: i=" + i + "j=" + j + "correctbin=" + correctBin + "binindex = " + binIndex, 7);
                        }
                    }
                    // Reset so header counting starts from zero in the next frame.
                    correctBin = 0;
                    hidWriter.Write(writeBuffer, 576);
                    if (hidWriter.Read(readBuffer) > 0)
                    {
                        // Status 0 means the frame was written; statuses 1 to 3 abort with a
                        // specific error.
                        if (readBuffer[2] == 0)
                        {
                            // The dot's progress value rises from 7 toward 93 as frames are sent.
                            AddLog(".", 7 + i * 86 / (chunks + extend));
                        }
                        else if (readBuffer[2] == 1)
                        {
                            throw new InvalidOperationException("Error during flash write or compare");
                        }
                        else if (readBuffer[2] == 2)
                        {
                            throw new InvalidOperationException("Protocol error during write of bin chunks.");
                        }
                        else if (readBuffer[2] == 3)
                        {
                            throw new InvalidOperationException("CopyRamToFlash failed");
                        }
                    }
                    DoProcessMessages();
                }
                DateTime swEnd = DateTime.Now;
                TimeSpan swDiff = swEnd.Subtract(swStart2);
                double swms = swDiff.TotalMilliseconds;
                AddLogNewLine("", 93);
                AddLogNewLine("Writing of firmware took " + swms + " ms", 93);

                AddLogNewLine("", 94);
                AddLogNewLine("Restarting new firmware", 95);

                // JumpToApp is sent without waiting for a reply.
                readBuffer[0] = Convert.ToByte(Command.JumpToApp);
                hidWriter.Write(readBuffer, 1);
            }
            finally
            {
                hidWriter.Close();
            }
            // After the handle is closed, messages are pumped and the thread waits 500 ms twice
            // before returning.
            DoProcessMessages();
            Thread.Sleep(500);
            DoProcessMessages();
            Thread.Sleep(500);
        }
    }
}
