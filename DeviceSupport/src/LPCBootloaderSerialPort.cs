/*
 * Serial transport for an LPC ISP bootloader, built on LPCBootloader. Open runs the text handshake
 * ("?", "Synchronized", then the crystal frequency). After that, WriteStringBootloader sends
 * commands and checks the numeric reply, and SendDataBootloader sends raw blocks followed by a
 * checksum line, with up to three tries. Every call uses the one SerialPort created by OpenPort,
 * so Open must succeed before any other call, and Close releases the port.
 */
using System;
using System.IO.Ports;

namespace DeviceSupport
{
    class LPCBootloaderSerialPort : LPCBootloader
    {
        /// <summary>
        /// A new SerialPort is created on each OpenPort; this field is null until the first Open.
        /// </summary>
        System.IO.Ports.SerialPort port;

        public LPCBootloaderSerialPort(string PortName)
        {
            // Only the name is stored here; Open touches the port and also uses the base-class
            // BaudRate and CrystalFrequency.
            this.portName = PortName;
        }

        public override void Open()
        {
            OpenPort(portName, BaudRate);
            try
            {
                // The device answers "?" with "Synchronized". The host repeats that word and gets
                // its own line echoed, then "OK", and the crystal frequency follows the same
                // echo-then-OK pattern. Any mismatch, or a read timeout, throws.
                port.WriteLine("?");
                string msg = port.ReadLine();
                if (msg != "Synchronized")
                    throw new Exception("Wrong reply to '?': '" + msg + "'");
                port.WriteLine("Synchronized");
                msg = port.ReadLine();
                if (msg != "Synchronized")
                    throw new Exception("Wrong echo to 'Synchronized': '" + msg + "'");
                msg = port.ReadLine();
                if (msg != "OK")
                    throw new Exception("Wrong reply to 'Synchronized': '" + msg + "'");

                port.WriteLine(CrystalFrequency.ToString());
                msg = port.ReadLine();
                // The echo must match the decimal ToString text of CrystalFrequency character for
                // character.
                if (msg != CrystalFrequency.ToString())
                    throw new Exception("Wrong echo to crystal frequency: '" + msg + "'");
                msg = port.ReadLine();
                if (msg != "OK")
                    throw new Exception("Wrong reply to crystal frequency: '" + msg + "'");
            }
            catch
            {
                // Any handshake failure closes the port before rethrowing, so a failed Open does
                // not keep the port; errors from OpenPort itself occur outside this try.
                ClosePort();
                throw;
            }
        }

        public override void WriteStringBootloader(string Command)
        {
            try
            {
                port.WriteLine(Command);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " while sending command '" + Command + "'");
            }

            string response;
            try
            {
                response = port.ReadLine();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " while reading reply to command '" + Command + "'");
            }
            // When the first reply equals the command, it is treated as an echo and the next line
            // holds the result code; that second read has no wrapping catch, so a timeout there
            // surfaces unwrapped.
            if (response == Command)
            {
                // echo the command, read the actual response
                response = port.ReadLine();
            }
            // "0" is the only success code; any other reply, such as "19", is thrown together with
            // the command text.
            if (response == "0")
                return;
            throw new Exception("ISP bootloader error '" + response + "' when sending command '" + Command + "'");
        }

        /// <summary>
        /// Nothing is read back, so any reply the device does send stays buffered and is returned
        /// by the next ReadLine.
        /// </summary>
        public override void WriteStringBootloaderWithoutReply(string Command)
        {
            try
            {
                port.WriteLine(Command);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " while sending command '" + Command + "'");
            }
        }

        public override void SendDataBootloader(byte[] outbytes, int checksum)
        {
            // Each pass resends the whole block and then its checksum as a decimal text line. "OK"
            // ends the loop, "RESEND" starts the next pass, and any other reply throws at once;
            // three RESEND replies in a row end in InvalidOperationException.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    port.Write(outbytes, 0, outbytes.Length);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + " while sending data");
                }

                try
                {
                    port.WriteLine(checksum.ToString());
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + " while sending data checksum");
                }
                string response;
                try
                {
                    response = port.ReadLine();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + " while reading reply to data checksum");
                }
                if (response == "OK")
                    return;
                if (response != "RESEND")
                    throw new Exception("Unexpected reply from device '" + response + "' to data checksum");
            }
            throw new InvalidOperationException("Data checksum failed three times");
        }

        public override void Close()
        {
            ClosePort();
        }

        #region Serial Port Support
        private void OpenPort(string portname, int baudRate)
        {
            port = new SerialPort();

            port.PortName = portname;
            port.BaudRate = baudRate;
            port.Parity = Parity.None;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            // With 500 ms timeouts, every ReadLine above throws if the device stays silent;
            // WriteLine and ReadLine both use CR LF line ends.
            port.ReadTimeout = 500;
            port.WriteTimeout = 500;
            port.Handshake = Handshake.XOnXOff;
            port.NewLine = "\r\n";
            port.Open();
            // The underlying stream's finalizer stays suppressed while the port is open; ClosePort
            // re-registers it before closing, so the two calls must stay paired.
            GC.SuppressFinalize(port.BaseStream);
        }

        private void ClosePort()
        {
            GC.ReRegisterForFinalize(port.BaseStream);
            port.Close();
        }
        #endregion
    }
}
