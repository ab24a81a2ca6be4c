using System;
using System.Net;
using System.Net.Sockets;

namespace RalsaRex.Networking
{
    public interface IClient
    {
        event EventHandler Connected;
        event EventHandler Disconnected;
        event EventHandler DataReceived;
        event EventHandler CommandReceived;
        event EventHandler CommandStringReceived;

        bool Connect(string host, int port, int localport = 0);
        void Disconnect();
        bool IsConnected();
        bool IsDataFlowing();
        TimeSpan ConnectedTime();
        TimeSpan RoundTripDelay();
        TimeSpan LastHeartbeat();
        IPEndPoint GetLocalIpEndPoint();
        IPEndPoint GetRemoteIpEndPoint();
        SocketException GetLastSocketException();
        void SendCommandString(string data, IPEndPoint to = null);
        int Send(byte[] data, int length, IPEndPoint to = null);
    }
}
