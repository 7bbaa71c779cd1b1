// STAND-IN: the structs and enums of Suprema's BioStar 2 device SDK (BS_SDK_V2 and its C# wrapper), which no
// package registry serves. Written from what SupremaFirmware2DeviceConnector uses, with only the fields it uses;
// the layouts are the ones the connector writes by hand, the values are this stand-in's own.
using System;
using System.Runtime.InteropServices;

namespace SupremaServer
{
    public enum BS2ErrorCode
    {
        BS_SDK_SUCCESS = 1,
        BS_SDK_ERROR_CANNOT_CONNECT_SOCKET = -1,
        BS_SDK_ERROR_NOT_CONNECTED = -2,
        BS_SDK_ERROR_TIMEOUT = -3,
        BS_SDK_ERROR_CAPTURE_LOW_QUALITY = -4,
        BS_SDK_ERROR_EXTRACTION_LOW_QUALITY = -5,
        BS_SDK_ERROR_NOT_SAME_FINGERPRINT = -6,
        BS_SDK_ERROR_USER_NOT_FOUND = -7,
        BS_SDK_ERROR_INVALID_PARAM = -8
    }

    /// <summary>
    /// The high byte is the event's group, the low byte its sub code.
    /// </summary>
    public enum BS2EventCodeEnum : ushort
    {
        VERIFY_SUCCESS = 0x1000,
        VERIFY_SUCCESS_ID_PIN = 0x1001,
        VERIFY_SUCCESS_ID_FINGER = 0x1002,
        VERIFY_SUCCESS_ID_FINGER_PIN = 0x1003,
        VERIFY_SUCCESS_ID_FACE = 0x1004,
        VERIFY_SUCCESS_ID_FACE_PIN = 0x1005,
        VERIFY_SUCCESS_CARD = 0x1006,
        VERIFY_SUCCESS_CARD_PIN = 0x1007,
        VERIFY_SUCCESS_CARD_FINGER = 0x1008,
        VERIFY_SUCCESS_CARD_FINGER_PIN = 0x1009,
        VERIFY_SUCCESS_CARD_FACE = 0x100A,
        VERIFY_SUCCESS_CARD_FACE_PIN = 0x100B,
        VERIFY_SUCCESS_AOC = 0x100C,
        VERIFY_SUCCESS_AOC_PIN = 0x100D,
        VERIFY_SUCCESS_AOC_FINGER = 0x100E,
        VERIFY_SUCCESS_AOC_FINGER_PIN = 0x100F,

        VERIFY_FAIL = 0x1100,

        VERIFY_DURESS = 0x1200,
        VERIFY_DURESS_ID_PIN = 0x1201,
        VERIFY_DURESS_ID_FINGER = 0x1202,
        VERIFY_DURESS_ID_FINGER_PIN = 0x1203,
        VERIFY_DURESS_ID_FACE = 0x1204,
        VERIFY_DURESS_ID_FACE_PIN = 0x1205,
        VERIFY_DURESS_CARD = 0x1206,
        VERIFY_DURESS_CARD_PIN = 0x1207,
        VERIFY_DURESS_CARD_FINGER = 0x1208,
        VERIFY_DURESS_CARD_FINGER_PIN = 0x1209,
        VERIFY_DURESS_CARD_FACCE = 0x120A,
        VERIFY_DURESS_CARD_FACE_PIN = 0x120B,
        VERIFY_DURESS_AOC = 0x120C,
        VERIFY_DURESS_AOC_PIN = 0x120D,
        VERIFY_DURESS_AOC_FINGER = 0x120E,
        VERIFY_DURESS_AOC_FINGER_PIN = 0x120F,

        IDENTIFY_SUCCESS = 0x1300,
        IDENTIFY_SUCCESS_FINGER = 0x1301,
        IDENTIFY_SUCCESS_FINGER_PIN = 0x1302,
        IDENTIFY_SUCCESS_FACE = 0x1303,
        IDENTIFY_SUCCESS_FACE_PIN = 0x1304,

        IDENTIFY_FAIL = 0x1400,

