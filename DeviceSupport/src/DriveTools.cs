/*
 * Windows drive utilities that work either through the Win32 wrapper or through an external tool.
 * Ejecting opens the raw volume path \\.\X: and issues lock, dismount and eject control codes in
 * that order. Reading IDs takes the vendor, product and serial strings from the storage device
 * descriptor. Formatting runs format.com as FAT with redirected console streams. The methods share
 * no state, and each one opens and closes its own handle or process.
 */
using System;
using System.Runtime.InteropServices;
using RgbDriverKit;
using System.IO;
using System.Diagnostics;

namespace DeviceSupport
{
    public class DriveTools
    {
        /// <summary>
        /// Ejects a CD or floppy drive. Ignores close errors.
        /// </summary>
        public static bool EjectDrive(char DriveLetter)
        {
            // Open file handle
            IntPtr DriveHandle = Win32.CreateFile(@"\\.\" + DriveLetter + ':',
                Win32.GENERIC_READ | Win32.GENERIC_WRITE,
                Win32.FILE_SHARE_WRITE,
                IntPtr.Zero,
                Win32.OPEN_EXISTING, 0, IntPtr.Zero);
            // If the volume cannot be opened, false is returned at once with nothing to close.
            if (DriveHandle.ToInt32() == Win32.INVALID_HANDLE_VALUE)
                return false;

            // The three control codes below pass no input or output buffers, so this counter is
            // only there to satisfy the DeviceIoControl signature; it is reused for each call and
            // never read.
            uint byteCount = 0;

            // Lock volume
            if (!Win32.DeviceIoControl(DriveHandle, Win32.FSCTL_LOCK_VOLUME,
                IntPtr.Zero, 0,
                IntPtr.Zero, 0,
                ref byteCount, IntPtr.Zero))
            {
                // Each failure path closes the handle itself before returning false, and the
                // result of CloseHandle is never checked.
                Win32.CloseHandle(DriveHandle);
                return false;
            }

            // Dismount volume
            if (!Win32.DeviceIoControl(DriveHandle, Win32.FSCTL_DISMOUNT_VOLUME,
                IntPtr.Zero, 0,
                IntPtr.Zero, 0,
                ref byteCount, IntPtr.Zero))
            {
                Win32.CloseHandle(DriveHandle);
                return false;
            }

            // Eject media
            if (!Win32.DeviceIoControl(DriveHandle, Win32.IOCTL_STORAGE_EJECT_MEDIA,
                IntPtr.Zero, 0,
                IntPtr.Zero, 0,
                ref byteCount, IntPtr.Zero))
            {
                Win32.CloseHandle(DriveHandle);
                return false;
            }

            // Close handle
            Win32.CloseHandle(DriveHandle);
            // True is returned only after lock, dismount and eject have all succeeded.
            return true;
        }

