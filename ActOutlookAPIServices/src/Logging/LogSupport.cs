/*
 * Adapts the ILogSupport calls onto a Logger, tagging every line with the fixed source name. All
 * output, errors included, goes through WriteDebug, so nothing is written unless the Logger has
 * debug logging turned on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Act.WebAPI;
using Act.WebAPI.Exceptions;

namespace Act.Outlook.API.Services.Logging
{
    public class LogSupport : ILogSupport
    {
        private readonly Logger _log;
        private const string LogSource = "ActOutlookAddin";

        public Logger LogWriter
        {
            get { return _log; }
        }

        //contructor
        public LogSupport()
        {
            // Each instance creates its own Logger, which reads configuration and may share a file
            // writer with other Loggers.
            _log = new Logger();
        }

        /// <summary>
        /// The first matching type decides the format and returns: WebApiException adds its
        /// StatusCode, COMException its ErrorCode, TaskCanceledException a fixed no-token text, and
        /// anything else just the message. CallerMemberName fills method with the calling member
        /// when it is omitted.
        /// </summary>
        public void LogError(Exception exception, [CallerMemberName] string method = "")
        {
            var webApiException = exception as WebApiException;
            if (webApiException != null)
            {
                //Log api exceptions
                _log.WriteDebug(LogSource, $"{method} * WebApiException: {webApiException.StatusCode} {exception.Message}");
                return;
            }

            var comException = exception as COMException;
            if (comException != null)
            {
                _log.WriteDebug(LogSource, $"{method} * COMException: {comException.ErrorCode} {exception.Message}");
                return;
            }

            if (exception is TaskCanceledException)
            {
                _log.WriteDebug(LogSource, $"{method} @ TaskCanceledException: No Token (Task Cancelled)");
                return;
            }

            _log.WriteDebug(LogSource, $"{method} @ failed: {exception.Message}");
        }

        public void LogDebug(string message)
        {
            _log.WriteDebug(LogSource, message);
        }

        public void LogDebug(bool condition, string message)
        {
            if (condition)
            {
                _log.WriteDebug(LogSource, message);
            }
        }

        /// <summary>
        /// Called from a method Load, BeginMethod("MailItemData") writes
        /// "&gt;&gt;MailItemData_Load()" and EndMethod writes "&lt;&lt;MailItemData_Load".
        /// </summary>
        public void BeginMethod(string typeName, [CallerMemberName] string methodName= "")
        {
            _log.WriteDebug(LogSource, $">>{typeName}_{methodName}()");
        }

        public void EndMethod(string typeName, [CallerMemberName] string methodName = "")
        {
            _log.WriteDebug(LogSource, $"<<{typeName}_{methodName}");
        }


    }

}