        IDENTIFY_DURESS = 0x1500,
        IDENTIFY_DURESS_FINGER = 0x1501,
        IDENTIFY_DURESS_FINGER_PIN = 0x1502,
        IDENTIFY_DURESS_FACE = 0x1503,
        IDENTIFY_DURESS_FACE_PIN = 0x1504,

        USER_ENROLL_SUCCESS = 0x2000,
        USER_ENROLL_FAIL = 0x2100,
        USER_UPDATE_SUCCESS = 0x2200,
        USER_UPDATE_FAIL = 0x2300,
        USER_DELETE_SUCCESS = 0x2400,
        USER_DELETE_FAIL = 0x2500,

        DEVICE_INPUT_DETECTED = 0x3000,
        SUPERVISED_INPUT_SHORT = 0x3100,
        SUPERVISED_INPUT_OPEN = 0x3200,

        DOOR_UNLOCKED = 0x4000,
        DOOR_LOCKED = 0x4100,
        DOOR_OPENED = 0x4200,
        DOOR_CLOSED = 0x4300,
        DOOR_FORCED_OPEN = 0x4400,
        DOOR_HELD_OPEN = 0x4500,
        DOOR_FORCED_OPEN_ALARM = 0x4600,
        DOOR_FORCED_OPEN_ALARM_CLEAR = 0x4700,
        DOOR_HELD_OPEN_ALARM = 0x4800,
        DOOR_HELD_OPEN_ALARM_CLEAR = 0x4900,
        DOOR_APB_ALARM = 0x4A00,
        DOOR_APB_ALARM_CLEAR = 0x4B00,

        ZONE_APB_ALARM = 0x5000,
        ZONE_APB_ALARM_CLEAR = 0x5100,
        ZONE_TIMED_APB_ALARM = 0x5200,
        ZONE_TIMED_APB_ALARM_CLEAR = 0x5300,
        ZONE_FIRE_ALARM = 0x5400,
        ZONE_FIRE_ALARM_CLEAR = 0x5500,
        ZONE_SCHEDULED_LOCK_VIOLATION = 0x5600,
        ZONE_SCHEDULED_LOCK_START = 0x5700,
        ZONE_SCHEDULED_LOCK_END = 0x5800,
        ZONE_SCHEDULED_UNLOCK_START = 0x5900,
        ZONE_SCHEDULED_UNLOCK_END = 0x5A00,
        ZONE_SCHEDULED_LOCK_ALARM = 0x5B00,
        ZONE_SCHEDULED_LOCK_ALARM_CLEAR = 0x5C00
    }

    /// <summary>
    /// The time and attendance key the user pressed at the terminal.
    /// </summary>
    public enum BS2TNAKeyEnum : byte
    {
        UNSPECIFIED = 0,
        KEY1 = 1,
        KEY2 = 2,
        KEY3 = 3,
        /// <summary>
        /// This stub's list stops at KEY4; BioStar 2 defines T&amp;A keys up to KEY16, so a higher
        /// key from a real terminal has no named member here.
        /// </summary>
        KEY4 = 4
    }

    public enum BS2FingerprintTemplateFormatEnum : byte
    {
        FORMAT_SUPREMA = 0
    }

    public enum BS2FaceExFlag : byte
    {
        NONE = 0
    }

    public enum DoorFlag : byte
    {
        NONE = 0
    }

    public enum BS2DeviceTypeEnum : ushort
    {
        UNKNOWN = 0,
        BIOSTATION_2 = 1,
        BIOENTRY_W2 = 2,
        XPASS_2 = 3,
        FACESTATION_F2 = 4,
        SECURE_IO_2 = 5,
        DOOR_MODULE_20 = 6
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SimpleDeviceInfo
    {
        public byte userNameSupported;
        public byte pinSupported;
        public byte cardSupported;
        public byte fingerSupported;
        public byte faceSupported;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SimpleDeviceInfoEx
    {
        /// <summary>Capability bits; 16 is face-ex (visual face).</summary>
        public uint supported;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2User
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] userID;
        public byte formatVersion;
        public byte flag;
        public ushort version;
        public byte numCards;
        public byte numFingers;
        public byte numFaces;
        public uint authGroupID;
        public uint faceChecksum;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserSetting
    {
        public uint startTime;
        public uint endTime;
        public byte fingerAuthMode;
        public byte cardAuthMode;
        public byte idAuthMode;
        public byte securityLevel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserSettingEx
    {
        public byte faceAuthMode;
        public byte fingerprintAuthMode;
        public byte cardAuthMode;
        public byte idAuthMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserPhoto
    {
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)]
        public byte[] data;
    }

    /// <summary>
    /// A user with cards (BS2CSNCard), fingerprints (BS2Fingerprint) and faces (BS2Face) in unmanaged arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32 * 6)]
        public byte[] name;
        public BS2UserPhoto photo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] accessGroupId;
    }

