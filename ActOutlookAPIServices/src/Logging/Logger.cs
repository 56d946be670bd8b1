/*
 * Writes timestamped debug lines to a log file when the DebugLog app setting is on. The
 * constructor reads app settings, picks and creates the log folder, and takes a TextWriter from
 * the static Writers map. WriteDebug then formats one line, optionally with thread details, and
 * flushes it at once; with logging off, no file is opened and WriteDebug returns early.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Act.Outlook.API.Services.Logging
{
    public class Logger
    {
        private readonly TextWriter logStream;
        // One writer per log file, shared by the loggers that write to it.
        private static readonly Dictionary<string, TextWriter> Writers = new Dictionary<string, TextWriter>();

        private readonly bool _logging;
        private readonly bool _includeThreadDetails;

        [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        public static extern int GetCurrentWin32ThreadId();

        public Logger()
        {
            _logging = GetBoolsetting("DebugLog");
            // With logging off, logStream stays null; WriteDebug checks _logging first, so the
            // null writer is never used.
            if (!_logging)
            {
                return;
            }

            _includeThreadDetails = GetBoolsetting("DebugIncludeThreads");

            // LogPath overrides the default folder under the user's local application data.
            var logFolder = HasSetting("LogPath") ? ConfigurationManager.AppSettings["LogPath"] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"ActOutlookAddIn");

            if (!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch (Exception)
                {
                    // If the folder cannot be created, logging is turned off for this instance
                    // instead of throwing.
                    _logging = false;
                    return;
                }
            }

            var date = DateTime.Now;
            // The name has one-second resolution, so two loggers created in the same second append
            // to the same file, through the same writer.
            var path = Path.Combine(logFolder, $"{date:yyyyMMddHHmmss}.log");
            // The lock makes lookup and insert atomic across threads, and Synchronized wraps the
            // writer so concurrent WriteLine calls do not interleave.
            lock (Writers)
            {
                if (!Writers.TryGetValue(path, out logStream))
                    Writers.Add(path, logStream = TextWriter.Synchronized(File.AppendText(path)));
            }
        }

        private bool HasSetting(string settingKey)
        {
            // Key matching uses the default string comparison, so it is case-sensitive.
            return ConfigurationManager.AppSettings.AllKeys.Contains(settingKey);
        }

        /// <summary>
        /// Values starting with Y or T in any case are true, e.g. "yes" or "True"; "1", "no" or an
        /// empty value are false, and a missing key gives defaultValue.
        /// </summary>
        private bool GetBoolsetting(string settingKey, bool defaultValue = false)
        {
            if (!HasSetting(settingKey))
            {
                return defaultValue;
            }
            var value = ConfigurationManager.AppSettings[settingKey];
            return value.StartsWith("Y", StringComparison.OrdinalIgnoreCase) ||
                   value.StartsWith("T", StringComparison.OrdinalIgnoreCase);
        }

        public void WriteDebug(string source, string text)
        {
            if (!_logging)
            {
                return;
            }

            string line;
            if (!_includeThreadDetails)
            {
                line = $"{DateTime.Now:O}, {source} * {text}";
            }
            else
            {
                var thread = Thread.CurrentThread;
                // The Win32 id is formatted as at least four hex digits, e.g. 4660 as 0x1234.
                line = $"{DateTime.Now:O}, {source} * {text}, ManagedThreadId: {thread.ManagedThreadId} [0x{GetCurrentWin32ThreadId():x4}], IsThreadPoolThread: {thread.IsThreadPoolThread}, IsBackground: {thread.IsBackground}, ApartmentState: {thread.GetApartmentState()}";
            }

            logStream.WriteLine(line);
            // Flushing after every line keeps the file current if the process ends abruptly.
            logStream.Flush();
        }
    }
}
