/*
 * Event data carrying the path a target was renamed to.
 */
using System;

namespace Ellemex.Recode.ViewModels
{
    public class RenameTargetArgs : EventArgs
    {
        public string RenamedTo;
    }
}
