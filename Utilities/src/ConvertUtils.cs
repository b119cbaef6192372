/*
 * Converts objects to and from files or strings with Json.NET and XmlSerializer, and formats byte
 * counts. The JSON writers for files and strings both omit null members, and the readers return
 * plain object for the caller to cast. ConvertBytes scales a count by 1024, and the progress and
 * memory formatters build invariant-culture text from its result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;


namespace Utilities
{
    public static class ConvertUtils
    {
        #region Json
        /// <summary>
        /// A null path, a missing file, malformed JSON or a literal null document all yield null;
        /// any exception is logged first.
        /// </summary>
        public static Dictionary<string, string> GetStringByStringFromJson(string path)
        {
            try
            {
                if (path == null)
                    return null;

                return JsonDeserializeFromFile(typeof(Dictionary<string,string>), path) as Dictionary<string, string>;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return null;
            }
            
        }

        /// <summary>
        /// A null obj or an empty path throws before any file is touched.
        /// </summary>
        public static void JsonSerializeToFile( object obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var professionalJsonSerializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore
            };
         
            // StreamWriter creates or truncates the file, so its earlier contents are replaced.
            using (var streamWriter = new StreamWriter(path))
            {
                using (JsonWriter writer = new JsonTextWriter(streamWriter))
                {
                    professionalJsonSerializer.Serialize(writer, obj);
                    writer.Close();
                    
                }
            }
        }

        /// <summary>
        /// Uses default serializer settings, unlike the writers; a missing file throws
        /// FileNotFoundException to the caller.
        /// </summary>
        public static object JsonDeserializeFromFile(Type type, string path)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var professionalJsonSerializer = new JsonSerializer();

            using (var streamReader = new StreamReader(path))
            {
                using (JsonReader reader = new JsonTextReader(streamReader))
                {
                  
                    var result = professionalJsonSerializer.Deserialize(reader, type);
                    reader.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// Serializes into an in-memory builder, omitting null members as the file writer does.
        /// </summary>
        public static string JsonSerializeToString(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var professionalJsonSerializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            
            var sb = new StringBuilder();

            using (TextWriter streamWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                professionalJsonSerializer.Serialize(streamWriter, obj);
                streamWriter.Close();
            }

            return sb.ToString();
        }

        public static object JsonDeserializeFromString(Type type, string jsonString)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Null or empty input returns null instead of throwing, unlike the file reader.
            if (string.IsNullOrEmpty(jsonString))
                return null;

            var professionalJsonSerializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            

            TextReader tr = new StringReader(jsonString);

            return professionalJsonSerializer.Deserialize(tr, type);

        }
        #endregion

        #region Xml

        public static void XmlSerializeToFile(object obj, string path)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // The serializer is built from the runtime type, so a derived object writes its own
            // members, and reading it back needs that same type.
            var xmlSerializer = new XmlSerializer(obj.GetType());
            
            using (TextWriter writer = new StreamWriter(path))
            {
                xmlSerializer.Serialize(writer, obj);
                writer.Close();
            }
              
        }

        public static object XmlDeserializeFromFile(Type type, string path)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var xmlSerializer = new XmlSerializer(type);

            // FileShare.Read lets other readers open the file while it is being deserialized.
            using ( var fs = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read) )
            {
                var result = xmlSerializer.Deserialize(fs);
                fs.Close();
                return result;
            }
        }

        #endregion

        #region Convers

        /// <summary>
        /// Scaled value and its unit name, as returned by ConvertBytes.
        /// </summary>
        public class BytesConv
        {
            public double Digit;
            public string Unit;
        }

        public static BytesConv ConvertBytes(long bytes)
        {
            var units = new[] { "Bytes", "KB", "MB", "GB", "TB", "PB" };
            int unit;

            double dDigit = bytes;
            // Divides while the value exceeds 1024: 1536 gives 1.5 KB, but exactly 1024 stays 1024
            // Bytes; zero and negative counts never enter the loop.
            for (unit = 0; dDigit > 1024; unit++)
            {
                dDigit /= 1024;
            }

            return new BytesConv {Digit = dDigit, Unit = units[unit]};

        }

        /// <summary>
        /// Formats a transfer as done / total from two byte counts given as text.
        /// </summary>
        public static string BytesProgress(string from, string to)
        {
            try
            {
                long fromBytes, toBytes;

                // Both strings must parse as longs; if either fails, the result is an empty
                // string.
                if(!long.TryParse(from, NumberStyles.Any, CultureInfo.InvariantCulture, out fromBytes)
                    ||!long.TryParse(to, NumberStyles.Any, CultureInfo.InvariantCulture, out toBytes))
                    return "";

                var convertedFrom = ConvertBytes(fromBytes);
                var convertedTo = ConvertBytes(toBytes);

                // A unit shared by both values is printed once: 2048 and 3072 give "2.00 / 3.00
                // KB", while 512 and 1572864 give "512.00 Bytes / 1.50 MB".
                var progress = convertedFrom.Unit == convertedTo.Unit
                    ? string.Format(CultureInfo.InvariantCulture, "{0:0.00} / {1:0.00} {2}", convertedFrom.Digit, convertedTo.Digit, convertedTo.Unit)
                    : string.Format(CultureInfo.InvariantCulture, "{0:0.00} {1} / {2:0.00} {3}", convertedFrom.Digit, convertedFrom.Unit, convertedTo.Digit, convertedTo.Unit);

                return progress;
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
                return "";
            }
            
        }

        public static string ConvertMemoryToString(string bytes)
        {
            long iBytes;
            // Parses with the current culture, unlike BytesProgress; unparsable text gives an
            // empty string.
            if (long.TryParse(bytes, out iBytes))
            {
                return ConvertMemoryToString(iBytes);
            }
            return string.Empty;
        }

        public static string ConvertMemoryToString(long bytes)
        {
            var convers = ConvertBytes(bytes);
            // 1536 is formatted as "1.50(KB)", with the unit in parentheses and no space.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00}({1})", convers.Digit, convers.Unit);
        }

        #endregion

        /// <summary>
        /// Read-only converter for double and double? members: CanWrite is false, so Json.NET
        /// writes these values itself and never calls WriteJson.
        /// </summary>
        public class DoubleNanConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return (objectType == typeof(double) || objectType == typeof(double?));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                try
                {
                    // A JSON null maps to null; a token that cannot be converted is swallowed and
                    // also yields null.
                    if (reader.TokenType == JsonToken.Null)
                        return null;
                    var jToken = JToken.Load(reader);
                    // Nullable targets get a double?; all other targets get a plain double boxed
                    // as object.
                    if (objectType == typeof(double?))
                        return (double?)jToken;

                    return (double)jToken;
                }
                catch (Exception)
                {
                    // ignored
                }

                return null;
            }

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
