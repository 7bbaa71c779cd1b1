/*
 * Tests reading the terminal's log into a table, the real-time verify events raised as the
 * terminal logs, and clearing the log. Events are made with StandInTerminal.Authenticate, which
 * logs each one and hands it to any monitoring callback during that call, so real-time events can
 * be asserted right after it; ReadLog then pulls the rows the connector keeps from the log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DeviceConnections;
using SupremaServer;
using Xunit;

namespace SupremaConnector.Tests
{
    public class LogTests
    {
        /// <summary>
        /// A winter time, so the daylight-saving test can show such events are not moved.
        /// </summary>
        private static readonly DateTime Winter = new DateTime(2026, 1, 15, 12, 0, 0);

        private static DataTable ReadLog(SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector connector)
        {
            // With false as the first argument the range of now to now filters nothing out, as the
            // tests get back events from other days.
            return connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
        }

        [Fact]
        public void GetGeneralLogData_ReturnsOnlyAuthenticationsWithAUser()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            // Of these nine events only three come back, in log order: the card verification of 1
            // and the duress events of 2 and 3; the failures, the enrolment, the alarm, the door
            // event and the identify with no user are dropped.
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY1, Winter);
            terminal.Authenticate("", BS2EventCodeEnum.DOOR_OPENED, BS2TNAKeyEnum.UNSPECIFIED);
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_FAIL, BS2TNAKeyEnum.KEY1);
            terminal.Authenticate("1", BS2EventCodeEnum.USER_ENROLL_SUCCESS, BS2TNAKeyEnum.UNSPECIFIED);
            terminal.Authenticate("1", BS2EventCodeEnum.ZONE_APB_ALARM, BS2TNAKeyEnum.UNSPECIFIED);
            terminal.Authenticate("1", BS2EventCodeEnum.IDENTIFY_FAIL, BS2TNAKeyEnum.KEY1);
            terminal.Authenticate("", BS2EventCodeEnum.IDENTIFY_SUCCESS, BS2TNAKeyEnum.KEY1);
            terminal.Authenticate("2", BS2EventCodeEnum.IDENTIFY_DURESS_FACE, BS2TNAKeyEnum.KEY3, Winter.AddMinutes(1));
            terminal.Authenticate("3", BS2EventCodeEnum.VERIFY_DURESS, BS2TNAKeyEnum.KEY2, Winter.AddMinutes(2));

            DataTable log = ReadLog(connector);

            Assert.Equal(new object[] { "1", "2", "3" }, log.Rows.Cast<DataRow>().Select(row => row["userId"]));
            Assert.Equal((int)BS2EventCodeEnum.IDENTIFY_DURESS_FACE, log.Rows[1]["eventCode"]);
            Assert.Equal(Winter.AddMinutes(1), log.Rows[1]["dateTime"]);
            // KEY3 reaches the table as the number 3.
            Assert.Equal(3, log.Rows[1]["tnaKey"]);
            // GetNewRecords, called after this read, returns the same number of rows.
            Assert.Equal(log.Rows.Count, connector.GetNewRecords().Rows.Count);
        }

        [Fact]
        public void GetGeneralLogData_ReadsPastOnePage()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            // 1030 events, each with its own user id, and all of them must come back in order.
            for (int i = 1; i <= 1030; i++)
            {
                terminal.Authenticate(i.ToString(), BS2EventCodeEnum.VERIFY_SUCCESS, BS2TNAKeyEnum.KEY1);
            }

            DataTable log = ReadLog(connector);

            Assert.Equal(1030, log.Rows.Count);
            Assert.Equal("1030", log.Rows[1029]["userId"]);
        }

        [Fact]
        public void GetGeneralLogData_MovesUkSummerTimeEventsOnly()
        {
            // One hour is added in summer time: the July event moves from noon to one o'clock,
            // while the winter event stays as logged.
            var connector = TestDevice.Connect(out StandInTerminal terminal, addHoursInDaylightSavings: 1);
            DateTime summer = new DateTime(2026, 7, 1, 12, 0, 0);
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS, BS2TNAKeyEnum.KEY1, summer);
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS, BS2TNAKeyEnum.KEY1, Winter);

            DataTable log = ReadLog(connector);

            Assert.Equal(summer.AddHours(1), log.Rows[0]["dateTime"]);
            Assert.Equal(Winter, log.Rows[1]["dateTime"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RealTime_RaisesUserVerifyForAuthenticationsUntilStopped(bool disconnect)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal, realTimeMovs: true);
            List<DeviceConnVerifyEventArgs> verified = new List<DeviceConnVerifyEventArgs>();
            connector.DeviceUserVerify += (sender, e) => verified.Add(e);

            // The card verification raises DeviceUserVerify with the user id as a number and the
            // TNA key as 2; the door event with no user raises nothing.
            terminal.Authenticate("1001", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY2, Winter);
            terminal.Authenticate("", BS2EventCodeEnum.DOOR_UNLOCKED, BS2TNAKeyEnum.UNSPECIFIED);

            DeviceConnVerifyEventArgs e1 = Assert.Single(verified);
            // The id is the terminal's device id as text, which TestDevice makes equal to the
            // connector's port id.
            Assert.Equal(terminal.DeviceID.ToString(), e1.IdDevice);
            Assert.Equal(1001, e1.IdUser);
            Assert.Equal((int)BS2EventCodeEnum.VERIFY_SUCCESS_CARD, e1.EventCode);
            Assert.Equal(Winter, e1.DateTime);
            Assert.Equal(2, e1.TnaKey);

            // Disconnect and StopRealTimeReads each end the monitoring, so the authentication that
            // follows raises nothing.
            Assert.True(disconnect ? connector.Disconnect() : connector.StopRealTimeReads());
            terminal.Authenticate("1001", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY2);
            Assert.Single(verified);
        }

        [Fact]
        public void RealTime_Off_RaisesNothing()
        {
            // Real time is off unless Connect is asked for it.
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            bool raised = false;
            connector.DeviceUserVerify += (sender, e) => raised = true;

            terminal.Authenticate("1001", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY2);

            Assert.False(raised);
        }

        [Fact]
        public void ClearLog_EmptiesTheTerminalsLog()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS, BS2TNAKeyEnum.KEY1);

            // ClearLog empties the terminal's own list, not only what the connector reads.
            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(terminal.Log);
            Assert.Empty(ReadLog(connector).Rows);
        }
    }
}
