/*
 * Newtonsoft converter for SafeInt: it writes the plain int, reads a JSON value into a new
 * SafeInt, and returns null for a null token.
 */
using System;
using Newtonsoft.Json;
using BELNEZA.Keystone;

public class SafeIntJsonConverter : JsonConverter
{
    public SafeIntJsonConverter()
    {
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(((SafeInt)value).GetValue());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.Value == null)
        {
            return null;
        }

        // Parses the value's text, so "12" or 12 both work, but 2.5 throws.
        int i = int.Parse(reader.Value.ToString());

        return new SafeInt(i);
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType.Equals(typeof(SafeInt));
    }
}
