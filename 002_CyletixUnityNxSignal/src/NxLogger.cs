/*
 * Writes prefixed messages to the Unity console through one shared, lazily created instance,
 * filtering them by level.
 */
using UnityEngine;

namespace Cyletix.UnityNxSignal
{

    public class NxLogger
    {
        /// <summary>
        /// Higher values are more verbose: a message is written when _logLevel is at or above the
        /// message's level, and OFF suppresses all output.
        /// </summary>
        public enum NxLoggerLevel
        {
            OFF = 0,
            ERROR = 1,
            WARNING = 2,
            INFO = 3
        };

		/// <summary>
		/// No member assigns this again, so only LogError produces output.
		/// </summary>
		private NxLoggerLevel _logLevel = NxLoggerLevel.ERROR;

		public NxLogger()
		{

		}

		static string _loggerPrefix = "[NxLogger]";
        static NxLogger _instance = null;
        static object _lock = new object();
        public static NxLogger Instance
        {
            get
            {
				// The unlocked check serves the common case, and the second check inside the lock
				// keeps two threads from creating separate instances.
				if (_instance != null)
				{
					return _instance;
				}
				lock (_lock)
				{
					if (_instance != null)
					{
						return _instance;
					}
					_instance = new NxLogger();
					return _instance;
				}
			}
        }

        public void LogError(string value)
        {
            if(this._logLevel >= NxLoggerLevel.ERROR)
                Debug.LogError(_loggerPrefix + "[ERROR]" + value);
        }

        public void LogInfo(string value)
        {
            if (this._logLevel >= NxLoggerLevel.INFO)
                Debug.Log(_loggerPrefix + "[INFO]" + value);
        }

        public void LogWarning(string value)
        {
            if (this._logLevel >= NxLoggerLevel.WARNING)
                Debug.LogWarning(_loggerPrefix + "[WARNING]" + value);
        }




    }
}
