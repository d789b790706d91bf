/*
 * Runs the configuration's event validation on _data as a dictionary and reports either OnSuccess
 * with the same data or OnFailWithException with the data and the thrown exception.
 */
using System;
using System.Collections.Generic;

namespace Cyletix.UnityNxSignal
{
    class NxAnalyticsValidationTask : INxAnalyticsTask
    {

        public delegate void failWithException(System.Object data,Exception ex);
        public NxAnalyticsValidationTask.failWithException OnFailWithException;
        private NxAnalyticsConfiguration _conf;

        public NxAnalyticsValidationTask(object data, NxAnalyticsConfiguration conf) :base(data)
        {
            _conf = conf;
        }

        public override void Run()
        {

            try
            {
                _conf.validateEventData(this._data as Dictionary<string, object>);
                OnSuccess(this._data);
            }
            catch (Exception ex)
            {
                // If OnFailWithException is unassigned, this call throws from inside the catch and
                // escapes Run.
                OnFailWithException(this._data, ex);
            }

        }
    }
}
