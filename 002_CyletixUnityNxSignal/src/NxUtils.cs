/*
 * Static helpers for JSON conversion, epoch time, tablet detection and renaming event keys to
 * their short names.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Collections.Generic;
using Cyletix.JSON;
using UnityEngine;

namespace Cyletix.UnityNxSignal
{
	public class NxUtils
	{
		public static Dictionary<string, object> convertJSONObjectToMap(JSONObject json)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			// A null object yields an empty map, and keys whose read throws JSONException are
			// skipped.
			if (json != null)
			{
				foreach (string key in json.getKeySet())
				{
					try
					{
						object value = json.getObject(key);
						result.Add(key, value);
					}
					catch (JSONException)
					{

					}
				}
			}
			return result;
		}





		public static long GetTimeInMilliseconds()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
		}

		public static bool isTablet()
		{
			// Pixels over dpi give inches: 1080 by 1920 at 400 dpi is 2.7 by 4.8, a 5.5-inch
			// diagonal, so not a tablet. A dpi of 0 makes both sizes infinite and returns true.
			float width = Screen.width / Screen.dpi;
			float height = Screen.height / Screen.dpi;

			float diagonal = Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(height, 2));

			return (diagonal > 6.5f);
		}

		public static JSONObject toEventJSON(Dictionary<string, object> data,NxAnalyticsConfiguration conf)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			Dictionary<string, ColumnSpec> specs = conf.getColumnSpecMap(data[JsonKeys.COMMON_PARAMETER_EVENT_TYPE] as string);
			foreach (string key in data.Keys)
			{
				// Every key in data, including the event type key, needs a column spec, or the
				// indexer throws KeyNotFoundException.
				ColumnSpec currentSpec = specs[key];
				result.Add(currentSpec.getShortname(), data[key]);
			}
			return new JSONObject(result);
		}

	}
}
