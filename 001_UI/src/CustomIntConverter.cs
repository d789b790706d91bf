/*
 * Json.NET converter for int targets that turns numeric tokens stored as double, float or long,
 * and quoted numbers, into an int; CanWrite is false, so the serializer writes ints itself.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

internal class CustomIntConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(int);
    }

    public override bool CanWrite { get { return false; } }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Reading the whole token as a JValue first lets the code branch on the CLR type Json.NET
        // gave its value.
        JValue jsonValue = serializer.Deserialize<JValue>(reader);

        if (jsonValue != null && jsonValue.Value != null)
        {
            // Every accepted branch converts through JValue's explicit int cast; a string that
            // holds no number makes that cast throw out of ReadJson.
            if (jsonValue.Value.GetType() == typeof(double))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (int)_jToken;
            }

            if (jsonValue.Value.GetType() == typeof(float))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (int)_jToken;
            }

            if (jsonValue.Value.GetType() == typeof(long))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (int)_jToken;
            }

            if (jsonValue.Value.GetType() == typeof(string))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (int)_jToken;
            }

            return serializer.Deserialize(reader);
        }
        // A JSON null, or a token whose value is null, yields null.
        return null;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
    }
}
