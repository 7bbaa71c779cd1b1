using System.Linq;
using SupremaServer;
using Xunit;

namespace SupremaConnector.Tests
{
    public class ScanTests
    {
        private static readonly byte[] Finger = TestDevice.Bytes(384, 10);

        [Theory]
        [InlineData(123456789L, "123456789;0")]
        [InlineData(-1L, "-1")]
        public void ReadCardWithReturn_ReturnsThePresentedCardAndResumesRealTime(long card, string expected)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal, realTimeMovs: true);
            bool verified = false;
            connector.DeviceUserVerify += (sender, e) => verified = true;
            if (card >= 0)
                terminal.PresentCard(card);

            Assert.Equal(expected, connector.ReadCardWithReturn());

            // Real-time reads resume after the card read, so this authentication still raises
            // DeviceUserVerify.
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY1);
            Assert.True(verified);
        }

        [Fact]
        public void StartEnrollWithReturn_RetriesALowQualityCaptureAndReturnsBothTemplates()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            // The capture at quality 20 is retried; the two at 80 give both templates, 768 bytes
            // in all.
            terminal.PlaceFinger(Finger, 20);
            terminal.PlaceFinger(Finger, 80);
            terminal.PlaceFinger(Finger, 80);

            Assert.Equal(Finger.Concat(Finger), connector.StartEnrollWithReturn(1, 0));
        }

        [Fact]
        public void StartEnrollWithReturn_FailsForDifferentFingersOrNoFinger()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            terminal.PlaceFinger(Finger, 80);
            // The two captures differ, so the first enrolment returns empty; the second call is
            // the no-finger case and returns empty too.
            terminal.PlaceFinger(TestDevice.Bytes(384, 11), 80);

            Assert.Empty(connector.StartEnrollWithReturn(1, 0));
            Assert.Empty(connector.StartEnrollWithReturn(1, 0));
        }
    }
}
