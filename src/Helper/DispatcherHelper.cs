/*
 * Runs an action on a dispatcher's thread, directly when the caller is already on that thread. A
 * null dispatcher or null action does nothing.
 */
using System;
using System.Windows.Threading;

namespace Ellemex.Recode.Helper
{
    public static class DispatcherHelper
    {
        public static void InvokeAccessAction(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || action == null)
            {
                return;
            }

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Unlike a plain BeginInvoke, this runs the action synchronously when called on the
        /// dispatcher thread and only queues it from other threads.
        /// </summary>
        public static void BeginInvokeAccessAction(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || action == null)
            {
                return;
            }

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
