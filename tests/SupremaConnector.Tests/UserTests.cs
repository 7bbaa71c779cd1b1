using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DeviceConnections;
using SupremaServer;
using Xunit;

namespace SupremaConnector.Tests
{
    public class UserTests
    {
        /// <summary>
        /// Two 768-byte templates back to back, 1536 bytes.
        /// </summary>
        private static readonly byte[] Templates = TestDevice.Bytes(2 * 768, 1);

        [Theory]
        [InlineData(14, 1)]
        [InlineData(4, 0)]
        public void SetCompleteUserInfo_EnrollsTheUserWithOperatorLevelByPrivilege(int privilege, int level)
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            byte[] image = TestDevice.Bytes(16384, 2);

            // The PIN 1234 is stored as the SHA-256 of its ASCII text, each card of 111;222 is
            // stored, and the second finger gets bytes 768 to 1535 of Templates.
            Assert.True(connector.SetCompleteUserInfo(1, "Ana", 1234, true, privilege, "111;222", 2, Templates, 0, 1, TestDevice.Faces(image, TestDevice.Bytes(90240, 3))));

            StandInTerminal.User user = terminal.FindUser("1");
            Assert.Equal("Ana", user.Name);
            Assert.Equal(SHA256.HashData(Encoding.ASCII.GetBytes("1234")), user.Pin);
            Assert.Equal(2, user.Cards.Count);
            Assert.Equal(Templates.Skip(768), user.Fingers[1].data);
            Assert.Equal(image, user.Faces[0].imageData);
            Assert.Equal(level, user.OperatorLevel);
        }

        [Fact]
        public void GetAllUserInfo_ReturnsTheUsersAsEnrolled()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            byte[] image = TestDevice.Bytes(16384, 4);
            connector.SetCompleteUserInfo(1, "Ana", 1234, true, 0, "111;222", 2, Templates, 0, 1, TestDevice.Faces(image, TestDevice.Bytes(90240, 5)));
            // A card given as a number above int.MaxValue comes back unchanged as text.
            connector.SetCompleteUserInfo(2, "Rui", 4321, true, 0, 4000000000u, 1, Templates, 0, null);

            DataTable users = connector.GetAllUserInfo();

