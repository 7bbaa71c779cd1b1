// STAND-IN: the functions of Suprema's BioStar 2 device SDK (native BS_SDK_V2 behind its C# wrapper), which no
// package registry serves. Written from SupremaFirmware2DeviceConnector's calls, with only the functions it calls;
// instead of talking to a terminal over the network they work on the StandInTerminal placed at the address asked.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace SupremaServer
{
    public static class API
    {
        public delegate void OnLogReceived(uint deviceID, IntPtr log);
        public delegate void OnReadyToScan(uint deviceID, uint sequence);
        public delegate bool IsAcceptableUserID(string userID);

        public static readonly Dictionary<BS2DeviceTypeEnum, string> productNameDictionary = new Dictionary<BS2DeviceTypeEnum, string>
        {
            { BS2DeviceTypeEnum.UNKNOWN, "Unknown device" },
            { BS2DeviceTypeEnum.BIOSTATION_2, "BioStation 2" },
            { BS2DeviceTypeEnum.BIOENTRY_W2, "BioEntry W2" },
            { BS2DeviceTypeEnum.XPASS_2, "XPass 2" },
            { BS2DeviceTypeEnum.FACESTATION_F2, "FaceStation F2" },
            { BS2DeviceTypeEnum.SECURE_IO_2, "Secure I/O 2" },
            { BS2DeviceTypeEnum.DOOR_MODULE_20, "DM-20" }
        };

        private class Context
        {
            public readonly Dictionary<uint, StandInTerminal> devices = new Dictionary<uint, StandInTerminal>();
        }

        private const int USER_ID_SIZE = 32;
        private const int FINGER_TEMPLATE_SIZE = 384;

        public static IntPtr BS2_AllocateContext()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Context()));
        }

        /// <summary>
        /// Does nothing and reports success in this stub, whereas the SDK's call prepares its own
        /// processing and returns an error code when that fails.
        /// </summary>
        public static int BS2_Initialize(IntPtr context)
        {
            return (int)BS2ErrorCode.BS_SDK_SUCCESS;
        }

        public static void BS2_ReleaseContext(IntPtr context)
        {
            GCHandle.FromIntPtr(context).Free();
        }

        public static void BS2_ReleaseObject(IntPtr obj)
        {
            Marshal.FreeHGlobal(obj);
        }

        private static Dictionary<uint, StandInTerminal> Devices(IntPtr context)
        {
            return ((Context)GCHandle.FromIntPtr(context).Target).devices;
        }

        private static StandInTerminal Device(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal;
            Devices(context).TryGetValue(deviceID, out terminal);
            return terminal;
        }

        private const int NOT_CONNECTED = (int)BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED;
        private const int SUCCESS = (int)BS2ErrorCode.BS_SDK_SUCCESS;

        /// <summary>
        /// In this stub no socket is opened: the address and port only look up a terminal placed in
        /// memory, and an unknown address gives the socket error, whereas the SDK connects to the
        /// device over the network.
        /// </summary>
        public static int BS2_ConnectDeviceViaIP(IntPtr context, IntPtr deviceAddress, ushort devicePort, out uint deviceID)
        {
            StandInTerminal terminal = StandInTerminal.At(Marshal.PtrToStringAnsi(deviceAddress), devicePort);
            deviceID = 0;
            if (terminal == null)
                return (int)BS2ErrorCode.BS_SDK_ERROR_CANNOT_CONNECT_SOCKET;

            deviceID = terminal.DeviceID;
            Devices(context)[deviceID] = terminal;
            return SUCCESS;
        }

        public static int BS2_DisconnectDevice(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Monitor(context, null);
            Devices(context).Remove(deviceID);
            return SUCCESS;
        }

        public static int BS2_GetDeviceInfo(IntPtr context, uint deviceID, out BS2SimpleDeviceInfo deviceInfo)
        {
            StandInTerminal terminal = Device(context, deviceID);
            deviceInfo = terminal == null ? new BS2SimpleDeviceInfo() : terminal.Info;
            return terminal == null ? NOT_CONNECTED : SUCCESS;
        }

        public static int BS2_GetDeviceInfoEx(IntPtr context, uint deviceID, out BS2SimpleDeviceInfo deviceInfo, out BS2SimpleDeviceInfoEx deviceInfoEx)
        {
            StandInTerminal terminal = Device(context, deviceID);
            deviceInfoEx = terminal == null ? new BS2SimpleDeviceInfoEx() : terminal.InfoEx;
            return BS2_GetDeviceInfo(context, deviceID, out deviceInfo);
        }

        public static int BS2_GetDeviceTime(IntPtr context, uint deviceID, out uint timestamp)
        {
            StandInTerminal terminal = Device(context, deviceID);
            timestamp = terminal == null ? 0 : Convert.ToUInt32(Util.ConvertToUnixTimestamp(terminal.Clock));
            return terminal == null ? NOT_CONNECTED : SUCCESS;
        }

        public static int BS2_SetDeviceTime(IntPtr context, uint deviceID, uint timestamp)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.clockOffset = Util.ConvertFromUnixTimestamp(timestamp) - DateTime.Now;
            return SUCCESS;
        }

        /// <summary>
        /// Only counts the call in this stub; the SDK's call makes the device restart.
        /// </summary>
        public static int BS2_RebootDevice(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Reboots++;
            return SUCCESS;
        }

        public static int BS2_StartMonitoringLog(IntPtr context, uint deviceID, OnLogReceived cbOnLogReceived)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Monitor(context, cbOnLogReceived);
            return SUCCESS;
        }

        public static int BS2_StopMonitoringLog(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Monitor(context, null);
            return SUCCESS;
        }

        /// <summary>
        /// The events after eventId, oldest first, at most amount of them, as an array of BS2Event.
        /// </summary>
        public static int BS2_GetLog(IntPtr context, uint deviceID, uint eventId, uint amount, out IntPtr logObjs, out uint numLog)
        {
            StandInTerminal terminal = Device(context, deviceID);
            logObjs = IntPtr.Zero;
            numLog = 0;
            if (terminal == null)
                return NOT_CONNECTED;

            List<BS2Event> events = terminal.EventsAfter(eventId, amount);
            logObjs = WriteArray(events);
            numLog = (uint)events.Count;
            return SUCCESS;
        }

        public static int BS2_ClearLog(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            lock (terminal.Log)
            {
                terminal.Log.Clear();
            }
            return SUCCESS;
        }

        /// <summary>
        /// The ids of the users, 32 bytes each.
        /// </summary>
        public static int BS2_GetUserList(IntPtr context, uint deviceID, out IntPtr outUidObjs, out uint outNumUids, IsAcceptableUserID cbIsAcceptableUserID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            outUidObjs = IntPtr.Zero;
            outNumUids = 0;
            if (terminal == null)
                return NOT_CONNECTED;

            List<byte> uids = new List<byte>();
            foreach (StandInTerminal.User user in terminal.Users)
            {
                if (cbIsAcceptableUserID == null || cbIsAcceptableUserID(user.UserID))
                {
                    uids.AddRange(user.Header.userID);
                    outNumUids++;
                }
            }
            if (outNumUids > 0)
            {
                outUidObjs = Marshal.AllocHGlobal(uids.Count);
                Marshal.Copy(uids.ToArray(), 0, outUidObjs, uids.Count);
            }
            return SUCCESS;
        }

        /// <summary>
        /// userMask is ignored in this stub, which fills every part of each user, while the SDK
        /// fetches only the parts the mask selects.
        /// </summary>
        public static int BS2_GetUserDatas(IntPtr context, uint deviceID, IntPtr uids, uint uidCount, BS2UserBlob[] userBlob, uint userMask)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            List<StandInTerminal.User> users = FindUsers(terminal, uids, uidCount);
            if (users == null)
                return (int)BS2ErrorCode.BS_SDK_ERROR_USER_NOT_FOUND;

            for (int i = 0; i < users.Count; i++)
            {
                StandInTerminal.User user = users[i];
                BS2UserBlob blob = Util.AllocateStructure<BS2UserBlob>();
                blob.user = ReadHeader(user, user.Faces.Count);
                blob.setting = user.Setting;
                Encoding.UTF8.GetBytes(user.Name, 0, user.Name.Length, blob.name, 0);
                Array.Copy(user.Pin, blob.pin, blob.pin.Length);
                blob.cardObjs = WriteArray(user.Cards);
                blob.fingerObjs = WriteArray(user.Fingers);
                blob.faceObjs = WriteArray(user.Faces);
                userBlob[i] = blob;
            }
            return SUCCESS;
        }

        public static int BS2_GetUserDatasFaceEx(IntPtr context, uint deviceID, IntPtr uids, uint uidCount, BS2UserFaceExBlob[] userBlob, uint userMask)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            List<StandInTerminal.User> users = FindUsers(terminal, uids, uidCount);
            if (users == null)
                return (int)BS2ErrorCode.BS_SDK_ERROR_USER_NOT_FOUND;

            for (int i = 0; i < users.Count; i++)
            {
                StandInTerminal.User user = users[i];
                BS2UserFaceExBlob blob = Util.AllocateStructure<BS2UserFaceExBlob>();
                blob.user = ReadHeader(user, user.FaceExImages.Count);
                blob.setting = user.Setting;
                Encoding.UTF8.GetBytes(user.Name, 0, user.Name.Length, blob.name, 0);
                Array.Copy(user.Pin, blob.pin, blob.pin.Length);
                blob.cardObjs = WriteArray(user.Cards);
                blob.fingerObjs = WriteArray(user.Fingers);
                List<BS2FaceExWarped> faces = new List<BS2FaceExWarped>();
                foreach (byte[] image in user.FaceExImages)
                {
                    BS2FaceExWarped face = Util.AllocateStructure<BS2FaceExWarped>();
                    face.faceIndex = (byte)faces.Count;
                    face.imageLen = (uint)image.Length;
                    Array.Copy(image, face.imageData, image.Length);
                    faces.Add(face);
                }
                blob.faceExObjs = WriteArray(faces);
                userBlob[i] = blob;
            }
            return SUCCESS;
        }

        /// <summary>
        /// Enrolls users, each with its cards, fingerprints and faces; a user already there is replaced.
        /// </summary>
        public static int BS2_EnrolUser(IntPtr context, uint deviceID, BS2UserBlob[] userBlob, uint userCount, byte overwrite)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            for (int i = 0; i < userCount; i++)
            {
                StandInTerminal.User user = NewUser(userBlob[i].user, userBlob[i].setting, userBlob[i].name, userBlob[i].pin, userBlob[i].cardObjs, userBlob[i].fingerObjs);
                user.Faces = ReadArray<BS2Face>(userBlob[i].faceObjs, userBlob[i].user.numFaces);
                // Store replaces a user with the same id whatever overwrite says; in the SDK the
                // overwrite flag decides whether an existing user may be replaced.
                Store(terminal, user);
            }
            return SUCCESS;
        }

        /// <summary>
        /// Enrolls users of a face-ex terminal: each face is a BS2FaceExUnwarped followed by its image.
        /// </summary>
        public static int BS2_EnrollUserFaceEx(IntPtr context, uint deviceID, BS2UserFaceExBlob[] userBlob, uint userCount, byte overwrite)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            for (int i = 0; i < userCount; i++)
            {
                StandInTerminal.User user = NewUser(userBlob[i].user, userBlob[i].setting, userBlob[i].name, userBlob[i].pin, userBlob[i].cardObjs, userBlob[i].fingerObjs);
                IntPtr facePtr = userBlob[i].faceExObjs;
                for (int face = 0; facePtr != IntPtr.Zero && face < userBlob[i].user.numFaces; face++)
                {
                    BS2FaceExUnwarped unwarped = (BS2FaceExUnwarped)Marshal.PtrToStructure(facePtr, typeof(BS2FaceExUnwarped));
                    if (unwarped.imageLen > BS2FaceExWarped.IMAGE_SIZE)
                        return (int)BS2ErrorCode.BS_SDK_ERROR_INVALID_PARAM;

                    facePtr += Marshal.SizeOf(typeof(BS2FaceExUnwarped));
                    byte[] image = new byte[unwarped.imageLen];
                    Marshal.Copy(facePtr, image, 0, image.Length);
                    facePtr += image.Length;
                    user.FaceExImages.Add(image);
                }
                Store(terminal, user);
            }
            return SUCCESS;
        }

        public static int BS2_SetAuthOperatorLevelEx(IntPtr context, uint deviceID, IntPtr operatorLevelObj, uint operatorLevelCount)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            foreach (BS2AuthOperatorLevel operatorLevel in ReadArray<BS2AuthOperatorLevel>(operatorLevelObj, operatorLevelCount))
            {
                StandInTerminal.User user = terminal.FindUser(Encoding.UTF8.GetString(operatorLevel.userID).TrimEnd('\0'));
                if (user == null)
                    return (int)BS2ErrorCode.BS_SDK_ERROR_USER_NOT_FOUND;
                user.OperatorLevel = operatorLevel.level;
            }
            return SUCCESS;
        }

        public static int BS2_RemoveUser(IntPtr context, uint deviceID, IntPtr uids, uint uidCount)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            List<StandInTerminal.User> users = FindUsers(terminal, uids, uidCount);
            if (users == null)
                return (int)BS2ErrorCode.BS_SDK_ERROR_USER_NOT_FOUND;

            terminal.Users.RemoveAll(users.Contains);
            return SUCCESS;
        }

        public static int BS2_RemoveAllUser(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Users.Clear();
            return SUCCESS;
        }

        /// <summary>
        /// Writes the 32-byte hash of the PIN (an ANSI string) to pinCode.
        /// </summary>
        public static int BS2_MakePinCode(IntPtr context, IntPtr plaintext, IntPtr pinCode)
        {
            byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes(Marshal.PtrToStringAnsi(plaintext)));
            Marshal.Copy(hash, 0, pinCode, hash.Length);
            return SUCCESS;
        }

        /// <summary>
        /// Waits for a card at the terminal and reads it as a BS2CSNCard.
        /// </summary>
        public static int BS2_ScanCard(IntPtr context, uint deviceID, out BS2Card card, OnReadyToScan cbReadyToScan)
        {
            StandInTerminal terminal = Device(context, deviceID);
            card = Util.AllocateStructure<BS2Card>();
            if (terminal == null)
                return NOT_CONNECTED;

            if (cbReadyToScan != null)
                cbReadyToScan(deviceID, 0);
            long cardNumber;
            if (!terminal.cards.TryTake(out cardNumber, StandInTerminal.ScanTimeout))
                return (int)BS2ErrorCode.BS_SDK_ERROR_TIMEOUT;

            card.cardUnion[1] = 32;
            byte[] number = BitConverter.GetBytes(cardNumber);
            Array.Reverse(number);
            Array.Copy(number, 0, card.cardUnion, card.cardUnion.Length - number.Length, number.Length);
            return SUCCESS;
        }

        /// <summary>
        /// Captures the finger placed at the terminal as the templateIndex-th template of the fingerprint.
        /// </summary>
        public static int BS2_ScanFingerprint(IntPtr context, uint deviceID, ref BS2Fingerprint finger, uint templateIndex, uint quality, byte templateFormat, OnReadyToScan cbReadyToScan)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            if (cbReadyToScan != null)
                cbReadyToScan(deviceID, templateIndex);
            StandInTerminal.Finger placed;
            if (!terminal.fingers.TryTake(out placed, StandInTerminal.ScanTimeout))
                return (int)BS2ErrorCode.BS_SDK_ERROR_TIMEOUT;
            // templateFormat is ignored in this stub, which copies the placed template as it is,
            // whereas the SDK captures the template in the format asked for.
            if (placed.Quality < quality)
                return (int)BS2ErrorCode.BS_SDK_ERROR_CAPTURE_LOW_QUALITY;

            Array.Copy(placed.Template, 0, finger.data, templateIndex * FINGER_TEMPLATE_SIZE, FINGER_TEMPLATE_SIZE);
            return SUCCESS;
        }

        /// <summary>
        /// Succeeds when the fingerprint's two templates are of the same finger.
        /// </summary>
        public static int BS2_VerifyFingerprint(IntPtr context, uint deviceID, ref BS2Fingerprint finger)
        {
            if (Device(context, deviceID) == null)
                return NOT_CONNECTED;

            // Byte-for-byte equality of the two templates counts as a match in this stub, unlike
            // the SDK, which compares them with its fingerprint matcher, so two differing captures
            // of one finger fail here.
            for (int i = 0; i < FINGER_TEMPLATE_SIZE; i++)
            {
                if (finger.data[i] != finger.data[FINGER_TEMPLATE_SIZE + i])
                    return (int)BS2ErrorCode.BS_SDK_ERROR_NOT_SAME_FINGERPRINT;
            }
            return SUCCESS;
        }

        public static int BS2_GetFingerprintConfig(IntPtr context, uint deviceID, out BS2FingerprintConfig config)
        {
            StandInTerminal terminal = Device(context, deviceID);
            config = terminal == null ? new BS2FingerprintConfig() : terminal.FingerprintConfig;
            return terminal == null ? NOT_CONNECTED : SUCCESS;
        }

        /// <summary>
        /// Adds the doors, or replaces those with the same id.
        /// </summary>
        public static int BS2_SetDoor(IntPtr context, uint deviceID, IntPtr doorObjs, uint doorCount)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            foreach (BS2Door door in ReadArray<BS2Door>(doorObjs, doorCount))
            {
                terminal.Doors.RemoveAll(stored => stored.doorID == door.doorID);
                terminal.Doors.Add(door);
            }
            return SUCCESS;
        }

        public static int BS2_RemoveAllDoor(IntPtr context, uint deviceID)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Doors.Clear();
            return SUCCESS;
        }

        public static int BS2_SetAuthConfig(IntPtr context, uint deviceID, ref BS2AuthConfig config)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.AuthConfig = config;
            return SUCCESS;
        }

        public static int BS2_SetSystemConfig(IntPtr context, uint deviceID, ref BS2SystemConfig config)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.SystemConfig = config;
            return SUCCESS;
        }

        public static int BS2_GetRS485Config(IntPtr context, uint deviceID, out BS2Rs485Config config)
        {
            StandInTerminal terminal = Device(context, deviceID);
            config = terminal == null ? new BS2Rs485Config() : terminal.Rs485Config;
            return terminal == null ? NOT_CONNECTED : SUCCESS;
        }

        public static int BS2_SetRS485Config(IntPtr context, uint deviceID, ref BS2Rs485Config config)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Rs485Config = config;
            return SUCCESS;
        }

        /// <summary>
        /// The RS485 slaves of the terminal, as an array of BS2Rs485SlaveDevice.
        /// </summary>
        public static int BS2_GetSlaveDevice(IntPtr context, uint deviceID, out IntPtr slaveDeviceObj, out uint slaveDeviceCount)
        {
            StandInTerminal terminal = Device(context, deviceID);
            slaveDeviceObj = IntPtr.Zero;
            slaveDeviceCount = 0;
            if (terminal == null)
                return NOT_CONNECTED;

            slaveDeviceObj = WriteArray(terminal.Slaves);
            slaveDeviceCount = (uint)terminal.Slaves.Count;
            return SUCCESS;
        }

        public static int BS2_SetSlaveDevice(IntPtr context, uint deviceID, IntPtr slaveDeviceObj, uint slaveDeviceCount)
        {
            StandInTerminal terminal = Device(context, deviceID);
            if (terminal == null)
                return NOT_CONNECTED;

            terminal.Slaves.Clear();
            terminal.Slaves.AddRange(ReadArray<BS2Rs485SlaveDevice>(slaveDeviceObj, slaveDeviceCount));
            return SUCCESS;
        }

        /// <summary>
        /// The users with the given ids (32 bytes each), or null when one of them is not on the terminal.
        /// </summary>
        private static List<StandInTerminal.User> FindUsers(StandInTerminal terminal, IntPtr uids, uint uidCount)
        {
            List<StandInTerminal.User> users = new List<StandInTerminal.User>();
            byte[] uid = new byte[USER_ID_SIZE];
            for (int i = 0; i < uidCount; i++)
            {
                Marshal.Copy(uids + i * USER_ID_SIZE, uid, 0, USER_ID_SIZE);
                StandInTerminal.User user = terminal.FindUser(Encoding.UTF8.GetString(uid).TrimEnd('\0'));
                if (user == null)
                    return null;
                users.Add(user);
            }
            return users;
        }

        private static BS2User ReadHeader(StandInTerminal.User user, int numFaces)
        {
            BS2User header = user.Header;
            header.numCards = (byte)user.Cards.Count;
            header.numFingers = (byte)user.Fingers.Count;
            header.numFaces = (byte)numFaces;
            return header;
        }

        private static StandInTerminal.User NewUser(BS2User header, BS2UserSetting setting, byte[] name, byte[] pin, IntPtr cardObjs, IntPtr fingerObjs)
        {
            StandInTerminal.User user = new StandInTerminal.User();
            user.UserID = Encoding.UTF8.GetString(header.userID).TrimEnd('\0');
            user.Header = header;
            user.Setting = setting;
            user.Name = Encoding.UTF8.GetString(name).TrimEnd('\0');
            user.Pin = (byte[])pin.Clone();
            user.Cards = ReadArray<BS2CSNCard>(cardObjs, header.numCards);
            user.Fingers = ReadArray<BS2Fingerprint>(fingerObjs, header.numFingers);
            return user;
        }

        private static void Store(StandInTerminal terminal, StandInTerminal.User user)
        {
            int index = terminal.Users.FindIndex(stored => stored.UserID == user.UserID);
            if (index < 0)
                terminal.Users.Add(user);
            else
                terminal.Users[index] = user;
        }

        private static List<T> ReadArray<T>(IntPtr ptr, uint count) where T : struct
        {
            List<T> items = new List<T>();
            for (int i = 0; ptr != IntPtr.Zero && i < count; i++)
            {
                items.Add((T)Marshal.PtrToStructure(ptr + i * Marshal.SizeOf(typeof(T)), typeof(T)));
            }
            return items;
        }

        private static IntPtr WriteArray<T>(List<T> items) where T : struct
        {
            if (items.Count == 0)
                return IntPtr.Zero;

            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Marshal.StructureToPtr(items[i], ptr + i * size, false);
            }
            return ptr;
        }
    }
}
