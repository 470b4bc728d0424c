// Stand-in for the maker's TS.Base library (HTTP request and logging contracts that the app
// implements and hands to the maker's other libraries). Written from the app's callers only.
using System;
using System.Collections.Generic;

namespace TS.Base
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogBase
    {
        void Error(string message, Exception ex);

        void Info(string message, params object[] args);

        void Log(object message, LogLevel level = LogLevel.Info);
    }

    public sealed class HttpResponseInfo
    {
        public string Content { get; set; }
    }

    public interface IHttpRequestBase
    {
        HttpResponseInfo Get(string url, Dictionary<string, string> headers, uint connectionTimeoutMs = 60000, uint readTimeoutMs = 60000);

        HttpResponseInfo Post(string url, string body, Dictionary<string, string> headers, uint connectionTimeoutMs = 60000, uint readTimeoutMs = 60000);
    }
}
