// Stand-in for the LitJson library (JsonMapper, JsonException), handing JSON reading and writing to Newtonsoft.Json.
// As LitJson does, the text must hold an object or an array; anything else throws JsonException.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException()
		{
		}

		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					reader.MaxDepth = null;
					Next(reader);
					if (reader.TokenType != JsonToken.StartObject && reader.TokenType != JsonToken.StartArray)
					{
						throw new JsonException("Invalid token '" + reader.Value + "' in input string");
					}
					return ReadValue(reader);
				}
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				// Error messages here carry Newtonsoft.Json's wording, not LitJson's own, though
				// the thrown type is LitJson's JsonException.
				throw new JsonException(e.Message, e);
			}
		}

		// Only JsonData is asked for by the game.
		public static T ToObject<T>(string json)
		{
			if (typeof(T) != typeof(JsonData))
			{
				throw new NotSupportedException("This LitJson stand-in maps only to JsonData, not " + typeof(T));
			}
			return (T)(object)ToObject(json);
		}

		static void Next(JsonReader reader)
		{
			do
			{
				if (!reader.Read())
				{
					throw new JsonException("Input doesn't evaluate to proper JSON text");
				}
			}
			while (reader.TokenType == JsonToken.Comment);
		}

		static JsonData ReadValue(JsonReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
				{
					JsonData data = new JsonData();
					data.EnsureObject();
					while (true)
					{
						Next(reader);
						if (reader.TokenType == JsonToken.EndObject)
						{
							return data;
						}
						string key = (string)reader.Value;
						Next(reader);
						data[key] = ReadValue(reader);
					}
				}
				case JsonToken.StartArray:
				{
					JsonData data = new JsonData();
					data.EnsureArray();
					while (true)
					{
						Next(reader);
						if (reader.TokenType == JsonToken.EndArray)
						{
							return data;
						}
						data.Append(ReadValue(reader));
					}
				}
				case JsonToken.Integer:
					if (reader.Value is long)
					{
						long number = (long)reader.Value;
						if (number >= int.MinValue && number <= int.MaxValue)
						{
							return JsonData.FromValue((int)number);
						}
						return JsonData.FromValue(number);
					}
					// Too big for a long (a BigInteger): kept as a double.
					return JsonData.FromValue(double.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
				case JsonToken.Float:
				case JsonToken.String:
				case JsonToken.Boolean:
					return JsonData.FromValue(reader.Value);
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new JsonException("Invalid token '" + reader.TokenType + "' in input string");
			}
		}
	}
}
