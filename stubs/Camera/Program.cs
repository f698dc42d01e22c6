// Camera stand-in: a plain RTSP camera on 127.0.0.1. Started as `dotnet run --project stubs/Camera -- <port>`;
// any path names its one stream (e.g. rtsp://127.0.0.1:<port>/cam). Each viewer connection gets its own session.
using System;
using System.Net;
using System.Net.Sockets;

namespace Camera
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8554;
            var server = new TcpListener(IPAddress.Loopback, port);
            server.Start();
            Console.WriteLine("camera on rtsp://127.0.0.1:" + port + "/cam");
            while (true)
                new CameraSession(new AcceptedTransport(server.AcceptTcpClient())).Start();
        }
    }
}
