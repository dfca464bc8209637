/*
 * Starts a NetFixture with HTTP enabled on its port and talks raw HTTP/1.0 over a TcpClient. It
 * checks response headers, the generated HTML pages, the echo request by query string and by two
 * POST body formats, the error paths, and that packet clients are still served.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Http;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class HttpTests
    {
        static NetFixture HttpServer()
        {
            // These settings reach the responses; ServerName becomes the Server header checked
            // below.
            var cfg = new HtmlConfiguration();
            cfg.ProductName = "NetCoreTest";
            cfg.ServerName = "TestServer/1.0";
            cfg.TestHeaderText = "Test";
            return new NetFixture(s =>
            {
                s.HttpDebugMode = true;
                s.EnableHttp(cfg, HtmlStyleSheet.SoldeNex);
            });
        }

        /// <summary>Sends a request, returns (head, body); checks Content-Length against the body bytes.</summary>
        static string[] Get(int port, string request)
        {
            // ReceiveTimeout of 5000 ms bounds each read if the server never closes.
            using (var tcp = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
            {
                byte[] req = Encoding.UTF8.GetBytes(request);
                tcp.GetStream().Write(req, 0, req.Length);
                var all = new MemoryStream();
                // CopyTo reads until the server closes the connection, which HTTP/1.0 without
                // keep-alive relies on.
                tcp.GetStream().CopyTo(all);
                string text = Encoding.UTF8.GetString(all.ToArray());
                // The head ends at the first blank line, with CRLF or bare LF accepted.
                var end = Regex.Match(text, "\r?\n\r?\n");
                string head = text.Substring(0, end.Index), body = text.Substring(end.Index + end.Length);
                // Content-Length is compared with the body's UTF-8 byte count, not its character
                // count: "é" is two bytes. A missing header gives "", which never equals a count,
                // so it fails.
                Assert.Equal(Regex.Match(head, "Content-Length: (\\d+)").Groups[1].Value, Encoding.UTF8.GetByteCount(body).ToString());
                return new[] { head, body };
            }
        }

        [Fact]
        public void IndexTestPageAndPacketOverHttp()
        {
            using (var f = HttpServer())
            {
                var index = Get(f.Port, "GET / HTTP/1.0\r\n\r\n");
                Assert.StartsWith("HTTP/1.", index[0]);
                Assert.Contains("Server: TestServer/1.0", index[0]);
                Assert.Contains("<a href=\"echorequest?mode=debug\">EchoRequest</a>", index[1]);
                Assert.Contains("color: #848383; margin-top: 0px", index[1]);

                var form = Get(f.Port, "GET /echorequest?mode=debug HTTP/1.0\r\n\r\n")[1];
                Assert.Contains("action=\"/echorequest\" method=\"POST\"", form);
                Assert.Contains("name=\"Text\"", form);
                Assert.Contains("rules=\"none\" style=", form);
                Assert.Contains("<option selected>None</option>", Get(f.Port, "GET /logging?mode=debug HTTP/1.0\r\n\r\n")[1]);

                // %C3%A9 is UTF-8 for "é", which the server decodes; the echo appends "!".
                var get = Get(f.Port, "GET /EchoRequest?Text=h%C3%A9llo HTTP/1.0\r\n\r\n");
                Assert.Contains("text/xml", get[0]);
                Assert.Contains("Text=\"h\u00e9llo!\"", get[1]);

                string content = "Text=post";
                var post = Get(f.Port, "POST /EchoRequest HTTP/1.0\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + content.Length + "\r\n\r\n" + content);
                Assert.Contains("Text=\"post!\"", post[1]);
                // Without a Content-Type the body is read as "Name: value" lines.
                content = "Text: key\r\n\r\n";
                post = Get(f.Port, "POST /EchoRequest HTTP/1.0\r\nContent-Length: " + content.Length + "\r\n\r\n" + content);
                Assert.Contains("Text=\"key!\"", post[1]);

                var multi = Get(f.Port, "GET /CountRequest?Count=2 HTTP/1.0\r\n\r\n")[1];
                // A count request over HTTP is refused for lack of an authenticated context.
                Assert.Contains("Authenticated context required", multi);

                Assert.Contains("404", Get(f.Port, "GET /nothing HTTP/1.0\r\n\r\n")[0]);
                // None of the HTTP requests above left a session behind.
                Assert.Equal(0, f.Server.SessionHandler.Count);

                // The packet port still serves packet clients.
                using (var c = f.Client())
                {
                    c.Login("user", "secret");
                    Assert.Equal("x!", NetFixture.Echo(c, "x"));
                    Assert.Equal(3, c.MultiSend(new CountRequest { Count = 3 }).Length);
                }
            }
        }
    }
}
