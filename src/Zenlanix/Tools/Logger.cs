/*
 * Static logging front end over Unity's Debug class. Every entry point checks the enable flags,
 * optionally prepends a category prefix, optionally wraps the text with a timestamp and caller
 * details, and colors it with a rich-text tag chosen by severity. Plain logs are off by default
 * while warnings and errors are on, and the overloads taking overrideDebug bypass the flags for a
 * single call. The simple-messaging switch is shared by all levels and is set by every Enable
 * call.
 */
using System;
using UnityEngine;

namespace Zenlanix.Tools
{
    public static class Logger
    {
        public static void Initialize()
        {
            // Removes stack traces only from plain Log entries in Unity's console; warnings and
            // errors keep theirs.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

            // Plain logging is off by default, so this line appears only if EnableAllLogging(true)
            // ran first.
            Log("INITIALIZING FSXPRO - version " + Application.version);
        }

        public static void Log(string message)
        {
           
            if (_enableAllLogging)
            {
                Debug.Log(_isSimpleMessaging ? ColorMessage(message, _debugColorHexCode) : ColorMessage(GenerateMessage(message), _debugColorHexCode));
            }
        }

        public static void Log(string message, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging)
            {
                Debug.Log(_isSimpleMessaging ? ColorMessage(prefix + message, _debugColorHexCode) : ColorMessage(prefix + GenerateMessage(message), _debugColorHexCode));
            }
        }

