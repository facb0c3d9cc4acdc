/*
 * Registers a window or service handle with Windows to receive WM_DEVICECHANGE notifications for
 * device interfaces, and decodes the broadcast structure those messages carry. The constructor
 * builds a DEV_BROADCAST_DEVICEINTERFACE filter in unmanaged memory, passes it to
 * RegisterDeviceNotification and keeps the returned handle, which Dispose later unregisters. The
 * static helpers take a received Message and check that WParam is a device event code from 0x8000
 * to 0x8006. They then read LParam as the same structure to get the interface class GUID, the
 * device path or a readable description.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScienceKit {

    // a class to enable/disable device arrival notifications for USB/serial

    public class DeviceNotification : IDisposable {
        /// <summary>
        /// Message number the recipient window receives; callers compare Message.Msg with it before
        /// using the static helpers.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool UnregisterDeviceNotification(IntPtr Handle);  // =BOOL

        /// <summary>
        /// Flags for RegisterDeviceNotification: the first two say how the recipient handle is to
        /// be read, and the ALL_INTERFACE_CLASSES bit is OR'd in to ignore the class GUID in the
        /// filter.
        /// </summary>
        private const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 1;
        private const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        /// <summary>
        /// WParam event codes; only arrival and remove-complete are public, and DebugString uses
        /// the rest to name events.
        /// </summary>
        public const Int32 DBT_DEVICEARRIVAL = 0x8000;
        private const Int32 DBT_DEVICEQUERYREMOVE = 0x8001;
        private const Int32 DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        private const Int32 DBT_DEVICEREMOVEPENDING = 0x8003;
        public const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const Int32 DBT_DEVICETYPESPECIFIC = 0x8005;
        private const Int32 DBT_DEVNODES_CHANGED = 0x0007;

        /// <summary>
        /// Values of dbcc_devicetype, the header field that tells which broadcast structure LParam
        /// points at.
        /// </summary>
        private const Int32 DBT_DEVTYP_OEM = 0;
        private const Int32 DBT_DEVTYP_DEVNODE = 1;
        private const Int32 DBT_DEVTYP_VOLUME = 2;
        private const Int32 DBT_DEVTYP_PORT = 3;
        private const Int32 DBT_DEVTYP_NET = 4;
        private const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const Int32 DBT_DEVTYP_HANDLE = 6;

        /// <summary>
        /// Registration handle returned by the constructor and released by Dispose.
        /// </summary>
        IntPtr deviceNotificationHandle;

        /// <summary>
        /// Managed mirror of the Win32 broadcast structure; sequential layout keeps the field
        /// order, and dbcc_name is marshalled as an inline 255-character string, so Marshal.SizeOf
        /// counts its storage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE {
            public Int32 dbcc_size;
            public Int32 dbcc_devicetype;
            public Int32 dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        public DeviceNotification(IntPtr Handle, Guid InterfaceClass, bool HandleIsWindow) {
            // register for notifications

            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();

            // dbcc_size must hold the marshalled size of the whole structure, and the same size is
            // used to allocate the unmanaged buffer.
            int size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
            devBroadcastDeviceInterface.dbcc_size = size;
            devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_classguid = InterfaceClass;

            // RegisterDeviceNotification takes a pointer to unmanaged memory, so the struct is
            // copied into a global buffer first.
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, false);

            // Example: a window handle with Guid.Empty gives flags 0 | 4 = 4, asking for all
            // interface classes; a service handle with a specific GUID gives 1.
            deviceNotificationHandle = RegisterDeviceNotification(Handle, devBroadcastDeviceInterfaceBuffer,
                (uint)((HandleIsWindow ? DEVICE_NOTIFY_WINDOW_HANDLE : DEVICE_NOTIFY_SERVICE_HANDLE) |
                       (InterfaceClass == Guid.Empty ? DEVICE_NOTIFY_ALL_INTERFACE_CLASSES : 0))
            );

            // The buffer is released as soon as the call returns and before the result is checked,
            // so it is freed on success and on failure.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);

            // A failed registration becomes an exception carrying the Win32 error code, which is
            // readable because the import sets SetLastError = true.
            if (deviceNotificationHandle == IntPtr.Zero) {
                throw new System.Exception("Cannot register device notification (error code " + Marshal.GetLastWin32Error() + ")");
            }
        }

        // return the device-arrival event's interface-class UID.  Give this message WM_DEVICECHANGE.
        public static Guid GetInterfaceClassGuid(Message m) {
            // The range runs from 0x8000 (arrival) to 0x8006, that is remove-complete plus two;
            // events outside it, such as DEVNODES_CHANGED, are never read from LParam.
            if ((int)m.WParam >= DBT_DEVICEARRIVAL && (int)m.WParam <= (DBT_DEVICEREMOVECOMPLETE + 2)) {
                DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)
                    Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                // LParam is first read as an interface structure, but its fields are used only
                // when the header says it is a device-interface broadcast; other device types fall
                // through.
                if (devBroadcastDeviceInterface.dbcc_devicetype == DBT_DEVTYP_DEVICEINTERFACE) {
                    return devBroadcastDeviceInterface.dbcc_classguid;
                }
            }
            // new Guid() is Guid.Empty, returned for events outside the range or for device types
            // that are not interfaces.
            return new Guid();
        }

        // return the device-arrival event's device path.  Give this message WM_DEVICECHANGE.
        public static string GetDevicePath(Message m) {
            if ((int)m.WParam >= DBT_DEVICEARRIVAL && (int)m.WParam <= (DBT_DEVICEREMOVECOMPLETE + 2)) {
                DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)
                    Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                if (devBroadcastDeviceInterface.dbcc_devicetype == DBT_DEVTYP_DEVICEINTERFACE) {
                    // dbcc_name holds the device path string that follows the header.
                    return devBroadcastDeviceInterface.dbcc_name;
                }
            }
            return null;  // can't find the event's path
        }

        /// <summary>
        /// Builds a log line from the event name in WParam, then, for events in the same range the
        /// getters use, adds the device type. For interface broadcasts it also adds the class GUID
        /// and the name, e.g. "DEVICEARRIVAL DEVTYP_DEVICEINTERFACE InterfaceClass=... Name=...".
        /// </summary>
        public static string DebugString(Message m) {
            string t;
            switch ((int)m.WParam) {
                case DBT_DEVICEARRIVAL: t = "DEVICEARRIVAL"; break;
                case DBT_DEVICEQUERYREMOVE: t = "DEVICEQUERYREMOVE"; break;
                case DBT_DEVICEQUERYREMOVEFAILED: t = "DEVICEQUERYREMOVEFAILED"; break;
                case DBT_DEVICEREMOVEPENDING: t = "DEVICEREMOVEPENDING"; break;
                case DBT_DEVICEREMOVECOMPLETE: t = "DEVICEREMOVECOMPLETE"; break;
                case DBT_DEVICETYPESPECIFIC: t = "DEVICETYPESPECIFIC"; break;
                case DBT_DEVNODES_CHANGED: t = "DEVNODES_CHANGED"; break;
                // Unnamed codes are shown as a decimal number.
                default: t = "Device-change event " + (int)m.WParam; break;
            }
            if ((int)m.WParam >= DBT_DEVICEARRIVAL && (int)m.WParam <= (DBT_DEVICEREMOVECOMPLETE + 2)) {
                DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)
                    Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                switch (devBroadcastDeviceInterface.dbcc_devicetype) {
                    case DBT_DEVTYP_OEM: t += " DEVTYP_OEM"; break;
                    case DBT_DEVTYP_DEVNODE: t += " DEVTYP_DEVNODE"; break;
                    case DBT_DEVTYP_VOLUME: t += " DEVTYP_VOLUME"; break;
                    case DBT_DEVTYP_PORT: t += " DEVTYP_PORT"; break;
                    case DBT_DEVTYP_NET: t += " DEVTYP_NET"; break;
                    case DBT_DEVTYP_DEVICEINTERFACE: t += " DEVTYP_DEVICEINTERFACE InterfaceClass=" +
                        devBroadcastDeviceInterface.dbcc_classguid + " Name=" + 
                        devBroadcastDeviceInterface.dbcc_name; break;
                    case DBT_DEVTYP_HANDLE: t += " DEVTYP_HANDLE"; break;
                    default: t += " Unknown DEVTYP " + devBroadcastDeviceInterface.dbcc_devicetype; break;
                }
            }
            return t;
        }

        public  void Dispose()
        {
            // Unregisters only when a handle is held.
            if (deviceNotificationHandle != IntPtr.Zero) { UnregisterDeviceNotification(deviceNotificationHandle); }
        }
    }
}
