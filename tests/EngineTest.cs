using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Each test starts and ends with an empty game world, and sees what reached the engine log.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineHost.Reset();
        LogCapture.Entries.Clear();
        Application.version = "1.0.0.0";
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
    }

    /// <summary>The engine log's messages since the test began, as "Type: message".</summary>
    protected static List<string> m_Log { get { return LogCapture.Entries.Select(e => e.Type + ": " + e.Message).ToList(); } }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        if (System.IO.Directory.Exists(Application.persistentDataPath)) System.IO.Directory.Delete(Application.persistentDataPath, true);
    }
}

/// <summary>Sits in front of the engine's log handler from the start, keeping each message with its context.</summary>
public sealed class LogCapture : ILogHandler
{
    public static readonly List<(LogType Type, UnityEngine.Object Context, string Message)> Entries = new List<(LogType, UnityEngine.Object, string)>();
    readonly ILogHandler m_Next;

    LogCapture(ILogHandler aNext) { m_Next = aNext; }

    [ModuleInitializer]
    internal static void Install() { Debug.unityLogger.logHandler = new LogCapture(Debug.unityLogger.logHandler); }

    public void LogFormat(LogType aType, UnityEngine.Object aContext, string aFormat, params object[] aArgs)
    {
        Entries.Add((aType, aContext, string.Format(aFormat, aArgs)));
        m_Next.LogFormat(aType, aContext, aFormat, aArgs);
    }

    public void LogException(Exception aException, UnityEngine.Object aContext)
    {
        Entries.Add((LogType.Exception, aContext, aException.Message));
        m_Next.LogException(aException, aContext);
    }
}
