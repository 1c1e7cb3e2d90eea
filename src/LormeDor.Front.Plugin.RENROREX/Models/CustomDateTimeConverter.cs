/*
 * Converts dates to and from JSON strings in year-month-day form, dropping the time of day on
 * output.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace LormeDor.Front.Plugin.RENROREX.Models
{
    public class CustomDateTimeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Any value that is not a DateTime, including null, is written as a JSON null.
            if (value is DateTime date)
                writer.WriteValue(date.ToString("yyyy-MM-dd"));
            else
                writer.WriteNull();
        }
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Parsing uses the current culture and must match the pattern exactly. Anything else,
            // including a token that is not a string, gives null.
            if (reader.Value != null && DateTime.TryParseExact(reader.Value as string, "yyyy-MM-dd",null, DateTimeStyles.None, out DateTime returnDate))
            {
                return returnDate;
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }
    }
}
