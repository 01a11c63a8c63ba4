using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ValtaVik.Utilities.Converters
{
    /// <summary>
    /// Reads and writes dates as "yyyy-MM-dd".
    /// </summary>
    public class CustomDateTimeConverter : JsonConverter<DateTime>
    {
        private const string Format = "yyyy-MM-dd";

        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString(Format, CultureInfo.InvariantCulture));
        }

        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The reader may already have turned the text into a DateTime.
            if (reader.Value is DateTime dateTime)
                return dateTime.Date;

            return DateTime.ParseExact((string)reader.Value, Format, CultureInfo.InvariantCulture);
        }
    }
}
