// Stand-in for the LitJson library (JsonData), handing JSON reading and writing to Newtonsoft.Json.
// A JSON value: an object (read through IDictionary, keys in order), an array, a string, a number or a bool.
// A whole number is an int (a long when too big), only a number with a fraction or exponent is a double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
	/// <summary>
	/// Unlike LitJson's JsonData, which also implements IList and IOrderedDictionary and has
	/// IsLong, GetJsonType, an Add method, a public constructor from object, and implicit
	/// conversions from bool, int, long and double, this stub offers only IDictionary, an implicit
	/// conversion from string, and explicit ones to int, double and bool.
	/// </summary>
	public class JsonData : IDictionary
	{
		enum Kind
		{
			None,
			Object,
			Array,
			String,
			Int,
			Long,
			Double,
			Boolean
		}

		Kind m_Kind;
		object m_Value;
		Dictionary<string, JsonData> m_Object;
		List<string> m_Keys;
		List<JsonData> m_Array;

		public JsonData()
		{
		}

		JsonData(Kind kind, object value)
		{
			m_Kind = kind;
			m_Value = value;
		}

		public bool IsObject { get { return m_Kind == Kind.Object; } }
		public bool IsArray { get { return m_Kind == Kind.Array; } }
		public bool IsString { get { return m_Kind == Kind.String; } }
		public bool IsInt { get { return m_Kind == Kind.Int; } }
		public bool IsDouble { get { return m_Kind == Kind.Double; } }
		public bool IsBoolean { get { return m_Kind == Kind.Boolean; } }

		public int Count
		{
			get
			{
				EnsureCollection();
				return m_Kind == Kind.Array ? m_Array.Count : m_Keys.Count;
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				EnsureObject();
				return m_Keys.AsReadOnly();
			}
		}

		public JsonData this[string key]
		{
			get
			{
				EnsureObject();
				return m_Object[key];
			}
			set
			{
				EnsureObject();
				if (!m_Object.ContainsKey(key))
				{
					m_Keys.Add(key);
				}
				m_Object[key] = value;
			}
		}

		public JsonData this[int index]
		{
			get
			{
				EnsureCollection();
				return m_Kind == Kind.Array ? m_Array[index] : m_Object[m_Keys[index]];
			}
			set
			{
				EnsureCollection();
				if (m_Kind == Kind.Array)
				{
					m_Array[index] = value;
				}
				else
				{
					m_Object[m_Keys[index]] = value;
				}
			}
		}

		public static implicit operator JsonData(string value)
		{
			return new JsonData(Kind.String, value);
		}

		public static explicit operator int(JsonData data)
		{
			if (data.m_Kind != Kind.Int)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold an int");
			}
			return (int)data.m_Value;
		}

		public static explicit operator double(JsonData data)
		{
			if (data.m_Kind != Kind.Double)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a double");
			}
			return (double)data.m_Value;
		}

		public static explicit operator bool(JsonData data)
		{
			if (data.m_Kind != Kind.Boolean)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
			}
			return (bool)data.m_Value;
		}

		// The raw text of a string, the text of a number or bool ("True"/"False", as LitJson gives).
		public override string ToString()
		{
			switch (m_Kind)
			{
				case Kind.Object: return "JsonData object";
				case Kind.Array: return "JsonData array";
				case Kind.None: return "Uninitialized JsonData";
				case Kind.String: return (string)m_Value;
				default: return Convert.ToString(m_Value, CultureInfo.InvariantCulture);
			}
		}

		public string ToJson()
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.None;
				writer.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
				Write(writer, this);
			}
			return text.ToString();
		}

		static void Write(JsonWriter writer, JsonData data)
		{
			if (data == null || data.m_Kind == Kind.None)
			{
				writer.WriteNull();
				return;
			}
			switch (data.m_Kind)
			{
				case Kind.Object:
					writer.WriteStartObject();
					foreach (string key in data.m_Keys)
					{
						writer.WritePropertyName(key);
						Write(writer, data.m_Object[key]);
					}
					writer.WriteEndObject();
					break;
				case Kind.Array:
					writer.WriteStartArray();
					foreach (JsonData item in data.m_Array)
					{
						Write(writer, item);
					}
					writer.WriteEndArray();
					break;
				default:
					writer.WriteValue(data.m_Value);
					break;
			}
		}

		// Used by JsonMapper while reading: a string, int, long, double or bool (null stays null).
		internal static JsonData FromValue(object value)
		{
			if (value == null || value is JsonData) return (JsonData)value;
			if (value is string) return new JsonData(Kind.String, value);
			if (value is int) return new JsonData(Kind.Int, value);
			if (value is long) return new JsonData(Kind.Long, value);
			if (value is double) return new JsonData(Kind.Double, value);
			if (value is bool) return new JsonData(Kind.Boolean, value);
			throw new ArgumentException("Unable to wrap " + value.GetType() + " with JsonData");
		}

		internal void EnsureObject()
		{
			if (m_Kind == Kind.Object)
			{
				return;
			}
			if (m_Kind != Kind.None)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
			m_Kind = Kind.Object;
			m_Object = new Dictionary<string, JsonData>();
			m_Keys = new List<string>();
		}

		internal void EnsureArray()
		{
			if (m_Kind == Kind.Array)
			{
				return;
			}
			if (m_Kind != Kind.None)
			{
				throw new InvalidOperationException("Instance of JsonData is not a list");
			}
			m_Kind = Kind.Array;
			m_Array = new List<JsonData>();
		}

		internal void Append(JsonData item)
		{
			EnsureArray();
			m_Array.Add(item);
		}

		void EnsureCollection()
		{
			if (m_Kind != Kind.Object && m_Kind != Kind.Array)
			{
				throw new InvalidOperationException("The JsonData instance has to be initialized first");
			}
		}

		// IDictionary, as the game reads an object: (IDictionary)jsonData, then Contains(key).
		bool IDictionary.Contains(object key)
		{
			EnsureObject();
			return ((IDictionary)m_Object).Contains(key);
		}

		object IDictionary.this[object key]
		{
			get
			{
				EnsureObject();
				return m_Object[(string)key];
			}
			set
			{
				// A key that is not a string throws InvalidCastException here, where LitJson
				// throws ArgumentException.
				this[(string)key] = FromValue(value);
			}
		}

		ICollection IDictionary.Keys
		{
			get
			{
				EnsureObject();
				return m_Keys.ToArray();
			}
		}

		ICollection IDictionary.Values
		{
			get
			{
				EnsureObject();
				List<JsonData> values = new List<JsonData>();
				foreach (string key in m_Keys)
				{
					values.Add(m_Object[key]);
				}
				return values;
			}
		}

		bool IDictionary.IsFixedSize { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }

		void IDictionary.Add(object key, object value)
		{
			EnsureObject();
			if (m_Object.ContainsKey((string)key))
			{
				throw new ArgumentException("An item with the same key has already been added");
			}
			this[(string)key] = FromValue(value);
		}

		void IDictionary.Remove(object key)
		{
			EnsureObject();
			if (m_Object.Remove((string)key))
			{
				m_Keys.Remove((string)key);
			}
		}

		void IDictionary.Clear()
		{
			EnsureCollection();
			// This stub empties an array and throws on an uninitialized value, where LitJson's
			// IDictionary.Clear throws on an array and turns an uninitialized value into an empty
			// object.
			if (m_Kind == Kind.Array)
			{
				m_Array.Clear();
			}
			else
			{
				m_Object.Clear();
				m_Keys.Clear();
			}
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			EnsureObject();
			OrderedDictionary entries = new OrderedDictionary();
			foreach (string key in m_Keys)
			{
				entries.Add(key, m_Object[key]);
			}
			return entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			EnsureCollection();
			if (m_Kind == Kind.Array)
			{
				return m_Array.GetEnumerator();
			}
			return ((IDictionary)this).GetEnumerator();
		}

		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }

		void ICollection.CopyTo(Array array, int index)
		{
			EnsureCollection();
			if (m_Kind == Kind.Array)
			{
				((ICollection)m_Array).CopyTo(array, index);
				return;
			}
			foreach (string key in m_Keys)
			{
				array.SetValue(new DictionaryEntry(key, m_Object[key]), index++);
			}
		}
	}
}
