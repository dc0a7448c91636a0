// Stand-in for the IceLink media engine (FM.IceLink), which no registry serves: its futures and
// promises. A callback added after the promise settled runs at once; a callback that throws rejects
// the future it returned.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FM.IceLink
{
    public class Future<T>
    {
        private readonly object _lock = new object();
        private List<Action> _callbacks = new List<Action>();
        private T _result;
        private Exception _exception;
        private bool _rejected;

        protected Future()
        {
        }

        /// <summary>
        /// Settles once; a later call returns false and changes nothing.
        /// </summary>
        protected bool Settle(T result, Exception exception, bool rejected)
        {
            List<Action> callbacks;
            lock (_lock)
            {
                if (_callbacks == null) return false;
                _result = result;
                _exception = exception;
                _rejected = rejected;
                callbacks = _callbacks;
                _callbacks = null;
            }
            foreach (var callback in callbacks) callback();
            return true;
        }

        public Future<T> Then(Action<T> resolve) =>
            Continue<T>((next, result) => { resolve(result); next.Resolve(result); }, (next, ex) => next.Reject(ex));

        public Future<R> Then<R>(Func<T, Future<R>> resolve) =>
            Continue<R>((next, result) =>
            {
                var future = resolve(result);
                future.Then(value => { next.Resolve(value); });
                future.Fail(ex => { next.Reject(ex); });
            }, (next, ex) => next.Reject(ex));

        /// <summary>
        /// The returned future stays rejected: with the exception the callback throws, else with the
        /// same one.
        /// </summary>
        public Future<T> Fail(Action<Exception> reject) =>
            Continue<T>((next, result) => next.Resolve(result), (next, ex) => { reject(ex); next.Reject(ex); });

        private Future<R> Continue<R>(Action<Promise<R>, T> resolved, Action<Promise<R>, Exception> rejected)
        {
            var next = new Promise<R>();
            Action callback = () =>
            {
                try
                {
                    if (_rejected) rejected(next, _exception);
                    else resolved(next, _result);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                }
            };

            lock (_lock)
            {
                if (_callbacks != null)
                {
                    _callbacks.Add(callback);
                    return next;
                }
            }
            callback();
            return next;
        }
    }

    public abstract class PromiseBase<T> : Future<T>
    {
        public static Future<R> ResolveNow<R>(R result)
        {
            var promise = new Promise<R>();
            promise.Resolve(result);
            return promise;
        }

        /// <summary>
        /// Returns the callback's future, or a rejected one if the callback throws.
        /// </summary>
        public static Future<R> WrapPromise<R>(Func<Future<R>> callback)
        {
            try
            {
                return callback();
            }
            catch (Exception ex)
            {
                var promise = new Promise<R>();
                promise.Reject(ex);
                return promise;
            }
        }
    }

    public class Promise<T> : PromiseBase<T>
    {
        public bool Resolve(T result) => Settle(result, null, false);

        public bool Reject(Exception exception) => Settle(default(T), exception, true);
    }

    public static class TaskPromiseExtensions
    {
        /// <summary>
        /// Settles when the task ends; the continuation runs on the thread pool, not on the caller's
        /// dispatcher.
        /// </summary>
        public static Future<T> AsPromise<T>(this Task<T> task)
        {
            var promise = new Promise<T>();
            task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion) promise.Resolve(t.Result);
                else promise.Reject(t.Exception?.InnerException ?? new TaskCanceledException(t));
            }, TaskScheduler.Default);
            return promise;
        }
    }
}
