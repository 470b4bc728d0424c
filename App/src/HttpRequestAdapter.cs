#region Usings

using System.Collections.Generic;

using TS.Base;
using System.Security;
using System.Runtime.ExceptionServices;

#endregion

/// <summary>
/// The HttpRequestBase interface implementer.
/// </summary>
public sealed class HttpRequestAdapter : IHttpRequestBase
{
    #region Public Methods

    /// <summary>
    /// get request
    /// </summary>
    /// <param name="url">
    /// The url.
    /// </param>
    /// <param name="headers">
    /// The headers.
    /// </param>
    /// <param name="connectionTimeoutMs">
    /// The connection Timeout Ms.
    /// </param>
    /// <param name="readTimeoutMs">
    /// The read Timeout Ms.
    /// </param>
    /// <returns>
    /// The response info.
    /// </returns>
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    public HttpResponseInfo Get(
        string url,
        Dictionary<string, string> headers,
        uint connectionTimeoutMs = 60000,
        uint readTimeoutMs = 60000)
    {
        // Any managed exception yields null, and with HandleProcessCorruptedStateExceptions this
        // also covers faults raised inside the native call, so callers must check for null.
        try
        {
            // Both timeouts are in milliseconds and default to 60000, which is one minute each.
            HttpResponseInfo result = LibcurlCLR.LibcurlHelper.Get(url,
                                   headers,
                                   connectionTimeoutMs,
                                   readTimeoutMs);
            return result;
        }
        catch { }
        return null;
    }

    /// <summary>
    /// post request
    /// </summary>
    /// <param name="url">
    /// The url.
    /// </param>
    /// <param name="body">
    /// The body.
    /// </param>
    /// <param name="headers">
    /// The headers.
    /// </param>
    /// <param name="connectionTimeoutMs">
    /// The connection Timeout Ms.
    /// </param>
    /// <param name="readTimeoutMs">
    /// The read Timeout Ms.
    /// </param>
    /// <returns>
    /// The response info.
    /// </returns>
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    public HttpResponseInfo Post(
        string url,
        string body,
        Dictionary<string, string> headers,
        uint connectionTimeoutMs = 60000,
        uint readTimeoutMs = 60000)
    {
        try
        {
            // body is passed to the native helper as given; any exception yields null, just as in
            // Get.
            HttpResponseInfo result = LibcurlCLR.LibcurlHelper.Post(url,
                            body,
                            headers,
                            connectionTimeoutMs,
                            readTimeoutMs);
            return result;
        }
        catch { }
        
        return null;
    }

    #endregion
}
