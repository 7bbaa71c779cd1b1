using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SupremaServer
{
    /// <summary>
    /// Push mode: the Suprema terminals connect to this server, and the connectors ask it
    /// whether their terminal holds a connection.
    /// </summary>
    public class SupremaServer
    {
        private readonly int _port;
        private TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public SupremaServer(int port)
        {
            _port = port;
        }

        /// <summary>
        /// True once the server is listening.
        /// </summary>
        public bool startServer { get; private set; }

        /// <summary>
        /// Under the lock a second call returns early instead of binding the same port again, which
        /// TcpListener.Start would reject. The listener takes connections on every local address.
        /// </summary>
        public void startService()
        {
            lock (_clients)
            {
                if (startServer)
                    return;

                _listener = new TcpListener(IPAddress.Any, _port);
                _listener.Start();
                startServer = true;
            }
        }

        /// <summary>
        /// True while a terminal from the given address holds a connection to the server.
        /// </summary>
        public bool checkConnect(string ip)
        {
            lock (_clients)
            {
                if (!startServer)
                    return false;

                // Connections are accepted only here, when a connector asks; nothing else in this
                // class accepts them.
                while (_listener.Pending())
                {
                    _clients.Add(_listener.AcceptTcpClient());
                }

                _clients.RemoveAll(delegate (TcpClient client)
                {
                    // nothing reads what a terminal sends: drop it, so that a terminal that sent and then closed is seen closed
                    int received = 1;
                    SocketError error;
                    while (received > 0 && client.Client.Poll(0, SelectMode.SelectRead))
                        received = client.Client.Receive(new byte[4096], 0, 4096, SocketFlags.None, out error);
                    bool closed = received == 0;
                    if (closed)
                        client.Close();
                    return closed;
                });

                // Only the address is compared, so any open connection from that address counts,
                // whatever its port.
                return _clients.Exists(client => ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() == ip);
            }
        }
    }
}
