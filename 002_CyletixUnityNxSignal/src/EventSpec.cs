using System.Collections.Generic;

namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// One event type of the configuration: its send priority (above 0 goes ahead of the others),
    /// its columns in order (the parameters for all events first), and the spec of each column by
    /// name.
    /// </summary>
    public class EventSpec
    {
        private string name;
        private int priority;
        private List<string> columnList;
        private Dictionary<string, ColumnSpec> columnSpecMap;

        public EventSpec(string name, int priority, List<string> columnList, Dictionary<string, ColumnSpec> columnSpecMap)
        {
            this.name = name;
            this.priority = priority;
            this.columnList = columnList;
            this.columnSpecMap = columnSpecMap;
        }

        public int getPriority()
        {
            return priority;
        }

        public List<string> getEventColumnList()
        {
            return columnList;
        }

        public Dictionary<string, ColumnSpec> GetColumnSpecMap()
        {
            return columnSpecMap;
        }
    }
}
