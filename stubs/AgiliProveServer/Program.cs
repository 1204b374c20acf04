// Stand-in for the AgiliProve server: an HttpListener on http://127.0.0.1:PORT/api/ that hands each
// request to the handler its route names ("ExcelAddin/Ping", ...). Each part of the API adds its
// routes in its own file (ExcelAddinApi.cs: api/ExcelAddin/*; AlmIntegrationApi.cs: api/AlmIntegration/*).
// Start: AgiliProveServer.exe PORT [options of the API parts]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace AgiliProveServer
{
    /// <summary>What a handler answers: the HTTP status and the object sent back as JSON.</summary>
    public delegate (int Status, object Body) Handler(HttpListenerContext context);

    public static class Program
    {
        /// <summary>Route ("Part/Call", without "api/") to its handler.</summary>
        public static readonly Dictionary<string, Handler> Routes = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args);
            Console.WriteLine($"AgiliProve server stand-in listening on http://127.0.0.1:{args[0]}/api/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Sets up every API part from the arguments and serves requests on a background thread.</summary>
        public static HttpListener Start(int port, string[] args)
        {
            ExcelAddinApi.Register(args);
            AlmIntegrationApi.Register(args);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/api/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Serve(listener.GetContext()); }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListenerContext context)
        {
            (int Status, object Body) reply;
            try
            {
                var route = context.Request.Url.AbsolutePath.Substring("/api/".Length).Trim('/');
                reply = Routes.TryGetValue(route, out var handler) ? handler(context) : (404, new { Message = $"No such call: {route}" });
            }
            catch (Exception ex)
            {
                reply = (500, new { Message = ex.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply.Body));
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The request body as bytes.</summary>
        public static byte[] Body(HttpListenerContext context)
        {
            using (var memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
