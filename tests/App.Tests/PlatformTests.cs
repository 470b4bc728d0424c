using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace App.Tests
{
    public class PlatformTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A local server echoes method, header and body; the adapter brings the reply back as Content.
        /// </summary>
        [Fact]
        public async Task HttpRequestAdapter_GetAndPost_ReturnServerReply()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                Task serve = Task.Run(async () =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = await server.GetContextAsync();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        using (var writer = new StreamWriter(context.Response.OutputStream))
                        {
                            writer.Write(context.Request.HttpMethod + "|" + context.Request.Headers["X-Test"] + "|" + body);
                        }
                    }
                });
                var headers = new Dictionary<string, string> { { "X-Test", "h" } };
                var adapter = new HttpRequestAdapter();

                var get = await Task.Run(() => adapter.Get(url, headers, 5000, 5000));
                var post = await Task.Run(() => adapter.Post(url, "payload", headers, 5000, 5000));
                await serve;

                Assert.Equal("GET|h|", get.Content);
                Assert.Equal("POST|h|payload", post.Content);
            }
        }

        [Fact]
        public void HttpRequestAdapter_UnreachableServer_ReturnsNull()
        {
            Assert.Null(new HttpRequestAdapter().Get("http://127.0.0.1:" + FreePort() + "/", null, 2000, 2000));
        }
    }
}
