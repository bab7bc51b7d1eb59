using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each test starts and ends with an empty game world, and sees what the engine log received.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> m_Log = new List<string>();

    protected EngineTest()
    {
        EngineHost.Reset();
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string aCondition, string aStackTrace, LogType aType)
    {
        m_Log.Add(aType + ": " + aCondition);
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
    }
}
