using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SmartDeployment.Tests.Versioning
{
    /// <summary>
    /// A plain HTTP server on 127.0.0.1 serving files held in memory (GET and HEAD, with Last-Modified).
    /// </summary>
    public sealed class LoopbackFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<byte[], DateTime>> _files = new ConcurrentDictionary<string, Tuple<byte[], DateTime>>();

        public LoopbackFileServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        public string Add(string name, byte[] content, DateTime lastModifiedUtc)
        {
            _files["/" + name] = Tuple.Create(content, lastModifiedUtc);
            return BaseUrl + name;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                var response = context.Response;
                Tuple<byte[], DateTime> file;
                if (!_files.TryGetValue(context.Request.Url.AbsolutePath, out file))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                response.ContentLength64 = file.Item1.Length;
                response.Headers["Last-Modified"] = file.Item2.ToString("R");
                if (context.Request.HttpMethod != "HEAD")
                {
                    try { await response.OutputStream.WriteAsync(file.Item1, 0, file.Item1.Length); }
                    catch (Exception) { }
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
