/*
 * Tests the static `Logger` by sending `Console.Out` and `Console.Error` into string writers and
 * comparing exact output, colour tags included. The logger's flags are static and outlive a test,
 * so `Dispose` restores the console writers and resets the flags to all logging off with warnings
 * and errors on.
 */
using System;
using System.IO;
using Range;
using Xunit;
using Zenlanix.Tools;
using Prefix = Zenlanix.Tools.Logger.LogPrefixEnum;

namespace Zenlanix.Tests
{
    /// <summary>Logger levels, flags, formats, indent and prefix (the console is the engine's log).</summary>
    public class LoggerTests : IDisposable
    {
        private readonly StringWriter _out = new StringWriter(), _err = new StringWriter();
        /// <summary>
        /// The original writers are kept so `Dispose` can put them back.
        /// </summary>
        private readonly TextWriter _console = Console.Out, _consoleErr = Console.Error;

        public LoggerTests()
        {
            RangeScene.Load();
            Console.SetOut(_out);
            Console.SetError(_err);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Console.SetError(_consoleErr);
            // The startup values.
            Logger.EnableAllLogging(false, false);
            Logger.EnableWarningLogging(true, false);
            Logger.EnableErrorLogging(true, false);
        }

        [Fact]
        public void StartLogsTheVersionOnlyWithAllLoggingOn()
        {
            Logger.Initialize();
            // `Initialize` prints nothing until all logging is on, then prints the version line.
            Assert.Equal("", _out.ToString());
            Logger.EnableAllLogging(true);
            Logger.Initialize();
            Assert.Equal("<color=#05eff7>INITIALIZING FSXPRO - version 1.0.0</color>\n", _out.ToString());
        }

        [Fact]
        public void WarningsAndErrorsFollowTheirFlagsAndOverrideDebugBypassesAllLogging()
        {
            // With only warnings on, `"hidden"` is dropped, but the level-1 call passing true
            // prints anyway.
            Logger.EnableWarningLogging(true); // and simple messages
            Logger.LogWarning("w1");
            Logger.LogError("e1", Prefix.SDK);
            Logger.Log(1, "forced", true);
            Logger.Log("hidden");
            Logger.EnableWarningLogging(false);
            Logger.EnableErrorLogging(false);
            Logger.LogWarning(new Exception("w2"));
            Logger.LogError(2, "e2");
            // With error logging off, e2 is dropped while e3, passing true, still reaches the
            // error writer.
            Logger.LogError(2, "e3", true);

            Assert.Equal("Warning: <color=#FFFF00>w1</color>\n<color=#05eff7>forced</color>\n", _out.ToString());
            // Warnings go to standard out and errors to standard error; in this format a prefix
            // sits inside the colour tag, before the message.
            Assert.Equal("Error: <color=#FF4422>[SDK]: e1</color>\nError: <color=#FF4422>e3</color>\n", _err.ToString());
        }

        [Fact]
        public void DetailedFormatStampsTimeIndentsAndPlacesThePrefix()
        {
            // All logging on with false as the second argument gives the detailed format. A plain
            // log puts the prefix before a bracketed stamp, level 2 indents eight spaces and
            // quotes the prefixed text, and an exception warning quotes only its message.
            Logger.EnableAllLogging(true, false);
            Logger.Log("plain", Prefix.PHYSICS);
            Logger.Log(2, "deep", false, Prefix.SDK);
            Logger.LogWarning(new Exception("boom"));

            var lines = _out.ToString().Split('\n');
            Assert.Matches(@"^<color=#05eff7>\[PHYSICS\]: \[.+\] 'plain'</color>$", lines[0]);
            Assert.Matches(@"^<color=#05eff7>        \[.+\]:: .+ => .+ :: '\[SDK\]: deep'</color>$", lines[1]);
            Assert.Matches(@"^Warning: <color=#FFFF00>\[.+\]:: :: 'boom'</color>$", lines[2]);
        }
    }
}
