using System;
using System.Net;
using System.Net.Sockets;
using DeviceConnections;
using SupremaServer;
using Xunit;

namespace SupremaConnector.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectEthernet_ToPlacedTerminal_ConnectsAndRaisesConnected()
        {
            int port = TestDevice.NextPort();
            StandInTerminal.Place(TestDevice.Ip, port, 1234, false);
            var connector = TestDevice.Create(port);
            string connected = null;
            connector.DeviceConnected += (sender, idDevice) => connected = idDevice;

            Assert.True(connector.ConnectEthernet());
            // DeviceConnected carries the connector's own id, which is the port as text, not the
            // terminal's device id 1234.
            Assert.Equal(port.ToString(), connected);
        }

        [Fact]
        public void ConnectEthernet_WithNoTerminal_FailsAndRaisesError()
        {
            int port = TestDevice.NextPort();
            var connector = TestDevice.Create(port);
            DeviceConnErrorEventArgs error = null;
            connector.DeviceConnectionError += (sender, e) => error = e;

            Assert.False(connector.ConnectEthernet());
            // The error event names both the connector id and the address it tried.
            Assert.Equal(port.ToString(), error.IdDevice);
            Assert.Equal(TestDevice.Ip, error.Ip);
        }

        [Fact]
        public void CheckConnection_Direct_TrueUntilDisconnect()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            string disconnected = null;
            connector.DeviceDisconnected += (sender, idDevice) => disconnected = idDevice;

            Assert.True(connector.CheckConnection());
            // Disconnect returns true and raises DeviceDisconnected before CheckConnection turns
            // false.
            Assert.True(connector.Disconnect());
            Assert.NotNull(disconnected);
            Assert.False(connector.CheckConnection());
        }

        [Fact]
        public void CheckConnection_Push_TrueWhileATerminalHoldsAConnection()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // the push server can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int serverPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new SupremaServer.SupremaServer(serverPort);
            var connector = TestDevice.Create(TestDevice.NextPort(), supremaMode: (int)supremaMode.push, server: server);

            // With no terminal connected yet the check is false, but by the time it returns the
            // push server reports that it has started.
            Assert.False(connector.CheckConnection());
            Assert.True(server.startServer);

            // A bare TcpClient plays a terminal connecting to the push server; no protocol is
            // spoken.
            TcpClient terminal = new TcpClient();
            terminal.Connect(IPAddress.Loopback, serverPort);
            Assert.True(connector.CheckConnection());

            terminal.Close();
            // The pause gives the server time to see the closed socket before the next check.
            System.Threading.Thread.Sleep(100);
            Assert.False(connector.CheckConnection());

            terminal = new TcpClient();
            terminal.Connect(IPAddress.Loopback, serverPort);
            // A connection that has sent a few bytes still counts as held.
            terminal.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.True(connector.CheckConnection());
            terminal.Close();
            System.Threading.Thread.Sleep(100);
            Assert.False(connector.CheckConnection());
        }

        [Theory]
        [InlineData(5, 5)]
        [InlineData(13, 0)]
        public void SetDeviceTime_MovesTheClockByAnOffsetInRange(int offset, int expectedHours)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);

            Assert.True(connector.SetDeviceTime(offset));
            // Five seconds either way absorb the time between the call and this reading.
            Assert.InRange((terminal.Clock - DateTime.Now.AddHours(expectedHours)).TotalSeconds, -5, 5);
        }

        [Fact]
        public void Restart_RebootsTheTerminal()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);

            Assert.True(connector.Restart());
            // Restart with no argument and with "1" each count one reboot on the terminal.
            Assert.True(connector.Restart("1"));
            Assert.Equal(2, terminal.Reboots);
        }
    }
}
