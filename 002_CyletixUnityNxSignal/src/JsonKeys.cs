namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Keys of the configuration document (cyletix_conf.json, Resources/config) and the column
    /// names of the parameters the SDK adds to every event. A column's short name, which the
    /// payload uses, comes from the configuration; the event type's is "et".
    /// </summary>
    public static class JsonKeys
    {
        // Configuration document
        public const string ANALYTICS_CONFIGURATION = "analytics_configuration";
        public const string ANALYTICS_API_SERVER_URL = "api_server_url";
        public const string ANALYTICS_CONFIG_SERVER_URL = "config_server_url";
        public const string ANALYTICS_APP_ID = "app_id";
        public const string LOGGING_MAX_LOG_SIZE = "max_log_size";
        public const string LOGGING_REMOTE_LOGGING = "remote_logging";
        public const string PARAMETERS_FOR_ALL_EVENTS = "parameters_for_all_events";
        public const string EVENTS = "events";
        public const string PARAMETERS = "parameters";
        public const string EVENT_PRIORITY = "priority";

        // Columns filled by the SDK (the partner id is also a configuration key)
        public const string ANALYTICS_PARTNER_ID = "partner_id";
        public const string SPECIAL_PARAMETER_ENV = "env";
        public const string COMMON_PARAMETER_APPLICATION_TIMESTAMP = "application_timestamp";
        public const string COMMON_PARAMETER_APP_LOCALE = "app_locale";
        public const string COMMON_PARAMETER_APP_TYPE = "app_type";
        public const string COMMON_PARAMETER_APP_VERSION = "app_version";
        public const string COMMON_PARAMETER_BATCH_OFFLINE = "batch_offline";
        public const string COMMON_PARAMETER_CYLETIX_DEVICE_ID = "cyletix_device_id";
        public const string COMMON_PARAMETER_DEVICE_MAKE = "device_make";
        public const string COMMON_PARAMETER_DEVICE_MODEL = "device_model";
        public const string COMMON_PARAMETER_DEVICE_NAME = "device_name";
        public const string COMMON_PARAMETER_DEVICE_TYPE = "device_type";
        public const string COMMON_PARAMETER_EVENT_TYPE = "event_type";
        public const string COMMON_PARAMETER_OS_NAME = "os_name";
        public const string COMMON_PARAMETER_OS_PLATFORM = "os_platform";
        public const string COMMON_PARAMETER_PLATFORM_DEVICE_ID = "platform_device_id";
        public const string COMMON_PARAMETER_PLATFORM_DEVICE_ID_TYPE = "platform_device_id_type";
        public const string COMMON_PARAMETER_SDK_VERSION = "sdk_version";
        public const string COMMON_PARAMETER_SDK_VERSION_CONFIG = "sdk_config_version";
        public const string COMMON_PARAMETER_SESSION_ID = "session_id";
        public const string COMMON_PARAMETER_SIGNATURE = "signature";
    }
}
