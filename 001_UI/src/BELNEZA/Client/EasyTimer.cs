/*
 * Wraps System.Timers.Timer to run an action either repeatedly or once after a delay in
 * milliseconds. The action runs on a thread-pool thread, not on Unity's main thread, so callers
 * must move any Unity work to the main thread themselves, as RequestBuilder does through
 * MainThreadManager. Disposing the returned timer stops it.
 */
using System;
using System.Timers;

namespace BELNEZA.Client
{
    public static class EasyTimer
    {
        public static IDisposable SetInterval(Action method, int delayInMilliseconds)
        {
            System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
            timer.Elapsed += new ElapsedEventHandler((object source, ElapsedEventArgs e) => 
            {
                method();
            });
            timer.Enabled = true;
            timer.Start();

            return timer as IDisposable;
        }

        public static IDisposable SetTimeout(Action method, int delayInMilliseconds)
        {
            System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
            timer.Elapsed += new ElapsedEventHandler((object source, ElapsedEventArgs e) => 
            {
                method();
            });
            // With AutoReset false the timer raises Elapsed only once, unlike SetInterval.
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Start();
            return timer as IDisposable;
        }
    }
}