        /// <summary>
        /// With simple messaging off, the prefix goes inside the quoted text and the line is
        /// indented by four spaces per indent level and carries caller info, e.g. indent 1 with
        /// PHYSICS gives "    [time]:: file =&gt; method :: '[PHYSICS]: text'". overrideDebug shows
        /// the line even when all logging is off.
        /// </summary>
        public static void Log(int indent, string message, bool overrideDebug = false, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || overrideDebug)
            {
                Debug.Log(_isSimpleMessaging ? ColorMessage(prefix + message, _debugColorHexCode) : ColorMessage(GenerateMessage(prefix + message, indent), _debugColorHexCode));
            }
        }

        public static void LogWarning(string message, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || _enableWarningsLogging)
            {
                // Here the prefix goes before the timestamp, e.g. "[SDK]: [time] 'text'".
                Debug.LogWarning(_isSimpleMessaging ? ColorMessage(prefix + message, _warningColorHexCode) : ColorMessage(prefix + GenerateMessage(message), _warningColorHexCode));
            }
        }

        public static void LogWarning(Exception exception, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || _enableWarningsLogging)
            {
                // In simple mode only the exception's Message is logged; otherwise its stack trace
                // is placed between the timestamp and the message.
                Debug.LogWarning(_isSimpleMessaging ? ColorMessage(prefix + exception.Message, _warningColorHexCode) : ColorMessage(prefix + GenerateMessage(exception.Message, exception.StackTrace), _warningColorHexCode));
            }
        }

        public static void LogWarning(int indent, string message, bool overrideDebug = false, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            // Any one of the three conditions is enough, so under the default flags warnings show
            // even with overrideDebug false.
            if (_enableAllLogging || overrideDebug || _enableWarningsLogging)
            {
                // Unlike the Log indent overload, the prefix stays outside the indented,
                // timestamped text here.
                Debug.LogWarning(_isSimpleMessaging ? ColorMessage(prefix + message, _warningColorHexCode) : ColorMessage(prefix + GenerateMessage(message, indent), _warningColorHexCode));
            }
        }

        public static void LogError(string message, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || _enableErrorsLogging)
            {
                Debug.LogError(_isSimpleMessaging ? ColorMessage(prefix + message, _errorColorHexCode) : ColorMessage(prefix + GenerateMessage(message), _errorColorHexCode));
            }
        }

        public static void LogError(Exception exception, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || _enableErrorsLogging)
            {
                Debug.LogError(_isSimpleMessaging ? ColorMessage(prefix + exception.Message, _errorColorHexCode) : ColorMessage(prefix + GenerateMessage(exception.Message, exception.StackTrace), _errorColorHexCode));
            }
        }

        public static void LogError(int indent, string message, bool overrideDebug = false, LogPrefixEnum prefixEnum = LogPrefixEnum.NONE)
        {
            string prefix = ConvertPrefixEnumToString(prefixEnum);

            if (_enableAllLogging || overrideDebug || _enableErrorsLogging)
            {
                Debug.LogError(_isSimpleMessaging ? ColorMessage(prefix + message, _errorColorHexCode) : ColorMessage(prefix + GenerateMessage(message, indent), _errorColorHexCode));
            }
        }

        /// <summary>
        /// indent -1, the default, yields just "[time] 'message'"; any other value adds indent × 4
        /// leading spaces plus the caller's file and method.
        /// </summary>
        static string GenerateMessage(string message = "", int indent = -1)
        {
            // Get the method that called the Log method: frame 1 is that Log method itself
            var sFrame = new System.Diagnostics.StackTrace(true).GetFrame(2);
            // The null-conditional access covers a stack shorter than three frames, in which case
            // file and method print as empty; GetFileName also returns null when no debug
            // information is available.
            var method = sFrame?.GetMethod();
            var className = sFrame?.GetFileName();

            if (indent != -1)
            {
                return string.Format("{0}[{1}]:: {2} => {3} :: '{4}'",
                                 new string(' ', indent * 4),
                                 DateTime.Now,
                                 className,
                                 method,
                                 message);
            }

            return string.Format("[{0}] '{1}'",
                                 DateTime.Now,
                                 message);
        }

        /// <summary>
        /// Overload for exceptions or adding default unity log file first line
        /// </summary>
        static string GenerateMessage(string message, string stackTrace)
        {
            // Example output: "[time]::<stack trace> :: 'message'".
            return string.Format("[{0}]::{1} :: '{2}'",

                                 DateTime.Now,
                                 stackTrace,
                                 message);
        }

        /// <summary>
        /// Each Enable call also overwrites _isSimpleMessaging, so the last call decides the format
        /// for every level; with the default isSimple true, enabling warnings alone also switches
        /// plain and error logs to the simple form.
        /// </summary>
        public static void EnableAllLogging(bool isEnabled, bool isSimple = true)
        {
            _enableAllLogging = isEnabled;
            _isSimpleMessaging = isSimple;
        }

        public static void EnableWarningLogging(bool isEnabled, bool isSimple = true)
        {
            _enableWarningsLogging = isEnabled;
            _isSimpleMessaging = isSimple;
        }

        public static void EnableErrorLogging(bool isEnabled, bool isSimple = true)
        {
            _enableErrorsLogging = isEnabled;
            _isSimpleMessaging = isSimple;
        }

        static string ColorMessage(string message, string hexColor)
        {
            return "<color=" + hexColor + ">" + message + "</color>";
        }

        static string ConvertPrefixEnumToString(LogPrefixEnum prefixEnum)
        {
            // NONE gives an empty prefix; any other value gives its name in brackets, e.g. "[SDK]:
            // ".
            string prefix = (prefixEnum == LogPrefixEnum.NONE) ? "" : "[" + prefixEnum.ToString() + "]: ";

            return prefix;
        }

        public enum LogPrefixEnum
        {
            NONE,
            DATABASE,
            PHYSICS,
            LICENSING,
            REPORTING,
            SFE,
            NETWORKING,
            SDK
        }

        /// <summary>
        /// Defaults: plain logs off, warnings and errors on, and the detailed (non-simple) format.
        /// </summary>
        static bool _enableAllLogging = false;
        static bool _enableWarningsLogging = true;
        static bool _enableErrorsLogging = true;
        static bool _isSimpleMessaging = false;
        static string _debugColorHexCode = "#05eff7";
        static string _warningColorHexCode = "#FFFF00";
        static string _errorColorHexCode = "#FF4422";
    }
}
