// Stand-in for FullSerializer's data model: fsData (a JSON value), fsResult, and JSON text through Newtonsoft.Json (fsJsonParser, fsJsonPrinter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace FullSerializer {

	public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

	// a JSON value: object (Dictionary<string, fsData>), list, string, number (double or long), bool or null
	public sealed class fsData {
		readonly object _value;
		public fsDataType Type { get; private set; }

		public fsData() { Type = fsDataType.Null; }
		public fsData(bool b) { _value = b; Type = fsDataType.Boolean; }
		public fsData(double f) { _value = f; Type = fsDataType.Double; }
		public fsData(long i) { _value = i; Type = fsDataType.Int64; }
		public fsData(string str) { _value = str; Type = str == null ? fsDataType.Null : fsDataType.String; }
		public fsData(Dictionary<string, fsData> dict) { _value = dict; Type = dict == null ? fsDataType.Null : fsDataType.Object; }
		public fsData(List<fsData> list) { _value = list; Type = list == null ? fsDataType.Null : fsDataType.Array; }

		public static fsData CreateDictionary() { return new fsData(new Dictionary<string, fsData>(StringComparer.Ordinal)); }
		public static fsData CreateList() { return new fsData(new List<fsData>()); }
		public static fsData CreateList(int capacity) { return new fsData(new List<fsData>(capacity)); }
		public static readonly fsData True = new fsData(true), False = new fsData(false), Null = new fsData();

		public bool IsNull { get { return Type == fsDataType.Null; } }
		public bool IsDouble { get { return Type == fsDataType.Double; } }
		public bool IsInt64 { get { return Type == fsDataType.Int64; } }
		public bool IsBool { get { return Type == fsDataType.Boolean; } }
		public bool IsString { get { return Type == fsDataType.String; } }
		public bool IsDictionary { get { return Type == fsDataType.Object; } }
		public bool IsList { get { return Type == fsDataType.Array; } }

		public double AsDouble { get { return Cast<double>(fsDataType.Double); } }
		public long AsInt64 { get { return Cast<long>(fsDataType.Int64); } }
		public bool AsBool { get { return Cast<bool>(fsDataType.Boolean); } }
		public string AsString { get { return Cast<string>(fsDataType.String); } }
		public Dictionary<string, fsData> AsDictionary { get { return Cast<Dictionary<string, fsData>>(fsDataType.Object); } }
		public List<fsData> AsList { get { return Cast<List<fsData>>(fsDataType.Array); } }

		T Cast<T>(fsDataType wanted) {
			if (Type != wanted) throw new InvalidCastException("fsData holds " + Type + ", not " + wanted + ": " + this);
			return (T)_value;
		}

		public override string ToString() { return fsJsonPrinter.CompressedJson(this); }
		public override bool Equals(object obj) {
			fsData o = obj as fsData;
			if (o == null || o.Type != Type) return false;
			switch (Type) {
				case fsDataType.Null: return true;
				case fsDataType.Array: return AsList.SequenceEqual(o.AsList);
				case fsDataType.Object:
					Dictionary<string, fsData> a = AsDictionary, b = o.AsDictionary;
					return a.Count == b.Count && a.All(kv => b.TryGetValue(kv.Key, out fsData v) && kv.Value.Equals(v));
				default: return _value.Equals(o._value);
			}
		}
		public override int GetHashCode() { return _value == null ? 0 : _value.GetHashCode(); }
	}

	// success or failure of a step, with the messages (warnings or the reason of the failure)
	public struct fsResult {
		/// <summary>
		/// The flag here records failure, so a default fsResult counts as a success in this stub,
		/// unlike FullSerializer, whose flag records success, so that a default value there reads
		/// as failed.
		/// </summary>
		bool _failed;
		List<string> _messages;

		public static readonly fsResult Success = new fsResult();
		public static fsResult Warn(string warning) { return new fsResult { _messages = new List<string> { warning } }; }
		public static fsResult Fail(string warning) { return new fsResult { _failed = true, _messages = new List<string> { warning } }; }

		public bool Succeeded { get { return !_failed; } }
		public bool Failed { get { return _failed; } }
		public bool HasWarnings { get { return _messages != null && _messages.Count > 0; } }
		public IEnumerable<string> RawMessages { get { return _messages ?? Enumerable.Empty<string>(); } }
		public string FormattedMessages { get { return string.Join(",\n", RawMessages); } }

		/// <summary>
		/// Merge builds a new result and leaves the one it is called on unchanged in this stub,
		/// unlike FullSerializer, whose Merge also changes the result it is called on and returns
		/// it; the + operator here likewise leaves both operands as they were.
		/// </summary>
		public fsResult Merge(fsResult other) {
			return new fsResult { _failed = _failed || other._failed, _messages = RawMessages.Concat(other.RawMessages).ToList() };
		}
		public static fsResult operator +(fsResult a, fsResult b) { return a.Merge(b); }

		public Exception AsException {
			get { return new Exception(Failed ? "fsResult failed: " + FormattedMessages : "fsResult has warnings: " + FormattedMessages); }
		}
		public fsResult AssertSuccess() { if (Failed) throw AsException; return this; }
		public override string ToString() { return (Failed ? "Failed" : "Succeeded") + (HasWarnings ? ": " + FormattedMessages : ""); }
	}

	public static class fsJsonParser {
		public static fsResult Parse(string input, out fsData data) {
			data = null;
			try {
				using (JsonTextReader reader = new JsonTextReader(new StringReader(input ?? "")) {
					DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double }) {
					if (!reader.Read()) return fsResult.Fail("No JSON input");
					data = Read(reader);
					if (reader.Read()) return fsResult.Fail("Text after the JSON value at line " + reader.LineNumber);
				}
				return fsResult.Success;
			} catch (JsonException e) {
				data = null;
				return fsResult.Fail(e.Message);
			}
		}
		public static fsData Parse(string input) {
			Parse(input, out fsData data).AssertSuccess();
			return data;
		}

		static fsData Read(JsonTextReader r) {
			while (r.TokenType == JsonToken.Comment) r.Read();
			switch (r.TokenType) {
				case JsonToken.StartObject:
					fsData obj = fsData.CreateDictionary();
					while (r.Read() && r.TokenType != JsonToken.EndObject) {
						if (r.TokenType == JsonToken.Comment) continue;
						string key = (string)r.Value;
						r.Read();
						obj.AsDictionary[key] = Read(r);
					}
					return obj;
				case JsonToken.StartArray:
					fsData list = fsData.CreateList();
					while (r.Read() && r.TokenType != JsonToken.EndArray)
						if (r.TokenType != JsonToken.Comment) list.AsList.Add(Read(r));
					return list;
				case JsonToken.Integer:
					if (r.Value is System.Numerics.BigInteger big) return new fsData((double)big);
					return new fsData(Convert.ToInt64(r.Value, CultureInfo.InvariantCulture));
				case JsonToken.Float: return new fsData(Convert.ToDouble(r.Value, CultureInfo.InvariantCulture));
				case JsonToken.String: return new fsData((string)r.Value);
				case JsonToken.Boolean: return (bool)r.Value ? fsData.True : fsData.False;
				case JsonToken.Null: case JsonToken.Undefined: return fsData.Null;
				default: throw new JsonReaderException("Unexpected " + r.TokenType + " at line " + r.LineNumber);
			}
		}
	}

	public static class fsJsonPrinter {
		public static string CompressedJson(fsData data) { return Print(data, Formatting.None); }
		public static string PrettyJson(fsData data) { return Print(data, Formatting.Indented); }

		static string Print(fsData data, Formatting formatting) {
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter w = new JsonTextWriter(text) { Formatting = formatting, IndentChar = '\t', Indentation = 1 }) Write(w, data);
			return text.ToString();
		}
		static void Write(JsonTextWriter w, fsData data) {
			switch (data == null ? fsDataType.Null : data.Type) {
				case fsDataType.Object:
					w.WriteStartObject();
					foreach (var kv in data.AsDictionary) { w.WritePropertyName(kv.Key); Write(w, kv.Value); }
					w.WriteEndObject();
					break;
				case fsDataType.Array:
					w.WriteStartArray();
					foreach (fsData d in data.AsList) Write(w, d);
					w.WriteEndArray();
					break;
				case fsDataType.Double: w.WriteValue(data.AsDouble); break;
				case fsDataType.Int64: w.WriteValue(data.AsInt64); break;
				case fsDataType.Boolean: w.WriteValue(data.AsBool); break;
				case fsDataType.String: w.WriteValue(data.AsString); break;
				default: w.WriteNull(); break;
			}
		}
	}
}
