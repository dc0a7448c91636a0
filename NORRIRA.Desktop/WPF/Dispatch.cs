using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Provides a simple, consistant and safe way to dispatch work for execution.
    /// </summary>
    public static class Dispatch
    {
        /// <summary>
        /// Runs the action in the Dispatcher thread.  If the thread were currently running
        /// on the dispatcher thread, it would just call the action.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="name"></param>

        public static void ExecuteOnUIThread(Action action, string name = null)
        {
            if (action == null || Application.Current == null) return;

            if (IsRunningOnUIThread) action();
            else Application.Current.Dispatcher.BeginInvoke(action);
        }

        private static bool IsRunningOnUIThread => Application.Current.Dispatcher.CheckAccess();

        #region Public asynchronous methods that just dispatch to a new thread
        /// <summary>
        /// Execute an action in another thread.
        /// Exceptions are bubbled to the unhandled exception event.
        /// </summary>
        /// <param name="action"></param>
        public static void Execute(Func<Task> action)
        {
            Task.Run(action, ShutdownTokenSource.Token);
        }

        /// <summary>
        /// Execute an action in another thread, immediately.
        /// Exceptions are bubbled to the unhandled exception event.
        /// </summary>
        /// <param name="action"></param>
        public static void Execute(Action action)
        {
            Task.Run(action, ShutdownTokenSource.Token);
        }

        /// <summary>
        /// Execute an action in another thread, immediately.
        /// Exceptions are bubbled to the unhandled exception event.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="name"></param>
        public static void Execute(Action action, string name)
        {
            ExecuteDelayed(action, TimeSpan.Zero, name);
        }

        /// <summary>
        /// Execute an action in another thread, after a delay.
        /// Exceptions are bubbled to the unhandled exception event.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay"></param>
        /// <param name="name"></param>
        public static void ExecuteDelayed(Action action, TimeSpan delay, string name = null)
        {
            ThreadPool.QueueUserWorkItem(async _ => await ExecuteDelayedActionInternal(action, delay, name));
        }

        private static async Task ExecuteDelayedActionInternal(Action action, TimeSpan delay, string name)
        {
            try
            {
                SetCurrentThreadName(name);

                if (delay.TotalSeconds > 0) await Task.Delay(delay, ShutdownTokenSource.Token);
                action?.Invoke();
            }
            catch (Exception ex)
            {
                //Note: Used mostly in testing situations when Task.Delay will bubble Task Canceled exceptions
                DispatchUnhandledExceptionEventArgs e = new DispatchUnhandledExceptionEventArgs(ex);
                UnhandledException?.Invoke(null, e);
                if (!e.Handled) throw;
            }
        }

        /// <summary>
        /// Execute an action on the UI thread in a delayed manner.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delay"></param>
        /// <param name="name"></param>
        public static void ExecuteOnUIThread(Action action, TimeSpan delay, string name = null)
        {
            ExecuteDelayed(() => ExecuteOnUIThread(action), delay, name);
        }

        /// <summary>
        /// Execute an action on an scheduled interval.
        /// </summary>
        /// <param name="intervalAction">Action to execute.</param>
        /// <param name="interval">Interval to execute at.</param>
        /// <param name="endingAction">Action to execute once the interval stops running.</param>
        /// <param name="duration">How long to keep running, when this time has passed the interval event will stop running.</param>
        /// <param name="name"></param>
        public static void ExecuteOnInterval(Action<DispatchIntervalProgressEventArgs> intervalAction, TimeSpan interval, Action endingAction = null, TimeSpan? duration = null, string name = null)
        {
            ThreadPool.QueueUserWorkItem(async _ => await ExecuteOnIntervalActionInternal(intervalAction, interval, endingAction, duration, name));
        }

        private static async Task ExecuteOnIntervalActionInternal(Action<DispatchIntervalProgressEventArgs> intervalAction, TimeSpan interval, Action endingAction, TimeSpan? duration, string name)
        {
            try
            {
                SetCurrentThreadName(name);

                DateTime startTime = DateTime.Now;
                DateTime intervalTime = startTime;
                int intervalCount = 0;
                while (!ShutdownTokenSource.TokenSource.IsCancellationRequested)
                {
                    if ((DateTime.Now - intervalTime) >= interval)
                    {
                        intervalCount++;
                        intervalTime = DateTime.Now;
                        DispatchIntervalProgressEventArgs e = new DispatchIntervalProgressEventArgs(intervalCount);
                        try
                        {
                            intervalAction?.Invoke(e);
                        }
                        catch (Exception ex)
                        {
                            DispatchUnhandledExceptionEventArgs unhandledEventArgs = new DispatchUnhandledExceptionEventArgs(ex);
                            UnhandledException?.Invoke(null, unhandledEventArgs);
                            if (!unhandledEventArgs.Handled) throw;
                        }
                        if (e.Cancel) break;

                    }
                    if (duration.HasValue && ((DateTime.Now - startTime) >= duration.Value)) break; //If we're at our duration, break
                    await Task.Delay(100, ShutdownTokenSource.Token);
                }
                endingAction?.Invoke();
            }
            catch (Exception ex)
            {
                DispatchUnhandledExceptionEventArgs e = new DispatchUnhandledExceptionEventArgs(ex);
                UnhandledException?.Invoke(null, e);
                if (!e.Handled) throw;
            }
        }

        #region Dispatch Unhandled Exceptions
        public class DispatchUnhandledExceptionEventArgs : EventArgs
        {
            public Exception Exception { get; set; }
            public bool Handled { get; set; }
            public DispatchUnhandledExceptionEventArgs(Exception ex)
            {
                Exception = ex;
            }
        }

        /// <summary>
        /// Event fires when a method dispatched on the dispatcher throws an exception.
        /// </summary>
        public static event EventHandler<DispatchUnhandledExceptionEventArgs> UnhandledException;
        #endregion

        #region Dispatch Interval Progress Events
        /// <summary>
        /// Contains the last interval count and the ability to set the cancel property.
        /// </summary>
        public class DispatchIntervalProgressEventArgs : EventArgs
        {
            public int IntervalCount { get; set; }
            public bool Cancel { get; set; }
            public DispatchIntervalProgressEventArgs(int intervalCount)
            {
                IntervalCount = intervalCount;
            }
        }
        #endregion

        #region Dispatch Shutdown

        /// <summary>
        /// Cancels all running tasks, attempts to nicely shut them
        /// down.
        /// </summary>
        public static void Shutdown()
        {
            ShutdownTokenSource.TokenSource.Cancel();
        }
        #endregion
        #endregion

        private static void SetCurrentThreadName(string name)
        {
            if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty(Thread.CurrentThread.Name)) Thread.CurrentThread.Name = name;
        }
    }
}
