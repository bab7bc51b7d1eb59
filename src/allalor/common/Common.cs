using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace allalor.common.patterns
{
	/// <summary>
	/// One instance of T, made on first use through its private or protected constructor.
	/// </summary>
	public abstract class Singleton<T> where T : class
	{
		private static readonly Lazy<T> _instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

		public static T Instance
		{
			get { return _instance.Value; }
		}
	}
}

namespace allalor.common.atomic
{
	public class AtomicBoolean
	{
		private int _value;

		public AtomicBoolean(bool value)
		{
			_value = value ? 1 : 0;
		}

		/// <summary>
		/// Sets the value to update if it is expected, in one step; true when it was.
		/// </summary>
		public bool CompareAndSet(bool expected, bool update)
		{
			int expectedValue = expected ? 1 : 0;
			return Interlocked.CompareExchange(ref _value, update ? 1 : 0, expectedValue) == expectedValue;
		}
	}
}

namespace allalor.common.log
{
	/// <summary>
	/// The library's log, through log4net.
	/// </summary>
	public static class Log
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(Log));

		public static void Info(string format, params object[] args)
		{
			_log.InfoFormat(format, args);
		}

		public static void Error(string format, params object[] args)
		{
			_log.ErrorFormat(format, args);
		}

		public static void Fatal(string format, params object[] args)
		{
			_log.FatalFormat(format, args);
		}
	}

	public static class AssemblyExtension
	{
		/// <summary>
		/// The assembly's name, even where GetName is not allowed.
		/// </summary>
		public static AssemblyName GetNameSafe(this Assembly assembly)
		{
			try {
				return assembly.GetName();
			} catch(System.Security.SecurityException) {
				return new AssemblyName(assembly.FullName);
			}
		}
	}
}

namespace allalor.common.typeregistry
{
	/// <summary>
	/// Marks a class whose data comes from the server: TypeRegistry knows it by its class name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class RemoteClassAttribute : Attribute
	{
	}

	/// <summary>
	/// The classes marked with a RemoteClassAttribute, by the full class name a census gives as
	/// canonical name.
	/// </summary>
	public static class TypeRegistry
	{
		private static readonly object _padlock = new object();
		private static Dictionary<string, Type> _types = new Dictionary<string, Type>();
		private static int _assemblyCount;

		private static Dictionary<string, Type> Types
		{
			get
			{
				lock(_padlock) {
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					if(assemblies.Length != _assemblyCount) {
						_assemblyCount = assemblies.Length;
						_types = assemblies.Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
							.Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(RemoteClassAttribute), true))
							.ToDictionary(t => t.FullName);
					}
					return _types;
				}
			}
		}

		/// <summary>
		/// The name the type is registered under, or null.
		/// </summary>
		public static string GetRegisteredClassName(Type type)
		{
			return Types.ContainsKey(type.FullName) ? type.FullName : null;
		}

		/// <summary>
		/// The registered type of that name, or null.
		/// </summary>
		public static Type GetTypeFromClassName(string className)
		{
			Type type;
			return className != null && Types.TryGetValue(className, out type) ? type : null;
		}
	}
}
