using System;
using System.Net;
using System.Net.Sockets;

namespace RalsaRex.Networking
{
    public interface IServer
    {
        event EventHandler UserIn;
        event EventHandler UserOut;
        event EventHandler DataReceived;
        event EventHandler CommandReceived;
        event EventHandler CommandStringReceived;

        Socket Start(int port);
        void Stop();
        int ClientsCount();
        IServerClient[] GetCopyOfClients();
        bool HasClient(EndPoint client);
        bool DropClient(EndPoint drop);
        SocketException GetLastSocketException();
        bool SendCommandStringTo(EndPoint to, string data);
        int SendCommandStringToAll(string data);
        int SendCommandStringToAllExcept(EndPoint except, string data);
        bool SendTo(EndPoint to, byte[] data, int length);
        int SendToAll(byte[] data, int length);
        int SendToAllExcept(EndPoint except, byte[] data, int length);
    }
}
