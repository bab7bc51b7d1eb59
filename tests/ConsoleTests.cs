/*
 * Checks the in-game log console. A log4net appender passes logged events to the alert, which
 * shows error-level events one at a time through GUI calls that EngineHost records as text. The
 * second test turns one hand-built event into text, piece by piece, through the rendering helpers.
 */
using System;
using System.Linq;
using System.Text;
using BelmeZa;
using log4net;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using UnityEngine;
using Xunit;

public class ConsoleTests : EngineTest
{
    [Fact]
    public void AlertShowsLoggedErrorsOneAtATime()
    {
        // A fresh repository with a unique name keeps this appender away from other tests'
        // loggers.
        Log4NetListener listener = new Log4NetListener { Layout = new PatternLayout("%level %message") };
        listener.ActivateOptions();
        ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
        BasicConfigurator.Configure(repository, listener);
        ILog log = LogManager.GetLogger(repository.Name, "Game");
        log.Info("not an alert");
        // This error is logged before the alert is activated, yet it is later shown as 1 of 2, so
        // earlier errors are kept. Info and warn events never count.
        log.Error("first");

        ConsolePlusAlert.ActivateAlertError(true);
        Assert.True(ConsolePlusAlert.IsInstantiated);
        log.Warn("not an alert either");
        log.Fatal("second");

        EngineHost.RunFrame(1f);
        // Index 0 holds the counter and index 3 the message. The message carries the logging
        // call's stack, so the test method's name appears in it.
        Assert.Equal("Label: 1 / 2", EngineHost.ShownGUI[0]);
        Assert.Contains("Button: 10.0", EngineHost.ShownGUI);
        string message = EngineHost.ShownGUI[3];
        Assert.StartsWith("Label: ERROR first\n\t", message);
        Assert.Contains(nameof(AlertShowsLoggedErrorsOneAtATime) + " (", message);

        Assert.True(EngineHost.RunUntil(() => EngineHost.ShownGUI.Contains("Label: 2 / 2"), 20, 1f));
        // With one-second frames, the second alert comes up when real time reaches 12.
        Assert.Equal(12f, Time.realtimeSinceStartup);
        Assert.StartsWith("Label: FATAL second", EngineHost.ShownGUI[3]);

        // Clicking the button labelled 10.0 brings up a Console button. The alert is expected to
        // stay on 2 of 2 from then on.
        EngineHost.ClickButton("10.0");
        EngineHost.RunFrame(0f);
        Assert.Contains("Button: Console", EngineHost.ShownGUI);
        EngineHost.RunFrames(30);
        Assert.Contains("Label: 2 / 2", EngineHost.ShownGUI);
        // The console screen opens one frame after the click, and the alert is gone one frame
        // later.
        EngineHost.ClickButton("Console");
        EngineHost.RunFrame(1f);
        Assert.True(ConsolePlusScreen.IsInstantiated);
        EngineHost.RunFrame(1f);
        Assert.DoesNotContain("Label: 2 / 2", EngineHost.ShownGUI);
        ConsolePlusScreen.ActivateDebuggerDevice(false);
        EngineHost.RunFrame(1f);

        EngineHost.ClickButton("Close");
        EngineHost.RunFrame(1f);
        EngineHost.RunFrame(1f);
        Assert.Empty(EngineHost.ShownGUI);

        ConsolePlusAlert.ActivateAlertError(false);
        Assert.False(ConsolePlusAlert.IsInstantiated);
        log.Error("after");
        // The appender's error handler records the first failure it meets, so null means that
        // logging after deactivation raised no error.
        Assert.Null(((log4net.Util.OnlyOnceErrorHandler)listener.ErrorHandler).Exception);
    }

    [Fact]
    public void RenderingWritesEachPiece()
    {
        ConsolePlusEvent logEvent = new ConsolePlusEvent
        {
            LaidOutMessage = "laid out", TimeStamp_ms = 42, ThreadName = "main", LevelIndex = LevelIndices.Warn, LoggerName = "Game",
            RenderedMessage = "rendered", Domain = "dom", UserName = "me", Identity = "id",
            LocationInformation = new BelmeZa.LocationInfo
            {
                ClassName = "Cls", MethodName = "Method", FileName = "File.cs", LineNumber = "12",
                StackFrames = new[] { new StackFrameItem { ClassName = "A", MethodName = "B", FileName = "C.cs", LineNumber = "3" } }
            }
        };
        // Each piece is written into its own builder, so every assertion sees that piece alone.
        Func<Action<StringBuilder>, string> render = aPiece => { StringBuilder builder = new StringBuilder(); aPiece(builder); return builder.ToString(); };

        Assert.Equal("laid out", render(b => ConsolePlusRendering.RenderLaidOutMessage(b, logEvent)));
        Assert.Equal("42ms ", render(b => ConsolePlusRendering.RenderTimeStamp_ms(b, logEvent)));
        Assert.Equal("[main] ", render(b => ConsolePlusRendering.RenderThreadName(b, logEvent)));
        Assert.Equal("WARN ", render(b => ConsolePlusRendering.RenderLevel(b, logEvent)));
        Assert.Equal("Game ", render(b => ConsolePlusRendering.RenderLoggerName(b, logEvent)));
        // Each piece ends in a space. The location piece drops file and line when the last flag is
        // false, and is empty when both flags are false.
        Assert.Equal("[in Cls.Method() (File.cs:12)] ", render(b => ConsolePlusRendering.RenderLocationInfo(b, logEvent)));
        Assert.Equal("[in Cls.Method()] ", render(b => ConsolePlusRendering.RenderLocationInfo(b, logEvent, true, false)));
        Assert.Equal("", render(b => ConsolePlusRendering.RenderLocationInfo(b, logEvent, false, false)));
        // Message and stack frames start on a new line. Without the class-and-method flag, a frame
        // shows only its file and line.
        Assert.Equal(Environment.NewLine + "rendered", render(b => ConsolePlusRendering.RenderMessage(b, logEvent)));
        Assert.Equal(Environment.NewLine + "\tA.B (C.cs:3)", render(b => ConsolePlusRendering.RenderStackFrames(b, logEvent)));
        Assert.Equal(Environment.NewLine + "\t(C.cs:3)", render(b => ConsolePlusRendering.RenderStackFrames(b, logEvent, false)));
        Assert.Equal("Domain: dom UserName: me Identity: id ", render(b =>
        {
            ConsolePlusRendering.RenderDomain(b, logEvent);
            ConsolePlusRendering.RenderUserName(b, logEvent);
            ConsolePlusRendering.RenderIdentity(b, logEvent);
        }));
    }
}
