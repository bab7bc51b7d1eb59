/*
 * Forwards application log calls to a log4net ILogger at five levels, and each level method is
 * compiled away unless a matching LOG_ symbol is defined where it is called. The constructor picks
 * the ILog, falling back to a root logger, and takes its underlying ILogger. It also registers a
 * renderer for LogMessageWithContext, so the overloads that take a Unity Object can pass it along
 * with the message. Every logging method passes mCallerStackBoundaryDeclaringType to ILogger.Log
 * so log4net can find the real caller's stack frame. The Is…Enabled properties read the runtime
 * level settings from the ILog, and Suspend and Resume are passed on to the ILogger.
 */
using System;
using System.Diagnostics; 
using BelmeZa.Extension.Dotnet;
using log4net;
using log4net.Core;
using UnityEngine;
using Object = UnityEngine.Object;

// Disable warning for missing XML comment
#pragma warning disable 1591

namespace BelmeZa
{
	/// <summary>
	/// Wrapper for Log4Net to make it possible to replace this with
	/// a different logging engine for logging.
	/// This wrapper also filters debug and info logs from release builds.
	/// </summary>
	public class LogWrapper
	{
		#region Variables

		/// <summary>
		/// This is the actual logger that is wrapped.
		/// </summary>
		ILog mLog = null;

		/// <summary>
		/// This is the actual logger that is wrapped.
		/// </summary>
		ILogger mLogger = null;

		/// <summary>
		/// The class type that is used for log
		/// </summary>
		Type mCallerStackBoundaryDeclaringType = typeof (LogWrapper);

		#endregion

		#region Private API

		/// <summary>
		/// Only allow private default constructor
		/// </summary>
		LogWrapper()
		{
		}

		#endregion

		#region Public API

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aLog">An ILog object that is used for logging</param>
		public LogWrapper(ILog aLog)
		{
			// When aLog is null, a logger named "root" is fetched from the repository looked up by
			// the assembly that GetAssemblyExt returns for mCallerStackBoundaryDeclaringType. No
			// caller can set that property before this line runs, so here it is always
			// LogWrapper's own type.
			mLog = aLog ?? LogManager.GetLogger(mCallerStackBoundaryDeclaringType.GetAssemblyExt(), "root");
			// The cast requires the ILog to also implement ILoggerWrapper, otherwise construction
			// throws InvalidCastException. Logging methods write through this ILogger rather than
			// mLog so they can pass their own Level and boundary type on each call.
			mLogger = ((ILoggerWrapper) mLog).Logger;
			// Registers the renderer in the repository of the wrapped logger, so
			// LogMessageWithContext messages from the context overloads are turned into text by it
			// instead of the default renderer. The registration applies to the whole repository
			// and is done again by every new LogWrapper.
			mLogger.Repository.RendererMap.Put(typeof(LogMessageWithContext), new LogMessageWithContextRenderer());
		}

		/// <summary>
		/// log4net treats the frame just above the last frame of this type as the caller for
		/// location info such as method, file and line. A class that wraps LogWrapper can set its
		/// own type here so the reported caller is the code that calls that class. A new value
		/// affects only later log calls, not the logger already chosen in the constructor.
		/// </summary>
		public Type CallerStackBoundaryDeclaringType
		{
			get { return mCallerStackBoundaryDeclaringType; }
			set { mCallerStackBoundaryDeclaringType = value; }
		}

		/// <summary>
		/// Gives internal read only access to the actual ILog implementation.
		/// </summary>
		internal ILog Log
		{
			get { return mLog; }
		}

		/// <summary>
		/// Gives internal read only access to the actual ILogger implementation.
		/// </summary>
		internal ILogger Logger
		{
			get { return mLogger; }
		}

