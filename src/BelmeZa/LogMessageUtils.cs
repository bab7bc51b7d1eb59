using System.Collections.Generic;
using System.IO;
using log4net.ObjectRenderer;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// A log message with the engine object it is about, for the engine console to point at.
    /// </summary>
    public sealed class LogMessageWithContext
    {
        public LogMessageWithContext(object aMessage, Object aContext)
        {
            Message = aMessage;
            Context = aContext;
        }

        public object Message { get; private set; }

        public Object Context { get; private set; }

        /// <summary>
        /// The message alone, as its own text; log4net renders it through its renderer map with
        /// LogMessageWithContextRenderer.
        /// </summary>
        public override string ToString()
        {
            return Message == null ? string.Empty : Message.ToString();
        }
    }

    /// <summary>
    /// Renders a LogMessageWithContext as log4net renders its message alone, with the renderer the
    /// map holds for the message's type.
    /// </summary>
    public sealed class LogMessageWithContextRenderer : IObjectRenderer
    {
        public void RenderObject(RendererMap aRendererMap, object aObj, TextWriter aWriter)
        {
            aRendererMap.FindAndRender(((LogMessageWithContext)aObj).Message, aWriter);
        }
    }

    public static class LogMessageUtils
    {
        /// <summary>
        /// The longest text the engine console shows in one message.
        /// </summary>
        public const int MAX_MESSAGE_LENGTH = 4000;

        /// <summary>
        /// Splits a text into pieces of at most MAX_MESSAGE_LENGTH characters, in order; an empty or
        /// null text gives one empty piece.
        /// </summary>
        public static IEnumerable<string> Crop(string aText)
        {
            aText = aText ?? string.Empty;
            int start = 0;
            do
            {
                int length = System.Math.Min(MAX_MESSAGE_LENGTH, aText.Length - start);
                yield return aText.Substring(start, length);
                start += length;
            }
            while (start < aText.Length);
        }

        /// <summary>
        /// Logs each piece of the text as its own message, with the same type and context.
        /// </summary>
        public static void CropAndLog(string aText, ILogHandler aLogHandler, LogType aLogType, Object aContext)
        {
            foreach (string piece in Crop(aText))
            {
                aLogHandler.LogFormat(aLogType, aContext, "{0}", piece);
            }
        }
    }
}
