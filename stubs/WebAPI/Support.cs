// Stand-in for the CRM's Web API client library (not to be had here): the logging contract the
// add-in implements, the registry helper and the library's exception.
using System;
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Act.WebAPI
{
    public interface ILogSupport
    {
        void LogError(Exception exception, [CallerMemberName] string method = "");
        void LogDebug(string message);
        void LogDebug(bool condition, string message);
        void BeginMethod(string typeName, [CallerMemberName] string methodName = "");
        void EndMethod(string typeName, [CallerMemberName] string methodName = "");
    }

    public static class Utilities
    {
        /// <summary>
        /// The string value under HKEY_CURRENT_USER\SOFTWARE\&lt;subKey&gt;; null when the key or
        /// the value is missing.
        /// </summary>
        public static string HKCUSOFTWARE_KeyValue(string subKey, string valueName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey($"SOFTWARE\\{subKey}"))
            {
                return key?.GetValue(valueName) as string;
            }
        }
    }
}

namespace Act.WebAPI.Exceptions
{
    /// <summary>
    /// The error that the server answered with.
    /// </summary>
    public class WebApiException : Exception
    {
        public WebApiException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
