using System;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Handles updater semaphore in using block and prevents multiple dispose call
    /// </summary>
    internal class NestedUpdater : IDisposable
    {
        /// <summary>
        /// Reference to to owner of semaphore
        /// </summary>
        protected INestedUpdate UpdatableObject;

        /// <summary>
        /// Checks if Dispose was called already
        /// </summary>
        protected bool IsDisposed;

        /// <summary>
        /// Constructor initializes member and increment semaphore
        /// </summary>
        /// <param name="obj"></param>
        public NestedUpdater(INestedUpdate obj)
        {
            this.UpdatableObject = obj;
            this.UpdatableObject.UpdateReferenceCounter++;
        }

        /// <summary>
        /// Prevents multiple dispose call from diposable constructs with integrated dispose call
        /// eg using
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;
                this.UpdatableObject.UpdateReferenceCounter--;
            }
        }
    }
}
