// Replaces the Empathy media server's download address: a minimal HTTP/1.0 GET server on 127.0.0.1 (free port)
// that serves the uploaded file contents of the shared store.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Zennonix.Empathy.Services.StandIn
{
    public static class MediaHttpServer
    {
        static readonly object sync = new object();
        static TcpListener listener;
        static string baseUrl;

        // "http://127.0.0.1:<port>/media/"; the server starts on first use.
        public static string BaseUrl
        {
            get
            {
                lock (sync)
                {
                    if (listener == null)
                    {
                        listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                        baseUrl = string.Format("http://127.0.0.1:{0}/media/", ((IPEndPoint)listener.LocalEndpoint).Port);
                        new Thread(Accept) { IsBackground = true, Name = "Empathy stand-in media" }.Start();
                    }
                    return baseUrl;
                }
            }
        }

        static void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        // GET /media/files/<id>/<name>
        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine() ?? "";
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                    }
                    var parts = requestLine.Split(' ');
                    var segments = parts.Length > 1 ? parts[1].Split('/') : new string[0];
                    byte[] content = null;
                    int id;
                    if (parts[0] == "GET" && segments.Length > 3 && segments[1] == "media" && segments[2] == "files" && int.TryParse(segments[3], out id))
                        lock (ServerStore.Shared)
                            ServerStore.Shared.FileContents.TryGetValue(id, out content);
                    var header = content != null
                        ? string.Format("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", content.Length)
                        : "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    var headerBytes = Encoding.ASCII.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    if (content != null)
                        stream.Write(content, 0, content.Length);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
