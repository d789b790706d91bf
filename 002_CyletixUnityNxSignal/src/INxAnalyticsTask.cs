namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Base of every unit of work run by an NxAnalyticsExecutorThread. It carries the task's data
    /// and reports the outcome through OnSuccess or OnFail, which both start as no-ops so a task
    /// whose caller did not subscribe can still report.
    /// </summary>
    abstract class INxAnalyticsTask
    {
        public delegate void callback(System.Object data);

        public callback OnSuccess = delegate { };
        public callback OnFail = delegate { };

        protected object _data;

        protected INxAnalyticsTask(object data)
        {
            _data = data;
        }

        /// <summary>
        /// Does the work on the executor's thread and calls OnSuccess or OnFail.
        /// </summary>
        public abstract void Run();
    }
}
