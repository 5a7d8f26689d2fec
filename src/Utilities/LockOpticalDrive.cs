// Keeps the disc in an optical drive while it is being read: prevents media removal (locks the
// tray) for the drive of the given path until disposed. Paths on other drives are left alone.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ellemex.Recode.Utilities
{
    public sealed class LockOpticalDrive : IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x1;
        private const uint FILE_SHARE_WRITE = 0x2;
        private const uint OPEN_EXISTING = 3;
        private const uint IOCTL_STORAGE_MEDIA_REMOVAL = 0x002D4804;

        private SafeFileHandle _device;

        public LockOpticalDrive(string path)
        {
            if (!Utils.IsOpticalDrive(path))
                return;

            string drive = Path.GetPathRoot(path).TrimEnd('\\');
            _device = CreateFile(@"\\.\" + drive, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (_device.IsInvalid || !PreventRemoval(true))
            {
                _device.Dispose();
                _device = null;
            }
        }

        public void Dispose()
        {
            if (_device != null)
            {
                PreventRemoval(false);
                _device.Dispose();
                _device = null;
            }
        }

        private bool PreventRemoval(bool prevent)
        {
            // PREVENT_MEDIA_REMOVAL is a single BOOLEAN byte.
            byte preventMediaRemoval = (byte)(prevent ? 1 : 0);
            uint returned;
            return DeviceIoControl(_device, IOCTL_STORAGE_MEDIA_REMOVAL, ref preventMediaRemoval, 1, IntPtr.Zero, 0, out returned, IntPtr.Zero);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
                                                        uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, ref byte lpInBuffer, uint nInBufferSize,
                                                   IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);
    }
}
