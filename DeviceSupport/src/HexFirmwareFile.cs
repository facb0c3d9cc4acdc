/*
 * Parses the text lines of an Intel HEX firmware image into raw byte records and rebuilds a flat
 * memory image from them to get the program's start address, length and CRC. Load fills
 * BinaryRecords, and VerifyFlash walks those records in order, so each address-extension record
 * changes where the data records after it are placed. The CRC itself comes from
 * QstickBootloader.CalculateCrc over the rebuilt range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DeviceSupport
{
    /// <summary>
    /// Contains the binary records of a firmware hex file.
    /// </summary>
    public class HexFirmwareFile
    {
        /// <summary>
        /// Values are the record-type byte, found at index 3 of each stored record.
        /// </summary>
        private enum RecordType
        {
            DATA = 0x00,
            END_OF_FILE = 0x01,
            EXT_SEG_ADRS = 0x02,
            EXT_LIN_ADRS = 0x04
        }

        public int NumLines
        {
            get { return BinaryRecords.Count; }
        }


        /// <summary>
        /// Each entry holds the bytes decoded from one line after its colon: length, two address
        /// bytes (high first), type, data, then the line's last byte.
        /// </summary>
        public List<byte[]>  BinaryRecords = new List<byte[]>();

        #region File manipulation

        /// <summary>
        /// Loads a firmware hex file from a stream.
        /// </summary>
        /// <param name="stream">Contains a reference to the stream.</param>
        public void Load(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            // Splitting on both CR and LF with empty entries removed accepts any line-ending
            // style, and blank lines never reach the loop.
            string[] lines = sr.ReadToEnd().Split(
                new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Records from an earlier load are dropped, so a second call replaces rather than
            // appends.
            BinaryRecords.Clear();
            for (int i = 0; i < lines.Length; i++)
            {
                string recordLine = lines[i].Trim();

                if (recordLine != "")
                {
                    if (recordLine[0] != ':')
                    {
                        throw new Exception("Line " + (i + 1) + " does not start with a colon.");
                    }
                    // Two hex digits make one byte after the colon, and an odd trailing character
                    // is dropped; for example, a 43-character line gives 21 bytes.
                    byte[] binaryRecord = new byte[(recordLine.Length - 1) / 2];
                    for (int j = 0; j < binaryRecord.Length; j++)
                    {
                        // A non-hex digit makes byte.Parse throw, and BinaryRecords then keeps
                        // only the records added before that line.
                        binaryRecord[j] = byte.Parse(recordLine.Substring(2 * j + 1, 2), NumberStyles.AllowHexSpecifier);
                    }
                    BinaryRecords.Add(binaryRecord);
                }
            }
        }



        /// <summary>
        /// Verifies the Flash.
        /// </summary>
        ///
        public void VerifyFlash(out uint StartAdress, out uint ProgLen, out ushort crc)
        {
            uint normAddress;
            uint bufAddress = 0;
            uint maxBinAdress = uint.MinValue;
            uint minBinAddress = uint.MaxValue;
            byte[] recordHex = new byte[0xff];

            uint shift = 0;
            uint physAdress;
            // Bytes no record writes stay 0xFF, so gaps between records go into the CRC as 0xFF.
            byte[] binBuffer = new byte[0x500000];  // 5MB
            for (int i = binBuffer.Length - 1; i >= 0; i--)
            {
                binBuffer[i] = 0xff;
            }

            for (int i = 0; i < BinaryRecords.Count; i++)
            {
                recordHex = BinaryRecords[i];

                switch ((RecordType)recordHex[3])
                {
                    case RecordType.DATA:
                        normAddress = (uint)((recordHex[1] << 8) + recordHex[2]) + shift;
                        // Example: after a linear-address record with data bytes 0x1D, 0x00 the
                        // shift is 0x1D000000, so a data record at 0x0010 gives 0x1D000010,
                        // becomes 0x9D000010 and is copied to buffer offset 0x10.
                        physAdress = normAddress | 0x80000000;

                        // Records at or above this address, or outside the buffer, are left out of
                        // the buffer and the CRC.
                        if (physAdress >= 0x9FF00000 ||
                            physAdress - 0x9D000000 > binBuffer.Length - recordHex[0])
                        {
                            // not in RAM
                            break;
                        }
                        // Addresses below 0x9D000000 wrap around as unsigned values in the range
                        // test above and are skipped as well; maxBinAdress tracks the exclusive
                        // end of the highest record.
                        if (maxBinAdress < physAdress + recordHex[0])
                        {
                            maxBinAdress = physAdress + recordHex[0];
                        }

                        if (minBinAddress > physAdress)
                        {
                            minBinAddress = physAdress;
                        }
                        bufAddress = physAdress - 0x9D000000;
                        Array.Copy(recordHex, 4, binBuffer, bufAddress, recordHex[0]);
                        break;
                    case RecordType.EXT_SEG_ADRS:
                        // The two data bytes are placed in bits 16 to 23 and 8 to 15 of the shift.
                        shift = (((uint)recordHex[4] << 16) + ((uint)recordHex[5] << 8));
                        break;
                    case RecordType.EXT_LIN_ADRS:
                        // The two data bytes become the upper 16 bits of every following data
                        // address.
                        shift = ((uint)recordHex[4] << 24) | ((uint)recordHex[5] << 16);
                        break;
                    default:
                        // Any other type, END_OF_FILE included, resets the shift to zero.
                        shift = 0;
                        break;
                }
            }

            //boundary to all flash bursts
            minBinAddress = minBinAddress - (minBinAddress % 4);
            maxBinAdress = maxBinAdress + (maxBinAdress % 4);

            // The length spans from the lowest record start to the highest record end, gaps
            // included.
            ProgLen = maxBinAdress - minBinAddress; /* number of bytes : + start adress % 4 = 0*/
            StartAdress = minBinAddress;
            physAdress = minBinAddress - 0x9D000000;
            // The CRC covers ProgLen bytes of the buffer, starting at the start address's offset
            // into it.
            crc = QstickBootloader.CalculateCrc(binBuffer, (int)physAdress, (int)ProgLen);
        }

        #endregion
    }
}
