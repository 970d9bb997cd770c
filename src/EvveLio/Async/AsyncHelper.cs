/*
 * Runs a delegate on a thread-pool thread and reports its outcome through an IAsyncResult object.
 * beginExecute queues the work and returns an AsyncResult at once. The worker stores either the
 * return value or the exception, then signals a ManualResetEvent and invokes the callback.
 * endExecute waits on that event, closes it, rethrows any stored exception and casts the stored
 * value back to T. Sleeper blocks the caller for a given time by waiting on an event that nothing
 * in the class sets.
 */
using System;
using System.Threading;

namespace EvveLio.Async
{
    static class AsyncHelper<T>
    {
        public delegate T ExecutionDelegate();

        public static AsyncResult<T> beginExecute(ExecutionDelegate executionDelegate, AsyncCallback callback)
        {
            var result = new AsyncResult<T>(callback);
            try
            {
                // On success the finally block calls setComplete() a second time, after
                // setComplete(value). The IsCompleted guard makes that second call return early,
                // so the callback fires only once.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        result.setComplete(executionDelegate());
                    }
                    catch (Exception ex)
                    {
                        result.setException(ex);
                    }
                    finally
                    {
                        result.setComplete();
                    }
                });
            }
            catch (Exception ex)
            {
                // If queuing fails, the result is completed on the caller's thread, so the
                // callback can run before beginExecute returns.
                result.setException(ex);
                result.setComplete();
            }

            return result;
        }

        public static T endExecute(AsyncResult<T> result)
        {
            // Blocks until completion, then releases the wait handle and rethrows any stored
            // exception; after a failure AsyncState would hold default(T).
            result.AsyncWaitHandle.WaitOne();
            // Once the handle is closed, a second endExecute on the same result throws when it
            // waits, so call it once per result.
            result.AsyncWaitHandle.Close();
            result.throwStoredException();
            return (T)result.AsyncState;
        }

        public static T endExecute(IAsyncResult result)
        {
            // The cast throws InvalidCastException unless the result came from beginExecute with
            // the same T.
            return AsyncHelper<T>.endExecute((AsyncResult<T>)result);
        }
    }

    class AsyncResult<T> : IAsyncResult
    {
        T _stateObject;
        Exception _exception = null;
        ManualResetEvent _waitHandle;
        bool _complete;
        AsyncCallback _callback;

        public AsyncResult(AsyncCallback callback)
        {
            this._callback = callback;

            this._waitHandle = new ManualResetEvent(false);
        }

        public object AsyncState
        {
            get
            {
                return this._stateObject;
            }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return this._waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                return false;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return this._complete;
            }
            set
            {
                this._complete = value;
            }
        }

        internal void setComplete(T result)
        {
            // The value is stored before the event is signalled, so a thread released by the wait
            // reads the final value.
            this._stateObject = result;
            this.setComplete();
        }

        internal void setComplete()
        {
            if (this.IsCompleted)
                return;

            this.IsCompleted = true;

            // The event is set before the callback runs, so a callback that calls endExecute does
            // not block.
            this._waitHandle.Set();

            if (_callback != null)
            {
                this._callback(this);
            }
        }

        internal void throwStoredException()
        {
            if (_exception != null)
                throw _exception;
        }

        internal void setException(Exception ex)
        {
            this._exception = ex;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Sleeper
    {
        /// <summary>
        /// This handle is shared by all callers and is never signalled here, so each wait simply
        /// times out.
        /// </summary>
        private static ManualResetEvent _waitHandle = new ManualResetEvent(false);

        public static void Sleep(int milliseconds)
        {
            try
            {
                // A value of -1 waits forever. Other negative values make WaitOne throw; that
                // exception is swallowed and Sleep returns at once.
                _waitHandle.WaitOne(milliseconds);
            }
            catch (Exception) { }
        }
    }
}
