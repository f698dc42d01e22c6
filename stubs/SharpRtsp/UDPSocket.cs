// Replaces Rtsp.UDPSocket of the SharpRTSP fork: a pair of UDP sockets (even data port, next odd control
// port) taken from a port range; raises what arrives as RtspData whose Channel is the receiving local port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rtsp.Messages;

namespace Rtsp
{
    public class UDPSocket
    {
        private readonly UdpClient dataSocket;
        private readonly UdpClient controlSocket;

        public int data_port;
        public int control_port;

        public event EventHandler<RtspChunkEventArgs> DataReceived;

        public UDPSocket(int startPort, int endPort)
        {
            for (var port = startPort + startPort % 2; port < endPort; port += 2)
            {
                try
                {
                    dataSocket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
                }
                catch (SocketException)
                {
                    continue;
                }
                try
                {
                    controlSocket = new UdpClient(new IPEndPoint(IPAddress.Any, port + 1));
                    data_port = port;
                    control_port = port + 1;
                    return;
                }
                catch (SocketException)
                {
                    dataSocket.Close();
                }
            }
            throw new InvalidOperationException("No free UDP port pair between " + startPort + " and " + endPort);
        }

        public void Start()
        {
            StartReceiving(dataSocket, data_port);
            StartReceiving(controlSocket, control_port);
        }

        public void Stop()
        {
            dataSocket.Close();
            controlSocket.Close();
        }

        public void Write_To_Data_Port(byte[] data, string hostname, int port) => dataSocket.Send(data, data.Length, hostname, port);

        public void Write_To_Control_Port(byte[] data, string hostname, int port) => controlSocket.Send(data, data.Length, hostname, port);

        private void StartReceiving(UdpClient socket, int port)
        {
            new Thread(() =>
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    while (true)
                    {
                        var data = socket.Receive(ref from);
                        DataReceived?.Invoke(this, new RtspChunkEventArgs(new RtspData { Channel = port, Data = data }));
                    }
                }
                catch (Exception)
                {
                    // The socket was closed by Stop.
                }
            }) { IsBackground = true, Name = "UDPSocket " + port }.Start();
        }
    }
}
