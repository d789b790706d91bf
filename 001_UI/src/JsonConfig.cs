/*
 * Sets Json.NET's global defaults so JsonConvert calls without explicit settings omit null
 * members, skip reference loops and apply the custom int and string converters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public static class JsonConfig
{
    static Func<JsonSerializerSettings> bgm;

    public static void Initialize()
    {
        // Must run before any serialization relies on these defaults; the lambda builds fresh
        // settings on every call.
        JsonConvert.DefaultSettings = () =>
        {
            var newSettings = new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            newSettings.Converters = new List<JsonConverter>()
            {
                new CustomIntConverter(),
                new CustomStringConverter(),
            };

            return newSettings;
        };
    }
}
