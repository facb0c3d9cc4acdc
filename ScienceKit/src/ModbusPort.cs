/*
 * A serial port that acts as a Modbus RTU master, reading registers with function 3 and writing
 * them with function 16. Each frame carries the standard Modbus CRC-16. A transaction fills the
 * shared byte buffer, clears stale input and sends. It then polls for the reply in stages of at
 * most 500 ms each, checking device address, function code, echoed fields and CRC before
 * returning. One lock keeps whole transactions from interleaving on the buffer or the line. The
 * float helpers split an IEEE single into two registers, high half first, and retry failed
 * transfers twice.
 */
using System;
using System.Text;

namespace ScienceKit
{
    public class ModbusPort : System.IO.Ports.SerialPort
    {
        /// <summary>
        /// Defaults to 9600 baud, 8 data bits, no parity and one stop bit. As with any SerialPort,
        /// the port must be opened before a transfer.
        /// </summary>
        public ModbusPort()
        {
            BaudRate = 9600;
            DataBits = 8;
            Parity = System.IO.Ports.Parity.None;
            StopBits = System.IO.Ports.StopBits.One;
        }

        private const int ModbusMaxWords = 127;
        private object theLock = new object();
        /// <summary>
        /// One buffer shared by query and reply, sized for 127 data words plus 9 framing bytes; it
        /// is only touched under theLock.
        /// </summary>
        byte[] OutInBytes = new byte[2 * ModbusMaxWords + 9];

        /// <summary>
        /// Sends an 8-byte request: address, function 3, start register and count as big-endian
        /// pairs, then the CRC. It expects address, function, byte count, 2 × count data bytes and
        /// the CRC, 5 + 2 × count bytes in all. count must be at most 127 so the byte count fits
        /// one byte and the reply fits the buffer.
        /// </summary>
        public ushort[] ModbusReadWords(byte devaddr, ushort memaddr, ushort count)
        {
            ushort[] Words = new ushort[count];

            lock (theLock)
            {
                // build query message
                OutInBytes[0] = devaddr;
                OutInBytes[1] = 3;
                OutInBytes[2] = (byte)(memaddr / 256);
                OutInBytes[3] = (byte)(memaddr % 256);
                OutInBytes[4] = (byte)(count / 256);
                OutInBytes[5] = (byte)(count % 256);
                ushort CRC = CalcCRC(OutInBytes, 6);
                // The CRC goes out low byte first, unlike the big-endian register fields.
                OutInBytes[6] = (byte)(CRC % 256);
                OutInBytes[7] = (byte)(CRC / 256);

                // send query message
                DiscardInBuffer();
                // Discarding input first keeps leftover bytes from an earlier frame from being
                // read as this reply.
                Write(OutInBytes, 0, 8);

                // wait reply message header 
                DateTime Timeout = DateTime.Now;
                // Five bytes cover both reply shapes. A normal reply sends address, function, byte
                // count and the first data word; an exception reply is exactly five bytes:
                // address, function with its high bit set, exception code, and CRC. Silence for
                // 500 ms is reported as DeviceNotFoundException, and a partial reply as a timeout.
                while (BytesToRead < 5)
                {
                    if (DateTime.Now - Timeout > TimeSpan.FromMilliseconds(500))
                    {
                        if (BytesToRead == 0)
                            throw new RgbDriverKit.DeviceNotFoundException("Modbus: no reply reading from device " + devaddr);
                        else
                            throw new Exception("Modbus: read timeout, only " + BytesToRead + " bytes read (dev:" + devaddr + ")");
                    }
                    System.Threading.Thread.Sleep(1);
                }

                // read reply message header
                Read(OutInBytes, 0, 5);

                // check dev addr
                if (OutInBytes[0] != devaddr)
                    throw new Exception("Modbus: invalid device address in reply (dev:" + devaddr + ")");

                // check error code
                if (OutInBytes[1] > ModbusMaxWords)
                { // error
                    // A function byte above 127 marks an exception reply. Its CRC covers the first
                    // three bytes and sits in bytes 3 and 4.
                    if ((OutInBytes[3] + 256 * OutInBytes[4]) != CalcCRC(OutInBytes, 3))
                        throw new Exception("Modbus: wrong CRC in reply (dev: " + devaddr + ")");

                    switch (OutInBytes[2])
                    {
                        case 2:
                            throw new Exception("Modbus: illegal data address");
                        case 3:
                            throw new Exception("Modbus: illegal data value");
                        default:
                            throw new Exception("Modbus: unknown errror");
                    }
                }

                // check function code
                if (OutInBytes[1] != 3)
                    throw new Exception("Modbus: invalid function code in reply");
                // The byte count must be exactly twice the requested register count. This also
                // rejects a count above 127, whose doubled value cannot fit in one byte.
                if (OutInBytes[2] != count * 2)
                    throw new Exception("Modbus: invalid count in reply");

                // wait reply message data
                Timeout = DateTime.Now;
                // The first two data bytes already arrived with the header, so waiting for 2 ×
                // count more bytes also covers the two CRC bytes.
                while (BytesToRead < count * 2)
                {
                    if (DateTime.Now - Timeout > TimeSpan.FromMilliseconds(500))
                        throw new Exception("Modbus: read timeout, only " + BytesToRead + " bytes read (dev:" + devaddr + ")");
                    System.Threading.Thread.Sleep(1);
                }

                // read reply message data
                Read(OutInBytes, 5, count * 2);

                // check CRC
                if ((OutInBytes[count * 2 + 3] + 256 * OutInBytes[count * 2 + 4]) != CalcCRC(OutInBytes, count * 2 + 3))
                    throw new Exception("Modbus: wrong CRC in reply (dev: " + devaddr + ")");

                // extract values
                for (int i = 0; i < count; i++)
                {
                    // Register i sits at buffer offset 3 + 2i, high byte first; for example, bytes
                    // 0x01 0x2C give 300.
                    Words[i] = (ushort)(OutInBytes[3 + i * 2] * 256 + OutInBytes[4 + i * 2]);
                }

                // Keeps the line idle briefly while still holding the lock, so the next
                // transaction cannot start right behind this reply.
                System.Threading.Thread.Sleep(3);
            }
            return Words;
        }

