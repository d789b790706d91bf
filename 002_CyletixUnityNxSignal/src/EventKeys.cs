namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Keys of one column spec in the configuration, e.g.
    /// {"name":"str_1","short_name":"s1","type":"string","source":"developer","required":true,"max_length":128}.
    /// Restrictions sit beside the other keys of the column.
    /// </summary>
    public static class EventKeys
    {
        public const string EVENT_TYPE = JsonKeys.COMMON_PARAMETER_EVENT_TYPE;

        public const string COLUMN_NAME = "name";
        public const string SHORT_NAME = "short_name";
        public const string VALUE_TYPE = "type";
        public const string VALUE_SOURCE = "source";
        public const string REQUIRED = "required";

        public const string RESTRICTION_LENGTH = "max_length";
        public const string RESTRICTION_LENGTH_MIN = "min_length";
        public const string RESTRICTION_PATTERN = "pattern";
        public const string RESTRICTION_VALID_VALUES = "valid_values";
        public const string RESTRICTION_MIN_VALUE = "min";
        public const string RESTRICTION_MAX_VALUE = "max";
    }
}
