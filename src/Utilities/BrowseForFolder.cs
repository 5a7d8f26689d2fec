// Folder picker for systems without the Vista file dialog: the shell's SHBrowseForFolder dialog,
// opened on the current folder.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellemex.Recode.Utilities
{
    public class BrowseForFolder
    {
        private const uint BIF_RETURNONLYFSDIRS = 0x0001;
        private const uint BIF_NEWDIALOGSTYLE = 0x0040;
        private const int BFFM_INITIALIZED = 1;
        private const int BFFM_SETSELECTIONW = 0x0400 + 103;

        private delegate int BrowseCallbackProc(IntPtr hwnd, int uMsg, IntPtr lParam, IntPtr lpData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        private string _initialPath;

        /// <summary>Shows the dialog; returns the chosen folder, or an empty string when cancelled.</summary>
        public string SelectFolder(string caption, string initialPath, IntPtr owner)
        {
            _initialPath = initialPath;
            BrowseCallbackProc callback = OnBrowseEvent;
            IntPtr displayName = Marshal.AllocCoTaskMem(260 * 2);
            try
            {
                var info = new BROWSEINFO
                {
                    hwndOwner = owner,
                    pszDisplayName = displayName,
                    lpszTitle = caption,
                    ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE,
                    lpfn = callback
                };

                IntPtr pidl = SHBrowseForFolder(ref info);
                if (pidl == IntPtr.Zero)
                    return string.Empty;

                try
                {
                    var path = new StringBuilder(260);
                    return SHGetPathFromIDList(pidl, path) ? path.ToString() : string.Empty;
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pidl);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(displayName);
                GC.KeepAlive(callback);
            }
        }

        private int OnBrowseEvent(IntPtr hwnd, int uMsg, IntPtr lParam, IntPtr lpData)
        {
            if (uMsg == BFFM_INITIALIZED && !string.IsNullOrEmpty(_initialPath) && Directory.Exists(_initialPath))
                SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), _initialPath);
            return 0;
        }
    }
}
