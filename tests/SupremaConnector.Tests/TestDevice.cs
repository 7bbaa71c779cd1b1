using System;
using System.Data;
using System.Threading;
using SupremaServer;
using Xunit;
using Connector = SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector;

namespace SupremaConnector.Tests
{
    /// <summary>
    /// Connectors as the program creates them, each with a stand-in terminal at a loopback address of its own
    /// whose device id is the connector's id.
    /// </summary>
    internal static class TestDevice
    {
        public const string Ip = "127.0.0.1";
        private static int lastPort = 40000;

        public static int NextPort()
        {
            // Interlocked keeps two tests from getting the same port; the first port handed out is
            // 40001.
            return Interlocked.Increment(ref lastPort);
        }

        public static Connector Create(int port, bool faceEx = false, bool realTimeMovs = false, int supremaMode = 0,
            SupremaServer.SupremaServer server = null, int addHoursInDaylightSavings = 0)
        {
            return new Connector(port.ToString(), "Door " + port, "Hall", 1, Ip, port, 0, supremaMode, server, faceEx, true, true, false, false,
                false, false, 0, false, addHoursInDaylightSavings, 0, 0, false, false, 0, realTimeMovs);
        }

        public static Connector Connect(out StandInTerminal terminal, bool faceEx = false, bool realTimeMovs = false, int addHoursInDaylightSavings = 0)
        {
            int port = NextPort();
            // The device id equals the port, so the terminal's id as text matches the connector's
            // id.
            terminal = StandInTerminal.Place(Ip, port, (uint)port, faceEx);
            Connector connector = Create(port, faceEx, realTimeMovs, 0, null, addHoursInDaylightSavings);
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        public static byte[] Bytes(int length, int seed)
        {
            byte[] bytes = new byte[length];
            // A fixed seed gives the same bytes on every call, so equal seeds give equal templates
            // or images and different seeds differ.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        public static DataTable Faces(byte[] imageData, byte[] templateBytes)
        {
            DataTable faces = AccessUtils.AccessUtils.GenerateFacesTable();
            // Values are given by position, in the column order of GenerateFacesTable.
            faces.Rows.Add(0, "", imageData.Length, imageData, 1, 0, templateBytes);
            return faces;
        }
    }
}
