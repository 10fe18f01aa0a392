using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Each Reset cancels every token issued before it.
    /// </summary>
    public class ResetableCancellationTokenSource : IDisposable
    {
        // The cancellation token that will be assigned once Dispose(bool)
        // has been called or the ResetableCancellationTokenSource
        // has been used in a destructive way. This token is always
        // in a cancelled state.
        private static readonly CancellationToken kCancelledToken = new CancellationToken(canceled:true);

        // Internal cancellation source instance that will be destroyed
        // and reinstantiated upon each reset.
        CancellationTokenSource internalSource;

        // Constructs a new instance of a ResetableCanellationTokeSource class.
        public ResetableCancellationTokenSource()
        {
            internalSource = new CancellationTokenSource();
        }

        // Gets the cancellation token provided by the current internal instance
        // of a CancellationTokenSource class, or the 'kCancelledToken' field
        // if this instance has been destroyed.
        public CancellationToken Token
        {
            get
            {
                // Read the field once so the null test and the Token access use the same source
                // instance.
                CancellationTokenSource source = internalSource;

                return source == null ?
                    kCancelledToken : source.Token;
            }
        }

        // Resets this instance by cancelling, destroying and then reinstantiating
        // a new internal CancellationToken source.
        public void Reset()
        {
            // First cancel and destroy the existing internal source, if not null.
            if (internalSource != null) {
                // Cancel before Dispose so tokens already handed out observe cancellation; a
                // source disposed without cancelling would leave them never signalled.
                internalSource.Cancel();
                internalSource.Dispose();
                internalSource = null;
            }

            // Then recreate a new internal source.
            internalSource = new CancellationTokenSource();
        }

        // Implementations of interfaces that follow.

        /// <summary>
        /// Dispose of all resources held within this class, but not the class instance itself.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of all resources held within this class, but not the class instance itself.
        /// </summary>
        /// <param name="disposing">Whether we are disposing (true), or finalizing (false).</param>
        protected virtual void Dispose(bool disposing)
        {
            // Test whether disposing and then destroy resources if they exist.
            if (disposing && internalSource != null)
            {
                // Only runs when disposing is true; a finalizer call leaves the managed source
                // untouched.
                internalSource.Cancel();
                internalSource.Dispose();
                // Clearing the field makes Token return kCancelledToken from now on and makes a
                // second Dispose do nothing.
                internalSource = null;
            }
        }
    }
}
