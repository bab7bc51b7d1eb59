/*
 * Deserializes JSON with Newtonsoft.Json while honoring FullSerializer's fsProperty attribute.
 * FromJson first makes sure the shared settings exist, whose resolver renames a marked member and
 * lets it be set through a non-public setter.
 */
using System;
using System.Reflection;
using FullSerializer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Snowstorm.Serialization.Json {
	public static class JsonSerializationAssembly {
		private static readonly object _padlock = new object();

		internal static JsonSerializerSettings Settings { get; private set; }

		/// <summary>
		/// Sets up the serializer: keys named by [fsProperty], and members with a non-public setter
		/// filled too.
		/// </summary>
		public static void Initialize() {
			// The lock and the null check build the settings only once, even when several threads
			// call FromJson together.
			lock(_padlock) {
				if(Settings == null) {
					Settings = new JsonSerializerSettings { ContractResolver = new FsPropertyResolver() };
				}
			}
		}

		private sealed class FsPropertyResolver : DefaultContractResolver {
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				fsProperty attribute = member.GetCustomAttribute<fsProperty>(true);
				if(attribute != null) {
					if(!string.IsNullOrEmpty(attribute.Name)) property.PropertyName = attribute.Name;
					PropertyInfo info = member as PropertyInfo;
					// Fields stay writable, and a property is writable only if it has a setter of
					// any visibility; unmarked members keep the default resolver's rules.
					property.Writable = info == null || info.GetSetMethod(true) != null;
				}
				return property;
			}
		}
	}

	public static class Json {
		public static T FromJson<T>(string json) {
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type) {
			JsonSerializationAssembly.Initialize();
			return JsonConvert.DeserializeObject(json, type, JsonSerializationAssembly.Settings);
		}
	}
}
