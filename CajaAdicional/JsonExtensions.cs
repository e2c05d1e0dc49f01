using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;
using System.Text;

namespace CajaAdicional
{
    /// <summary>
    /// Extension helpers that repair Unicode escapes written without their leading backslash and
    /// then parse or produce JSON with shared Newtonsoft settings.
    /// </summary>
    public static class JsonExtensions
    {
        private static readonly JsonSerializerSettings SerializeSettings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeHtml,
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            FloatParseHandling = FloatParseHandling.Double
        };

        /// <summary>
        /// Reading settings parse numbers with a fraction as double rather than decimal and read
        /// ISO dates.
        /// </summary>
        private static readonly JsonSerializerSettings DeserializeSettings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.Default, // Deja que el parser maneje los escapes
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            FloatParseHandling = FloatParseHandling.Double
        };

        /// <summary>
        /// Limpia y repara JSON con códigos Unicode para mostrar correctamente
        /// </summary>
        /// <param name="value">JSON que puede contener códigos Unicode</param>
        /// <returns>JSON serializado con caracteres Unicode interpretados</returns>
        public static string ClearJson(this string value)
        {
            // Null or empty input comes back unchanged without parsing.
            if (string.IsNullOrEmpty(value))
                return value;

            // Any failure surfaces as InvalidOperationException, so callers only need to catch one
            // type. Only the message is kept; the inner exception is not attached.
            try
            {
                // Paso 1: Reparar secuencias mal escapadas
                string repairedJson = RepairAllUnicodeEscapes(value);

                // Paso 2: Parsear y re-serializar para limpiar y normalizar
                JToken token = JToken.Parse(repairedJson);
                // Re-serializing the parsed token puts the output in the compact, HTML-escaped
                // form of SerializeSettings, whatever the input's layout was.
                return JsonConvert.SerializeObject(token, SerializeSettings);
            }
            catch (JsonReaderException ex)
            {
                // Malformed JSON, including text the repair step could not fix, ends up here.
                throw new InvalidOperationException($"El JSON no es válido: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error procesando JSON: {ex.Message}");
            }
        }

        /// <summary>
        /// Deserializa JSON seguro con manejo de Unicode
        /// </summary>
        public static T FromSafeJson<T>(this string jsonValue)
        {
            // Null or empty text yields default(T): null for reference types, zero for value
            // types.
            if (string.IsNullOrEmpty(jsonValue))
                return default(T);

            // Only JsonException is wrapped. Other exceptions, such as regex timeouts, propagate
            // unchanged.
            try
            {
                // Paso 1: Reparar escapes mal formados
                string repairedJson = RepairAllUnicodeEscapes(jsonValue);

                // Paso 2: Deserializar con el objeto resultante
                return JsonConvert.DeserializeObject<T>(repairedJson, DeserializeSettings);
            }
            catch (JsonException ex)
            {
                // The message names the target type to help trace which model failed to bind.
                throw new InvalidOperationException($"Error deserializando JSON a tipo {typeof(T).Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Serializa objeto a JSON seguro con escape de Unicode
        /// </summary>
        public static string ToSafeJson<T>(this T obj)
        {
            // A null object serializes to "null" rather than throwing.
            try
            {
                return JsonConvert.SerializeObject(obj, SerializeSettings);
            }
            catch (Exception ex)
            {
                // Covers serializer failures such as reference loops, with the type name added for
                // context.
                throw new InvalidOperationException($"Error serializando objeto de tipo {typeof(T).Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Metodo corregido para reparar escapes Unicode
        /// </summary>
        private static string RepairAllUnicodeEscapes(string json)
        {
            if (string.IsNullOrEmpty(json))
                return json;

            // Patrones en orden de prioridad
            // The first pass repairs only Latin-1 letters and signs (u00a0 to u00ff) and the second
            // only an entity name that stands as a word of its own, so plain text such as
            // "Menu2024" or "Salt;" is kept as it is.
            return Regex.Replace(
                Regex.Replace(
                    Regex.Replace(
                        Regex.Replace(
                            Regex.Replace(
                                Regex.Replace(
                                    Regex.Replace(
                                        Regex.Replace(
                                            Regex.Replace(
                                                Regex.Replace(
                                                    Regex.Replace(
                                                        Regex.Replace(
                                                            Regex.Replace(
                                                                Regex.Replace(json,
                                                                    @"(?<!\\)u00([a-fA-F][0-9a-fA-F])", @"\u00$1"),
                                                                    @"(?<!&)\b(amp|lt|gt|quot|apos|nbsp)(?=;)", "&$1"),
                                                                    @"(?<!&)(#(?:[0-9]+|x[0-9a-fA-F]+))(?=;)", "&$1"),
                                                                    @"(?<!\\)u0022", @"\u0022"),
                                                                    @"(?<!\\)u0027", @"\u0027"),
                                                                    @"(?<!\\)u0026", @"\u0026"),
                                                                    @"(?<!\\)u003c", @"\u003c"),
                                                                    @"(?<!\\)u003e", @"\u003e"),
                                                                    @"(?<!\\)u005c", @"\u005c"),
                                                                    @"(?<!\\)u002f", @"\u002f"),
                                                                    @"(?<!\\)u000d", @"\u000d"),
                                                                    @"(?<!\\)u000a", @"\u000a"),
                                                                    @"(?<!\\)u0009", @"\u0009"),
                                                                    @"(?<!\\)u0022([0-9]+)", (match) => @"\u0022" + match.Groups[1].Value);
        }

        /// <summary>
        /// Método auxiliar para verificar si un string contiene códigos Unicode mal formados
        /// </summary>
        /// <param name="value">String a verificar</param>
        /// <returns>True si contiene secuencias malformadas</returns>
        public static bool HasMalformedUnicodeEscapes(this string value)
        {
            // Wider than the first repair pass, which changes only u00a0 to u00ff: it also returns
            // true for plain text such as "Menu2024".
            if (string.IsNullOrEmpty(value))
                return false;

            // Buscar patrones mal formados (sin el backslash)
            return Regex.IsMatch(value, @"(?<!\\)u[0-9a-fA-F]{4}");
        }

        /// <summary>
        /// Método de diagnóstico para analizar secuencias Unicode en un string
        /// </summary>
        /// <param name="value">String a analizar</param>
        /// <returns>Información diagnóstica sobre las secuencias Unicode encontradas</returns>
        public static string GetUnicodeDiagnostics(this string value)
        {
            // Returns a readable report rather than throwing, so it can be logged directly.
            if (string.IsNullOrEmpty(value))
                return "String vacío o null";

            var sb = new StringBuilder();
            sb.AppendLine($"Longitud: {value.Length}");

            // Buscar secuencias correctas
            var correctMatches = Regex.Matches(value, @"\\u[0-9a-fA-F]{4}");
            sb.AppendLine($"Códigos Unicode correctos (\\u): {correctMatches.Count}");

            // Buscar secuencias mal formadas
            var malformedMatches = Regex.Matches(value, @"(?<!\\)u[0-9a-fA-F]{4}");
            sb.AppendLine($"Códigos Unicode mal formados (u): {malformedMatches.Count}");

            if (malformedMatches.Count > 0)
            {
                sb.AppendLine("Códigos mal formados encontrados:");
                foreach (Match match in malformedMatches)
                {
                    sb.AppendLine($"  - {match.Value} en posición {match.Index}");
                }
            }

            return sb.ToString();
        }
    }
}
