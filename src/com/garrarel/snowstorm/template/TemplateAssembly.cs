using com.garrarel.snowstorm.versioning;
using allalor.common.atomic;
using allalor.common.log;
using System.Reflection;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// This class provides information about this assembly.
	/// </summary>
	public static class TemplateAssembly
	{
		/// <summary>
		/// An assembly reference to this assembly.
		/// </summary>
		public static readonly Assembly		AssemblyReference						= typeof(TemplateAssembly).Assembly;
		/// <summary>
		/// The AssemblyName object of this assembly.
		/// </summary>
		public static readonly AssemblyName	AssemblyName							= AssemblyReference.GetNameSafe();
		/// <summary>
		/// The System.Version object this assembly.
		/// </summary>
		public static readonly System.Version	AssemblyVersion							= AssemblyName.Version;

		/// <summary>
		/// The compare-and-set means only the first caller runs initialization, even under
		/// concurrent calls.
		/// </summary>
		private static readonly AtomicBoolean	IsInitialized							= new AtomicBoolean(false);

		public static void Initialize()
		{
			if (!IsInitialized.CompareAndSet(false, true)) return;
			// The versioning assembly is initialized before the log line, so its setup happens
			// first.
			VersioningAssembly.Initialize();

			Log.Info("'{0}' initialized at version {1}.", AssemblyName.Name, AssemblyVersion);
		}
	}
}
