using System;
using System.IO;

namespace Ellemex.Recode.Tests
{
    /// <summary>
    /// A fresh temp folder for each test, deleted after it.
    /// </summary>
    public abstract class TempFolderTestBase : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected TempFolderTestBase()
        {
            Directory.CreateDirectory(Folder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
