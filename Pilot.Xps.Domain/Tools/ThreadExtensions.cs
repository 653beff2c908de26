/*
 * Runs a delegate on a new background STA thread, as WPF objects require, and blocks the caller
 * until it ends or 300000 ms (five minutes) pass. An exception thrown inside is caught on that
 * thread and rethrown on the caller's thread. If the wait times out, RunInStaThreadWithResult
 * returns whatever result holds, which is default(T) unless the function has already finished.
 */
using System;
using System.Threading;

namespace Pilot.Xps.Domain.Tools
{
    class ThreadExtensions
    {
        public static T RunInStaThreadWithResult<T>(Func<T> function)
        {
            var result = default(T);
            Exception exception = null;
            var thread = new Thread(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });

            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join(300000);

            if (exception != null)
                throw exception;

            return result;
        }
        public static void RunInStaThread(Action action)
        {
            Exception exception = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });

            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join(300000);

            if (exception != null)
                throw exception;
        }
    }
}
