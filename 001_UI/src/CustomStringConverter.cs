/*
 * Json.NET converter for string targets that accepts numeric JSON tokens and returns their text
 * form; CanWrite is false, so the serializer writes strings itself.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

internal class CustomStringConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(String);
    }

    public override bool CanWrite { get { return false; } }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JValue jsonValue = serializer.Deserialize<JValue>(reader);

        if (jsonValue != null && jsonValue.Value != null)
        {
            // The raw value's CLR type picks the branch; each one converts through JValue's
            // explicit string cast, turning a number into its text.
            if (jsonValue.Value.GetType() == typeof(int))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (String)_jToken;
            }

            if (jsonValue.Value.GetType() == typeof(long))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (String)_jToken;
            }

            if (jsonValue.Value.GetType() == typeof(double))
            {
                JValue _jToken = new JValue(jsonValue.Value);
                return (String)_jToken;
            }

            return serializer.Deserialize(reader);
        }
        // A JSON null, or a token whose value is null, gives a null string.
        return null;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
    }
}