        /// <summary>
        /// Get SCSI Device IDs
        /// </summary>
        public static bool GetScsiDeviceIDs(char DriveLetter,
            out string VendorID, out string ProductID, out string SerialNo)
        {
            // Every false return leaves all three outputs as empty strings.
            VendorID = "";
            ProductID = "";
            SerialNo = "";

            // Open file handle
            IntPtr DriveHandle = Win32.CreateFile(@"\\.\" + DriveLetter + ':',
                0,
                Win32.FILE_SHARE_READ | Win32.FILE_SHARE_WRITE,
                IntPtr.Zero,
                Win32.OPEN_EXISTING, 0, IntPtr.Zero);
            // The handle is opened with no read or write access, since only a device property is
            // queried; if opening fails, false is returned before any unmanaged memory is
            // allocated.
            if (DriveHandle.ToInt32() == Win32.INVALID_HANDLE_VALUE)
                return false;

            uint byteCount = 0;

            // Prepare query
            Win32.STORAGE_PROPERTY_QUERY query = new Win32.STORAGE_PROPERTY_QUERY();
            // PropertyId 0 with a standard query asks for the storage device descriptor, which
            // matches the STORAGE_DEVICE_DESCRIPTOR output buffer.
            query.PropertyId = 0;
            query.QueryType = Win32.PropertyStandardQuery;
            // DeviceIoControl takes raw pointers, so the query struct is copied into unmanaged
            // memory; the finally block frees it.
            IntPtr queryPtr = Marshal.AllocHGlobal(Marshal.SizeOf(query));
            Marshal.StructureToPtr(query, queryPtr, false);

            // Prepare output
            Win32.STORAGE_DEVICE_DESCRIPTOR desc = new Win32.STORAGE_DEVICE_DESCRIPTOR();
            IntPtr descPtr = Marshal.AllocHGlobal(Marshal.SizeOf(desc));

            try
            {
                // Get Device Descriptor
                bool bOk = Win32.DeviceIoControl(DriveHandle,
                    Win32.IOCTL_STORAGE_QUERY_PROPERTY,
                    queryPtr, (uint)Marshal.SizeOf(query),
                    descPtr, (uint)Marshal.SizeOf(desc),
                    ref byteCount, IntPtr.Zero);
                // Returning false here still runs the finally block, so both buffers are freed and
                // the handle is closed while the outputs stay empty.
                if (!bOk)
                    return false;

                // Convert unmanaged buffer into managed struct
                desc = (Win32.STORAGE_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(descPtr,
                    typeof(Win32.STORAGE_DEVICE_DESCRIPTOR));

                // Extract info
                IntPtr strPtr = new IntPtr(descPtr.ToInt64() + desc.VendorIdOffset);
                // Each ID is a null-terminated ANSI string stored at a byte offset from the start
                // of the returned descriptor; for example, a VendorIdOffset of 8 is read from
                // descPtr + 8.
                VendorID = Marshal.PtrToStringAnsi(strPtr);
                strPtr = new IntPtr(descPtr.ToInt64() + desc.ProductIdOffset);
                ProductID = Marshal.PtrToStringAnsi(strPtr);
                strPtr = new IntPtr(descPtr.ToInt64() + desc.SerialNumberOffset);
                SerialNo = Marshal.PtrToStringAnsi(strPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(descPtr);
                Marshal.FreeHGlobal(queryPtr);
                Win32.CloseHandle(DriveHandle);
            }
            return true;
        }

        /// <summary>
        /// Format the given drive at the level of FAT12/FAT16. If you specify an invalid drive
        /// letter (for example, 'a' for the floppy drive), a new drive is likely to appear in
        /// Explorer unexpectedly!
        /// </summary>
        public static void FormatDriveFat(char driveLetter, bool quickFormat, string label, out string output)
        {
            // The checks run in order: platform, then drive C in either case, then non-letters.
            // Each throws a plain Exception before any process starts; 'c' fails the second check
            // and '1' fails the third.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                throw new Exception("Formatting is only supported for Windows NT and later.");
            if ((driveLetter == 'C') || (driveLetter == 'c'))
                throw new Exception("Formatting drive C is not allowed.");
            if (!Char.IsLetter(driveLetter))
                throw new Exception("Drive letter '" + driveLetter + "' is invalid.");

            DriveInfo dinf = new DriveInfo(driveLetter.ToString());

            // keep only characters that cannot add options to the command line
            string safeLabel = label == null ? "" :
                new string(Array.FindAll(label.ToCharArray(), c => Char.IsLetterOrDigit(c) || c == '_' || c == '-'));

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "format.com";
            psi.WorkingDirectory = Environment.SystemDirectory;
            // For drive 'E' with quick format and label "My Disk!", the arguments become "E:
            // /FS:FAT /V:MyDisk /Q", because the filter dropped the space and the '!'; a null
            // label gives an empty /V: value.
            psi.Arguments = driveLetter + ": /FS:FAT /V:" + safeLabel + (quickFormat ? " /Q" : "");
            // Shell execution must be off for .NET to redirect the standard streams.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true; // suppress execution window
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardInput = true;

            Process proc = Process.Start(psi);
            StreamWriter writer = proc.StandardInput;
            writer.WriteLine(); // press enter (button bar is not redirectable)
            // ReadToEnd blocks until format closes its output. The exit code is not examined, so
            // the caller learns the result only from the returned text.
            output = proc.StandardOutput.ReadToEnd(); // wait for process to close output stream
            proc.WaitForExit();
        }
    }
}
