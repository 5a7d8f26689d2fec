// Stand-in for the maker's MiniHub companion-program link (media picker); not the real library.
// The companion program is not installed here: opening it fails with FileNotFoundException and no event is raised.
using System;
using System.Collections.Generic;
using System.IO;

namespace MiniHub
{
    [Flags]
    public enum MediaCategories
    {
        Picture = 1,
        Audio = 2,
        Video = 4
    }

    public class FilesAddedEventArgs : EventArgs
    {
        public FilesAddedEventArgs(IList<string> fileNames)
        {
            FileNames = fileNames;
        }

        public IList<string> FileNames { get; private set; }
    }

    public class KeysAddedEventArgs : EventArgs
    {
        public KeysAddedEventArgs(IList<long> keys)
        {
            Keys = keys;
        }

        public IList<long> Keys { get; private set; }
    }

    public class MiniHubStub
    {
        public string Folder { get; set; }
        public IntPtr Owner { get; set; }
        public MediaCategories Categories { get; set; }
        public MediaCategories Selected { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationToken { get; set; }

        public event EventHandler Closed;
        public event EventHandler FilesAdded;
        public event EventHandler KeysAdded;

        public void OpenMiniHub()
        {
            throw new FileNotFoundException("The MiniHub companion program is not installed.", Folder);
        }
    }
}
