using System.Linq;
using System.Text;
using SupremaServer;
using Xunit;

namespace SupremaConnector.Tests
{
    public class SetupTests
    {
        [Theory]
        [InlineData("", 0u)]
        [InlineData("700", 700u)]
        public void SupremaAddDoor_SetsDoorOneWithItsPartsAndRemoveDoorClearsIt(string secureIO, uint secureIODevice)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            uint partsDevice = secureIODevice == 0 ? terminal.DeviceID : secureIODevice;

            // The single timeout 7 sets both auto-lock and held-open; the relay goes to port 1,
            // the button to port 2 with switch type 1, the sensor to port 3 with switch type 0.
            Assert.True(connector.SupremaAddDoor("Main", 7, 1, 2, 1, secureIO, true, false, 3, 0, true));

            BS2Door door = Assert.Single(terminal.Doors);
            // The door is stored as door 1.
            Assert.Equal(1u, door.doorID);
            // The name is a fixed byte array padded with zeros, hence the trim.
            Assert.Equal("Main", Encoding.UTF8.GetString(door.name).TrimEnd('\0'));
            Assert.Equal(terminal.DeviceID, door.entryDeviceID);
            Assert.Equal(terminal.DeviceID, door.exitDeviceID);
            Assert.Equal(7u, door.autoLockTimeout);
            Assert.Equal(7u, door.heldOpenTimeout);
            Assert.Equal(new uint[] { partsDevice, 1 }, new uint[] { door.relay.deviceID, door.relay.port });
            Assert.Equal(new uint[] { partsDevice, 3, 0 }, new uint[] { door.sensor.deviceID, door.sensor.port, door.sensor.switchType });
            Assert.Equal(new uint[] { terminal.DeviceID, 2, 1 }, new uint[] { door.button.deviceID, door.button.port, door.button.switchType });

            Assert.True(connector.SupremaRemoveDoor());
            Assert.Empty(terminal.Doors);
        }

        [Fact]
        public void SupremaAuthConfig_SchedulesTheGivenModesOnly()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);

            // Modes 1 and 3 from the semicolon list become ones in authSchedule and every other
            // entry stays zero; true and false become 1 and 0, and the timeout is 15.
            Assert.True(connector.SupremaAuthConfig("1;3", true, false, 15));

            BS2AuthConfig config = terminal.AuthConfig;
            Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, config.authSchedule.Length).Where(mode => config.authSchedule[mode] == 1));
            Assert.Equal(new byte[] { 1, 0, 15 }, new[] { config.useServerMatching, config.useFullAccess, config.authTimeout });
        }

        [Theory]
        [InlineData(-3, -3 * 3600)]
        [InlineData(13, 0)]
        public void SupremSystemConfig_SetsTheTimezoneInSecondsAndTheFlags(int hours, int seconds)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);

            // The six flags read back as 1, 0, 1, 0, 1, 1 and 30 becomes cameraFrequency.
            Assert.True(connector.SupremSystemConfig(hours, true, false, true, false, true, 30, true));

            BS2SystemConfig config = terminal.SystemConfig;
            Assert.Equal(seconds, config.timezone);
            Assert.Equal(new byte[] { 1, 0, 1, 0, 1, 1 }, new[] { config.syncTime, config.useInterphone, config.keyEncrypted, config.useJobCode, config.useAlphanumericID, config.secureTamper });
            Assert.Equal(30u, config.cameraFrequency);
        }

        [Fact]
        public void SupremaFindSlave_EnablesOsdpOnTheFirstSlaveOnly()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            // With no slaves the answer is an empty string.
            Assert.Equal("", connector.SupremaFindSlave());
            terminal.AddSlave(801, BS2DeviceTypeEnum.SECURE_IO_2, false);
            terminal.AddSlave(802, BS2DeviceTypeEnum.XPASS_2, true);
            terminal.AddSlave(803, BS2DeviceTypeEnum.DOOR_MODULE_20, true);

            // The id returned is that of 803, the door module; afterwards OSDP is on for the first
            // slave and off for the other two, whatever they had before.
            Assert.Equal("803", connector.SupremaFindSlave());
            Assert.Equal(new byte[] { 1, 0, 0 }, terminal.Slaves.Select(slave => slave.enableOSDP));
        }

        [Fact]
        public void SupremaSetRS485_SetsTheMode()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);

            Assert.True(connector.SupremaSetRS485(2));
            Assert.Equal(2, terminal.Rs485Config.mode);
            // Setting mode 2 when it is already 2 also succeeds.
            Assert.True(connector.SupremaSetRS485(2));
            Assert.Equal(2, terminal.Rs485Config.mode);
        }
    }
}
