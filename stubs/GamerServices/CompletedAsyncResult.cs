// Helper for the stand-ins of XNA's GamerServices and Net Begin/End calls (Xbox LIVE services):
// the IAsyncResult of an operation that finished when it began, carrying its outcome.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An asynchronous operation that completed synchronously. Begin methods build one, call the
    /// caller's callback with it and return it; the matching End method reads the outcome back.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        #region Fields

        private readonly object asyncState;
        private readonly object result;
        private ManualResetEvent waitHandle;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the state object the caller passed to the Begin method.
        /// </summary>
        public object AsyncState { get { return asyncState; } }

        /// <summary>
        /// Gets a wait handle that is already signalled.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandle == null)
                    waitHandle = new ManualResetEvent(true);
                return waitHandle;
            }
        }

        /// <summary>
        /// Always true: the operation finished inside the Begin call.
        /// </summary>
        public bool CompletedSynchronously { get { return true; } }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Gets the outcome of the operation, for the End method.
        /// </summary>
        public object Result { get { return result; } }

        #endregion

        #region Methods

        private CompletedAsyncResult(object result, object asyncState)
        {
            this.result = result;
            this.asyncState = asyncState;
        }

        /// <summary>
        /// Creates the result of a finished operation and hands it to the callback, if any.
        /// </summary>
        public static IAsyncResult Complete(object result, AsyncCallback callback, object asyncState)
        {
            CompletedAsyncResult asyncResult = new CompletedAsyncResult(result, asyncState);
            if (callback != null)
                callback(asyncResult);
            return asyncResult;
        }

        /// <summary>
        /// Gets the outcome carried by a result that one of the Begin methods returned.
        /// </summary>
        public static object GetResult(IAsyncResult asyncResult)
        {
            CompletedAsyncResult completed = asyncResult as CompletedAsyncResult;
            if (completed == null)
                throw new ArgumentException("The IAsyncResult did not come from a matching Begin call.", "asyncResult");
            return completed.result;
        }

        #endregion
    }
}
