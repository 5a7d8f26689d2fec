/*
 * Internal contract with one method shaped like an EventHandler (sender, EventArgs).
 */
using System;

namespace Ellemex.Recode.ViewModels
{
    internal interface IDefaultButtonFocus
    {
        void FireMoveFocusToDefaultButtonEvent(object sender, EventArgs e);
    }
}
