/*
 * Formats parts of a ConsolePlusEvent or StackFrameItem by appending to a StringBuilder the caller
 * owns, so calls can be chained to build one entry. Most helpers add their own separator, such as
 * a trailing space, brackets or a leading line break, so pieces join without extra work by the
 * caller. The location and stack-frame helpers read LocationInformation without a null check, so
 * callers must test it first, as ConsolePlusAlert does.
 */
using System.Text;

namespace BelmeZa {
    public static class ConsolePlusRendering {
        #region Public methods

        /// <summary>
        /// Appends the pre-laid-out text with no separator; a null message appends nothing.
        /// </summary>
        public static void RenderLaidOutMessage(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.LaidOutMessage);
        }

        public static void RenderTimeStamp_ms(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.TimeStamp_ms).Append("ms ");
        }

        public static void RenderThreadName(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append("[").Append(aLogEvt.ThreadName).Append("] ");
        }

        public static void RenderLevel(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.LevelDisplayName).Append(" ");
        }

        public static void RenderLoggerName(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.LoggerName).Append(" ");
        }

        /// <summary>
        /// With both flags set this yields e.g. "[in Foo.Bar() (Foo.cs:12)] "; with only names "[in
        /// Foo.Bar()] "; with neither, nothing at all, not even the brackets.
        /// </summary>
        public static void RenderLocationInfo(StringBuilder aOutput, ConsolePlusEvent aLogEvt, bool aShowClassAndMethodNames = true, bool aShowFileNameAndLineNumber = true) {
            if (aShowClassAndMethodNames || aShowFileNameAndLineNumber) {
                aOutput.Append("[in ");

                if (aShowClassAndMethodNames) {
                    RenderClassAndMethodNames(aOutput, aLogEvt);

                    // The space separates names from the parenthesised location only when both are
                    // shown.
                    if (aShowFileNameAndLineNumber)
                        aOutput.Append(" ");
                }

                if (aShowFileNameAndLineNumber) {
                    aOutput.Append("(");
                    RenderFileNameAndLineNumber(aOutput, aLogEvt);
                    aOutput.Append(")");
                }

                aOutput.Append("] ");
            }
        }

        /// <summary>
        /// Same layout as RenderLocationInfo but without the "[in " wrapper or trailing space,
        /// giving e.g. "Foo.Bar (Foo.cs:12)"; with both flags false nothing is appended.
        /// </summary>
        public static void RenderStackFrameItem(StringBuilder aOutput, StackFrameItem aStackFrameItem, bool aShowClassAndMethodNames = true, bool aShowFileNameAndLineNumber = true) {
            if (aShowClassAndMethodNames) {
                RenderClassAndMethodNames(aOutput, aStackFrameItem);

                if (aShowFileNameAndLineNumber)
                    aOutput.Append(" ");
            }

            if (aShowFileNameAndLineNumber) {
                aOutput.Append("(");
                RenderFileNameAndLineNumber(aOutput, aStackFrameItem);
                aOutput.Append(")");
            }
        }

        /// <summary>
        /// Event location names get "()" after the method, unlike the stack-frame overload below.
        /// </summary>
        public static void RenderClassAndMethodNames(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.LocationInformation.ClassName)
                .Append(".")
                .Append(aLogEvt.LocationInformation.MethodName)
                .Append("()");
        }

        public static void RenderClassAndMethodNames(StringBuilder aOutput, StackFrameItem aStackFrameItem) {
            aOutput.Append(aStackFrameItem.ClassName)
                .Append(".")
                .Append(aStackFrameItem.MethodName);
        }

        public static void RenderFileNameAndLineNumber(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append(aLogEvt.LocationInformation.FileName)
                .Append(":")
                .Append(aLogEvt.LocationInformation.LineNumber);
        }

        public static void RenderFileNameAndLineNumber(StringBuilder aOutput, StackFrameItem aStackFrameItem) {
            aOutput.Append(aStackFrameItem.FileName)
                .Append(":")
                .Append(aStackFrameItem.LineNumber);
        }

        public static void RenderMessage(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            // Starts with a line break so the message sits below any header pieces already
            // appended.
            aOutput.AppendLine().Append(aLogEvt.RenderedMessage);
        }

        /// <summary>
        /// Each frame starts a new line and a tab, so two frames render as two indented lines such
        /// as "A.B (A.cs:3)" and "C.D (C.cs:9)"; an empty array appends nothing.
        /// </summary>
        public static void RenderStackFrames(StringBuilder aOutput, ConsolePlusEvent aLogEvt, bool aShowClassAndMethodNames = true, bool aShowFileNameAndLineNumber = true) {
            StackFrameItem[] aStackFrameItems = aLogEvt.LocationInformation.StackFrames;
            for (int i = 0; i < aStackFrameItems.Length; i++) {
                aOutput.AppendLine().Append("\t");
                RenderStackFrameItem(aOutput, aStackFrameItems[i], aShowClassAndMethodNames, aShowFileNameAndLineNumber);
            }
        }

        /// <summary>
        /// The domain, user name and identity helpers each write a labelled field ending in a
        /// space, e.g. "Domain: main ".
        /// </summary>
        public static void RenderDomain(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append("Domain: ").Append(aLogEvt.Domain).Append(" ");
        }

        public static void RenderUserName(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append("UserName: ").Append(aLogEvt.UserName).Append(" ");
        }

        public static void RenderIdentity(StringBuilder aOutput, ConsolePlusEvent aLogEvt) {
            aOutput.Append("Identity: ").Append(aLogEvt.Identity).Append(" ");
        }

        #endregion Public methods
    }
}
