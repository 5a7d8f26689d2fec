// Program-wide paths (options file, log folder, other installed apps of the maker found through the
// Windows "App Paths" registration) and drive/shell queries (drive type, shell icon, file type name).
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Ellemex.License;
using Microsoft.Win32;

namespace Ellemex.Recode.Utilities
{
    public static class Utils
    {
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
        private const string KwikMediaExe = "KwikMedia.exe";
        private const string MiniHubExe = "MiniHub.exe";

        /// <summary>The program's folder under the user's roaming application data.</summary>
        private static string UserDataFolder
        {
            get
            {
                string appData = Environment.GetEnvironmentVariable("AppData");
                if (string.IsNullOrEmpty(appData))
                    appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "Ellemex", "Ellemex 2017", "Ellemex Recode");
            }
        }

        /// <summary>The user's options file (root element RecodeOptions).</summary>
        public static string UserSettingsPath
        {
            get { return Path.Combine(UserDataFolder, "RecodeOptions.xml"); }
        }

        /// <summary>The folder for session logs; created when missing.</summary>
        public static string GetUserLogFolderPath()
        {
            string folder = Path.Combine(UserDataFolder, "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The executable of another of the maker's applications, or null when it is not installed.
        /// The executable is named after the id without its "EllemexAppID" prefix.
        /// </summary>
        public static string GetEllemexApplicationPath(EllemexApplicationId applicationId)
        {
            const string prefix = "EllemexAppID";
            string name = applicationId.ToString();
            if (name.StartsWith(prefix, StringComparison.Ordinal))
                name = name.Substring(prefix.Length);
            return GetRegisteredAppPath(name + ".exe");
        }

        public static string GetEllemexKwikMediaFullPath()
        {
            return GetRegisteredAppPath(KwikMediaExe);
        }

        public static string GetEllemexMiniHubFullPath()
        {
            return GetRegisteredAppPath(MiniHubExe);
        }

        public static bool IsEllemexMiniHubInstalled()
        {
            return !string.IsNullOrEmpty(GetEllemexMiniHubFullPath());
        }

        /// <summary>The drive of a path on a local hard disk, or null for any other kind of location.</summary>
        public static DriveInfo IsHddPath(string path)
        {
            DriveInfo drive = GetDrive(path);
            return drive != null && drive.DriveType == DriveType.Fixed ? drive : null;
        }

        public static bool IsOpticalDrive(string path)
        {
            DriveInfo drive = GetDrive(path);
            return drive != null && drive.DriveType == DriveType.CDRom;
        }

        /// <summary>The shell's large icon for a file, folder or drive, or null.</summary>
        public static Icon GetIcon(string path)
        {
            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON) == IntPtr.Zero
                || info.hIcon == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                return (Icon)Icon.FromHandle(info.hIcon).Clone();
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        /// <summary>The shell's type name for a file name (e.g. "MP4 Video"); the file need not exist.</summary>
        public static string GetShellFileTypeName(string fileName)
        {
            var info = new SHFILEINFO();
            if (SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                              SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES) == IntPtr.Zero)
            {
                return string.Empty;
            }
            return info.szTypeName;
        }

        private static DriveInfo GetDrive(string path)
        {
            try
            {
                string root = string.IsNullOrEmpty(path) ? null : Path.GetPathRoot(path);
                return string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal) ? null : new DriveInfo(root);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>Looks up an executable's "App Paths" registration (per user, then per machine; both registry views).</summary>
        private static string GetRegisteredAppPath(string exeName)
        {
            foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    try
                    {
                        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                        using (RegistryKey key = baseKey.OpenSubKey(AppPathsKey + exeName))
                        {
                            string value = key == null ? null : key.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(value))
                            {
                                value = Environment.ExpandEnvironmentVariables(value.Trim().Trim('"'));
                                if (File.Exists(value))
                                    return value;
                            }
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                    {
                    }
                }
            }
            return null;
        }

        #region shell32

        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_TYPENAME = 0x000000400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        #endregion
    }
}