    /// <summary>
    /// A user of a face-ex terminal: its faces in faceExObjs, each a BS2FaceExUnwarped followed by the image when
    /// enrolled, a BS2FaceExWarped when read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserFaceExBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        public BS2UserSettingEx settingEx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32 * 6)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        public IntPtr user_photo_obj;
        public IntPtr faceExObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] accessGroupId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2CSNCard
    {
        public byte type;
        public byte size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Card
    {
        /// <summary>The card read, as a BS2CSNCard.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 34)]
        public byte[] cardUnion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Fingerprint
    {
        public byte index;
        public byte flag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserved;
        /// <summary>Two templates of 384 bytes.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 768)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Face
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public byte reserved;
        public ushort imageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserved2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16384)]
        public byte[] imageData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 90240)]
        public byte[] templateData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FaceExUnwarped
    {
        public byte flag;
        /// <summary>Length of the image that follows the struct.</summary>
        public uint imageLen;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FaceExWarped
    {
        public const int IMAGE_SIZE = 40960;

        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public uint imageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IMAGE_SIZE)]
        public byte[] imageData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2AuthOperatorLevel
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] userID;
        public byte level;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Event
    {
        public uint id;
        public uint dateTime;
        public uint deviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] userID;
        public ushort code;
        /// <summary>The T&amp;A key (BS2TNAKeyEnum).</summary>
        public byte param;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FingerprintConfig
    {
        public byte templateFormat;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2DoorRelay
    {
        public uint deviceID;
        public byte port;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2DoorSensor
    {
        public uint deviceID;
        public byte port;
        public byte switchType;
        public byte apbUseDoorSensor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2ExitButton
    {
        public uint deviceID;
        public byte port;
        public byte switchType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Action
    {
        public byte type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Door
    {
        public uint doorID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 144)]
        public byte[] name;
        public uint entryDeviceID;
        public uint exitDeviceID;
        public BS2DoorRelay relay;
        public BS2DoorSensor sensor;
        public BS2ExitButton button;
        public uint autoLockTimeout;
        public uint heldOpenTimeout;
        public byte instantLock;
        public byte unlockFlags;
        public byte lockFlags;
        public byte unconditionalLock;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BS2Action[] forcedOpenAlarm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BS2Action[] heldOpenAlarm;
        public uint dualAuthScheduleID;
        public byte dualAuthDevice;
        public byte dualAuthApprovalType;
        public uint dualAuthTimeout;
        public byte numDualAuthApprovalGroups;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2AuthConfig
    {
        /// <summary>The schedule id of each auth mode; 0 is off.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public uint[] authSchedule;
        public byte useGlobalAPB;
        public byte globalAPBFailAction;
        public byte useServerMatching;
        public byte usePrivateAuth;
        public byte faceDetectionLevel;
        public byte useFullAccess;
        public byte matchTimeout;
        public byte authTimeout;
        public byte numOperators;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SystemConfig
    {
        /// <summary>Seconds from UTC.</summary>
        public int timezone;
        public byte syncTime;
        public byte useInterphone;
        public byte keyEncrypted;
        public byte useJobCode;
        public byte useAlphanumericID;
        public uint cameraFrequency;
        public byte secureTamper;
        public uint useCardOperationMask;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Rs485SlaveDevice
    {
        public uint deviceID;
        public ushort deviceType;
        public byte enableOSDP;
        public byte connected;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Rs485Config
    {
        public byte mode;
    }
}
