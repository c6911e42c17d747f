/*
 * An HttpListener on a loopback port chosen by probing with a TcpListener bound to port 0. A
 * background thread takes each request, runs the caller's handler on it, then closes the response.
 * Reply writes a body with its content type and length, and Dispose closes the listener, which
 * ends the thread's loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SimWanClient.Tests
{
    /// <summary>
    /// HttpListener on a free loopback port; each request goes to the handler, then is closed.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; }

        /// <summary>
        /// An address on a loopback port that was free a moment ago.
        /// </summary>
        public static string FreeUrl()
        {
            // Port 0 asks the OS for any free port; the probe is stopped at once, so the port can
            // be handed to HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public LoopbackServer(Action<HttpListenerContext> handle)
        {
            // Url doubles as the listener prefix and must end with a slash.
            Url = FreeUrl();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                // After Dispose, GetContext throws and IsListening turns false, so the exception
                // is swallowed and the loop exits.
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext ctx = _listener.GetContext();
                        handle(ctx);
                        // If the handler throws, the exception is caught and the response is not
                        // closed by this loop.
                        ctx.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Reply(HttpListenerContext ctx, byte[] body, string contentType)
        {
            ctx.Response.ContentType = contentType;
            // The length is set before anything is written, so the body is sent with a
            // Content-Length header and not chunked.
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
