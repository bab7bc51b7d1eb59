/*
 * Checks the logging layer end to end: LogWrapper forwarding each level and its context to a
 * log4net logger, UnityDebugAppender turning log4net events into engine log entries, and the CSV
 * renderers that turn snapshot objects into text. Each test builds its own logger through
 * NewLogger, so events from one test never reach another test's appender. Render drives a renderer
 * directly and normalizes line endings, so the expected strings can use \n only. The last test
 * covers TriStateBool's conversion rules.
 */
using System;
using System.IO;
using System.Linq;
using BelmeZa;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.ObjectRenderer;
using log4net.Repository;
using UnityEngine;
using Xunit;

public class LoggingTests : EngineTest
{
    /// <summary>
    /// Creates a repository under a fresh GUID name, so every call gets its own hierarchy;
    /// configuring it with the one appender and taking the "Game" logger from that repository sends
    /// everything logged to aAppender alone.
    /// </summary>
    static ILog NewLogger(IAppender aAppender)
    {
        ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
        BasicConfigurator.Configure(repository, aAppender);
        return LogManager.GetLogger(repository.Name, "Game");
    }

    [Fact]
    public void LogWrapperPassesEachLevelToLog4Net()
    {
        MemoryAppender memory = new MemoryAppender();
        LogWrapper wrapper = new LogWrapper(NewLogger(memory));
        GameObject context = new GameObject("Context");

        wrapper.Debug("d");
        wrapper.InfoFormat("i{0}", 1);
        wrapper.Warn("w", context);
        wrapper.ErrorFormat("e{0}{1}", 1, 2);
        wrapper.Fatal("f", new InvalidOperationException());

        // The appender keeps events in call order, so the asserted arrays line up one to one with
        // the five calls above.
        LoggingEvent[] events = memory.GetEvents();
        Assert.Equal(new[] { Level.Debug, Level.Info, Level.Warn, Level.Error, Level.Fatal }, events.Select(e => e.Level));
        // The format calls are expanded before they reach log4net: "i{0}" with 1 gives "i1", and
        // "e{0}{1}" with 1, 2 gives "e12".
        Assert.Equal(new[] { "d", "i1", "w", "e12", "f" }, events.Select(e => e.RenderedMessage));
        // Location information must name the caller and not LogWrapper, so every event reports
        // this test class.
        Assert.All(events, e => Assert.Equal(typeof(LoggingTests).FullName, e.LocationInformation.ClassName));
        // A call with a context wraps the message in LogMessageWithContext, which carries the very
        // same GameObject instance.
        Assert.Same(context, ((LogMessageWithContext)events[2].MessageObject).Context);
        Assert.IsType<InvalidOperationException>(events[4].ExceptionObject);

        Assert.True(wrapper.IsDebugEnabled && wrapper.IsFatalEnabled);
        // While suspended, the wrapper reports its levels as disabled and drops messages; the
        // count of five below proves that the Error call made in between was never recorded.
        wrapper.Suspend();
        Assert.False(wrapper.IsInfoEnabled);
        wrapper.Error("lost");
        wrapper.Resume();
        Assert.True(wrapper.IsWarnEnabled && wrapper.IsErrorEnabled);
        Assert.Equal(5, memory.GetEvents().Length);

        // A wrapper built from null must still accept calls without throwing.
        Assert.Null(Record.Exception(() => new LogWrapper(null).Info("to the root logger")));
    }

    [Fact]
    public void UnityDebugAppenderWritesToTheEngineLogByLevelCroppedWithContext()
    {
        // The pattern puts the level name before the message, which is why the expected messages
        // read like "WARN c".
        UnityDebugAppender appender = new UnityDebugAppender { Layout = new PatternLayout("%level %message") };
        // The appender's options are activated before it is attached to the repository.
        appender.ActivateOptions();
        ILog log = NewLogger(appender);
        // Registering the renderer in this repository's map makes an RDataSnapshot message render
        // through RDataSnapshotCsvRenderer.
        log.Logger.Repository.RendererMap.Put(typeof(RDataSnapshot), new RDataSnapshotCsvRenderer());
        GameObject context = new GameObject("Context");

        log.Debug("a");
        log.Info("b");
        log.Warn("c");
        // Logging through LogWrapper with a context is the only way a GameObject reaches an engine
        // log entry; the plain log calls leave Context null.
        new LogWrapper(log).Error(new RDataSnapshot { RefCountTotal = 3 }, context);
        // A message exactly MAX_MESSAGE_LENGTH long is too long once "FATAL " is put in front of
        // it, so it is split into two entries.
        log.Fatal(new string('x', LogMessageUtils.MAX_MESSAGE_LENGTH));

        // Debug and Info map to LogType.Log, Warn to Warning, and Error and Fatal to Error; five
        // calls give six entries because the Fatal message is cropped into two.
        Assert.Equal(new[] { LogType.Log, LogType.Log, LogType.Warning, LogType.Error, LogType.Error, LogType.Error }, LogCapture.Entries.Select(e => e.Type));
        Assert.Equal("WARN c", LogCapture.Entries[2].Message);
        Assert.Same(context, LogCapture.Entries[3].Context);
        // The snapshot's flags are None, so only the header and the reference-total line are
        // rendered.
        Assert.Equal("ERROR RDATA SNAPSHOT (None)\nTotal References on RDatas;3\n", LogCapture.Entries[3].Message);
        Assert.Null(LogCapture.Entries[2].Context);
        // The first piece is cut at the maximum length; the second holds only the x characters the
        // prefix pushed past it, six here, with no level prefix of its own.
        Assert.Equal(LogMessageUtils.MAX_MESSAGE_LENGTH, LogCapture.Entries[4].Message.Length);
        Assert.Equal(new string('x', "FATAL ".Length), LogCapture.Entries[5].Message);
    }

