// Stand-in for the maker's out-of-process runner (Ellemex.Framework.Oops); not the real library.
// The real one runs a function in a helper process; this stand-in runs it in the calling process.
using System;

namespace Ellemex.Framework.Oops
{
    public sealed class OutOfProcess
    {
        public static OutOfProcess Default { get; } = new OutOfProcess();

        public T Invoke<T>(Func<T> function)
        {
            return function();
        }
    }
}
