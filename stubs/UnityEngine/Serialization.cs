// Stand-in for the game engine (UnityEngine): the engine's serialization of components and assets.
// Serialized fields are the public ones and those marked [SerializeField]; a serializable class or
// list field is never null on a component; Instantiate copies serialized fields, and what is set on
// the engine's own components, pointing references inside the copied hierarchy at the copies; a
// data asset is read from a JSON file, fields by name, then OnAfterDeserialize.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// The header text is dropped here, whereas Unity's HeaderAttribute keeps it in its header
    /// field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string aHeader) { } }

    /// <summary>
    /// The tooltip text is dropped here, whereas Unity's TooltipAttribute keeps it in its tooltip
    /// field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string aTooltip) { } }

    /// <summary>
    /// The bounds are dropped here, whereas Unity's RangeAttribute keeps them in its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float aMin, float aMax) { } }

    /// <summary>
    /// The required type is dropped here, whereas Unity's attribute keeps it in m_Type0 so that
    /// AddComponent can add that component first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type aType) { } }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type aType)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(aType, out fields)) return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            for (Type type = aType; type != null && type.Assembly != typeof(Serialization).Assembly && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializable(field.FieldType)) found.Add(field);
                }
            }
            fields = found.ToArray();
            s_Fields[aType] = fields;
            return fields;
        }

        static bool IsList(Type aType) { return aType.IsGenericType && aType.GetGenericTypeDefinition() == typeof(List<>); }

        static Type ElementType(Type aType) { return aType.IsArray ? aType.GetElementType() : aType.GetGenericArguments()[0]; }

        static bool IsSerializable(Type aType)
        {
            if (aType.IsPrimitive || aType.IsEnum || aType == typeof(string) || typeof(Object).IsAssignableFrom(aType)) return true;
            if (aType.IsArray || IsList(aType))
            {
                Type element = ElementType(aType);
                return !element.IsArray && !IsList(element) && IsSerializable(element);
            }
            if (typeof(Delegate).IsAssignableFrom(aType) || aType.IsInterface || aType.IsAbstract) return false;
            if (aType.Assembly == typeof(object).Assembly) return false;
            return aType.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Serializable class and list fields that are null get a new, empty value, as after the engine deserializes, down the data.</summary>
        internal static void FillDefaults(object aTarget, int aDepth = 0)
        {
            // Nesting stops after depth 7 here, whereas Unity's own serialization depth limit is
            // 10.
            if (aDepth > 7) return;
            foreach (FieldInfo field in SerializedFields(aTarget.GetType()))
            {
                Type type = field.FieldType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) continue;
                object value = field.GetValue(aTarget);
                if (value == null)
                {
                    if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (IsList(type)) value = Activator.CreateInstance(type);
                    else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) value = Activator.CreateInstance(type, true);
                    else continue;
                    field.SetValue(aTarget, value);
                }
                if (value is IList)
                {
                    foreach (object item in (IList)value) if (item != null && !item.GetType().IsPrimitive && !(item is string) && !(item is Object)) FillDefaults(item, aDepth + 1);
                }
                else if (!type.IsValueType) FillDefaults(value, aDepth + 1);
            }
        }

        internal static void CopyFields(object aSource, object aTarget, Dictionary<Object, Object> aMap)
        {
            foreach (FieldInfo field in SerializedFields(aSource.GetType()).Concat(EngineFields(aSource.GetType()))) field.SetValue(aTarget, CopyValue(field.GetValue(aSource), aMap));
        }

        /// <summary>What is set on the engine's own components (a camera's size, a behaviour's enabled, a widget's text): their fields below Component.</summary>
        static IEnumerable<FieldInfo> EngineFields(Type aType)
        {
            for (Type type = aType; type != null && type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                if (type.Assembly != typeof(Serialization).Assembly) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) if (!field.IsInitOnly) yield return field;
            }
        }

        static object CopyValue(object aValue, Dictionary<Object, Object> aMap)
        {
            if (aValue == null) return null;
            Object reference = aValue as Object;
            if (!ReferenceEquals(reference, null))
            {
                Object copy;
                return aMap.TryGetValue(reference, out copy) ? copy : reference;
            }
            Type type = aValue.GetType();
            if (type.IsValueType || type == typeof(string)) return aValue;
            if (type.IsArray)
            {
                Array source = (Array)aValue;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(CopyValue(source.GetValue(i), aMap), i);
                return array;
            }
            if (IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)aValue) list.Add(CopyValue(item, aMap));
                return list;
            }
            object result = Activator.CreateInstance(type, true);
            CopyFields(aValue, result, aMap);
            return result;
        }

        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            Converters = { new ObjectReferenceConverter() },
        });

        /// <summary>Reads a data asset: {"m_Script": "Full.Type.Name", field: value, ...}.</summary>
        internal static Object ReadAsset(string aJson, string aName)
        {
            // Unity stores data assets as YAML, where m_Script refers to a script asset. This stub
            // reads JSON and takes m_Script as a full type name.
            JObject data = JObject.Parse(aJson);
            string typeName = (string)data["m_Script"];
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null) throw new InvalidDataException("Unknown asset type '" + typeName + "'.");
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = aName;
            foreach (FieldInfo field in SerializedFields(type))
            {
                JToken token;
                if (data.TryGetValue(field.Name, out token)) field.SetValue(asset, token.ToObject(field.FieldType, s_Serializer));
            }
            FillDefaults(asset);
            ISerializationCallbackReceiver receiver = asset as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnAfterDeserialize();
            Engine.Send(asset, "OnEnable");
            return asset;
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type aObjectType)
            {
                return SerializedFields(aObjectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo aMember, MemberSerialization aMemberSerialization)
            {
                JsonProperty property = base.CreateProperty(aMember, aMemberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        /// <summary>A reference to another asset is written as its resources path.</summary>
        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type aType) { return typeof(Object).IsAssignableFrom(aType); }
            public override bool CanWrite { get { return false; } }

            public override object ReadJson(JsonReader aReader, Type aType, object aExisting, JsonSerializer aSerializer)
            {
                return aReader.TokenType == JsonToken.String ? Resources.Load((string)aReader.Value, aType) : null;
            }

            public override void WriteJson(JsonWriter aWriter, object aValue, JsonSerializer aSerializer) { throw new NotSupportedException(); }
        }
    }
}