        /// <summary>
        /// Builds a function 16 request of 9 + 2 × count bytes: address, function, start, count,
        /// byte count, data, then the CRC. It expects an 8-byte echo of address, function, start,
        /// count and CRC. count must not exceed OutWords.Length and must be at most 127 so the
        /// frame fits the buffer.
        /// </summary>
        public void ModbusWriteWords(byte devaddr, ushort memaddr, ushort[] OutWords, int count)
        {
            lock (theLock)
            {
                // build query message
                OutInBytes[0] = devaddr;
                OutInBytes[1] = 0x10;
                OutInBytes[2] = (byte)(memaddr / 256);
                OutInBytes[3] = (byte)(memaddr % 256);
                OutInBytes[4] = (byte)(count / 256);
                OutInBytes[5] = (byte)(count % 256);
                OutInBytes[6] = (byte)(count * 2);

                for (int i = 0; i < count; i++)
                {
                    OutInBytes[7 + i * 2] = (byte)(OutWords[i] / 256);
                    OutInBytes[8 + i * 2] = (byte)(OutWords[i] % 256);
                }

                ushort CRC = CalcCRC(OutInBytes, count * 2 + 7);
                OutInBytes[7 + count * 2] = (byte)(CRC % 256);
                OutInBytes[8 + count * 2] = (byte)(CRC / 256);

                // send query message
                DiscardInBuffer();
                Write(OutInBytes, 0, 9 + count * 2);

                // wait reply message header 
                DateTime Timeout = DateTime.Now;
                while (BytesToRead < 5)
                {
                    if (DateTime.Now - Timeout > TimeSpan.FromMilliseconds(500))
                    {
                        if (BytesToRead == 0)
                            throw new RgbDriverKit.DeviceNotFoundException("Modbus: no reply writing to device " + devaddr);
                        else
                            throw new Exception("Modbus: read timeout, only " + BytesToRead + " bytes read (dev:" + devaddr + ")");
                    }
                    System.Threading.Thread.Sleep(1);
                }

                // read reply message header
                Read(OutInBytes, 0, 5);

                // check dev addr
                if (OutInBytes[0] != devaddr)
                    throw new Exception("Modbus: invalid device address in reply (dev:" + devaddr + ")");

                // check error code
                if (OutInBytes[1] > ModbusMaxWords)
                { // error
                    if ((OutInBytes[3] + 256 * OutInBytes[4]) != CalcCRC(OutInBytes, 3))
                        throw new Exception("Modbus: wrong CRC in reply (dev: " + devaddr + ")");

                    switch (OutInBytes[2])
                    {
                        case 2:
                            throw new Exception("Modbus: illegal data address");
                        case 3:
                            throw new Exception("Modbus: illegal data value");
                        default:
                            throw new Exception("Modbus: unknown errror");
                    }
                }

                // check function code
                if (OutInBytes[1] != 0x10)
                    throw new Exception("Modbus: invalid function code in reply");


                // wait reply message rest
                Timeout = DateTime.Now;
                // After the five-byte header, three bytes remain: the low byte of the echoed count
                // and the two CRC bytes.
                while (BytesToRead < 3)
                {
                    if (DateTime.Now - Timeout > TimeSpan.FromMilliseconds(500))
                        throw new Exception("Modbus: read timeout, only " + BytesToRead + " bytes read (dev:" + devaddr + ")");
                    System.Threading.Thread.Sleep(1);
                }

                // read reply message 
                Read(OutInBytes, 5, 3);

                // check 
                if ((OutInBytes[2] * 256 + OutInBytes[3]) != memaddr)
                    throw new Exception(" Modbus: invalid memory address in reply (dev:" + devaddr + ")");
                // The device must echo the start register and count it was sent. Otherwise the
                // write is treated as failed, even with a valid CRC.
                if ((OutInBytes[4] * 256 + OutInBytes[5]) != count)
                    throw new Exception(" Modbus: invalid count in reply (dev:" + devaddr + ")");

                // check CRC
                if ((OutInBytes[6] + 256 * OutInBytes[7]) != CalcCRC(OutInBytes, 6))
                    throw new Exception("Modbus: wrong CRC " + (OutInBytes[6] + 256 * OutInBytes[7]).ToString("X4") + " instead of " + CalcCRC(OutInBytes, 6).ToString("X4") + " in reply (dev: " + devaddr + ")");

                System.Threading.Thread.Sleep(3);
            }
        }



