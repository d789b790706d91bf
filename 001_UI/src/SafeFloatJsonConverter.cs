/*
 * Newtonsoft converter that writes a SafeFloat as its plain float and reads a JSON scalar back
 * into a new SafeFloat, returning null for a null token; it claims only the exact SafeFloat type.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using BELNEZA.Keystone;

public class SafeFloatJsonConverter : JsonConverter
{
    public SafeFloatJsonConverter()
    {
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(((SafeFloat)value).GetValue());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.Value == null)
        {
            return null;
        }

        // Text in invariant culture plus AllowThousands means "1,234.5" parses to 1234.5, and the
        // number 2 becomes 2f.
        float f = float.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);

        return new SafeFloat(f);
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType.Equals(typeof(SafeFloat));
    }
}