		#region Debug
		/// <summary>
		/// The Conditional attributes remove every call to this method, argument evaluation
		/// included, from callers compiled without LOG_ALL or LOG_DEBUG. Each higher level adds its
		/// own symbol to the list: Info adds LOG_INFO, Warn LOG_WARN, Error LOG_ERROR and Fatal
		/// LOG_FATAL. So defining only LOG_WARN keeps Warn, Error and Fatal calls and drops Debug
		/// and Info. Calls that remain are still filtered at runtime by the level log4net is
		/// configured with.
		/// </summary>
		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG")]
		public void Debug(object aMessage)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, aMessage, null);
		}

		/// <summary>
		/// The exception goes to log4net apart from the message, so layouts and appenders can write
		/// its details. Passing null gives the same result as the one-argument overload.
		/// </summary>
		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Debug(object aMessage, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, aMessage, aException);
		}

		/// <summary>
		/// The message is formatted before log4net checks whether Debug is enabled, so the
		/// formatting cost is paid even when the level is switched off at runtime. A null format,
		/// or a placeholder index beyond the arguments, throws here in the caller rather than
		/// inside log4net.
		/// </summary>
		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, string.Format(aFormat, aArgs), null);
		}

		/// <summary>
		/// Calls with one to three arguments bind to these fixed-arity overloads instead of the
		/// params version, which would need an object array for every call.
		/// </summary>
		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void DebugFormat(string aFormat, object aArg0)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, string.Format(aFormat, aArg0), null);
		}

		/// <summary>
		/// For example DebugFormat("{0} of {1}", 3, 5) binds here and logs the string "3 of 5" at
		/// Debug level.
		/// </summary>
		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, object aArg0, object aArg1)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, string.Format(aFormat, aArg0, aArg1), null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void DebugFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, string.Format(aFormat, aArg0, aArg1, aArg2),
				null);
		}

		/// <summary>
		/// aProvider controls culture-specific formatting of the arguments, such as numbers and
		/// dates; the overloads without it use the current culture.
		/// </summary>
		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void DebugFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, string.Format(aProvider, aFormat, aArgs), null);
		}

		/// <summary>
		/// The message and the Unity Object are wrapped together in a LogMessageWithContext, and
		/// that wrapper is what log4net receives as the message object. Appenders therefore see the
		/// wrapper, and the renderer registered in the constructor turns it into text.
		/// </summary>
		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Debug(object aMessage, Object aContext)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, new LogMessageWithContext(aMessage, aContext),
				null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG")]
		public void Debug(object aMessage, Object aContext, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Debug, new LogMessageWithContext(aMessage, aContext),
				aException);
		}
		#endregion

		#region Info
		/// <summary>
		/// Same forwarding as the Debug group, at Info level, kept in builds that define LOG_INFO,
		/// LOG_DEBUG or LOG_ALL.
		/// </summary>
		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Info(object aMessage)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, aMessage, null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Info(object aMessage, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, aMessage, aException);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, string.Format(aFormat, aArgs), null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_INFO"), Conditional("LOG_DEBUG")]
		public void InfoFormat(string aFormat, object aArg0)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, string.Format(aFormat, aArg0), null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_INFO"), Conditional("LOG_ALL")]
		public void InfoFormat(string aFormat, object aArg0, object aArg1)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, string.Format(aFormat, aArg0, aArg1), null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, string.Format(aFormat, aArg0, aArg1, aArg2),
				null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void InfoFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, string.Format(aProvider, aFormat, aArgs), null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Info(object aMessage, Object aContext)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, new LogMessageWithContext(aMessage, aContext),
				null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_INFO"), Conditional("LOG_DEBUG")]
		public void Info(object aMessage, Object aContext, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Info, new LogMessageWithContext(aMessage, aContext),
				aException);
		}
		#endregion

		#region Warn
		/// <summary>
		/// Kept when LOG_WARN, or the symbol of any lower level, is defined. For example, a build
		/// with only LOG_INFO keeps Info, Warn, Error and Fatal calls.
		/// </summary>
		[Conditional("LOG_INFO"), Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_WARN")]
		public void Warn(object aMessage)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, aMessage, null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void Warn(object aMessage, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, aMessage, aException);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void WarnFormat(string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, string.Format(aFormat, aArgs), null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_WARN"), Conditional("LOG_ALL"), Conditional("LOG_INFO")]
		public void WarnFormat(string aFormat, object aArg0)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, string.Format(aFormat, aArg0), null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_INFO")]
		public void WarnFormat(string aFormat, object aArg0, object aArg1)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, string.Format(aFormat, aArg0, aArg1), null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_INFO")]
		public void WarnFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, string.Format(aFormat, aArg0, aArg1, aArg2),
				null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_WARN"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL")]
		public void WarnFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, string.Format(aProvider, aFormat, aArgs), null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_WARN"), Conditional("LOG_INFO")]
		public void Warn(object aMessage, Object aContext)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, new LogMessageWithContext(aMessage, aContext),
				null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_INFO"), Conditional("LOG_ALL"), Conditional("LOG_WARN")]
		public void Warn(object aMessage, Object aContext, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Warn, new LogMessageWithContext(aMessage, aContext),
				aException);
		}
		#endregion

		#region Error
		/// <summary>
		/// Error calls are dropped only when none of LOG_ALL, LOG_DEBUG, LOG_INFO, LOG_WARN or
		/// LOG_ERROR is defined. A build that defines only LOG_FATAL keeps just the Fatal group.
		/// </summary>
		[Conditional("LOG_DEBUG"), Conditional("LOG_ERROR"), Conditional("LOG_INFO"), Conditional("LOG_ALL"),
		 Conditional("LOG_WARN")]
		public void Error(object aMessage)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, aMessage, null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_INFO"), Conditional("LOG_ERROR"),
		 Conditional("LOG_WARN")]
		public void Error(object aMessage, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, aMessage, aException);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_ERROR"), Conditional("LOG_DEBUG"), Conditional("LOG_WARN"),
		 Conditional("LOG_INFO")]
		public void ErrorFormat(string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, string.Format(aFormat, aArgs), null);
		}

		[Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_ERROR"), Conditional("LOG_WARN"),
		 Conditional("LOG_INFO")]
		public void ErrorFormat(string aFormat, object aArg0)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, string.Format(aFormat, aArg0), null);
		}

		[Conditional("LOG_ERROR"), Conditional("LOG_ALL"), Conditional("LOG_DEBUG"), Conditional("LOG_WARN"),
		 Conditional("LOG_INFO")]
		public void ErrorFormat(string aFormat, object aArg0, object aArg1)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, string.Format(aFormat, aArg0, aArg1), null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ERROR"), Conditional("LOG_INFO"), Conditional("LOG_DEBUG"),
		 Conditional("LOG_ALL")]
		public void ErrorFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, string.Format(aFormat, aArg0, aArg1, aArg2),
				null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ERROR"), Conditional("LOG_DEBUG"), Conditional("LOG_INFO"),
		 Conditional("LOG_ALL")]
		public void ErrorFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, string.Format(aProvider, aFormat, aArgs), null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_ALL"), Conditional("LOG_WARN"), Conditional("LOG_DEBUG"),
		 Conditional("LOG_ERROR")]
		public void Error(object aMessage, Object aContext)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, new LogMessageWithContext(aMessage, aContext),
				null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ERROR"), Conditional("LOG_ALL"), Conditional("LOG_INFO"),
		 Conditional("LOG_DEBUG")]
		public void Error(object aMessage, Object aContext, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Error, new LogMessageWithContext(aMessage, aContext),
				aException);
		}
		#endregion

		#region Fatal
		/// <summary>
		/// Fatal accepts all six LOG_ symbols, so any one of them keeps these calls. A build that
		/// defines none of them drops the calls to every level method of this class.
		/// </summary>
		[Conditional("LOG_INFO"), Conditional("LOG_ALL"), Conditional("LOG_WARN"), Conditional("LOG_DEBUG"),
		 Conditional("LOG_FATAL"), Conditional("LOG_ERROR")]
		public void Fatal(object aMessage)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, aMessage, null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_INFO"), Conditional("LOG_FATAL"),
		 Conditional("LOG_ERROR"), Conditional("LOG_WARN")]
		public void Fatal(object aMessage, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, aMessage, aException);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_ERROR"), Conditional("LOG_FATAL"),
		 Conditional("LOG_WARN"), Conditional("LOG_INFO")]
		public void FatalFormat(string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, string.Format(aFormat, aArgs), null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_FATAL"),
		 Conditional("LOG_ERROR"), Conditional("LOG_WARN")]
		public void FatalFormat(string aFormat, object aArg0)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, string.Format(aFormat, aArg0), null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ERROR"), Conditional("LOG_FATAL"), Conditional("LOG_DEBUG"),
		 Conditional("LOG_INFO"), Conditional("LOG_ALL")]
		public void FatalFormat(string aFormat, object aArg0, object aArg1)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, string.Format(aFormat, aArg0, aArg1), null);
		}

		[Conditional("LOG_WARN"), Conditional("LOG_ERROR"), Conditional("LOG_ALL"), Conditional("LOG_FATAL"),
		 Conditional("LOG_INFO"), Conditional("LOG_DEBUG")]
		public void FatalFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, string.Format(aFormat, aArg0, aArg1, aArg2),
				null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_FATAL"),
		 Conditional("LOG_ERROR"), Conditional("LOG_WARN")]
		public void FatalFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, string.Format(aProvider, aFormat, aArgs), null);
		}

		[Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_FATAL"), Conditional("LOG_INFO"),
		 Conditional("LOG_ERROR"), Conditional("LOG_WARN")]
		public void Fatal(object aMessage, Object aContext)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, new LogMessageWithContext(aMessage, aContext),
				null);
		}

		[Conditional("LOG_INFO"), Conditional("LOG_DEBUG"), Conditional("LOG_ALL"), Conditional("LOG_WARN"),
		 Conditional("LOG_FATAL"), Conditional("LOG_ERROR")]
		public void Fatal(object aMessage, Object aContext, Exception aException)
		{
			mLogger.Log(mCallerStackBoundaryDeclaringType, Level.Fatal, new LogMessageWithContext(aMessage, aContext),
				aException);
		}
		#endregion
		#endregion

		#region IsLevelEnabled properties
		/// <summary>
		/// Exposes IsDebugEnabled
		/// </summary>
		public bool IsDebugEnabled
		{
			// These properties have no Conditional attribute, so they report log4net's runtime
			// settings even in builds where the matching calls are compiled out. A caller can
			// check them to skip building an expensive message, but true does not mean a Debug
			// call is present in that build.
			get { return mLog.IsDebugEnabled; }
		}

		/// <summary>
		/// Exposes IsInfoEnabled
		/// </summary>
		public bool IsInfoEnabled
		{
			get { return mLog.IsInfoEnabled; }
		}

		/// <summary>
		/// Exposes IsWarnEnabled
		/// </summary>
		public bool IsWarnEnabled
		{
			get { return mLog.IsWarnEnabled; }
		}

		/// <summary>
		/// Exposes IsErrorEnabled
		/// </summary>
		public bool IsErrorEnabled
		{
			get { return mLog.IsErrorEnabled; }
		}

		/// <summary>
		/// Exposes IsFatalEnabled
		/// </summary>
		public bool IsFatalEnabled
		{
			get { return mLog.IsFatalEnabled; }
		}
		#endregion

		/// <summary>
		/// Suspend writing (ILogger pass through)
		/// </summary>
		public void Suspend()
		{
			// Passed unchanged to the ILogger taken in the constructor; Resume below is its
			// counterpart.
			mLogger.Suspend();
		}

		/// <summary>
		/// Resume writing (ILogger pass through)
		/// </summary>
		public void Resume()
		{
			mLogger.Resume();
		}
	}
}