        /// <summary>
        /// Makes up to three attempts, 100 ms apart; the third failure propagates. The first
        /// register holds the high half, so 1.0f arrives as 0x3F80 then 0x0000. The bytes are laid
        /// out low first, the order BitConverter reads on a little-endian machine.
        /// </summary>
        public float ModbusReadFloat(byte devaddr, ushort memaddr)
        {
            ushort[] Words;
            try
            {
                Words = ModbusReadWords(devaddr, memaddr, 2);
            }
            catch
            {// try once again
                try
                {
                    System.Threading.Thread.Sleep(100);
                    Words = ModbusReadWords(devaddr, memaddr, 2);
                }
                catch
                {// try once again
                    System.Threading.Thread.Sleep(100);
                    Words = ModbusReadWords(devaddr, memaddr, 2);
                }
            }
            byte[] Bytes = new byte[4];
            Bytes[3] = (byte)(Words[0] / 256);
            Bytes[2] = (byte)(Words[0] % 256);
            Bytes[1] = (byte)(Words[1] / 256);
            Bytes[0] = (byte)(Words[1] % 256);
            return BitConverter.ToSingle(Bytes, 0);
        }

        /// <summary>
        /// The inverse of ModbusReadFloat: 1.0f is sent as 0x3F80 then 0x0000, with the same
        /// three-attempt retry.
        /// </summary>
        public void ModbusWriteFloat(byte devaddr, ushort memaddr, float Value)
        {
            byte[] Bytes = BitConverter.GetBytes(Value);
            ushort[] Words = new ushort[2];
            Words[0] = (ushort)(Bytes[2] + 256 * Bytes[3]);
            Words[1] = (ushort)(Bytes[0] + 256 * Bytes[1]);
            try
            {
                ModbusWriteWords(devaddr, memaddr, Words, 2);
            }
            catch
            { // try once again
                try
                {
                    System.Threading.Thread.Sleep(100);
                    ModbusWriteWords(devaddr, memaddr, Words, 2);
                }
                catch
                { // try once again
                    System.Threading.Thread.Sleep(100);
                    ModbusWriteWords(devaddr, memaddr, Words, 2);
                }
            }
        }

        /// <summary>
        /// Computes the Modbus CRC-16. It starts at 0xFFFF, folds in each byte, then shifts right
        /// eight times, XORing 0xA001 whenever the bit shifted out was 1. Dividing the non-negative
        /// int by 2 performs the right shift.
        /// </summary>
        private ushort CalcCRC(byte[] Bytes, int Length)
        {
            int CRC = 0x0000FFFF;
            for (int i = 0; i < Length; i++)
            {
                CRC = CRC ^ (int)Bytes[i];
                for (int j = 0; j < 8; j++)
                {
                    if (CRC % 2 == 1)
                    {
                        CRC /= 2;
                        CRC ^= 0x0000A001;
                    }
                    else
                    {
                        CRC /= 2;
                    }
                }
            }
            return (ushort)CRC;
        }

    }
}
