/*
 * Exposes this assembly's reflection handle, name and version, and runs a one-time initialization
 * that initializes the JSON serialization assembly and logs the version.
 */
using System.Reflection;

using Snowstorm.Serialization.Json;
using allalor.common.atomic;
using allalor.common.log;

namespace com.garrarel.snowstorm.versioning {
	public static class VersioningAssembly {

		public static readonly Assembly AssemblyReference = typeof(VersioningAssembly).Assembly;
		public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
		public static readonly System.Version AssemblyVersion = AssemblyName.Version;

		private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

		public static void Initialize() {
			// Only the call that flips the flag from false to true goes on, so repeated or
			// concurrent calls skip the work.
			if(!IsInitialized.CompareAndSet(false, true))
				return;

			JsonSerializationAssembly.Initialize();

			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
	}
}
