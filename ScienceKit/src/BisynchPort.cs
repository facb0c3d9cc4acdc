using System;
using System.IO.Ports; 
using RgbDriverKit;

namespace ScienceKit
{
    /// <summary>
    /// A class to access a device via a 7bit, even parity communication
    /// </summary>
    public class BisynchPort : SerialPort
    {
        // Special characters
        private const char STX = (char)0x02;
        private const char ETX = (char)0x03;
        private const char EOT = (char)0x04;
        private const char ENQ = (char)0x05;
        private const char ACK = (char)0x06;
        private const char NAK = (char)0x0F;
        /// <summary>
        /// Serialises whole request/reply exchanges so replies from different callers do not
        /// interleave on the bus.
        /// </summary>
        private object theLock = new object();

        public BisynchPort()
        {
            BaudRate = 9600;
            DataBits = 7;
            Parity = Parity.Even;
            StopBits = StopBits.One;
            // Every ReadByte waits at most this long; a silent device ends in a timeout exception.
            ReadTimeout = 500; // 500ms should be enough
            WriteTimeout = 500; 
        }

        /// <summary>
        /// Sends a read command to the laser and reads the reply on the serial port.
        /// Also reply is checked for consistent command echo and checksum.
        /// Read-methods: Phase1 - Phase2 - Phase3 (without STX/ETX) 
        /// </summary>
        /// <exception cref="Exception">If any error messages are reported by the device.</exception >
        /// <param name="DeviceAddr">Address of this device in the Multistat.</param>
        /// <param name="command">bisynchronous command</param>
        public string BisynchReadString(int DeviceAddr, string command)
        {
            lock (theLock)
            {
                char RxByte;
             
                // here "DeviceAddr" specifies address of downstream device
                // to which the packet is actually intended to go. 

                // Device address is sent twice
                string DAT = DeviceAddr.ToString("00"); 
                // Frame: EOT, each address digit doubled, the command, then ENQ. Example: address
                // 7 with command "PV" sends EOT "0077PV" ENQ.
                var writeBuffer = EOT + "" + DAT[0] + DAT[0] + DAT[1] + DAT[1] + command + ENQ;

                // Phase1: clear all other devices from the bus and send message
                DiscardInBuffer();
                Write(writeBuffer);

                // Read STX
                try { RxByte = (char)ReadByte(); }
                catch { throw new DeviceNotFoundException("Bisynch: no reply"); } 
                if (RxByte != STX)
                {
                    throw new Exception("Bisynch: reply does not start with STX");
                }

                // Phase2: read the answer
                // Read command echo and check it
                string rxCommand = "" + (char)ReadByte() + (char)ReadByte() ;
                if (string.Compare(rxCommand, command, true) != 0)
                {
                    throw new Exception("Bisynch: wrong command echo"); 
                }

                char rxChar;
                RxByte = (char)ReadByte();
                // EOT instead of data means the device rejected the command.
                if (RxByte == EOT)
                {
                    // An unknown or invalid command was sent.
                    // THIS ALSO HAPPENS IF A FUNCTION WAS CALLED, 
                    // FOR ONE OR MORE OF THE DIDSs, WHICH WERE NOT INCLUDED IN THE 
                    // TRANSACTION DEFINITION SENT TO THE CELL.
                    throw new Exception("Bisynch: unknown command"); 
                }

                // Read data while not ETX
                string rxData = "" + RxByte;
                while (true)
                {
                    rxChar = (char)ReadByte();
                    if (rxChar == ETX)
                        break;
                    rxData = rxData + rxChar; 
                }

                // Check block check, Phase3
                rxChar = (char)ReadByte(); 
                // The block check covers echo, data and ETX but not STX.
                if (BlockCheckCharacter(rxCommand + rxData + ETX) != rxChar)
                {
                    throw new Exception("Bisynch: wrong checksum");
                }
                // Acknowledging the reply completes the exchange for the device.
                Write("" + ACK);
                return rxData;
            }
        }

        /// <summary>
        /// Sends the command to the device by serial ascii formatted string.
        /// Computes a checksum and checks answer.
        /// Write-mode: Probe - Verify - Data - Verify - Result.
        /// </summary>
        /// <exception cref="Exception">If any error messages are reported by the device</exception >
        /// <param name="DeviceAddr">Address of this device in the Multistat.</param>
        /// <param name="command">the command.</param>
        /// <param name="value">Data written to the didd.</param>
        public void BisynchWrite(int DeviceAddr, string command, string value)
        {
            lock (theLock)
            {
                // Construct the command string including checksum.
                string txString = command + value + ETX;
                string DAT = DeviceAddr.ToString("00"); 
                // The write frame puts STX after the address and the check character after ETX.
                string completeString = EOT + "" + DAT[0] + DAT[0] + DAT[1] + DAT[1] + STX
                    + txString + BlockCheckCharacter(txString);

                // Probe: clear all other devices from bus and send message
                DiscardInBuffer();
                Write(completeString);

                // Did the device accept our command?
                char RxByte = (char)ReadByte();
                if (RxByte == NAK)
                {   // Negative acknowledge, the device did not accept is command
                    throw new Exception("Bisynch: negative acknowledge"); 
                }
                if (RxByte != ACK)
                {   // Bad characters back
                    throw new DeviceNotFoundException("Bisynch: no reply"); 
                }
            }
        }

        public int BisynchReadInteger(int DeviceAddr, string command)
        {
            string reply = BisynchReadString(DeviceAddr, command);
            if (reply == "")
                throw new Exception("Bisynch: empty reply");
            // A leading '>' marks a hexadecimal value. Example: ">1F" gives 31.
            if (reply[0] == '>') 
                return Convert.ToInt32(reply.Substring(1),16); 
            else 
                return int.Parse(reply) ;
        }

        public float BisynchReadFloat(int DeviceAddr, string command)
        {
            string reply = BisynchReadString(DeviceAddr, command);
            if (reply == "")
                throw new Exception("Bisynch: empty reply");
            return float.Parse(reply, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        public void BisynchWrite(int DeviceAddr, string command, int value)
        {
            BisynchWrite(DeviceAddr, command, value.ToString()); 
        }

        public void BisynchWrite(int DeviceAddr, string command, float value)
        {
            // Written with one decimal place, so finer precision is rounded off.
            BisynchWrite(DeviceAddr, command, value.ToString("0.0", System.Globalization.NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Compue the check character for sending messages bisynchronously.
        /// </summary>
        /// <param name="data">part of the command sent.</param>
        /// <returns>checkCharacter</returns>
        private char BlockCheckCharacter(string data)
        {
            // XOR of all character codes. Example: "AB" gives 0x41 ^ 0x42 = 0x03.
            int BCC = 0;
            for (int i = 0; i < data.Length; i++)
            {
                BCC = BCC ^ ((byte)data[i]);
            }
            return ((char)BCC);
        }
    }
}
