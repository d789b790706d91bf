using System;
using System.Threading;

namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Runs queued tasks one at a time, in the order they were queued, on a single background
    /// thread that starts when the object is built.
    /// </summary>
    class NxAnalyticsExecutorThread
    {
        Thread _thread;
        NxAnalyticsConcurrentQueue<INxAnalyticsTask> _queue;

        public NxAnalyticsExecutorThread()
        {
            _queue = new NxAnalyticsConcurrentQueue<INxAnalyticsTask>();
            _thread = new Thread(Execute);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void QueueTask(INxAnalyticsTask task)
        {
            _queue.Enqueue(task);
        }


        private void Execute()
        {

            // The loop never exits, so the thread lives for the whole process. A task that throws
            // is logged, and the tasks queued after it still run.
            while (true)
            {
                while (_queue.Count > 0)
                {
                    INxAnalyticsTask taks = _queue.Dequeue();
                    try
                    {
                        taks.Run();
                    }
                    catch (Exception e)
                    {
                        NxLogger.Instance.LogError("Failed running task " + taks.GetType().Name + " error message: " + e.Message);
                    }
                }
                // Polls every 100 ms instead of waiting on a signal, so a new task can wait up to
                // that long before it runs.
                Thread.Sleep(100);
            }
        }
    }
}
