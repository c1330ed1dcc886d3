// Stand-in for FullSerializer's attributes (fsObject, fsProperty, fsIgnore) and converter bases (fsBaseConverter, fsDirectConverter<T>).
using System;
using System.Collections.Generic;

namespace FullSerializer {

	public enum fsMemberSerialization {
		OptIn,      // only [fsProperty] members
		OptOut,     // every field (public or private) and public auto-property, minus [fsIgnore]/[NonSerialized]
		Default     // public fields and public auto-properties, plus [fsProperty] members, minus [fsIgnore]/[NonSerialized]
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
	public sealed class fsObjectAttribute : Attribute {
		public fsMemberSerialization MemberSerialization = fsMemberSerialization.Default;
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute {
		public string Name;
		public fsPropertyAttribute() : this(string.Empty) { }
		public fsPropertyAttribute(string name) { Name = name; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsIgnoreAttribute : Attribute { }

	public abstract class fsBaseConverter {
		// the serializer this converter was added to (fsSerializer.AddConverter)
		public fsSerializer Serializer;

		// the object to deserialize into when there is none yet
		public virtual object CreateInstance(fsData data, Type storageType) { return fsSerializer.NewInstance(storageType); }

		public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
		public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

		protected fsResult SerializeMember<TMember>(Dictionary<string, fsData> data, string name, TMember value) {
			fsResult result = Serializer.TrySerialize(typeof(TMember), value, out fsData memberData);
			if (result.Succeeded) data[name] = memberData;
			return result;
		}
		protected fsResult DeserializeMember<TMember>(Dictionary<string, fsData> data, string name, out TMember value) {
			value = default(TMember);
			if (!data.TryGetValue(name, out fsData memberData)) return fsResult.Fail("Unable to find member \"" + name + "\"");
			object storage = null;
			fsResult result = Serializer.TryDeserialize(memberData, typeof(TMember), ref storage);
			// A null or wrongly typed result leaves the default here, whereas FullSerializer casts
			// it and throws.
			if (storage is TMember v) value = v;
			return result;
		}
	}

	public abstract class fsDirectConverter : fsBaseConverter {
		public abstract Type ModelType { get; }
	}

	// converts one type (exactly) to and from a JSON object
	public abstract class fsDirectConverter<TModel> : fsDirectConverter {
		public override Type ModelType { get { return typeof(TModel); } }

		public sealed override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {
			Dictionary<string, fsData> dict = new Dictionary<string, fsData>(StringComparer.Ordinal);
			fsResult result = DoSerialize((TModel)instance, dict);
			serialized = new fsData(dict);
			return result;
		}
		public sealed override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {
			if (!data.IsDictionary) return fsResult.Fail(GetType().Name + " expected a JSON object, not " + data.Type);
			TModel model = (TModel)instance;
			fsResult result = DoDeserialize(data.AsDictionary, ref model);
			instance = model;
			return result;
		}

		protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);
		protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
	}
}