            Assert.Equal(new object[] { "1", "2" }, users.Rows.Cast<DataRow>().Select(row => row["userId"]));
            Assert.Equal("Ana", users.Rows[0]["name"]);
            // With two cards, the card column shows the last one, 222.
            Assert.Equal("222", users.Rows[0]["card"]);
            Assert.Equal("4000000000", users.Rows[1]["card"]);
            DataTable fingers = (DataTable)users.Rows[0]["fingers"];
            Assert.Equal(2, fingers.Rows.Count);
            // Fingers and faces come back as nested tables, one row for each finger or face.
            Assert.Equal(Templates.Take(768), (byte[])fingers.Rows[0]["templateBytes"]);
            Assert.Equal(image, (byte[])((DataTable)users.Rows[0]["faces"]).Rows[0]["imageData"]);
            // This overload with its three flags still lists both users.
            Assert.Equal(2, connector.GetAllUserInfo(true, true, false).Rows.Count);
        }

        [Fact]
        public void FaceExTerminal_UserFaceImagePinAndCardComeBack()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal, faceEx: true);
            byte[] jpeg = TestDevice.Bytes(3000, 6);

            // The 3000 bytes go in as the face template with an empty image and come back in the
            // templateBytes column.
            Assert.True(connector.SetCompleteUserInfo(9, "Eva", 1234, true, 0, "111;222", 0, new byte[0], 0, 1, TestDevice.Faces(new byte[0], jpeg)));

            Assert.Equal(SHA256.HashData(Encoding.ASCII.GetBytes("1234")), terminal.FindUser("9").Pin);
            DataRow user = connector.GetAllUserInfo().Rows[0];
            Assert.Equal("Eva", user["name"]);
            Assert.Equal("222", user["card"]);
            Assert.Equal(jpeg, (byte[])((DataTable)user["faces"]).Rows[0]["templateBytes"]);
        }

        [Fact]
        public void FaceExTerminal_RejectedEnrolmentFailsAndRealTimeResumes()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal, faceEx: true, realTimeMovs: true);
            bool verified = false;
            connector.DeviceUserVerify += (sender, e) => verified = true;

            Assert.False(connector.SetCompleteUserInfo(9, "Eva", 1234, true, 0, "111", 0, new byte[0], 0, 1, TestDevice.Faces(new byte[0], TestDevice.Bytes(50000, 9))));

            Assert.Empty(terminal.Users);
            // Real-time reads resume after the failed enrolment.
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY1);
            Assert.True(verified);
        }

        [Fact]
        public void SetCompleteUserInfo_SendsOnlyTheCardsAndFacesItWrites()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            // Users 1 and 2 are on the terminal before user 3 is written.
            connector.SetCompleteUserInfo(1, "Ana", 1, true, 0, 70001u, 0, new byte[0], 0, null);
            connector.SetCompleteUserInfo(2, "Rui", 2, true, 0, 70002u, 0, new byte[0], 0, null);
            DataTable faces = TestDevice.Faces(TestDevice.Bytes(16384, 7), TestDevice.Bytes(90240, 8));
            // A second face with no image and no template is added; it is not stored.
            faces.Rows.Add(1, "", 0, DBNull.Value, 1, 0, DBNull.Value);

            // From 88;abc only 88 becomes a card, and only the first face is stored.
            Assert.True(connector.SetCompleteUserInfo(3, "Eva", 3, true, 0, "88;abc", 0, new byte[0], 0, 1, faces));

            StandInTerminal.User user = terminal.FindUser("3");
            Assert.Equal("88", connector.GetUserInfo(3).Rows[0]["card"]);
            Assert.Single(user.Cards);
            Assert.Single(user.Faces);
        }

        [Fact]
        public void GetUserInfo_ReturnsThatUserOrAnEmptyTable()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            connector.SetCompleteUserInfo(1, "Ana", 1, true, 0, 111u, 0, new byte[0], 0, null);
            connector.SetCompleteUserInfo(2, "Rui", 2, true, 0, 222u, 0, new byte[0], 0, null);

            DataTable user = connector.GetUserInfo(2);

            Assert.Single(user.Rows);
            Assert.Equal("Rui", user.Rows[0]["name"]);
            Assert.Equal("222", user.Rows[0]["card"]);
            // An unknown user gives an empty table, not null.
            Assert.Empty(connector.GetUserInfo(3).Rows);
        }

        [Fact]
        public void DeleteEnrollData_RemovesTheUserAndFailsForAnUnknownOne()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            connector.SetCompleteUserInfo(1, "Ana", 1, true, 0, 111u, 0, new byte[0], 0, null);
            DeviceConnErrorEventArgs error = null;
            connector.DeviceConnectionError += (sender, e) => error = e;

            // Deleting an existing user raises no error event.
            Assert.True(connector.DeleteEnrollData(1, 0));
            Assert.Empty(terminal.Users);
            Assert.Null(error);

            // Deleting the same user again fails and raises DeviceConnectionError.
            Assert.False(connector.DeleteEnrollData(1, 0));
            Assert.NotNull(error);
        }

        [Fact]
        public void ClearAllData_LeavesNoUsersAndNoLog()
        {
            var connector = TestDevice.Connect(out StandInTerminal terminal);
            connector.SetCompleteUserInfo(1, "Ana", 1, true, 0, 111u, 0, new byte[0], 0, null);
            terminal.Authenticate("1", BS2EventCodeEnum.VERIFY_SUCCESS_CARD, BS2TNAKeyEnum.KEY1);

            // ClearAllData removes both the users and the log.
            Assert.True(connector.ClearAllData());
            Assert.Empty(terminal.Users);
            Assert.Empty(terminal.Log);
        }
    }
}
