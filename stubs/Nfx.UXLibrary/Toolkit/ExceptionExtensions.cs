// Stand-in for the maker's general toolkit (exception classification); not the real library.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Tells which kind of failure an exception reports.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>True for a failed COM call or a COM object that is no longer usable.</summary>
        public static bool IsComException(this Exception exception)
        {
            return exception is COMException || exception is InvalidComObjectException;
        }

        /// <summary>True for a failed file or device access.</summary>
        public static bool IsIORelatedException(this Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException;
        }
    }
}