    /// <summary>
    /// Renders with a fresh, empty RendererMap and turns CRLF into LF, so the expected strings
    /// don't depend on the platform's newline.
    /// </summary>
    static string Render(IObjectRenderer aRenderer, object aObject)
    {
        StringWriter writer = new StringWriter();
        aRenderer.RenderObject(new RendererMap(), aObject, writer);
        return writer.ToString().Replace("\r\n", "\n");
    }

    [Fact]
    public void MemorySnapshotRendersAsCsvForEachFlagCombination()
    {
        // Mono adds the used and heap size lines, and Objects adds a MEMORY column to both tables.
        MemorySnapshot snapshot = new MemorySnapshot { Flags = SnapshotFlags.Mono | SnapshotFlags.Objects, MonoUsedSize = 10, MonoHeapSize = 20 };
        MemoryClassDetails textures = new MemoryClassDetails { Type = "Texture", Count = 1, Memory = 64 };
        textures.Instances.Add(new MemoryObjectDetails { Type = "Texture2D", Name = "icon", InstanceId = 255, Memory = 64 });
        snapshot.ClassDetails.Add(textures);
        IObjectRenderer renderer = new MemorySnapshotCsvRenderer();

        // InstanceId 255 is printed as eight hex digits, 0x000000FF, and sections are separated by
        // a blank line.
        Assert.Equal("MEMORY SNAPSHOT (Mono, Objects)\nMono Used Size;10\nMono Heap Size;20\n\nTYPE;COUNT;MEMORY\nTexture;1;64\n\n" +
            "SUPERCLASS;TYPE;NAME;INSTANCE ID;MEMORY\nTexture;Texture2D;icon;0x000000FF;64\n", Render(renderer, snapshot));
        snapshot.Flags = SnapshotFlags.None;
        // With no flags, the size lines go and the MEMORY columns are dropped from both tables,
        // while the class and instance rows stay.
        Assert.Equal("MEMORY SNAPSHOT (None)\nTYPE;COUNT\nTexture;1\n\nSUPERCLASS;TYPE;NAME;INSTANCE ID\nTexture;Texture2D;icon;0x000000FF\n", Render(renderer, snapshot));
    }

    [Fact]
    public void RDataSnapshotRendersAsCsvForEachFlagCombination()
    {
        // Together the three flags add the total memory line, the details table and its MEMORY
        // column; the next two cases take them away again.
        RDataSnapshot snapshot = new RDataSnapshot { Flags = SnapshotFlags.RDataMemorySnapshot | SnapshotFlags.RDataDetailsSnapshot | SnapshotFlags.RDataDetailsMemorySnapshot, RefCountTotal = 3 };
        snapshot.RDataDetails.Add(new RDataDetails { Type = "GameObject", Name = "Mob", Path = "Prefabs/Mob", Count = 3, Loaded = true });
        IObjectRenderer renderer = new RDataSnapshotCsvRenderer();

        Assert.Equal("RDATA SNAPSHOT (RDataMemorySnapshot, RDataDetailsSnapshot, RDataDetailsMemorySnapshot)\nTotal References on RDatas;3\nTotal RData Memory;0\n\n" +
            "TYPE;NAME;PATH;COUNT;MEMORY;LOADED\nGameObject;Mob;Prefabs/Mob;3;0;True\n", Render(renderer, snapshot));
        snapshot.Flags = SnapshotFlags.RDataDetailsSnapshot;
        // Details alone give the table without a MEMORY column and with no blank line before it.
        Assert.Equal("RDATA SNAPSHOT (RDataDetailsSnapshot)\nTotal References on RDatas;3\nTYPE;NAME;PATH;COUNT;LOADED\nGameObject;Mob;Prefabs/Mob;3;True\n", Render(renderer, snapshot));
        snapshot.Flags = SnapshotFlags.None;
        // With no flags, only the header and the reference total remain, matching what the
        // appender test logs.
        Assert.Equal("RDATA SNAPSHOT (None)\nTotal References on RDatas;3\n", Render(renderer, snapshot));
    }

    [Fact]
    public void RendererSkeletonHandlesNullWrongTypesAndFailures()
    {
        IObjectRenderer renderer = new RDataSnapshotCsvRenderer();
        // null renders as "(null)" instead of throwing.
        Assert.Equal("(null)", Render(renderer, null));
        // An object of another type falls back to the default renderer, after a notice that names
        // the renderer's type and the object's type; 42 then prints as "42".
        Assert.Equal(typeof(RDataSnapshotCsvRenderer) + " can't render an object of type System.Int32. Using default renderer instead:\n42", Render(renderer, 42));
        // A null details list under a flag that needs it must not escape as an exception, and the
        // header is still written.
        RDataSnapshot broken = new RDataSnapshot { Flags = SnapshotFlags.RDataDetailsSnapshot, RDataDetails = null };
        Assert.StartsWith("RDATA SNAPSHOT", Render(renderer, broken));
        // A null RendererMap is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => renderer.RenderObject(null, 1, new StringWriter()));
    }

    [Fact]
    public void TriStateBoolConvertsOnlyWhenDefined()
    {
        Assert.True(TriStateBool.True.ToBool());
        Assert.False(TriStateBool.False.ToBool());
        Assert.True(TriStateBool.False.IsDefined());
        Assert.False(TriStateBool.Undefined.IsDefined());
        // Undefined has no bool value, so ToBool throws instead of picking one.
        Assert.Throws<InvalidCastException>(() => TriStateBool.Undefined.ToBool());
    }
}
