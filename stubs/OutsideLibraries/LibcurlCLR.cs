// Stand-in for LibcurlCLR (the maker's managed wrapper over libcurl): GET and POST handed on to
// HttpClient. The connection timeout bounds the connect, the read timeout the whole response.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using TS.Base;

namespace LibcurlCLR
{
    public static class LibcurlHelper
    {
        public static HttpResponseInfo Get(string url, Dictionary<string, string> headers, uint connectionTimeoutMs, uint readTimeoutMs)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), headers, connectionTimeoutMs, readTimeoutMs);
        }

        public static HttpResponseInfo Post(string url, string body, Dictionary<string, string> headers, uint connectionTimeoutMs, uint readTimeoutMs)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body ?? string.Empty, Encoding.UTF8) };
            return Send(request, headers, connectionTimeoutMs, readTimeoutMs);
        }

        private static HttpResponseInfo Send(HttpRequestMessage request, Dictionary<string, string> headers, uint connectionTimeoutMs, uint readTimeoutMs)
        {
            var handler = new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromMilliseconds(connectionTimeoutMs) };
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds((double)connectionTimeoutMs + readTimeoutMs) })
            using (request)
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // Content headers (Content-Type...) belong to the body, the rest to the request.
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (var response = client.Send(request))
                {
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return new HttpResponseInfo { Content = content };
                }
            }
        }
    }
}
