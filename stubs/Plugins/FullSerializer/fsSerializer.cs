// Stand-in for FullSerializer's fsSerializer: real reflection serialization of objects to and from fsData (JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer {

	// Members: see fsMemberSerialization. Primitives as JSON values, enums by name, lists/arrays as lists,
	// dictionaries with string/enum/number keys as objects, Unity value types as objects of their fields (Bounds:
	// center, size), "$type" when the runtime type is not the declared one. A direct converter added for a type
	// takes it over. Other references to UnityEngine.Object are written as null (with a warning) and left as they
	// are when read. The object given to TrySerialize/TryDeserialize may itself be a component: its members are
	// used, and it is read into in place.
	public class fsSerializer {
		const string TypeKey = "$type", ContentKey = "$content";
		const int MaxDepth = 64;
		static readonly Assembly UnityAssembly = typeof(UnityEngine.Object).Assembly;
		static readonly Dictionary<Type, List<Member>> membersCache = new Dictionary<Type, List<Member>>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		readonly Dictionary<Type, fsBaseConverter> converters = new Dictionary<Type, fsBaseConverter>();
		int depth;

		// a direct converter takes over its model type (that exact type)
		public void AddConverter(fsBaseConverter converter) {
			converter.Serializer = this;
			// Only direct converters are kept here, keyed by their exact model type, and any other
			// converter throws NotSupportedException. FullSerializer itself also accepts
			// fsConverter subclasses and picks them through CanProcess.
			if (converter is fsDirectConverter direct) converters[direct.ModelType] = converter;
			else throw new NotSupportedException("only direct converters are supported: " + converter.GetType().Name);
		}

		fsBaseConverter Converter(Type type) {
			return type != null && converters.TryGetValue(type, out fsBaseConverter c) ? c : null;
		}

		// -- serialize

		public fsResult TrySerialize<T>(T instance, out fsData data) { return TrySerialize(typeof(T), instance, out data); }

		public fsResult TrySerialize(Type storageType, object instance, out fsData data) {
			bool root = depth == 0;
			// A reference cycle fails here once nesting passes MaxDepth. FullSerializer itself
			// writes repeated references as "$id" and "$ref" instead of recursing into them.
			if (++depth > MaxDepth) { depth--; data = fsData.Null; return fsResult.Fail("Too deep (a cycle?) at " + storageType); }
			try { return Serialize(storageType, instance, root, out data); }
			catch (Exception e) { data = fsData.Null; return fsResult.Fail("Serializing " + storageType + ": " + Describe(e)); }
			finally { depth--; }
		}

		/// <summary>
		/// No fsISerializationCallbacks or object processors are run in this stub. FullSerializer
		/// calls them around each object it serializes or deserializes.
		/// </summary>
		fsResult Serialize(Type storageType, object instance, bool root, out fsData data) {
			data = fsData.Null;
			if (instance == null) return fsResult.Success;
			if (instance is UnityEngine.Object uo && uo == null) return fsResult.Success;   // destroyed
			Type type = instance.GetType();
			Type declared = Nullable.GetUnderlyingType(storageType) ?? storageType;
			fsResult result = fsResult.Success;

			fsBaseConverter converter = Converter(type) ?? Converter(declared);
			if (converter != null) result += converter.TrySerialize(instance, out data, type);
			else if (instance is UnityEngine.Object && !root)
				return fsResult.Warn("No converter for " + type.Name + " (a UnityEngine.Object): written as null");
			else if (IsPrimitive(type)) data = SerializePrimitive(instance);
			else if (type.IsArray || (instance is IEnumerable && !(instance is IDictionary) && !IsDictionaryType(type)))
				result += SerializeList(ElementType(type), (IEnumerable)instance, out data);
			else if (instance is IDictionary dict) result += SerializeDictionary(DictionaryTypes(type)[1], dict, out data);
			else {
				data = fsData.CreateDictionary();
				foreach (Member m in Members(type)) {
					fsResult r = TrySerialize(m.Type, m.Get(instance), out fsData value);
					result += r;
					if (r.Succeeded) data.AsDictionary[m.Name] = value;
				}
			}
			if (type != declared) {
				if (!data.IsDictionary) data = new fsData(new Dictionary<string, fsData> { { ContentKey, data } });
				Dictionary<string, fsData> withType = new Dictionary<string, fsData> { { TypeKey, new fsData(type.FullName) } };
				foreach (var kv in data.AsDictionary) withType[kv.Key] = kv.Value;
				data = new fsData(withType);
			}
			return result;
		}

		fsResult SerializeList(Type elementType, IEnumerable items, out fsData data) {
			fsResult result = fsResult.Success;
			data = fsData.CreateList();
			foreach (object item in items) {
				result += TrySerialize(elementType, item, out fsData d);
				data.AsList.Add(d);
			}
			return result;
		}

		fsResult SerializeDictionary(Type valueType, IDictionary dict, out fsData data) {
			fsResult result = fsResult.Success;
			data = fsData.CreateDictionary();
			foreach (DictionaryEntry e in dict) {
				result += TrySerialize(valueType, e.Value, out fsData d);
				data.AsDictionary[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = d;
			}
			return result;
		}

		static fsData SerializePrimitive(object v) {
			switch (v) {
				case string s: return new fsData(s);
				case bool b: return new fsData(b);
				case char c: return new fsData(c.ToString());
				case float f: return new fsData(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
				case double d: return new fsData(d);
				case decimal m: return new fsData((double)m);
				case Enum e: return new fsData(e.ToString());
				case ulong u: return new fsData(unchecked((long)u));
				default: return new fsData(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			}
		}

		// -- deserialize

		public fsResult TryDeserialize<T>(fsData data, ref T instance) {
			object storage = instance;
			fsResult result = TryDeserialize(data, typeof(T), ref storage);
			if (result.Succeeded || storage is T) instance = storage is T t ? t : default(T);
			return result;
		}

		// reads into the given instance when there is one (a component, an existing object), else into a new one
		public fsResult TryDeserialize(fsData data, Type storageType, ref object result) {
			bool root = depth == 0;
			if (++depth > MaxDepth) { depth--; return fsResult.Fail("Too deep (a cycle?) at " + storageType); }
			try { return Deserialize(data, storageType, root, ref result); }
			catch (Exception e) { return fsResult.Fail("Deserializing " + storageType + ": " + Describe(e)); }
			finally { depth--; }
		}

		fsResult Deserialize(fsData data, Type storageType, bool root, ref object instance) {
			if (data == null) data = fsData.Null;
			Type type = Nullable.GetUnderlyingType(storageType) ?? storageType;
			if (data.IsDictionary && data.AsDictionary.TryGetValue(TypeKey, out fsData typeName) && typeName.IsString) {
				Type actual = FindType(typeName.AsString);
				if (actual == null) return fsResult.Fail("Unknown $type " + typeName.AsString);
				if (!type.IsAssignableFrom(actual)) return fsResult.Fail("$type " + actual + " is not a " + type);
				type = actual;
				if (instance != null && instance.GetType() != type) instance = null;
				if (data.AsDictionary.TryGetValue(ContentKey, out fsData content)) data = content;
				else data = new fsData(data.AsDictionary.Where(kv => kv.Key != TypeKey).ToDictionary(kv => kv.Key, kv => kv.Value));
			}

			fsBaseConverter converter = Converter(type) ?? (instance != null ? Converter(instance.GetType()) : null);
			bool unityObject = typeof(UnityEngine.Object).IsAssignableFrom(type);
			if (data.IsNull) {
				if (unityObject && converter == null && !root) return fsResult.Success;   // was written as null: keep what is there
				instance = type.IsValueType && storageType == type ? Activator.CreateInstance(type) : null;
				return fsResult.Success;
			}
			if (converter != null) {
				if (instance == null) instance = converter.CreateInstance(data, type);
				if (instance == null) return fsResult.Fail(converter.GetType().Name + " could not create a " + type.Name);
				return converter.TryDeserialize(data, ref instance, type);
			}
			if (unityObject && !root) return fsResult.Warn("No converter for " + type.Name + " (a UnityEngine.Object): left as it is");
			if (IsPrimitive(type)) return DeserializePrimitive(data, type, ref instance);
			if (type.IsArray) {
				Type elementType = type.GetElementType();
				fsResult r = DeserializeList(data, elementType, out List<object> items);
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
				instance = array;
				return r;
			}
			if (IsDictionaryType(type)) return DeserializeDictionary(data, type, ref instance);
			if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string)) {
				Type elementType = ElementType(type);
				fsResult r = DeserializeList(data, elementType, out List<object> items);
				Type listType = type.IsInterface || type.IsAbstract ? typeof(List<>).MakeGenericType(elementType) : type;
				object collection = NewInstance(listType);
				MethodInfo add = listType.GetMethod("Add", new[] { elementType });
				if (add == null) return fsResult.Fail("Cannot fill a " + type);
				foreach (object item in items) add.Invoke(collection, new[] { item });
				instance = collection;
				return r;
			}
			return DeserializeObject(data, type, ref instance);
		}

		fsResult DeserializeList(fsData data, Type elementType, out List<object> items) {
			items = new List<object>();
			if (!data.IsList) return fsResult.Fail("Expected a list for " + elementType.Name + "[], not " + data.Type);
			fsResult result = fsResult.Success;
			foreach (fsData d in data.AsList) {
				object item = null;
				result += TryDeserialize(d, elementType, ref item);
				if (item == null && elementType.IsValueType) item = Activator.CreateInstance(elementType);
				items.Add(item);
			}
			return result;
		}

		fsResult DeserializeDictionary(fsData data, Type type, ref object instance) {
			if (!data.IsDictionary) return fsResult.Fail("Expected an object for " + type + ", not " + data.Type);
			Type[] kv = DictionaryTypes(type);
			Type concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(kv) : type;
			IDictionary dict = (IDictionary)NewInstance(concrete);
			fsResult result = fsResult.Success;
			foreach (var e in data.AsDictionary) {
				object key = kv[0] == typeof(string) ? e.Key : kv[0].IsEnum ? Enum.Parse(kv[0], e.Key) : Convert.ChangeType(e.Key, kv[0], CultureInfo.InvariantCulture);
				object value = null;
				result += TryDeserialize(e.Value, kv[1], ref value);
				if (value == null && kv[1].IsValueType) value = Activator.CreateInstance(kv[1]);
				dict[key] = value;
			}
			instance = dict;
			return result;
		}

		static fsResult DeserializePrimitive(fsData data, Type type, ref object instance) {
			if (type == typeof(string)) {
				if (!data.IsString) return fsResult.Fail("Expected a string, not " + data.Type);
				instance = data.AsString;
			} else if (type == typeof(bool)) {
				if (!data.IsBool) return fsResult.Fail("Expected a bool, not " + data.Type);
				instance = data.AsBool;
			} else if (type.IsEnum) {
				if (data.IsString) instance = Enum.Parse(type, data.AsString);
				else if (data.IsInt64) instance = Enum.ToObject(type, data.AsInt64);
				else return fsResult.Fail("Expected an enum name for " + type.Name + ", not " + data.Type);
			} else if (type == typeof(char)) {
				if (!data.IsString || data.AsString.Length != 1) return fsResult.Fail("Expected a one-letter string for a char");
				instance = data.AsString[0];
			} else {
				object number;
				if (data.IsInt64) number = data.AsInt64;
				else if (data.IsDouble) number = data.AsDouble;
				else if (data.IsString) number = double.Parse(data.AsString, CultureInfo.InvariantCulture);   // NaN, Infinity
				else return fsResult.Fail("Expected a number for " + type.Name + ", not " + data.Type);
				instance = type == typeof(ulong) && number is long l ? unchecked((ulong)l) : Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
			}
			return fsResult.Success;
		}

		fsResult DeserializeObject(fsData data, Type type, ref object instance) {
			if (!data.IsDictionary) return fsResult.Fail("Expected an object for " + type + ", not " + data.Type);
			if (instance == null || !type.IsInstanceOfType(instance)) {
				if (type.IsAbstract || type.IsInterface) return fsResult.Fail("Cannot create an instance of " + type + " (no $type)");
				if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return fsResult.Fail("Cannot create a " + type.Name + ": pass the existing object");
				instance = NewInstance(type);
			}
			fsResult result = fsResult.Success;
			Dictionary<string, fsData> dict = data.AsDictionary;
			foreach (Member m in Members(type)) {
				if (!m.CanWrite || !dict.TryGetValue(m.Name, out fsData value)) continue;
				object memberValue = m.Get(instance);   // read into the object there (collections are made anew)
				if (memberValue is IEnumerable) memberValue = null;
				fsResult r = TryDeserialize(value, m.Type, ref memberValue);
				result += r;
				if (r.Succeeded) m.Set(instance, memberValue);
			}
			return result;
		}

		static string Describe(Exception e) {
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			return e.GetType().Name + ": " + e.Message;
		}

		// -- types and members

		internal static object NewInstance(Type type) {
			if (type.IsValueType || typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		static bool IsPrimitive(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal); }

		static bool IsDictionaryType(Type t) { return DictionaryTypes(t) != null; }
		static Type[] DictionaryTypes(Type t) {
			foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) return i.GetGenericArguments();
			return typeof(IDictionary).IsAssignableFrom(t) ? new[] { typeof(object), typeof(object) } : null;
		}
		static Type ElementType(Type t) {
			if (t.IsArray) return t.GetElementType();
			foreach (Type i in new[] { t }.Concat(t.GetInterfaces()))
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return i.GetGenericArguments()[0];
			return typeof(object);
		}

		static Type FindType(string name) {
			lock (typeCache) {
				if (typeCache.TryGetValue(name, out Type t)) return t;
				t = Type.GetType(name);
				if (t == null) foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) if ((t = a.GetType(name)) != null) break;
				return typeCache[name] = t;
			}
		}

		class Member {
			public string Name;
			public Type Type;
			public FieldInfo Field;
			public PropertyInfo Property;
			public bool CanWrite { get { return Field != null || Property.GetSetMethod(true) != null; } }
			public object Get(object o) { return Field != null ? Field.GetValue(o) : Property.GetValue(o); }
			public void Set(object o, object v) { if (Field != null) Field.SetValue(o, v); else Property.SetValue(o, v); }
		}

		static List<Member> Members(Type type) {
			lock (membersCache) {
				if (membersCache.TryGetValue(type, out List<Member> found)) return found;
				return membersCache[type] = type.Assembly == UnityAssembly ? UnityMembers(type) : CollectMembers(type);
			}
		}

		// Unity's value types (Vector3, Quaternion, Color, Rect, ...) as their public fields; Bounds as center and size
		static List<Member> UnityMembers(Type type) {
			const BindingFlags pub = BindingFlags.Instance | BindingFlags.Public;
			if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return new List<Member>();
			if (type == typeof(UnityEngine.Bounds))
				return new[] { "center", "size" }.Select(n => type.GetProperty(n, pub)).Select(p => new Member { Name = p.Name, Type = p.PropertyType, Property = p }).ToList();
			List<Member> list = type.GetFields(pub).Select(f => new Member { Name = f.Name, Type = f.FieldType, Field = f }).ToList();
			if (list.Count == 0)
				list = type.GetProperties(pub).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
					.Select(p => new Member { Name = p.Name, Type = p.PropertyType, Property = p }).ToList();
			return list;
		}

		static List<Member> CollectMembers(Type type) {
			// Only MemberSerialization is read from [fsObject] here. FullSerializer also applies
			// its Converter and its VersionString, writing "$version", and this stub ignores both.
			fsObjectAttribute attr = (fsObjectAttribute)Attribute.GetCustomAttribute(type, typeof(fsObjectAttribute), true);
			fsMemberSerialization mode = attr != null ? attr.MemberSerialization : fsMemberSerialization.Default;
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != UnityAssembly; t = t.BaseType) chain.Insert(0, t);
			List<Member> list = new List<Member>();
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (Type t in chain) {
				foreach (MemberInfo mi in t.GetFields(all).OrderBy(f => f.MetadataToken).Cast<MemberInfo>().Concat(t.GetProperties(all).OrderBy(p => p.MetadataToken))) {
					FieldInfo f = mi as FieldInfo;
					PropertyInfo p = mi as PropertyInfo;
					if (f == null && p == null) continue;
					if (mi.IsDefined(typeof(fsIgnoreAttribute), true) || mi.IsDefined(typeof(NonSerializedAttribute), true)) continue;
					Type memberType = f != null ? f.FieldType : p.PropertyType;
					if (typeof(Delegate).IsAssignableFrom(memberType)) continue;
					fsPropertyAttribute prop = (fsPropertyAttribute)mi.GetCustomAttribute(typeof(fsPropertyAttribute), true);
					// In Default mode this stub takes a non-public field only with [fsProperty].
					// FullSerializer also takes fields marked with Unity's [SerializeField].
					bool take;
					if (prop != null) take = true;
					else if (mode == fsMemberSerialization.OptIn) take = false;
					else if (f != null) take = !f.Name.Contains("<") && (f.IsPublic || mode == fsMemberSerialization.OptOut);
					else take = p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod(true) != null
						&& p.GetGetMethod(true).IsDefined(typeof(CompilerGeneratedAttribute), false);
					if (p != null && (!p.CanRead || p.GetIndexParameters().Length > 0)) take = false;
					if (!take) continue;
					string name = prop != null && !string.IsNullOrEmpty(prop.Name) ? prop.Name : mi.Name;
					list.RemoveAll(m => m.Name == name);   // a derived member hides the base one
					list.Add(new Member { Name = name, Type = memberType, Field = f, Property = p });
				}
			}
			return list;
		}
	}
}
