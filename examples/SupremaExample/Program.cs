/*
 * Exercises the Suprema firmware 2 connector from start to finish against a terminal placed at the
 * given address. It builds a connector in direct mode and prints the four events it subscribes to.
 * It then connects, sets the device time, enrolls two users and lists them, has the terminal
 * report a card authentication for user 1001, reads the log, deletes user 1002 and disconnects,
 * printing the connector's return value at each step.
 */
using System;
using System.Data;
using System.Net;
using DeviceConnections;
using SupremaServer;
using Connector = SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector;

namespace SupremaExample
{
    /// <summary>
    /// Runs SupremaFirmware2DeviceConnector against a stand-in terminal: connect, users, real time, the log, disconnect.
    /// Usage: SupremaExample [terminal ip, default this machine's loopback address] [terminal port, default 51211]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : IPAddress.Loopback.ToString();
            // int.Parse throws a FormatException if the second argument is not a number; with no
            // argument the port is 51211.
            int port = args.Length > 1 ? int.Parse(args[1]) : 51211;

            // The host's part: a terminal stands at ip:port.
            StandInTerminal terminal = StandInTerminal.Place(ip, port, 541530001, false);

            // The server listens on the next port, 51212 by default, but nothing here calls
            // startService, so it is only handed to the connector.
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer(port + 1);
            // The serial number 541530001 must match the one the terminal was placed with above.
            Connector connector = new Connector("1", "Entrance", "Lobby", 541530001, ip, port, 0, (int)supremaMode.direct, server,
                false, true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            connector.DeviceConnected += (sender, idDevice) => Console.WriteLine("Event: device {0} connected", idDevice);
            connector.DeviceDisconnected += (sender, idDevice) => Console.WriteLine("Event: device {0} disconnected", idDevice);
            connector.DeviceConnectionError += (sender, e) => Console.WriteLine("Event: device {0} error: {1}", e.IdDevice, e.Error);
            // X4 prints the event code as four hex digits, so VERIFY_SUCCESS_CARD (4102) shows as
            // 0x1006.
            connector.DeviceUserVerify += (sender, e) => Console.WriteLine("Event: user {0} verified at device {1}, code 0x{2:X4}, {3}, T&A key {4}",
                e.IdUser, e.IdDevice, e.EventCode, e.DateTime, e.TnaKey);

            Console.WriteLine("ConnectEthernet {0}:{1}: {2}", ip, port, connector.ConnectEthernet());
            Console.WriteLine("SetDeviceTime: {0}", connector.SetDeviceTime(0));

            // 2 × 768 = 1536 bytes, two fingerprint records of 768 bytes each; seed 7 makes the
            // bytes the same on every run, and both users share them.
            byte[] templates = new byte[2 * 768];
            new Random(7).NextBytes(templates);
            Console.WriteLine("Enroll 1001: {0}", connector.SetCompleteUserInfo(1001, "Ana Silva", 1234, true, 0, "3001", 2, templates, 0, 1, AccessUtils.AccessUtils.GenerateFacesTable()));
            Console.WriteLine("Enroll 1002: {0}", connector.SetCompleteUserInfo(1002, "Rui Costa", 4321, true, 1, "3002;3003", 1, templates, 0, 1, AccessUtils.AccessUtils.GenerateFacesTable()));

            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                // The fingers column holds a nested DataTable; the cast throws if a row holds
                // anything else.
                Console.WriteLine("User {0} {1}, card {2}, {3} fingerprints", user["userId"], user["name"], user["card"], ((DataTable)user["fingers"]).Rows.Count);
            }

            // The host's part: user 1001 authenticates at the terminal with a card, pressing T&A key 1.
            terminal.Authenticate("1001", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY1);

            foreach (DataRow log in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
            {
                Console.WriteLine("Log: user {0}, code 0x{1:X4}, {2}, T&A key {3}", log["userId"], log["eventCode"], log["dateTime"], log["tnaKey"]);
            }

            Console.WriteLine("DeleteEnrollData 1002: {0}", connector.DeleteEnrollData(1002, 0));
            // Read again after the delete, so the count reflects the removal of user 1002.
            Console.WriteLine("Users left: {0}", connector.GetAllUserInfo().Rows.Count);
            Console.WriteLine("Disconnect: {0}", connector.Disconnect());
        }
    }
}
