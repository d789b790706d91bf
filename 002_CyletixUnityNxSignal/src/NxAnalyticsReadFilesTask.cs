/*
 * Loads one saved event file and hands OnSuccess a JSONObject with event_id, taken from the file
 * name, and payload, the parsed file content.
 */
using System;
using System.IO;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    class NxAnalyticsReadFilesTask : INxAnalyticsTask
    {

        public NxAnalyticsReadFilesTask(object data) :base(data){ }

        public override void Run()
        {
            string path = _data as string;
            string data = File.ReadAllText(path);
            int ss = path.LastIndexOf(Path.DirectorySeparatorChar);
            // Drops the separator and the 5-character .json extension: for "dir/abc.json", ss is 3
            // and ee is 12-6-3 = 3, giving "abc".
            int ee = path.Length - 6 - ss;
            string event_id = path.Substring(ss + 1, ee);
            JSONObject jsondata = new JSONObject(data);
            JSONObject pack = new JSONObject();
            pack.put("event_id", event_id);
            pack.put("payload", jsondata);
            OnSuccess(pack);
        }
    }
}
