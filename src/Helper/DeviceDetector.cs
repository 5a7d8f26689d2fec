/*
 * Turns device-change window messages into drive-letter events. HandleMessage keeps only arrival
 * and removal messages for volumes, reads the drive mask from the message, and raises
 * DeviceArrived or DeviceRemoved once per set bit with a path such as "E:\". The events are static
 * and raised with a null sender, and a static event keeps its subscribers reachable until they
 * unsubscribe.
 */
using System;
using System.Runtime.InteropServices;


namespace Ellemex.Recode.Helper
{
    public class DeviceDetectorEventArgs : EventArgs
    {
        public DeviceDetectorEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public static class DeviceDetector
    {
        /// <summary>
        /// Starting with an empty delegate keeps the events non-null, so HandleMessage can invoke
        /// the chosen one without a check.
        /// </summary>
        public static event DeviceDetectorEventHandler DeviceArrived = delegate { };
        public static event DeviceDetectorEventHandler DeviceRemoved = delegate { };

        private const uint DBT_DEVICEARRIVAL = 0x8000;
        private const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const uint DBT_DEVTYP_VOLUME = 2;

        /// <summary>
        /// Takes the raw message id and parameters of a window message; lParam is dereferenced only
        /// after the id and wParam checks pass.
        /// </summary>
        public static void HandleMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            // Check if we are dealing with storage device related messages
            if (msg != 0x0219)
            {
                return;
            }

            // Check if we are dealing with storage device related messages
            if (wParam != (IntPtr) DBT_DEVICEARRIVAL && wParam != (IntPtr) DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }

            // Validate whether we are dealing with a Volume message
            DEV_BROADCAST_HDR dcHdr =
                (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));

            // Test on volume - if not return immediately
            if (dcHdr.dbch_DeviceType != DBT_DEVTYP_VOLUME)
            {
                // No need to process if not a volume
                return;
            }

            // The header shares its leading fields with the volume structure, so reading just the
            // header first reveals the type before the larger layout is read from the same
            // pointer.
            DEV_BROADCAST_VOLUME dcVolume =
                (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));

            // Make the event volume
            DeviceDetectorEventHandler handler = (wParam == (IntPtr)DBT_DEVICEARRIVAL) ? DeviceArrived : DeviceRemoved;

            // Iterate over each bit of the volume mask
            for (int i = 0; i < 32; i++)
            {
                // Bit 0 stands for drive A, bit 1 for B, and so on; a mask of 0x14 has bits 2 and
                // 4 set and raises the event for "C:\" and "E:\". Each pass shifts the local copy
                // so that the next bit moves into position 0.
                if ((dcVolume.dbcv_unitmask & 0x00000001) != 0)
                {
                    // Call associated event handler
                    handler(null, new DeviceDetectorEventArgs(string.Format("{0}:\\", (char)('A' + i))));
                }

                // Shift one to determine in the next loop whether the bit is on
                dcVolume.dbcv_unitmask = dcVolume.dbcv_unitmask >> 1;
            }
        }

        /// <summary>
        /// These layouts are read straight from native memory, so field order and types must match
        /// the native structures; reordering them would misread the device type or the mask.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_Size;
            public uint dbch_DeviceType;
            public uint dbch_Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public uint dbcv_size;
            public uint dbcv_devicetype;
            public uint dbcv_reserved;
            public uint dbcv_unitmask;
            public ushort dbcv_flags;
        }
    }
}
